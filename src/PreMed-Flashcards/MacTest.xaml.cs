/*
 * Dialog whose OK and Cancel buttons report true or false through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{	
	public partial class MacTest : ChildWindow
	{
		public MacTest()
		{
			// Loads the controls declared in the paired XAML.
			this.InitializeComponent();
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
            this.DialogResult = false;
		}
	}
}
