/*
 * Builds a real database and a report version with section records, then drives the export's
 * private header and row steps by reflection on a sheet in the export's own workbook. It checks
 * merges, header texts, zero-padded codes, record order, the total row's sums and borders.
 */
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using ERespondentN.Data;
using ERespondentN.Excel;
using Xunit;

namespace ERespondentN.Tests
{
    /// <summary>
    /// Shares the static Helper state with the other test classes, so it relies on the
    /// assembly-wide switch that turns off parallel runs.
    /// </summary>
    public class ExcelExportTests
    {
        /// <summary>
        /// Writes section 1 the way AddSection1Sheet does, through the export's own header and row
        /// steps on its workbook. The save dialog and the header's closing row-height fit
        /// (AdjustToContents, which measures text through System.Drawing) do not run here: the header
        /// is checked up to that step.
        /// </summary>
        [Fact]
        public void SectionSheetHasItsHeaderAndOneRowPerRecordInOrder()
        {
            TestDatabase.Open();
            var tonne = new DirUnit { CodeUnit = "0001", NameUnit = "т" };
            var coal = TestDatabase.AddProduct("0100", tonne, isFuel: true, isHeat: true);
            TestDatabase.AddProduct("9001", tonne, isFuel: true);
            TestDatabase.AddProduct("9001", tonne, isHeat: true);
            // Reopen already ran this before the two 9001 products existed, so it runs again here
            // to pick them up.
            Helper.SetId9Xxx();
            var version = TestDatabase.AddReport().AddNewReportVersion();
            // The records are added in reverse SortIndex order, so the rows can only come out in
            // order if the export sorts them; the SectionNumber 2 record must stay off this sheet.
            version.Sections.Add(new Sections { IdProduct = coal.IdProduct, SortIndex = 2, Oked = "123", Produced = 200, ConsumedQuota = 10, ConsumedTotalFact = 3, Comment = "к" });
            version.Sections.Add(new Sections { IdProduct = coal.IdProduct, SortIndex = 1, Oked = "12345", Produced = 100, ConsumedQuota = 5, ConsumedTotalFact = 1 });
            version.Sections.Add(new Sections { IdProduct = coal.IdProduct, SectionNumber = 2, SortIndex = 1, Produced = 1, ConsumedTotalFact = 50 });
            Helper.Conn.SaveChanges();

            var export = new ExcelExport(version);
            // The sheet has to live in the export's private workbook, so the field is read by
            // reflection.
            var workBook = (XLWorkbook)typeof(ExcelExport).GetField("xlWorkbook", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(export);
            var sheet = workBook.AddWorksheet("Раздел 1");
            void Run(string step, params object[] args) =>
                typeof(ExcelExport).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, args);
            var error = Record.Exception(() => Run("AddSectionHeader", sheet, "РАЗДЕЛ 1", "ТОПЛИВО", "кг у.т.", "т у.т."));
            // Reflection wraps whatever the step throws in a TargetInvocationException, so the
            // inner exception is the one compared, and it becomes the failure message.
            Assert.True(error == null || error.InnerException is System.TypeInitializationException or System.PlatformNotSupportedException, error?.InnerException?.ToString());
            // Data starts at row 7, so the two records and the total land in rows 7 to 9.
            Run("FillReportSection", sheet, 7, Helper.Section1Fuel);

            Assert.True(sheet.Range("B2:J2").IsMerged());
            Assert.Equal("ТОПЛИВО", sheet.Cell("B3").GetString());
            Assert.Equal("Код строки", sheet.Cell("C4").GetString());
            Assert.True(sheet.Range("C4:C5").IsMerged());
            Assert.Equal(Helper.HeaderConsumedTotal + " т у.т.", sheet.Cell("I4").GetString());
            Assert.Equal("5", sheet.Cell("J6").GetString());
            Assert.Equal(new[] { "Продукт 0100", "Продукт 0100 (к)", "Продукт 9001" }, new[] { 7, 8, 9 }.Select(r => sheet.Cell(r, 2).GetString()));
            // The OKED "123" is padded to "00123", and the product code is kept as text so its
            // leading zero stays.
            Assert.Equal(("0100", "12345", "00123"), (sheet.Cell("C7").GetString(), sheet.Cell("D7").GetString(), sheet.Cell("D8").GetString()));
            Assert.Equal(XLDataType.Text, sheet.Cell("C7").DataType);
            // The expected 0.5 + 2 matches quota × produced / 1000 for the two records (5 × 100
            // and 10 × 200), and 4 is their facts, 1 + 3.
            Assert.Equal((0.5m + 2m, 4m), (sheet.Cell("I9").GetValue<decimal>(), sheet.Cell("J9").GetValue<decimal>()));
            Assert.Equal(XLBorderStyleValues.Thin, sheet.Cell("J9").Style.Border.RightBorder);
            // Nothing may spill past column J or below the total row.
            Assert.True(sheet.Cell("K7").IsEmpty() && sheet.Cell("B10").IsEmpty());
        }
    }
}
