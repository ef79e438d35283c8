// Stand-in for Silverlight's text controls (System.Windows.Controls) and rich text model (System.Windows.Documents):
// TextBlock, TextBox, AutoCompleteBox, and RichTextBox with paragraphs and runs, a selection that reads, replaces
// and formats text, and Xaml that round-trips the text with its formatting. Text is measured by a plain estimate
// from the font size (no fonts are rendered).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class ContentChangedEventArgs : RoutedEventArgs { }
    public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);

    internal static class TextMetrics
    {
        /// <summary>The size of text: half the font size a character, 1.2 times the font size a line, wrapped to the width.</summary>
        internal static Size Measure(IEnumerable<(string text, double fontSize)> lines, double maxWidth, bool wrap)
        {
            double w = 0, h = 0;
            foreach (var (text, fs) in lines)
            {
                double lineWidth = text.Length * fs * 0.5;
                int count = 1;
                if (wrap && lineWidth > maxWidth && maxWidth > 0 && !double.IsInfinity(maxWidth))
                {
                    count = (int)Math.Ceiling(lineWidth / maxWidth);
                    lineWidth = maxWidth;
                }
                w = Math.Max(w, lineWidth);
                h += count * fs * 1.2;
            }
            return new Size(w, h);
        }
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public string Text { get => (string)GetValue(TextProperty) ?? ""; set => SetValue(TextProperty, value ?? ""); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextAlignment TextAlignment { get; set; }
        public Thickness Padding { get; set; }

        internal override Size MeasureOverrideCore(Size available) =>
            TextMetrics.Measure((Text ?? "").Split('\n').Select(l => (l, FontSize)), available.Width, TextWrapping == TextWrapping.Wrap);
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox),
            new PropertyMetadata("", (d, e) => ((TextBox)d).OnTextChanged()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));

        int selectionStart, selectionLength;

        public string Text { get => (string)GetValue(TextProperty) ?? ""; set => SetValue(TextProperty, value ?? ""); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public bool AcceptsReturn { get; set; }
        public int MaxLength { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        /// <summary>
        /// Only Select raises SelectionChanged in this stub; setting SelectionStart or
        /// SelectionLength directly raises nothing, unlike Silverlight's TextBox.
        /// </summary>
        public int SelectionStart { get => selectionStart; set { selectionStart = Math.Max(0, Math.Min(value, Text.Length)); selectionLength = Math.Min(selectionLength, Text.Length - selectionStart); } }
        public int SelectionLength { get => selectionLength; set => selectionLength = Math.Max(0, Math.Min(value, Text.Length - selectionStart)); }
        public string SelectedText { get => Text.Substring(selectionStart, selectionLength); set { var s = selectionStart; Text = Text.Remove(s, selectionLength).Insert(s, value ?? ""); selectionStart = s + (value ?? "").Length; selectionLength = 0; } }

        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        public void SelectAll() => Select(0, Text.Length);

        void OnTextChanged()
        {
            if (selectionStart > Text.Length) selectionStart = Text.Length;
            if (selectionStart + selectionLength > Text.Length) selectionLength = Text.Length - selectionStart;
            TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != 0) { SelectAll(); e.Handled = true; }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            var be = GetBindingExpression(TextProperty);
            if (be != null && be.Binding.Mode == Data.BindingMode.TwoWay && be.Binding.UpdateSourceTrigger == Data.UpdateSourceTrigger.Default) be.UpdateSource();
        }
    }

    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter) { Parameter = parameter; }
        public string Parameter { get; }
        public bool Cancel { get; set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>A text box with a suggestion list; typing raises Populating (its list is not shown here).</summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new PropertyMetadata("", (d, e) => ((AutoCompleteBox)d).OnTextChanged()));

        public string Text { get => (string)GetValue(TextProperty) ?? ""; set => SetValue(TextProperty, value ?? ""); }
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public object SelectedItem { get; set; }
        public bool IsDropDownOpen { get; set; }
        public int MinimumPrefixLength { get; set; } = 1;
        public event RoutedEventHandler TextChanged;
        public event PopulatingEventHandler Populating;

        /// <summary>
        /// Populating is raised at once on each change that meets MinimumPrefixLength; Cancel,
        /// ItemsSource and IsDropDownOpen are not read, so no suggestions are filtered or shown,
        /// unlike the toolkit's AutoCompleteBox.
        /// </summary>
        void OnTextChanged()
        {
            TextChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Text.Length >= MinimumPrefixLength) Populating?.Invoke(this, new PopulatingEventArgs(Text) { OriginalSource = this });
        }
    }

    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RichTextBox), null);

        public RichTextBox()
        {
            Blocks = new BlockCollection();
            Selection = new TextSelection(this);
        }

        public BlockCollection Blocks { get; }
        public TextSelection Selection { get; }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool AcceptsReturn { get; set; } = true;
        public TextWrapping TextWrapping { get; set; } = TextWrapping.Wrap;
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public TextPointer ContentStart => new TextPointer(this, 0);
        public TextPointer ContentEnd => new TextPointer(this, PlainText.Length);
        public event ContentChangedEventHandler ContentChanged;
        public event RoutedEventHandler SelectionChanged;

        internal IEnumerable<Paragraph> Paragraphs => Blocks.OfType<Paragraph>();

        /// <summary>The text, paragraphs separated by a line break.</summary>
        internal string PlainText => string.Join("\n", Paragraphs.Select(p => string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text))));

        public void SelectAll() => Selection.Select(ContentStart, ContentEnd);

        internal void RaiseContentChanged() => ContentChanged?.Invoke(this, new ContentChangedEventArgs { OriginalSource = this });
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != 0) { SelectAll(); e.Handled = true; }
        }

        // Clicks place the caret: the box handles them, as Silverlight's text boxes do.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => e.Handled = true;
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) => e.Handled = true;

        /// <summary>The value a run shows for a text property: its own, its paragraph's, then this box's.</summary>
        internal object Effective(Run run, Paragraph p, DependencyProperty dp)
        {
            if (run != null && run.HasLocalValue(dp)) return run.GetValue(dp);
            if (p != null && p.HasLocalValue(dp)) return p.GetValue(dp);
            if (dp == Inline.TextDecorationsProperty) return null;
            var own = DependencyProperty.Find(typeof(Control), dp.Name);
            return own != null ? GetValue(own) : dp.GetDefault();
        }

        static readonly DependencyProperty[] textProperties =
            { TextElement.FontFamilyProperty, TextElement.FontSizeProperty, TextElement.FontWeightProperty, TextElement.FontStyleProperty, TextElement.ForegroundProperty };

        static string Text(object v) => v switch
        {
            double d => d.ToString(CultureInfo.InvariantCulture),
            _ => v?.ToString(),
        };

        /// <summary>The content as XAML: a Section of Paragraphs of Runs, each with its text and formatting.</summary>
        public string Xaml
        {
            get
            {
                XNamespace ns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
                var section = new XElement(ns + "Section", new XAttribute(XNamespace.Xml + "space", "preserve"), new XAttribute("HasTrailingParagraphBreakOnPaste", "False"));
                foreach (var p in Paragraphs)
                {
                    var pe = new XElement(ns + "Paragraph");
                    foreach (var dp in textProperties) pe.SetAttributeValue(dp.Name, Text(Effective(null, p, dp)));
                    foreach (var r in p.Inlines.OfType<Run>())
                    {
                        var re = new XElement(ns + "Run", new XAttribute("Text", r.Text ?? ""));
                        foreach (var dp in textProperties) re.SetAttributeValue(dp.Name, Text(Effective(r, p, dp)));
                        if (Effective(r, p, Inline.TextDecorationsProperty) is TextDecorationCollection td) re.SetAttributeValue("TextDecorations", td.ToString());
                        pe.Add(re);
                    }
                    section.Add(pe);
                }
                return section.ToString(SaveOptions.DisableFormatting);
            }
            set
            {
                Blocks.Clear();
                if (!string.IsNullOrEmpty(value) && XamlReader.Load(value) is Section s)
                    foreach (var b in s.Blocks.ToList()) { s.Blocks.Remove(b); Blocks.Add(b); }
                Selection.Select(ContentEnd, ContentEnd);
                RaiseContentChanged();
            }
        }

        internal override Size MeasureOverrideCore(Size available)
        {
            var lines = Paragraphs.Select(p => (string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text)),
                p.Inlines.OfType<Run>().Select(r => (double)Effective(r, p, TextElement.FontSizeProperty)).DefaultIfEmpty((double)Effective(null, p, TextElement.FontSizeProperty)).Max()));
            var s = TextMetrics.Measure(lines, available.Width - Padding.Left - Padding.Right, TextWrapping == TextWrapping.Wrap);
            return new Size(s.Width + Padding.Left + Padding.Right, s.Height + Padding.Top + Padding.Bottom);
        }
    }
}

