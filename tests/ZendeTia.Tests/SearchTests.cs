/*
 * Drives the card search window through the app's UI: OpenSearch types a term into the main
 * autocomplete box and presses Enter to open the window, Search starts a search and waits for its
 * progress panel to hide, and Rows reads the grid rows that are currently visible. The tests check
 * that a result can be taken into the thumbnail list by click and OK, by double click or by Enter.
 * They also check that the case, whole word and scope toggles change the count, and that a second
 * search or Esc stops a search that is still running.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class SearchTests : AppTest
    {
        /// <summary>
        /// The window is fetched right after Enter, so it must already be open when the key press
        /// returns; the typed term is expected to arrive in the window's SearchText box.
        /// </summary>
        static CardSearchWindow OpenSearch(string text)
        {
            var box = AppSession.Find<AutoCompleteBox>("AutocompleteSearchBox");
            Input.Type(box, text);
            Input.PressKey(box, Key.Enter);
            return (CardSearchWindow)AppSession.Window<CardSearchWindow>();
        }

        static void Search()
        {
            Input.PressKey(AppSession.Find<TextBox>("SearchText"), Key.Enter);
            // Waiting for SearchProgress to hide is what makes ResultCount and the rows readable
            // afterwards; without it the asserts could run against a half-filled grid.
            Assert.True(Host.WaitUntil(() => !Host.IsVisible(AppSession.Find<StackPanel>("SearchProgress"))));
        }

        /// <summary>
        /// Takes every DataGridRow visible at the moment of the call, so it only reflects the
        /// latest search when read after Search has returned.
        /// </summary>
        static DataGridRow[] Rows => Host.All().OfType<DataGridRow>().ToArray();

        [Fact]
        public void SearchFindsTheCardAndSelectsIt()
        {
            // Three cards are opened, then a new empty set is added and its grid clicked, so no
            // card is selected and the later assert proves that taking a result switches to the
            // searched set.
            var set = PlayTests.OpenSetOfCards(3);
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Input.Click(PlayTests.Shown<Button>("New Card Set"));
            Input.Click(Host.All().OfType<Grid>().Last(g => g.DataContext is CardSet));
            var thumbnails = AppSession.Find<ThumbnailList>("ThumbnailList");
            Assert.Null(thumbnails.SelectedCard);

            var window = OpenSearch("a");
            Assert.Equal("a", AppSession.Find<TextBox>("SearchText").Text);
            Search();
            Assert.Equal(3, Rows.Length);
            // Typing a3 narrows the three matches for a to one row, which is the third card,
            // set.Cards[2].
            Input.Type(AppSession.Find<TextBox>("SearchText"), "a3");
            Search();

            Assert.Equal("1", AppSession.Find<TextBlock>("ResultCount").Text);
            // Clicking a row selects its card at once but leaves the window open; only OKButton
            // closes it, with DialogResult true.
            Input.Click(Rows.Single());
            Assert.Same(set.Cards[2], thumbnails.SelectedCard);
            Assert.NotNull(AppSession.Window<CardSearchWindow>());
            Input.Click(AppSession.Find<Button>("OKButton"));
            Assert.Null(AppSession.Window<CardSearchWindow>());
            Assert.True(window.DialogResult);
        }

        /// <summary>
        /// With case ignored, cat occurs in three of the four texts; case sensitivity leaves only
        /// category, whole word drops category, and the two scopes split the three matches as two
        /// and one.
        /// </summary>
        [Theory]
        [InlineData("cat", null, 3)]
        [InlineData("cat", "CaseSensitive", 1)]
        [InlineData("cat", "WholeWord", 2)]
        [InlineData("cat", "ScopeFrontOnly", 2)]
        [InlineData("cat", "ScopeBackOnly", 1)]
        [InlineData("c(at", null, 0)]
        public void SearchHonoursCaseWholeWordAndScope(string pattern, string option, int count)
        {
            PlayTests.OpenSet(true, "--Cat sat", "a The dog", "--category", "a CAT food");
            OpenSearch(pattern);
            // A null option runs the search with no toggle clicked.
            if (option != null) Input.Click(AppSession.Find<ToggleButton>(option));
            Search();

            Assert.Equal(count.ToString(), AppSession.Find<TextBlock>("ResultCount").Text);
            Assert.Equal(count, Rows.Length);
            // A message is expected exactly when nothing is found, which among these rows is only
            // the c(at case.
            Assert.Equal(count == 0, Host.Messages.Any());
        }

        [Fact]
        public void DoubleClickOrEnterTakesTheResult()
        {
            // Forty cards all match q, and Rows[1] is expected to be set.Cards[1], so results are
            // listed in card order.
            var set = PlayTests.OpenSetOfCards(40);
            OpenSearch("q");
            Search();
            Assert.Equal("40", AppSession.Find<TextBlock>("ResultCount").Text);
            Input.DoubleClick(Rows[1]);
            Assert.Null(AppSession.Window<CardSearchWindow>());
            Assert.Same(set.Cards[1], AppSession.Find<ThumbnailList>("ThumbnailList").SelectedCard);

            // SearchButton reopens the window and Rows[2] is clicked without a new search, so the
            // earlier results are expected still to be listed.
            Input.Click(AppSession.Find<Button>("SearchButton"));
            Input.Click(Rows[2]);
            // Enter on the selected row closes the window just as the double click did.
            Input.PressKey(Rows[2], Key.Enter);
            Assert.Null(AppSession.Window<CardSearchWindow>());
            Assert.Same(set.Cards[2], AppSession.Find<ThumbnailList>("ThumbnailList").SelectedCard);
        }

        [Fact]
        public void SearchingAgainOrEscStopsARunningSearch()
        {
            PlayTests.OpenSetOfCards(40);
            var window = OpenSearch("q");
            var cancelled = (TextBlock)window.FindName("SearchCancelled");

            // Enter starts a search without waiting for it, and the window's Search button,
            // clicked while it runs, stops it, leaving SearchCancelled shown and a count of 0.
            Input.PressKey(AppSession.Find<TextBox>("SearchText"), Key.Enter);
            Input.Click(Host.Descendants(window).OfType<Button>().First(b => Equals(b.Content, "Search")));
            Assert.True(Host.WaitUntil(() => cancelled.Visibility == Visibility.Visible));
            Assert.Equal("0", AppSession.Find<TextBlock>("ResultCount").Text);

            Input.PressKey(AppSession.Find<TextBox>("SearchText"), Key.Enter);
            // Esc during a running search closes the window with DialogResult false and still
            // cancels the search; the closed window's elements stay readable through FindName.
            Input.PressKey(AppSession.Find<TextBox>("SearchText"), Key.Escape);
            Assert.Null(AppSession.Window<CardSearchWindow>());
            Assert.False(window.DialogResult);
            Assert.True(Host.WaitUntil(() => cancelled.Visibility == Visibility.Visible));
            Assert.Equal("0", ((TextBlock)window.FindName("ResultCount")).Text);
        }
    }
}
