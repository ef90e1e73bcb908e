/*
 * Dialog that edits the ReportDetailsData object passed in. It loads the object's enterprise,
 * year, quarter and year-report flag into the controls, using the context's locally loaded
 * enterprises as the list. OK writes the values back into that same object and sets DialogResult
 * true, and Cancel sets it false, so the caller reads the object after ShowDialog returns true.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using ERespondentN.Data;

namespace ERespondentN.Forms
{
    /// <summary>
    /// Логика взаимодействия для ReportDetailsDataEditor.xaml
    /// </summary>
    public partial class ReportDetailsDataEditor : ThemedWindow
    {
        private ReportDetailsData _reportDetailsData;

        public ReportDetailsDataEditor(ReportDetailsData reportDetailsData)
        {
            this._reportDetailsData = reportDetailsData;
            InitializeComponent();
            lookUpEditDirEnt.ItemsSource = Helper.Conn.DirEnt.Local;
            // An IdEnt of 0 is treated as no enterprise chosen, and the first enterprise in the
            // list is preselected.
            if (_reportDetailsData.IdEnt == 0)
            {
                lookUpEditDirEnt.SelectedIndex = 0;
            }
            else
            {
                lookUpEditDirEnt.EditValue = _reportDetailsData.IdEnt;
            }

            spinEditYear.Value = _reportDetailsData.Year;
            spinEditQuarter.Value = _reportDetailsData.Quarter;
            checkEditIsYearReport.IsChecked = _reportDetailsData.IsYearReport;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // With no enterprise selected, the dialog stays open and nothing is written back.
            if (lookUpEditDirEnt.EditValue == null)
            {
                e.Handled = true;
                return;
            }

            _reportDetailsData.IdEnt = Convert.ToInt32(lookUpEditDirEnt.EditValue);
            // The spin values are cast to int, so any fractional part is truncated.
            _reportDetailsData.Year = (int)spinEditYear.Value;
            _reportDetailsData.Quarter = (int)spinEditQuarter.Value;
            _reportDetailsData.IsYearReport = checkEditIsYearReport.IsChecked == true;
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
