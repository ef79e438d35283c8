using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
  public partial class Answer : ChildWindow
  {
    /// <summary>
    /// Holds the grade from the last button clicked: -1 Wrong, 0 Correct, 1 Fail, 2 OK, 3 Good, 4
    /// Excellent.
    /// </summary>
    public int GetAnswer { get; set; }
    public Answer()
    {
      InitializeComponent();
    }

    /// <summary>
    /// playMode shows StandardButtons and hides SpacedButtons; otherwise the reverse, so only one
    /// set is visible.
    /// </summary>
    public Answer(bool playMode) : this()
    {
      StandardButtons.Visibility = playMode ? Visibility.Visible : Visibility.Collapsed;
      SpacedButtons.Visibility = playMode ? Visibility.Collapsed : Visibility.Visible;
    }

    // Executes when the user clicks Wrong.
    //missed card
    private void WrongButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = -1;
      // Setting DialogResult closes the child window; callers read GetAnswer once it has closed.
      this.DialogResult = true;
    }

    // Executes when the user clicks Correct.
    //correct card
    private void CorrectButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = 0;
      this.DialogResult = true;
    }

    // Executes when the user clicks Fail.
    //failed card (spaced repetition)
    private void FailButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = 1;
      this.DialogResult = true;
    }
    // Executes when the user clicks OK.
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = 2;
      this.DialogResult = true;
    }
    // Executes when the user clicks Good.
    private void GoodButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = 3;
      this.DialogResult = true;
    }
    // Executes when the user clicks Excellent.
    private void ExcellentButton_Click(object sender, RoutedEventArgs e)
    {
      GetAnswer = 4;
      this.DialogResult = true;
    }
  }
}
