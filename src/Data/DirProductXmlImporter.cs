/*
 * Applies an update XML placed next to the program to the local database, and deletes the file
 * once it is done or found out of date. The path is fixed at construction. Import compares the
 * stored version with the highest DbVersion in the file, runs the SQL commands and reloads data.
 * It then renames units and adds, updates or closes products block by block through the base class
 * methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ERespondentN.Forms;

namespace ERespondentN.Data
{
    internal class DirProductXmlImporter : DirProductImporterBase
    {
        private string _updateXmlFileName;
        private bool _isUpdateAvailable;

        public DirProductXmlImporter()
        {
            // The path is the current directory joined with a name from settings, so it depends on
            // the working directory at construction.
            _updateXmlFileName = Path.Combine(Environment.CurrentDirectory, Properties.Settings.Default.DatabaseUpdateXmlFileName);
            // Existence is checked once here, so a file that appears later is not seen by Import
            // on this instance.
            _isUpdateAvailable = File.Exists(_updateXmlFileName);
        }

        private void DeleteUpdateXmlFile()
        {
            File.Delete(_updateXmlFileName);
        }

        private int GetMaxXmlDatabaseVersion(XElement xDocument)
        {
            try
            {
                // A Database element without DbVersion, or a missing Root, raises
                // NullReferenceException and gives 0.
                return xDocument.Elements(Database).Max(db => int.Parse(db.Attribute(DatabaseVersionAttribute).Value));
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns false when there is no file or nothing newer than the current version. The SQL
        /// of every Database block newer than the stored version runs first; then each block's data
        /// is applied in document order and the stored version is set after it, so a failure
        /// part-way keeps the blocks already done, and a retry runs the SQL of the rest again.
        /// </summary>
        public bool Import(bool isSilent = true)
        {
            if (!_isUpdateAvailable)
                return false;
            XElement xDocumentRoot = XDocument.Load(_updateXmlFileName).Element(Root);
            int dataBaseVersion = Helper.GetDatabaseVersion();
            int maxXmlDataBaseVersion = GetMaxXmlDatabaseVersion(xDocumentRoot);
            // For example, a stored version of 1 against a file whose highest block is 3 goes
            // ahead; a stored version of 3 or more deletes the file as already applied.
            if (dataBaseVersion >= maxXmlDataBaseVersion)
            {
                DeleteUpdateXmlFile();
                return false;
            }
            // сначала будут выполнены sql-запросы для всех database
            foreach (var database in xDocumentRoot.Elements(Database).Where(db => int.Parse(db.Attribute(DatabaseVersionAttribute).Value) > dataBaseVersion))
            {
                if (database.Element(Sqls) != null)
                    foreach (var sql in database.Element(Sqls).Elements(Sql))
                        Helper.ExecuteSqlCommand(sql.Attribute("Command").Value);
            }
            // и только потом данные подгружены будут
            Helper.LoadData();
            // теперь данные изменяются
            foreach (var database in xDocumentRoot.Elements(Database).Where(db => int.Parse(db.Attribute(DatabaseVersionAttribute).Value) > dataBaseVersion))
            {
                if (database.Element(Units) != null)
                {
                    foreach (var unit in database.Element(Units).Elements(Unit))
                    {
                        // The unit is found by its old code, or created with it, then renamed; a
                        // blank new name falls back to the new code.
                        var du = GetDirUnitByCode(unit.Attribute("CodeUnitOld").Value);
                        du.CodeUnit = unit.Attribute("CodeUnitNew").Value;
                        var nameUnit = unit.Attribute("NameUnitNew").Value;
                        du.NameUnit = string.IsNullOrWhiteSpace(nameUnit) ? du.CodeUnit : nameUnit;
                    }
                    Helper.Conn.SaveChanges();
                }
                if (database.Element(Products) != null)
                {
                    foreach (var product in database.Element(Products).Elements(Product))
                    {
                        var du = GetDirUnitByCode(product.Attribute("CodeUnit").Value);
                        // Deletion uses the code exactly as written, with none of the leading-zero
                        // fallback that updates get.
                        if (bool.Parse(product.Attribute("IsToDelete").Value))
                        {
                            DeleteProduct(product.Attribute("CodeProduct").Value, du.IdUnit);
                        }
                        else
                        {
                            DirProduct dp = new DirProduct
                            {
                                CodeProduct = product.Attribute("CodeProduct").Value,
                                NameProduct = product.Attribute("NameProduct").Value,
                                IsFuel = bool.Parse(product.Attribute("IsFuel").Value),
                                IsHeat = bool.Parse(product.Attribute("IsHeat").Value),
                                IsElectro = bool.Parse(product.Attribute("IsElectro").Value),
                                IdUnit = du.IdUnit
                            };
                            UpdateDirProduct(dp);
                        }
                    }
                }
                // Blocks 2 and 3 over a stored version of 1 set the version to 2, then to 3.
                Helper.SetDatabaseVersion(int.Parse(database.Attribute(DatabaseVersionAttribute).Value));
            }
            if (!isSilent)
                MessageBox.Show(
                    $"Импорт из файла\n[{_updateXmlFileName}]\nзавершен успешно"
                    , "Успех"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Information);
            // Reached only when every block went through; an exception leaves the file in place
            // for the next run.
            DeleteUpdateXmlFile();
            return true;
        }
    }
}
