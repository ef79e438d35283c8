/*
 * User control whose constructor just loads the layout from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
	public partial class RibbonGroupCards : UserControl
	{
		public RibbonGroupCards()
		{
			this.InitializeComponent();
		}
	}
}
