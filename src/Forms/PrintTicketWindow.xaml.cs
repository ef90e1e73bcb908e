/*
 * Shows the processing result of one ticket in a printable window. The constructor stores the
 * ticket, and InitializeControls fills the labels from the ticket, its report version, the report
 * and the report's enterprise. The print button prints the window's own visual.
 */
using System;
using System.Windows;
using ERespondentN.Data;
using System.Windows.Controls;

namespace ERespondentN.Forms
{
    /// <summary>
    /// Логика взаимодействия для PrintTicketWindow.xaml
    /// </summary>
    public partial class PrintTicketWindow : Window
    {
        private readonly Ticket _ticket;

        public PrintTicketWindow(Ticket ticket)
        {
            _ticket = ticket;
            InitializeComponent();
            InitializeControls();
        }

        private void InitializeControls()
        {
            var report = _ticket.ReportVersion.Report;

            PrintingDate.Content = GetFormattedDateTime(DateTime.Now);

            // A year report shows only the year. Otherwise the quarter is shown too, so Quarter 3
            // gives "Отчет за 3 квартал … г.".
            Period.Content = report.IsYearReport
                ? $"Годовой отчет за {report.Year} г."
                : $"Отчет за {report.Quarter} квартал {report.Year} г.";

            Name.Text = report.DirEnt.NameEnt;
            Okpo.Content = report.DirEnt.OKPO;
            Unp.Content = report.DirEnt.UNP;
            Date.Content = GetFormattedDateTime(_ticket.DateProcessing);

            // On success, Details becomes the result text and the refusal-cause controls are
            // hidden. Hidden rather than Collapsed keeps the layout unchanged. On failure the
            // result shows a fixed refusal text, and Details goes into the cause box.
            if (_ticket.IsSuccess)
            {
                Result.Content = _ticket.Details;
                RefuseCauseLabel.Visibility = Visibility.Hidden;
                RefuseCause.Visibility = Visibility.Hidden;
            }
            else
            {
                Result.Content = "Отчет НЕ принят в обработку";
                RefuseCause.Text = _ticket.Details;
            }

            UserName.Content = _ticket.ReportVersion.CommentFIO;
        }

        private string GetFormattedDateTime(DateTime dateTime)
        {
            // Both parts use the current culture's short formats, so the output depends on the
            // machine's regional settings.
            return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new PrintDialog();

            var result = printDialog.ShowDialog();

            if (result is true)
            {
                // The button is hidden while the visual is printed so it does not appear on paper,
                // then shown again once PrintVisual returns.
                ButtonPrint.Visibility = Visibility.Hidden;
                printDialog.PrintVisual(this, "Распечатка квитанции");
                ButtonPrint.Visibility = Visibility.Visible;
            }
        }
    }
}
