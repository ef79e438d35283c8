/*
 * Extends the combo box with two bindable dependency properties: an arbitrary popup content object
 * and a data template for it. Both are registered in the static constructor with null defaults and
 * change callbacks that have empty bodies, so setting them only stores the value for bindings,
 * styles or templates to read.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia {
    public class ComboBoxEx : ComboBox {
        public static readonly System.Windows.DependencyProperty PopupContentProperty;

        public Object PopupContent {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        private static void OnPopupContentChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        }

        public static readonly System.Windows.DependencyProperty PopupContentTemplateProperty;

        public DataTemplate PopupContentTemplate {
            // The as cast yields null when nothing has been set, because the registered default is
            // null.
            get { return this.GetValue(PopupContentTemplateProperty) as DataTemplate; }
            set { this.SetValue(PopupContentTemplateProperty, value); }
        }

        private static void OnPopupContentTemplateChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Runs once per type before any instance is created, so both property fields are assigned
        /// before the getters and setters above can use them.
        /// </summary>
        static ComboBoxEx() {
            ComboBoxEx.PopupContentProperty = System.Windows.DependencyProperty.Register("PopupContent", typeof (Object), typeof (ComboBoxEx), new System.Windows.PropertyMetadata(null, ComboBoxEx.OnPopupContentChanged));
            ComboBoxEx.PopupContentTemplateProperty = System.Windows.DependencyProperty.Register("PopupContentTemplate", typeof (DataTemplate), typeof (ComboBoxEx), new System.Windows.PropertyMetadata(null, ComboBoxEx.OnPopupContentTemplateChanged));
        }
    }
}
