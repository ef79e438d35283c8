/*
 * Turns a Card into its one-based position in the Cards list for display; Cards must be assigned
 * before binding, and the conversion only goes one way.
 */
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System;
using System.Security.Principal;
using System.Windows.Markup;

namespace ZendeTia {
    
    
    public class CardThumbnailItemIndexConverter : IValueConverter {
        
        public IList<Card> Cards;

        public CardThumbnailItemIndexConverter() {
        }
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // IndexOf gives -1 for a card not in the list, so such a card shows as 0.
            return Cards.IndexOf((Card)value) + 1;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
