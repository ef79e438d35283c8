/*
 * Exposes one SolidColorBrush per public static Color property of Colors, found by reflection,
 * with Transparent skipped. Brushes holds a deferred LINQ query, so each enumeration builds new
 * brush instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Reflection;

namespace ZendeTia
{
    public class StockSolidBrushes
    {
        static StockSolidBrushes()
        {
            var colorProperties = typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public);
            var colors =
                from b in colorProperties
                where b.PropertyType == typeof(Color) && b.Name != "Transparent"
                select (Color)b.GetValue(null, null);
            Brushes = from b in (colors)
                          select new SolidColorBrush(b);
        }

        public static IEnumerable<SolidColorBrush> Brushes { get; private set; }
    }
}
