// Stand-in for DevExpress XtraGrid: a GridControl showing its DataSource (a DataTable) through a GridView, drawn by a
// virtual-mode DataGridView over a DataView sorted by the view's sort columns; plus the grid's localizer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.XtraGrid
{
    public class NavigatorInfo
    {
        public string Name { get; set; }
    }

    public class GridControl : Control, ISupportInitialize
    {
        internal readonly GridTable Table = new GridTable
        {
            Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, BackgroundColor = SystemColors.Window
        };
        private object dataSource;
        private BaseView mainView;
        private int locks;

        public GridControl() { Controls.Add(Table); }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; mainView?.Bind(); }
        }

        public BaseView MainView
        {
            get { return mainView; }
            set { mainView = value; if (value != null) { value.GridControl = this; value.Bind(); } }
        }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public NavigatorInfo EmbeddedNavigator { get; } = new NavigatorInfo();
        internal bool Locked => locks > 0;

        public void BeginUpdate() { locks++; }
        public void EndUpdate() { if (locks > 0 && --locks == 0) mainView?.Apply(); }
        void ISupportInitialize.BeginInit() { BeginUpdate(); }
        void ISupportInitialize.EndInit() { EndUpdate(); }

        // lets go of the data source, so later changes to the table no longer reach this grid
        protected override void Dispose(bool disposing)
        {
            if (disposing) DataSource = null;
            base.Dispose(disposing);
        }
    }

    // the grid's drawing surface; tells when it has redone its binding (it then moves its current cell on its own)
    internal class GridTable : DataGridView
    {
        internal bool Rebinding;
        internal event EventHandler Rebound;

        protected override void OnHandleCreated(EventArgs e) { Rebind(() => base.OnHandleCreated(e)); }
        protected override void OnBindingContextChanged(EventArgs e) { Rebind(() => base.OnBindingContextChanged(e)); }

        private void Rebind(Action action)
        {
            Rebinding = true;
            try { action(); }
            finally { Rebinding = false; }
            Rebound?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId { GridGroupPanelText, MenuColumnSortAscending, MenuColumnSortDescending, CheckboxSelectorColumnCaption }

    public class GridLocalizer
    {
        private static GridLocalizer active;

        public static GridLocalizer Active
        {
            get { return active ?? (active = new GridLocalizer()); }
            set { active = value; }
        }

        public virtual string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                case GridStringId.GridGroupPanelText: return "Drag a column header here to group by that column";
                case GridStringId.MenuColumnSortAscending: return "Sort Ascending";
                case GridStringId.MenuColumnSortDescending: return "Sort Descending";
                case GridStringId.CheckboxSelectorColumnCaption: return "Selection";
                default: return id.ToString();
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class ColumnOptions
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowSize { get; set; } = true;
    }

    public class GridColumn
    {
        private readonly Views.Grid.GridView view;
        private string caption;
        private int width = 75, sortIndex = -1;
        private ColumnSortOrder sortOrder;

        internal GridColumn(Views.Grid.GridView view, string fieldName) { this.view = view; FieldName = caption = fieldName; }

        internal DataGridViewColumn Cell { get; set; }
        public string FieldName { get; }
        public ColumnOptions OptionsColumn { get; } = new ColumnOptions();
        public string Caption { get { return caption; } set { caption = value; view.Apply(); } }
        public int Width { get { return width; } set { width = value; view.Apply(); } }
        public int SortIndex { get { return sortIndex; } set { sortIndex = value; view.Apply(); } }
        public ColumnSortOrder SortOrder { get { return sortOrder; } set { sortOrder = value; view.Apply(); } }

        /// <summary>Position among the shown columns, -1 when hidden; setting it moves the others along.</summary>
        public int VisibleIndex
        {
            get { return view.Shown.IndexOf(this); }
            set
            {
                view.Shown.Remove(this);
                if (value >= 0) view.Shown.Insert(Math.Min(value, view.Shown.Count), this);
                view.Apply();
            }
        }

        public bool Visible
        {
            get { return VisibleIndex >= 0; }
            set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; }
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn this[string fieldName] => Find(c => c.FieldName == fieldName);
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public abstract class BaseView : Component, ISupportInitialize
    {
        private int locks;

        public string Name { get; set; }
        public GridControl GridControl { get; set; }

        internal bool Locked => locks > 0 || GridControl?.MainView != this || GridControl.Locked;

        void ISupportInitialize.BeginInit() { locks++; }
        void ISupportInitialize.EndInit() { if (locks > 0 && --locks == 0) Apply(); }

        internal abstract void Bind();
        internal abstract void Apply();
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridAppearances
    {
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        /// <summary>
        /// AllowFilter, AllowGroup and AllowSort are only stored: Apply never reads them and every
        /// column is made NotSortable, so the user can never sort, filter or group from the
        /// headers. XtraGrid, by contrast, uses them to allow sorting by header click, filtering
        /// from the header's filter button and grouping by dragging a header to the group panel.
        /// </summary>
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridOptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        /// <summary>
        /// ShowDetailButtons and ShowGroupPanel are never read, so no group panel or detail expand
        /// buttons are drawn whatever their value, unlike XtraGrid, which shows the group panel
        /// above the rows while ShowGroupPanel is true.
        /// </summary>
        public bool ShowDetailButtons { get; set; } = true;
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    public class GridView : BaseView
    {
        internal readonly List<GridColumn> Shown = new List<GridColumn>();
        private DataView data;
        private DataRow focused;
        private int handle = int.MinValue, dataLocks;
        private bool syncing;

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public GridAppearances Appearance { get; } = new GridAppearances();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        public event FocusedRowChangedEventHandler FocusedRowChanged;

        /// <summary>Position of the focused row in the shown (sorted) order; int.MinValue when none is focused.</summary>
        public int FocusedRowHandle
        {
            get { return handle; }
            set { if (value == int.MinValue || GetRow(value) != null) Focus(value); }
        }

        public object GetRow(int rowHandle)
        {
            return data != null && rowHandle >= 0 && rowHandle < data.Count ? data[rowHandle] : null;
        }

        public void DeleteRow(int rowHandle)
        {
            if (GetRow(rowHandle) != null) data.Delete(rowHandle);
        }

        public void BeginDataUpdate() { dataLocks++; }
        public void EndDataUpdate() { if (dataLocks > 0 && --dataLocks == 0) Sync(); }

        // (re)connects to the grid's data source; a column is made for each table column when there are none
        internal override void Bind()
        {
            if (data != null) { data.ListChanged -= OnListChanged; data.Dispose(); }
            // Only a DataTable gives rows here; any other data source leaves the view with no
            // data, unlike XtraGrid, which also binds lists, DataViews and binding sources.
            DataTable table = GridControl?.DataSource as DataTable;
            data = table == null ? null : new DataView(table);
            if (GridControl?.MainView != this) return;
            GridTable t = GridControl.Table;
            t.CellValueNeeded -= OnCellValueNeeded;
            t.CellValuePushed -= OnCellValuePushed;
            t.CurrentCellChanged -= OnCurrentCellChanged;
            t.CellContentClick -= OnCellContentClick;
            t.Rebound -= OnRebound;
            t.RowCount = 0;
            t.Columns.Clear();
            focused = null;
            if (data == null) { Focus(int.MinValue); return; }
            if (Columns.Count == 0)
            {
                foreach (DataColumn dc in table.Columns)
                {
                    GridColumn column = new GridColumn(this, dc.ColumnName);
                    Columns.Add(column);
                    Shown.Add(column);
                }
            }
            foreach (GridColumn column in Columns)
            {
                bool check = table.Columns[column.FieldName]?.DataType == typeof(bool);
                column.Cell = check ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                column.Cell.Name = column.FieldName;
                column.Cell.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            t.CellValueNeeded += OnCellValueNeeded;
            t.CellValuePushed += OnCellValuePushed;
            t.CurrentCellChanged += OnCurrentCellChanged;
            t.CellContentClick += OnCellContentClick;
            t.Rebound += OnRebound;
            data.ListChanged += OnListChanged;
            Apply();
        }

        // shows the columns and options as set, sorts the rows and refreshes them
        internal override void Apply()
        {
            if (Locked) return;
            DataGridView t = GridControl.Table;
            t.RowHeadersVisible = OptionsView.ShowIndicator;
            t.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            t.AllowUserToResizeColumns = OptionsCustomization.AllowColumnResizing;
            t.AllowUserToOrderColumns = OptionsCustomization.AllowColumnMoving;
            AppearanceObject focusedCell = Appearance.FocusedCell;
            // With full-row selection these selection colours paint every cell of the focused row,
            // while XtraGrid's FocusedCell appearance covers only the focused cell and leaves the
            // rest of the row to its FocusedRow appearance.
            if (focusedCell.Options.UseBackColor) t.DefaultCellStyle.SelectionBackColor = focusedCell.BackColor;
            if (focusedCell.Options.UseForeColor) t.DefaultCellStyle.SelectionForeColor = focusedCell.ForeColor;
            if (data == null) return;
            // the shown columns, in their order, are the table's columns
            DataGridViewColumn[] cells = Shown.Select(c => c.Cell).ToArray();
            if (!t.Columns.Cast<DataGridViewColumn>().SequenceEqual(cells))
            {
                syncing = true;
                try { t.Columns.Clear(); t.Columns.AddRange(cells); }
                finally { syncing = false; }
            }
            foreach (GridColumn c in Shown)
            {
                c.Cell.HeaderText = c.Caption;
                c.Cell.Width = c.Width;
                c.Cell.ReadOnly = !c.OptionsColumn.AllowEdit;
                c.Cell.Resizable = c.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
            }
            string sort = string.Join(", ", Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex)
                .Select(c => "[" + c.FieldName + "]" + (c.SortOrder == ColumnSortOrder.Descending ? " DESC" : " ASC")));
            if (data.Sort != sort) data.Sort = sort;
            Sync();
        }

        // brings the shown rows up to date and keeps the focus on the same data row (or the one now in its place)
        private void Sync()
        {
            if (Locked || dataLocks > 0 || data == null) return;
            DataGridView t = GridControl.Table;
            syncing = true;
            try
            {
                if (t.RowCount != data.Count) t.RowCount = data.Count;
                t.Invalidate();
            }
            finally { syncing = false; }
            int h = -1;
            for (int i = 0; i < data.Count && h < 0; i++) if (data[i].Row == focused) h = i;
            if (h < 0 && data.Count > 0) h = Math.Min(Math.Max(handle, 0), data.Count - 1);
            Focus(h < 0 ? int.MinValue : h);
        }

        private void Focus(int h)
        {
            focused = h >= 0 ? data[h].Row : null;
            DataGridView t = GridControl?.Table;
            if (t != null && t.CurrentCellAddress.Y != (h >= 0 ? h : -1))
            {
                GridColumn first = Shown.FirstOrDefault(c => c.Cell != null);
                syncing = true;
                try { t.CurrentCell = h >= 0 && first != null ? t[first.Cell.Index, h] : null; }
                finally { syncing = false; }
            }
            if (h == handle) return;
            int prev = handle;
            handle = h;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, h));
        }

        private void OnListChanged(object sender, ListChangedEventArgs e) { Sync(); }

        private void OnRebound(object sender, EventArgs e) { Sync(); }

        // the user moved the current cell
        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            int row = GridControl.Table.CurrentCellAddress.Y;
            if (!syncing && !GridControl.Table.Rebinding && dataLocks == 0 && row >= 0 && row < data.Count) Focus(row);
        }

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= data.Count) return;
            object value = data[e.RowIndex][GridControl.Table.Columns[e.ColumnIndex].Name];
            e.Value = value is DBNull ? null : value;
        }

        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < data.Count) data[e.RowIndex].Row[GridControl.Table.Columns[e.ColumnIndex].Name] = e.Value ?? DBNull.Value;
        }

        // a ticked check box goes into the row at once
        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView t = GridControl.Table;
            if (t.IsCurrentCellInEditMode && t.CurrentCell is DataGridViewCheckBoxCell) t.EndEdit();
        }
    }
}
