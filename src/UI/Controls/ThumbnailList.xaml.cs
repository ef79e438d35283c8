/*
 * Wraps the thumbnail list box. SelectedCard and SelectedCards read and write its selection. Every
 * selection change tells the main content to update and refills the selected card's statistics.
 */
using System.Collections;
using System.Windows.Controls;

namespace ZendeTia
{
    /// <summary>
    /// The thumbnails of the cards of the open card set, and the spaced statistics of the selected card.
    /// </summary>
    public partial class ThumbnailList : UserControl
    {
        public ThumbnailList()
        {
            InitializeComponent();
        }

        public Card SelectedCard
        {
            // Gives null when nothing is selected or the item is not a Card.
            get { return ListBoxCardThumbnails.SelectedItem as Card; }
            set { ListBoxCardThumbnails.SelectedItem = value; }
        }

        public IList SelectedCards
        {
            get { return ListBoxCardThumbnails.SelectedItems; }
            set
            {
                ListBoxCardThumbnails.SelectionChanged -= ListBoxCardThumbnails_SelectionChanged;
                ListBoxCardThumbnails.SelectedItems.Clear();
                foreach (var card in value)
                {
                    ListBoxCardThumbnails.SelectedItems.Add(card);
                }
                ListBoxCardThumbnails.SelectionChanged += ListBoxCardThumbnails_SelectionChanged;
                // The handler ignores its arguments, so null is enough.
                ListBoxCardThumbnails_SelectionChanged(this, null);
            }
        }

        public void ListBoxCardThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Instance.MainContent.UpdateCardSelection();
            UpdateSpacedCardStats();
        }

        public void UpdateSpacedCardStats()
        {
            Card card = SelectedCard;
            // All four lines are blank when no card is selected, and the date lines are also blank
            // when their date is unset; an IV of 3 shows "Interval: 3 day(s)".
            SpacedCardStats.StatStatus.Text = card == null ? "" : "Status: " + card.SpacedStatus;
            SpacedCardStats.StatInterval.Text = card == null ? "" : "Interval: " + card.IV + " day(s)";
            SpacedCardStats.StatLast.Text = card == null || card.LastViewed == null ? "" : "Last viewed: " + card.LastViewed.Value.ToShortDateString();
            SpacedCardStats.StatNext.Text = card == null || card.NextView == null ? "" : "Next view: " + card.NextView.Value.ToShortDateString();
        }
    }
}
