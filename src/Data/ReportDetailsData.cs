/*
 * Picks a default reporting period from the current date. In the first month of a quarter it steps
 * back one quarter, and in January it also steps back one year.
 */
using System;
using System.Linq;

namespace ERespondentN.Data
{
    public class ReportDetailsData
    {
        public int IdEnt;
        public int Year;
        public int Quarter;
        public bool IsYearReport;

        public ReportDetailsData(int idEnt = 0)
        {
            // These are the first months of each quarter. In those months the period still being
            // reported is the previous quarter.
            var lastQuarters = new[] {4, 7, 10, 1};
            IdEnt = idEnt;
            // Example: in January of a given year, Year becomes the previous year.
            Year = DateTime.Now.Month == 1 ? DateTime.Now.Year - 1 : DateTime.Now.Year;
            // In January, GetQuarter gives 1 and minus 1 gives 0, which the next line wraps to 4.
            // Together with the year above, this yields Q4 of the previous year.
            Quarter = lastQuarters.Contains(DateTime.Now.Month) ? Helper.GetQuarter(DateTime.Now) - 1 : Helper.GetQuarter(DateTime.Now);
            if (Quarter == 0)
                Quarter = 4;
            IsYearReport = false;
        }
    }
}
