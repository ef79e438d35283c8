/*
 * Shows the asset ribbon group only while an element is passed in. It hands the current designer
 * and element to the delete and fit command instances stored in Resources, so buttons using those
 * commands act on that selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class RibbonGroupAsset : UserControl
    {
        #region "Public"

        public RibbonGroupAsset()
        {
            InitializeComponent();
        }

        public void OnDesignerSelectedElement(CardFaceDesigner designer, FrameworkElement element)
        {
            ((DeleteAssetCommand)Resources["DeleteAssetCommand"]).Designer = designer;
            ((DeleteAssetCommand)Resources["DeleteAssetCommand"]).Element = element;
            ((FitAssetCommand)Resources["FitAssetCommand"]).Designer = designer;
            ((FitAssetCommand)Resources["FitAssetCommand"]).Element = element;
            // A null element collapses the whole group.
            LayoutRoot.Visibility = element != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        #endregion
    }
}
