/*
 * A shared list of modified objects for the whole process. The static constructor creates it once,
 * and any code can reach it through Items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia {
    public static class ModifiedItemsContainer {
        public static List<Object> Items;
        static ModifiedItemsContainer() {
            Items = new List<Object>();
        }
    }
}
