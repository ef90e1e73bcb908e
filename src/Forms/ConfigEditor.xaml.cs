using System.Windows;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Ribbon;
using ERespondentN.Properties;
using Microsoft.Win32;

namespace ERespondentN.Forms
{
    /// <summary>
    /// Логика взаимодействия для ConfigEditor.xaml
    /// </summary>
    public partial class ConfigEditor : DXRibbonWindow
    {
        public ConfigEditor()
        {
            InitializeComponent();
            InitData();
        }

        private void InitData()
        {
            
        }

        /// <summary>
        /// Proxy mode, address, port and authentication are bound two-way to Settings.Default, so
        /// they change in memory at once; this only writes them to disk.
        /// </summary>
        private void SaveItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (MessageBox.Show("Сохранить изменения в настройках?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Only puts the chosen path into the text box; the path is not written to any setting
        /// here.
        /// </summary>
        private void browseForDatabase_OnClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = ".sdf",
                Filter = "SQL Compact 4.0 database files (.sdf)|*.sdf",
                CheckFileExists = true
            };

            var result = fileDialog.ShowDialog();

            if (result.HasValue && result.Value)
            {
                dataBasePath.Text = fileDialog.FileName;
            }
        }
    }
}
