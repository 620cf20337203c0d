// Stand-in for the Infragistics Xamarin.Forms data grid (Infragistics.XamarinForms.Controls.Grids.XamDataGrid).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Infragistics.XamarinForms.Controls.Grids
{
    /// <summary>
    /// A data grid: one row for each item of <see cref="ItemsSource"/>, one cell for each visible column.
    /// </summary>
    public class XamDataGrid : Xamarin.Forms.View
    {
        public XamDataGrid()
        {
            SelectedItems.CollectionChanged += (sender, e) => SelectedItemsChanged?.Invoke(this, new GridSelectedItemsChangedEventArgs());
        }

        /// <summary>
        /// Whether the column headers offer filtering.
        /// </summary>
        public bool IsFilterUIEnabled { get; set; }

        /// <summary>
        /// Whether rows can be selected.
        /// </summary>
        public GridSelectionMode SelectionMode { get; set; }

        /// <summary>
        /// The items shown as rows.
        /// </summary>
        public object ItemsSource { get; set; }

        /// <summary>
        /// Whether the grid makes columns of its own; the grid shows the columns in <see cref="Columns"/>.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// The columns, in the order shown.
        /// </summary>
        public ColumnCollection Columns { get; } = new ColumnCollection();

        /// <summary>
        /// The selected row items; a change raises <see cref="SelectedItemsChanged"/>.
        /// </summary>
        public GridSelectedItemsCollection SelectedItems { get; } = new GridSelectedItemsCollection();

        /// <summary>
        /// Raised when the selection changes.
        /// </summary>
        public event EventHandler<GridSelectedItemsChangedEventArgs> SelectedItemsChanged;

        /// <summary>
        /// The header texts of the visible columns.
        /// </summary>
        public IList<string> GetHeaderTexts()
        {
            return VisibleColumns().Select(column => column.HeaderText).ToList();
        }

        /// <summary>
        /// The cell texts of each row, one for each visible column.
        /// </summary>
        public IList<IList<string>> GetRowTexts()
        {
            var columns = VisibleColumns();
            return Rows().Select(row => (IList<string>)columns.Select(column => column.GetText(row)).ToList()).ToList();
        }

        /// <summary>
        /// Selects the row at the index in place of any selected one, as a tap on it does.
        /// </summary>
        public void SelectRow(int index)
        {
            if (SelectionMode == GridSelectionMode.None)
            {
                return;
            }

            var row = Rows()[index];
            if (SelectedItems.Count > 0)
            {
                SelectedItems.Clear();
            }

            SelectedItems.Add(row);
        }

        private List<DataGridColumn> VisibleColumns()
        {
            return Columns.Where(column => !column.IsHidden).ToList();
        }

        private List<object> Rows()
        {
            return ItemsSource is IEnumerable items ? items.Cast<object>().ToList() : new List<object>();
        }
    }

    /// <summary>
    /// How rows can be selected.
    /// </summary>
    public enum GridSelectionMode
    {
        None,
        Single
    }

    /// <summary>
    /// The data of <see cref="XamDataGrid.SelectedItemsChanged"/>.
    /// </summary>
    public class GridSelectedItemsChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The selected row items of a grid.
    /// </summary>
    public class GridSelectedItemsCollection : ObservableCollection<object>
    {
    }

    /// <summary>
    /// The columns of a grid.
    /// </summary>
    public class ColumnCollection : ObservableCollection<DataGridColumn>
    {
    }
}
