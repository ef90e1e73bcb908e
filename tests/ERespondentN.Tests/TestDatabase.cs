using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using ERespondentN.Data;

namespace ERespondentN.Tests
{
    /// <summary>
    /// A fresh database in its own folder, created from the shipped schema through the shipped
    /// config, opened as Helper.InitData opens it. Helper.LoadData names the main window in its
    /// error branch and cannot run without WPF, so its loads are repeated here.
    /// </summary>
    internal static class TestDatabase
    {
        public static void Open()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ERespondentN.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            Helper.CreateDatabaseIfNotExists();
            Reopen();
        }

        /// <summary>
        /// A new context on the same database, so that what a test reads was saved.
        /// </summary>
        public static void Reopen()
        {
            var conStr = ConfigurationManager.ConnectionStrings[nameof(ERespondentNModelContainer)].ConnectionString;
            Helper.Conn = new ERespondentNModelContainer();
            Helper.Conn.Database.Connection.ConnectionString = new EntityConnectionStringBuilder(conStr).ProviderConnectionString;
            Helper.Conn.Report.Load();
            Helper.Conn.ReportVersion.Load();
            Helper.Conn.Ticket.Load();
            Helper.Conn.DirEnt.Load();
            Helper.Conn.DirProduct.Load();
            Helper.Conn.DirUnit.Load();
            Helper.Conn.Sections.Load();
            Helper.SetId9Xxx();
        }

        public static DirProduct AddProduct(string code, DirUnit unit, bool isFuel = false, bool isHeat = false, bool isElectro = false, DateTime? dateEnd = null)
        {
            var product = new DirProduct { CodeProduct = code, NameProduct = "Продукт " + code, DirUnit = unit, IsFuel = isFuel, IsHeat = isHeat, IsElectro = isElectro, DateEnd = dateEnd };
            Helper.Conn.DirProduct.Add(product);
            Helper.Conn.SaveChanges();
            return product;
        }

        public static Report AddReport(string okpo = "100015000")
        {
            var report = new Report { DirEnt = new DirEnt { CodeEnt = "ОАО", NameEnt = "Завод", OKPO = okpo, UNP = "190000001" }, Year = 2026, Quarter = 3 };
            Helper.Conn.Report.Add(report);
            Helper.Conn.SaveChanges();
            return report;
        }
    }
}
