/*
 * Keeps a colour and three sliders in step. Setting SelectedColor converts the colour to hue,
 * saturation and value and moves the sliders. Moving a slider builds a new colour from all three.
 * Both paths end in ShowColor, which stores the colour and fills the preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZendeTia
{
    /// <summary>
    /// Picks a colour by hue, saturation and brightness.
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        private readonly ColorHelper helper = new ColorHelper();
        private Color selectedColor;
        private bool updating;

        public ColorPicker()
        {
            InitializeComponent();
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                var hsv = helper.ConvertToRHSV(value);
                // While the sliders are moved one by one, this flag silences Slider_ValueChanged;
                // otherwise each move would rebuild the colour from a mix of new and old slider
                // values.
                updating = true;
                HueSlider.Value = hsv.H;
                SaturationSlider.Value = hsv.S;
                ValueSlider.Value = hsv.V;
                updating = false;
                // The colour kept is the one given, not one rebuilt from the sliders, so a
                // conversion round trip cannot alter it.
                ShowColor(value);
            }
        }

        private void ShowColor(Color color)
        {
            selectedColor = color;
            Preview.Fill = new SolidColorBrush(color);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updating)
            {
                ShowColor(helper.GetColor(HueSlider.Value, SaturationSlider.Value, ValueSlider.Value));
            }
        }
    }
}
