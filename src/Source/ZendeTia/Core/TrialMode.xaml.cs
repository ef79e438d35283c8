/*
 * Child window with a single OK button; setting DialogResult to true closes it and reports
 * acceptance to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
  public partial class TrialMode : ChildWindow
  {
    public TrialMode()
    {
      InitializeComponent();
    }

    // Executes when the user clicks OK.
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
    }
  }
}