namespace System.Windows.Documents
{
    using System.Windows.Controls;

    public enum LogicalDirection { Backward = 0, Forward = 1 }

    public abstract class TextElement : DependencyObject
    {
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextElement), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextElement), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextElement), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextElement), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextElement), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
    }

    public abstract class Block : TextElement
    {
        public TextAlignment TextAlignment { get; set; }
    }

    public abstract class Inline : TextElement
    {
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(Inline), null);
        public TextDecorationCollection TextDecorations { get => (TextDecorationCollection)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    public class TextElementCollection<T> : Collection<T> where T : TextElement { }
    public sealed class BlockCollection : TextElementCollection<Block> { }
    public sealed class InlineCollection : TextElementCollection<Inline> { }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    [ContentProperty("Blocks")]
    public sealed class Section : Block
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
        public bool HasTrailingParagraphBreakOnPaste { get; set; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public string Text { get; set; } = "";
    }

    public class TextPointer
    {
        internal readonly RichTextBox Owner;
        internal readonly int Offset;
        internal TextPointer(RichTextBox owner, int offset) { Owner = owner; Offset = offset; }
        /// <summary>
        /// Offsets here count characters, with one for each paragraph break; the direction is
        /// ignored, and the result is clamped to the content. Silverlight's TextPointer also counts
        /// element edges and returns null past the content.
        /// </summary>
        public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction) =>
            new TextPointer(Owner, Math.Max(0, Math.Min(Owner.PlainText.Length, Offset + offset)));
        public int CompareTo(TextPointer position) => Offset.CompareTo(position.Offset);
        /// <summary>
        /// A fixed true here, while in Silverlight positions such as element edges are not
        /// insertion positions.
        /// </summary>
        public bool IsAtInsertionPosition => true;
    }

    /// <summary>The selected range of a rich text box: read, replaced and formatted here.</summary>
    public sealed class TextSelection
    {
        readonly RichTextBox box;
        int start, end;
        readonly Dictionary<DependencyProperty, object> pending = new Dictionary<DependencyProperty, object>();

        internal TextSelection(RichTextBox box) { this.box = box; }

        public TextPointer Start => new TextPointer(box, start);
        public TextPointer End => new TextPointer(box, end);

        public void Select(TextPointer anchorPosition, TextPointer movingPosition)
        {
            start = Math.Min(anchorPosition.Offset, movingPosition.Offset);
            end = Math.Max(anchorPosition.Offset, movingPosition.Offset);
            pending.Clear();
            box.RaiseSelectionChanged();
        }

        public string Text
        {
            get => box.PlainText.Substring(start, end - start);
            set
            {
                Delete();
                var inserted = Insert(value ?? "");
                start = end = start + inserted;
                box.RaiseContentChanged();
                box.RaiseSelectionChanged();
            }
        }

        /// <summary>Splits runs so that a run boundary falls at the offset; returns the paragraph and the index of the run that starts there.</summary>
        (Paragraph, int) SplitAt(int offset)
        {
            int pos = 0;
            foreach (var p in box.Paragraphs)
            {
                int len = p.Inlines.OfType<Run>().Sum(r => r.Text.Length);
                if (offset <= pos + len)
                {
                    int local = offset - pos;
                    for (int i = 0; i < p.Inlines.Count; i++)
                    {
                        if (!(p.Inlines[i] is Run r)) continue;
                        if (local == 0) return (p, i);
                        if (local < r.Text.Length)
                        {
                            var tail = Clone(r, r.Text.Substring(local));
                            r.Text = r.Text.Substring(0, local);
                            p.Inlines.Insert(i + 1, tail);
                            return (p, i + 1);
                        }
                        local -= r.Text.Length;
                    }
                    return (p, p.Inlines.Count);
                }
                pos += len + 1;
            }
            return (null, 0);
        }

        static Run Clone(Run r, string text)
        {
            var c = new Run { Text = text };
            foreach (var dp in new[] { TextElement.FontFamilyProperty, TextElement.FontSizeProperty, TextElement.FontWeightProperty, TextElement.FontStyleProperty, TextElement.ForegroundProperty, Inline.TextDecorationsProperty })
                if (r.HasLocalValue(dp)) c.SetValue(dp, r.GetValue(dp));
            return c;
        }

        /// <summary>The runs (with their paragraphs) that lie in the selection, split at its ends.</summary>
        List<(Paragraph p, Run r)> SelectedRuns()
        {
            SplitAt(end);
            SplitAt(start);
            var result = new List<(Paragraph, Run)>();
            int pos = 0;
            foreach (var p in box.Paragraphs)
            {
                foreach (var r in p.Inlines.OfType<Run>())
                {
                    if (pos >= start && pos + r.Text.Length <= end && r.Text.Length > 0) result.Add((p, r));
                    pos += r.Text.Length;
                }
                pos++;
            }
            return result;
        }

        void Delete()
        {
            if (end <= start) return;
            foreach (var (p, r) in SelectedRuns()) p.Inlines.Remove(r);
            var paragraphs = box.Paragraphs.ToList();
            int pos = 0;
            for (int i = 0; i < paragraphs.Count - 1; i++)
            {
                pos += paragraphs[i].Inlines.OfType<Run>().Sum(r => r.Text.Length);
                if (pos >= start && pos < end)
                {
                    // the line break between these paragraphs was selected: join them
                    foreach (var inline in paragraphs[i + 1].Inlines.ToList()) { paragraphs[i + 1].Inlines.Remove(inline); paragraphs[i].Inlines.Add(inline); }
                    box.Blocks.Remove(paragraphs[i + 1]);
                    paragraphs.RemoveAt(i + 1);
                    end -= 1;
                    i--;
                    continue;
                }
                pos++;
            }
            end = start;
        }

        int Insert(string text)
        {
            if (text.Length == 0) return 0;
            if (!box.Paragraphs.Any()) box.Blocks.Add(new Paragraph());
            var (p, index) = SplitAt(start);
            var like = index > 0 ? p.Inlines[index - 1] as Run : p.Inlines.ElementAtOrDefault(index) as Run;
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0)
                {
                    var next = new Paragraph();
                    foreach (var inline in p.Inlines.Skip(index).ToList()) { p.Inlines.Remove(inline); next.Inlines.Add(inline); }
                    box.Blocks.Insert(box.Blocks.IndexOf(p) + 1, next);
                    p = next;
                    index = 0;
                }
                if (lines[l].Length == 0) continue;
                var run = like != null ? Clone(like, lines[l]) : new Run { Text = lines[l] };
                foreach (var kv in pending) run.SetValue(kv.Key, kv.Value);
                p.Inlines.Insert(index++, run);
            }
            return text.Replace("\r\n", "\n").Length;
        }

        public object GetPropertyValue(DependencyProperty formattingProperty)
        {
            if (pending.TryGetValue(formattingProperty, out var v)) return v;
            var runs = SelectedRuns();
            if (runs.Count == 0)
            {
                int pos = 0;
                foreach (var p in box.Paragraphs)
                {
                    foreach (var r in p.Inlines.OfType<Run>())
                    {
                        if (start > pos && start <= pos + r.Text.Length || pos == start && start == 0) return box.Effective(r, p, formattingProperty);
                        pos += r.Text.Length;
                    }
                    pos++;
                }
                return box.Effective(null, box.Paragraphs.FirstOrDefault(), formattingProperty);
            }
            var values = runs.Select(x => box.Effective(x.r, x.p, formattingProperty)).ToList();
            return values.All(x => Equals(x, values[0])) ? values[0] : DependencyProperty.UnsetValue;
        }

        public void ApplyPropertyValue(DependencyProperty formattingProperty, object value)
        {
            if (end <= start) { pending[formattingProperty] = value; return; }
            foreach (var (_, r) in SelectedRuns())
                if (value == null) r.ClearValue(formattingProperty); else r.SetValue(formattingProperty, value);
            box.RaiseContentChanged();
        }
    }
}
