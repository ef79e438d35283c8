using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class CardsTests : AppTest
    {
        /// <summary>
        /// Looked up afresh on each use, so it throws while the thumbnail list is not on screen.
        /// </summary>
        static CardThumbnailListBox List => AppSession.Find<CardThumbnailListBox>("ListBoxCardThumbnails");

        /// <summary>
        /// Clicks the first visible ContentControl whose content is exactly this string, which is
        /// how the menu entries without an x:Name are reached; First throws when none matches.
        /// </summary>
        static void Click(string shown) =>
            Input.Click(Host.All().Where(Host.IsVisible).OfType<ContentControl>().First(c => c.Content as string == shown));

        /// <summary>A new group (if asked) and a new set in it through the storage browser's New menu; the set opened.</summary>
        internal static CardSet OpenNewSet(bool newGroup = true)
        {
            if (newGroup)
            {
                Input.Click(AppSession.Find<Button>("BtnNew"));
                Click("New Card Group");
            }
            // The New menu is opened a second time for the set, and the set is then read from the
            // tree's selection, so this relies on the program selecting the set it has just
            // created.
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Click("New Card Set");
            return OpenSet((CardSet)AppSession.Find<TreeViewEx>("TreeViewStorage").SelectedItem);
        }

        /// <summary>A click on the set's header in the storage tree (the last set when none is named).</summary>
        internal static CardSet OpenSet(CardSet set = null)
        {
            // Grids whose parent is a TreeViewItem are the headers; the last one in Host.All order
            // that carries the set (or any set) is clicked.
            var header = Host.All().OfType<Grid>().Last(g => g.Parent is TreeViewItem && (set == null ? g.DataContext is CardSet : g.DataContext == set));
            Input.Click(header);
            return (CardSet)header.DataContext;
        }

        internal static void AddCards(int count)
        {
            for (int i = 0; i < count; i++) Input.Click(AppSession.Find<Button>("BtnAddCard"));
        }

        /// <summary>
        /// Reads every child element of the set's storage in document order, not only the card
        /// elements; an element without the attribute gives null.
        /// </summary>
        static string[] SavedOrder(CardSet set) => set.StorageElement.Elements().Select(e => (string)e.Attribute("Tag")).ToArray();

        /// <summary>Tags the cards' storage elements 0, 1, 2, ... so that the order in storage can be read.</summary>
        static void Tag(CardSet set)
        {
            int i = 0;
            // Numbers follow set.Cards, so SavedOrder returns "0", "1", "2" until the program
            // moves an element.
            foreach (var c in set.Cards) c.storage.SetAttributeValue("Tag", i++);
        }

        /// <summary>
        /// Both the add button and the empty-view placeholder must create exactly one card, select
        /// it and show the front designer.
        /// </summary>
        [Theory]
        [InlineData("BtnAddCard")]
        [InlineData("CardViewPlaceholder")]
        public void AddCardAppendsItAndSelectsIt(string start)
        {
            AppSession.StartFresh();
            var set = OpenNewSet();

            Input.Click(AppSession.Find<FrameworkElement>(start));

            var card = Assert.Single(set.Cards);
            Assert.Same(card, List.SelectedItem);
            Assert.Single(set.StorageElement.Elements("card"));
            Assert.True(Host.IsVisible(AppSession.Find<CardFaceDesigner>("DesignerFront")));
        }

        [Fact]
        public void DeleteButtonAsksThenRemovesTheSelectedCardsFromSetAndStorage()
        {
            AppSession.StartFresh();
            var set = OpenNewSet();
            AddCards(3);
            var keep = set.Cards[1];
            Input.Click(Item(0));
            // Control adds item 2 to the selection and leaves the middle card unselected; no
            // answer is queued, so the confirmation returns OK and the delete goes ahead.
            Input.Click(Item(2), ModifierKeys.Control);

            Input.Click(AppSession.Find<Button>("BtnDeleteCards"));

            Assert.Equal("Delete cards: Do you want to delete 2 card(s)?", Host.Messages.Last());
            Assert.Equal(new[] { keep }, set.Cards);
            Assert.Single(set.StorageElement.Elements("card"));
            Assert.Same(keep, List.SelectedItem);
            // The remaining card is renumbered, so the list shows 1 and not 2.
            Assert.Equal(new[] { "1" }, Indices());
        }

        [Fact]
        public void DeleteKeyCancelledKeepsTheCards()
        {
            AppSession.StartFresh();
            var set = OpenNewSet();
            AddCards(2);
            // Without this, the MessageBox would return OK and the cards would be deleted.
            Input.AnswerMessageBox(MessageBoxResult.Cancel);

            Input.PressKey(Item(1), Key.Delete);

            Assert.Equal("Delete cards: Do you want to delete 1 card(s)?", Host.Messages.Last());
            Assert.Equal(2, set.Cards.Count);
            Assert.Equal(2, set.StorageElement.Elements("card").Count());
        }

        [Fact]
        public void MoveDownAndUpChangeTheOrderOfTheSelectedCardsInSetAndStorage()
        {
            AppSession.StartFresh();
            var set = OpenNewSet();
            AddCards(3);
            Tag(set);
            var selected = set.Cards.Take(2).ToArray();
            Input.Click(Item(0));
            Input.Click(Item(1), ModifierKeys.Control);

            // Cards 0 and 1 move down past card 2, giving 2, 0, 1; Index is one-based, so the
            // first selected card is now at 2.
            Input.Click(AppSession.Find<Button>("BtnMoveCardDown"));
            Assert.Equal(new[] { "2", "0", "1" }, SavedOrder(set));
            Assert.Equal(new[] { "1", "2", "3" }, Indices());
            Assert.Equal(2, selected[0].Index);
            // The selection is already at the bottom, so a second move down leaves the order
            // unchanged.
            Input.Click(AppSession.Find<Button>("BtnMoveCardDown"));
            Assert.Equal(new[] { "2", "0", "1" }, SavedOrder(set));
            Input.Click(AppSession.Find<Button>("BtnMoveCardUp"));
            // The first move up restores 0, 1, 2; the second, at the top, changes nothing.
            Input.Click(AppSession.Find<Button>("BtnMoveCardUp"));

            Assert.Equal(new[] { "0", "1", "2" }, SavedOrder(set));
            Assert.Equal(set.Cards.Select(c => c.storage), set.StorageElement.Elements());
            Assert.Equal(selected, List.SelectedItems.Cast<Card>().OrderBy(c => c.Index));
        }

        static UIElement Item(int index) => (UIElement)List.ItemContainerGenerator.ContainerFromIndex(index);

        /// <summary>The indices shown in the thumbnail list, top to bottom.</summary>
        static string[] Indices() => List.GetContainers().Select(c => Host.Descendants((UIElement)c).OfType<TextBlock>().First().Text).ToArray();

        /// <summary>
        /// Dragging card 0 with a drop point offset by y from the target's top-left: 100 lands on
        /// the lower half of item 2, so the card goes after it (1 2 0); 0 hits its upper half, so
        /// the card goes before it (1 0 2); onto = -1 drops on the list itself, and the card ends
        /// last.
        /// </summary>
        [Theory]
        [InlineData(2, 100, "1 2 0")] // onto the lower half of the last item: after it
        [InlineData(2, 0, "1 0 2")]   // onto its upper half: before it
        [InlineData(-1, 0, "1 2 0")]  // onto the list below the items: at the end
        public void DraggingAThumbnailReordersTheCards(int onto, double y, string order)
        {
            AppSession.StartFresh();
            var set = OpenNewSet();
            AddCards(3);
            Tag(set);
            var dragged = set.Cards[0];

            // Input.Drag throws unless the drag and drop manager's assembly is loaded.
            Input.Drag(Item(0), onto < 0 ? List : Item(onto), new Point(0, y));

            Assert.Equal(order.Split(' '), SavedOrder(set));
            Assert.Equal(set.Cards.Select(c => c.storage), set.StorageElement.Elements());
            Assert.Same(dragged, List.SelectedItem);
            Assert.Equal(new[] { "1", "2", "3" }, Indices());
        }

        [Fact]
        public void MoveCardButtonMovesTheSelectedCardsToTheChosenSet()
        {
            AppSession.StartFresh();
            // The target set is created first with its own group; the source set goes into the
            // same group and is the one left open.
            var target = OpenNewSet();
            var source = OpenNewSet(false);
            AddCards(3);
            Tag(source);
            var moved = new[] { source.Cards[2], source.Cards[0] };

            // Cards 2 and then 0 are moved one at a time; IndexOf is read anew on each pass, since
            // a move shrinks the source list.
            foreach (var card in moved)
            {
                Input.Click(Item(source.Cards.IndexOf(card)));
                Input.Click(AppSession.Find<Button>("BtnMoveCard"));
                // Takes the last TextBlock bound to the target set, expecting it to be the entry
                // in the chooser that BtnMoveCard opened rather than the one in the storage tree.
                Input.Click(Host.All().OfType<TextBlock>().Last(t => t.DataContext == target));
                Click("Confirm");
            }

            Assert.Single(source.Cards);
            // Moved cards are appended to the target in the order they were moved, not in their
            // old order.
            Assert.Equal(moved, target.Cards);
            Assert.Same(target, moved[1].CardSet);
            Assert.Equal(moved.Select(c => c.storage), target.StorageElement.Elements());
            Input.Click(AppSession.Find<Button>("BtnSave"));
            AppSession.Restart();
            // After the restart, CardSets[0] is the target because it was created first; the Tag
            // attributes surviving the restart show that the save wrote the new order.
            Assert.Equal(new[] { "2", "0" }, SavedOrder(AppSession.Find<StorageBrowser>("StorageBrowser").CardGroups.Single().CardSets[0]));
        }

        /// <summary>
        /// Typing into a text box on the front face must replace the front thumbnail with a new
        /// 80-pixel-wide WriteableBitmap that rendered one element holding the text box and is
        /// shown by the list item; the back face has none.
        /// </summary>
        [Fact]
        public void ChangesOnAFaceRenderTheCardsThumbnailInTheList()
        {
            AppSession.StartFresh();
            OpenNewSet();
            AddCards(1);
            var card = (Card)List.SelectedItem;
            Input.Click(AppSession.Find<CardFaceDesigner>("DesignerFront"));
            Input.Click(AppSession.Find<Button>("BtnInsertTextBox"));
            var before = card.FrontFace.Thumbnail;

            Input.Type(Host.All().OfType<RichTextBox>().First(), "Hello");

            var thumbnail = Assert.IsType<WriteableBitmap>(card.FrontFace.Thumbnail);
            Assert.NotSame(before, thumbnail);
            Assert.Equal(80, thumbnail.PixelWidth);
            Assert.Single(Host.Descendants(Assert.Single(thumbnail.RenderedElements)).OfType<RichTextBox>());
            Assert.Same(thumbnail, Host.Descendants(Item(0)).OfType<Image>().First().Source);
            Assert.Null(card.BackFace.Thumbnail);
            Assert.Equal("Status: Not Started", AppSession.Find<TextBlock>("StatStatus").Text);
        }

        /// <summary>
        /// The forty-first add is refused: the count stays at 40, and the licence window opens only
        /// after the trial notice is closed with OK.
        /// </summary>
        [Fact]
        public void AtFortyCardsInStorageAddCardShowsTheTrialNoticeThenTheLicenceScreen()
        {
            AppSession.StartFresh();
            var set = OpenNewSet();
            AddCards(40);
            Assert.Equal(40, set.Cards.Count);

            Input.Click(AppSession.Find<Button>("BtnAddCard"));

            Assert.Equal(40, set.Cards.Count);
            Assert.Null(AppSession.Window<LicenseCode>());
            Input.Click(AppSession.Window<TrialMode>().FindName("OKButton") as Button);
            Assert.Null(AppSession.Window<TrialMode>());
            Assert.NotNull(AppSession.Window<LicenseCode>());
        }
    }
}
