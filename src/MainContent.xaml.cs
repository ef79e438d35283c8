/*
 * Drives the card-editing surface. It keeps an ObservableCollection copy of the loaded card set's
 * cards as the thumbnail list's ItemsSource, and OnSourceCardListChanged mirrors adds and removes
 * made on that copy back into the card set; code that already updates the card set itself
 * therefore detaches that handler around its own list edits. Selecting a thumbnail loads the
 * card's front and back canvases into two face designers, and the designer last clicked or
 * selected becomes cardFaceDesigner, whose selected RichTextBox the ribbon's font, size and color
 * controls read and write. Inserted images, media and text boxes go into that designer and mark
 * the selected card dirty. Play mode is entered and left behind a curtain storyboard, and its
 * Completed handler does the actual swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.Controls.Navigation;

namespace ZendeTia
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Index of the last selected thumbnail. UpdateCardSelection records it while something is
        /// selected, and UpdateThumbnailList clears it. When the selection empties, the card now at
        /// this index is selected, or the last card if the index is past the end.
        /// </summary>
        private int? cardThumbnailIndexToSelectLater;
        /// <summary>
        /// Designer pane that currently owns edit focus. AddDesignerElement falls back to it when
        /// no designer is passed.
        /// </summary>
        private CardFaceDesigner cardFaceDesigner;
        private CardSet cardSet;
        /// <summary>
        /// Pixel width of the storage column, saved by ShowStorageBrowser(false) and reapplied by
        /// ShowStorageBrowser(true).
        /// </summary>
        private double? columnStorageWidth;
        /// <summary>
        /// True while UpdateThumbnailList swaps ItemsSource, so that UpdateCardSelection, if it
        /// runs during the swap, skips choosing a replacement card.
        /// </summary>
        private bool isUpdatingThumbnailList;
        /// <summary>
        /// RichTextBox currently selected in the active designer. UpdateSelectedRichTextBox moves
        /// the SelectionChanged subscription to it, so only one box drives the formatting buttons.
        /// </summary>
        private RichTextBox richTextBox;
        /// <summary>
        /// Non-null exactly while play mode is shown; IsPlaying is derived from it.
        /// </summary>
        private PlayControl playControl;
        private List<SolidColorBrush> colors;
        /// <summary>
        /// Observable copy of cardSet.Cards bound to the thumbnail list. Because it is a separate
        /// list, every change must reach the card set either through OnSourceCardListChanged or
        /// through a direct call by whoever made the change.
        /// </summary>
        private ObservableCollection<Card> sourceCardList;
        private LicenseCode licenseCode;
        /// <summary>
        /// Which card sets StartPlay asked for; it is read once the curtain-in storyboard
        /// completes.
        /// </summary>
        private PlayMode playMode;

        //The currently selected card face designer
        public CardFaceDesigner CardFaceDesigner { get { return cardFaceDesigner; } }

        /// <summary>
        /// Subscribes to the storage browser so that picking a card set there loads it here.
        /// </summary>
        public MainContent()
        {
            InitializeComponent();

            StorageBrowser.SelectedCardSetChanged += OnCardSetChanged;
            licenseCode = new LicenseCode();
        }

        /// <summary>
        /// Routed handler that reveals the storage column at its saved width.
        /// </summary>
        private void OnEditStorage(object sender, RoutedEventArgs e)
        {
            ShowStorageBrowser(true);
        }

        /// <summary>
        /// Hides the storage column, remembering its width first.
        /// </summary>
        private void OnEditStorageCommandExecute(object sender, RoutedEventArgs e)
        {
            ShowStorageBrowser(false);
        }

        /// <summary>
        /// Passes the full selected-items list to the deleteCommand resource, the same instance
        /// whose SelectedCards UpdateCardSelection keeps pointed at the selection.
        /// </summary>
        private void OnThumbnailKeyUp(object sender, KeyEventArgs e)
        {
            // Handle Delete key
            if (e.Key == Key.Delete)
            {
                (Resources["deleteCommand"] as DeleteCardCommand).Execute(ThumbnailList.ListBoxCardThumbnails.SelectedItems);
            }
        }

        /// <summary>
        /// Appends a card to the bound list with the change handler detached, so the card is not
        /// also inserted into cardSet. Callers must already have added it there.
        /// </summary>
        public void AddCard(Card card)
        {
            sourceCardList.CollectionChanged -= OnSourceCardListChanged;
            sourceCardList.Add(card);
            sourceCardList.CollectionChanged += OnSourceCardListChanged;
        }

        /// <summary>
        /// Creates a card in the current set and selects it. Adding is allowed while
        /// StorageBrowser.TotalCardCount is below 40 or the license is valid. Otherwise a TrialMode
        /// window is shown, the license prompt follows when it closes, and nothing is added.
        /// </summary>
        public void AddCard()
        {
            Card card;
            if (StorageBrowser.TotalCardCount < 40 || licenseCode.isValidLicense()) card = cardSet.AddCard();
            else
            {
                TrialMode newWin = new TrialMode();
                newWin.Closed += (s, e) => licenseCode.Show();
                newWin.Show();
                return;
            }
            // cardSet.AddCard has already placed the card, so the handler is detached to keep it
            // from being inserted a second time.
            sourceCardList.CollectionChanged -= OnSourceCardListChanged;
            sourceCardList.Add(card);
            sourceCardList.CollectionChanged += OnSourceCardListChanged;
            // Selection and scrolling are queued on the dispatcher so they run after the list box
            // has processed the Add.
            Dispatcher.BeginInvoke(() =>
            {
                ThumbnailList.ListBoxCardThumbnails.SelectedItem = card;
                ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(card);
            });
        }

        /// <summary>
        /// Asks for confirmation, showing the number of cards, then removes each card from both the
        /// card set and the bound list. Cancel leaves everything unchanged.
        /// </summary>
        public void DeleteCards(IList cards)
        {
            if (MessageBox.Show(String.Format(LocalizationResources.Instance.DeleteCardsQuestion, cards.Count),
                LocalizationResources.Instance.DeletePopupTitle, MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            // The cards are copied first. When cards is the list box's SelectedItems, removing
            // items from the source also removes them from that list, which would alter the
            // collection while it is being enumerated.
            List<Card> cardsWorkList = new List<Card>(cards.Cast<Card>());
            // Selection-change handling is suspended during the removals so it does not react to
            // each intermediate selection. UpdateCardSelection is called once afterwards instead.
            ThumbnailList.ListBoxCardThumbnails.SelectionChanged -= ThumbnailList.ListBoxCardThumbnails_SelectionChanged;
            foreach (Card c in cardsWorkList)
            {
                cardSet.RemoveCard(c);
                // The card set was updated explicitly on the previous line, so the handler is
                // detached to avoid a second RemoveCard.
                sourceCardList.CollectionChanged -= OnSourceCardListChanged;
                sourceCardList.Remove(c);
                sourceCardList.CollectionChanged += OnSourceCardListChanged;
            }
            ThumbnailList.ListBoxCardThumbnails.SelectionChanged += ThumbnailList.ListBoxCardThumbnails_SelectionChanged;
            UpdateCardSelection();
            // The remaining cards have shifted, so each thumbnail container recomputes its index.
            UpdateCardIndices();
        }

        /// <summary>
        /// Shows or collapses the storage column by setting its grid width to the saved pixel width
        /// or to 0. The splitter's visibility follows.
        /// </summary>
        private void ShowStorageBrowser(bool show)
        {
            if (show)
            {
                if (StorageBrowser == null) return;
                ColumnDefinitionStorage.Width = new GridLength(columnStorageWidth.Value, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Visible;
            }
            else
            {
                columnStorageWidth = ColumnDefinitionStorage.Width.Value;
                ColumnDefinitionStorage.Width = new GridLength(0, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moves each selected card one place later, processing them from the highest Index down,
        /// so a card never jumps over a selected card that has not moved yet.
        /// </summary>
        private void MoveSelectedCardsDown()
        {
            if (ThumbnailList.SelectedCard == null) return;
            Card[] cards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(cards, 0);
            SortCardsAccordingToSelectedIndex(cards, true);
            int index = sourceCardList.IndexOf(cards[0]);
            // The block moves as a whole. Once its last card is at the bottom, no selected card
            // moves.
            if (index == sourceCardList.Count - 1) return;
            foreach (Card c in cards)
            {
                index = sourceCardList.IndexOf(c);
                // Remove and Insert each raise CollectionChanged, so OnSourceCardListChanged
                // applies the same move to cardSet.
                sourceCardList.Remove(c);
                // After the removal the list is one shorter. For example, in A B C D, moving C
                // (index 2) leaves A B D with Count 3, so C is appended, giving A B D C.
                if (index + 1 != sourceCardList.Count)
                {
                    sourceCardList.Insert(index + 1, c);
                }
                else
                {
                    sourceCardList.Add(c);
                }
            }
            // Restores the selection to the moved cards, which the Remove calls took out of the
            // list box selection.
            ThumbnailList.SelectedCards = cards;
        }

        /// <summary>
        /// Bubble sort by Card.Index in ascending order, repeating passes while the previous pass
        /// swapped anything. With orderHighestFirst the result is reversed: indices 5, 2, 7 become
        /// 2, 5, 7, or 7, 5, 2.
        /// </summary>
        private void SortCardsAccordingToSelectedIndex(Card[] cards, bool orderHighestFirst)
        {
            bool isSorted;
            int i;
            do
            {
                isSorted = false;
                for (i = 0; i < cards.Count() - 1; i++)
                {
                    if (cards[i].Index > cards[i + 1].Index)
                    {
                        Card c = cards[i];
                        cards[i] = cards[i + 1];
                        cards[i + 1] = c;
                        isSorted = true;
                    }
                }
            } while (isSorted);
            if (orderHighestFirst) Array.Reverse(cards);
        }

        /// <summary>
        /// Mirror of MoveSelectedCardsDown: cards are taken lowest Index first, and nothing moves
        /// if the first is already at position 0. For example, with A B C D and B, C selected, B
        /// moves to 0 giving B A C D, then C moves to 1 giving B C A D.
        /// </summary>
        private void MoveSelectedCardsUp()
        {
            if (ThumbnailList.SelectedCard == null) return;
            Card[] cards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(cards, 0);
            SortCardsAccordingToSelectedIndex(cards, false);
            int index = sourceCardList.IndexOf(cards[0]);
            if (index == 0) return;
            foreach (Card c in cards)
            {
                index = sourceCardList.IndexOf(c);
                sourceCardList.Remove(c);
                sourceCardList.Insert(index - 1, c);
            }
            ThumbnailList.SelectedCards = cards;
        }

        /// <summary>
        /// Queued on the dispatcher so the list box has updated its item containers first. Then the
        /// Card in each container returned by GetContainers recalculates its index.
        /// </summary>
        private void UpdateCardIndices()
        {
            Dispatcher.BeginInvoke(() =>
            {
                foreach (DependencyObject container in ThumbnailList.ListBoxCardThumbnails.GetContainers())
                {
                    ((container as ListBoxItem).Content as Card).UpdateIndex();
                }
            });
        }

        /// <summary>
        /// Case-insensitive match on .otf, .ttf or .woff. The extension must include the leading
        /// dot, as FileInfo.Extension returns it.
        /// </summary>
        private bool CheckIfFontFile(string extension)
        {
            return extension.Equals(".otf", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".ttf", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".woff", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Clears IsLoaded on the previously loaded set and sets it on the new one before
        /// rebuilding the thumbnails. A null set leaves none flagged by this method and shows the
        /// placeholder.
        /// </summary>
        private void SelectCardSet(CardSet set, bool selectFirstCard)
        {
            if (cardSet != null)
            {
                cardSet.IsLoaded = false;
            }
            cardSet = set;
            if (cardSet != null)
            {
                cardSet.IsLoaded = true;
            }
            UpdateThumbnailList(selectFirstCard);
        }

        /// <summary>
        /// Rebuilds the bound list from cardSet. The old collection first loses its handler, so
        /// edits to the discarded list cannot reach the new set. Then a fresh copy is bound, and
        /// selection and scrolling are queued until the list box has applied the new source.
        /// </summary>
        private void UpdateThumbnailList(bool selectFirstCard)
        {
            IList<Card> cards = cardSet != null ? cardSet.Cards : null;
            // A saved index from the previous set must not select a card in the new one.
            cardThumbnailIndexToSelectLater = null;
            isUpdatingThumbnailList = true;
            if (sourceCardList != null)
            {
                sourceCardList.CollectionChanged -= OnSourceCardListChanged;
                sourceCardList = null;
            }
            if (cards != null)
            {
                sourceCardList = new ObservableCollection<Card>(cards);
                sourceCardList.CollectionChanged += OnSourceCardListChanged;
            }
            // Setting ItemsSource can change the selection. The isUpdatingThumbnailList flag is
            // set around it so UpdateCardSelection does not choose a fallback card.
            ThumbnailList.ListBoxCardThumbnails.ItemsSource = sourceCardList;
            isUpdatingThumbnailList = false;
            ThumbnailList.ListBoxCardThumbnails.Dispatcher.BeginInvoke(() =>
            {
                if (selectFirstCard)
                {
                    ThumbnailList.ListBoxCardThumbnails.SelectedItem = cards != null && cards.Count > 0 ? cards.First() : null;
                }
                // Without selectFirstCard, the current selected item, possibly null, is only
                // scrolled into view.
                ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(ThumbnailList.ListBoxCardThumbnails.SelectedItem);
            });
            (Resources["indexConverter"] as CardThumbnailItemIndexConverter).Cards = cards;
            CardSetPlaceholder.Visibility = cardSet == null ? Visibility.Visible : Visibility.Collapsed;
            CardEditPanel.Visibility = cardSet == null ? Visibility.Collapsed : Visibility.Visible;
            UpdateLoadedCardSetPath(cardSet);
        }

        /// <summary>
        /// Mirrors edits made through the bound collection into cardSet. Only the first item of
        /// each change is used, which matches ObservableCollection raising one event per Add,
        /// Insert or Remove. NewStartingIndex keeps inserts in position, and moves, replaces and
        /// resets are ignored.
        /// </summary>
        private void OnSourceCardListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    cardSet.InsertCard(e.NewItems[0] as Card, e.NewStartingIndex, false);
                    // An insertion shifts later cards, so the displayed indices are refreshed.
                    // Removals are not refreshed here.
                    UpdateCardIndices();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    cardSet.RemoveCard(e.OldItems[0] as Card);
                    break;
                default:
                    break;
            }
        }

        private void OnCardSetChanged(object sender, SelectedCardSetChangedEventArgs e)
        {
            SelectCardSet(e.CardSet, e.SelectFirstCard);
        }

        /// <summary>
        /// Switching panes clears the selected element in the old designer, so only one pane shows
        /// a selection. Reselecting the same pane keeps its selection.
        /// </summary>
        private void SelectDesignerPane(CardFaceDesigner behindDesigner)
        {
            if (cardFaceDesigner != behindDesigner)
            {
                if (cardFaceDesigner != null)
                {
                    cardFaceDesigner.SelectedElement = null;
                }
                cardFaceDesigner = behindDesigner;
            }
        }

        /// <summary>
        /// Imports every dropped file into the designer it was dropped on, chosen by extension:
        /// images go through ImportImage, audio and video through ImportAudioVideo, and other files
        /// are skipped. Each stream is disposed as soon as its import returns.
        /// </summary>
        private void OnFileDroppedOnCardSide(CardFaceDesigner designer, DragEventArgs e)
        {
            FileInfo[] fileInfo = (FileInfo[])e.Data.GetData(DataFormats.FileDrop);
            foreach (FileInfo info in fileInfo)
            {
                if (IsImageFile(info.Extension))
                {
                    using (Stream stream = info.OpenRead())
                        ImportImage(stream, designer);
                }
                else if (IsAudioVideoFile(info.Extension))
                {
                    using (Stream stream = info.OpenRead())
                        ImportAudioVideo(stream, designer);
                }
            }
        }

        private bool IsImageFile(string extension)
        {
            return extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsAudioVideoFile(string extension)
        {
            return extension.Equals(".mp3", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".wma", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".wmv", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".mp4", StringComparison.InvariantCultureIgnoreCase);
        }

        private void ApplyThumbnailToSelectedCardFace(ImageSource imageSource)
        {
            ApplyThumbnailToSelectedCardFace(imageSource, true);
        }
        private void ApplyThumbnailToSelectedCardBackFace(ImageSource imageSource)
        {
            ApplyThumbnailToSelectedCardFace(imageSource, false);
        }

        /// <summary>
        /// Sets the thumbnail on the selected card's front or back face and marks both the face and
        /// the card dirty. With no selected item, nothing happens.
        /// </summary>
        private void ApplyThumbnailToSelectedCardFace(ImageSource imageSource, bool front)
        {
            if (ThumbnailList.ListBoxCardThumbnails.SelectedItem != null)
            {
                var cardFace = front ? ThumbnailList.SelectedCard.FrontFace : ThumbnailList.SelectedCard.BackFace;
                cardFace.Thumbnail = imageSource;
                cardFace.IsDirty = true;
                ThumbnailList.SelectedCard.IsDirty = true;
            }
        }

        /// <summary>
        /// The front and back designers report selections through these wrappers, which tag each
        /// event with the designer it came from.
        /// </summary>
        private void OnFrontCardDesignerSelected(FrameworkElement selectedElement)
        {
            OnDesignerSelected(DesignerFront, selectedElement);
        }

        private void OnBackCardDesignerSelected(FrameworkElement selectedElement)
        {
            OnDesignerSelected(DesignerBack, selectedElement);
        }

        /// <summary>
        /// Order matters. The pane must become current first, because UpdateSelectedRichTextBox
        /// reads cardFaceDesigner.SelectedElement; only then are the ribbon groups told about the
        /// new element.
        /// </summary>
        private void OnDesignerSelected(CardFaceDesigner designer, FrameworkElement selectedElement)
        {
            SelectDesignerPane(designer);
            UpdateSelectedRichTextBox();
            RibbonGroupInsert.OnSelectedElementChanged(selectedElement);
            RibbonGroupAsset.OnDesignerSelectedElement(designer, selectedElement);
        }

        private void OnRichBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateFormattingGroup();
        }

        /// <summary>
        /// Moves the SelectionChanged subscription from the previous RichTextBox to the newly
        /// selected one, if any. The font group is shown only while a RichTextBox is selected, and
        /// the formatting controls are refreshed either way.
        /// </summary>
        private void UpdateSelectedRichTextBox()
        {
            if (richTextBox != null)
            {
                richTextBox.SelectionChanged -= OnRichBoxSelectionChanged;
            }
            richTextBox = cardFaceDesigner.SelectedElement as RichTextBox;
            if (richTextBox != null)
            {
                richTextBox.SelectionChanged += OnRichBoxSelectionChanged;
                GroupFont.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                GroupFont.Visibility = System.Windows.Visibility.Collapsed;
            }
            UpdateFormattingGroup();
        }

        /// <summary>
        /// Reflects the selection's formatting in the ribbon controls. GetPropertyValue returns a
        /// value of another type when the selection mixes values, hence the type checks before each
        /// cast. Mixed bold, for example, leaves the bold button unchecked.
        /// </summary>
        private void UpdateFormattingGroup()
        {
            if (richTextBox == null)
            {
                btnBold.IsChecked = false;
                btnItalic.IsChecked = false;
                btnUnderline.IsChecked = false;
                return;
            }

            btnBold.IsChecked = richTextBox.Selection.GetPropertyValue(Inline.FontWeightProperty) is FontWeight && (FontWeight)richTextBox.Selection.GetPropertyValue(Inline.FontWeightProperty) == FontWeights.Bold;
            btnItalic.IsChecked = richTextBox.Selection.GetPropertyValue(Inline.FontStyleProperty) is FontStyle && (FontStyle)richTextBox.Selection.GetPropertyValue(Inline.FontStyleProperty) == FontStyles.Italic;
            // Underline is detected by reference equality with TextDecorations.Underline, not by
            // comparing contents.
            btnUnderline.IsChecked = richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection && richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == (object)TextDecorations.Underline;

            var font = richTextBox.Selection.GetPropertyValue(Inline.FontFamilyProperty) as FontFamily;
            if (font != null)
            {
                // Font items carry the family name in Tag. A family that is not listed leaves the
                // combo box as it was.
                ComboBoxItem item = CBoxFonts.Items.Cast<ComboBoxItem>().Where(i => (string)i.Tag == font.Source).FirstOrDefault();
                if (item != null) CBoxFonts.SelectedItem = item;
            }

            double? size = richTextBox.Selection.GetPropertyValue(Inline.FontSizeProperty) as double?;
            // A mixed-size selection yields a non-double, so the size box stays unchanged.
            if (size.HasValue) cmbFontSizes.SelectedItem = size.Value;

            SolidColorBrush foregroundColorBrush = richTextBox.Selection.GetPropertyValue(Inline.ForegroundProperty) as SolidColorBrush;
            if (foregroundColorBrush != null)
            {
                // The picker's change handler is detached while syncing, so showing the
                // selection's color does not re-apply it to the text.
                ColorPicker.SelectedBrushChanged -= RBoxBrushPicker_SelectedBrushChanged;
                ColorPicker.SelectedBrush = foregroundColorBrush;
                ColorPicker.SelectedBrushChanged += RBoxBrushPicker_SelectedBrushChanged;
            }
        }

        /// <summary>
        /// Adds the element to the given designer, or to the current one when none is passed, then
        /// selects it and marks the selected card dirty. It needs a current designer and a selected
        /// card.
        /// </summary>
        private void AddDesignerElement(FrameworkElement element, CardFaceDesigner designer = null)
        {
            if (designer == null) designer = cardFaceDesigner;
            designer.Add(element);
            designer.SelectedElement = element;
            ThumbnailList.SelectedCard.IsDirty = true;
        }

        public void OnInsertTextBox()
        {
            //Must make a new text box for each call
            RichTextBox rtb = new RichTextBox
            {
                Width = 200,
                Height = 100,
                Background = new SolidColorBrush(Colors.Transparent),
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(0)
            };
            // Attaches an RTBController to the new box; no reference to the controller is stored
            // here.
            new RTBController(rtb);
            AddDesignerElement(rtb);
        }

        /// <summary>
        /// Copies the stream into Storage under a fresh GUID name. Only if that import succeeds is
        /// a 200x120 ImageAsset added, created with no URL and that storage name.
        /// </summary>
        public void ImportImage(Stream s, CardFaceDesigner designer = null)
        {
            string path = Guid.NewGuid().ToString();
            if (Storage.ImportFile(s, path))
            {
                ImageAsset imageAsset = new ImageAsset(null, path)
                {
                    Width = 200,
                    Height = 120
                };
                AddDesignerElement(imageAsset, designer);
            }
        }

        /// <summary>
        /// Adds an image referenced by URL, with no stored copy, at the same default 200x120 size.
        /// </summary>
        public void ImportImageAsset(string url, CardFaceDesigner designer = null)
        {
            ImageAsset imageAsset = new ImageAsset(url, null)
            {
                Width = 200,
                Height = 120
            };
            AddDesignerElement(imageAsset, designer);
        }

        /// <summary>
        /// The media player is built with its storage name before the import but is added only if
        /// Storage.ImportFile succeeds. Its default size is 256x192.
        /// </summary>
        private void ImportAudioVideo(Stream stream, CardFaceDesigner designer = null)
        {
            string path = Guid.NewGuid().ToString();
            MediaPlayer mediaPlayer = new MediaPlayer(path)
            {
                Width = 256,
                Height = 192
            };
            if (Storage.ImportFile(stream, path))
            {
                AddDesignerElement(mediaPlayer, designer);
            }
        }

        /// <summary>
        /// BrowseForFile returns null on cancel, and the using block disposes the stream after the
        /// import.
        /// </summary>
        public void OnInsertMediaFromFile()
        {
            using (Stream stream = BrowseForFile(LocalizationResources.Instance.AudioVideoFileFilter))
            {
                if (stream != null)
                {
                    ImportAudioVideo(stream);
                }
            }
        }

        /// <summary>
        /// The prompt is non-modal, so the media element is created later in the Closed handler
        /// from the entered text.
        /// </summary>
        public void OnInsertMediaFromUrl()
        {
            PromptWindow promptWindow = new PromptWindow
            {
                Title = LocalizationResources.Instance.AudioVideoUrlPromptTitle,
                Question = LocalizationResources.Instance.AudioVideoUrlPromptDescription
            };
            promptWindow.Closed += OnMediaPlayerUrlPromptWindowClosed;
            promptWindow.Show();
        }

        public void OnInsertImageFromFile()
        {
            using (Stream stream = BrowseForFile(LocalizationResources.Instance.ImageFileFilter))
            {
                if (stream != null)
                {
                    ImportImage(stream);
                }
            }
        }

        public void OnInsertImageFromUrl()
        {
            PromptWindow promptWindow = new PromptWindow
            {
                Title = LocalizationResources.Instance.ImageUrlPromptTitle,
                Question = LocalizationResources.Instance.ImageUrlPromptDescription
            };
            promptWindow.Closed += OnImageUrlPromptWindowClosed;
            promptWindow.Show();
        }

        /// <summary>
        /// A blank or whitespace answer adds nothing. Otherwise the text is parsed as a relative or
        /// absolute Uri, whose constructor throws on malformed input.
        /// </summary>
        private void OnMediaPlayerUrlPromptWindowClosed(object sender, EventArgs e)
        {
            string s = (sender as PromptWindow).Answer;
            if (string.IsNullOrWhiteSpace(s)) return;
            MediaPlayer mediaPlayer = new MediaPlayer(new Uri(s, UriKind.RelativeOrAbsolute));
            mediaPlayer.Width = 256;
            mediaPlayer.Height = 192;
            AddDesignerElement(mediaPlayer);
        }

        /// <summary>
        /// A blank answer adds nothing. Otherwise the text is used as the image URL.
        /// </summary>
        private void OnImageUrlPromptWindowClosed(object sender, EventArgs e)
        {
            string s = (sender as PromptWindow).Answer;
            if (string.IsNullOrWhiteSpace(s)) return;
            ImportImageAsset(s);
        }

        /// <summary>
        /// Applies the size to the selection of the selected RichTextBox and returns focus to that
        /// box.
        /// </summary>
        private void SetFontSize(double size)
        {
            if (cardFaceDesigner == null) return;
            RichTextBox rtb = cardFaceDesigner.SelectedElement as RichTextBox;
            if (rtb != null)
            {
                rtb.Selection.ApplyPropertyValue(Inline.FontSizeProperty, size);
                rtb.Focus();
            }
        }

        /// <summary>
        /// Applies the font family to the selection of the selected RichTextBox, if there is one,
        /// and refocuses it.
        /// </summary>
        private void SetFontFamily(FontFamily font)
        {
            if (cardFaceDesigner == null) return;
            RichTextBox rtb = cardFaceDesigner.SelectedElement as RichTextBox;
            if (rtb == null) return;
            rtb.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, font);
            rtb.Focus();
        }

        /// <summary>
        /// Opens a single-file dialog using the parameter as the filter string. It returns an open
        /// read stream that the caller must dispose, or null when the dialog is cancelled.
        /// </summary>
        public static FileStream BrowseForFile(string extension)
        {
            FileStream stream = null;
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = extension
            };
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.File.OpenRead();
            }
            return stream;
        }

        /// <summary>
        /// Keeps the front clip rectangle equal to the pane's size, from the origin, so content is
        /// clipped at the pane's edges.
        /// </summary>
        private void UpdateFrontClipRect(Size size)
        {
            FrontClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        private void UpdateBackClipRect(Size size)
        {
            BackClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        /// <summary>
        /// Builds a FontFamily from the Tag of the newly picked font item.
        /// </summary>
        private void cmbFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFontFamily(new FontFamily((string)(e.AddedItems[0] as ComboBoxItem).Tag));
        }

        /// <summary>
        /// Ignores selection changes that add no item, such as a pure deselection.
        /// </summary>
        private void cmbFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0) SetFontSize((double)cmbFontSizes.SelectedValue);
        }

        /// <summary>
        /// This list's items are brushes, applied directly as the selection's foreground.
        /// </summary>
        private void CBoxFontColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cardFaceDesigner == null) return;
            RichTextBox rtb = cardFaceDesigner.SelectedElement as RichTextBox;
            if (rtb == null) return;
            rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, (Brush)e.AddedItems[0]);
            rtb.Focus();
        }

        private void CardBackFacePane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectDesignerPane(DesignerBack);
        }

        private void CardFrontPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateFrontClipRect(e.NewSize);
        }

        private void CardBackFacePane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBackClipRect(e.NewSize);
        }

        /// <summary>
        /// Syncs the designers and the delete command with the thumbnail selection. With a
        /// selection, the first selected card's faces load into the two designers and its index is
        /// remembered. With none, the designers are cleared and, unless the list is being rebuilt,
        /// a fallback card is selected, which raises a new selection change. The placeholder
        /// appears only when there is no set or no card.
        /// </summary>
        public void UpdateCardSelection()
        {
            Card card = ThumbnailList.ListBoxCardThumbnails.SelectedItem as Card;
            int selectedCount = ThumbnailList.ListBoxCardThumbnails.SelectedItems.Count;
            (Resources["deleteCommand"] as DeleteCardCommand).SelectedCards = ThumbnailList.ListBoxCardThumbnails.SelectedItems;
            if (selectedCount > 0)
            {
                cardThumbnailIndexToSelectLater = ThumbnailList.ListBoxCardThumbnails.SelectedIndex;
                CardViewPlaceholder.Visibility = Visibility.Collapsed;
                CardView.Visibility = Visibility.Visible;
                DesignerFront.Canvas = card.FrontFace.Canvas;
                DesignerBack.Canvas = card.BackFace.Canvas;
                return;
            }

            DesignerFront.Canvas = null;
            DesignerBack.Canvas = null;
            IList<Card> cards = cardSet != null ? cardSet.Cards : null;
            if (!isUpdatingThumbnailList && cards != null && cards.Count > 0)
            {
                // For example, with cards A B C where C at index 2 was just deleted, index 2 is
                // past the end, so ElementAtOrDefault gives null and the last card, B, is
                // selected.
                Card cardToSelect = cardThumbnailIndexToSelectLater.HasValue ? cards.ElementAtOrDefault(cardThumbnailIndexToSelectLater.Value) : null;
                if (cardToSelect != null)
                {
                    ThumbnailList.ListBoxCardThumbnails.SelectedItem = cardToSelect;
                }
                else
                {
                    ThumbnailList.ListBoxCardThumbnails.SelectedItem = cards.Last();
                }
                return;
            }
            CardViewPlaceholder.Visibility = Visibility.Visible;
            CardView.Visibility = Visibility.Collapsed;
        }

        private void TextBlockCardViewPlaceholder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AddCard();
        }

        private void CardFrontPane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectDesignerPane(DesignerFront);
        }

        /// <summary>
        /// Shows the title bar's path panel only while a set is loaded and binds its label to that
        /// set.
        /// </summary>
        public void UpdateLoadedCardSetPath(CardSet cardSet)
        {
            App.Instance.MainPage.TitleBar.PanelLoadedCardSetPath.Visibility = cardSet != null ? Visibility.Visible : Visibility.Collapsed;
            App.Instance.MainPage.TitleBar.TxtBlockTitlebarLabel.DataContext = cardSet;
        }

        private void StoryboardHideStorage_Completed(object sender, EventArgs e)
        {
        }

        private void StoryboardShowStorage_Completed(object sender, EventArgs e)
        {
        }

        private void GridSplitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Both faces route drops to the same import, using the designer that raised the event.
        /// </summary>
        private void OnFrontDesignerDrop(object sender, DragEventArgs e)
        {
            OnFileDroppedOnCardSide(sender as CardFaceDesigner, e);
        }

        private void OnBackDesignerDrop(object sender, DragEventArgs e)
        {
            OnFileDroppedOnCardSide(sender as CardFaceDesigner, e);
        }

        /// <summary>
        /// Applies the picked brush as the foreground of the RichTextBox selection. Focus is
        /// restored via the dispatcher, after the picker has finished handling its own input.
        /// </summary>
        private void RBoxBrushPicker_SelectedBrushChanged(object sender, SelectedBrushEventArgs e)
        {
            if (cardFaceDesigner == null) return;
            RichTextBox rtb = cardFaceDesigner.SelectedElement as RichTextBox;
            if (rtb == null) return;
            rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, e.SelectedBrush);
            Dispatcher.BeginInvoke(() => { rtb.Focus(); });
        }

        /// <summary>
        /// Returns focus to the selected RichTextBox once the color drop-down closes.
        /// </summary>
        private void ColorPicker_DropDownClosed(object sender, EventArgs e)
        {
            RichTextBox rtb = cardFaceDesigner.SelectedElement as RichTextBox;
            if (rtb != null)
            {
                Dispatcher.BeginInvoke(() => { rtb.Focus(); });
            }
        }

        /// <summary>
        /// Starts a Telerik drag from a thumbnail. The drag cue shows the dragged card with the
        /// item's own template, and the card is wrapped in a DragDropOperation whose DropPosition
        /// is filled in later. The query result is true in every status.
        /// </summary>
        private void CardThumbnailListOnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            ContentControl dragSource = e.Options.Source as ContentControl;
            if (e.Options.Status == DragStatus.DragQuery && dragSource != null)
            {
                FrameworkElement draggedElement = e.Options.Source;
                DragVisualCue visualCue = RadDragAndDropManager.GenerateVisualCue(draggedElement);
                visualCue.HorizontalAlignment = HorizontalAlignment.Left;
                visualCue.Content = draggedElement.DataContext;
                visualCue.ContentTemplate = dragSource.ContentTemplate;
                e.Options.DragCue = visualCue;

                e.Options.Payload = new DragDropOperation()
                {
                    Payload = draggedElement.DataContext
                };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// When the drag completes, the card is removed from its source list.
        /// CardThumbnailListOnDropInfo inserts it at the drop point, and both edits reach cardSet
        /// through OnSourceCardListChanged.
        /// </summary>
        private void CardThumbnailListOnDragInfo(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status != DragStatus.DragComplete)
                return;

            ItemsControl sourceItemsControl = ControlExtensions.FindItemsConrolParent(e.Options.Source);
            IList items = sourceItemsControl.ItemsSource as IList;

            DragDropOperation operation = e.Options.Payload as DragDropOperation;
            items.Remove(operation.Payload);
        }

        /// <summary>
        /// Decides whether a drop is allowed. Over another item, the drop is accepted and placed
        /// before or after it depending on which half of the item the pointer is in. Dropping an
        /// item on itself returns early, keeping the acceptance from the first check but not
        /// updating DropPosition.
        /// </summary>
        private void CardThumbnailListOnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            ListBoxItem destinationListBoxItem = e.Options.Destination as ListBoxItem;
            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationListBoxItem != null)
            {
                e.QueryResult = true;
                e.Handled = true;
            }

            FrameworkElement destinationItem = e.Options.Destination;
            DragDropOperation operation = e.Options.Payload as DragDropOperation;

            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationItem is ListBoxItem && operation != null)
            {
                if (e.Options.Source == e.Options.Destination)
                    return;

                // Example: for an item 40 px tall whose top is at y 100, a pointer at y 115 gives
                // 15 < 20, so Before; a pointer at y 130 gives After.
                Point p = destinationItem.TransformToVisual(null).Transform(new Point());
                bool before = e.Options.CurrentDragPoint.Y - p.Y < destinationItem.ActualHeight / 2;
                operation.DropPosition = before ? DropPosition.Before : DropPosition.After;
                e.QueryResult = true;
                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationItem is ListBox && operation != null)
            {
                ListBox destinationListBox = destinationItem as ListBox;
                if (destinationListBox.ItemsSource != null)
                {
                    IEnumerable<object> items = destinationListBox.ItemsSource.Cast<object>();
                    // An empty list, or a card that is not already last, can be appended.
                    // Otherwise the append would change nothing, so it is refused.
                    if (!items.Any() || items.Last() != operation.Payload)
                    {
                        e.QueryResult = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Draws the reorder line while hovering and performs the insert on completion. Over an
        /// item, the ReorderAdornerLine from the list box template moves to the item's top or
        /// bottom edge; over empty list space, it moves to the bottom of the items panel.
        /// Impossible, cancelled and completed drops all reset the list box visual state.
        /// </summary>
        private void CardThumbnailListOnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement destinationItem = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && destinationItem is ListBoxItem)
            {
                ListBox listBox = ControlExtensions.FindItemsConrolParent(destinationItem) as ListBox;
                VisualStateManager.GoToState(listBox, "DropPossible", false);

                FrameworkElement adornerLine = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement)
                    .FindName("ReorderAdornerLine") as FrameworkElement;

                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                if (operation != null)
                {
                    UIElement itemContainer = VisualTreeHelper.GetParent(destinationItem) as UIElement;
                    // The item's position relative to its visual parent gives the line's y offset.
                    Point p = destinationItem.TransformToVisual(itemContainer).Transform(new Point());
                    double offset;
                    if (operation.DropPosition == DropPosition.Before)
                    {
                        offset = p.Y;
                    }
                    else
                    {
                        offset = p.Y + destinationItem.ActualHeight;
                    }

                    adornerLine.RenderTransform = new TranslateTransform()
                    {
                        Y = offset
                    };
                }
                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropPossible && destinationItem is ListBox)
            {
                ListBox listBox = destinationItem as ListBox;
                VisualStateManager.GoToState(listBox, "DropPossible", false);

                FrameworkElement adornerLine = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement)
                    .FindName("ReorderAdornerLine") as FrameworkElement;

                FrameworkElement itemsPresenter = ControlExtensions.GetTemplateChild<FrameworkElement>(listBox, "ItemsPresenter");
                Panel itemsPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
                if (itemsPanel != null)
                {
                    adornerLine.RenderTransform = new TranslateTransform()
                    {
                        Y = itemsPanel.ActualHeight
                    };
                }
            }

            if (e.Options.Status == DragStatus.DropImpossible
                || e.Options.Status == DragStatus.DropCancel
                || e.Options.Status == DragStatus.DropComplete)
            {
                ListBox listBox = destinationItem as ListBox;
                if (listBox == null)
                {
                    listBox = ControlExtensions.FindItemsConrolParent(e.Options.Destination) as ListBox;
                }
                VisualStateManager.GoToState(listBox, "NoDropPossible", false);
            }

            if (e.Options.Status == DragStatus.DropComplete && destinationItem is ListBoxItem)
            {
                ListBox listBox = ControlExtensions.FindItemsConrolParent(e.Options.Destination) as ListBox;
                IList items = listBox.ItemsSource as IList;
                int destinationIndex = items.IndexOf(e.Options.Destination.DataContext);
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // Example: dropping After the item at index 3 inserts at 4, and dropping Before it
                // inserts at 3.
                int insertIndex = operation.DropPosition == DropPosition.Before ? destinationIndex : destinationIndex + 1;
                items.Insert(insertIndex, operation.Payload);
                // The selection is set via the dispatcher, after the list box has taken in the new
                // item.
                listBox.Dispatcher.BeginInvoke(() => { listBox.SelectedIndex = insertIndex; });
            }

            if (e.Options.Status == DragStatus.DropComplete && destinationItem is ListBox)
            {
                ListBox listBox = destinationItem as ListBox;
                IList items = listBox.ItemsSource as IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // Dropping on empty list space appends the card and then selects the last item.
                items.Add(operation.Payload);
                listBox.Dispatcher.BeginInvoke(() => { listBox.SelectedIndex = items.Count - 1; });
            }
        }

        /// <summary>
        /// Builds a modal RadWindow showing the storage tree with the storage browser's items and
        /// the Metro styles. Confirm stores the chosen tree item in the window's Tag and closes it,
        /// and RadWindow_Closed performs the move.
        /// </summary>
        private void BtnMoveCard_Click(object sender, RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadWindow radWnd = new Telerik.Windows.Controls.RadWindow() { Width = 400, Height = 600 };
            radWnd.Closed += RadWindow_Closed;
            radWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Grid gr = new Grid();
            radWnd.Content = gr;
            gr.RowDefinitions.Add(new RowDefinition());
            gr.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            TreeView tv = new TreeView();
            tv.ItemsSource = (StorageBrowser.TreeViewStorage.ItemsSource);
            tv.ItemContainerStyle = (Style)App.Current.Resources["MetroTreeViewItemStyle"];
            tv.ItemTemplate = (DataTemplate)App.Current.Resources["MetroDataTemplate"];
            gr.Children.Add(tv);
            Button btn = new Button() { Content = LocalizationResources.Instance.Confirm, HorizontalAlignment = HorizontalAlignment.Center };
            btn.Click += (s1, e1) =>
            {
                radWnd.DialogResult = true;
                radWnd.Tag = tv.SelectedItem;
                radWnd.Close();
            };
            Grid.SetRow(btn, 1);
            gr.Children.Add(btn);
            radWnd.ShowDialog();
        }

        private void RadWindow_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            // When the window closes without Confirm, or the chosen node is not a CardSet, this
            // cast gives null and nothing moves.
            CardSet targetCardSet = (sender as FrameworkElement).Tag as CardSet;
            if (targetCardSet == null) return;
            Card[] cards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(cards, 0);
            // Each selected card is removed from the current set and appended to the end of the
            // target, with its CardSet updated. The bound list's handler is detached so the
            // removal is not applied to cardSet twice.
            foreach (Card c in cards)
            {
                cardSet.RemoveCard(c);
                sourceCardList.CollectionChanged -= OnSourceCardListChanged;
                sourceCardList.Remove(c);
                targetCardSet.InsertCard(c, targetCardSet.Cards.Count(), true);
                c.CardSet = targetCardSet;
                sourceCardList.CollectionChanged += OnSourceCardListChanged;
                UpdateCardIndices();
            }
        }

        private void BtnMoveCardDown_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedCardsDown();
        }

        private void BtnMoveCardUp_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedCardsUp();
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            StartPlay(PlayMode.Single);
        }

        private void OnBtnEndPlay(object sender, RoutedEventArgs e)
        {
            StoryboardCurtainIn.Begin();
        }

        /// <summary>
        /// Saves, records the mode and closes the curtain. The switch into play happens in
        /// StoryboardCurtainIn_Completed.
        /// </summary>
        public void StartPlay(PlayMode mode)
        {
            App.Instance.Save(false);
            playMode = mode;
            StoryboardCurtainIn.Begin();
        }

        public bool IsPlaying { get { return playControl != null; } }

        /// <summary>
        /// Runs behind the closed curtain in both directions. If playing, it tears play mode down;
        /// otherwise it builds a PlayControl for the card sets the mode selects. Either way, the
        /// curtain then opens.
        /// </summary>
        private void StoryboardCurtainIn_Completed(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                EndPlaying();
                StoryboardCurtainOut.Begin();
                return;
            }

            List<CardSet> cardSets = new List<CardSet>();
            switch (playMode)
            {
                case PlayMode.All:
                    cardSets = StorageBrowser.GetAllCardSets();
                    break;
                case PlayMode.Single:
                    cardSets.Add(cardSet);
                    break;
                case PlayMode.Selected:
                    cardSets = StorageBrowser.GetSelectedCardSets();
                    break;
                default:
                    break;
            }
            playControl = new PlayControl();
            // Inserted at index 1 of the main container, after the first child in drawing order.
            App.Instance.MainPage.MainContainer.Children.Insert(1, playControl);
            playControl.BtnEndPlay.Click += OnBtnEndPlay;
            playControl.SetCardSets(cardSets);
            playControl.Focus();
            StoryboardCurtainOut.Begin();
        }

        /// <summary>
        /// Stops the play timers, saves settings, unhooks the end button and removes the control;
        /// clearing playControl makes IsPlaying false. The thumbnail stats are then refreshed and
        /// the app is saved.
        /// </summary>
        private void EndPlaying()
        {
            playControl.StopTimers();
            Settings.Instance.Save();
            playControl.BtnEndPlay.Click -= OnBtnEndPlay;
            App.Instance.MainPage.MainContainer.Children.Remove(playControl);
            playControl = null;
            ThumbnailList.UpdateSpacedCardStats();
            App.Instance.Save(false);
        }

        /// <summary>
        /// Carries a thumbnail drag: the dragged card and where it should land relative to the
        /// hovered item.
        /// </summary>
        public class DragDropOperation
        {
            public DropPosition DropPosition { get; set; }

            public object Payload { get; set; }
        }

        /// <summary>
        /// DropPosition is assigned only in CardThumbnailListOnDropQuery, which sets Before or
        /// After; After is also the default value.
        /// </summary>
        public enum DropPosition
        {
            After = 0,
            Before = 1,
            Inside = 2,
        }

        /// <summary>
        /// Selects which card sets StoryboardCurtainIn_Completed collects: the current set, the
        /// storage browser's selected sets, or all sets.
        /// </summary>
        public enum PlayMode
        {
            Single = 0,
            Selected = 1,
            All = 2,
        }
    }
}
