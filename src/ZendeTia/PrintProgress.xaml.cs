/*
 * Flattens the card sets into one list and prints it through a PrintDocument that asks for pages
 * one at a time. Each PrintPage call fills a fresh layout from the shared counter printed and asks
 * for another page while cards remain, and EndPrint then closes the window with a true
 * DialogResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Printing;

namespace ZendeTia
{
    /// <summary>
    /// Prints card sets, each card's front beside its back: six cards a portrait page (Print6), four a landscape page (Print4).
    /// </summary>
    public partial class PrintProgress : ChildWindow
    {
        private List<Card> cards;
        private int printed;

        public PrintProgress()
        {
            InitializeComponent();
        }

        public void PrintCardSets(List<CardSet> cardSets)
        {
            cards = cardSets.SelectMany(set => set.Cards).ToList();
            printed = 0;
            ProgressBar.Maximum = cards.Count;
            var document = new PrintDocument();
            document.PrintPage += Document_PrintPage;
            document.EndPrint += (s, e) => DialogResult = true;
            document.Print("ZendeTia cards");
        }

        private void Document_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Chosen per page from the printable area, so a square area counts as portrait.
            bool portrait = e.PrintableArea.Height >= e.PrintableArea.Width;
            Page page = portrait ? new Print6() : new Print4();
            int slots = portrait ? 6 : 4;
            // 14 cards in portrait give pages of 6, 6 and 2, leaving slots 3 to 6 of the last page
            // empty; slot 3, for example, fills card3front and card3back.
            for (int slot = 1; slot <= slots && printed < cards.Count; slot++, printed++)
            {
                ((ContentControl)page.FindName("card" + slot + "front")).Content = new Viewbox { Child = cards[printed].FrontFace.GetCanvas() };
                ((ContentControl)page.FindName("card" + slot + "back")).Content = new Viewbox { Child = cards[printed].BackFace.GetCanvas() };
            }
            ProgressBar.Value = printed;
            e.PageVisual = page;
            e.HasMorePages = printed < cards.Count;
        }
    }
}
