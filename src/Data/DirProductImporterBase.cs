/*
 * Shared lookups and writes for product imports, working on entities already tracked in memory by
 * the connection's local collections. Units are found by code, or created and saved on the spot.
 * Products are matched by code and unit among open entries, then updated or added, and deletion
 * closes entries by stamping an end date. Every method saves changes before returning.
 */
using ClosedXML.Excel;
using ERespondentN.Forms;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace ERespondentN.Data
{
    internal class DirProductImporterBase
    {
        /// <summary>
        /// Element and attribute names of the update XML, shared by the writer in the spreadsheet
        /// importer and the reader in the XML importer.
        /// </summary>
        protected const string Root = "Root";
        protected const string Database = "Database";
        protected const string DatabaseVersionAttribute = "DbVersion";
        protected const string Products = "Products";
        protected const string Product = "Product";
        protected const string Units = "Units";
        protected const string Unit = "Unit";
        protected const string Sqls = "Sqls";
        protected const string Sql = "Sql";

        protected DirUnit GetDirUnitByCode(string codeUnit)
        {
            // A null code is matched as an empty string, yet a unit created for it keeps null as
            // its code and name.
            var dirUnitLocal = Helper.Conn.DirUnit.Local
                .Where(du => du.CodeUnit == (codeUnit ?? string.Empty));
            DirUnit dirUnit;
            if (!dirUnitLocal.Any())
            {
                dirUnit = new DirUnit { CodeUnit = codeUnit, NameUnit = codeUnit };
                Helper.Conn.DirUnit.Local.Add(dirUnit);
                // Saved at once, so the unit is in the database before callers read its IdUnit.
                Helper.Conn.SaveChanges();
            }
            else
                dirUnit = dirUnitLocal.First();
            return dirUnit;
        }

        protected bool UpdateDirProduct(DirProduct dirProduct)
        {
            var dirProductLocal = Helper.Conn.DirProduct.Local
                .Where(dp => dp.CodeProduct == dirProduct.CodeProduct
                    && dp.IdUnit == dirProduct.IdUnit
                    && !dp.DateEnd.HasValue);
            // Falls back to the incoming code with leading zeros stripped, so "007" finds a stored
            // "7"; a stored "007" is not found from "7".
            if (!dirProductLocal.Any())
                dirProductLocal = Helper.Conn.DirProduct.Local
                    .Where(dp => dp.CodeProduct == dirProduct.CodeProduct.TrimStart(new char[] { '0' })
                        && dp.IdUnit == dirProduct.IdUnit
                        && !dp.DateEnd.HasValue);
            if (!dirProductLocal.Any())
            {
                dirProduct.DateStart = DateTime.Now;
                Helper.Conn.DirProduct.Local.Add(dirProduct);
            }
            else
            {
                // On a match only the name and the three flags change; code, unit and start date
                // stay as stored.
                var dirProductLocalFirst = dirProductLocal.FirstOrDefault();
                dirProductLocalFirst.NameProduct = dirProduct.NameProduct;
                dirProductLocalFirst.IsFuel = dirProduct.IsFuel;
                dirProductLocalFirst.IsHeat = dirProduct.IsHeat;
                dirProductLocalFirst.IsElectro = dirProduct.IsElectro;
            }
            Helper.Conn.SaveChanges();
            return true;
        }

        protected bool DeleteProduct(string codeProduct, int idUnit)
        {
            var dirProductLocal = Helper.Conn.DirProduct.Local
                .Where(dp => dp.CodeProduct == codeProduct
                    && dp.IdUnit == idUnit
                    && !dp.DateEnd.HasValue);
            // Closes every open entry for that code and unit by setting DateEnd instead of
            // removing rows, with no leading-zero fallback.
            foreach (var dp in dirProductLocal)
                dp.DateEnd = DateTime.Now;
            Helper.Conn.SaveChanges();
            return true;
        }
    }
}
