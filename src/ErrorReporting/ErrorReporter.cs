/*
 * Runs caller actions and routes any exception they throw into error reporting. Reporting either
 * shows a modal report dialog to the user or sends the report silently, with or without rate
 * limiting. Both paths first pass the exception through IsExceptionReportable, which drops
 * cancellations, disposed objects, low-severity SQL errors and runs inside the CI environment.
 * Every report is built through CreateExceptionReporterController, whose flags set rate limiting,
 * whether the user saw it and whether an email address is attached.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using log4net;

using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Exceptions;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting;
using ZalriLio.SqlPrompt.Core.Extensions;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Core.Utils;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting
{
    public static class ErrorReporter
    {
        /// <summary>
        /// One logger shared by all static members; it records dialog displays and the exceptions
        /// that the filter ignores.
        /// </summary>
        private static readonly ILog s_Logger = LogService.GetLogger(typeof(ErrorReporter));

        /// <summary>
        /// Swallows any exception after offering the report dialog, so the caller carries on as if
        /// the action had finished.
        /// </summary>
        public static void Do(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Swallows any exception and reports it silently with rate limiting, so the user never
        /// sees a dialog.
        /// </summary>
        public static void DoWithoutUI(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                SendErrorWithRateLimit(ex);
            }
        }

        /// <summary>
        /// Shows the dialog first and then lets the caller handle the failure as well.
        /// </summary>
        public static void DoWithRethrow(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                ShowError(ex);
                // A bare throw keeps the original stack trace, which the grouping key later reads
                // from.
                throw;
            }
        }

        #region UI error reporting

        /// <summary>
        /// Filtered exceptions are dropped without logging an error. ShowDialog is modal, so the
        /// calling thread blocks until the user closes the form.
        /// </summary>
        public static void ShowError(Exception exception)
        {
            if (IsExceptionReportable(exception))
            {
                s_Logger.Error("Report error dialog UI shown", exception);
                // Dialog reports never rate-limit, are marked as shown to the user and may include
                // the user's email address.
                new ExceptionReportingForm(CreateExceptionReporterController(exception, false, true, true)).ShowDialog();
            }
        }

        /// <summary>
        /// For example, message "Save failed" and inner message "Disk full" become "Save failed", a
        /// blank line, "Cause of error:" and then "Disk full". Reportability is still judged on the
        /// inner exception, because the filter unwraps the wrapper.
        /// </summary>
        public static void ShowError(string message, Exception exception)
        {
            ShowError(
                new ErrorReporterWrapperException(message + Environment.NewLine + Environment.NewLine +
                    "Cause of error:" + Environment.NewLine + exception.Message, exception));
        }

        #endregion

        #region Backend error reporting

        /// <summary>
        /// The rate-limited and unlimited overloads differ only in the doRateLimit flag passed to
        /// the controller.
        /// </summary>
        public static void SendErrorWithRateLimit(Exception exception)
        {
            SendError(exception, true);
        }

        public static void SendErrorWithRateLimit(string message, Exception exception)
        {
            SendError(message, exception, true);
        }

        public static void SendErrorWithoutRateLimit(Exception exception)
        {
            SendError(exception, false);
        }

        public static void SendErrorWithoutRateLimit(string message, Exception exception)
        {
            SendError(message, exception, false);
        }

        /// <summary>
        /// Silent reports are never marked as shown to the user and never carry an email address;
        /// the controller method decides whether a report actually goes out.
        /// </summary>
        private static void SendError(Exception exception, bool doRateLimit)
        {
            if (IsExceptionReportable(exception))
            {
                CreateExceptionReporterController(exception, doRateLimit, false, false).SendReportIfPromptCanSendProductReports();
            }
        }

        private static void SendError(string message, Exception exception, bool doRateLimit)
        {
            SendError(new ErrorReporterWrapperException(message, exception), doRateLimit);
        }

        #endregion

        #region Common error methods

        /// <summary>
        /// The checks run in order, and the first that matches wins. Only a true result leads to a
        /// dialog or a send.
        /// </summary>
        private static bool IsExceptionReportable(Exception e)
        {
            if (UserUtils.IsOnZalrilioTeamCity)
            {
                s_Logger.Warn($"Ignoring thrown exception {e.Message} as we're running within the Zalrilio's TeamCity CI process.");
                return false;
            }

            // Only one level of wrapping is removed, so a wrapper inside a wrapper is judged as
            // the inner wrapper.
            if (e is ErrorReporterWrapperException)
            {
                e = e.InnerException;
            }

            // Reached when a wrapper has no inner exception or when null is passed; this is logged
            // but not reported.
            if (e == null)
            {
                s_Logger.Error("Something went wrong in SQL Prompt but the expected exception is null. " +
                               "This should not happen unless a task based exception is not correctly handled.");
                return false;
            }

            if (e is InvalidComObjectException)
            {
                return false;
            }

            if (e is OperationCanceledException || e is ObjectDisposedException)
            {
                return false;
            }

            SqlException sqlException = e as SqlException;
            // SQL Server severity classes below 20 are skipped; for example, Class 16 is dropped
            // and Class 20 or above is reported.
            if (sqlException != null && sqlException.Class < 20)
            {
                // Low-severity errors only
                return false;
            }

            // The match is on the simple type name only, so a type named ExternalException in any
            // namespace is skipped, while derived types with other names are still reported.
            if (e.GetType().Name == "ExternalException")
            {
                s_Logger.Warn("ExternalException caught", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The email flag chooses the real provider or a null provider. The usage reporter is
        /// fetched on each call and passed in with the other flags.
        /// </summary>
        private static ExceptionReportingController CreateExceptionReporterController(Exception e, bool doRateLimit, bool shownToUser, bool includeUsersEmailAddress)
        {
            IUserEmailAddressProvider userEmailAddressProvider;
            if (includeUsersEmailAddress)
            {
                userEmailAddressProvider = new UserEmailAddressProvider();
            }
            else
            {
                userEmailAddressProvider = new NullUserEmailAddressProvider();
            }

            return new ExceptionReportingController(e, UsageReportingService.GetUsageReporter(false), userEmailAddressProvider, doRateLimit, shownToUser);
        }

        #endregion
    }
}
