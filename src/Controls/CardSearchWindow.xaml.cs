/*
 * Searches the text on card faces across every card group in the storage browser, using a regular
 * expression built from the search box and option checkboxes, and lists the faces that match.
 * BeginSearch collects the card sets on the UI thread and starts a BackgroundWorker. DoWork only
 * batches cards and hands each batch to ProgressChanged, which does the matching on the UI thread
 * and appends to the shared _Results list. The worker sleeps on WaitFlag until that handler clears
 * it, so one batch is in flight at a time. RunWorkerCompleted binds the results, or discards them
 * on cancel, and choosing a result asks the storage browser to show that card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace ZendeTia
{
    public partial class CardSearchWindow : ChildWindow
    {
        /// <summary>
        /// One instance is shared by the worker thread and the UI thread. The worker fills CardSet
        /// and Cards with the current batch and sets WaitFlag, then waits until ProgressChanged
        /// clears it, so Cards is not replaced while the UI side is iterating it.
        /// </summary>
        class WorkerArgs
        {
            public Regex Pattern { get; set; }

            public List<CardSet> CardSets { get; set; }
            public int TotalCardsSearched { get; set; }
            public CardSet CardSet { get; set; }
            public List<Card> Cards { get; set; }

            public bool WaitFlag { get; set; }
            /// <summary>
            /// Batch size, in cards, collected before each progress report.
            /// </summary>
            public int ReportInterval { get; set; }
        }

        /// <summary>
        /// Filled by SearchFace on the UI thread, cleared at the start of each search and on
        /// cancel, and bound to the grid only after the worker completes.
        /// </summary>
        List<SearchResult> _Results = new List<SearchResult>();
        BackgroundWorker _BackgroundWorker;

        public CardSearchWindow()
        {
            InitializeComponent();
            // Cancellation is needed because Escape, OK, Cancel and a second search request all
            // call CancelAsync.
            _BackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            _BackgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            _BackgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _BackgroundWorker.CancelAsync();
                DialogResult = false;
            }
        }

        /// <summary>
        /// Shows the window with the box prefilled but does not start a search; Enter or the Search
        /// button does that. It also hides the progress and cancelled indicators left by an earlier
        /// run.
        /// </summary>
        public void Search(string pattern)
        {
            Show();
            SearchText.Text = pattern;
            SearchProgress.Visibility = System.Windows.Visibility.Collapsed;
            SearchCancelled.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// While a search is running, this acts as a stop request: it asks for cancellation and
        /// returns without starting anything, so a second request is needed after
        /// RunWorkerCompleted has run.
        /// </summary>
        void BeginSearch()
        {
            if (_BackgroundWorker.IsBusy)
            {
                _BackgroundWorker.CancelAsync();
                return;
            }

            // Old results are cleared before the empty-pattern check, so an empty box leaves an
            // empty grid with a count of 0.
            SearchText.SelectAll();
            _Results.Clear();
            Results.ItemsSource = null;
            Results.SelectedItem = null;
            ResultCount.Text = _Results.Count.ToString();

            var pattern = SearchText.Text;
            if (String.IsNullOrEmpty(pattern))
                return;

            try
            {
                // The text is used as a raw regex, so "a.c" also matches "abc", and an invalid
                // pattern throws here and is shown by the catch below.
                if (WholeWord.IsChecked == true)
                    pattern = @"\b" + pattern + @"\b";
                var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                // The case-insensitive regex is built first and replaced when case sensitivity is
                // checked.
                if (CaseSensitive.IsChecked == true)
                    regex = new Regex(pattern);

                List<CardSet> cardSets = new List<CardSet>();
                int totalCardsSearched = 0;

                // The total is counted on the UI thread so that the progress bar's Maximum equals
                // the number of cards the worker will report.
                foreach (var cardGroup in App.Instance.MainContent.StorageBrowser.CardGroups)
                {
                    foreach (var cardSet in cardGroup.CardSets)
                    {
                        totalCardsSearched += cardSet.Cards.Count;
                        cardSets.Add(cardSet);
                    }
                }

                SearchProgressBar.Minimum = 0;
                SearchProgressBar.Maximum = totalCardsSearched;
                SearchProgressBar.Value = 0;

                SearchProgress.Visibility = System.Windows.Visibility.Visible;
                SearchCancelled.Visibility = System.Windows.Visibility.Collapsed;

                // ReportInterval ties batch size to bar width. For example, 5000 cards on a
                // 200-pixel bar gives 5000/200+1 = 26 cards per batch. The +1 keeps the interval
                // at least 1 when there are fewer cards than pixels.
                var args = new WorkerArgs
                {
                    Pattern = regex,
                    CardSets = cardSets,
                    TotalCardsSearched = totalCardsSearched,
                    ReportInterval = totalCardsSearched / (Int32)SearchProgressBar.Width + 1
                };

                _BackgroundWorker.RunWorkerAsync(args);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread. ProgressPercentage carries the running card count rather than a
        /// percentage, which matches the bar's Maximum. SearchCard reads the scope checkboxes,
        /// which are UI controls, so the matching happens here.
        /// </summary>
        void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SearchProgressBar.Value = e.ProgressPercentage;

            var args = e.UserState as WorkerArgs;

            foreach (var card in args.Cards)
            {
                // Checking between cards lets a cancel stop partway through a batch.
                if (_BackgroundWorker.CancellationPending)
                    break;

                // A scratch object that SearchCard and SearchFace overwrite field by field. It is
                // copied into a new SearchResult only when a face matches.
                SearchResult result = new SearchResult();
                result.CardGroup = args.CardSet.CardGroup;
                result.CardSet = args.CardSet;

                // Search card
                SearchCard(card, args.Pattern, result);
            }

            ResultCount.Text = _Results.Count.ToString();
            // Clearing the flag releases the worker's sleep loop, so it must come after the batch
            // is consumed, including when the loop broke early.
            args.WaitFlag = false;
        }

        /// <summary>
        /// On cancel, partial results are discarded. Exceptions arrive in e.Result rather than
        /// e.Error because DoWork catches them itself, so results found before a failure are still
        /// shown.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                SearchProgress.Visibility = System.Windows.Visibility.Collapsed;
                SearchCancelled.Visibility = System.Windows.Visibility.Visible;
                _Results.Clear();
                ResultCount.Text = _Results.Count.ToString();
                return;
            }

            var ex = e.Result as Exception;
            if (ex != null)
                MessageBox.Show(ex.Message);

            SearchProgress.Visibility = System.Windows.Visibility.Collapsed;
            Results.ItemsSource = _Results;
            ResultCount.Text = _Results.Count.ToString();

            if (_Results.Count > 0)
            {
                Results.SelectedItem = _Results.First();
                // Lays out the grid for its new ItemsSource before ScrollIntoView brings the first
                // row into view.
                Results.UpdateLayout();
                Results.ScrollIntoView(Results.SelectedItem, Results.Columns.First());
            }
        }

        /// <summary>
        /// Runs on the worker thread and does no matching. progressCount counts cards across all
        /// sets, so it rises steadily through the whole search.
        /// </summary>
        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;

            try
            {
                var worker = sender as BackgroundWorker;
                var args = e.Argument as WorkerArgs;
                int progressCount = 0;

                foreach (var cardSet in args.CardSets)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    args.CardSet = cardSet;
                    args.Cards = new List<Card>();

                    foreach (var card in cardSet.Cards)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            // The break marks the work as cancelled. The remainder of this set is
                            // still reported below, and the next set's check then returns.
                            break;
                        }

                        progressCount++;
                        args.Cards.Add(card);

                        // With an interval of 26, the 26th card triggers a report. A fresh list is
                        // then made instead of clearing this one, which the handler has just
                        // iterated.
                        if (args.Cards.Count >= args.ReportInterval)
                        {
                            args.WaitFlag = true;
                            worker.ReportProgress(progressCount, args);
                            while (args.WaitFlag)
                                System.Threading.Thread.Sleep(1);
                            args.Cards = new List<Card>();
                        }
                    }

                    // Reports whatever is left of each set, even an empty batch. A 52-card set
                    // with an interval of 26 ends with an empty report, so ProgressChanged runs at
                    // least once per set.
                    args.WaitFlag = true;
                    worker.ReportProgress(progressCount, args);
                    while (args.WaitFlag)
                        System.Threading.Thread.Sleep(1);
                }
            }

            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Records each container on the scratch result before descending, so a match copies the
        /// group, set and card it came from.
        /// </summary>
        void SearchCardGroup(CardGroup cardGroup, Regex pattern, SearchResult result)
        {
            result.CardGroup = cardGroup;

            foreach (var cardSet in result.CardGroup.CardSets)
                SearchCardSet(cardSet, pattern, result);
        }

        void SearchCardSet(CardSet cardSet, Regex pattern, SearchResult result)
        {
            result.CardSet = cardSet;

            foreach (var card in result.CardSet.Cards)
                SearchCard(card, pattern, result);
        }

        /// <summary>
        /// Scope selects the front, the back or both. If no scope box is checked, no face is
        /// searched.
        /// </summary>
        void SearchCard(Card card, Regex pattern, SearchResult result)
        {
            result.Card = card;

            if (ScopeFrontOnly.IsChecked == true || ScopeBothSides.IsChecked == true)
                SearchFace(card.FrontFace, pattern, result);

            if (ScopeBackOnly.IsChecked == true || ScopeBothSides.IsChecked == true)
                SearchFace(card.BackFace, pattern, result);
        }

        void SearchFace(CardFace face, Regex pattern, SearchResult result)
        {
            result.CardFace = face;

            // Text pieces are joined with no separator, so "ab" and "cd" become "abcd" and a
            // pattern can match across piece boundaries.
            var sb = new StringBuilder();
            foreach (var text in result.CardFace.GetCanvasText())
                sb.Append(text);
            result.Text = sb.ToString();

            if (result.Text == String.Empty)
                return;

            var matches = pattern.Matches(result.Text);

            // One result is added per matching face, however many matches it contains.
            if (matches.Count > 0)
            {
                var newResult = new SearchResult();
                newResult.CardSet = result.CardSet;
                newResult.CardGroup = result.CardGroup;
                newResult.Card = result.Card;
                newResult.Text = result.Text;
                newResult.CardFace = result.CardFace;

                _Results.Add(newResult);
            }
        }

        void OKButton_Click(object sender, RoutedEventArgs e)
        {
            OKButtonClicked();
        }

        /// <summary>
        /// Shared by the OK button, row double-click and Enter in the grid. It opens the selected
        /// result, cancels any running search and closes the window.
        /// </summary>
        void OKButtonClicked()
        {
            var result = Results.SelectedItem as SearchResult;
            if (result != null)
                App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);

            _BackgroundWorker.CancelAsync();
            DialogResult = true;
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _BackgroundWorker.CancelAsync();
            DialogResult = false;
        }

        void Results_PopulatingPrimitives(object sender, PopulatingEventArgs e)
        {
            e.Cancel = true;
        }

        void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            BeginSearch();
        }

        /// <summary>
        /// A single click shows the card without closing the window.
        /// </summary>
        void Results_RowClicked(object sender, DataGridRowClickedArgs e)
        {
            var result = Results.SelectedItem as SearchResult;
            if (result != null)
                App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
        }

        void Results_RowDoubleClick(object sender, DataGridRowClickedArgs e)
        {
            OKButtonClicked();
        }

        /// <summary>
        /// Enter starts a search, or stops one that is running.
        /// </summary>
        void SearchText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                BeginSearch();
        }

        void Results_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OKButtonClicked();
        }
    }
}
