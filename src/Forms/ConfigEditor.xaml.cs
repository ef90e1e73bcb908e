/*
 * Edits the application settings in a ribbon window. Every field is bound two-way to
 * Settings.Default, so an edit changes the in-memory settings at once, and the Save button only
 * writes them to disk after the user confirms. On load the window also shows the path of the
 * database file that the data context uses. The browse button lets the user pick an .sdf file, and
 * its path goes into the path box.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Ribbon;
using ERespondentN.Data;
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

        /// <summary>
        /// The region's index plus one is the region digit of the OKPO (see
        /// Helper.ValidateReportVersion), so the order of the list matters.
        /// </summary>
        private void InitData()
        {
            // The binding stores the selected index, not the name, in ServerRCRegion, so choosing
            // Гомельская saves 2.
            regionComboBox.ItemsSource = new[] { "Брестская", "Витебская", "Гомельская", "Гродненская", "г. Минск", "Минская", "Могилевская" };
            BindSetting(regionComboBox, Selector.SelectedIndexProperty, nameof(Settings.ServerRCRegion));
            // Editable text lets the user type an address that is not in the list, and the Text
            // binding writes whatever was typed.
            serverAddressComboBox.IsTextEditable = true;
            BindSetting(serverAddressComboBox, ComboBox.TextProperty, nameof(Settings.ServerRCAddress));
            BindSetting(serverPort, TextEdit.EditValueProperty, nameof(Settings.ServerRCPort));
            BindSetting(serverUpdateAddress, TextEdit.EditValueProperty, nameof(Settings.ServerRCUpdateAddress));
            BindSetting(userFio, TextEdit.EditValueProperty, nameof(Settings.UserFIO));
            BindSetting(userEmail, TextEdit.EditValueProperty, nameof(Settings.UserMail));
            BindSetting(userPhone, TextEdit.EditValueProperty, nameof(Settings.UserPhone));

            // The cast assumes the context runs over SQLite. FileName reports only the currently
            // open database, so the connection is opened just long enough to read the path and
            // then closed again.
            var connection = (SQLiteConnection)Helper.Conn.Database.Connection;
            connection.Open();
            dataBasePath.Text = connection.FileName;
            connection.Close();
        }

        private static void BindSetting(FrameworkElement element, DependencyProperty property, string settingName)
        {
            // With Settings.Default as the source and TwoWay mode, each edit writes straight into
            // the settings singleton. Nothing is persisted until Settings.Default.Save runs.
            element.SetBinding(property, new Binding(settingName) { Source = Settings.Default, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// Proxy mode, address, port, authentication, login and password are bound two-way to
        /// Settings.Default, so they change in memory at once; this only writes them to disk.
        /// </summary>
        private void SaveItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Answering No leaves the edits already made through the bindings in memory; only the
            // disk write is skipped.
            if (MessageBox.Show("Сохранить изменения в настройках?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            Settings.Default.Save();
        }

        private void browseForDatabase_OnClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = ".sdf",
                Filter = "SQL Compact 4.0 database files (.sdf)|*.sdf",
                CheckFileExists = true
            };

            var result = fileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true (the user picked a
            // file) replaces the shown path.
            if (result.HasValue && result.Value)
            {
                dataBasePath.Text = fileDialog.FileName;
            }
        }
    }
}
