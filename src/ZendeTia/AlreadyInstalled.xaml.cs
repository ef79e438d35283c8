/*
 * Shows a page defined in its markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace ZendeTia
{
    public partial class AlreadyInstalled : UserControl
    {
        public AlreadyInstalled()
        {
            InitializeComponent();
        }
    }
}
