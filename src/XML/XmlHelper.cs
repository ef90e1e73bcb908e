/*
 * Serializes one ReportVersion into an XElement tree. The root REPOPT_ROOT holds a REPORT element,
 * which has a DESCRIPTION_REPORT element of enterprise and report attributes and a
 * ROW_DATA/SECTIONS list with one row element per section. Sections are ordered by section number,
 * then SortIndex. Numeric values are rounded to two decimals away from zero, using the same Helper
 * consumption calls as the Excel export.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ERespondentN.Data;

namespace ERespondentN.XML
{
    class XmlHelper
    {
        private string _datePatternRU = new CultureInfo("ru-RU").DateTimeFormat.ShortDatePattern;
        /// <summary>
        /// With MidpointRounding.AwayFromZero, 1.125 rounds to 1.13 and -1.125 to -1.13, where the
        /// default to-even rounding would give 1.12.
        /// </summary>
        private const int Decimals = 2;
        private ReportVersion _version;

        public XmlHelper(ReportVersion version)
        {
            _version = version;
        }

        /// <summary>
        /// The section rows are built first and then placed under ROW_DATA/SECTIONS inside REPORT.
        /// </summary>
        public XElement GetXmlReport()
        {
            var xmlSections = new List<XNode>();
            foreach (var section in _version.Sections.OrderBy(s=>s.SectionNumber).ThenBy(col=>col.SortIndex))
            {
                CreateXmlElementsSection(xmlSections, section);
            }

            // CODE and OKPO both come from OKPO; only CODE is trimmed. A year report uses
            // Helper.IsYearReportPhase as PHASE and any other uses 1. SV is the file version of
            // the executing assembly.
            XNode xmlReport = new XElement("REPORT",
                new XElement("DESCRIPTION_REPORT",
                    //При загрузке указывается код отчитывающйося предприятия в базе НК.
                    new XAttribute("CODE", _version.Report.DirEnt.OKPO.Trim()),
                    new XAttribute("NO", _version.Report.DirEnt.NameEnt),
                    new XAttribute("CODE_ENT", _version.Report.DirEnt.CodeEnt),
                    new XAttribute("OKPO", _version.Report.DirEnt.OKPO),
                    new XAttribute("UNP", _version.Report.DirEnt.UNP),
                    new XAttribute("YEAR", _version.Report.Year),
                    new XAttribute("QUARTER", _version.Report.Quarter),
                    new XAttribute("PHASE", _version.Report.IsYearReport ? Helper.IsYearReportPhase : 1),
                    new XAttribute("ISYEAR", _version.Report.IsYearReport),
                    new XAttribute("TYPE", 2),
                    new XAttribute("ISREADONLY", _version.IsReadonly),
                    new XAttribute("FIO", _version.CommentFIO),
                    new XAttribute("PHONE", _version.CommentPhoneNumber),
                    new XAttribute("EMAIL", _version.CommentEmail),
                    new XAttribute("SV", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion)),
                new XElement("ROW_DATA", new XElement("SECTIONS", xmlSections)));

            XElement root = new XElement("REPOPT_ROOT");
            root.Add(xmlReport);
            return root;

        }

        /// <summary>
        /// Appends one row element to the caller's list; the list order is the order the rows
        /// appear in the XML.
        /// </summary>
        private void CreateXmlElementsSection(List<XNode> xmlSection, Sections section)
        {
            // A null SortIndex is written as 0, and a null Comment as an empty string, because
            // XAttribute does not accept a null value.
            xmlSection.Add(new XElement("row", new XAttribute("SectionNumber", section.SectionNumber),
                new XAttribute("SortIndex", section.SortIndex ?? 0),
                new XAttribute("CodeProduct", section.DirProduct.CodeProduct),
                new XAttribute("NameProduct", section.DirProduct.NameProduct),
                new XAttribute("OKED", Helper.GetNormalizedOked(section.Oked)),
                new XAttribute("CodeUnit", section.DirProduct.DirUnit.CodeUnit),
                new XAttribute("Produced", Math.Round(section.Produced, Decimals, MidpointRounding.AwayFromZero)),
                new XAttribute("ConsumedQ", Math.Round(Helper.GetConsumedUnit(section), Decimals, MidpointRounding.AwayFromZero)),
                new XAttribute("ConsumedF", Math.Round(Helper.GetConsumedUnit(section, false), Decimals, MidpointRounding.AwayFromZero)),
                new XAttribute("ConsumedQT", Math.Round(Helper.GetConsumed(section), Decimals, MidpointRounding.AwayFromZero)),
                new XAttribute("ConsumedFT", Math.Round(Helper.GetConsumed(section,false), Decimals, MidpointRounding.AwayFromZero)),
                new XAttribute("Comment", section.Comment ?? string.Empty)));
        }
    }
}
