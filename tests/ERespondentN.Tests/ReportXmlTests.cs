/*
 * Builds a report version in memory, without a database, and turns it into the report XML through
 * XmlHelper. It checks the header attributes taken from the enterprise, the period and the
 * contact, then the row elements, which come out sorted by section and sort index with padded OKED
 * codes and rounded amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ERespondentN.Data;
using ERespondentN.XML;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERespondentN.Tests
{
    /// <summary>
    /// The assembly attribute above stops parallel runs, because every test class here writes the
    /// same static Helper lists and settings.
    /// </summary>
    public class ReportXmlTests
    {
        [Fact]
        public void ReportXmlCarriesHeaderAndOneRowPerSectionRecordInOrder()
        {
            // The lists are static and may still hold ids from another test; emptying them means
            // no record here counts as a total.
            Helper.Id9001 = new List<int>();
            Helper.Id9010 = new List<int>();
            Helper.Id9100 = new List<int>();
            Helper.Id7000 = new List<int>();
            Helper.IdProductsPercent = new List<int>();
            var unit = new DirUnit { IdUnit = 1, CodeUnit = "0001" };
            var coal = new DirProduct { IdProduct = 1, CodeProduct = "100", NameProduct = "Уголь", DirUnit = unit };
            var heat = new DirProduct { IdProduct = 2, CodeProduct = "200", NameProduct = "Тепло", DirUnit = unit };
            // The spaces around the OKPO show the difference between CODE, which is trimmed, and
            // OKPO, which is copied as given.
            var ent = new DirEnt { CodeEnt = "ОАО", NameEnt = "Завод", OKPO = " 100015000 ", UNP = "190000001" };
            var version = new ReportVersion
            {
                Report = new Report { DirEnt = ent, Year = 2026, Quarter = 3 },
                CommentFIO = "Иванов", CommentPhoneNumber = "123", CommentEmail = "a@b.by"
            };
            // The records are added out of order, so the expected order can only come from
            // sorting.
            version.Sections.Add(new Sections { SectionNumber = 2, SortIndex = 1, IdProduct = 2, DirProduct = heat, Oked = "35", Produced = 10, ConsumedTotalFact = 3 });
            version.Sections.Add(new Sections { SectionNumber = 1, SortIndex = 2, IdProduct = 1, DirProduct = coal, Oked = "123", Produced = 200, ConsumedQuota = 12.345m, ConsumedTotalFact = 2.5m, Comment = "к" });
            version.Sections.Add(new Sections { SectionNumber = 1, SortIndex = 1, IdProduct = 1, DirProduct = coal, Oked = "12345", Produced = 1.005m });

            var xml = new XmlHelper(version).GetXmlReport();

            var header = xml.Element("REPORT").Element("DESCRIPTION_REPORT");
            Assert.Equal("100015000", (string)header.Attribute("CODE"));
            Assert.Equal(" 100015000 ", (string)header.Attribute("OKPO"));
            Assert.Equal("Завод", (string)header.Attribute("NO"));
            Assert.Equal("2026", (string)header.Attribute("YEAR"));
            Assert.Equal("3", (string)header.Attribute("QUARTER"));
            Assert.Equal("1", (string)header.Attribute("PHASE"));
            Assert.Equal("Иванов", (string)header.Attribute("FIO"));
            var rows = xml.Descendants("row").ToList();
            Assert.Equal(new[] { "1/1", "1/2", "2/1" }, rows.Select(r => r.Attribute("SectionNumber").Value + "/" + r.Attribute("SortIndex").Value));
            Assert.Equal("12345", rows[0].Attribute("OKED").Value);
            // 1.005 becomes "1.01": amounts are cut to two decimals with the midpoint rounded up.
            Assert.Equal("1.01", rows[0].Attribute("Produced").Value);
            Assert.Equal("00123", rows[1].Attribute("OKED").Value);
            Assert.Equal("12.35", rows[1].Attribute("ConsumedQ").Value);
            // "12.50" matches 2.5 × 1000 / 200, the fact per unit, and "2.47" below matches 12.345
            // × 200 / 1000 = 2.469.
            Assert.Equal("12.50", rows[1].Attribute("ConsumedF").Value);
            Assert.Equal("2.47", rows[1].Attribute("ConsumedQT").Value);
            // The fact total is written as entered, without padding to two decimals.
            Assert.Equal("2.5", rows[1].Attribute("ConsumedFT").Value);
            Assert.Equal("к", rows[1].Attribute("Comment").Value);
            Assert.Equal("00035", rows[2].Attribute("OKED").Value);
        }
    }
}
