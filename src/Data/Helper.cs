/*
 * Holds the application's shared data context and the static helpers built around it. InitData
 * points the Entity Framework container at the configured SQLite database and loads the reports,
 * tickets, directories and sections into memory. SetId9Xxx then caches the ids of the active
 * special products. Creating or cloning a report version goes through the same context, adds total
 * rows for codes 9001, 9010 and 9100 in each of the three sections, and saves. Most later queries
 * read Conn's Local collections and the cached id lists, so LoadData must have succeeded before
 * they run. The other helpers compute consumption totals, validate a version before sending, give
 * grid button states and sort order, and map table and column names.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;
using ERespondentN.Forms;
using ERespondentN.Properties;

namespace ERespondentN.Data
{
    public static class Helper
    {
        /// <summary>
        /// Product codes of the special rows. Get9xxxSortIndex also parses three of them into the
        /// sort indices 9001, 9010 and 9100, which places those rows after the ordinary rows
        /// numbered from 1.
        /// </summary>
        internal const string S9001 = "9001";
        internal const string S9010 = "9010";
        internal const string S9100 = "9100";
        internal const string S7000 = "7000";

        /// <summary>
        /// Width that GetNormalizedOked pads an OKED code to with leading zeros.
        /// </summary>
        public static int OkedLength = 5;

        /// <summary>
        /// Single context shared by every helper here. It is created in InitData, and its Local
        /// collections serve as the in-memory data most methods query.
        /// </summary>
        public static ERespondentNModelContainer Conn { get; set; }

        /// <summary>
        /// Section numbers 1 to 3. ResetSortOrder walks exactly this range, and
        /// AddSectionTotalIfNotExists uses them to choose which product flag (IsFuel, IsHeat or
        /// IsElectro) a total product must have.
        /// </summary>
        public static int Section1Fuel { get; } = 1;
        public static int Section2Heat { get; } = 2;
        public static int Section3Electro { get; } = 3;

        internal const string HeaderConsumedOne = "Израсходовано на единицу продукции (работы, услуги) за отчетный период,";
        internal const string HeaderConsumedTotal = "Израсходовано на всю произведенную продукцию (работу, услугу) за отчетный период,";

        /// <summary>
        /// Raw SQL run by CreateDatabaseInfoIfNotExists when the DatabaseInfo table cannot be
        /// loaded. The primary key is added by a separate command straight after it.
        /// </summary>
        private const string CreateDbInfoCommand =
            @"CREATE TABLE [DatabaseInfo] (
                    [IdDatabaseInfo] int IDENTITY(1,1) NOT NULL,
                    [Version] nvarchar(4000)  NOT NULL,
                    [Reserved] nvarchar(4000)  NULL)";

        private const string AddPrimaryKeyDbInfoCommand = @"ALTER TABLE [DatabaseInfo]
                    ADD CONSTRAINT [PK_DatabaseInfo]
                    PRIMARY KEY ([IdDatabaseInfo])";

        /// <summary>
        /// Единица измерения в процентах
        /// </summary>
        internal static List<string> CodeUnitPercent { get; set; } = new List<string> { "%", "% (включая покупную)" };

        /// <summary>
        /// Prefixes that GetColumnNameByTableName and GetTableNameByIdName put on or strip from
        /// table names.
        /// </summary>
        public static string IdStartsWith = "Id";
        public static string CodeStartsWith = "Code";
        public static string NameStartsWith = "Name";
        public static string DirStartsWith = "Dir";

        /// <summary>
        /// Единица измерения без ОКЭД
        /// </summary>
        internal static List<string> CodeUnitNoOked { get; set; } = new List<string> { "0020", "0021", "0024", "0025", "0026", "0027", "0030", "0031" };

        /// <summary>
        /// IdProduct продукций в процентах
        /// </summary>
        internal static List<int> IdProductsPercent { get; set; }

        /// <summary>
        /// Set to true only while SaveChanges is inside its call to Conn.SaveChanges. The finally
        /// block resets it even when saving throws.
        /// </summary>
        public static bool IsSaving = false;

        /// <summary>
        /// Phase for quarter 4, it is also the phase for year report
        /// </summary>
        public static int IsYearReportPhase = 4;

        /// <summary>
        /// Ids of active products (DateEnd null) with each special code, rebuilt by SetId9Xxx. The
        /// Is* checks, sort indices, totals and validation all read these lists, so they stay unset
        /// until LoadData has run.
        /// </summary>
        public static List<int> Id9001 { get; set; }
        public static List<int> Id9010 { get; set; }
        public static List<int> Id9100 { get; set; }
        public static List<int> Id7000 { get; set; }
        /// <summary>
        /// Id of DirProduct that shouldn't have any OKED associated
        /// </summary>
        public static List<int> IdNoOked { get; set; }

        /// <summary>
        /// Fills the column caption table before any member of the class is first used.
        /// </summary>
        static Helper()
        {
            InitColumnsNames();
        }

        /// <summary>
        /// Table name to (column name to caption) map. Static field initializers run before the
        /// static constructor body, so this dictionary already exists when InitColumnsNames fills
        /// it.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> tablesColumnNames = new Dictionary<string, Dictionary<string, string>>();

        private static void InitColumnsNames()
        {
            tablesColumnNames.Add("DirEnt", new Dictionary<string, string>
            {
                { "IdEnt", "Ид. предриятия" },
                { "CodeEnt", "Сокр. наим. предприятия" },
                { "NameEnt", "Название предприятия" },
                { "OKPO", "ОКПО" },
                { "UNP", "УНП" }
            });
            tablesColumnNames.Add("DirUnit", new Dictionary<string, string>
            {
                { "IdUnit", "Ид. ед. измерения" },
                { "CodeUnit", "Код ед. измерения" },
                { "NameUnit", "Название ед. измерения" }
            });
            tablesColumnNames.Add("DirProduct", new Dictionary<string, string>
            {
                { "IdProduct", "Ид. продукции" },
                { "CodeProduct", "Код продукции" },
                { "NameProduct", "Наименование продукции" },
                { "IsFuel", "Топливо" },
                { "IsHeat", "Тепловая" },
                { "IsElectro", "Электрическая" },
                { "IdUnit", "Код ед. измерения" },
                { "DateStart", "Дата начала" },
                { "DateEnd", "Дата окончания" }
            });
        }

        /// <summary>
        /// Get default connection string from App.config
        /// </summary>
        public static bool InitData()
        {
            // The configured string is in Entity Framework format. Only its provider part, the
            // plain SQLite connection string, is put on the context's underlying connection.
            var conStr = ConfigurationManager.ConnectionStrings[nameof(ERespondentNModelContainer)].ConnectionString;
            Conn = new ERespondentNModelContainer();
            var csb = new EntityConnectionStringBuilder(conStr);
            Conn.Database.Connection.ConnectionString = csb.ProviderConnectionString;

            // Returns LoadData's result, so false means the load failed and was logged.
            return LoadData();
        }

        /// <summary>
        /// Creates the tables from the shipped schema when the database file holds none, as a new
        /// file does.
        /// </summary>
        public static void CreateDatabaseIfNotExists()
        {
            var conStr = ConfigurationManager.ConnectionStrings[nameof(ERespondentNModelContainer)].ConnectionString;
            using (var connection = new SQLiteConnection(new EntityConnectionStringBuilder(conStr).ProviderConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
                // A file holding even one table is left as it is, so the script only ever runs on
                // a database without tables.
                if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                    return;
                // The whole schema script is read from Data\ERespondentN.sql under the application
                // folder and sent as a single command.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ERespondentN.sql"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Address of a service of the receiving centre, from the server and port settings.
        /// </summary>
        public static Uri GetServiceUri(string serviceName)
        {
            // Builds a plain http address from the server and port settings, with the service name
            // as the path.
            return new Uri($"http://{Settings.Default.ServerRCAddress}:{Settings.Default.ServerRCPort}/{serviceName}");
        }

        public static bool LoadData()
        {
            try
            {
                // Loading these sets fills Conn's Local collections, which most of the helpers
                // query instead of the database. DirProduct and DirUnit must be loaded before
                // SetId9Xxx, since it reads both.
                Conn.Report.Load();
                Conn.ReportVersion.Load();
                Conn.Ticket.Load();
                Conn.DirEnt.Load();
                Conn.DirProduct.Load();
                Conn.DirUnit.Load();
                Conn.Sections.Load();
                SetId9Xxx();

                return true;
            }
            catch(Exception ex)
            {
                // Any failure while loading is logged with its inner exception and stack trace and
                // turned into a false result.
                MainWindow._logger.Error($"{ex.InnerException}\n{ex.StackTrace}");
            }

            return false;
        }

        /// <summary>
        /// Treats any exception from loading DatabaseInfo as a missing table. It then creates the
        /// table and its key, and seeds one row with Version "1", so GetDatabaseVersion returns 1
        /// on a database that lacked the table.
        /// </summary>
        internal static void CreateDatabaseInfoIfNotExists()
        {
            try
            {
                Conn.DatabaseInfo.Load();
            }
            catch
            {
                Conn.Database.ExecuteSqlCommand(CreateDbInfoCommand);
                Conn.Database.ExecuteSqlCommand(AddPrimaryKeyDbInfoCommand);
                Conn.DatabaseInfo.Load();
                var info = new DatabaseInfo
                {
                    Version = "1"
                };
                Conn.DatabaseInfo.Add(info);
                Conn.SaveChanges();
            }
        }

        /// <summary>
        /// Runs raw SQL through the shared context's database connection.
        /// </summary>
        public static void ExecuteSqlCommand(string command)
        {
            Conn.Database.ExecuteSqlCommand(command);
        }

        /// <summary>
        /// Returns the caption for a column of DirEnt, DirUnit or DirProduct, and an empty string
        /// when the stored caption is null or empty.
        /// </summary>
        public static string GetColumnDisplayName(string tableName, string columnName)
        {
            var res = string.Empty;
            if (tablesColumnNames[tableName] != null)
            {
                res = tablesColumnNames[tableName][columnName];
            }

            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies a report version and its sections into a new, unapproved and editable version,
        /// optionally under a new Report. The sort order is compacted and saved first, so the copy
        /// reads the renumbered indices from the database.
        /// </summary>
        public static ReportVersion CloneReportVersion(this ReportVersion source, Report reportSource = null, ReportDetailsData reportDetailsData = null)
        {
            ResetSortOrder(source);
            Conn.SaveChanges();
            // AsNoTracking returns an untracked graph. Adding it to the context later marks the
            // version and its included sections as added rather than modified.
            var result = Conn.ReportVersion.AsNoTracking().Include(x => x.Sections).FirstOrDefault(x => x.IdReportVersion == source.IdReportVersion);

            if (result == null)
                return null;

            // With reportSource given, the copy goes under a new Report. Its fields come from
            // reportDetailsData when that is supplied, or else from reportSource's current values.
            // The report is saved first so that its IdReport can be set on the copy.
            if (reportSource != null)
            {
                var report = new Report();

                if (reportDetailsData != null)
                {
                    report.IdEnt = reportDetailsData.IdEnt;
                    report.Year = (short)reportDetailsData.Year;
                    report.Quarter = (short)reportDetailsData.Quarter;
                    report.IsYearReport = reportDetailsData.IsYearReport;
                }
                else
                {
                    Conn.Entry(report).CurrentValues.SetValues(Conn.Entry(reportSource).CurrentValues);
                }

                Conn.Report.Local.Add(report);
                Conn.SaveChanges();
                result.IdReport = report.IdReport;
            }

            // The copy gets the current time as both creation and edit date, and loses the
            // approved, verified and read-only flags of the source.
            SetReportVersionCurrentDateTime(result);
            result.IsApproved = false;
            result.IsVerified = false;
            result.IsReadonly = false;

            Conn.ReportVersion.Local.Add(result);
            Conn.SaveChanges();

            // Runs after the copy is saved. It adds any total rows missing from the copy and moves
            // rows off archived products before the final save.
            AddNewSectionsTotals(result);
            FixArchivedProducts(result);

            Conn.SaveChanges();

            return result;
        }

        /// <summary>
        /// Adds the nine total rows, one for each of codes 9001, 9100 and 9010 in each of the three
        /// sections, leaving out those that are already present.
        /// </summary>
        public static void AddNewSectionsTotals(this ReportVersion reportVersion)
        {
            AddSectionTotalIfNotExists(reportVersion, S9001, Section1Fuel);
            AddSectionTotalIfNotExists(reportVersion, S9001, Section2Heat);
            AddSectionTotalIfNotExists(reportVersion, S9001, Section3Electro);
            AddSectionTotalIfNotExists(reportVersion, S9100, Section1Fuel);
            AddSectionTotalIfNotExists(reportVersion, S9100, Section2Heat);
            AddSectionTotalIfNotExists(reportVersion, S9100, Section3Electro);
            AddSectionTotalIfNotExists(reportVersion, S9010, Section1Fuel);
            AddSectionTotalIfNotExists(reportVersion, S9010, Section2Heat);
            AddSectionTotalIfNotExists(reportVersion, S9010, Section3Electro);
        }

        public static void AddSectionTotalIfNotExists(ReportVersion reportVersion, string codeProduct, int sectionNumber)
        {
            // Picks the first active product with the code whose flag matches the section. Section
            // 1 checks IsFuel, section 2 IsHeat, and any other number IsElectro. With no such
            // product, nothing is added.
            var idProductTotal = Conn.DirProduct.Local.FirstOrDefault(p => p.CodeProduct == codeProduct && p.DateEnd == null &&
                (sectionNumber == Section1Fuel ? p.IsFuel : sectionNumber == Section2Heat ? p.IsHeat : p.IsElectro))
                ?.IdProduct;

            if (idProductTotal == null)
                return;

            var section = reportVersion.Sections.FirstOrDefault(s => s.IdProduct == idProductTotal && s.SectionNumber == sectionNumber);

            if (section != null)
                return;

            // The new total row's SortIndex comes from Get9xxxSortIndex, so a 9010 row in section
            // 2 gets 9010 and sorts after the ordinary rows.
            section = new Sections
            {
                IdReportVersion = reportVersion.IdReportVersion,
                SectionNumber = sectionNumber,
                IdProduct = (int)idProductTotal,
                SortIndex = Get9xxxSortIndex((int)idProductTotal)
            };

            reportVersion.Sections.Add(section);
        }

        /// <summary>
        /// Fix products that were set as archived after some of reports were created
        /// </summary>
        public static void FixArchivedProducts(ReportVersion reportVersion)
        {
            // Versions with a successful ticket keep their archived products unchanged.
            if (IsReceived(reportVersion))
            {
                return;
            }

            // ToList takes a snapshot first, because the loop may remove sections from the Local
            // collection, and changing a collection while enumerating it throws. Each row on a
            // product with a DateEnd moves to the active product with the same code. Rows whose
            // code has no active product are removed.
            foreach (var section in Conn.Sections.Local.Where(s => s.DirProduct.DateEnd != null && s.IdReportVersion == reportVersion.IdReportVersion).ToList())
            {
                var newDirProduct = Conn.DirProduct.Local.FirstOrDefault(p => p.CodeProduct == section.DirProduct.CodeProduct && p.DateEnd == null);
                if (newDirProduct == null)
                {
                    Conn.Sections.Local.Remove(section);
                    continue;
                }
                section.IdProduct = newDirProduct.IdProduct;
            }
            Conn.SaveChanges();
        }

        /// <summary>
        /// Check if any report version has tickets that are success
        /// </summary>
        public static bool IsReceived(ReportVersion rv)
        {
            // True when at least one ticket of the version is marked successful.
            return rv.Tickets.Any(t => t.IsSuccess);
        }

        /// <summary>
        /// Creates a version with default contact fields from the settings and adds it to the
        /// report. The first save lets any store-generated IdReportVersion be set before
        /// AddSectionTotalIfNotExists copies it into each new total row.
        /// </summary>
        public static ReportVersion AddNewReportVersion(this Report report)
        {
            var newReportVersion = new ReportVersion
            {
                IdReport = report.IdReport
            };

            SetDefaultReportVersionValues(newReportVersion);

            report.ReportVersions.Add(newReportVersion);
            Conn.SaveChanges();

            AddNewSectionsTotals(newReportVersion);
            Conn.SaveChanges();
            return newReportVersion;
        }

        /// <summary>
        /// Add new Report
        /// </summary>
        /// <returns>Null if some dir is empty</returns>
        public static ReportVersion AddNewReport()
        {
            // Pending edits are saved before the new report is built.
            Conn.SaveChanges();

            var report = new Report();
            // Null comes back if any directory is empty (an error box is shown) or if the details
            // dialog is cancelled. In both cases nothing is added to the context.
            if (!SetDefaultReportValues(report))
            {
                return null;
            }

            Conn.Report.Add(report);
            Conn.SaveChanges();

            return AddNewReportVersion(report);
        }

        private static bool SetDefaultReportValues(Report report)
        {
            if (!CheckDirs(out var errors))
            {
                MessageBox.Show(errors, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            var reportDetailsData = GetReportDetailsData();

            if (reportDetailsData == null)
            {
                return false;
            }

            report.IdEnt = reportDetailsData.IdEnt;
            report.Year = (short)reportDetailsData.Year;
            report.Quarter = (short)reportDetailsData.Quarter;
            report.IsYearReport = reportDetailsData.IsYearReport;
            return true;
        }

        public static ReportDetailsData GetReportDetailsData(int idEnt = 0)
        {
            // Shows the details editor as a modal dialog owned by the main window. Only an
            // explicit false result counts as a cancel and yields null.
            var reportDetailsData = new ReportDetailsData(idEnt);
            var reportDetailsDataWindow = new ReportDetailsDataEditor(reportDetailsData) { Owner = Application.Current.MainWindow };
            if (reportDetailsDataWindow.ShowDialog() == false)
            {
                return null;
            }

            return reportDetailsData;
        }

        private static void SetDefaultReportVersionValues(ReportVersion reportVersion)
        {
            SetReportVersionCurrentDateTime(reportVersion);
            reportVersion.IsApproved = false;
            reportVersion.IsVerified = false;
            // Contact fields start from the user's saved settings. ValidateReportVersion later
            // requires all three to be non-blank.
            reportVersion.CommentFIO = Settings.Default.UserFIO;
            reportVersion.CommentPhoneNumber = Settings.Default.UserPhone;
            reportVersion.CommentEmail = Settings.Default.UserMail;
        }

        /// <summary>
        /// Maps a 9001, 9010 or 9100 product id to that number as a sort index, and any other
        /// product to 0, which GetSortIndex treats as an ordinary row.
        /// </summary>
        public static int Get9xxxSortIndex(int idProduct)
        {
            int index;
            if (Id9001.Contains(idProduct))
            {
                index = Convert.ToInt32(S9001);
            }
            else if (Id9010.Contains(idProduct))
            {
                index = Convert.ToInt32(S9010);
            }
            else if (Id9100.Contains(idProduct))
            {
                index = Convert.ToInt32(S9100);
            }
            else
            {
                index = 0;
            }

            return index;
        }

        public static int? GetSortIndex(ReportVersion rv, int sectionNumber, int idProduct)
        {
            int? sortIndex = Get9xxxSortIndex(idProduct);
            // Example: ordinary rows in the section with indices 1, 2 and 5 give Max 5, so the new
            // row gets 6. Total rows are left out, so their 9001 to 9100 indices never raise this
            // number.
            if (sortIndex == 0)
            {
                // A new ordinary row goes after the highest ordinary index in its section. With no
                // ordinary rows, Max gives null and the row is the first.
                sortIndex = rv.Sections.Where(s => s.SectionNumber == sectionNumber && !Id9001.Contains(s.IdProduct) && !Id9010.Contains(s.IdProduct)
                    && !Id9100.Contains(s.IdProduct)).Max(s => (int?)s.SortIndex) + 1;
                sortIndex = sortIndex ?? 1;
            }

            return sortIndex;
        }

        /// <summary>
        /// Renumbers each section's rows 1, 2, 3... in their current sort order, stopping at the
        /// first total row. Example: indices 1, 3, 4, 9001 become 1, 2, 3, and the 9001 row is
        /// untouched.
        /// </summary>
        public static void ResetSortOrder(ReportVersion rv)
        {
            int maxIndex = 1;
            for (int i = 1; i < 4; i++)
            {
                var items = rv.Sections.Where(s => s.SectionNumber == i).OrderBy(s => s.SortIndex);

                foreach (var section in items)
                {
                    // Total rows carry indices of 9001 and up, so they sort last. Breaking here
                    // leaves them, and anything sorted after them, with their indices unchanged.
                    if (Is9001_9100_9010(section))
                    {
                        break;
                    }
                    // Rows already holding the right number are skipped, so only rows whose index
                    // changes get written.
                    if (section?.SortIndex == maxIndex)
                    {
                        maxIndex++;
                        continue;
                    }
                    section.SortIndex = maxIndex;

                    maxIndex++;
                }
                // Numbering restarts at 1 for the next section.
                maxIndex = 1;
            }
        }

        private static bool CheckDirs(out string errors)
        {
            // All three directory checks run, so the message lists every empty directory. Entries
            // after the first are added with a blank line in front.
            errors = string.Empty;
            if (!Conn.DirEnt.Local.Any())
            {
                errors = "Не заполнен справочник предприятий.\nДобавьте запись в справочник.";
            }
            if (!Conn.DirProduct.Local.Any())
            {
                errors += "\n\nНе заполнен справочник продуктов.\nДобавьте записи в справочник.";
            }
            if (!Conn.DirUnit.Local.Any())
            {
                errors += "\n\nНе заполнен справочник единиц измерений.\nДобавьте записи в справочник.";
            }

            return string.IsNullOrEmpty(errors);
        }

        /// <summary>
        /// Must run after DirProduct and DirUnit are loaded. IdProductsPercent follows each
        /// product's unit code, and IdNoOked matches the product's own code against CodeUnitNoOked.
        /// </summary>
        public static void SetId9Xxx()
        {
            Id9001 = Conn.DirProduct.Local.Where(p => p.CodeProduct == S9001 && p.DateEnd == null).Select(p => p.IdProduct).ToList();
            Id9010 = Conn.DirProduct.Local.Where(p => p.CodeProduct == S9010 && p.DateEnd == null).Select(p => p.IdProduct).ToList();
            Id9100 = Conn.DirProduct.Local.Where(p => p.CodeProduct == S9100 && p.DateEnd == null).Select(p => p.IdProduct).ToList();
            Id7000 = Conn.DirProduct.Local.Where(p => p.CodeProduct == S7000 && p.DateEnd == null).Select(p => p.IdProduct).ToList();
            IdProductsPercent = Conn.DirProduct.Local.Where(p => CodeUnitPercent.Contains(p.DirUnit.CodeUnit) && p.DateEnd == null).Select(p => p.IdProduct).ToList();
            IdNoOked = Conn.DirProduct.Local.Where(p => CodeUnitNoOked.Contains(p.CodeProduct) && p.DateEnd == null).Select(p => p.IdProduct).ToList();
        }

        private static void SetReportVersionCurrentDateTime(ReportVersion reportVersion)
        {
            reportVersion.DateCreation = DateTime.Now;
            reportVersion.DateEdit = reportVersion.DateCreation;
        }

        /// <summary>
        /// Example: July gives (7 - 1) / 3 + 1 = 3. Integer division puts months 1 to 3 in quarter
        /// 1.
        /// </summary>
        public static int GetQuarter(this DateTime dt)
        {
            return ((dt.Month - 1) / 3) + 1;
        }

        public static string GetIdColumnNameByTableName(string tableName)
        {
            return GetColumnNameByTableName(IdStartsWith, tableName);
        }

        public static string GetCodeColumnNameByTableName(string tableName)
        {
            return GetColumnNameByTableName(CodeStartsWith, tableName);
        }

        /// <summary>
        /// Strips the three-letter Dir prefix when there is one. Example: Id with DirUnit gives
        /// IdUnit, and Id with Report gives IdReport.
        /// </summary>
        private static string GetColumnNameByTableName(string name, string tableName)
        {
            return name + (!tableName.StartsWith(DirStartsWith) ? tableName : tableName.Remove(0, 3));
        }

        /// <summary>
        /// Saves without asking, and only when the context tracks an added, modified or deleted
        /// entity.
        /// </summary>
        public static void CheckAndSaveChanges()
        {
            if (IsDataChanged())
            {
                SaveChanges(true);
            }
        }

        public static bool SaveChanges(bool isSilent = false)
        {
            // In non-silent mode the user is asked first, and any answer but Yes returns false
            // without saving. In silent mode saving always proceeds. An exception from
            // Conn.SaveChanges propagates to the caller.
            var showConfirm = !isSilent && MessageBox.Show("Сохранить изменения?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            if (!isSilent && !showConfirm)
            {
                return false;
            }

            IsSaving = true;
            try
            {
                Conn.SaveChanges();
                return true;
            }
            finally
            {
                IsSaving = false;
            }
        }
        
        public static bool IsDataChanged()
        {
            // True when the change tracker holds any entity in the Modified, Added or Deleted
            // state.
            return Conn.ChangeTracker.Entries().Count(ent => ent.State == EntityState.Modified) > 0 ||
                   Conn.ChangeTracker.Entries().Count(ent => ent.State == EntityState.Added) > 0 ||
                   Conn.ChangeTracker.Entries().Count(ent => ent.State == EntityState.Deleted) > 0;
        }

        public static bool IsDataRow(int index)
        {
            // False for the grid's invalid-row and new-item-row handles and for one more fixed
            // handle. Every other index counts as a data row.
            return !new List<int> { GridControl.InvalidRowHandle, GridControl.NewItemRowHandle, -999997 }.Contains(index);
        }

        public static string GetTableNameByIdName(string idName, bool isDir)
        {
            // Drops the two-letter Id prefix and adds Dir when isDir is set. Example: IdUnit with
            // isDir gives DirUnit, and without it gives Unit.
            return isDir ? DirStartsWith + idName.Remove(0, 2) : idName.Remove(0, 2);
        }

        /// <summary>
        /// Set Readonly mode for grid
        /// </summary>
        public static void MakeGridReadOnly(GridControl grid)
        {
            // Turns off editing on the view and on each column, keeps only the navigation buttons
            // of the data navigator, and clears the custom cell menu items. The view is assumed to
            // be a TableView.
            grid.View.AllowEditing = false;
            ((TableView)grid.View).EditFormShowMode = EditFormShowMode.InlineHideRow;
            ((TableView)grid.View).DataNavigatorButtons = NavigatorButtonType.Navigation;

            foreach (var grKol in grid.Columns)
            {
                grKol.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                grKol.ReadOnly = true;
            }

            grid.View.RowCellMenuCustomizations.Clear();
        }

        /// <summary>
        /// Validate report version errors if there is any
        /// </summary>
        /// <returns>True if there were no errors</returns>
        public static bool ValidateReportVersion(ReportVersion reportVersion, out string errors)
        {
            errors = string.Empty;
            // The fourth digit from the end of the OKPO must equal the region setting plus one.
            // Example: OKPO 123456789 has 6 in that place, which passes only when ServerRCRegion
            // is 5. Codes shorter than four characters fail on length alone.
            var okpo = reportVersion.Report.DirEnt.OKPO;
            if (okpo.Length < 4)
            {
                errors = "Слишком короткий код ОКПО.";
            }
            else if (okpo.Substring(okpo.Length - 4, 1) != (Settings.Default.ServerRCRegion + 1).ToString())
            {
                errors += "Регион принимающего центра не совпадает с регионом к которому относится предприятие согласно коду ОКПО. (четвёртая цифра с конца в ОКПО - регион)";
            }

            if (reportVersion.Report.IsYearReport && reportVersion.Report.Quarter != 4)
            {
                errors += "\n\nОтправка годового отчета возможна только в период отчётности за четвёртый квартал.";
            }

            // When no active 9010 product is in the directory, validation stops here with the OKPO
            // and year checks above.
            if (Id9010.Count == 0)
            {
                return string.IsNullOrEmpty(errors);
            }

            // Every ordinary row needs an OKED that is not empty and not all zeros. Rows of
            // no-OKED products and the total rows are exempt.
            if (reportVersion.Sections.Any(s =>
                string.IsNullOrEmpty(s.Oked?.TrimStart('0')) && !IdNoOked.Contains(s.IdProduct) && !Id9001.Contains(s.IdProduct) && !Id9010.Contains(s.IdProduct)
                && !Id9100.Contains(s.IdProduct)))
            {
                errors += "\n\nЗаполните все коды ОКЭД.";
            }

            // In each section, the 9010 row, if there is one, must carry a non-blank comment.
            var section1 = reportVersion.Sections.FirstOrDefault(f => f.SectionNumber == Section1Fuel && Id9010.Contains(f.IdProduct));

            if (section1 != null && string.IsNullOrWhiteSpace(section1.Comment))
            {
                errors += "\n\nРаздел 1 \"Топливо\", код строки \"9010\": отсутствует примечание (обязательно для заполнения).";
            }

            var section2 = reportVersion.Sections.FirstOrDefault(f => f.SectionNumber == Section2Heat && Id9010.Contains(f.IdProduct));

            if (section2 != null && string.IsNullOrWhiteSpace(section2.Comment))
            {
                errors += "\nРаздел 2 \"Тепловая энергия\", код строки \"9010\": отсутствует примечание (обязательно для заполнения).";
            }

            var section3 = reportVersion.Sections.FirstOrDefault(f => f.SectionNumber == Section3Electro && Id9010.Contains(f.IdProduct));

            if (section3 != null && string.IsNullOrWhiteSpace(section3.Comment))
            {
                errors += "\nРаздел 3 \"Электрическая энергия\", код строки \"9010\": отсутствует примечание (обязательно для заполнения)";
            }

            if (string.IsNullOrWhiteSpace(reportVersion.CommentFIO))
            {
                errors += "\n\nНе заполнено ФИО лица, отправляющего отчёт.";
            }

            if (string.IsNullOrWhiteSpace(reportVersion.CommentPhoneNumber))
            {
                errors += "\nНе заполнен номер телефона лица, отправляющего отчёт.";
            }

            if (string.IsNullOrWhiteSpace(reportVersion.CommentEmail))
            {
                errors += "\nНе заполнен e-mail лица, отправляющего отчёт.";
            }

            // Every failed check has added text to errors, so an empty string means the version
            // passed.
            return string.IsNullOrEmpty(errors);
        }

        public static bool GetValidateButtonState(ReportVersion reportVersion)
        {
            // Validation stays available until the version is marked verified.
            return !reportVersion.IsVerified;
        }

        public static bool GetApproveButtonState(ReportVersion reportVersion)
        {
            // Approval needs a verified version that has no successful ticket yet. Sending also
            // needs the approval flag.
            return reportVersion.IsVerified && !reportVersion.Tickets.Any(t => t.IsSuccess);
        }

        public static bool GetSendButtonState(ReportVersion reportVersion)
        {
            return reportVersion.IsApproved && GetApproveButtonState(reportVersion);
        }

        /// <summary>
        /// Get 9001 total consumed by section number
        /// </summary>
        public static decimal Get9001ConsumedTotal(int idReportVersion, int sectionNumber, bool isQuota)
        {
            // Sums the section's ordinary rows, leaving out the three total codes. For plan
            // figures each row is rounded to 2 places, away from zero, before summing. Example:
            // quota 12.5 with 300 produced gives 12.5 * 300 / 1000 = 3.75, or 37.5 for a percent
            // product, while 7000 rows add their stored ConsumedTotalQuota.
            var collection = Conn.Sections.Local.Where(f => f.IdReportVersion == idReportVersion && f.SectionNumber == sectionNumber &&
                                                          !Id9001.Contains(f.IdProduct) && !Id9010.Contains(f.IdProduct) && !Id9100.Contains(f.IdProduct));
            if (isQuota)
            {
                return collection.Where(p => !IdProductsPercent.Contains(p.IdProduct) && !Id7000.Contains(p.IdProduct)).Sum(p => Math.Round(p.ConsumedQuota * p.Produced / 1000, 2, MidpointRounding.AwayFromZero))
                                + collection.Where(p => IdProductsPercent.Contains(p.IdProduct)).Sum(p => Math.Round(p.ConsumedQuota * p.Produced / 100, 2, MidpointRounding.AwayFromZero))
                                + collection.Where(p => Id7000.Contains(p.IdProduct)).Sum(p => Math.Round(p.ConsumedTotalQuota, 2, MidpointRounding.AwayFromZero));
            }

            // Fact figures add the stored ConsumedTotalFact of each ordinary row, with no
            // rounding.
            return collection.Sum(p => p.ConsumedTotalFact);
        }

        /// <summary>
        /// Get 9010 total consumed by section number
        /// </summary>
        public static decimal Get9010ConsumedTotal(int idReportVersion, int sectionNumber, bool isQuota)
        {
            // Sums only the section's 9010 rows, taking their stored fact or plan totals.
            var sections = Conn.Sections.Local.Where(f => f.IdReportVersion == idReportVersion && f.SectionNumber == sectionNumber && Id9010.Contains(f.IdProduct));
            if (!sections.Any())
            {
                return 0;
            }

            return !isQuota ? sections.Sum(p => p.ConsumedTotalFact) : sections.Sum(p => p.ConsumedTotalQuota);
        }

        /// <summary>
        /// Get 9100 total consumed by section number
        /// </summary>
        public static decimal Get9100ConsumedTotal(int idReportVersion, int sectionNumber, bool isQuota)
        {
            // The 9100 total is the 9001 total plus the 9010 total of the same section.
            return Get9001ConsumedTotal(idReportVersion, sectionNumber, isQuota) + Get9010ConsumedTotal(idReportVersion, sectionNumber, isQuota);
        }

        /// <summary>
        /// Get 9001 | 9010 | 9100 consumed total by section number 
        /// </summary>
        public static decimal GetConsumedTotal(int idReportVersion, int idProduct, int sectionNumber, bool isQuota)
        {
            // Picks the total rule from the product's special code and returns 0 for any other
            // product.
            if (Id9001.Contains(idProduct))
            {
                return Get9001ConsumedTotal(idReportVersion, sectionNumber, isQuota);
            }
            if (Id9010.Contains(idProduct))
            {
                return Get9010ConsumedTotal(idReportVersion, sectionNumber, isQuota);
            }
            if (Id9100.Contains(idProduct))
            {
                return Get9100ConsumedTotal(idReportVersion, sectionNumber, isQuota);
            }
            return 0;
        }

        /// <summary>
        /// Returns one row's consumption. 9010 and 7000 rows give their stored totals, and 9001 and
        /// 9100 rows are recomputed from the section. For other rows the plan value is quota times
        /// produced over 100 for percent units or over 1000 otherwise, without the rounding
        /// Get9001ConsumedTotal applies.
        /// </summary>
        public static decimal GetConsumed(Sections section, bool isQuota = true)
        {
            if (Is9010(section) || Is7000(section))
            {
                return !isQuota ? section.ConsumedTotalFact : section.ConsumedTotalQuota;
            }

            if (Is9001_9100(section))
            {
                return GetConsumedTotal(section.IdReportVersion, section.IdProduct, section.SectionNumber, isQuota);
            }

            if (IsPercentCodeUnit(section))
            {
                return !isQuota ? section.ConsumedTotalFact : section.ConsumedQuota * section.Produced / 100;
            }

            return !isQuota ? section.ConsumedTotalFact : section.ConsumedQuota * section.Produced / 1000;
        }

        /// <summary>
        /// Consumption per unit. All four special codes give 0, and the plan value is the stored
        /// quota. The fact value reverses GetConsumed: a total of 3.75 over 300 produced gives 3.75
        /// / 300 * 1000 = 12.5.
        /// </summary>
        public static decimal GetConsumedUnit(Sections section, bool isQuota = true)
        {
            if (Is9001_9100_9010_7000(section))
            {
                return 0;
            }
            if (isQuota)
            {
                return section.ConsumedQuota;
            }

            // Zero produced returns 0 here, because decimal division by zero throws.
            if (section.Produced == 0)
            {
                return 0;
            }
            if (IsPercentCodeUnit(section))
            {
                return section.ConsumedTotalFact / section.Produced * 100;
            }
            return section.ConsumedTotalFact / section.Produced * 1000;
        }

        public static bool IsAcceptedByRC(Report report)
        {
            // Searches the loaded tickets for a successful one on any version of the report.
            return Conn.Ticket.Local.FirstOrDefault(t => t.ReportVersion.IdReport == report.IdReport && t.IsSuccess) != null;
        }

        public static bool IsAcceptedByRC(ReportVersion reportVersion)
        {
            return reportVersion.Tickets.FirstOrDefault(t => t.IsSuccess) != null;
        }

        public static string GetCodeUnitById(int idUnit)
        {
            // The id must match a unit in DirUnit.Local, because indexing an empty list throws.
            return Conn.DirUnit.Local.Where(du => du.IdUnit == idUnit).Select(du => du.CodeUnit).ToList()[0];
        }

        #region DatabaseInfo Helpers
        public static int GetDatabaseVersion()
        {
            // Ensures the table exists first. A table with no rows reads as version 0.
            CreateDatabaseInfoIfNotExists();
            var version = Conn.DatabaseInfo.FirstOrDefault()?.Version;
            return version != null ? int.Parse(version) : 0;
        }

        public static void SetDatabaseVersion(int version)
        {
            CreateDatabaseInfoIfNotExists();
            // Overwrites the version on the first DatabaseInfo row and saves at once.
            Conn.DatabaseInfo.FirstOrDefault().Version = version.ToString();
            Conn.SaveChanges();
        }
        #endregion

        #region Id Products validation methods
        /// <summary>
        /// Is product 9010
        /// </summary>
        internal static bool Is9010(int idProduct)
        {
            return Id9010.Contains(idProduct);
        }
        internal static bool Is9010(Sections section)
        {
            return Is9010(section.IdProduct);
        }
        /// <summary>
        /// Is product 9001 or 9100
        /// </summary>
        internal static bool Is9001_9100(int idProduct)
        {
            return Id9001.Contains(idProduct) || Id9100.Contains(idProduct);
        }
        internal static bool Is9001_9100(Sections section)
        {
            return Is9001_9100(section.IdProduct);
        }
        /// <summary>
        /// Is product 9100, 9010 or 9001
        /// </summary>
        internal static bool Is9001_9100_9010(int idProduct)
        {
            return Id9001.Contains(idProduct) || Id9100.Contains(idProduct) || Id9010.Contains(idProduct);
        }
        internal static bool Is9001_9100_9010(Sections section)
        {
            return Is9001_9100_9010(section.IdProduct);
        }
        /// <summary>
        /// Is product 7000
        /// </summary>
        internal static bool Is7000(int idProduct)
        {
            return Id7000.Contains(idProduct);
        }
        internal static bool Is7000(Sections section)
        {
            return Is7000(section.IdProduct);
        }
        /// <summary>
        /// Is product 9001 or 9100 or 9010 or 7000
        /// </summary>
        internal static bool Is9001_9100_9010_7000(int idProduct)
        {
            return Id9001.Contains(idProduct) || Id9100.Contains(idProduct) || Id9010.Contains(idProduct) || Id7000.Contains(idProduct);
        }
        internal static bool Is9001_9100_9010_7000(Sections section)
        {
            return Is9001_9100_9010_7000(section.IdProduct);
        }
        /// <summary>
        /// Is product with percent code unit
        /// </summary>
        internal static bool IsPercentCodeUnit(int idProduct)
        {
            return IdProductsPercent.Contains(idProduct);
        }
        internal static bool IsPercentCodeUnit(Sections section)
        {
            return IsPercentCodeUnit(section.IdProduct);
        }
        /// <summary>
        /// Is product with no OKED associated
        /// </summary>
        internal static bool IsNoOkedCodeUnit(int idProduct)
        {
            // Besides products listed in IdNoOked, all 9001, 9100 and 9010 products count as
            // having no OKED.
            return IdNoOked.Contains(idProduct) || Is9001_9100_9010(idProduct);
        }
        internal static bool IsNoOkedCodeUnit(Sections section)
        {
            return IsNoOkedCodeUnit(section.IdProduct);
        }
        #endregion

        /// <summary>
        /// Get if any of the report versions for specified DirEnt is received
        /// </summary>
        public static bool IsReceivedReportVersionsExists(DirEnt dirEnt)
        {
            // Checks only the loaded tickets, through each ticket's version and report, against
            // the enterprise id.
            return Conn.Ticket.Local.Any(t => t.IsSuccess && t.ReportVersion.Report.IdEnt == dirEnt.IdEnt);
        }

        /// <summary>
        /// Normalize oked according to model's standard
        /// </summary>
        public static string GetNormalizedOked(string oked)
        {
            // Example: 123 becomes 00123. Longer codes are left unchanged, and null gives an empty
            // string.
            return oked?.PadLeft(OkedLength, '0') ?? string.Empty;
        }
    }
}
