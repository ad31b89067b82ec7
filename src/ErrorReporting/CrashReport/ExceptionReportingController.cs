/*
 * Drives one crash report for a single exception, sent either from the dialog's send button or
 * silently when the dialog is dismissed or closed. The controller holds the exception, the email
 * and the user's description, and raises PropertyChanged so bound form fields stay in step. Both
 * send methods set WasReportSent and then run the send on a background task. That task gathers
 * custom data, checks permission where required, and passes the result to the Raygun service with
 * or without rate limiting. Failures are caught in three tiers, so none escape the task.
 */
using log4net;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Core.Scripts;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport.Exceptions;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport
{
    public sealed class ExceptionReportingController : INotifyPropertyChanged
    {
        private static readonly ILog s_Log = LogService.GetLogger(typeof(ExceptionReportingController));

        private readonly Exception _causeCrash;
        private readonly IUsageReporter _usageReporter;
        private readonly IUserEmailAddressProvider _userEmailAddressProvider;
        /// <summary>
        /// Fixed once per controller. When true, every send goes through the rate-limited path,
        /// which tags reports as not shown to the user.
        /// </summary>
        private readonly bool _doRateLimit;
        /// <summary>
        /// Read only by the silent send; the full send always passes true instead.
        /// </summary>
        private readonly bool _shownToUser;

        private string _originalEmailValue;
        private string _userEmail;
        private string _errorDetails;

        /// <summary>
        /// Static, so one script provider is shared by every controller; it is read only when
        /// custom data is gathered for a report.
        /// </summary>
        public static IScriptProvider ScriptProvider { private get; set; }

        public ExceptionReportingController(
            Exception causeCrash,
            IUsageReporter usageReporter,
            IUserEmailAddressProvider userEmailAddressProvider,
            bool doRateLimit,
            bool shownToUser)
        {
            _causeCrash = causeCrash;
            _usageReporter = usageReporter;
            _userEmailAddressProvider = userEmailAddressProvider;
            _doRateLimit = doRateLimit;
            _shownToUser = shownToUser;

            // The starting value, and then the value last stored, is kept so that
            // PersistEmailIfNecessary writes only when the user has changed it.
            _originalEmailValue = userEmailAddressProvider?.GetUserEmailAddress();
            UserEmail = _originalEmailValue;
            // This dereferences causeCrash, so a null exception throws here. The details box
            // starts with the message only, not the stack trace.
            ErrorDetails = causeCrash.Message;
        }

        public string ErrorDetails
        {
            get => _errorDetails;
            set
            {
                _errorDetails = value;
                OnPropertyChanged();
            }
        }

        public string UserEmail
        {
            get => _userEmail;
            set
            {
                _userEmail = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification; the form's binding pushes typed text
        /// into it, and only the full send includes it.
        /// </summary>
        public string UserDescription { get; set; }
        /// <summary>
        /// Set before the task is queued, so the form's cancel and close handlers see it and skip a
        /// second send, even if the queued report later fails.
        /// </summary>
        public bool WasReportSent { get; private set; }

        internal void SendFullReportWithUIData()
        {
            WasReportSent = true;
            // The report reads the stored email, so the typed one is stored before the task starts.
            PersistEmailIfNecessary();
            Task.Factory.StartNew(() =>
            {
                // No usage-permission check here, because the user chose to send; the UI fields
                // are included and the report is tagged as shown.
                TryReportException(() => SendCrashReport(requiresProductUsageCheck: false, sendUiFields: true, shownToUser: true));
            });
        }
        public void SendReportIfPromptCanSendProductReports()
        {
            WasReportSent = true;
            Task.Factory.StartNew(() =>
            {
                // Returns without sending when product reports are not allowed. The description is
                // left out, and the shown flag comes from the constructor.
                TryReportException(() => SendCrashReport(requiresProductUsageCheck: true, sendUiFields: false, shownToUser: _shownToUser));
            });
        }

        public void PersistEmailIfNecessary()
        {
            // Example: the starting email is A and the user types B. B is written and becomes the
            // new baseline, so a second call writes nothing.
            if (_originalEmailValue != UserEmail)
            {
                _userEmailAddressProvider.SetUserEmailAddress(UserEmail);
                _originalEmailValue = UserEmail;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SendCrashReport(bool requiresProductUsageCheck, bool sendUiFields, bool shownToUser)
        {
            // SendToRaygun may later overwrite entries in this dictionary when the service rejects
            // the message as too large.
            var customData = RaygunExceptionCustomDataProvider.GetCustomData(ScriptProvider);

            if (sendUiFields && !string.IsNullOrEmpty(UserDescription))
                customData.Add(RaygunConsts.UserDescriptionField, UserDescription);

            if (requiresProductUsageCheck && !_usageReporter.CanSendProductReports())
                return;

            // we've got the necessary permissions at this point
            var userInfo = new UserInfo(_usageReporter.GetUserPfurId())
            {
                Email = _userEmailAddressProvider.GetUserEmailAddress()
            };

            // Rate-limited sends always go out as not shown to the user. The direct send passes
            // the caller's flag and false for doRateLimit, since this branch runs only when the
            // flag is false.
            if (_doRateLimit)
                RaygunReportingService.SendToRaygunWithRateLimit(_causeCrash, customData, userInfo);
            else
                RaygunReportingService.SendToRaygun(_causeCrash, customData, userInfo, shownToUser, _doRateLimit);
        }

        /// <summary>
        /// The first tier runs the action. The second wraps the original exception together with
        /// the send failure and sends a minimal report. The third only logs all three exceptions,
        /// so nothing escapes to the background task.
        /// </summary>
        private void TryReportException(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception secondaryException)
            {
                // Let's inform Zalrilio that we failed to send the primaryException
                try
                {
                    var wrappedException = new ReportingWrapperException(
                        "Failed to send normal Prompt exception report to Zalrilio for processing. Trying minimal report.",
                        _causeCrash,
                        secondaryException);
                    // Copies the send failure's full text into Data so it travels with the
                    // fallback report, which is sent without the usual custom data dictionary.
                    wrappedException.Data.Add("ReportingException", wrappedException.ReportingException.ToString());

                    RaygunReportingService.ReportExceptionFallback(wrappedException);
                }
                catch (Exception tertiaryException)
                {
                    s_Log.Error("Could not send normal Prompt exception report to Zalrilio for processing. Logging cause(s) of failure!");
                    s_Log.Error($"Original Prompt exception: {_causeCrash}");
                    s_Log.Error($"Normal exception report failure exception: {secondaryException}");
                    s_Log.Error($"Minimal exception report failure exception: {tertiaryException}");
                }
            }
        }
    }
}
