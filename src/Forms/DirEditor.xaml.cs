/*
 * Shows one entity set, chosen by its type name at runtime, in a grid that can be edited or
 * read-only. The constructor stores the name and flag, then InitData loads the set and binds its
 * Local collection before InitGrid builds columns from that source. InitGrid hides key and
 * non-System-typed columns, sorts Code columns, masks OKPO and UNP as numbers, and turns
 * Id-prefixed columns into lookups over their referenced tables, loaded the same way. Only DirEnt
 * rows are validated; each row update saves at once, and the toolbar save commits any open edit
 * form first.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using ERespondentN.Data;
using ERespondentN.Properties;
using DirEnt = ERespondentN.Data.DirEnt;


namespace ERespondentN.Forms
{
    /// <summary>
    /// Interaction logic for DirEditor.xaml
    /// </summary>
    public partial class DirEditor
    {
        /// <summary>
        /// Entity type name; it also serves as the table name for Helper lookups and selects the
        /// special cases for "DirEnt" and "DirProduct".
        /// </summary>
        private string _dirName;
        /// <summary>
        /// Untyped set resolved by reflection; because the grid binds to its Local collection, rows
        /// edited in the grid are the entities the context tracks.
        /// </summary>
        private DbSet _dirContext;
        private bool _allowEdit;

        public DirEditor(string dirName, bool allowEdit = false)
        {
            _dirName = dirName;
            _allowEdit = allowEdit;
            InitializeComponent();
            InitData();
            // InitGrid generates columns from the ItemsSource, so it must run after InitData.
            InitGrid();
            if (!_allowEdit)
            {
                controls.IsVisible = false;
                Helper.MakeGridReadOnly(gridDir);
            }
            if (_dirName == "DirProduct" && !Settings.Default.IsSuperviser)
            {

                // Users who are not supervisors see only products whose DateEnd is null or empty,
                // applied as a fixed filter separate from the auto-filter row.
                gridDir.FixedFilter = DevExpress.Data.Filtering.CriteriaOperator.Parse("IsNullOrEmpty([DateEnd])");
            }
        }

        private void InitData()
        {
            _dirContext = GetDataSourceByTableName(_dirName);
            // Local holds only entities already loaded into the context, which is why
            // GetDataSourceByTableName calls Load first.
            gridDir.ItemsSource = _dirContext.Local;
        }

        private void InitGrid()
        {
            try
            {
                // Column changes are batched between BeginInit and EndInit; the finally block ends
                // the batch even if loading a lookup source throws.
                gridDir.BeginInit();
                if (_dirName != "DirEnt")
                { 
                    tableViewDir.ShowAutoFilterRow = true;
                }
                gridDir.PopulateColumns();
                foreach (DevExpress.Xpf.Grid.GridColumn c in gridDir.Columns)
                {
                    // Hides the primary key and any column whose type is outside the System
                    // namespace, such as properties typed as other entities.
                    if (c.FieldName == Helper.GetIdColumnNameByTableName(_dirName) || c.FieldType.Namespace != "System")
                    {
                        c.Visible = false;
                        continue;
                    }
                    c.Header = Helper.GetColumnDisplayName(_dirName, c.FieldName);
                    c.EditFormColumnSpan = 3;
                    c.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                    if (_dirName != "DirEnt")
                    {
                        c.AllowAutoFilter = true;
                    }
                    // Every column whose name starts with Code gets an ascending sort.
                    if (c.FieldName.StartsWith("Code"))
                    {
                        c.SortFieldName = c.FieldName;
                        c.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                    }
                    if (c.FieldName == "OKPO" || c.FieldName == "UNP")
                    {
                        c.EditSettings = new TextEditSettings()
                        {
                            MaskType = DevExpress.Xpf.Editors.MaskType.Numeric,
                            Mask = "D"
                        };
                    }
                    else if (c.FieldName.StartsWith(Helper.IdStartsWith))
                    {
                        // A foreign key column becomes a lookup: its value member is the key
                        // itself, its display member is the Code column of the referenced table,
                        // and its items come from that table's freshly loaded Local.
                        LookUpEditSettings les = new LookUpEditSettings();
                        les.ValueMember = c.FieldName;
                        les.DisplayMember = Helper.GetCodeColumnNameByTableName(
                            Helper.GetTableNameByIdName(c.FieldName, true));
                        les.ItemsSource =
                            GetDataSourceByTableName(Helper.GetTableNameByIdName(c.FieldName, true)).Local;
                        les.AllowNullInput = false;
                        c.EditSettings = les;

                    }
                }
            }

            finally
            {
                gridDir.EndInit();
            }
        }

        DbSet GetDataSourceByTableName(string tableName)
        {
            // Matches only the simple type name across the executing assembly, ignoring namespace,
            // so the first type with that name wins.
            var tableType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(t => t.Name == tableName);
            if (tableType == null)
            {
                MessageBox.Show($"Не найдена таблица \"{tableName}\"",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            } 
            DbSet ds = Helper.Conn.Set(tableType);
            ds.Load();
            return ds;
        }

        private void tableViewDir_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            // Rows of other types always pass validation.
            if (!(e.Row is DirEnt)) return;
            DirEnt dirent = (DirEnt) e.Row;
            // Checks run in order and stop at the first failure, so the user sees one message at a
            // time.
            if (Helper.IsReceivedReportVersionsExists(dirent))
            {
                e.IsValid = false;
                e.ErrorContent = "Для данного предприятия существуют отчёты принятые в обработку. Редактирование невозможно.";
                return;
            }


            if (String.IsNullOrWhiteSpace(dirent.CodeEnt))
            {
                e.IsValid = false;
                e.ErrorContent = "Введите сокращенное наименование предприятия";
                return;
            }
            if (String.IsNullOrWhiteSpace(dirent.NameEnt))
            {
                e.IsValid = false;
                e.ErrorContent = "Введите полное наименование предприятия";
                return;
            }
            if (String.IsNullOrWhiteSpace(dirent.OKPO))
            {
                e.IsValid = false;
                e.ErrorContent = "Введите ОКПО предприятия";
                return;
            }
            if (String.IsNullOrWhiteSpace(dirent.UNP))
            {
                e.IsValid = false;
                e.ErrorContent = "Введите УНП предприятия";
                return;
            }
        }

        private void saveItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (tableViewDir.IsEditFormVisible)
            {
                // Closing the edit form first commits its pending values to the row before they
                // are saved.
                tableViewDir.CloseEditForm();
            }
            Helper.SaveChanges(false);
        }

        private void tableViewDir_RowUpdated(object sender, RowEventArgs e)
        {
            // Every completed row edit is saved immediately.
            Helper.SaveChanges(true);
        }

        private void DXRibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Column widths are fitted once the window has loaded and the rows are present.
            tableViewDir.BestFitColumns();
        }
    }
}
