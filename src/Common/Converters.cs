/*
 * Two one-way helpers for bindings: one flips a boolean in either direction, the other shows a
 * Color by its name from the Colors class when one matches, or else by its text form.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Reflection;

namespace ZendeTia {
    public class NegationBoolConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Flipping is its own inverse, so ConvertBack uses the same expression and two-way
            // bindings round-trip.
            return !((bool)(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return !((bool)(value));
        }
    }
    
    public class ColorNameToStringValueConverter : IValueConverter {
        /// <summary>
        /// The public static properties of Colors are read once by reflection in the static
        /// constructor and reused by every conversion.
        /// </summary>
        static PropertyInfo[] _props;

        static ColorNameToStringValueConverter() {
            Type t = typeof(Colors);
            _props = t.GetProperties(BindingFlags.Static | BindingFlags.Public);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // This is a linear scan that reads and compares each Color property. If several names
            // share one value, FirstOrDefault returns the first in reflection order.
            string name = (from p in _props
                           where p.PropertyType == typeof(Color) && (Color)(p.GetValue(null, null)) == (Color)value
                           select p.Name).FirstOrDefault();

            // With no named match, Color.ToString gives the hex form, so the binding still shows
            // text.
            if (!string.IsNullOrEmpty(name))
                return name;
            else
                return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

}
