/*
 * Sends one report version to the receiving-center WCF service on a background worker and turns
 * the reply into a stored ticket. Send builds the message, including the report XML, on the
 * calling thread and starts the worker. The worker's Send_message returns either the service's
 * ticket or, when an exception is caught, a failure ticket carrying the error text after showing a
 * message box. RunWorkerCompleted maps the result to a Data.Ticket, adds it to the version's
 * Tickets and raises CompileTicket. The fields _version, _message and _objAvCrypt are overwritten
 * by each Send, so one instance handles one send at a time.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows.Forms;
using ERespondentN.Data;
using Cryptos;
using ERespondentN.ServiceRC;
using ERespondentN.XML;
using Message = ERespondentN.ServiceRC.Message;
using Ticket = ERespondentN.ServiceRC.Ticket;

namespace ERespondentN.Send
{
    /// <summary>
    /// Deriving from EventArgs lets the instance pass itself as the event argument of
    /// CompileTicket, so handlers can reach Ticket through it.
    /// </summary>
    internal class SendReport : EventArgs
    {
        /// <summary>
        /// Built once from the constructor's URI and reused for every client that Send_message
        /// creates.
        /// </summary>
        EndpointAddress endPoint;

        /// <summary>
        /// Written as IndexForm into every message and copied into every failure ticket.
        /// </summary>
        private readonly int _indexForm = 2;
        private ReportVersion _version;

        private BackgroundWorker _backgroundWorkerSend = new BackgroundWorker();
        private Message _message;
        private Ticket _ticket;
        private AvCryptMail _objAvCrypt;

        public SendReport(Uri uriReceivingCenter)
        {
            endPoint = new EndpointAddress(uriReceivingCenter);
        }

        /// <summary>
        /// Raised after the ticket has been added to the version, and not raised when reading the
        /// worker result fails.
        /// </summary>
        public event EventHandler CompileTicket;

        /// <summary>
        /// The service-side ticket from the last completed send; it stays null until a send
        /// completes.
        /// </summary>
        public Ticket Ticket
        {
            get
            {
                return _ticket;
            }
        }

        protected virtual void OnCompileTicket(EventArgs e)
        {
            EventHandler handler = CompileTicket;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Builds the message and starts the worker; the DoWork and RunWorkerCompleted handlers are
        /// attached once however often Send is called, and RunWorkerAsync throws if the worker is
        /// still busy.
        /// </summary>
        public void Send(ReportVersion version, AvCryptMail obj)
        {
            _version = version;
            // Phase is Helper.IsYearReportPhase for a year report and 1 otherwise. Version is the
            // running assembly's version. BuildReport runs here, before the worker starts, so an
            // error while building the XML reaches the caller of Send.
            _message = new Message
            {
                IdVersion = version.IdReportVersion,
                Code = version.Report.DirEnt.OKPO,
                Year = version.Report.Year,
                Quarter = version.Report.Quarter,
                Phase = version.Report.IsYearReport ? Helper.IsYearReportPhase : 1,
                IndexForm = _indexForm,
                Version = Assembly.GetExecutingAssembly().GetName().Version,
                XmlData = BuildReport(version)
            };

            _objAvCrypt = obj;

            InitializeBackgroundWorker();
            // The instance itself is the worker argument, and DoWork casts it back to call
            // Send_message.
            _backgroundWorkerSend.RunWorkerAsync(this);
        }

        private string BuildReport(ReportVersion reportVersion)
        {
            // XmlHelper builds the XML document from the version, and ToString serializes it into
            // the message's XmlData.
            var xh = new XmlHelper(reportVersion);
            var report = xh.GetXmlReport();
            return report.ToString();
        }

        private Ticket Send_message()
        {
            // The client takes its binding from the configuration named "wsBind_IServiceReceive",
            // with the address overridden by endPoint. A new client per call means a faulted one
            // is never reused.
            var remoteEndpoint = new ServiceReceiveClient("wsBind_IServiceReceive", endPoint);
            Ticket ticket = null;

            try
            {
                // вход на тот случай если завис
                _objAvCrypt.Login();

                // Login and Logout run before the service call, so a failing crypto login ends in
                // the AvCmException branch before anything is sent.
                _objAvCrypt.Logout();
                // A blocking call that runs on the worker thread, so the UI stays responsive while
                // it waits.
                ticket = remoteEndpoint.Send(_message);
            }
            catch (TimeoutException exTimedOut)
            {
                string errDetail =
                    "Тайм-аут запроса во время ожидания ответа. Возможно, сервер временно перегружен или недоступен.";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Each catch builds a ticket with FinalResultAsBoolean false that copies the
                // message's identifiers and uses the current time, so callers store it just like a
                // server reply.
                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (EndpointNotFoundException exEndpointNotFound)
            {
                string errDetail = "Не удалось подключиться к сервису. Удаленный сервер отверг подключение или недоступен.";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (CommunicationObjectFaultedException exFaulted)
            {
                string errDetail = "Удаленный сервер недоступен или коммуникационный объект нельзя использовать для связи, так как он поврежден.";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            // сервер перегружен
            catch (ServerTooBusyException serverTooBusyException)
            {
                string errDetail = "Сервер перегружен и не может обработать запрос. Повторите попытку позже.";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (ProtocolException exProtocol)
            {
                // The exception's own message is appended, so the stored detail keeps the protocol
                // error text.
                string errDetail = "Ошибка связи или несовпадение протоколов передачи данных. " +
                                   "Проверьте настройки прокси. (" + exProtocol.Message + ")";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (CommunicationException exCommunication)
            {
                // This handler only sees communication errors not caught above. The more specific
                // subclasses must come first, because C# rejects a catch that follows a catch of
                // its base type.
                string errDetail =
                    $"Ошибка при получении ответа. Это может быть вызвано тем, что запрос прерван сервером " +
                    $"(возможно, из-за отключения или сбоя службы). {exCommunication.Message} {exCommunication.InnerException}";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (AvCmException exAv)
            {
                // CmErrMessage comes from the crypto library's exception and is both shown and
                // stored in the ticket.
                string errDetail = "Ошибка при работе с электронной подписью. " + exAv.CmErrMessage;

                string errDetail2 = $"Код ошибки: {exAv.CmErrCode}; Сообщение: {exAv.CmErrMessage}";

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            catch (Exception exCommon)
            {
                // The stack trace goes into Detalization, so it ends up saved in the ticket's
                // Details.
                string errDetail = "Критическая ошибка: [" + exCommon.Message + "]\n" + exCommon.StackTrace;

                MessageBox.Show(errDetail, "Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ticket = new Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = errDetail
                };
            }
            finally
            {
                // Runs after success as well as after failure, so the crypto session is always
                // logged out before returning.
                _objAvCrypt?.Logout();

                // A faulted WCF client throws on Close, so it is aborted instead when the state is
                // Faulted.
                if (!remoteEndpoint.State.ToString().Equals("Faulted"))
                {
                    remoteEndpoint.Close();
                }
                else
                {
                    remoteEndpoint.Abort();
                }
            }
            // Either the service's reply or the failure ticket built by the catch that ran.
            return ticket;
        }

        private void InitializeBackgroundWorker()
        {
            // Removing a handler that is not attached does nothing, so on the first call this just
            // prepares a single subscription.
            _backgroundWorkerSend.DoWork -= BackgroundWorkerSend_DoWork;
            _backgroundWorkerSend.DoWork +=
                BackgroundWorkerSend_DoWork;

            _backgroundWorkerSend.RunWorkerCompleted -= BackgroundWorkerSend_RunWorkerCompleted;
            _backgroundWorkerSend.RunWorkerCompleted +=
                BackgroundWorkerSend_RunWorkerCompleted;
        }

        private void BackgroundWorkerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is this same instance, so Send_message reads the _message and
            // _objAvCrypt set by the Send call that started the worker.
            var incomingParams = (SendReport)e.Argument;
            e.Result = incomingParams.Send_message();
        }

        private void BackgroundWorkerSend_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result throws, and the catch below shows the error
                // without raising CompileTicket.
                _ticket = (Ticket)e.Result;

                // Maps the service ticket onto the local entity: ReceiveDate becomes
                // DateProcessing, Detalization becomes Details, and FinalResultAsBoolean becomes
                // IsSuccess.
                var ticket = new Data.Ticket();
                ticket.ReportVersion = _version;

                ticket.IdReportVersion = _version.IdReportVersion;
                ticket.DateProcessing = _ticket.ReceiveDate;
                ticket.Details = _ticket.Detalization;
                ticket.IsSuccess = _ticket.FinalResultAsBoolean;

                // Only the in-memory collection changes; nothing in this method saves it to the
                // database.
                _version.Tickets.Add(ticket);

                OnCompileTicket(this);
            }
            catch (Exception exCommon)
            {
                // e.Error is preferred, so the message shows the worker's original exception
                // rather than the one rethrown when e.Result was read.
                MessageBox.Show("Ошибка при обработке или получении квитанции.\n" + (e.Error ?? exCommon).Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
