/*
 * Moves the product directory between an xlsx sheet named DirProduct and the application. Import
 * writes each data row straight into the local database through the base class. The export reads
 * codes from one workbook, looks up the open products for each code in the database and writes
 * them, with headers, to a new workbook. ConvertToXml turns the rows into an update XML with one
 * Database block of version 2 for the XML importer. All three pick files through dialogs, open the
 * sheet with OpenExcelFile, start at row 3 and read cells through the same trimming and flag
 * helpers.
 */
using ClosedXML.Excel;
using ERespondentN.Forms;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace ERespondentN.Data
{
    internal class DirProductXlsxImporter : DirProductImporterBase
    {
        /// <summary>
        /// Set by OpenExcelFile and replaced on each open; the worksheet it hands back belongs to
        /// this workbook.
        /// </summary>
        private XLWorkbook _xlWorkbook;

        /// <summary>
        /// One-based column numbers of the sheet layout: code, name, unit code, the three flags and
        /// the delete mark, in the order the export writes its headers.
        /// </summary>
        private const int CodeProductColumn = 1;
        private const int NameProductColumn = 2;
        private const int CodeUnitColumn = 3;
        private const int IsFuelColumn = 4;
        private const int IsHeatColumn = 5;
        private const int IsElectroColumn = 6;
        private const int IsDeleteColumn = 7;

        /// <summary>
        /// Rows 1 and 2 hold the column titles and column letters, as the export writes them, so
        /// data begins at row 3.
        /// </summary>
        private const int FirstDataRow = 3;

        public bool Import()
        {
            string excelFileName = GetExcelFileName();
            if (string.IsNullOrEmpty(excelFileName))
                return false;
            if (!OpenExcelFile(excelFileName, out IXLWorksheet worksheet))
                return false;
            // The progress maximum is the number of rows walked from row 3 through the last.
            var progressBar = new ProgressBar("Обработано строк:", worksheet.Rows().Count() - FirstDataRow + 1, 0)
            {
                Owner = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()
            };
            progressBar.Show();

            // With a Rows().Count() of 10, the loop walks rows 3 through 10, eight steps, which
            // matches the progress maximum.
            for (int row = FirstDataRow; row <= worksheet.Rows().Count(); row++)
            {
                // Each good row is saved as it goes, so stopping at a row with no code or unit
                // keeps every row before it in the database.
                if (!UpdateDirProduct(worksheet.Row(row)))
                {
                    MessageBox.Show(
                        $"Строка [{row}]\n[Код строки] и [Единица измерения] не должны быть пустыми",
                        "Ошибка",
                        MessageBoxButton.OK,
                        MessageBoxImage.Stop);
                    progressBar.Close();
                    return false;
                }
                progressBar.StepProgress();
            }
            MessageBox.Show(
                $"Импорт из файла\n[{excelFileName}]\nзавершен успешно"
                , "Успех"
                , MessageBoxButton.OK
                , MessageBoxImage.Information);
            progressBar.Close();
            return true;
        }

        public bool ExportCompleteXlsxBasedOnXlsxProducts()
        {
            string excelFileName = GetExcelFileName();
            if (string.IsNullOrEmpty(excelFileName))
                return false;
            if (!OpenExcelFile(excelFileName, out IXLWorksheet worksheet))
                return false;
            // A second open dialog with the existence check turned off, so a new file name can be
            // typed for the output.
            string excelNewFileName = GetExcelFileName("Выберите xlsx для экспорта", false);
            if (string.IsNullOrEmpty(excelNewFileName))
                return false;

            var xlWorkBook = new XLWorkbook();
            var xlWorkSheet = xlWorkBook.Worksheets.Add("DirProduct");
            int xlColumn = 1;
            // Row 1 gets the column titles and row 2 their letters and numbers, which is the
            // layout the importer skips.
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Код строки";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "А";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Наименование вида продукции(работ, услуг)";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "Б";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Единица измерения";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "В";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Котельно - печное топливо";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "1";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Теплоэнергия";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "2";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Электроэнергия";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "3";
            xlColumn += 1;
            xlWorkSheet.Row(1).Cell(xlColumn).Value = "Уд";
            xlWorkSheet.Row(2).Cell(xlColumn).Value = "4";

            int xlNewRow = FirstDataRow;
            // Output rows advance separately from source rows, because one source code can yield
            // several open products, such as one per unit, or none at all, which writes nothing.
            for (int indexRow = FirstDataRow; indexRow <= worksheet.Rows().Count(); indexRow++)
            {
                var codeProduct = GetStringCellValueFromRow(worksheet.Row(indexRow), CodeProductColumn);
                // Read with the inverted flag rule: this is true when the delete cell is blank.
                var isDelete = GetBoolCellValueFromRow(worksheet.Row(indexRow), IsDeleteColumn);

                // Queries the database set, not the local cache, for every entry with this code
                // that has no end date.
                var dpl = Helper.Conn.DirProduct
                    .Where(p => p.CodeProduct == codeProduct && !p.DateEnd.HasValue);
                foreach (var dp in dpl)
                {
                    xlColumn = 1;
                    if (dp == null)
                    {
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(codeProduct);
                        xlNewRow++;
                    }
                    else
                    {
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.CodeProduct);
                        xlColumn++;
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.NameProduct);
                        xlColumn++;
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.DirUnit.CodeUnit);
                        xlColumn++;
                        // Writes X when a flag is false and leaves the cell blank when it is true,
                        // the inverse of GetBoolCellValueFromRow, so the file reads back to the
                        // same values.
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.IsFuel ? String.Empty : "X");
                        xlColumn++;
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.IsHeat ? String.Empty : "X");
                        xlColumn++;
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(dp.IsElectro ? String.Empty : "X");
                        xlColumn++;
                        xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(isDelete ? String.Empty : "X");
                        // When the delete cell was blank, the product is written twice: first with
                        // an empty last column, then as a copy on the next row with X there.
                        if (isDelete)
                        {
                            xlNewRow++;
                            xlWorkSheet.Row(xlNewRow - 1).CopyTo(xlWorkSheet.Row(xlNewRow));
                            xlWorkSheet.Row(xlNewRow).Cell(xlColumn).SetValue(isDelete ? "X" : String.Empty);
                        }
                        xlNewRow++;
                    }
                }
            }
            // Nothing is written to disk until every source row has been processed.
            xlWorkBook.SaveAs(excelNewFileName);
            return true;
        }

        public bool ConvertToXml()
        {
            // Both dialogs are shown before either answer is checked, so cancelling the first
            // still brings up the second.
            string excelFileName = GetExcelFileName();
            string xmlFileName = GetXmlFileName();
            if (string.IsNullOrEmpty(excelFileName) || string.IsNullOrEmpty(xmlFileName))
                return false;
            if (!OpenExcelFile(excelFileName, out IXLWorksheet worksheet))
                return false;
            // Unit lookup in SetDirProductValues can add and save new units to the local database
            // even though this only writes XML.
            var progressBar = new ProgressBar("Обработано строк:", worksheet.Rows().Count() - FirstDataRow + 1, 0)
            {
                Owner = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()
            };
            progressBar.Show();

            XDocument xDocument = new XDocument();
            XElement xDocumentRoot = new XElement(Root);
            xDocument.Add(new XComment("XML для обновления базы данных ERespondentN"));
            xDocument.Add(xDocumentRoot);

            // The version is fixed at 2, so the XML importer applies this file only where the
            // stored version is below 2.
            XElement xDatabase = new XElement(Database
                , new XAttribute(DatabaseVersionAttribute, "2"));
            xDocumentRoot.Add(xDatabase);

            XElement xProducts = new XElement(Products);
            xDatabase.Add(xProducts);

            for (int rowIndex = FirstDataRow; rowIndex <= worksheet.Rows().Count(); rowIndex++)
            {
                IXLRow row = worksheet.Row(rowIndex);
                // Same check as the import path; returning here skips the save at the end, so no
                // partial XML file is written.
                if (row.Cell(CodeProductColumn).IsEmpty() || row.Cell(CodeUnitColumn).IsEmpty())
                {
                    MessageBox.Show(
                        $"Строка [{rowIndex}]\n[Код строки] и [Единица измерения] не должны быть пустыми",
                        "Ошибка",
                        MessageBoxButton.OK,
                        MessageBoxImage.Stop);
                    progressBar.Close();
                    return false;
                }
                DirProduct dirProduct = new DirProduct();
                SetDirProductValues(dirProduct, worksheet.Row(rowIndex));
                // Attribute names match what the XML importer reads, and bool values are written
                // as "true" or "false", which bool.Parse accepts.
                xProducts.Add(new XElement(Product
                    , new XAttribute(nameof(DirProduct.CodeProduct), dirProduct.CodeProduct)
                    , new XAttribute(nameof(DirProduct.NameProduct), dirProduct.NameProduct)
                    , new XAttribute(nameof(DirProduct.IsFuel), dirProduct.IsFuel)
                    , new XAttribute(nameof(DirProduct.IsHeat), dirProduct.IsHeat)
                    , new XAttribute(nameof(DirProduct.IsElectro), dirProduct.IsElectro)
                    , new XAttribute("CodeUnit", Helper.GetCodeUnitById(dirProduct.IdUnit))
                    , new XAttribute("IsToDelete", GetBoolCellValueFromRow(row, IsDeleteColumn))
                    ));
                progressBar.StepProgress();
            }
            MessageBox.Show(
                $"Импорт из файла\n[{excelFileName}]\nзавершен успешно"
                , "Успех"
                , MessageBoxButton.OK
                , MessageBoxImage.Information);
            progressBar.Close();
            xDocument.Save(xmlFileName);
            return true;
        }

        /// <summary>
        /// Any load error, such as a locked, corrupt or non-spreadsheet file, is shown and gives
        /// false. Keeps the workbook in a field, so it outlives the call.
        /// </summary>
        private bool OpenExcelFile(string excelFileName, out IXLWorksheet worksheet)
        {
            worksheet = null;
            if (string.IsNullOrEmpty(excelFileName))
                return false;
            try
            {
                _xlWorkbook = new XLWorkbook(excelFileName, XLEventTracking.Disabled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Невозможно открыть файл [{excelFileName}]\n[{ex.Message}]",
                    "Ошибка",
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
                return false;
            }
            // The sheet name must be exactly DirProduct, the name the export gives its sheet, so
            // an exported file opens here.
            if (!_xlWorkbook.Worksheets.TryGetWorksheet("DirProduct", out worksheet))
            {
                MessageBox.Show(
                    $"В файле [{excelFileName}] не найден лист с названием [DirProduct]",
                    "Ошибка",
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
                return false;
            }
            return true;
        }

        private string GetExcelFileName(string title = "Выберите xlsx для импорта", bool isCheckFileExists = true)
        {
            // Starts at DirProduct.xlsx, a name built from the entity class, and accepts xlsx
            // files only.
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Title = title,
                FileName = $"{nameof(DirProduct)}.xlsx",
                DefaultExt = ".xlsx",
                Filter = "Excel files 2007+ (.xlsx)|*.xlsx",
                CheckFileExists = isCheckFileExists
            };
            // ShowDialog gives a nullable bool; cancelling or closing yields an empty string,
            // which every caller treats as a stop.
            if (fileDialog.ShowDialog() != true)
                return String.Empty;
            return fileDialog.FileName;
        }

        private string GetXmlFileName()
        {
            // A save dialog, so the XML file need not exist yet; it defaults to DbUpdate.xml.
            SaveFileDialog fileDialog = new SaveFileDialog()
            {
                FileName = "DbUpdate.xml",
                DefaultExt = ".xml",
                Filter = "XML files (.xml)|*.xml"
            };
            if (fileDialog.ShowDialog() != true)
                return String.Empty;
            return fileDialog.FileName;
        }

        private bool UpdateDirProduct(IXLRow row)
        {
            // A false return makes Import show the row error and stop; the name and flags may be
            // blank.
            if (row.Cell(CodeProductColumn).IsEmpty() || row.Cell(CodeUnitColumn).IsEmpty())
                return false;
            DirProduct dp = new DirProduct();
            SetDirProductValues(dp, row);
            // The base method's result is ignored; it returns true in every case after saving.
            base.UpdateDirProduct(dp);
            return true;
        }

        private void SetDirProductValues(DirProduct dirProduct, IXLRow row)
        {
            dirProduct.CodeProduct = GetStringCellValueFromRow(row, CodeProductColumn);
            dirProduct.NameProduct = GetStringCellValueFromRow(row, NameProductColumn);
            dirProduct.IsFuel = GetBoolCellValueFromRow(row, IsFuelColumn);
            dirProduct.IsHeat = GetBoolCellValueFromRow(row, IsHeatColumn);
            dirProduct.IsElectro = GetBoolCellValueFromRow(row, IsElectroColumn);
            // Looking up the unit by code may create and save a new unit when the code is not yet
            // known.
            DirUnit du = GetDirUnitByCode(GetStringCellValueFromRow(row, CodeUnitColumn));
            dirProduct.IdUnit = du.IdUnit;
        }

        private string GetStringCellValueFromRow(IXLRow row, int column)
        {
            // Trimmed so that stray spaces around codes do not keep otherwise equal values from
            // matching.
            return row.Cell(column).GetString().Trim();
        }

        private bool GetBoolCellValueFromRow(IXLRow row, int column)
        {
            // Inverted rule: an empty or whitespace-only cell gives true and any text gives false,
            // so a blank IsFuel cell yields IsFuel true and "X" yields false.
            return string.IsNullOrEmpty(row.Cell(column).GetString().Trim());
        }
    }
}
