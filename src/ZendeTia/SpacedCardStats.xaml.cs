/*
 * A user control whose code only loads its XAML-defined layout and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia {
    public partial class SpacedCardStats : UserControl {
        public SpacedCardStats() {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
