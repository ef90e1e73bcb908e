/*
 * Lets the user edit the section rows of one report version in a DevExpress grid that is bound to
 * the shared context's local Sections collection. A fixed filter on version id and section number
 * shows one section at a time: fuel, heat or electricity. The three check items switch the section
 * and reset the section-dependent state: the new-row product, the product lookup filter, the band
 * headers and the grid filter. New rows are seeded from that state, and each committed row is
 * validated, normalized and saved. Saves made through SaveChanges stamp the edit date and clear
 * the version's approval and verification. Row order follows SortIndex, which the move commands
 * swap between neighbouring visible rows.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ERespondentN.Data;
using ERespondentN.Excel;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Editors.Settings;

namespace ERespondentN.Forms
{
    /// <summary>
    /// Логика взаимодействия для ReportDetails.xaml
    /// </summary>
    public partial class ReportDetails : DXRibbonWindow
    {
        /// <summary>
        /// Version id copied into new rows, used in the grid's fixed filter and checked by
        /// CheckIfProductExists.
        /// </summary>
        private int _idReportVersion;
        /// <summary>
        /// True only while the version is not approved. It is fixed at construction, so read-only
        /// mode never switches off while the window is open.
        /// </summary>
        private bool _allowEdit;
        /// <summary>
        /// Written into each new row and into the fixed filter. Only the three check-item handlers
        /// change it.
        /// </summary>
        private int _currentSectionNumber = Helper.Section1Fuel;		// 1 => Секция 1 (бензин); 2 => Секция 2 (тепло); 3 => Секция 3 (электричество);
        /// <summary>
        /// Product id preset on each new row. It is 0 when no cached product carries the current
        /// section's flag.
        /// </summary>
        private int _idProductNewRow;
        private ReportVersion _rv;

        public bool IsRollbackRequired { get; set; }
        /// <summary>
        /// Fixed filter for the product lookup. This class reads it only in
        /// PART_GridControl_Loaded. The initial value limits the lookup to fuel products only;
        /// SetDirProductFilterString replaces it with the full criteria.
        /// </summary>
        public string FilterString { get; set; } = "[IsFuel]='True'";

        // Сортированность продуктов
        private GridSortInfo _dirProductSortInfo = new GridSortInfo
        {
            FieldName = "CodeProduct",
            SortOrder = ListSortDirection.Ascending
        };

        /// <summary>
        /// Shows the given version for editing, or only for viewing if it is approved.
        /// </summary>
        public ReportDetails(ReportVersion reportVersion)
        {
            _rv = reportVersion;
            _idReportVersion = reportVersion.IdReportVersion;
            _allowEdit = !reportVersion.IsApproved;

            // The named XAML controls must exist before InitData assigns their item sources.
            InitializeComponent();

            InitData();

            // Begin/EndDataUpdate let the grid rebuild once after the helper steps have changed
            // the bound rows, instead of after each change.
            gridSections.BeginDataUpdate();

            // Just in case (backward compatibility)
            Helper.AddNewSectionsTotals(_rv);
            Helper.FixArchivedProducts(_rv);
            Helper.ResetSortOrder(_rv);

            // The helper changes are committed straight through the context, not through
            // SaveChanges below, so they do not stamp DateEdit or clear the approval flags.
            Helper.Conn.SaveChanges();

            gridSections.EndDataUpdate();

            // Fuel is the starting section, which matches the defaults of _currentSectionNumber
            // and FilterString.
            barCheckItemFuel.IsChecked = true;

            // Runs after the fuel item is checked, because SetIdProductNewRow chooses by check
            // state.
            SetIdProductNewRow();

            SetWindowTitle();

            SetReadOnly();

        }

        /// <summary>
        /// Picks the first cached product flagged for the checked section, in cache order, whether
        /// or not it has a DateEnd. If no item is checked, the previous value stays. In the check
        /// handlers, SetSectionIdProduct runs next and replaces this with the first product that
        /// also has no DateEnd.
        /// </summary>
        private void SetIdProductNewRow()
        {
            if (barCheckItemFuel.IsChecked == true)
            {	// бензин
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsFuel)?.IdProduct ?? 0;
            }
            else if (barCheckItemHeat.IsChecked == true)
            {	// тепло
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsHeat)?.IdProduct ?? 0;
            }
            else if (barCheckItemElectro.IsChecked == true)
            {	// электричество
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsElectro)?.IdProduct ?? 0;
            }
        }

        /// <summary>
        /// Leaves an editable version untouched. For an approved version it disables the save,
        /// delete, move and validate commands and makes the grid read-only.
        /// </summary>
        private void SetReadOnly()
        {
            if (_allowEdit) { return; }

            saveItem.IsEnabled = _allowEdit;
            deleteSectionItem.IsEnabled = _allowEdit;
            MoveDown.IsEnabled = _allowEdit;
            MoveUp.IsEnabled = _allowEdit;
            ValidateReportVersion.IsEnabled = _allowEdit;

            Helper.MakeGridReadOnly(gridSections);
        }

        private void SetWindowTitle()
        {
            // Title is built from the enterprise's OKPO, UNP and name plus the year. It then gets
            // either the year-report marker or the quarter, and finally a suffix for the edit or
            // view mode.
            string str = $"ОКПО: \"{_rv.Report.DirEnt.OKPO}\", УНП: \"{_rv.Report.DirEnt.UNP}\", Название предприятия: \"{_rv.Report.DirEnt.NameEnt}\" Год: {_rv.Report.Year}, ";

            if (_rv.Report.IsYearReport)
            {
                str += " Годовой отчет";
            }
            else
            {
                str = $"{str} Квартал: {_rv.Report.Quarter}";
            }

            Title = _allowEdit ? str + " [РЕДАКТИРОВАНИЕ]" : str + " [ПРОСМОТР]";

        }
        /// <summary>
        /// The grid shows the whole local Sections cache. Only the fixed filter set in RearmFilter
        /// narrows it to this version and section.
        /// </summary>
        private void InitData()
        {
            // Данные грида
            gridSections.ItemsSource = Helper.Conn.Sections.Local;

            // Продукт
            NameProductEditSettings.ItemsSource = Helper.Conn.DirProduct.Local;

            // This handler is removed in the Closing handler. A subscription left on the shared
            // collection would keep this window referenced and refresh a closed grid.
            Helper.Conn.Sections.Local.CollectionChanged += Local_CollectionChanged;
        }

        private void Local_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals trigger a refresh, so the computed columns and sort order follow the
            // deletion.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex != -1)
            {
                gridSections.RefreshData();
            }
        }

        // Сохранение данных
        private void saveItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Ends the in-form edit before the context is saved.
            if (tableViewSections.IsEditFormVisible)
            {
                tableViewSections.CloseEditForm();
            }

            SaveChanges();
        }

        private void windowReportDetails_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribes before saving, so rows removed during or after closing do not call into
            // this window.
            Helper.Conn.Sections.Local.CollectionChanged -= Local_CollectionChanged;

            SaveChanges();
        }

        /// <summary>
        /// Returns true at once when nothing changed. Otherwise it saves, then sets DateEdit,
        /// clears IsApproved and IsVerified, and saves again. If the first save fails, it returns
        /// false and leaves the version's flags unchanged.
        /// </summary>
        private bool SaveChanges()
        {
            if (!Helper.IsDataChanged()) { return true; }

            if (Helper.SaveChanges(true))
            {
                _rv.DateEdit = DateTime.Now;

                _rv.IsApproved = false;
                _rv.IsVerified = false;
                // A second save is needed because the flags were changed after the first commit.
                Helper.SaveChanges(true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Supplies the unbound product-code, unit and consumption columns. Set requests are
        /// ignored, so these columns are never written back. Rows without a valid handle and
        /// unknown column names leave e.Value unset.
        /// </summary>
        private void gridSections_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (!e.IsGetData) { return; }
            if (gridSections.GetRowHandleByListIndex(e.ListSourceRowIndex) == GridControl.InvalidRowHandle) { return; }

            var row = (Sections)gridSections.GetRowByListIndex(e.ListSourceRowIndex);
            switch (e.Column.Name)
            {
                case "CodeUnit":
                    // A row with no product gives null for both code columns.
                    e.Value = row.DirProduct?.DirUnit.CodeUnit;
                    break;
                case "CodeProduct":
                    e.Value = row.DirProduct?.CodeProduct;
                    break;
                case "ConsumedQuotaUnit":
                    // The bool picks the quota figure (true) or the fact figure (false), as the
                    // column pairs show.
                    e.Value = Helper.GetConsumedUnit(row, true);
                    break;
                case "ConsumedFactUnit":
                    e.Value = Helper.GetConsumedUnit(row, false);
                    break;
                case "ConsumedQuotaTotal":
                    e.Value = Helper.GetConsumed(row, true);
                    break;
                case "ConsumedFactTotal":
                    e.Value = Helper.GetConsumed(row, false);
                    break;
                default:
                    return;
            }
        }

        private void tableViewSections_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

        }

        /// <summary>
        /// Stops the edit form from opening for rows whose product id is in the Id9001 or Id9100
        /// sets. Non-data rows are skipped, so their edit form is allowed.
        /// </summary>
        private void tableViewSections_EditFormShowing(object sender, EditFormShowingEventArgs e)
        {
            if (!Helper.IsDataRow(e.RowHandle)) { return; }

            var idProduct = Convert.ToInt32(gridSections.GetFocusedRowCellValue(nameof(Sections.IdProduct)));

            if (Helper.Id9001.Contains(idProduct) || Helper.Id9100.Contains(idProduct))
            {
                e.Allow = false;
            }
        }

        /// <summary>
        /// Seeds a new row with the current product, version and section, zero totals and a
        /// SortIndex of -1. ValidateRow treats -1 as the mark of a new row.
        /// </summary>
        private void tableViewSections_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            gridSections.BeginDataUpdate();

            gridSections.SetCellValue(e.RowHandle, nameof(Sections.IdProduct), _idProductNewRow);
            gridSections.SetCellValue(e.RowHandle, nameof(Sections.IdReportVersion), _idReportVersion);
            gridSections.SetCellValue(e.RowHandle, nameof(Sections.SectionNumber), _currentSectionNumber);
            gridSections.SetCellValue(e.RowHandle, nameof(Sections.ConsumedTotalQuota), 0);
            gridSections.SetCellValue(e.RowHandle, nameof(Sections.ConsumedTotalFact), 0);
            gridSections.SetCellValue(e.RowHandle, nameof(Sections.SortIndex), -1);

            gridSections.EndDataUpdate();
        }

        /// <summary>
        /// Runs after a row is committed. By product kind it zeroes fields: for an Is7000 product,
        /// Produced, ConsumedQuota and ConsumedFact become 0; for any other product, ConsumedFact
        /// and ConsumedTotalQuota become 0. It then clears Oked for units that take none, saves,
        /// and refreshes so the unbound totals recompute.
        /// </summary>
        private void tableViewSections_RowUpdated(object sender, RowEventArgs e)
        {
            var section = e.Row as Sections;
            if (section != null)
            {
                if (Helper.Is7000(section.IdProduct))
                {
                    section.Produced = 0;
                    section.ConsumedQuota = 0;
                    section.ConsumedFact = 0;
                }
                else if (Helper.Is9010(section.IdProduct))
                {
                    section.ConsumedFact = 0;
                    section.ConsumedTotalQuota = 0;
                }
                else
                {
                    section.ConsumedFact = 0;
                    section.ConsumedTotalQuota = 0;
                }

                if (Helper.IsNoOkedCodeUnit(section))
                {
                    section.Oked = null;
                }
            }

            // Each committed row edit is saved at once, which also clears the version's approval
            // and verification.
            SaveChanges();

            gridSections.RefreshData();
        }

        /// <summary>
        /// Restricts the grid to the current version and section. For example, version 15 and
        /// section 2 give "[IdReportVersion] = 15 AND [SectionNumber] = 2".
        /// </summary>
        private void RearmFilter()
        {
            gridSections.BeginDataUpdate();
            gridSections.FixedFilter = (CriteriaOperator)string.Empty;
            gridSections.FixedFilter = CriteriaOperator.Parse($"[IdReportVersion] = {_idReportVersion}" +
                $" AND [SectionNumber] = {_currentSectionNumber}");
            gridSections.EndDataUpdate();
        }

        /// <summary>
        /// Each failing check overwrites ErrorContent, so only the last failure is shown. For
        /// example, a row with no product and no Oked shows only the Oked message. SortIndex is
        /// assigned before the checks, even when the row turns out to be invalid.
        /// </summary>
        private void tableViewSections_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (e.Row == null) { return; }

            var section = e.Row as Sections;
            int idProduct = section.IdProduct;

            // A new row's initial -1 is replaced by the sort index for its product before it is
            // saved; an edited row keeps its place.
            if (section.SortIndex == -1)
                section.SortIndex = Helper.GetSortIndex(_rv, _currentSectionNumber, idProduct);

            // Validness

            {
                if (idProduct <= 0)
                {
                    e.IsValid = false;
                    e.ErrorContent = "\nВведите код продукта.";
                }
            }

            {
                // Leading zeros are trimmed, so an Oked of "000" counts as empty and fails unless
                // the unit is exempt.
                string oked = section.Oked?.TrimStart('0');
                if (string.IsNullOrWhiteSpace(oked) && !Helper.IsNoOkedCodeUnit(section))
                {
                    e.IsValid = false;
                    e.ErrorContent = "\nВведите ОКЭД.";
                }
            }

            {
                if (Helper.Is9010(section) && string.IsNullOrWhiteSpace(section.Comment))
                {
                    e.IsValid = false;
                    e.ErrorContent = "\nОтсутствует примечание (обязательно для заполнения)";
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// True when at least one cached row of this version and the current section already uses
        /// the product.
        /// </summary>
        private bool CheckIfProductExists(int idProduct)
        {
            return Helper.Conn.Sections.Local.Count(p => p.IdReportVersion == _idReportVersion &&
                                                   p.SectionNumber == _currentSectionNumber &&
                                                   p.IdProduct == idProduct) >= 1;
        }

        /// <summary>
        /// The section number is set first because the later calls read it. RearmFilter comes last,
        /// so the grid is filtered only after the new-row product, lookup filter and headers match
        /// the section.
        /// </summary>
        private void barCheckItemFuel_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if ((sender as BarCheckItem).IsChecked == true)
            {
                _currentSectionNumber = Helper.Section1Fuel;
                SetDirProductFilterString("[IsFuel]='True'");
                SetIdProductNewRow();
                SetSectionIdProduct();
                SetBandsHeaders();
                RearmFilter();
            }
        }

        private void barCheckItemHeat_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if ((sender as BarCheckItem).IsChecked == true)
            {
                _currentSectionNumber = Helper.Section2Heat;
                SetIdProductNewRow();
                SetDirProductFilterString("[IsHeat]='True'");
                SetSectionIdProduct();
                SetBandsHeaders();
                RearmFilter();
            }
        }

        private void barCheckItemElectro_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            if ((sender as BarCheckItem).IsChecked == true)
            {
                _currentSectionNumber = Helper.Section3Electro;
                SetIdProductNewRow();
                SetDirProductFilterString("[IsElectro]='True'");
                SetSectionIdProduct();
                SetBandsHeaders();
                RearmFilter();
            }
        }

        /// <summary>
        /// Adds to the section flag the exclusion of the S9001, S9100 and S9010 codes and of
        /// products with a DateEnd. The result is used when the lookup grid next loads.
        /// </summary>
        private void SetDirProductFilterString(string filter)
        {
            FilterString = filter + $" AND [CodeProduct] != '{Helper.S9001}' AND [CodeProduct] != '{Helper.S9100}'" +
                $"  AND [CodeProduct] != '{Helper.S9010}' AND IsNullOrEmpty([DateEnd])";
        }

        /// <summary>
        /// Runs when the lookup's popup grid loads. It applies the current FilterString and sorts
        /// products by CodeProduct in ascending order.
        /// </summary>
        private void PART_GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is GridControl)) { return; }

            var grid = (GridControl)sender;
            grid.BeginInit();
            grid.FixedFilter = CriteriaOperator.Parse(FilterString);
            grid.SortInfo.Add(_dirProductSortInfo);
            grid.EndInit();
        }

        /// <summary>
        /// Band headers name the units of the current section: kg and t of fuel equivalent, Mcal
        /// and Gcal, or kWh and thousand kWh.
        /// </summary>
        private void SetBandsHeaders()
        {
            if (_currentSectionNumber == Helper.Section1Fuel)
            {
                bandConsumedOne.Header = "Израсходовано на единицу продукции (работы, услуги) за отчетный период, кг у.т.";
                bandConsumedTotal.Header = "Израсходовано на всю произведенную продукцию (работу, услугу) за отчетный период, т у.т.";
            }
            else if (_currentSectionNumber == Helper.Section2Heat)
            {
                bandConsumedOne.Header = "Израсходовано на единицу продукции (работы, услуги) за отчетный период, Мкал";
                bandConsumedTotal.Header = "Израсходовано на всю произведенную продукцию (работу, услугу) за отчетный период, Гкал";
            }
            else if (_currentSectionNumber == Helper.Section3Electro)
            {
                bandConsumedOne.Header = "Израсходовано на единицу продукции (работы, услуги) за отчетный период, кВтч";
                bandConsumedTotal.Header = "Израсходовано на всю произведенную продукцию (работу, услугу) за отчетный период, тыс.кВтч";

            }
        }

        /// <summary>
        /// Same choice as SetIdProductNewRow, but keyed by section number and skipping products
        /// that have a DateEnd. It gives 0 when none remain.
        /// </summary>
        private void SetSectionIdProduct()
        {
            if (_currentSectionNumber == Helper.Section1Fuel)
            {
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsFuel && !p.DateEnd.HasValue)?.IdProduct ?? 0;
            }
            else if (_currentSectionNumber == Helper.Section2Heat)
            {
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsHeat && !p.DateEnd.HasValue)?.IdProduct ?? 0;
            }
            else if (_currentSectionNumber == Helper.Section3Electro)
            {
                _idProductNewRow = Helper.Conn.DirProduct.Local.FirstOrDefault(p => p.IsElectro && !p.DateEnd.HasValue)?.IdProduct ?? 0;
            }
        }

        /// <summary>
        /// Builds a workbook from this version's data and opens it in Excel.
        /// </summary>
        private void ExportToExcel_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ExcelExport exp = new ExcelExport(_rv);
            exp.CreateExcelBook();
            exp.OpenReportInExcel();

        }

        /// <summary>
        /// Swaps the SortIndex of the focused row with that of the next visible row, unless the
        /// next row's index is 9000 or more. For example, indexes 3 and 4 become 4 and 3, while 3
        /// and 9005 stay unchanged. The grid re-sorts once at EndDataUpdate. This handler does not
        /// save.
        /// </summary>
        private void MoveSectionDown_OnItemClick(object sender, ItemClickEventArgs e)
        {
            gridSections.BeginDataUpdate();

            var section = gridSections.GetFocusedRow() as Sections;
            var currVisibleIndex = gridSections.GetRowVisibleIndexByHandle(tableViewSections.FocusedRowHandle);
            var nextVisibleIndex = currVisibleIndex + 1;
            var nextRowHandle = gridSections.GetRowHandleByVisibleIndex(nextVisibleIndex);

            if (section != null && gridSections.IsValidRowHandle(nextRowHandle))
            {
                var nextSection = (Sections)gridSections.GetRow(nextRowHandle);
                var sortIndex = nextSection.SortIndex;

                if (sortIndex < 9000)
                {
                    nextSection.SortIndex = section.SortIndex;
                    section.SortIndex = sortIndex;
                }
            }

            gridSections.EndDataUpdate();
        }

        /// <summary>
        /// Swaps the SortIndex of the focused row with that of the previous visible row. The 9000
        /// check applies to the focused row here, not to its neighbour. This handler does not save.
        /// </summary>
        private void MoveSectionUp_OnItemClick(object sender, ItemClickEventArgs e)
        {
            gridSections.BeginDataUpdate();

            var section = gridSections.GetFocusedRow() as Sections;
            var currVisibleIndex = gridSections.GetRowVisibleIndexByHandle(tableViewSections.FocusedRowHandle);
            var nextVisibleIndex = currVisibleIndex - 1;
            var nextRowHandle = gridSections.GetRowHandleByVisibleIndex(nextVisibleIndex);

            // A row at 9000 or more stays at the bottom, so it is never moved up.
            if (section != null && gridSections.IsValidRowHandle(nextRowHandle) && section.SortIndex < 9000)
            {
                var nextSection = (Sections)gridSections.GetRow(nextRowHandle);
                var sortIndex = nextSection.SortIndex;
                nextSection.SortIndex = section.SortIndex;
                section.SortIndex = sortIndex;
            }

            gridSections.EndDataUpdate();
        }

        private void ValidateReportVersion_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Pending edits are saved first, so the check's result below is not cleared as an
            // edit when the window closes.
            SaveChanges();
            string message;
            // The result is kept in IsVerified, and the message box lists the errors on failure.
            if (Helper.ValidateReportVersion(_rv, out message))
            {
                _rv.IsVerified = true;
                MessageBox.Show("Контроль пройден.", "Контроль", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                _rv.IsVerified = false;
                MessageBox.Show(this, "Контроль не пройден. Ошибки:\n\n" + message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Saved through the helper directly, because SaveChanges would clear the verification
            // flag just set.
            Helper.SaveChanges(true);

        }

        /// <summary>
        /// After loading, the product column is sized to fit its content.
        /// </summary>
        private void WindowReportDetails_Loaded(object sender, RoutedEventArgs e)
        {
            tableViewSections.BestFitColumn(IdProduct);
        }

        private void TableViewSections_RowCanceled(object sender, RowEventArgs e)
        {
        }
    }
}
