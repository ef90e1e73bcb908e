/*
 * Tests the report rules in Helper on in-memory versions: validation messages, sort indexes for
 * new and total rows, renumbering, button states, and the flag that silences change notifications
 * while saving. Each test first fills the static id lists through SetTotals, and CleanVersion
 * builds a version that passes validation, which the faults then break one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ERespondentN.Data;
using ERespondentN.Properties;
using Xunit;

namespace ERespondentN.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Ids are given by hand: Product is an ordinary product, NoOked is exempt from the OKED
        /// check, and the three totals stand for the 9001, 9010 and 9100 rows.
        /// </summary>
        private const int Product = 1, NoOked = 20, Total9001 = 91, Total9010 = 90, Total9100 = 92;

        /// <summary>
        /// With with9010 false the 9010 list is empty, so the Total9010 rows are treated as
        /// ordinary products.
        /// </summary>
        private static void SetTotals(bool with9010 = true)
        {
            Helper.Id9001 = new List<int> { Total9001 };
            Helper.Id9010 = with9010 ? new List<int> { Total9010 } : new List<int>();
            Helper.Id9100 = new List<int> { Total9100 };
            Helper.Id7000 = new List<int>();
            Helper.IdNoOked = new List<int> { NoOked };
            Helper.IdProductsPercent = new List<int>();
        }

        private static ReportVersion CleanVersion()
        {
            // Region 4 is the one the clean OKPO passes against; the fault list shows that
            // 100016000 fails this check.
            Settings.Default.ServerRCRegion = 4;
            var version = new ReportVersion
            {
                Report = new Report { DirEnt = new DirEnt { OKPO = "100015000" }, Quarter = 3 },
                CommentFIO = "Иванов", CommentPhoneNumber = "123", CommentEmail = "a@b.by"
            };
            version.Sections.Add(new Sections { SectionNumber = 1, IdProduct = Product, Oked = "12345" });
            version.Sections.Add(new Sections { SectionNumber = 1, IdProduct = NoOked });
            // Every section gets all three totals, and its 9010 row carries a comment, because a
            // blank comment there is a fault for that section.
            foreach (var section in new[] { 1, 2, 3 })
            {
                version.Sections.Add(new Sections { SectionNumber = section, IdProduct = Total9001 });
                version.Sections.Add(new Sections { SectionNumber = section, IdProduct = Total9100 });
                version.Sections.Add(new Sections { SectionNumber = section, IdProduct = Total9010, Comment = "нет" });
            }
            return version;
        }

        [Fact]
        public void ValidationPassesACleanVersionAndNamesEachFault()
        {
            SetTotals();
            // A clean version passes with an empty message, not null.
            Assert.True(Helper.ValidateReportVersion(CleanVersion(), out var none));
            Assert.Equal(string.Empty, none);

            // Each entry breaks one thing on a fresh clean version, and the text is a substring
            // that the joined messages must contain.
            var faults = new List<(Action<ReportVersion> Break, string Error)>
            {
                (v => v.Report.DirEnt.OKPO = "500", "Слишком короткий код ОКПО."),
                (v => v.Report.DirEnt.OKPO = "100016000", "Регион принимающего центра не совпадает"),
                (v => v.Report.IsYearReport = true, "Отправка годового отчета возможна только"),
                (v => v.Sections.First(s => s.IdProduct == Product).Oked = "000", "Заполните все коды ОКЭД."),
                (v => v.Sections.First(s => s.IdProduct == Total9010 && s.SectionNumber == 1).Comment = " ", "Раздел 1 \"Топливо\""),
                (v => v.Sections.First(s => s.IdProduct == Total9010 && s.SectionNumber == 2).Comment = null, "Раздел 2 \"Тепловая энергия\""),
                (v => v.Sections.First(s => s.IdProduct == Total9010 && s.SectionNumber == 3).Comment = "", "Раздел 3 \"Электрическая энергия\""),
                (v => v.CommentFIO = "", "Не заполнено ФИО"),
                (v => v.CommentPhoneNumber = null, "Не заполнен номер телефона"),
                (v => v.CommentEmail = " ", "Не заполнен e-mail")
            };
            foreach (var (breakIt, error) in faults)
            {
                var version = CleanVersion();
                breakIt(version);
                Assert.False(Helper.ValidateReportVersion(version, out var errors), error);
                Assert.Contains(error, errors);
            }

            // Without 9010 ids, a null OKED on Product still passes, and a short OKPO then gives
            // exactly its one message with nothing else joined to it.
            SetTotals(with9010: false);
            var withoutOked = CleanVersion();
            withoutOked.Sections.First(s => s.IdProduct == Product).Oked = null;
            Assert.True(Helper.ValidateReportVersion(withoutOked, out _));
            withoutOked.Report.DirEnt.OKPO = "500";
            Assert.False(Helper.ValidateReportVersion(withoutOked, out var shortOkpo));
            Assert.Equal("Слишком короткий код ОКПО.", shortOkpo);
        }

        [Fact]
        public void SortIndexPutsTotalsAtTheirCodesAndNewRowsLastInTheirSection()
        {
            SetTotals();
            var version = CleanVersion();
            // SortIndex 4 on the only section 1 product is what puts the next new row in that
            // section at 5.
            version.Sections.Single(s => s.IdProduct == Product).SortIndex = 4;

            // Totals take their own code as the index, whatever their section.
            Assert.Equal(9001, Helper.GetSortIndex(version, 2, Total9001));
            Assert.Equal(9010, Helper.GetSortIndex(version, 2, Total9010));
            Assert.Equal(9100, Helper.GetSortIndex(version, 2, Total9100));
            Assert.Equal(5, Helper.GetSortIndex(version, 1, Product));
            // Section 2 has no ordinary rows, so a new one starts at 1.
            Assert.Equal(1, Helper.GetSortIndex(version, 2, Product));
        }

        [Fact]
        public void ResetSortOrderNumbersEachSectionFromOneUpToItsTotals()
        {
            SetTotals();
            var version = new ReportVersion();
            // Each tuple is a section, a product and a starting SortIndex, listed in the order of
            // the expected result below.
            var rows = new[] { (1, Product, 7), (1, Product, 3), (1, Total9001, 9001), (1, Total9010, 9010), (2, Product, 12), (2, Total9100, 9100) }
                .Select(r => new Sections { SectionNumber = r.Item1, IdProduct = r.Item2, SortIndex = r.Item3 }).ToList();
            rows.ForEach(version.Sections.Add);

            Helper.ResetSortOrder(version);

            // In section 1, 3 becomes 1 and 7 becomes 2; in section 2, 12 becomes 1; the totals
            // keep their codes.
            Assert.Equal(new int?[] { 2, 1, 9001, 9010, 1, 9100 }, rows.Select(r => r.SortIndex));
        }

        [Fact]
        public void ButtonsFollowCheckApprovalAndAcceptedTickets()
        {
            (bool, bool, bool) States(ReportVersion v) =>
                (Helper.GetValidateButtonState(v), Helper.GetApproveButtonState(v), Helper.GetSendButtonState(v));
            var version = new ReportVersion();
            // A new version can only be checked; once verified it can be approved; once approved,
            // a failed ticket still allows resending.
            Assert.Equal((true, false, false), States(version));
            version.IsVerified = true;
            Assert.Equal((false, true, false), States(version));
            version.IsApproved = true;
            version.Tickets.Add(new Ticket { IsSuccess = false });
            Assert.Equal((false, true, true), States(version));
            version.Tickets.Add(new Ticket { IsSuccess = true });
            // One successful ticket turns every button off, even though a failed ticket is also
            // present.
            Assert.Equal((false, false, false), States(version));
        }

        /// <summary>
        /// One setter per entity type runs while IsSaving is on and must raise no PropertyChanged,
        /// then runs again with the flag off.
        /// </summary>
        [Fact]
        public void SettersRaiseNothingWhileSaving()
        {
            var changes = new List<string>();
            var setters = new List<(INotifyPropertyChanged Entity, Action Set)>();
            void Add<T>(T entity, Action<T> set) where T : INotifyPropertyChanged
            {
                entity.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                setters.Add((entity, () => set(entity)));
            }
            Add(new DirEnt(), e => e.OKPO += "1");
            Add(new DirUnit(), u => u.CodeUnit += "1");
            Add(new DirProduct(), p => p.IsFuel = !p.IsFuel);
            Add(new Report(), r => r.Year++);
            Add(new ReportVersion(), v => v.IsApproved = !v.IsApproved);
            Add(new Ticket(), t => t.Details += "1");
            Add(new Sections(), s => s.Produced++);

            // The flag is static, so finally turns it off even if a setter throws, and later tests
            // still see notifications.
            Helper.IsSaving = true;
            try
            {
                setters.ForEach(s => s.Set());
            }
            finally
            {
                Helper.IsSaving = false;
            }
            Assert.Empty(changes);

            setters.ForEach(s => s.Set());
            // With the flag off, each setter raises exactly one event with its own property name,
            // in the order the setters were added.
            Assert.Equal(new[] { "OKPO", "CodeUnit", "IsFuel", "Year", "IsApproved", "Details", "Produced" }, changes);
        }
    }
}
