/*
 * Tests of the database layer, each starting from a freshly opened test database: creating the
 * database, adding a report version, cloning versions, keeping archived products on accepted
 * versions, the steps of a directory update, and consumption figures. Most tests build data
 * through TestDatabase, set up the 9001, 9010 and 9100 total products before adding a report, then
 * call TestDatabase.Reopen and assert on what Helper.Conn exposes after reopening. The nested
 * Importer subclass makes the protected import steps callable from tests. Settings.Default user
 * fields are shared state that the new-version test writes.
 */
using System.Linq;
using ERespondentN.Data;
using ERespondentN.Properties;
using Xunit;

namespace ERespondentN.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void FreshStartCreatesDatabaseAtVersionOne()
        {
            TestDatabase.Open();

            Assert.Equal(1, Helper.GetDatabaseVersion());
        }

        [Fact]
        public void NewVersionGetsContactsAndTotalsOfFlaggedSections()
        {
            TestDatabase.Open();
            // The unit is passed to AddProduct rather than saved on its own, so all products here
            // share one unit object.
            var unit = new DirUnit { CodeUnit = "0001", NameUnit = "т" };
            var fuel9001 = TestDatabase.AddProduct("9001", unit, isFuel: true);
            // This second 9001 product is both fuel and heat but has an end date. The expected
            // totals use only fuel9001 and heat9001, so the closed product gets no row.
            TestDatabase.AddProduct("9001", unit, isFuel: true, isHeat: true, dateEnd: System.DateTime.Now);
            var fuel9100 = TestDatabase.AddProduct("9100", unit, isFuel: true);
            var fuel9010 = TestDatabase.AddProduct("9010", unit, isFuel: true);
            var heat9001 = TestDatabase.AddProduct("9001", unit, isHeat: true);
            // Called only after every 9001, 9010 and 9100 product exists, before any version is
            // added.
            Helper.SetId9Xxx();
            // The expected comment fields on the new version match these three settings values
            // exactly.
            Settings.Default.UserFIO = "Иванов";
            Settings.Default.UserPhone = "123";
            Settings.Default.UserMail = "a@b.by";
            var report = TestDatabase.AddReport();

            var version = report.AddNewReportVersion();

            TestDatabase.Reopen();
            var saved = Helper.Conn.ReportVersion.Local.Single(v => v.IdReportVersion == version.IdReportVersion);
            Assert.Equal(("Иванов", "123", "a@b.by"), (saved.CommentFIO, saved.CommentPhoneNumber, saved.CommentEmail));
            Assert.False(saved.IsApproved);
            Assert.False(saved.IsVerified);
            // Ordering by SortIndex, then SectionNumber, gives a fixed order for the assertion.
            // The expectations show SortIndex taking the product code's number, for example 9001.
            var totals = saved.Sections.Select(s => (s.SectionNumber, s.IdProduct, s.SortIndex)).OrderBy(s => s.SortIndex).ThenBy(s => s.SectionNumber).ToList();
            // Fuel products get totals in section 1 and heat products in section 2. Only 9001 has
            // a heat product, so 9010 and 9100 appear in section 1 only.
            Assert.Equal(new[]
            {
                (1, fuel9001.IdProduct, (int?)9001), (2, heat9001.IdProduct, (int?)9001),
                (1, fuel9010.IdProduct, (int?)9010), (1, fuel9100.IdProduct, (int?)9100)
            }, totals);
        }
   
        /// <summary>
        /// Builds an approved, verified, read-only source version with three product rows. Coal is
        /// active, oldGas is closed but has an active successor with code 200, and oldOil is closed
        /// with no successor. SortIndex values 3, 5 and 7 leave gaps so that renumbering can be
        /// seen.
        /// </summary>
        private static (Report Report, ReportVersion Source, DirProduct Coal, DirProduct OldGas, DirProduct Gas, DirProduct OldOil) AddVersionWithArchivedProducts()
        {
            TestDatabase.Open();
            var unit = new DirUnit { CodeUnit = "0001", NameUnit = "т" };
            TestDatabase.AddProduct("9001", unit, isFuel: true);
            TestDatabase.AddProduct("9100", unit, isFuel: true);
            TestDatabase.AddProduct("9010", unit, isFuel: true);
            var coal = TestDatabase.AddProduct("100", unit, isFuel: true);
            var oldGas = TestDatabase.AddProduct("200", unit, isFuel: true, dateEnd: System.DateTime.Now);
            var gas = TestDatabase.AddProduct("200", unit, isFuel: true);
            var oldOil = TestDatabase.AddProduct("300", unit, isFuel: true, dateEnd: System.DateTime.Now);
            Helper.SetId9Xxx();
            var report = TestDatabase.AddReport();
            var source = report.AddNewReportVersion();
            source.IsApproved = true;
            source.IsVerified = true;
            source.IsReadonly = true;
            source.Sections.Add(new Sections { IdProduct = coal.IdProduct, SortIndex = 3, Oked = "1", Produced = 5, ConsumedQuota = 2 });
            source.Sections.Add(new Sections { IdProduct = oldGas.IdProduct, SortIndex = 5, Oked = "2" });
            source.Sections.Add(new Sections { IdProduct = oldOil.IdProduct, SortIndex = 7, Oked = "3" });
            Helper.Conn.SaveChanges();
            return (report, source, coal, oldGas, gas, oldOil);
        }

        [Fact]
        public void CopiesAreNewEditableVersionsWithSourceRowsOnActiveProducts()
        {
            var (report, source, coal, oldGas, gas, oldOil) = AddVersionWithArchivedProducts();

            var sameReportCopy = source.CloneReportVersion();
            // A different year and quarter for the same enterprise; the assertions expect a new
            // report with IdEnt kept and Year 2027, Quarter 1.
            var newReportCopy = source.CloneReportVersion(source.Report, new ReportDetailsData(report.IdEnt) { Year = 2027, Quarter = 1, IsYearReport = false });

            TestDatabase.Reopen();
            var versions = Helper.Conn.ReportVersion.Local;
            Assert.Equal(report.IdReport, sameReportCopy.IdReport);
            var newReport = Helper.Conn.Report.Local.Single(r => r.IdReport == newReportCopy.IdReport);
            Assert.NotEqual(report.IdReport, newReport.IdReport);
            Assert.Equal((report.IdEnt, (short)2027, (short)1), (newReport.IdEnt, newReport.Year, newReport.Quarter));
            foreach (var copy in new[] { sameReportCopy, newReportCopy }.Select(c => versions.Single(v => v.IdReportVersion == c.IdReportVersion)))
            {
                Assert.NotEqual(source.IdReportVersion, copy.IdReportVersion);
                Assert.False(copy.IsApproved || copy.IsVerified || copy.IsReadonly);
                // Expected rows in the copies: coal renumbered 3→1, oldGas swapped for active gas
                // and renumbered 5→2, oldOil dropped because code 300 has no active product. The
                // three totals are keyed by their code numbers.
                var rows = copy.Sections.OrderBy(s => s.SortIndex).Select(s => (s.DirProduct.CodeProduct, s.IdProduct, s.SortIndex)).ToList();
                Assert.Equal(new[]
                {
                    ("100", coal.IdProduct, (int?)1), ("200", gas.IdProduct, (int?)2),
                    ("9001", Helper.Id9001[0], (int?)9001), ("9010", Helper.Id9010[0], (int?)9010), ("9100", Helper.Id9100[0], (int?)9100)
                }, rows);
                // Row values such as ConsumedQuota are expected to carry over with the row.
                Assert.Equal(2m, copy.Sections.Single(s => s.IdProduct == coal.IdProduct).ConsumedQuota);
            }
            var sourceRows = versions.Single(v => v.IdReportVersion == source.IdReportVersion).Sections.Where(s => !Helper.Is9001_9100_9010(s)).OrderBy(s => s.SortIndex);
            // The source keeps all three of its products, including both closed ones, but is
            // expected to be renumbered 1, 2, 3 as well.
            Assert.Equal(new[] { (coal.IdProduct, (int?)1), (oldGas.IdProduct, (int?)2), (oldOil.IdProduct, (int?)3) }, sourceRows.Select(s => (s.IdProduct, s.SortIndex)));
        }

        [Fact]
        public void AcceptedVersionKeepsItsArchivedProducts()
        {
            var (_, source, coal, oldGas, _, oldOil) = AddVersionWithArchivedProducts();
            // A successful ticket marks the version as accepted, which the test expects to block
            // replacement of closed products.
            source.Tickets.Add(new Ticket { IsSuccess = true, DateProcessing = System.DateTime.Now, Details = "Принят" });
            Helper.Conn.SaveChanges();

            Helper.FixArchivedProducts(source);

            TestDatabase.Reopen();
            var rows = Helper.Conn.Sections.Local.Where(s => s.IdReportVersion == source.IdReportVersion && !Helper.Is9001_9100_9010(s));
            Assert.Equal(new[] { coal.IdProduct, oldGas.IdProduct, oldOil.IdProduct }, rows.Select(s => s.IdProduct).OrderBy(id => id));
        }

        /// <summary>
        /// Exposes the protected steps of DirProductImporterBase so each can be called on its own.
        /// </summary>
        private class Importer : DirProductImporterBase
        {
            public DirUnit Unit(string codeUnit) => GetDirUnitByCode(codeUnit);

            public void Update(DirProduct dirProduct) => UpdateDirProduct(dirProduct);

            public void Delete(string codeProduct, int idUnit) => DeleteProduct(codeProduct, idUnit);
        }

        [Fact]
        public void UpdateFileStepsFindOrCreateUnitsAndProductsAndKeepTheVersion()
        {
            TestDatabase.Open();
            var importer = new Importer();
            var tonne = importer.Unit("0001");
            // Asking again for the same code must return the very same object, not a second unit.
            Assert.Same(tonne, importer.Unit("0001"));
            var gcal = importer.Unit("0002");

            importer.Update(new DirProduct { CodeProduct = "7", NameProduct = "Старое", IdUnit = tonne.IdUnit });
            // "007" has the same unit as the "7" product and is expected to update it: the stored
            // code stays "7", while the name and IsHeat are taken from this call.
            importer.Update(new DirProduct { CodeProduct = "007", NameProduct = "Новое", IsHeat = true, IdUnit = tonne.IdUnit });
            // Same code with another unit is expected to create a separate product.
            importer.Update(new DirProduct { CodeProduct = "7", NameProduct = "Другая единица", IdUnit = gcal.IdUnit });
            // Deleting is expected to close the product by setting DateEnd. The product count
            // stays 2, and the gcal product keeps a null DateEnd.
            importer.Delete("7", tonne.IdUnit);
            Helper.SetDatabaseVersion(3);

            TestDatabase.Reopen();
            // Units created by lookup are expected to take their code as their name.
            Assert.Equal(new[] { ("0001", "0001"), ("0002", "0002") }, Helper.Conn.DirUnit.Local.OrderBy(u => u.CodeUnit).Select(u => (u.CodeUnit, u.NameUnit)));
            var products = Helper.Conn.DirProduct.Local.OrderBy(p => p.IdProduct).ToList();
            Assert.Equal(2, products.Count);
            Assert.Equal(("7", "Новое", true, tonne.IdUnit), (products[0].CodeProduct, products[0].NameProduct, products[0].IsHeat, products[0].IdUnit));
            Assert.NotNull(products[0].DateStart);
            Assert.NotNull(products[0].DateEnd);
            Assert.Equal(gcal.IdUnit, products[1].IdUnit);
            Assert.Null(products[1].DateEnd);
            Assert.Equal(3, Helper.GetDatabaseVersion());
        }
   
        [Fact]
        public void ConsumptionOfRowsAndSectionTotals()
        {
            TestDatabase.Open();
            var tonne = new DirUnit { CodeUnit = "0001", NameUnit = "т" };
            var percent = new DirUnit { CodeUnit = "%", NameUnit = "%" };
            var ordinary = TestDatabase.AddProduct("100", tonne, isFuel: true, isHeat: true);
            var inPercent = TestDatabase.AddProduct("150", percent, isFuel: true);
            var other = TestDatabase.AddProduct("7000", tonne, isFuel: true);
            TestDatabase.AddProduct("9001", tonne, isFuel: true);
            TestDatabase.AddProduct("9010", tonne, isFuel: true);
            TestDatabase.AddProduct("9100", tonne, isFuel: true);
            Helper.SetId9Xxx();
            var version = TestDatabase.AddReport().AddNewReportVersion();
            var rows = new[]
            {
                new Sections { IdProduct = ordinary.IdProduct, Produced = 333, ConsumedQuota = 12.5m, ConsumedTotalFact = 4 },
                new Sections { IdProduct = inPercent.IdProduct, Produced = 200, ConsumedQuota = 2.5m, ConsumedTotalFact = 5 },
                new Sections { IdProduct = other.IdProduct, ConsumedTotalQuota = 1.005m, ConsumedTotalFact = 2 },
                new Sections { IdProduct = ordinary.IdProduct, Produced = 0, ConsumedQuota = 1, ConsumedTotalFact = 3 },
                new Sections { IdProduct = ordinary.IdProduct, SectionNumber = 2, Produced = 1000, ConsumedQuota = 100, ConsumedTotalFact = 100 }
            };
            foreach (var row in rows)
                version.Sections.Add(row);
            // The 9010 total row is added with the version; its figures are set by hand here.
            var total9010 = version.Sections.Single(s => Helper.Is9010(s));
            total9010.ConsumedTotalQuota = 0.5m;
            total9010.ConsumedTotalFact = 0.7m;
            Helper.Conn.SaveChanges();

            (decimal, decimal, decimal, decimal) Consumption(Sections s) =>
                (Helper.GetConsumedUnit(s), Helper.GetConsumedUnit(s, false), Helper.GetConsumed(s), Helper.GetConsumed(s, false));
            Assert.Equal((12.5m, 4m / 333 * 1000, 4.1625m, 4m), Consumption(rows[0]));
            Assert.Equal((2.5m, 2.5m, 5m, 5m), Consumption(rows[1]));
            Assert.Equal((0m, 0m, 1.005m, 2m), Consumption(rows[2]));
            Assert.Equal((1m, 0m, 0m, 3m), Consumption(rows[3]));
            Assert.Equal((0m, 0m, 0.5m, 0.7m), Consumption(total9010));
            var totals = version.Sections.Where(s => s.SectionNumber == 1 && Helper.Is9001_9100(s)).ToDictionary(s => s.DirProduct.CodeProduct);
            // Section 1 rows add up to the 9001 total, with each quota amount rounded to two
            // places: 4.16 + 5 + 0 (row 3) + 1.01 = 10.17. Fact totals add up unrounded: 4 + 5 + 2
            // + 3 = 14.
            Assert.Equal((0m, 0m, 4.16m + 5m + 1.01m, 14m), Consumption(totals["9001"]));
            // The 9100 total is expected to equal 9001 plus 9010: 10.17 + 0.5 = 10.67 and 14 + 0.7
            // = 14.7.
            Assert.Equal((0m, 0m, 10.67m, 14.7m), Consumption(totals["9100"]));
        }
    }
}
