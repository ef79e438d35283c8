/*
 * Lets the user pick a font family and size, then applies them to every text asset in
 * Storage.TextAssets. Each asset's stored position and size are refit onto a 400 x 307.87 card.
 * FormatCards saves, reads the choices, chooses a batch size, shows a progress window, starts a
 * BackgroundWorker and closes the dialog. Worker_DoWork fills _filteredCards with one batch at a
 * time and reports progress. It then waits on _handled until Worker_ProgressChanged, on the UI
 * thread, has restyled and saved that batch and cleared the flag. When the worker finishes, the
 * progress window closes, storage is marked dirty and saved, and the storage browser reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.ComponentModel;
using System.Threading;

namespace ZendeTia
{
    public partial class FormatCardsDialog : ChildWindow
    {
        private FormatCardsProgress _formatCardsProgress;
        /// <summary>
        /// Handshake flag shared by both threads: the worker sets it before each report and spins
        /// while it is true; the progress handler clears it once the batch is done.
        /// </summary>
        private bool _handled;
        /// <summary>
        /// The one batch list shared by both threads; the flag above keeps the worker from clearing
        /// it while the UI thread is still iterating it.
        /// </summary>
        private List<XElement> _filteredCards;
        private List<XElement> _allCards;
        /// <summary>
        /// Margin, in card pixels, kept between a text box and each card edge.
        /// </summary>
        private static int _padding = 10;
        private ComboBoxItem _selectedFont;
        private FontFamily _font;
        private double _fontsize;
        /// <summary>
        /// Batch size, set in FormatCards from the card count.
        /// </summary>
        private int _max;

        public FormatCardsDialog()
        {
            InitializeComponent();
            _formatCardsProgress = new FormatCardsProgress();
            _filteredCards = new List<XElement>();
            foreach (string font in new[] { "Portable User Interface", "Arial", "Courier New", "Georgia", "Times New Roman", "Verdana" })
            {
                // Tag holds the family name that FormatCards turns into a FontFamily.
                CBoxFonts.Items.Add(new ComboBoxItem { Content = font, Tag = font });
            }
            foreach (double size in new double[] { 11, 12, 14, 16, 20, 24, 32, 48 })
            {
                cmbFontSizes.Items.Add(size);
            }
            // Preselecting both lists gives FormatCards a font and size to read even if the user
            // changes nothing.
            CBoxFonts.SelectedIndex = 0;
            cmbFontSizes.SelectedIndex = 0;
            KeyDown += FormatCardsDialog_KeyDown;
        }

        /// <summary>
        /// The OK button was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            {
                // Does the same as pressing Enter.
                FormatCards();
            }
        }

        /// <summary>
        /// The Cancel button was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            {
                // Closes without touching any card.
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// User pressed esc or enter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FormatCardsDialog_KeyDown(object sender, KeyEventArgs e)
        {
            {
                if (e.Key == Key.Enter)
                {
                    FormatCards();
                }
                else if (e.Key == Key.Escape)
                {
                    this.DialogResult = false;
                }
            }
        }

        /// <summary>
        /// Background worker has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            {
                // Runs after Worker_DoWork returns and closes the progress window.
                _formatCardsProgress.DialogResult = true;
                Storage.IsDirty = true;

                App.Instance.Save(false);

                // Unloading and then loading again makes the browser show the restyled cards.
                App.Instance.MainContent.StorageBrowser.Unload();
                App.Instance.MainContent.StorageBrowser.Load();

                return;
            }
        }

        /// <summary>
        /// Splits all cards into batches and hands each batch to the UI thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            {
                BackgroundWorker bw = (BackgroundWorker)sender;
                // Counts cards handed out so far. It is reported as the progress value, matching
                // the ProgressBar maximum of one unit per card.
                int c = 0;

                _filteredCards.Clear();

                foreach (XElement xe in _allCards)
                {
                    c += 1;

                    _filteredCards.Add(xe);

                    // A full batch is handed over. For example, 600 cards give a batch size of 3,
                    // so reports come at 3, 6, ... 600.
                    if (_filteredCards.Count == _max)
                    {
                        // The flag must be set before reporting, or the wait loop could exit
                        // before the UI thread sees the batch.
                        _handled = true;
                        bw.ReportProgress(c);

                        // Polls every millisecond until the progress handler clears the flag.
                        while (_handled)
                        {
                            System.Threading.Thread.Sleep(1);
                        }

                        // Cleared only after the UI thread has finished with the batch.
                        _filteredCards.Clear();
                    }
                }

                // Leftover cards that did not fill a batch. For example, 601 cards with a batch
                // size of 3 leave 1 card here.
                if (_filteredCards.Count > 0)
                {
                    _handled = true;
                    // c gets one extra increment here before this last report.
                    c += 1;
                    bw.ReportProgress(c);

                    while (_handled)
                    {
                        System.Threading.Thread.Sleep(1);
                    }

                    _filteredCards.Clear();
                }
            }
        }

        /// <summary>
        /// Applies the new font size and family to the current batch of cards
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            {
                // Runs on the UI thread, where the RichTextBox controls are created, measured and
                // placed in the visual tree.
                foreach (XElement xe in _filteredCards)
                {
                    // If the asset is not a RichTextBox, styling and layout are skipped, but
                    // SaveTextAsset below is still called with null.
                    RichTextBox rtb = Storage.CreateTextAsset(xe) as RichTextBox;

                    if (rtb != null)
                    {
                        rtb.FontFamily = _font;
                        rtb.FontSize = _fontsize;

                        // The font is set on the control, on every block, on each Paragraph and on
                        // each Run, so text with its own per-run font changes too. Inlines other
                        // than Run are left alone.
                        foreach (Block block in rtb.Blocks)
                        {
                            block.FontFamily = _font;
                            block.FontSize = _fontsize;

                            if (block is Paragraph)
                            {
                                Paragraph p = (Paragraph)block;

                                p.FontFamily = _font;
                                p.FontSize = _fontsize;

                                foreach (var i in p.Inlines)
                                {
                                    Run r = i as Run;

                                    if (r != null)
                                    {
                                        r.FontFamily = _font;
                                        r.FontSize = _fontsize;
                                    }
                                }
                            }
                        }

                        // Stored coordinates are fractions of the card, so 0.5 becomes 200 pixels
                        // across or about 153.9 pixels down.
                        double left = double.Parse(xe.Attribute(h.av.arf(8084)).Value, CultureInfo.InvariantCulture) * 400d;
                        double top = double.Parse(xe.Attribute(h.av.arf(8090)).Value, CultureInfo.InvariantCulture) * 307.87;
                        double.Parse(xe.Attribute(h.av.arf(8096)).Value, CultureInfo.InvariantCulture);
                        double.Parse(xe.Attribute(h.av.arf(8110)).Value, CultureInfo.InvariantCulture);

                        App.Instance.MainContent.ThumbnailStagingArea.Children.Add(rtb);
                        // Infinite space gives the text's natural, unwrapped size.
                        rtb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                        double width = rtb.DesiredSize.Width;
                        double height = rtb.DesiredSize.Height;

                        // Text wider than 380 pixels (400 minus the margin on both sides) is
                        // measured again at 380, so it wraps and its height grows.
                        if (width > 400d - 2 * _padding)
                        {
                            rtb.Measure(new Size(400d - 2 * _padding, double.PositiveInfinity));
                            width = 380d;
                            height = rtb.DesiredSize.Height;
                        }

                        // Pulls the box left so its right edge stays at 390. For example, left 360
                        // with width 100 becomes 290.
                        if (left + width > 400d - _padding)
                        {
                            left = 400d - _padding - width;
                        }

                        // The bottom edge is kept at or above 297.87 in the same way.
                        if (top + height > 307.87 - _padding)
                        {
                            top = 307.87 - _padding - height;
                        }

                        // These clamps run last, so the top-left margin wins when a box is larger
                        // than the area. For example, height 300 gives top -2.13, which becomes
                        // 10.
                        if (left < _padding)
                        {
                            left = _padding;
                        }

                        if (top < _padding)
                        {
                            top = _padding;
                        }

                        // Results are converted back to card fractions, so width 380 is stored as
                        // 0.95.
                        xe.Attribute(h.av.arf(8126)).SetValue(left / 400d);
                        xe.Attribute(h.av.arf(8132)).SetValue(top / 307.87);
                        xe.Attribute(h.av.arf(8138)).SetValue(width / 400d);
                        xe.Attribute(h.av.arf(8152)).SetValue(height / 307.87);

                        App.Instance.MainContent.ThumbnailStagingArea.Children.Remove(rtb);
                    }

                    // Every card in the batch is saved, styled or not.
                    Storage.SaveTextAsset(xe, rtb);
                }

                // The progress value is the card count c sent by the worker.
                _formatCardsProgress.ProgressBar.Value = e.ProgressPercentage;

                if (_handled)
                {
                    // Releases the worker's wait loop; this must come after the batch is finished,
                    // because the worker clears the list next.
                    _handled = false;
                }
            }
        }

        /// <summary>
        /// Starts applying the selected font to all cards
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FormatCards()
        {
            {
                App.Instance.MainContent.StorageBrowser.RaiseSelectedCardSetChanged(null, false);

                App.Instance.Save(false);

                // Both casts assume selections exist: a missing font item throws, while a missing
                // size gives 0.
                _selectedFont = CBoxFonts.SelectedItem as ComboBoxItem;
                _font = new FontFamily(_selectedFont.Tag as string);
                _fontsize = (cmbFontSizes.SelectedItem as double?).GetValueOrDefault();

                _allCards = Storage.TextAssets;
                // Integer division lets the batch size grow with the card count, which caps the
                // run at 250 batches. For example, 249 cards give 1, 250 give 2 and 1000 give 5.
                _max = (_allCards.Count / 250) + 1;

                _formatCardsProgress.ProgressBar.Minimum = 0;
                // One unit per card, matching the counter in Worker_DoWork.
                _formatCardsProgress.ProgressBar.Maximum = _allCards.Count;
                _formatCardsProgress.ProgressBar.Value = 0;

                _formatCardsProgress.Show();

                BackgroundWorker b = new BackgroundWorker();
                b.WorkerReportsProgress = true;
                b.DoWork += new DoWorkEventHandler(Worker_DoWork);
                b.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
                b.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
                b.RunWorkerAsync();

                // The dialog closes at once; the progress window stays open until the worker
                // completes.
                this.DialogResult = true;
            }
        }
    }
}
