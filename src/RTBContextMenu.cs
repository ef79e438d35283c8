/*
 * Shows a small copy, cut and paste menu for one RichTextBox as a Dialog. GetContent inflates the
 * RTBContextMenu_Template resource, pulls out its three named buttons and routes each Click to a
 * method that works on the box's current selection through the Clipboard. Each action runs inside
 * a try block that discards any exception and then closes the menu, so a failed clipboard call
 * still dismisses it. A click outside the menu also closes it. BuildMenuContent separately
 * assembles a code-built panel with Italic, Underline and Paste rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Browser;

namespace ZendeTia
{
    public class RTBContextMenu : Dialog
    {
        /// <summary>
        /// Target box; every action reads or replaces its Selection.
        /// </summary>
        RichTextBox richTextBox;

        /// <summary>
        /// Set by GetContent from the template's named elements, so these are null until it runs.
        /// </summary>
        Button copyButton;
        Button cutButton;
        Button pasteButton;

        public RTBContextMenu(RichTextBox richTextBox)
        {
            this.richTextBox = richTextBox;
        }

        /// <summary>
        /// Each call loads a fresh copy of the template, subscribes the handlers on it and rebinds
        /// the three fields to the new buttons. The resource must exist and name CopyButton,
        /// CutButton and PasteButton as Buttons: a missing name makes FindName return null and the
        /// subscription below throws NullReferenceException, and a non-Button element fails the
        /// cast.
        /// </summary>
        protected override FrameworkElement GetContent()
        {
            // tool box
            var contents = (FrameworkElement)((DataTemplate)App.Current.Resources["RTBContextMenu_Template"]).LoadContent();

            copyButton = (Button)contents.FindName("CopyButton");
            cutButton = (Button)contents.FindName("CutButton");
            pasteButton = (Button)contents.FindName("PasteButton");


            copyButton.Click += new RoutedEventHandler(CopyButton_Click);
            cutButton.Click += new RoutedEventHandler(CutButton_Click);
            pasteButton.Click += new RoutedEventHandler(PasteButton_Click);

            return contents;
        }
        /// <summary>
        /// Builds a bordered, shadowed panel in code: a two-column grid, 25 and 105 pixels wide,
        /// whose first column is shaded and edged on its right by a one-pixel line, with three
        /// 22-pixel buttons spanning both columns.
        /// </summary>
        private static FrameworkElement BuildMenuContent()
        {
            Border ToolTip = new Border();
            ToolTip.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 167, 171, 176));
            ToolTip.BorderThickness = new Thickness(1);
            ToolTip.Background = new SolidColorBrush(Colors.White);
            ToolTip.Effect = new DropShadowEffect() { BlurRadius = 3, Color = Color.FromArgb(255, 230, 227, 236) };

            Grid tooltipContent = new Grid();
            tooltipContent.Margin = new Thickness(1);
            tooltipContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            tooltipContent.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(105) });
            // Neither rectangle sets a column, so both sit in column 0: the first shades it and
            // the second, right-aligned and one pixel wide, draws its divider.
            tooltipContent.Children.Add(new Rectangle() { Fill = new SolidColorBrush(Color.FromArgb(255, 233, 238, 238)) });
            tooltipContent.Children.Add(new Rectangle() { Fill = new SolidColorBrush(Color.FromArgb(255, 226, 228, 231)), HorizontalAlignment = HorizontalAlignment.Right, Width = 1 });
            ToolTip.Child = tooltipContent;

            // Add first cell
            Button italicButton = new Button();
            italicButton.HorizontalContentAlignment = HorizontalAlignment.Left;
            italicButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            italicButton.VerticalAlignment = VerticalAlignment.Top;
            italicButton.Height = 22;
            italicButton.Margin = new Thickness(0, 0, 0, 0);
            // A missing resource key yields null through the as cast, leaving the button with its
            // default style.
            italicButton.Style = Application.Current.Resources["ItalicButtonStyle"] as Style;
            Grid.SetColumnSpan(italicButton, 2);
            tooltipContent.Children.Add(italicButton);

            StackPanel italicContent = new StackPanel();
            italicContent.Orientation = Orientation.Horizontal;

            Image italicImage = new Image();
            italicImage.HorizontalAlignment = HorizontalAlignment.Left;
            italicImage.Width = 16;
            italicImage.Height = 16;
            italicImage.Margin = new Thickness(1, 0, 0, 0);
            // Pack URI to an image inside the ZendeTia assembly.
            italicImage.Source = new BitmapImage(new Uri("/ZendeTia;component/Images/ItalicButton.png", UriKind.RelativeOrAbsolute));
            italicContent.Children.Add(italicImage);

            TextBlock italicText = new TextBlock();
            italicText.Text = "Italic";
            italicText.HorizontalAlignment = HorizontalAlignment.Left;
            // After the 16-pixel icon at offset 1, this 16-pixel margin starts the label at about
            // 33 pixels (1 + 16 + 16), past the 25-pixel shaded column.
            italicText.Margin = new Thickness(16, 0, 0, 0);
            italicContent.Children.Add(italicText);

            italicButton.Content = italicContent;

            // Add second cell

            Button underlineButton = new Button();
            underlineButton.HorizontalContentAlignment = HorizontalAlignment.Left;
            underlineButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            underlineButton.VerticalAlignment = VerticalAlignment.Top;
            underlineButton.Height = 22;
            underlineButton.Margin = new Thickness(0, 24, 0, 0);
            underlineButton.Style = Application.Current.Resources["UnderlineButtonStyle"] as Style;
            Grid.SetColumnSpan(underlineButton, 2);
            tooltipContent.Children.Add(underlineButton);


            StackPanel underlineContent = new StackPanel();
            underlineContent.Orientation = Orientation.Horizontal;

            Image underlineImage = new Image();
            underlineImage.HorizontalAlignment = HorizontalAlignment.Left;
            underlineImage.Width = 16;
            underlineImage.Height = 16;
            underlineImage.Margin = new Thickness(1, 0, 0, 0);
            underlineImage.Source = new BitmapImage(new Uri("/ZendeTia;component/Images/UnderlineButton.png", UriKind.RelativeOrAbsolute));
            underlineContent.Children.Add(underlineImage);

            TextBlock underlineText = new TextBlock();
            underlineText.Text = "Underline";
            underlineText.HorizontalAlignment = HorizontalAlignment.Left;
            underlineText.Margin = new Thickness(16, 0, 0, 0);
            underlineContent.Children.Add(underlineText);

            underlineButton.Content = underlineContent;

            // Add third cell
            Button pasteButton = new Button();
            pasteButton.HorizontalContentAlignment = HorizontalAlignment.Left;
            pasteButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            pasteButton.VerticalAlignment = VerticalAlignment.Top;
            pasteButton.Height = 22;
            pasteButton.Margin = new Thickness(0, 48, 0, 0);
            pasteButton.Style = Application.Current.Resources["PasteButtonStyle"] as Style;
            Grid.SetColumnSpan(pasteButton, 2);
            tooltipContent.Children.Add(pasteButton);

            StackPanel pasteContent = new StackPanel();
            pasteContent.Orientation = Orientation.Horizontal;

            Image pasteImage = new Image();
            pasteImage.HorizontalAlignment = HorizontalAlignment.Left;
            pasteImage.Width = 16;
            pasteImage.Height = 16;
            pasteImage.Margin = new Thickness(1, 0, 0, 0);
            pasteImage.Source = new BitmapImage(new Uri("/ZendeTia;component/Images/PasteButton.png", UriKind.RelativeOrAbsolute));
            pasteContent.Children.Add(pasteImage);

            TextBlock pasteText = new TextBlock();
            pasteText.Text = "Paste";
            pasteText.HorizontalAlignment = HorizontalAlignment.Left;
            pasteText.Margin = new Thickness(16, 0, 0, 0);
            pasteContent.Children.Add(pasteText);

            pasteButton.Content = pasteContent;

            // The outer Border owns the grid and all three rows.
            return ToolTip;

        }

        void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            PasteClipBoardText();
        }
        void CutButton_Click(object sender, RoutedEventArgs e)
        {
            CutText();
        }
        void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            CopyText();
        }
        /// <summary>
        /// Replaces the current selection with the clipboard text, or inserts it at the caret when
        /// nothing is selected.
        /// </summary>
        void PasteClipBoardText()
        {
            try
            {
                var s = Clipboard.GetText();
                richTextBox.Selection.Text = s;
            }
            catch (Exception er)
            {
            }
            // Reached whether or not the paste succeeded, because the catch above swallows every
            // exception.
            Close();
        }   
        

        /// <summary>
        /// Puts the selected text on the clipboard without changing the box.
        /// </summary>
        void CopyText()
        {
            try
            {
                Clipboard.SetText(richTextBox.Selection.Text);
            }
            catch (Exception er)
            {
            }
            Close();
        }

        /// <summary>
        /// Copies first, then clears: if SetText throws, the clear is skipped and the selection
        /// stays in the box.
        /// </summary>
        void CutText()
        {
            try
            {
                Clipboard.SetText(richTextBox.Selection.Text);
                richTextBox.Selection.Text = "";
            }
            catch (Exception er)
            {
            }
            Close();
        }

        /// <summary>
        /// Clicking anywhere outside the menu dismisses it without touching the clipboard or the
        /// box.
        /// </summary>
        protected override void OnClickOutside()
        {
            Close();
        }
    }
}
