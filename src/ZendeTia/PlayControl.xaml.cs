/*
 * Runs a flash-card study view: the cards of the given sets are flattened into one list, and a
 * filtered and possibly shuffled list of indices into it, cardOrder, sets the play order, with
 * curCardIndex marking the card shown. Two grading schemes share the view: when
 * Settings.Instance.PlayMode is true each card carries a Status graded by Correct/Incorrect,
 * otherwise a spaced-repetition schedule (EF, Iteration, IV, LastViewed, NextView) is graded 0 to
 * 5 through SetCard. A change to the cards, the view or a checkbox runs SetReview, then
 * SetReviewCounts, then ShowCardFace, so the order, the counters and the displayed face stay in
 * step. An optional play clock flips each card after AdvanceDelay seconds and then either prompts
 * for an answer or moves on, while a faster timer fills a progress bar. Keys, buttons and the
 * answer dialog all call the same click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Telerik.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace ZendeTia
{
    public partial class PlayControl : UserControl
    {
        #region " Load Controls "

        /// <summary>
        /// Registered with an empty change callback, so setting this property only stores the
        /// value.
        /// </summary>
        public static readonly DependencyProperty CardFaceCanvasProperty =
            DependencyProperty.Register("CardFaceCanvas", typeof(Canvas), typeof(PlayControl), new PropertyMetadata(null, OnCardFaceCanvasPropertyChanged));
        public Canvas CardFaceCanvas
        {
            get { return GetValue(CardFaceCanvasProperty) as Canvas; }
            set { SetValue(CardFaceCanvasProperty, value); }
        }

        static void OnCardFaceCanvasPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Every card of the loaded sets, in set order; grading handlers write straight to these
        /// Card objects, and cardOrder holds positions in this list.
        /// </summary>
        List<Card> cards;
        /// <summary>
        /// Positions in cards for the current view, in play order; the SetReview methods replace
        /// the list, so a position into it is only valid until the next rebuild.
        /// </summary>
        List<int> cardOrder;
        /// <summary>
        /// Position in cardOrder of the card shown, or -1 when the view is empty; most handlers
        /// return at once on -1.
        /// </summary>
        int curCardIndex = 0;
        /// <summary>
        /// Non-null only while the play clock runs, so handlers use clockTimer != null to tell
        /// whether play is active.
        /// </summary>
        DispatcherTimer clockTimer;
        /// <summary>
        /// Ticks every AdvanceDelay * 10 ms, about 100 ticks per clock period: with a delay of 3 s
        /// it ticks every 30 ms, and 100 ticks take 3000 ms.
        /// </summary>
        DispatcherTimer progressBarTimer;
        /// <summary>
        /// Filled only by CalculateNormalReviewCounts; the Correct/Incorrect handlers read countNew
        /// right after recounting to see whether the new-cards view has run out.
        /// </summary>
        int countCorrect;
        int countMissed;
        int countNew;
        GotoCardDialog gotoCardDialog;
        /// <summary>
        /// True while the face shown first is displayed; which face that is depends on
        /// BacksFirstCheckBox, see ShowingFront.
        /// </summary>
        bool isFirstFace;

        /// <summary>
        /// These labels are both the combo box item texts and the values the selected item is
        /// compared against, so an item's text decides its filter.
        /// </summary>
        const string View_PlaylistNewUnviewedCards = "New/unviewed cards";
        const string View_PlaylistAllCards = "All cards";
        const string View_PlaylistMissed = "Missed";
        const string View_PlaylistReviewMissed = "Review missed";
        const string View_PlaylistReview = "Review";
        const string View_PlaylistFurtherReview = "Further review";
        const string View_PlaylistWithdrawn = "Withdrawn";

        public PlayControl()
        {
            cards = new List<Card>();
            cardOrder = new List<int>();
            InitializeComponent();
            gotoCardDialog = new GotoCardDialog();
            // The progress timer exists from construction on; only the clock timer is created per
            // play session.
            progressBarTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(Settings.Instance.AdvanceDelay * 10) };
            progressBarTimer.Tick += new EventHandler(clockTimerProgressBar_Tick);
            foreach (var view in new[] { View_PlaylistNewUnviewedCards, View_PlaylistAllCards, View_PlaylistMissed, View_PlaylistReviewMissed,
                View_PlaylistReview, View_PlaylistFurtherReview, View_PlaylistWithdrawn })
            {
                cbPlaySelection.Items.Add(new ComboBoxItem() { Content = view });
            }
            // SelectedIndex is set before the SelectionChanged handler is attached, so building
            // the control does not rebuild an order over the still-empty cards list.
            cbPlaySelection.SelectedIndex = 0;
            cbPlaySelection.SelectionChanged += cbPlaySelection_SelectionChanged;
            TxtAdvanceDelay.SetBinding(TextBox.TextProperty, new Binding("AdvanceDelay") { Source = Settings.Instance, Mode = BindingMode.TwoWay });
            // Keeps the progress-bar interval tied to AdvanceDelay; the null check covers the
            // field cleared by StopTimers.
            Settings.Instance.PropertyChanged += (s, e) => { if (progressBarTimer != null) progressBarTimer.Interval = TimeSpan.FromMilliseconds(Settings.Instance.AdvanceDelay * 10); };
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            KeyUp += UserControl_KeyUp;
            // PlayMode picks which controls appear: view selection and Correct/Incorrect buttons
            // for the status scheme, grade buttons and review panel for the spaced scheme.
            spNormalViewSelection.Visibility = spNormalButtons.Visibility = Settings.Instance.PlayMode ? Visibility.Visible : Visibility.Collapsed;
            spSpacedButtons.Visibility = spReview.Visibility = Settings.Instance.PlayMode ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Stops both timers and clears the fields, so nothing keeps ticking and the clockTimer !=
        /// null play test reads false afterwards.
        /// </summary>
        public void StopTimers()
        {
            if (clockTimer != null)
            {
                clockTimer.Stop();
                clockTimer = null;
            }
            if (progressBarTimer != null)
            {
                progressBarTimer.Stop();
                progressBarTimer = null;
            }
        }

        /// <summary>
        /// Handlers are called with null sender and args; each checks PlayMode itself, so C/M/W and
        /// Up/Down only act in the status scheme and F/E/G/O only in the spaced scheme.
        /// </summary>
        void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    btnPrev_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                    btnNext_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.C:
                    BtnCorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.M:
                case Key.W:
                    BtnIncorrect_Click(null, null);
                    e.Handled = true;
                    break;
                // Releasing Ctrl flips the card as the flip button does.
                case Key.Ctrl:
                    FlipButton_Click(null, null);
                    e.Handled = true;
                    break;

                case Key.F:
                    BtnFail_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.E:
                    BtnExcellent_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.G:
                    BtnGood_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.O:
                    BtnOK_Click(null, null);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Each start builds a new clock timer with a whole-second interval equal to AdvanceDelay
        /// and attaches its tick handler anew; the progress bar restarts at 0.
        /// </summary>
        void StartPlayClock()
        {
            ProgressBarClock.Visibility = System.Windows.Visibility.Visible;
            ImgPlay.Source = new BitmapImage(new Uri("Images/Pause.png", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "Pause active Play mode");
            clockTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, Settings.Instance.AdvanceDelay) };
            clockTimer.Tick += new EventHandler(clockTimer_Tick);
            clockTimer.Start();

            ProgressBarClock.Value = 0;
            progressBarTimer.Start();
        }

        /// <summary>
        /// Restores the play icon and tooltip and hides the progress bar before dropping the clock
        /// timer.
        /// </summary>
        void StopPlayClock()
        {
            ImgPlay.Source = new BitmapImage(new Uri("Images/Play.png", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "Start/continue Play mode");
            ProgressBarClock.Visibility = System.Windows.Visibility.Collapsed;

            if (clockTimer != null)
            {
                clockTimer.Stop();
                clockTimer = null;
                // The progress timer is only stopped here when a clock timer existed.
                progressBarTimer.Stop();
            }

            // the order is built again: the card shown keeps its place in it, so that what is graded is what is shown
            Card shownCard = curCardIndex >= 0 && curCardIndex < cardOrder.Count ? cards[cardOrder[curCardIndex]] : null;
            SetReview();
            SetReviewCounts();
            // If the shown card has left the rebuilt order, cards.IndexOf(null) gives -1,
            // cardOrder.IndexOf(-1) gives -1, and Math.Max makes it 0, so the first card is shown.
            ShowCardFace(Math.Max(cardOrder.IndexOf(cards.IndexOf(shownCard)), 0));
        }

        /// <summary>
        /// Replaces the cards with those of the given sets, in set order and card order, then
        /// builds the order and counts for the current scheme and shows the first card.
        /// </summary>
        public void SetCardSets(List<CardSet> cardSets)
        {
            cards.Clear();
            foreach (var cs in cardSets)
            {
                foreach (var c in cs.Cards)
                {
                    cards.Add(c);
                }
            }

            // The flat list becomes the data context for bindings in the markup.
            this.DataContext = cards;

            SetReview();

            SetReviewCounts();

            ShowCardFace(0);
        }

        /// <summary>
        /// Rebuilds cardOrder for the active scheme without shuffling.
        /// </summary>
        private void SetReview()
        {
            if (Settings.Instance.PlayMode)
            {
                SetReviewNormal(false);
            }
            else
            {
                SetReviewSpaced(false);
            }
        }

        /// <summary>
        /// Rebuilds the order for the active scheme with shuffling and starts over at the first
        /// card.
        /// </summary>
        void btnShuffle_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                SetReviewNormal(true);
            }
            else
            {
                SetReviewSpaced(true);
            }

            ShowCardFace(0);
        }

        /// <summary>
        /// Each view label matches at most one of the three filters below; Withdrawn matches none,
        /// so it leaves cardOrder empty and ShowCardFace shows the no-cards message.
        /// </summary>
        void SetReviewNormal(bool shuffle)
        {
            cardOrder = new List<int>();
            string view = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();

            // All cards takes every card; New/unviewed cards takes only those whose Status is the
            // new value.
            if (view == View_PlaylistNewUnviewedCards || view == View_PlaylistAllCards)
            {
                var cs = from c in cards
                         where view == View_PlaylistAllCards || c.Status == Card.ctNewUnviewed
                         select c;

                // cards.IndexOf compares by Equals and returns the first match, so a card object
                // listed twice maps both times to its first position.
                int[] cardIndices = new int[cs.Count()];
                int i = 0;
                foreach (var c in cs)
                {
                    cardIndices[i++] = cards.IndexOf(c);
                }

                if (shuffle)
                {
                    cardIndices = ShuffleArray(cardIndices);
                }

                cardOrder.AddRange(cardIndices);
            }
            // Missed and Review missed both list cards whose Status is missed; they differ only in
            // how the grading handlers treat them.
            if (view == View_PlaylistReviewMissed || view == View_PlaylistMissed)
            {
                var cs = from c in cards
                         where c.Status == Card.ctMissed
                         select c;

                int[] cardIndices = new int[cs.Count()];
                int i = 0;
                foreach (var c in cs)
                {
                    cardIndices[i++] = cards.IndexOf(c);
                }

                if (shuffle)
                {
                    cardIndices = ShuffleArray(cardIndices);
                }

                cardOrder.AddRange(cardIndices);
            }
            // Review and Further review both list cards whose Status is correct.
            if (view == View_PlaylistReview || view == View_PlaylistFurtherReview)
            {
                var cs = from c in cards
                         where c.Status == Card.ctCorrect
                         select c;

                int[] cardIndices = new int[cs.Count()];
                int i = 0;
                foreach (var c in cs)
                {
                    cardIndices[i++] = cards.IndexOf(c);
                }

                if (shuffle)
                {
                    cardIndices = ShuffleArray(cardIndices);
                }

                cardOrder.AddRange(cardIndices);
            }
        }

        /// <summary>
        /// A card counts as missed when LastViewed and NextView fall on the same date, which is
        /// what SetCard sets for grades 0 to 3.
        /// </summary>
        void SetReviewMissed(bool shuffle)
        {
            cardOrder = new List<int>();

            var cs = from c in cards
                     where c.LastViewed != null && c.NextView != null
                     where c.LastViewed.Value.Date == c.NextView.Value.Date
                     select c;

            int[] cardIndices = new int[cs.Count()];
            int i = 0;
            foreach (var c in cs)
            {
                cardIndices[i++] = cards.IndexOf(c);
            }

            if (shuffle)
            {
                cardIndices = ShuffleArray(cardIndices);
            }

            cardOrder.AddRange(cardIndices);
        }

        /// <summary>
        /// Builds the spaced queue as new cards, then missed cards, then cards due for review; only
        /// the last segment is shuffled every time, the others only when asked. With Review missed
        /// ticked, missed cards alone make the queue unless there are none, in which case the box
        /// is cleared and the full queue is built.
        /// </summary>
        void SetReviewSpaced(bool shuffle)
        {
            if (IsReviewMissedChecked)
            {
                SetReviewMissed(shuffle);
                if (cardOrder.Count > 0)
                {
                    return;
                }
                ReviewMissedCheckBox.IsChecked = false;
            }

            cardOrder = new List<int>();

            // New means never graded: both dates are null, as after ResetAllCardsToNew.
            var newCards = from c in cards
                           where c.LastViewed == null && c.NextView == null
                           select c;

            int[] cardIndices = new int[newCards.Count()];
            int i = 0;
            foreach (var c in newCards)
            {
                cardIndices[i++] = cards.IndexOf(c);
            }

            if (shuffle)
            {
                cardIndices = ShuffleArray(cardIndices);
            }

            cardOrder.AddRange(cardIndices);

            // Dates are compared by day only, so the time of day of a grade does not matter.
            DateTime today = DateTime.Now.Date;

            var missedCards = from c in cards
                              where c.LastViewed != null && c.NextView != null
                              where c.LastViewed.Value.Date == c.NextView.Value.Date
                              select c;

            cardIndices = new int[missedCards.Count()];
            i = 0;
            foreach (var c in missedCards)
            {
                cardIndices[i++] = cards.IndexOf(c);
            }

            if (shuffle)
            {
                cardIndices = ShuffleArray(cardIndices);
            }

            cardOrder.AddRange(cardIndices);

            // Due for review: last seen before today and due today or earlier; e.g. seen yesterday
            // and due today is included, while a card graded Good today is due on a later day and
            // left out.
            var reviewCards = from c in cards
                              where c.LastViewed != null && c.LastViewed.Value.Date < today
                              where c.NextView != null && c.NextView.Value.Date <= today
                              select c;

            cardIndices = new int[reviewCards.Count()];
            i = 0;
            foreach (var c in reviewCards)
            {
                cardIndices[i++] = cards.IndexOf(c);
            }

            cardOrder.AddRange(ShuffleArray(cardIndices));
        }

        /// <summary>
        /// Removes only the current entry, so curCardIndex then points at the card that followed
        /// it; Good and Excellent rely on this and show curCardIndex instead of curCardIndex + 1.
        /// </summary>
        void RebuildCardOrder(int currentIndex)
        {
            cardOrder.RemoveAt(currentIndex);
        }

        /// <summary>
        /// Updates the counter texts for the active scheme.
        /// </summary>
        void SetReviewCounts()
        {
            if (Settings.Instance.PlayMode)
            {
                CalculateNormalReviewCounts();
            }
            else
            {
                CalculateSpacedReviewCounts();
            }
        }

        /// <summary>
        /// The spaced counters use the same date rules as the queue in SetReviewSpaced; correct
        /// counts cards seen today or earlier whose next view is after today.
        /// </summary>
        void CalculateSpacedReviewCounts()
        {
            int newCards = cards.Where(c => c.LastViewed == null && c.NextView == null).Count();
            DateTime today = DateTime.Now.Date;
            int missed = cards.Where(c => c.LastViewed != null && c.NextView != null && c.LastViewed.Value.Date == c.NextView.Value.Date).Count();
            int review = cards.Where(c => c.LastViewed != null && c.LastViewed.Value.Date < today && c.NextView != null && c.NextView.Value.Date <= today).Count();
            int correct = cards.Where(c => c.LastViewed != null && c.LastViewed.Value.Date <= today && c.NextView != null && c.NextView.Value.Date > today).Count();

            this.txtNew.Text = newCards.ToString();
            this.txtMissed.Text = missed.ToString();
            this.txtReview.Text = review.ToString();
            this.txtCorrect.Text = correct.ToString();
            // Review missed can only be ticked while at least one card is missed.
            this.ReviewMissedCheckBox.IsEnabled = missed > 0;
        }

        /// <summary>
        /// Stores the counts in fields so the Correct/Incorrect handlers can read countNew.
        /// </summary>
        void CalculateNormalReviewCounts()
        {
            countNew = cards.Where(c => c.Status == Card.ctNewUnviewed).Count();
            countMissed = cards.Where(c => c.Status == Card.ctMissed).Count();
            countCorrect = cards.Where(c => c.Status == Card.ctCorrect).Count();

            this.txtNew.Text = countNew.ToString();
            this.txtMissed.Text = countMissed.ToString();
            this.txtCorrect.Text = countCorrect.ToString();
        }

        /// <summary>
        /// Swaps two random positions 2 × length times in place and returns the same array; an
        /// empty array is returned unchanged since the loop does not run.
        /// </summary>
        int[] ShuffleArray(int[] array)
        {
            Random random = new Random();
            int count = array.Count();
            for (int i = 0; i < count * 2; i++)
            {
                int first = random.Next(0, count);
                int second = random.Next(0, count);
                int temp = array[first];
                array[first] = array[second];
                array[second] = temp;
            }
            return array;
        }

        /// <summary>
        /// Always shows the first face, and steps outside the order wrap around: with 5 cards,
        /// index 5 becomes 0 and index -1 becomes 4, which is how Next and Prev cycle.
        /// </summary>
        private void ShowCardFace(int index)
        {
            IsFirstFace = true;

            // With an empty order the card details are cleared, curCardIndex becomes -1 to make
            // other handlers return early, and a message takes the place of the card canvas.
            if (cardOrder.Count() == 0)
            {
                TxtCardIndex.Text = "";
                TxtCardCount.Text = "";
                txtFrontBack.Text = "";
                txtCardStatus.Text = "";
                curCardIndex = -1;

                TextBlock t2 = new TextBlock();
                t2.Text = "There are no cards in this view mode for this set.It is possible\nthat you have completed all of the cards in this view for this set,\notherwise select another set or view.";
                t2.HorizontalAlignment = HorizontalAlignment.Center;
                t2.VerticalAlignment = VerticalAlignment.Center;
                t2.FontSize = 24;
                this.CardFaceCanvasContainer.Content = t2;
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                return;
            }

            if (index < 0)
            {
                index = cardOrder.Count() - 1;
            }
            if (index >= cardOrder.Count())
            {
                index = 0;
            }
            curCardIndex = index;

            this.ShowFrontFace();

            TxtCardIndex.Text = (curCardIndex + 1).ToString();
            TxtCardCount.Text = cardOrder.Count().ToString();

            // The status scheme shows the card's Status, with the missed value replaced by the
            // Missed view label; the spaced scheme shows the card's SpacedStatus.
            if (Settings.Instance.PlayMode)
            {
                string status = cards[cardOrder[curCardIndex]].Status;
                if (status == Card.ctMissed)
                {
                    status = View_PlaylistMissed;
                }
                txtCardStatus.Text = status;
            }
            else
            {
                txtCardStatus.Text = cards[cardOrder[curCardIndex]].SpacedStatus;
            }

            // Restarting the running clock gives the newly shown card a full period before it
            // flips.
            if (clockTimer != null)
            {
                clockTimer.Stop();
                clockTimer.Start();
                ProgressBarClock.Value = 0;
            }
        }

        /// <summary>
        /// Shows whichever face ShowingFront picks, front or back, with the matching background and
        /// label.
        /// </summary>
        void ShowFrontFace()
        {
            if (ShowingFront)
            {
                Canvas c = cards[cardOrder[curCardIndex]].FrontFace.GetCanvas();
                SetCanvas(c);
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                txtFrontBack.Text = "Front";
            }
            else
            {
                Canvas c = cards[cardOrder[curCardIndex]].BackFace.GetCanvas();
                SetCanvas(c);
                CardFaceContainer.Background = Settings.Instance.CardBackBackground;
                txtFrontBack.Text = "Back";
            }
        }

        /// <summary>
        /// Card face text boxes are made read-only so the card cannot be edited while studying.
        /// </summary>
        void SetCanvas(Canvas c)
        {
            CardFaceCanvasContainer.Content = c;
            foreach (var element in c.Children)
            {
                RichTextBox rtb = element as RichTextBox;
                if (rtb != null)
                {
                    rtb.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Any settings change during play restarts the clock so a new AdvanceDelay applies;
        /// StopPlayClock also rebuilds the order around the shown card.
        /// </summary>
        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (clockTimer != null)
            {
                StopPlayClock();
                StartPlayClock();
            }
        }

        /// <summary>
        /// Each card takes two ticks: the first flips it, the second prompts for an answer or moves
        /// on; with a delay of 3 s the flip comes at 3 s and the next step at 6 s.
        /// </summary>
        void clockTimer_Tick(object sender, EventArgs e)
        {
            if (curCardIndex == -1)
            {
                return;
            }

            if (IsFirstFace)
            {
                ProgressBarClock.Value = 0;
                FlipButton_Click(null, null);
                return;
            }

            // With AutoPrompt both timers pause while the Answer dialog is open and restart when
            // it closes.
            if (Settings.Instance.AutoPrompt)
            {
                Answer a = new Answer(Settings.Instance.PlayMode);
                a.Closed += new EventHandler(Answer_Closed);
                a.Show();
                ProgressBarClock.Value = 0;
                clockTimer.Stop();
                progressBarTimer.Stop();
                return;
            }

            // Without prompting, the clock steps through the order and, after the last card, stops
            // play and returns to the first card.
            if (curCardIndex < cardOrder.Count() - 1)
            {
                ShowCardFace(curCardIndex + 1);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            ShowCardFace(0);
        }

        /// <summary>
        /// The timers restart before grading; -1 and 0 are the status scheme's Incorrect and
        /// Correct, 1 to 4 map to spaced grades 0, 2, 4 and 5, and each handler ignores the scheme
        /// it does not belong to. Any other value grades nothing.
        /// </summary>
        void Answer_Closed(object sender, EventArgs e)
        {
            clockTimer.Start();
            progressBarTimer.Start();

            Answer a = sender as Answer;
            switch (a.GetAnswer)
            {
                case -1:
                    BtnIncorrect_Click(null, null);
                    break;
                case 0:
                    BtnCorrect_Click(null, null);
                    break;
                case 1:
                    BtnFail_Click(null, null);
                    break;
                case 2:
                    BtnOK_Click(null, null);
                    break;
                case 3:
                    BtnGood_Click(null, null);
                    break;
                case 4:
                    BtnExcellent_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Counts the progress bar up once per tick; StartPlayClock and each flip or new card reset
        /// it to 0.
        /// </summary>
        void clockTimerProgressBar_Tick(object sender, EventArgs e)
        {
            ProgressBarClock.Value++;
        }

        /// <summary>
        /// Starts only the first half of the flip; StoryboardFlipToMiddle_Completed swaps the face
        /// and runs the second half.
        /// </summary>
        void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (curCardIndex == -1)
            {
                return;
            }
            StoryboardFlipToMiddle.Begin();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (curCardIndex == -1)
            {
                return;
            }
            this.ShowCardFace(curCardIndex + 1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (curCardIndex == -1)
            {
                return;
            }
            this.ShowCardFace(curCardIndex - 1);
        }

        /// <summary>
        /// Play cannot start on an empty view; the toggle is unchecked again.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (curCardIndex == -1 || cardOrder.Count() == 0)
            {
                btnPlay.IsChecked = false;
                return;
            }

            if (btnPlay.IsChecked == true)
            {
                StartPlayClock();
            }
            else
            {
                StopPlayClock();
            }
        }

        /// <summary>
        /// The status scheme resets Status only; the spaced scheme clears the whole schedule.
        /// </summary>
        private void BtnResetToNew_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                ResetCardsToNew();
            }
            else
            {
                ResetAllCardsToNew();
            }
        }

        /// <summary>
        /// Returns each card to the spaced starting state: no dates, so it matches the new-card
        /// filter, easiness 2.5, first iteration and interval 0.
        /// </summary>
        private void ResetAllCardsToNew()
        {
            foreach (var card in cards)
            {
                card.IV = 0;
                if (card.LastViewed != null)
                {
                    card.LastViewed = null;
                }
                if (card.NextView != null)
                {
                    card.NextView = null;
                }
                card.EF = 2.5;
                card.Iteration = 1;
            }

            SetReview();
            SetReviewCounts();
            ShowCardFace(0);
        }

        private void ResetCardsToNew()
        {
            foreach (var card in cards)
            {
                card.Status = Card.ctNewUnviewed;
            }

            SetReview();
            SetReviewCounts();
            ShowCardFace(0);
        }

        /// <summary>
        /// At the midpoint of the flip the projection is turned to 180 and the other face is
        /// swapped in, so the second half of the animation reveals it.
        /// </summary>
        private void StoryboardFlipToMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 180;
            IsFirstFace = !IsFirstFace;
            this.ShowFrontFace();
            StoryboardFlipFromMiddle.Begin();
        }

        /// <summary>
        /// Moving focus off the text box lets the two-way AdvanceDelay binding write its value,
        /// since TextBox text bindings update on lost focus by default.
        /// </summary>
        void TxtAdvanceDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnPlay.Focus();
        }

        /// <summary>
        /// Puts both projections back to 0 so the next flip starts from a flat card.
        /// </summary>
        private void StoryboardFlipFromMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 0;
            PlaneProjectionBorder.RotationY = 0;
        }

        /// <summary>
        /// In the missed views a card graded correct leaves the order and curCardIndex steps back
        /// one, so the +1 below lands on the card that followed: order [7, 2, 9] at index 1 becomes
        /// [7, 9] at index 0 and shows index 1, card 9.
        /// </summary>
        void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            cards[cardOrder[curCardIndex]].Status = Card.ctCorrect;

            string mode = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            if (mode == View_PlaylistReviewMissed || mode == View_PlaylistMissed)
            {
                cardOrder.Remove(cardOrder[curCardIndex]);
                curCardIndex--;
            }

            SetReviewCounts();

            // When the new-cards view runs out, selecting Withdrawn triggers
            // cbPlaySelection_SelectionChanged, which rebuilds an empty order; play stops and the
            // no-cards message is shown.
            if (mode == View_PlaylistNewUnviewedCards && countNew == 0)
            {
                foreach (ComboBoxItem cbi in cbPlaySelection.Items)
                {
                    if (cbi.Content.ToString() == View_PlaylistWithdrawn)
                    {
                        cbPlaySelection.SelectedItem = cbi;
                        break;
                    }
                }

                curCardIndex = 0;

                if (clockTimer != null)
                {
                    StopPlayClock();
                    btnPlay.IsChecked = false;
                }

                this.ShowCardFace(0);
                return;
            }

            // When not playing, advancing past the end wraps to the first card; when playing,
            // reaching the end stops play and shows the first card.
            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }
            if (curCardIndex < cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// Mirrors BtnCorrect_Click: in the review views a missed card leaves the order and
        /// curCardIndex steps back so the next card follows.
        /// </summary>
        void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            var card = cards[cardOrder[curCardIndex]];
            card.Status = Card.ctMissed;

            string mode = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            if (mode == View_PlaylistReview || mode == View_PlaylistFurtherReview)
            {
                cardOrder.Remove(cardOrder[curCardIndex]);
                curCardIndex--;
            }

            this.SetReviewCounts();

            if (mode == View_PlaylistNewUnviewedCards && countNew == 0)
            {
                foreach (ComboBoxItem cbi in cbPlaySelection.Items)
                {
                    if (cbi.Content.ToString() == View_PlaylistWithdrawn)
                    {
                        cbPlaySelection.SelectedItem = cbi;
                        break;
                    }
                }

                curCardIndex = 0;

                if (clockTimer != null)
                {
                    StopPlayClock();
                    btnPlay.IsChecked = false;
                }

                this.ShowCardFace(0);
                return;
            }

            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }
            if (curCardIndex < cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// A new view rebuilds the order and counters, shows the first card and moves focus to the
        /// flip button so the keys keep working.
        /// </summary>
        void cbPlaySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetReview();
            SetReviewCounts();
            ShowCardFace(0);
            FlipButton.Focus();
        }

        /// <summary>
        /// Grade 0 marks the card missed for today; it stays in cardOrder, so play simply moves to
        /// the next position.
        /// </summary>
        void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            Card card = cards[cardOrder[curCardIndex]];
            SetCard(card, 0);
            CalculateSpacedReviewCounts();

            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }
            if (curCardIndex < cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// Grade 2 also marks the card missed for today and leaves it in the order.
        /// </summary>
        void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            Card card = cards[cardOrder[curCardIndex]];
            SetCard(card, 2);
            CalculateSpacedReviewCounts();

            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }
            if (curCardIndex < cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex + 1);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// Grade 4 schedules the card ahead and removes it from the order, so the card now at
        /// curCardIndex is the next one.
        /// </summary>
        void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            Card card = cards[cardOrder[curCardIndex]];
            SetCard(card, 4);
            RebuildCardOrder(curCardIndex);

            // If this emptied the Review missed queue, the box is cleared and the full spaced
            // queue is built and shown from the start.
            if (IsReviewMissedChecked && cardOrder.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                SetReview();
                SetReviewCounts();
                curCardIndex = 0;

                if (clockTimer != null)
                {
                    StopPlayClock();
                    btnPlay.IsChecked = false;
                }

                this.ShowCardFace(0);
                return;
            }

            CalculateSpacedReviewCounts();

            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex);
                return;
            }
            // curCardIndex equal to the new count means the removed card was the last one, so play
            // stops and wraps to the first card.
            if (curCardIndex <= cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// Same flow as BtnGood_Click with grade 5.
        /// </summary>
        void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                return;
            }
            if (curCardIndex == -1)
            {
                return;
            }

            Card card = cards[cardOrder[curCardIndex]];
            SetCard(card, 5);
            RebuildCardOrder(curCardIndex);

            if (IsReviewMissedChecked && cardOrder.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                SetReview();
                SetReviewCounts();
                curCardIndex = 0;

                if (clockTimer != null)
                {
                    StopPlayClock();
                    btnPlay.IsChecked = false;
                }

                this.ShowCardFace(0);
                return;
            }

            CalculateSpacedReviewCounts();

            if (clockTimer == null)
            {
                this.ShowCardFace(curCardIndex);
                return;
            }
            if (curCardIndex <= cardOrder.Count() - 1)
            {
                this.ShowCardFace(curCardIndex);
                return;
            }

            StopPlayClock();
            btnPlay.IsChecked = false;
            this.ShowCardFace(0);
        }

        /// <summary>
        /// Grades 0 to 3 lower EF, restart the schedule with interval 1 and set both dates to
        /// today, which the missed filters detect. Grades 4 and 5 both update EF as grade 4 (no
        /// change) and lengthen the interval: from the reset state (IV 0, Iteration 1) Good gives
        /// IV 2, then 4, then ceil(4 × 2.5) = 10 days. A card last missed (IV 1) stays at 1 on its
        /// first good grade, then moves to 2.
        /// </summary>
        private void SetCard(Card card, int grade)
        {
            switch (grade)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    card.EF = CalcEF(card.EF, grade);
                    card.Iteration = 1;
                    card.IV = 1;
                    card.NextView = DateTime.Now.Date;
                    card.LastViewed = DateTime.Now.Date;
                    return;
                case 4:
                case 5:
                    card.EF = CalcEF(card.EF, 4);
                    switch (card.Iteration)
                    {
                        case 1:
                            if (card.IV != 1)
                            {
                                card.IV = 2;
                            }
                            break;
                        case 2:
                            if (card.IV == 1)
                                card.IV = 2;
                            else
                            {
                                card.IV = 4;
                            }
                            break;
                        default:
                            card.IV = CalcInterval(card.IV, card.EF);
                            break;
                    }
                    ++card.Iteration;
                    // The next view is the interval in days after today; LastViewed is today, so
                    // the card leaves today's queue.
                    card.NextView = DateTime.Now.Date.AddDays(card.IV);
                    card.LastViewed = DateTime.Now.Date;
                    break;
            }
        }

        /// <summary>
        /// SM-2 style easiness update: grade 5 adds 0.1, 4 adds 0, 3 subtracts 0.14, 2 subtracts
        /// 0.32, 1 subtracts 0.54 and 0 subtracts 0.8, never going below 1.3.
        /// </summary>
        double CalcEF(double prevEF, int grade)
        {
            double EF = prevEF + (0.1 - (5 - grade) * (0.08 + (5 - grade) * 0.02));
            if (EF < 1.3)
            {
                return 1.3;
            }
            return EF;
        }

        /// <summary>
        /// Multiplies and rounds any fraction up: 4 × 2.5 = 10 stays 10, 10 × 2.36 = 23.6 becomes
        /// 24.
        /// </summary>
        int CalcInterval(double prevInterval, double k)
        {
            double x = k * prevInterval;
            if (x % 1 != 0)
                return (int)x + 1;

            return (int)x;
        }

        /// <summary>
        /// An unset (null) checkbox counts as unticked.
        /// </summary>
        bool IsReviewMissedChecked
        {
            get { return ReviewMissedCheckBox.IsChecked.GetValueOrDefault(); }
        }

        /// <summary>
        /// Ticking or clearing Review missed rebuilds the spaced queue and starts from the first
        /// card.
        /// </summary>
        private void ReviewMissedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetReview();
            SetReviewCounts();
            ShowCardFace(0);
            FlipButton.Focus();
        }

        /// <summary>
        /// Front faces come first unless BacksFirstCheckBox is ticked.
        /// </summary>
        bool FrontsFirst
        {
            get { return !BacksFirstCheckBox.IsChecked.GetValueOrDefault(); }
        }

        bool IsFirstFace
        {
            get { return isFirstFace; }
            set { isFirstFace = value; }
        }

        /// <summary>
        /// Front is shown on the first face when fronts come first, or on the second face when
        /// backs come first.
        /// </summary>
        bool ShowingFront
        {
            get { return (IsFirstFace && FrontsFirst) || (!IsFirstFace && !FrontsFirst); }
        }

        /// <summary>
        /// After the box changes, inverting IsFirstFace keeps the displayed face unchanged; the
        /// flip then turns to the other face, which is now the first one. E.g. with the front shown
        /// and backs now first, the card flips to its back.
        /// </summary>
        private void BacksFirstCheckBox_Click(object sender, RoutedEventArgs e)
        {
            IsFirstFace = !IsFirstFace;
            FlipButton_Click(null, null);
        }

        /// <summary>
        /// The handler is attached before each showing; gotoCardDialog_Closed removes it again so
        /// repeated openings do not stack handlers.
        /// </summary>
        private void GotoCardButton_Click(object sender, RoutedEventArgs e)
        {
            gotoCardDialog.Closed += new EventHandler(gotoCardDialog_Closed);
            gotoCardDialog.Show();
        }

        /// <summary>
        /// The number typed is 1-based within the current order; text that is not a number, or a
        /// number outside 1 to the order's count, is ignored.
        /// </summary>
        void gotoCardDialog_Closed(object sender, EventArgs e)
        {
            gotoCardDialog.Closed -= new EventHandler(gotoCardDialog_Closed);
            if (gotoCardDialog.DialogResult.GetValueOrDefault())
            {
                int cardNumber;
                if (int.TryParse(gotoCardDialog.CardNumber.Text, out cardNumber))
                {
                    int index = cardNumber - 1;
                    if ((index >= 0) && (index < cardOrder.Count()))
                    {
                        ShowCardFace(index);
                    }
                }
            }
        }

        #endregion
    }
}
