/*
 * Carries three optional ids: report, report version and ticket.
 */
namespace ERespondentN.Data
{
    public class GridReportState
    {
        /// <summary>
        /// Each id is nullable; null means no value is set.
        /// </summary>
        public int? IdReport { get; set; }
        public int? IdReportVersion { get; set; }
        public int? IdTicket { get; set; }
    }
}
