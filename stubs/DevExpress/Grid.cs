// Stand-in for the DevExpress WPF grid (not served): a WPF DataGrid over a private view of the
// items, with the members the program calls. Row handles are positions in that filtered and
// sorted view. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.LookUp;

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }
    public enum EditFormShowMode { None, Dialog, Inline, InlineHideRow }
    public enum NavigatorButtonType { All, Navigation, None }
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public class GridSortInfo
    {
        public string FieldName { get; set; }

        public ListSortDirection SortOrder { get; set; }
    }

    [RuntimeNameProperty(nameof(Name))]
    public class GridColumn : DependencyObject
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public Type FieldType { get; set; }
        public object Header { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; } = true;
        public BaseEditSettings EditSettings { get; set; }
        public int? EditFormColumnSpan { get; set; }
        /// <summary>
        /// AllowSorting, AllowAutoFilter, SortFieldName and SortOrder are only stored in this stub;
        /// DevExpress sorts by a column's SortOrder and lets the user sort and filter the column.
        /// Here only the grid's SortInfo sorts rows.
        /// </summary>
        public DefaultBoolean AllowSorting { get; set; }
        public DefaultBoolean AllowEditing { get; set; }
        public bool AllowAutoFilter { get; set; }
        public string SortFieldName { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
    }

    /// <summary>
    /// Holds columns and nested bands; the grid shows their columns in order, each under the
    /// headers of its bands.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class GridControlBand : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(GridControlBand));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public List<DependencyObject> Items { get; } = new List<DependencyObject>();

        /// <summary>
        /// Each column with the bands it stands in, outermost first.
        /// </summary>
        internal IEnumerable<(GridColumn Column, GridControlBand[] Bands)> AllColumns(GridControlBand[] outer)
        {
            var bands = outer.Append(this).ToArray();
            return Items.SelectMany(i => i is GridControlBand band ? band.AllColumns(bands) : new[] { ((GridColumn)i, bands) });
        }
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public int ListSourceRowIndex { get; internal set; }
        public bool IsGetData { get; internal set; }
        public object Value { get; set; }
    }

    public class RowEventArgs : RoutedEventArgs
    {
        public object Row { get; internal set; }
        public int RowHandle { get; internal set; }
    }

    public class GridRowValidationEventArgs : RowEventArgs
    {
        public bool IsValid { get; set; } = true;
        public object ErrorContent { get; set; }
    }

    public class GridCellValidationEventArgs : GridRowValidationEventArgs
    {
        public object Value { get; internal set; }
    }

    public class InitNewRowEventArgs : RowEventArgs { }

    public class EditFormShowingEventArgs : RowEventArgs
    {
        public bool Allow { get; set; } = true;
    }

    public class GridCommands
    {
        internal GridCommands(GridViewBase view)
        {
            AddNewRow = new Command(() => view.Grid?.AddNewRow());
            ShowEditForm = new Command(() => view.Grid?.Table.BeginEdit());
            DeleteFocusedRow = new Command(() => view.Grid?.DeleteFocusedRow());
        }

        public ICommand AddNewRow { get; }
        public ICommand ShowEditForm { get; }
        public ICommand DeleteFocusedRow { get; }

        private class Command : ICommand
        {
            private readonly Action _action;

            public Command(Action action)
            {
                _action = action;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => _action();
        }
    }

    public class GridViewBase : DependencyObject
    {
        private bool _allowEditing = true;

        public GridViewBase()
        {
            Commands = new GridCommands(this);
        }

        public GridControl Grid { get; internal set; }

        public GridCommands Commands { get; }

        /// <summary>
        /// Items added here are never shown in this stub; DevExpress adds them to the cell context
        /// menu.
        /// </summary>
        public List<object> RowCellMenuCustomizations { get; } = new List<object>();

        public bool AllowEditing
        {
            get => _allowEditing;
            set
            {
                _allowEditing = value;
                Grid?.UpdateReadOnly();
            }
        }
    }

    public class TableView : GridViewBase
    {
        private EditFormShowMode _editFormShowMode;

        /// <summary>
        /// AutoWidth, ShowGroupPanel and ShowAutoFilterRow are only stored in this stub; DevExpress
        /// stretches the columns to the view's width and shows the group panel and the auto filter
        /// row.
        /// </summary>
        public bool AutoWidth { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        /// <summary>
        /// NewItemRowPosition is ignored here: the new-item row appears at the bottom whenever the
        /// grid is editable (see UpdateReadOnly). DevExpress shows it at the top, at the bottom or
        /// not at all, as set.
        /// </summary>
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public NavigatorButtonType DataNavigatorButtons { get; set; }

        /// <summary>
        /// A dialog edit form is stood in for by editing the row in place.
        /// </summary>
        public EditFormShowMode EditFormShowMode
        {
            get => _editFormShowMode;
            set
            {
                _editFormShowMode = value;
                Grid?.UpdateReadOnly();
            }
        }

        public event EventHandler<RowEventArgs> RowUpdated;
        public event EventHandler<RowEventArgs> RowCanceled;
        public event EventHandler<GridRowValidationEventArgs> ValidateRow;
        /// <summary>
        /// ValidateCell is never raised in this stub; DevExpress raises it when an edited cell
        /// value is posted.
        /// </summary>
        public event EventHandler<GridCellValidationEventArgs> ValidateCell;
        public event EventHandler<EditFormShowingEventArgs> EditFormShowing;
        public event EventHandler<InitNewRowEventArgs> InitNewRow;

        public int FocusedRowHandle => Grid?.FocusedRowHandle ?? GridControl.InvalidRowHandle;

        public bool IsEditFormVisible => Grid?.IsEditing ?? false;

        public void CloseEditForm() => Grid?.Table.CommitEdit(DataGridEditingUnit.Row, true);

        /// <summary>
        /// Does nothing in this stub; DevExpress resizes the columns to fit their content.
        /// </summary>
        public void BestFitColumns() { }

        public void BestFitColumn(GridColumn column) { }

        internal void OnRowUpdated(RowEventArgs e) => RowUpdated?.Invoke(this, e);
        internal void OnRowCanceled(RowEventArgs e) => RowCanceled?.Invoke(this, e);
        internal void OnValidateRow(GridRowValidationEventArgs e) => ValidateRow?.Invoke(this, e);
        internal void OnEditFormShowing(EditFormShowingEventArgs e) => EditFormShowing?.Invoke(this, e);
        internal void OnInitNewRow(InitNewRowEventArgs e) => InitNewRow?.Invoke(this, e);
    }

    public class GridControl : ContentControl
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = -2147483647;

        private IEnumerable _itemsSource;
        private ListCollectionView _rows;
        private GridViewBase _view;
        private CriteriaOperator _fixedFilter;

        public GridControl()
        {
            Table = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
            // Cells read and show numbers in the current culture, not in WPF's default en-US.
            Table.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            Content = Table;
            Table.SelectionChanged += (s, e) => CurrentItemChanged?.Invoke(this, EventArgs.Empty);
            Table.BeginningEdit += Table_BeginningEdit;
            Table.InitializingNewItem += (s, e) => (View as TableView)?.OnInitNewRow(new InitNewRowEventArgs { Row = e.NewItem, RowHandle = NewItemRowHandle });
            Table.RowEditEnding += Table_RowEditEnding;
            Loaded += (s, e) => BuildTableColumns();
        }

        internal DataGrid Table { get; }

        internal bool IsEditing { get; private set; }

        /// <summary>
        /// Only stored in this stub; DevExpress creates columns for the item properties when the
        /// source is set, as the mode directs. Here only PopulateColumns makes such columns.
        /// </summary>
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; }

        public List<GridSortInfo> SortInfo { get; } = new List<GridSortInfo>();

        public List<GridControlBand> Bands { get; } = new List<GridControlBand>();

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public event EventHandler<GridColumnDataEventArgs> CustomUnboundColumnData;

        public event EventHandler CurrentItemChanged;

        public GridViewBase View
        {
            get => _view;
            set
            {
                _view = value;
                _view.Grid = this;
                UpdateReadOnly();
            }
        }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                _rows = value is IList list ? new ListCollectionView(list) : null;
                ApplyFilterAndSort();
                Table.ItemsSource = _rows;
            }
        }

        public CriteriaOperator FixedFilter
        {
            get => _fixedFilter;
            set
            {
                _fixedFilter = value;
                ApplyFilterAndSort();
            }
        }

        public object CurrentItem
        {
            get => Table.SelectedItem;
            set => Table.SelectedItem = value;
        }

        internal int FocusedRowHandle => Table.SelectedItem == null ? InvalidRowHandle : _rows.IndexOf(Table.SelectedItem);

        /// <summary>
        /// Does nothing here, and EndDataUpdate only calls RefreshData; DevExpress holds off the
        /// grid's updates from BeginDataUpdate until EndDataUpdate.
        /// </summary>
        public void BeginDataUpdate() { }

        public override void EndInit()
        {
            base.EndInit();
            ApplyFilterAndSort();
        }

        public void EndDataUpdate() => RefreshData();

        public void RefreshData()
        {
            if (_rows != null && !_rows.IsAddingNew && !_rows.IsEditingItem)
                _rows.Refresh();
        }

        /// <summary>
        /// One column for each public property of the item type.
        /// </summary>
        public void PopulateColumns()
        {
            var itemType = _itemsSource?.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments()[0];
            if (itemType == null)
                return;
            Columns.Clear();
            foreach (var property in itemType.GetProperties())
                Columns.Add(new GridColumn { Name = property.Name, FieldName = property.Name, FieldType = property.PropertyType, Header = property.Name });
        }

        public bool IsValidRowHandle(int rowHandle) => _rows != null && rowHandle >= 0 && rowHandle < _rows.Count && _rows.GetItemAt(rowHandle) != CollectionView.NewItemPlaceholder;

        public object GetRow(int rowHandle)
        {
            if (rowHandle == NewItemRowHandle)
                return _rows?.CurrentAddItem;
            return IsValidRowHandle(rowHandle) ? _rows.GetItemAt(rowHandle) : null;
        }

        public object GetFocusedRow() => Table.SelectedItem;

        public int GetRowHandleByListIndex(int listIndex)
        {
            var list = _itemsSource as IList;
            if (list == null || listIndex < 0 || listIndex >= list.Count)
                return InvalidRowHandle;
            var handle = _rows.IndexOf(list[listIndex]);
            return handle < 0 ? InvalidRowHandle : handle;
        }

        public object GetRowByListIndex(int listIndex)
        {
            var list = _itemsSource as IList;
            return list != null && listIndex >= 0 && listIndex < list.Count ? list[listIndex] : null;
        }

        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;

        public int GetRowHandleByVisibleIndex(int visibleIndex) => IsValidRowHandle(visibleIndex) ? visibleIndex : InvalidRowHandle;

        public object GetFocusedRowCellValue(string fieldName) => GetCellValue(Table.SelectedItem, fieldName);

        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            var row = GetRow(rowHandle);
            var property = row?.GetType().GetProperty(fieldName);
            if (property == null)
                return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(row, value == null ? null : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
        }

        internal void AddNewRow()
        {
            Table.Focus();
            // The new-item row has no cells to edit until it is drawn.
            Table.ScrollIntoView(CollectionView.NewItemPlaceholder);
            Table.UpdateLayout();
            Table.CurrentCell = new DataGridCellInfo(CollectionView.NewItemPlaceholder, Table.Columns.FirstOrDefault());
            Table.BeginEdit();
        }

        internal void DeleteFocusedRow()
        {
            if (Table.SelectedItem != null && Table.SelectedItem != CollectionView.NewItemPlaceholder)
                _rows.Remove(Table.SelectedItem);
        }

        internal void UpdateReadOnly()
        {
            var view = View as TableView;
            Table.IsReadOnly = view == null || !(view.AllowEditing || view.EditFormShowMode == EditFormShowMode.Dialog);
            Table.CanUserAddRows = !Table.IsReadOnly;
        }

        private static object GetCellValue(object row, string fieldName) => row?.GetType().GetProperty(fieldName)?.GetValue(row);

        private void ApplyFilterAndSort()
        {
            if (_rows == null)
                return;
            // The view cannot be filtered or sorted while a row is being edited.
            if ((_rows.IsAddingNew || _rows.IsEditingItem) && !Table.CommitEdit(DataGridEditingUnit.Row, true))
                Table.CancelEdit(DataGridEditingUnit.Row);
            _rows.Filter = _fixedFilter == null ? null : new Predicate<object>(_fixedFilter.Fit);
            _rows.SortDescriptions.Clear();
            foreach (var sort in SortInfo)
                _rows.SortDescriptions.Add(new SortDescription(sort.FieldName, sort.SortOrder));
        }

        private void Table_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var args = new EditFormShowingEventArgs { Row = e.Row.Item, RowHandle = _rows.IndexOf(e.Row.Item) };
            if (e.Row.Item == _rows.CurrentAddItem)
                args.RowHandle = NewItemRowHandle;
            (View as TableView)?.OnEditFormShowing(args);
            e.Cancel = !args.Allow;
            IsEditing = args.Allow;
        }

        private void Table_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            var view = View as TableView;
            var row = e.Row.Item;
            IsEditing = false;
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                view?.OnRowCanceled(new RowEventArgs { Row = row });
                return;
            }
            var validation = new GridRowValidationEventArgs { Row = row, RowHandle = _rows.IndexOf(row) };
            view?.OnValidateRow(validation);
            if (!validation.IsValid)
            {
                e.Cancel = true;
                IsEditing = true;
                MessageBox.Show(Window.GetWindow(this), validation.ErrorContent?.ToString(), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Dispatcher.BeginInvoke(new Action(() => view?.OnRowUpdated(new RowEventArgs { Row = row, RowHandle = _rows.IndexOf(row) })));
        }

        /// <summary>
        /// Table columns from the grid's columns and bands; unbound columns ask
        /// CustomUnboundColumnData for their values.
        /// </summary>
        private void BuildTableColumns()
        {
            Table.Columns.Clear();
            var columns = Columns.Select(c => (Column: c, Bands: new GridControlBand[0]))
                .Concat(Bands.SelectMany(b => b.AllColumns(new GridControlBand[0])));
            foreach (var (column, bands) in columns.Where(c => c.Column.Visible))
            {
                DataGridColumn tableColumn;
                // Unbound columns are read-only here, and CustomUnboundColumnData is only asked
                // for values; DevExpress also lets unbound cells be edited and raises the event to
                // store the edited value.
                if (column.UnboundType != UnboundColumnType.Bound)
                    tableColumn = new DataGridTextColumn { Binding = new Binding { Converter = new UnboundValue(this, column), Mode = BindingMode.OneWay }, IsReadOnly = true };
                else if (column.EditSettings is LookUpEditSettings { PopupContentTemplate: not null } popupLookUp)
                    tableColumn = new PopupLookUpColumn(column.FieldName, popupLookUp);
                else if (column.EditSettings is LookUpEditSettings lookUp)
                    tableColumn = new DataGridComboBoxColumn
                    {
                        ItemsSource = lookUp.ItemsSource,
                        DisplayMemberPath = lookUp.DisplayMember,
                        SelectedValuePath = lookUp.ValueMember,
                        SelectedValueBinding = new Binding(column.FieldName)
                    };
                else
                    tableColumn = new DataGridTextColumn { Binding = new Binding(column.FieldName) };
                tableColumn.Header = HeaderUnderBands(column, bands);
                tableColumn.IsReadOnly |= column.ReadOnly || column.AllowEditing == DefaultBoolean.False;
                Table.Columns.Add(tableColumn);
            }
        }

        private static object HeaderUnderBands(GridColumn column, GridControlBand[] bands)
        {
            if (bands.Length == 0)
                return column.Header;
            var header = new StackPanel();
            foreach (var band in bands)
            {
                var bandHeader = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 160 };
                bandHeader.SetBinding(TextBlock.TextProperty, new Binding(nameof(GridControlBand.Header)) { Source = band });
                header.Children.Add(bandHeader);
            }
            header.Children.Add(new TextBlock { Text = column.Header?.ToString() });
            return header;
        }

        /// <summary>
        /// A lookup column whose drop-down is the grid made from the settings' PopupContentTemplate
        /// (its PART_GridControl) over the lookup's items; picking a row there sets the cell's
        /// value. The cell shows the DisplayMember of the item with the cell's value.
        /// </summary>
        private class PopupLookUpColumn : DataGridColumn, IValueConverter
        {
            private readonly string _fieldName;
            private readonly LookUpEditSettings _lookUp;

            public PopupLookUpColumn(string fieldName, LookUpEditSettings lookUp)
            {
                _fieldName = fieldName;
                _lookUp = lookUp;
            }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                var text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, new Binding(_fieldName) { Converter = this, Mode = BindingMode.OneWay });
                return text;
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                var content = new Control { Template = _lookUp.PopupContentTemplate, Width = _lookUp.PopupWidth, Height = 300 };
                var popup = new Popup { Child = content, StaysOpen = false };
                var editor = new StackPanel { Children = { GenerateElement(cell, dataItem), popup } };
                editor.Loaded += (s, e) => popup.IsOpen = true;
                editor.Unloaded += (s, e) => popup.IsOpen = false;
                content.ApplyTemplate();
                if (content.Template.FindName("PART_GridControl", content) is GridControl grid)
                {
                    grid.View.AllowEditing = false;
                    grid.ItemsSource = _lookUp.ItemsSource;
                    grid.CurrentItemChanged += (s, e) =>
                    {
                        if (grid.CurrentItem == null)
                            return;
                        dataItem.GetType().GetProperty(_fieldName).SetValue(dataItem, GetCellValue(grid.CurrentItem, _lookUp.ValueMember));
                        popup.IsOpen = false;
                    };
                }
                return editor;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                GetCellValue(_lookUp.ItemsSource?.Cast<object>().FirstOrDefault(i => Equals(GetCellValue(i, _lookUp.ValueMember), value)), _lookUp.DisplayMember);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }

        private class UnboundValue : IValueConverter
        {
            private readonly GridControl _grid;
            private readonly GridColumn _column;

            public UnboundValue(GridControl grid, GridColumn column)
            {
                _grid = grid;
                _column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var args = new GridColumnDataEventArgs
                {
                    Column = _column,
                    ListSourceRowIndex = (_grid._itemsSource as IList)?.IndexOf(value) ?? -1,
                    IsGetData = true
                };
                _grid.CustomUnboundColumnData?.Invoke(_grid, args);
                return args.Value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEditSettings : BaseEditSettings
    {
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        /// <summary>
        /// AutoPopulateColumns and AllowNullInput are only stored here; DevExpress builds the popup
        /// grid's columns from the items and lets the user clear the value when AllowNullInput is
        /// true.
        /// </summary>
        public bool AutoPopulateColumns { get; set; }
        public bool AllowNullInput { get; set; } = true;
        public double PopupWidth { get; set; }
        public ControlTemplate PopupContentTemplate { get; set; }
    }

    /// <summary>
    /// A drop-down list whose EditValue is the ValueMember of the selected item.
    /// </summary>
    public class LookUpEdit : ComboBox
    {
        public string DisplayMember
        {
            get => DisplayMemberPath;
            set => DisplayMemberPath = value;
        }

        public string ValueMember
        {
            get => SelectedValuePath;
            set => SelectedValuePath = value;
        }

        public bool AutoPopulateColumns { get; set; }

        public object EditValue
        {
            get => SelectedValue;
            set => SelectedValue = value;
        }
    }
}
