/*
 * Reports clicks on grid rows as RowClicked and, when the same row is released twice within 500
 * milliseconds, also as RowDoubleClick. A mouse-up handler finds the row under the pointer and
 * compares it, with the time, against the previous click kept in two fields. It then raises
 * RowClicked, followed by RowDoubleClick if the click completes a pair.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZendeTia
{
    public class DataGridRowClickedArgs : EventArgs
    {
        public DataGridRowClickedArgs(DataGridRow row)
        {
            DataGridRow = row;
        }

        public DataGridRow DataGridRow { get; private set; }
    }

    /// <summary>
    /// A data grid that tells when a row is clicked and when it is double clicked.
    /// </summary>
    public class DoubleClickDataGrid : DataGrid
    {
        private const int DoubleClickMilliseconds = 500;
        private DataGridRow lastRow;
        private DateTime lastClick;

        public event EventHandler<DataGridRowClickedArgs> RowClicked;
        public event EventHandler<DataGridRowClickedArgs> RowDoubleClick;

        public DoubleClickDataGrid()
        {
            // Passing true also delivers mouse-up events that cells or editing controls have
            // already marked handled, so clicks on them still count.
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftButtonUpAnywhere), true);
        }

        private void OnMouseLeftButtonUpAnywhere(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = DataGridRow.GetRowContainingElement(e.OriginalSource as FrameworkElement);
            // Releases outside any row return before the stored row and time are touched, so a
            // click on the header between two quick clicks on one row does not stop them pairing.
            if (row == null)
            {
                return;
            }
            bool isDoubleClick = row == lastRow && (DateTime.Now - lastClick).TotalMilliseconds < DoubleClickMilliseconds;
            // After a double click the stored row is cleared so a third quick click starts a new
            // pair: clicks on one row at 0, 300 and 600 ms give a double click at 300 ms only.
            lastRow = isDoubleClick ? null : row;
            lastClick = DateTime.Now;
            if (RowClicked != null)
            {
                RowClicked(this, new DataGridRowClickedArgs(row));
            }
            if (isDoubleClick && RowDoubleClick != null)
            {
                RowDoubleClick(this, new DataGridRowClickedArgs(row));
            }
        }
    }
}
