/*
 * Child dialog that shows a caption and a text box and hands back the typed text. Callers set
 * Question before the text box loads. OK and Cancel set DialogResult, which closes the window, and
 * OnClosed then copies the text into Answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class PromptWindow : ChildWindow
    {
        private string answer;
        private string question;

        public PromptWindow()
        {
            InitializeComponent();
        }

        private void TxtBox_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or whitespace question leaves the caption defined in XAML in place.
            if (!string.IsNullOrWhiteSpace(Question))
            {
                TxtBlockCaption.Text = Question;
            }
        }

        public string Answer
        {
            get
            {
                return answer;
            }
            private set
            {
                answer = value;
            }
        }

        public string Question
        {
            get
            {
                return question;
            }
            set
            {
                question = value;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Answer is filled whichever way the dialog closed, so callers must check DialogResult
            // to tell OK from Cancel.
            this.Answer = TxtBox.Text;
            base.OnClosed(e);
        }

    }
}
