/*
 * Builds a card set through the app's import, opens it and plays it. The tests check the counters,
 * the card statuses, the spaced-repetition values and the play controls. OpenSet creates a group
 * and a set, imports a text file, restarts, and then sets Settings.Instance.PlayMode, which
 * chooses normal or spaced play. The helpers below read the play screen by element name. Face()
 * and Counts() turn the screen into short strings, so the expected state after each step fits in
 * one assertion. Settings.Instance is shared, and the end-of-play test shows that the delay and
 * mode survive a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class PlayTests : AppTest
    {
        /// <summary>A fresh machine with one group holding a set of cards q1/a1, q2/a2, ... (imported), the set opened.</summary>
        internal static CardSet OpenSetOfCards(int count, bool normalMode = true) =>
            OpenSet(normalMode, Enumerable.Range(1, count).SelectMany(i => new[] { "--q" + i, "a a" + i }).ToArray());

        /// <summary>The same with the lines of the imported file given.</summary>
        internal static CardSet OpenSet(bool normalMode, params string[] lines)
        {
            AppSession.StartFresh();
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Input.Click(Shown<Button>("New Card Group"));
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Input.Click(Shown<Button>("New Card Set"));
            var file = Path.Combine(AppSession.Documents, "cards.txt");
            File.WriteAllLines(file, lines);
            Input.PickFile(file);
            Input.Click(AppSession.Find<Button>("BtnImport"));
            AppSession.Restart();
            // PlayMode is set after the restart because a restart brings back the saved settings,
            // as the end-of-play test shows.
            Settings.Instance.PlayMode = normalMode;
            // The set's header is the first Grid bound to a CardSet; clicking it opens the set,
            // and the bound CardSet is returned so tests can check card fields.
            var header = Host.All().OfType<Grid>().First(g => g.DataContext is CardSet);
            Input.Click(header);
            return (CardSet)header.DataContext;
        }

        internal static T Shown<T>(string content) where T : ContentControl =>
            Host.All().OfType<T>().First(c => Equals(c.Content, content) && Host.IsVisible(c));

        static CardSet Play(int count, bool normalMode = true)
        {
            var set = OpenSetOfCards(count, normalMode);
            Click("BtnPlay");
            return set;
        }

        static void Click(string name) => Input.Click(AppSession.Find<FrameworkElement>(name));
        static string Text(string name) => AppSession.Find<TextBlock>(name).Text;
        static PlayControl PlayScreen => Host.All().OfType<PlayControl>().SingleOrDefault();

        /// <summary>The text on the face shown in play, and which face.</summary>
        static string Face() => AppSession.Find<ContentControl>("CardFaceCanvasContainer").Content is Canvas c
            ? string.Concat(c.Children.OfType<RichTextBox>().SelectMany(r => r.Blocks.OfType<Paragraph>()).SelectMany(p => p.Inlines.OfType<Run>()).Select(r => r.Text))
                + "/" + Text("txtFrontBack") : "";

        static void SetDelay(string seconds)
        {
            var delay = AppSession.Find<TextBox>("TxtAdvanceDelay");
            // Ctrl+A selects the old value so the typed text replaces it, and Enter commits it.
            Input.PressKey(delay, Key.A, ModifierKeys.Control);
            Input.Type(delay, seconds);
            Input.PressKey(delay, Key.Enter);
        }

        /// <summary>
        /// Gives the new, missed and correct counts, such as "3 0 0" for three unplayed cards.
        /// </summary>
        static string Counts() => $"{Text("txtNew")} {Text("txtMissed")} {Text("txtCorrect")}";

        static void View(string view)
        {
            Click("cbPlaySelection");
            Input.Click(Shown<ComboBoxItem>(view));
        }

        [Fact]
        public void NormalModeSetsStatusesAndEachViewShowsItsCards()
        {
            var set = Play(3);

            Assert.Equal("q1/Front", Face());
            Assert.Equal("3 0 0", Counts());
            Click("BtnCorrect");
            Click("BtnIncorrect");
            // Correct on q1 and Incorrect on q2 give one of each, and play moves on to q3, whose
            // status is still Undefined.
            Assert.Equal(("1 1 1", "q3/Front", "Undefined"), (Counts(), Face(), Text("txtCardStatus")));
            Click("BtnCorrect");
            Assert.Equal(new[] { Card.ctCorrect, Card.ctMissed, Card.ctCorrect }, set.Cards.Select(c => c.Status));
            // Once every card is graded, the selection switches to Withdrawn and no face is shown.
            Assert.Equal(("0 1 2", "Withdrawn", ""), (Counts(), ((ComboBoxItem)AppSession.Find<ComboBox>("cbPlaySelection").SelectedItem).Content, Face()));

            View("Review");
            // Review holds the two correct cards, q1 and q3; marking q1 incorrect removes it and
            // leaves one.
            Assert.Equal(("2", "q1/Front"), (Text("TxtCardCount"), Face()));
            Click("BtnIncorrect");
            Assert.Equal(("1", "q3/Front", "0 2 1"), (Text("TxtCardCount"), Face(), Counts()));
            View("Missed");
            // Missed now holds q1 and q2; marking q1 correct leaves q2.
            Assert.Equal(("2", "Missed"), (Text("TxtCardCount"), Text("txtCardStatus")));
            Click("BtnCorrect");
            Assert.Equal(("1", "q2/Front"), (Text("TxtCardCount"), Face()));
            View("All cards");
            Assert.Equal(("3", "q1/Front"), (Text("TxtCardCount"), Face()));
        }

        [Fact]
        public void SpacedRepetitionGradesCardsAndReviewsTheMissed()
        {
            var set = Play(3, normalMode: false);
            var today = DateTime.Now.Date;

            Assert.True(Host.IsVisible(AppSession.Find<Button>("BtnExcellent")));
            Assert.False(Host.IsVisible(AppSession.Find<Button>("BtnCorrect")));
            Assert.Equal("3 0 0", Counts());
            Click("BtnFail");
            Click("BtnGood");
            Assert.Equal("1 1 1", Counts());
            var (failed, good) = (set.Cards[0], set.Cards[1]);
            // Fail from an ease of 2.5 gives 1.7 (rounded), an interval of 1 and a next view
            // today; Good keeps 2.5 and schedules the card two days ahead.
            Assert.Equal((1.7, 1, 1, today, today), (Math.Round(failed.EF, 2), failed.IV, failed.Iteration, failed.LastViewed, failed.NextView));
            Assert.Equal((2.5, 2, 2, today, today.AddDays(2)), (good.EF, good.IV, good.Iteration, good.LastViewed, good.NextView));
            Assert.Equal(("q3/Front", "Not Started"), (Face(), Text("txtCardStatus")));

            // Reviewing the missed cards shows only q1; Excellent moves it to tomorrow at
            // iteration 2, clears the check box and returns to q3.
            Click("ReviewMissedCheckBox");
            Assert.Equal("q1/Front", Face());
            Assert.Equal("1", Text("TxtCardCount"));
            Click("BtnExcellent");
            Assert.Equal((1, 2, today.AddDays(1)), (failed.IV, failed.Iteration, failed.NextView));
            Assert.False(AppSession.Find<CheckBox>("ReviewMissedCheckBox").IsChecked);
            Assert.Equal("q3/Front", Face());
            Assert.Equal("1 0 2", Counts());
            Click("BtnResetToNew");
            // Reset puts the ease back to 2.5 and clears NextView.
            Assert.Equal(("3 0 0", 2.5, null), (Counts(), good.EF, good.NextView));
        }

        [Fact]
        public void EndSavesStatisticsAndSettingsAndShowsTheSelectedCardsStats()
        {
            Play(2, normalMode: false);
            SetDelay("3");
            // In spaced play, F grades the first card as a fail, so the card is scheduled for
            // today.
            Input.PressKey(PlayScreen, Key.F);

            Click("BtnEndPlay");

            Assert.Null(PlayScreen);
            Assert.Equal("Status: Scheduled Today", Text("StatStatus"));
            AppSession.Restart();
            // The delay, the play mode and the card's next view all come back after a restart.
            Assert.Equal(3, Settings.Instance.AdvanceDelay);
            Assert.False(Settings.Instance.PlayMode);
            var card = ((CardSet)Host.All().OfType<Grid>().First(g => g.DataContext is CardSet).DataContext).Cards[0];
            Assert.Equal(DateTime.Now.Date, card.NextView);
        }

        [Fact]
        public void TimedPlayFlipsAndAdvancesWithProgress()
        {
            Play(2);
            SetDelay("1");
            var progress = AppSession.Find<ProgressBar>("ProgressBarClock");

            // btnPlay toggles timed play on the play screen; BtnPlay is the button that opened
            // that screen.
            Click("btnPlay");
            Assert.True(Host.IsVisible(progress));
            // With a 1-second delay the bar reaches 30 within 900 ms; the card then flips to its
            // back and moves on to the next card.
            Assert.True(Host.WaitUntil(() => progress.Value >= 30, 900));
            Assert.True(Host.WaitUntil(() => Face() == "a1/Back", 1500));
            Assert.True(Host.WaitUntil(() => Face() == "q2/Front", 1500));
            Click("btnPlay");
            Assert.False(Host.IsVisible(progress));
            // While paused, the card stays on q2 for longer than a full delay.
            Host.Wait(1200);
            Assert.Equal("q2/Front", Face());
            Click("btnPlay");
            Click("BtnEndPlay");
            // After play ends, a wait longer than the delay still finds no play screen.
            Host.Wait(1200);
            Assert.Null(PlayScreen);
        }

        [Theory]
        [InlineData(true, "CorrectButton")]
        [InlineData(false, "FailButton")]
        public void AutoPromptAsksAndGradesTheCard(bool normalMode, string answer)
        {
            var set = Play(2, normalMode);
            Settings.Instance.AutoPrompt = true;
            SetDelay("1");

            Click("btnPlay");
            // With AutoPrompt on, flipping to the back opens the Answer window; the button clicked
            // grades the card and moves on.
            Assert.True(Host.WaitUntil(() => AppSession.Window<Answer>() != null, 3000));
            Assert.Equal("a1/Back", Face());
            Input.Click(AppSession.Find<Button>(answer));

            Assert.Null(AppSession.Window<Answer>());
            Assert.Equal("q2/Front", Face());
            // Normal mode records a status; in spaced mode, FailButton leaves the card scheduled
            // for today.
            Assert.Equal(normalMode ? Card.ctCorrect : "Scheduled Today", normalMode ? set.Cards[0].Status : set.Cards[0].SpacedStatus);
        }

        [Fact]
        public void ControlsMoveFlipShuffleGoToAndReset()
        {
            var set = Play(3);

            Click("btnNext");
            Assert.Equal("q2/Front", Face());
            // Previous from q2 goes to q1 and then wraps round to q3.
            Click("btnPrev");
            Click("btnPrev");
            Assert.Equal("q3/Front", Face());
            Click("FlipButton");
            Assert.Equal("a3/Back", Face());
            Click("FlipButton");
            Assert.Equal("q3/Front", Face());
            Click("BacksFirstCheckBox");
            Assert.Equal("a3/Back", Face());
            // Next from the last card wraps round to the first, which shows a1 because backs come
            // first.
            Click("btnNext");
            Assert.Equal("a1/Back", Face());
            Click("BacksFirstCheckBox");

            GoTo("2", Key.Enter);
            Assert.Equal("2", Text("TxtCardIndex"));
            GoTo("3", null);
            Assert.Equal("3", Text("TxtCardIndex"));
            // The set has three cards: 4 is not accepted and Escape cancels the 1, so the index
            // stays at 3.
            GoTo("4", null);
            GoTo("1", Key.Escape);
            Assert.Equal("3", Text("TxtCardIndex"));

            // Right wraps round to q1, Left comes back to q3, and Ctrl flips that card.
            Input.PressKey(PlayScreen, Key.Right);
            Input.PressKey(PlayScreen, Key.Left);
            Input.PressKey(PlayScreen, Key.Ctrl);
            Assert.Equal("a3/Back", Face());
            // Up grades q3 correct and moves on, wrapping round to q1, which M then grades missed;
            // q2 stays new.
            Input.PressKey(PlayScreen, Key.Up);
            Input.PressKey(PlayScreen, Key.M);
            Assert.Equal(new[] { Card.ctMissed, Card.ctNewUnviewed, Card.ctCorrect }, set.Cards.Select(c => c.Status));

            Click("BtnResetToNew");
            Assert.Equal("3 0 0", Counts());
            Click("btnShuffle");
            // Shuffling returns to the first position and keeps all three cards.
            Assert.Equal("1", Text("TxtCardIndex"));
            Assert.Equal("3", Text("TxtCardCount"));

            // shuffled, played and paused: the card shown is the card graded
            while (Face() == "q1/Front") Click("btnShuffle");
            Click("btnPlay");
            Click("btnPlay");
            // The shown card is found by its front text, because the shuffle hides which index it
            // holds.
            var shown = set.Cards.Single(c => Face() == Storage.GetCardFaceText(c.storage, true).Single() + "/Front");
            Click("BtnCorrect");
            // Only one card has left New, and it is the card that was shown.
            Assert.Equal(new[] { Card.ctCorrect }, set.Cards.Where(c => c.Status != Card.ctNewUnviewed).Select(c => c.Status));
            Assert.Equal(Card.ctCorrect, shown.Status);
        }

        static void GoTo(string number, Key? key)
        {
            Click("GotoCardButton");
            var dialog = AppSession.Window<GotoCardDialog>();
            Input.Type(AppSession.Find<TextBox>("CardNumber"), number);
            // With no key given, the dialog's OK button accepts; in both cases the dialog must be
            // closed afterwards.
            if (key == null) Input.Click(AppSession.Find<Button>("OKButton"));
            else Input.PressKey(dialog, key.Value);
            Assert.Null(AppSession.Window<GotoCardDialog>());
        }

        /// <summary>
        /// Each row gives the grade key, the starting iteration, interval and ease, then the
        /// expected ease, interval, iteration and days to the next view. From iteration 3 on, Good
        /// gives the old interval times the ease (4×2.5=10, 10×2.5=25) and that many days. F and O
        /// lower the ease (2.5 to 1.7, 1.4 to 1.3) and set the next view to today.
        /// </summary>
        [Theory]
        [InlineData(Key.F, 1, 2, 2.5, 1.7, 1, 1, 0)]
        [InlineData(Key.O, 3, 6, 1.4, 1.3, 1, 1, 0)]
        [InlineData(Key.E, 1, 1, 2.5, 2.5, 1, 2, 1)]
        [InlineData(Key.G, 2, 1, 2.5, 2.5, 2, 3, 2)]
        [InlineData(Key.G, 2, 3, 2.5, 2.5, 4, 3, 4)]
        [InlineData(Key.G, 3, 4, 2.5, 2.5, 10, 4, 10)]
        [InlineData(Key.E, 3, 4, 2.3, 2.3, 10, 4, 10)]
        [InlineData(Key.G, 4, 10, 2.5, 2.5, 25, 5, 25)]
        public void SpacedGradeSetsEaseIntervalAndNextView(Key grade, int iteration, int iv, double ef, double newEf, int newIv, int newIteration, int days)
        {
            // Starts the only card from the given iteration, interval and ease, then grades it
            // with one key press.
            var card = OpenSetOfCards(1, normalMode: false).Cards[0];
            card.Iteration = iteration;
            card.IV = iv;
            card.EF = ef;
            Click("BtnPlay");

            Input.PressKey(null, grade);

            Assert.Equal((newEf, newIv, newIteration), (Math.Round(card.EF, 2), card.IV, card.Iteration));
            Assert.Equal((DateTime.Now.Date, DateTime.Now.Date.AddDays(days)), (card.LastViewed, card.NextView));
        }

        [Fact]
        public void PlaySelectedAndPlayAllTakeTheirSets()
        {
            OpenSetOfCards(2);
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Input.Click(Shown<Button>("New Card Set"));
            Input.Click(Host.All().OfType<Grid>().Last(g => g.DataContext is CardSet));
            Click("BtnAddCard");

            // The first set has two imported cards and the new set has one added card, so one set
            // gives 1 while the group, or everything, gives 3.
            Click("BtnPlaySelected");
            Assert.Equal("1", Text("TxtCardCount"));
            Click("BtnEndPlay");
            Input.Click(Host.All().OfType<Grid>().First(g => g.DataContext is CardGroup));
            Click("BtnPlaySelected");
            Assert.Equal("3", Text("TxtCardCount"));
            Click("BtnEndPlay");
            Click("BtnPlayAll");
            Assert.Equal("3", Text("TxtCardCount"));
        }

        [Fact]
        public void ClosingTheWindowWhilePlayingAsksFirst()
        {
            Play(2);

            // With nothing graded, the plain exit confirmation appears and Cancel keeps play
            // going. After a grade the save confirmation appears instead, and Yes keeps that grade
            // across a restart.
            Click("BtnCloseApp");
            Assert.NotNull(AppSession.Window<ExitConfirmation>());
            Input.Click(AppSession.Find<Button>("CancelButton"));
            Assert.True(Host.IsRunning);
            Assert.NotNull(PlayScreen);
            Click("BtnCorrect");
            Click("BtnCloseApp");
            Assert.NotNull(AppSession.Window<ExitSaveConfirmation>());
            Click("YesButton");

            Assert.False(Host.IsRunning);
            AppSession.Restart();
            Assert.Equal(Card.ctCorrect, ((CardSet)Host.All().OfType<Grid>().First(g => g.DataContext is CardSet).DataContext).Cards[0].Status);
        }
    }
}
