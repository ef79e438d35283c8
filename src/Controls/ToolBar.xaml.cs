/*
 * Connects the toolbar's search box and search button to one CardSearchWindow that is created with
 * the control. The toolbar also opens a settings child window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class ToolBar : UserControl
    {
        private CardSearchWindow SearchWindow;

        public ToolBar()
        {
            InitializeComponent();
            // One search window is created per toolbar and reused by every search.
            SearchWindow = new CardSearchWindow();
            AutocompleteSearchBox.KeyDown += AutocompleteSearchBox_KeyDown;
        }

        private void AutocompleteSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            AutocompleteSearchBox.Text = SearchWindow.SearchText.Text;
        }

        private void AutocompleteSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Enter key starts a search; all other keys pass through.
            if (e.Key == Key.Enter)
            {
                SearchWindow.Search(AutocompleteSearchBox.Text);
            }
        }
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchWindow.Search(AutocompleteSearchBox.Text);
        }

        private void BtnShowSettings_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow();
            settingsWindow.Closed += (sender2, e2) =>
                {
                    if ((sender2 as ChildWindow).DialogResult == true)
                    {
                    }
                };
            // Show returns at once; the dialog result becomes available only in the Closed
            // handler.
            settingsWindow.Show();
        }

        private void AutocompleteSearchBox_Populating(object sender, PopulatingEventArgs e)
        {
            // Cancelling Populating stops the AutoCompleteBox from filling its drop-down list by
            // itself.
            e.Cancel = true;
        }
    }
}
