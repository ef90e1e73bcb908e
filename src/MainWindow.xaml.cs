/*
 * Three linked grids run over the context's local collections: versions are filtered to the
 * focused report, and tickets to the focused version. Each command that changes data saves through
 * Helper and then calls RefreshGrids with a GridReportState of row ids, so focus returns to the
 * same rows after the collections change. UpdateButtons enables the commands from the focused rows
 * and runs after every focus change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cryptos;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Ribbon;
using ERespondentN.Data;
using ERespondentN.Forms;
using ERespondentN.Properties;
using ERespondentN.Send;
using NLog;

namespace ERespondentN
{
    /// <summary>
    /// Reports, the versions of the focused report and the tickets of the focused version, with
    /// every command of the program.
    /// </summary>
    public partial class MainWindow : DXRibbonWindow
    {
        /// <summary>
        /// The logger is public and static because App writes unhandled-exception and send errors
        /// through it.
        /// </summary>
        public static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public MainWindow()
        {
            InitializeComponent();
            // The grids show the Local collections, so they list only entities already loaded in
            // the context and follow adds and removes made there.
            gridReports.ItemsSource = Helper.Conn.Report.Local;
            gridVersions.ItemsSource = Helper.Conn.ReportVersion.Local;
            gridTickets.ItemsSource = Helper.Conn.Ticket.Local;
            RefreshGrids(new GridReportState());
        }

        private Report FocusedReport => gridReports.CurrentItem as Report;

        private ReportVersion FocusedVersion => gridVersions.CurrentItem as ReportVersion;

        private Ticket FocusedTicket => gridTickets.CurrentItem as Ticket;

        /// <summary>
        /// Ids are captured rather than entities, so the same rows can be found again after the
        /// grids refresh.
        /// </summary>
        private GridReportState GetState()
        {
            return new GridReportState
            {
                IdReport = FocusedReport?.IdReport,
                IdReportVersion = FocusedVersion?.IdReportVersion,
                IdTicket = FocusedTicket?.IdTicket
            };
        }

        /// <summary>
        /// Refreshes the grids and focuses the rows the state names.
        /// </summary>
        private void RefreshGrids(GridReportState state)
        {
            gridReports.RefreshData();
            // Order matters: the report must be focused before FilterVersions reads it, and the
            // version before FilterTickets does. A null id in the state matches no row and leaves
            // that grid unfocused.
            gridReports.CurrentItem = Helper.Conn.Report.Local.FirstOrDefault(r => r.IdReport == state.IdReport);
            FilterVersions();
            gridVersions.CurrentItem = Helper.Conn.ReportVersion.Local.FirstOrDefault(v => v.IdReportVersion == state.IdReportVersion);
            FilterTickets();
            gridTickets.CurrentItem = Helper.Conn.Ticket.Local.FirstOrDefault(t => t.IdTicket == state.IdTicket);
            UpdateButtons();
        }

        private void FilterVersions()
        {
            // With no focused report the id falls back to 0, giving [IdReport] = 0, so the
            // previous report's versions do not stay listed.
            gridVersions.FixedFilter = CriteriaOperator.Parse($"[IdReport] = {FocusedReport?.IdReport ?? 0}");
        }

        private void FilterTickets()
        {
            gridTickets.FixedFilter = CriteriaOperator.Parse($"[IdReportVersion] = {FocusedVersion?.IdReportVersion ?? 0}");
        }

        private void UpdateButtons()
        {
            var report = FocusedReport;
            var version = FocusedVersion;
            newVersionItem.IsEnabled = report != null;
            copyVersionItem.IsEnabled = version != null;
            copyToNewReportItem.IsEnabled = version != null;
            openVersionItem.IsEnabled = version != null;
            // Validate and approve are both turned off once a version is approved. Sending does
            // not depend on approval here, only on Helper.GetSendButtonState.
            validateItem.IsEnabled = version != null && !version.IsApproved && Helper.GetValidateButtonState(version);
            approveItem.IsEnabled = version != null && !version.IsApproved && Helper.GetApproveButtonState(version);
            sendItem.IsEnabled = version != null && Helper.GetSendButtonState(version);
            printTicketItem.IsEnabled = FocusedTicket != null;
        }

        private void GridReports_OnCurrentItemChanged(object sender, EventArgs e)
        {
            // Tickets are filtered again as well, because the focused version may change when the
            // version filter changes.
            FilterVersions();
            FilterTickets();
            UpdateButtons();
        }

        private void GridVersions_OnCurrentItemChanged(object sender, EventArgs e)
        {
            FilterTickets();
            UpdateButtons();
        }

        private void GridTickets_OnCurrentItemChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void ShowVersion(ReportVersion version)
        {
            // A null version, such as NewVersionItem gives with no focused report, leaves the
            // grids as they are.
            if (version != null)
                RefreshGrids(new GridReportState { IdReport = version.IdReport, IdReportVersion = version.IdReportVersion });
        }

        private void NewReportItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ShowVersion(Helper.AddNewReport());
        }

        private void NewVersionItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ShowVersion(FocusedReport?.AddNewReportVersion());
        }

        private void CopyVersionItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ShowVersion(FocusedVersion?.CloneReportVersion());
        }

        private void CopyToNewReportItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var version = FocusedVersion;
            // The button is enabled only while a version is focused, so version is not checked for
            // null here. A null result from GetReportDetailsData changes nothing.
            var reportDetailsData = Helper.GetReportDetailsData(version.Report.IdEnt);
            if (reportDetailsData != null)
                ShowVersion(version.CloneReportVersion(version.Report, reportDetailsData));
        }

        private void OpenVersionItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Focus is captured before the dialog opens so it can be restored after edits made
            // inside it.
            var state = GetState();
            new ReportDetails(FocusedVersion) { Owner = this }.ShowDialog();
            RefreshGrids(state);
        }

        private void ValidateItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var version = FocusedVersion;
            // The result of the check is stored on the version and saved before the message is
            // shown, whether the check passes or fails.
            version.IsVerified = Helper.ValidateReportVersion(version, out var errors);
            Helper.SaveChanges(true);
            if (version.IsVerified)
                MessageBox.Show(this, "Контроль пройден.", "Контроль", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(this, "Контроль не пройден. Ошибки:\n\n" + errors, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            RefreshGrids(GetState());
        }

        private void ApproveItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var version = FocusedVersion;
            // Once approved, a version stays approved: UpdateButtons disables validate and approve
            // for approved versions.
            version.IsApproved = true;
            version.DateApproval = DateTime.Now;
            Helper.SaveChanges(true);
            RefreshGrids(GetState());
        }

        private void SendItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // The CompileTicket handler saves and then restores focus using the state taken here,
            // before sending.
            var state = GetState();
            new CustomUserProxy().SetProxy();
            var sendReport = new SendReport(Helper.GetServiceUri("ServiceReceive.svc"));
            sendReport.CompileTicket += (s, args) =>
            {
                Helper.SaveChanges(true);
                RefreshGrids(state);
            };
            sendReport.Send(FocusedVersion, new AvCryptMail());
        }

        private void PrintTicketItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            new PrintTicketWindow(FocusedTicket) { Owner = this }.ShowDialog();
        }

        private void ShowDirEditor(string dirName, bool allowEdit)
        {
            var state = GetState();
            new DirEditor(dirName, allowEdit) { Owner = this }.ShowDialog();
            RefreshGrids(state);
        }

        private void DirEntItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ShowDirEditor("DirEnt", true);
        }

        private void DirProductItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Products and units can be edited only when Settings.Default.IsSuperviser is set;
            // enterprises can always be edited.
            ShowDirEditor("DirProduct", Settings.Default.IsSuperviser);
        }

        private void DirUnitItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            ShowDirEditor("DirUnit", Settings.Default.IsSuperviser);
        }

        private void ImportXlsxItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            new DirProductXlsxImporter().Import();
            Helper.SetId9Xxx();
        }

        private void ExportXlsxItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            new DirProductXlsxImporter().ExportCompleteXlsxBasedOnXlsxProducts();
        }

        private void ConvertToXmlItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            new DirProductXlsxImporter().ConvertToXml();
        }

        private void ImportXmlItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Only this command reports that no update file was found; startup calls Import with
            // no arguments and shows nothing.
            if (!new DirProductXmlImporter().Import(false))
                MessageBox.Show(this, "Нет нового файла обновления.", "Обновление", MessageBoxButton.OK, MessageBoxImage.Information);
            Helper.SetId9Xxx();
        }

        private void SettingsItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            new ConfigEditor { Owner = this }.ShowDialog();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // CheckAndSaveChanges runs on every close; the close is not cancelled here.
            Helper.CheckAndSaveChanges();
        }
    }
}
