/*
 * Unhandled exceptions on the UI thread are logged locally, sent to the remote logger service and
 * shown to the user, and the program then keeps running.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using ERespondentN.Data;
using ERespondentN.ServiceRcLogger;

namespace ERespondentN
{
    /// <summary>
    /// Opens the database (creating it from the shipped schema when it is missing), applies a
    /// waiting update file silently, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Closing the main window ends the application, even if other windows are still open.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            Helper.CreateDatabaseIfNotExists();
            // MainWindow binds its grids to Helper.Conn, so it is not created when loading fails.
            if (!Helper.InitData())
            {
                MessageBox.Show("Не удалось открыть базу данных. Подробности в журнале.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            new DirProductXmlImporter().Import();
            // SetId9Xxx runs after every product import, both here and in the main window's import
            // commands.
            Helper.SetId9Xxx();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ERespondentN.MainWindow._logger.Error(e.Exception);
            TrackException(e.Exception);
            MessageBox.Show(e.Exception.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled keeps the application running after the message is
            // shown.
            e.Handled = true;
        }

        /// <summary>
        /// Reports the error to the centre's logger service; a failure to send is only logged.
        /// </summary>
        internal static void TrackException(Exception exception)
        {
            // The logger endpoint gets its binding from
            // ServiceReceiveClient.GetBindingForEndpoint, which picks the binding by this endpoint
            // name.
            var client = new ServiceLoggerClient("wsBind_IServiceLogger", new EndpointAddress(Helper.GetServiceUri("ServiceLogger.svc")));
            try
            {
                client.TrackException(new ClientException
                {
                    Type = exception.GetType().FullName,
                    Message = exception.Message,
                    StackTrace = exception.StackTrace,
                    Source = exception.Source,
                    ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Date = DateTime.Now
                });
                client.Close();
            }
            catch (Exception sendException)
            {
                // Abort is used rather than Close because closing a faulted WCF channel throws.
                // The send error is only logged, so a failed report does not raise a new exception
                // from this handler.
                client.Abort();
                ERespondentN.MainWindow._logger.Error(sendException, "Не удалось отправить ошибку в принимающий центр");
            }
        }
    }
}
