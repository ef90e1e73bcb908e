/*
 * Builds a four-sheet .xlsx report from one ReportVersion with ClosedXML. It saves the file to a
 * path the user picks, and can later open that file in Excel through COM interop. CreateExcelBook
 * must run first: it sets excelFileName, and OpenReportInExcel returns at once while that field is
 * empty. The three section sheets share one header layout in B2:J6, with data rows from row 7
 * onward. Each sheet lists the sections of one section number in SortIndex order, and all four
 * sheets are added to the single XLWorkbook created in the constructor.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;
using System.Threading;
using System.Globalization;
using ERespondentN.Data;
using System.Windows;

namespace ERespondentN.Excel
{
    public class ExcelExport
    {
        /// <summary>
        /// Source of every value written to the sheets; it is read but never modified here.
        /// </summary>
        private ReportVersion _rvToExcel;
        /// <summary>
        /// Created once per instance; the sheets are added to it in CreateExcelBook and nothing
        /// reaches disk until SaveAs.
        /// </summary>
        private readonly XLWorkbook xlWorkbook;
        /// <summary>
        /// Empty until the save dialog returns a path; OpenReportInExcel treats empty as "nothing
        /// to open".
        /// </summary>
        private string excelFileName = string.Empty;
        /// <summary>
        /// Custom Excel format with literal spaces between digit groups and always two decimals, so
        /// 1234567.891 displays as 1 234 567.89.
        /// </summary>
        private const string NumberFormat = "### ### ##0.00";

        public ExcelExport(ReportVersion rvToExcel)
        {
            _rvToExcel = rvToExcel;
            xlWorkbook = new XLWorkbook();
        }

        /// <summary>
        /// Asks for the path before building anything, so cancelling the dialog returns false with
        /// no sheets added. The sheets are added in tab order: title, then sections 1 to 3. Returns
        /// true only when SaveAs completes; any exception from saving is written to the console and
        /// reported as false.
        /// </summary>
        public bool CreateExcelBook()
        {
            excelFileName = GetExcelFileName();
            if (string.IsNullOrEmpty(excelFileName)) return false;

            AddTitleSheet();
            AddSection1Sheet();
            AddSection2Sheet();
            AddSection3Sheet();

            try
            {
                xlWorkbook.SaveAs(excelFileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fixed layout over A1:R32 with wrapping on, so multi-line text such as the M2 block needs
        /// the explicit row heights set here.
        /// </summary>
        private void AddTitleSheet()
        {
            var workSheet = xlWorkbook.AddWorksheet("Титульный лист");
            workSheet.Rows("2").Height = 93;
            workSheet.Rows("16").Height = 30;
            workSheet.Rows("17").Height = 31;
            workSheet.Rows("21").Height = 33;
            workSheet.Rows("30").Height = 30;
            workSheet.Rows("28").Height = 19;

            workSheet.Columns("K").Width = 7;
            workSheet.Columns("L").Width = 14;
            workSheet.Range("A1:R32").Style.Alignment.WrapText = true;

            // The embedded \n breaks only show because wrapping was enabled on A1:R32 just above,
            // and the height of row 2 is what makes the lines fit.
            workSheet.Cell("M2").Value = "УТВЕРЖДЕНО\nПостановление Государственного\nкомитета по стандартизации\nРеспублики Беларусь\nот 22.11.2024 №125";
            workSheet.Cell("M2").Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
            workSheet.Cell("M2").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            workSheet.Range("M2:O2").Merge();

            workSheet.Cell("A5").Value = "ВЕДОМСТВЕННАЯ ОТЧЕТНОСТЬ";
            workSheet.Cell("A5").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            workSheet.Range("A5:R5").Merge();
            workSheet.Range("A5:R5").Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

            workSheet.Cell("D7").Value = "СВЕДЕНИЯ";
            // A year report names only the year and adds "(годовой)"; otherwise the quarter is
            // inserted, so quarter 3 yields "…за 3 квартал" followed by the year.
            workSheet.Cell("D8").Value = _rvToExcel.Report.IsYearReport
                ? $"о нормах расхода и (или) предельных уровнях потребления топливно-энергетических ресурсов за {_rvToExcel.Report.Year} г. (годовой)"
                : $"о нормах расхода и (или) предельных уровнях потребления топливно-энергетических ресурсов за {_rvToExcel.Report.Quarter} квартал {_rvToExcel.Report.Year} г.";
            workSheet.Cell("D7").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            workSheet.Cell("D8").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            workSheet.Cell("D8").Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
            workSheet.Range("D7:N7").Merge();
            workSheet.Range("D8:N8").Merge();
            workSheet.Range("D7:N8").Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

            // An OKPO ending in "000" puts the name on the legal-entity line and leaves A11 as a
            // bare label; any other OKPO, such as one ending in "001", does the reverse.
            bool isMainEnt = _rvToExcel.Report.DirEnt.OKPO.EndsWith("000");
            workSheet.Cell("A10").Value = "Полное наименование юридического лица: " + (isMainEnt ? _rvToExcel.Report.DirEnt.NameEnt : string.Empty);
            workSheet.Range("A10:R10").Merge();

            workSheet.Cell("A11").Value = "Полное наименование обособленного подразделения юридического лица: " + (!isMainEnt ? _rvToExcel.Report.DirEnt.NameEnt : string.Empty);
            workSheet.Range("A11:R11").Merge();

            workSheet.Cell("A12").Value = "УНП: " + _rvToExcel.Report.DirEnt.UNP;
            workSheet.Range("A12:R12").Merge();

            workSheet.Cell("A13").Value = "ОКПО: " + _rvToExcel.Report.DirEnt.OKPO;
            workSheet.Range("A13:R13").Merge();

            // Only the label is written; no address value is appended.
            workSheet.Cell("A14").Value = "Почтовый адрес (фактический) ";
            workSheet.Range("A14:R14").Merge();

            // A null email leaves just the label.
            workSheet.Cell("A15").Value = "Электронный адрес (www, e-mail): " + (_rvToExcel.CommentEmail ?? string.Empty);
            workSheet.Cell("A15").Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
            workSheet.Range("A15:R15").Merge();

            // Only the title sheet gets this page setup; the section sheets keep the defaults.
            SheetPageSetup(workSheet);
        }

        private void AddSection1Sheet()
        {
            IXLWorksheet workSheet = xlWorkbook.Worksheets.Add("Раздел 1");
            // units1 is appended to the per-unit consumption heading (sheet G4:H4) and units2 to
            // the total consumption heading (sheet I4:J4).
            AddSectionHeader(workSheet, "РАЗДЕЛ 1", "ТОПЛИВО", "кг у.т.", "т у.т.");
            // Row 7 is the first row below the header block, which ends at row 6; the section
            // number comes from Helper.Section1Fuel.
            FillReportSection(workSheet, 7, Helper.Section1Fuel);
        }

        private void AddSection2Sheet()
        {
            IXLWorksheet workSheet = xlWorkbook.Worksheets.Add("Раздел 2");
            AddSectionHeader(workSheet, "РАЗДЕЛ 2", "ТЕПЛОВАЯ ЭНЕРГИЯ", "Мкал", "Гкал");
            FillReportSection(workSheet, 7, Helper.Section2Heat);
        }

        private void AddSection3Sheet()
        {
            IXLWorksheet workSheet = xlWorkbook.Worksheets.Add("Раздел 3");
            AddSectionHeader(workSheet, "РАЗДЕЛ 3", "ЭЛЕКТРИЧЕСКАЯ ЭНЕРГИЯ", "кВтч", "тыс.кВтч");
            FillReportSection(workSheet, 7, Helper.Section3Electro);
        }

        /// <summary>
        /// Lays out a five-row header: row 2 holds the section title, row 3 the resource name, and
        /// rows 4–5 the column headings. Each single heading is merged vertically, and each
        /// consumption group spans two subcolumns. Row 6 holds the column designators.
        /// </summary>
        private void AddSectionHeader(IXLWorksheet workSheet, string header1, string header2, string units1, string units2)
        {
            // Addresses passed to RelativeRange and rng.Cell are relative to this range, not to the
            // sheet. For example, RelativeRange(rngTable, "A3:A4") is sheet B4:B5, and "A5" is sheet
            // row 6.
            IXLRange rngTable = workSheet.Range("B2:J6");
            rngTable.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            rngTable.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            rngTable.Style.Alignment.WrapText = true;
            rngTable.Style.Font.FontSize = 9;
            rngTable.Style.Font.FontName = "Times New Roman";

            {
                // This range is the whole B2:J6 block, so SetRangeStyle makes all of it bold with
                // a gray fill except B2. No later step resets the fill, so the heading rows stay
                // gray. The outside border is set after SetRangeStyle because that call clears
                // bottom borders.
                var rng = RelativeRange(rngTable, "A1:I5");
                rng.Cell("A1").Value = header1;
                SetRangeStyle(rng);
                rng.Row(1).Merge();
                rng.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            }
            {
                // Sheet row 3. As above, SetRangeStyle clears the bottom border, so the thin
                // bottom border has to be set after it.
                var rng = RelativeRange(rngTable, "A2:I2");
                rng.Cell("A1").Value = header2;
                SetRangeStyle(rng);
                rng.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                rng.Row(1).Merge();
            }
            {
                // Sheet B4:B5, merged into one cell; the other single headings follow the same
                // pattern one column to the right each.
                var rng = RelativeRange(rngTable, "A3:A4");
                rng.Cell("A1").Value = "Наименование вида продукции (работ, услуг)";
                SetColumnBorderAndMerge(rng);
            }
            // Relative A5 is sheet B6, the designator under the heading.
            SetDigitCellStyle(rngTable, "A5", "А");
            {
                var rng = RelativeRange(rngTable, "B3:B4");
                rng.Cell("A1").Value = "Код строки";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "B5", "Б");
            {
                var rng = RelativeRange(rngTable, "C3:C4");
                rng.Cell("A1").Value = "Код по ОКЭД";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "C5", "B");
            {
                var rng = RelativeRange(rngTable, "D3:D4");
                rng.Cell("A1").Value = "Единица измерения";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "D5", "Г");
            {
                var rng = RelativeRange(rngTable, "E3:E4");
                rng.Cell("A1").Value = "Произведено продукции (работ, услуг)" + " за отчетный период";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "E5", "1");
            {
                // Sheet G4:H4, merged horizontally over the norm heading in G5 and the actual
                // heading in H5.
                var rng = RelativeRange(rngTable, "F3:G3");
                rng.Cell("A1").Value = Helper.HeaderConsumedOne +
                                       $" {units1}";
                rng.Style.Border.RightBorder = XLBorderStyleValues.Thin;
                rng.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                rng.Row(1).Merge();
            }
            {
                var rng = RelativeRange(rngTable, "F4:F4");
                rng.Cell("A1").Value = "по утвержденной норме (предельному уровню)";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "F5", "2");
            {
                var rng = RelativeRange(rngTable, "G4:G4");
                rng.Cell("A1").Value = "фактически";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "G5", "3");
            {
                // Sheet I4:J4, the totals group over I5 and J5.
                var rng = RelativeRange(rngTable, "H3:I3");
                rng.Cell("A1").Value = Helper.HeaderConsumedTotal +
                                       $" {units2}";
                rng.Style.Border.RightBorder = XLBorderStyleValues.Thin;
                rng.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                rng.Row(1).Merge();
            }
            {
                var rng = RelativeRange(rngTable, "H4:H4");
                rng.Cell("A1").Value = "по утвержденной норме (предельному уровню)";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "H5", "4");
            {
                var rng = RelativeRange(rngTable, "I4:I4");
                rng.Cell("A1").Value = "фактически";
                SetColumnBorderAndMerge(rng);
            }
            SetDigitCellStyle(rngTable, "I5", "5");

            // Column numbers 2–9 are sheet columns B–I; B is widest because it holds product
            // names.
            workSheet.Column(2).Width = 55;
            workSheet.Column(3).Width = 6;
            workSheet.Column(4).Width = 15;
            workSheet.Column(5).Width = 10;
            workSheet.Column(6).Width = 13;
            workSheet.Column(7).Width = 13;
            workSheet.Column(8).Width = 16;
            workSheet.Column(9).Width = 16;

            // Auto-fit runs first so the fixed heights for rows 4 and 5 override it; in the
            // reverse order the fit would replace them.
            workSheet.Rows(2, 6).AdjustToContents();
            workSheet.Row(4).Height = 36;
            workSheet.Row(5).Height = 57;
        }

        /// <summary>
        /// Writes one sheet row per section matching sectionNumber, in SortIndex order, starting at
        /// startingRow. If no section matches, the sheet keeps only its header.
        /// </summary>
        private void FillReportSection(IXLWorksheet workSheet, int startingRow, int sectionNumber)
        {
            int currentRow = startingRow;
            var sections = _rvToExcel.Sections.OrderBy((s => s.SortIndex)).Where(s => s.SectionNumber == sectionNumber);
            foreach (var section in sections)
            {
                {
                    // Cells 1–9 of this range are sheet columns B–J, matching the header columns.
                    IXLRange rngTable = workSheet.Range($"B{currentRow}:J{currentRow}");
                    rngTable.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                    rngTable.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    // Relative E1:I1 is sheet F:J, the five numeric columns that get NumberFormat.
                    SetDecimalCellsStyle(RelativeRange(rngTable, "E1:I1").Row(1));
                    rngTable.Row(1).Cells().Style.Alignment.SetWrapText();
                    // A comment is appended in parentheses, so name "X" with comment "Y" gives "X
                    // (Y)".
                    rngTable.Row(1).Cell(1).Value = string.IsNullOrEmpty(section.Comment) ? section.DirProduct.NameProduct : section.DirProduct.NameProduct + " (" + section.Comment + ")";
                    rngTable.Row(1).Cell(2).Value = "'" + section.DirProduct.CodeProduct;
                    rngTable.Row(1).Cell(3).Value = "'" + (Helper.GetNormalizedOked(section?.Oked));
                    rngTable.Row(1).Cell(4).Value = section.DirProduct.DirUnit.CodeUnit;
                    rngTable.Row(1).Cell(5).Value = section.Produced;
                    // The call without the flag fills the column headed by the approved norm, and
                    // the call with false fills the actual column. XmlHelper writes the same pairs
                    // as ConsumedQ/ConsumedF and ConsumedQT/ConsumedFT.
                    rngTable.Row(1).Cell(6).Value = Helper.GetConsumedUnit(section);
                    rngTable.Row(1).Cell(7).Value = Helper.GetConsumedUnit(section, false);
                    rngTable.Row(1).Cell(8).Value = Helper.GetConsumed(section);
                    rngTable.Row(1).Cell(9).Value = Helper.GetConsumed(section, false);
                }
                // Advances one row per section, so rows are contiguous with no gaps.
                currentRow++;
            }
        }

        private void SetDecimalCellsStyle(IXLRangeRow row)
        {
            foreach (var cell in row.Cells())
            {
                cell.Style.NumberFormat.Format = NumberFormat;
            }
        }

        /// <summary>
        /// The part of rng between the two corner cells of address, both read relative to rng.
        /// </summary>
        private static IXLRange RelativeRange(IXLRange rng, string address)
        {
            // The address must contain a colon; a single cell is still written with both corners,
            // as in "F4:F4". For example, "F3:G3" on B2:J6 gives sheet G4:H4.
            var corners = address.Split(':');
            return rng.Range(rng.Cell(corners[0]), rng.Cell(corners[1]));
        }

        /// <summary>
        /// Writes the designator into the cell addressed relative to rngTable and gives it only a
        /// left border.
        /// </summary>
        private static void SetDigitCellStyle(IXLRange rngTable, string cell, string val)
        {
            rngTable.Cell(cell).Value = val;
            rngTable.Cell(cell).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
        }

        /// <summary>
        /// Right and bottom borders go on the whole range before its first column is merged; for a
        /// one-row range the merge covers a single cell.
        /// </summary>
        private static void SetColumnBorderAndMerge(IXLRange rng)
        {
            rng.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            rng.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            rng.Column(1).Merge();
        }

        /// <summary>
        /// The gray fill covers the whole range, but the top-left cell is set back to white. The
        /// bottom border is cleared, so callers must add borders afterwards.
        /// </summary>
        private static void SetRangeStyle(IXLRange rng)
        {
            rng.Style.Font.Bold = true;
            rng.Style.Fill.BackgroundColor = XLColor.LightGray;
            rng.Style.Border.BottomBorder = XLBorderStyleValues.None;
            rng.Cell(1, 1).Style.Font.Bold = true;
            rng.Cell(1, 1).Style.Fill.BackgroundColor = XLColor.White;
        }

        private void SheetPageSetup(IXLWorksheet workSheet)
        {
            workSheet.PageSetup.SetPageOrientation(XLPageOrientation.Landscape);
            workSheet.PageSetup.SetPaperSize(XLPaperSize.A4Paper);
            workSheet.PageSetup.SetBlackAndWhite();
            // One page wide, any number of pages tall.
            workSheet.PageSetup.FitToPages(1, 0);
        }

        /// <summary>
        /// Opens the file saved by CreateExcelBook in a new Excel instance and does nothing if no
        /// path was chosen.
        /// </summary>
        public void OpenReportInExcel()
        {
            if (string.IsNullOrEmpty(excelFileName)) return;

            try
            {
                _Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                CultureInfo tmpCultureInfo = Thread.CurrentThread.CurrentCulture;
                try
                {
                    // The culture is switched to en-US only around the Open and Visible calls and
                    // restored on success and on failure.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    excelApp.Workbooks.Open(excelFileName);
                    excelApp.Visible = true;
                    Thread.CurrentThread.CurrentCulture = tmpCultureInfo;
                }
                catch (Exception e)
                {
                    Thread.CurrentThread.CurrentCulture = tmpCultureInfo;
                    // Excel is still hidden at this point, so Quit closes the instance instead of
                    // leaving it running unseen.
                    excelApp.Quit();
                    MessageBox.Show(e.StackTrace, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                // Reached when the Excel Application object itself cannot be created, which
                // happens before any culture change.
                MessageBox.Show(e.Message, "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Returns the chosen path, or an empty string that CreateExcelBook treats as cancel. The
        /// default name is "Отчет " followed by today's date in yyyy-MM-dd form, in the Documents
        /// folder.
        /// </summary>
        private string GetExcelFileName()
        {
            SaveFileDialog sfd = new SaveFileDialog
            {
                FileName = $"Отчет {DateTime.Now:yyyy-MM-dd}",
                DefaultExt = ".xlsx",
                Filter = "Excel files 2007+ (.xlsx)|*.xlsx",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckFileExists = false
            };

            // ShowDialog returns a nullable bool, so "!= true" treats both false and null as
            // cancel.
            if (sfd.ShowDialog() != true)
            {
                return string.Empty;
            }

            return sfd.FileName;
        }
    }
}
