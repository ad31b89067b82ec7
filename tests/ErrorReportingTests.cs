using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalriLio.SqlPrompt.Core.Scripts;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.Raygun;
using static ZalriLio.SQLPrompt.UsageReporting.Tests.TestEnvironment;

namespace ZalriLio.SQLPrompt.UsageReporting.Tests
{
    /// <summary>
    /// The crash dialog, silent reports and what a report carries, from ErrorReporter
    /// to the stand-in server.
    /// </summary>
    public sealed class ErrorReportingTests
    {
        public ErrorReportingTests()
        {
            // Ensure is empty. Calling it touches TestEnvironment, so its static constructor has
            // started the server and set the endpoints and consent before any test reports.
            Ensure();
        }

        [Fact]
        public void Dialog_Send_SendsDescriptionAndEmail_StoresTheEmail_AndTheNextDialogShowsIt()
        {
            // A unique message keeps reports from other tests, which share the same output file,
            // from matching. The email is built from it so it is unique too.
            var message = NewName();
            var email = message + "@example.com";
            // Open returns only once the dialog's errorDetails box is filled, so the reads and
            // clicks below do not run before the form is bound.
            var form = Dialogs.Open(() => ErrorReporter.Do(() => throw new InvalidOperationException(message)), out var dialog);
            string errorDetails = null;
            // WinForms controls may only be touched on the thread that created them, so the reads,
            // writes and click go through Invoke on the dialog thread.
            Dialogs.Do(form, () =>
            {
                errorDetails = Dialogs.Find<TextBox>(form, "errorDetails").Text;
                Dialogs.Find<TextBox>(form, "userDescription").Text = "I was formatting a query";
                Dialogs.Find<TextBox>(form, "email").Text = email;
                Dialogs.Find<Button>(form, "sendErrorReport").PerformClick();
            });
            // Sending closes the dialog and lets its thread end. If Join returns false, the dialog
            // was still open after 10 seconds.
            Assert.True(dialog.Join(10000));
            Assert.Equal(message, errorDetails);

            var details = ErrorReports(message).Single().Report["Details"];
            Assert.Equal(email, (string)details["User"]["Email"]);
            Assert.Equal("I was formatting a query", (string)details["UserCustomData"]["User Description"]);
            // Superset only requires these three tags to be present; any other tags are allowed.
            Assert.Superset(new[] { "ShownToUser", "UserDescription", "UserHasEmail" }.ToHashSet(), Tags(details).ToHashSet());
            // A new provider reads the address back, which shows the email was persisted and not
            // just held by the closed form.
            Assert.Equal(email, new UserEmailAddressProvider().GetUserEmailAddress());

            // This message contains the first one, so a report from this dialog would also match
            // ErrorReports(message). That is why the Single check above runs before this dialog is
            // opened.
            var next = Dialogs.Open(() => ErrorReporter.ShowError("While testing", new InvalidOperationException(message + "-next")), out var nextDialog);
            string shownEmail = null;
            Dialogs.Do(next, () =>
            {
                shownEmail = Dialogs.Find<TextBox>(next, "email").Text;
                Dialogs.Find<Button>(next, "cancelNotify").PerformClick();
            });
            Assert.True(nextDialog.Join(10000));
            Assert.Equal(email, shownEmail);
        }

        [Fact]
        public void Dialog_SendThenClose_StoresAChangedEmailOnce()
        {
            var message = NewName();
            var emails = new RecordingEmailAddressProvider();
            // The controller is built without a form. The provider starts empty, so the address
            // set below counts as a change.
            var controller = new ExceptionReportingController(new InvalidOperationException(message), new RecordingUsageReporter(), emails, false, true);
            controller.UserEmail = "new@example.com";

            // Send first and persist afterwards, in the order a dialog uses when it sends and then
            // closes. Stored holding a single entry shows that the two calls together wrote the
            // address once.
            controller.SendFullReportWithUIData();
            controller.PersistEmailIfNecessary();

            Assert.Equal("new@example.com", (string)ErrorReports(message).Single().Report["Details"]["User"]["Email"]);
            Assert.Equal(new[] { "new@example.com" }, emails.Stored);
        }

        [Fact]
        public void Dialog_CancelOrClose_SendsAReportWithoutUiFields_OnlyWithConsent()
        {
            var cancelled = NewName();
            var form = Dialogs.Open(() => ErrorReporter.Do(() => throw new InvalidOperationException(cancelled)), out var dialog);
            Dialogs.Do(form, () =>
            {
                // A description typed before cancelling must not reach the report.
                Dialogs.Find<TextBox>(form, "userDescription").Text = "not to be sent";
                Dialogs.Find<Button>(form, "cancelNotify").PerformClick();
            });
            Assert.True(dialog.Join(10000));
            var details = ErrorReports(cancelled).Single().Report["Details"];
            // The JToken indexer gives null for a missing property, so the field must be absent or
            // null.
            Assert.Null(details["UserCustomData"]["User Description"]);
            Assert.Contains("ShownToUser", Tags(details));
            Assert.DoesNotContain("UserDescription", Tags(details));

            var closed = NewName();
            var closedForm = Dialogs.Open(() => ErrorReporter.ShowError(new InvalidOperationException(closed)), out var closedDialog);
            // Close is passed as an Action and runs on the dialog thread, as when the window is
            // closed without using a button. Assert.Single then expects exactly one report.
            Dialogs.Do(closedForm, closedForm.Close);
            Assert.True(closedDialog.Join(10000));
            Assert.Single(ErrorReports(closed));

            var withoutConsent = NewName();
            // Inside the fresh domain the consent setting is unset, so neither the cancelled
            // dialog's report nor the silent one may be sent.
            InFreshDomain(CancelAndFailSilently, withoutConsent, consent: false);
            // An empty result never reaches the count of 1, so WaitFor keeps polling for the full
            // second; any report arriving in that time fails the test.
            Assert.Empty(ErrorReports(withoutConsent, timeoutMilliseconds: 1000));
        }

        private static void CancelAndFailSilently()
        {
            // The callback is a static CrossAppDomainDelegate that cannot capture locals, so the
            // message comes in through the domain's data.
            var message = (string)AppDomain.CurrentDomain.GetData("argument");
            var form = Dialogs.Open(() => ErrorReporter.Do(() => throw new InvalidOperationException(message)), out var dialog);
            Dialogs.Do(form, () => Dialogs.Find<Button>(form, "cancelNotify").PerformClick());
            dialog.Join(10000);
            ErrorReporter.DoWithoutUI(() => throw new InvalidOperationException(message + "-silent"));
            // The reports would go out on tasks of this domain.
            Thread.Sleep(3000);
        }

        [Fact]
        public void SilentReport_IsTaggedSentSilently_WithoutEmail_AndARateLimitedRepeatIsNotSent()
        {
            var message = NewName();
            // Both passes throw from the same Fail frame with the same message, so the second
            // report counts as a repeat of the first.
            for (var i = 0; i < 2; i++)
                ErrorReporter.DoWithoutUI(() => Fail(message));

            // Asking for two reports waits the full 5 seconds for a second one to show up. Single
            // then requires that only one arrived.
            var reports = ErrorReports(message, count: 2, timeoutMilliseconds: 5000);
            var details = reports.Single().Report["Details"];
            // Equal on arrays also checks tag order. The one report that was sent already carries
            // RateLimited.
            Assert.Equal(new[] { "ZalrilioEndpoint", "SqlPrompt", "SentSilently", "PromptException", "RateLimited", "CustomData" }, Tags(details));
            Assert.Null((string)details["User"]["Email"]);
            Assert.True((bool)details["User"]["IsAnonymous"]);
        }

        [Fact]
        public void SilentReport_WithoutRateLimit_SendsEveryRepeat_UnderTheContextMessage()
        {
            var message = NewName();
            // Thrown gives the cause a stack trace. Both passes are sent, because this call does
            // not rate-limit.
            for (var i = 0; i < 2; i++)
                ErrorReporter.SendErrorWithoutRateLimit("While saving " + message, Thrown(new InvalidOperationException("cause")));

            var reports = ErrorReports(message, count: 2);
            Assert.Equal(2, reports.Count);
            // The context string becomes the reported error's Message, and the original exception
            // comes through as InnerError.
            var error = reports[0].Report["Details"]["Error"];
            Assert.Equal("While saving " + message, (string)error["Message"]);
            Assert.Equal("cause", (string)error["InnerError"]["Message"]);
            Assert.DoesNotContain("RateLimited", Tags(reports[0].Report["Details"]));
        }

        [Fact]
        public void Report_CarriesCustomData_Tags_GroupingKey_AndAHashedMachineName()
        {
            var message = NewName();
            // The log line is written through the log4net file appender set up in TestEnvironment,
            // which is where "Last Log Lines (75)" is expected to find it.
            Log.Info("logged before " + message);
            // The static provider stays set until the report has arrived below, so the report is
            // built while it is set.
            ExceptionReportingController.ScriptProvider = new Script("SELECT 1;");
            ErrorReporter.SendErrorWithoutRateLimit(Thrown(new InvalidOperationException(message)));

            var details = ErrorReports(message).Single().Report["Details"];
            ExceptionReportingController.ScriptProvider = null;
            var data = details["UserCustomData"];
            Assert.Contains("logged before " + message, (string)data["Last Log Lines (75)"]);
            Assert.Contains("ZalriLio.SQLPrompt.UsageReporting|", (string)data["Loaded Assemblies (Name|Location|ProductVersion)"]);
            Assert.False(string.IsNullOrEmpty((string)data["OS Version (string)"]));
            // "SELECT 1;" has 9 characters, and at one byte each in ASCII that gives 9 B. Every
            // character is ASCII, so UTF-8 also gives 9 bytes.
            Assert.Equal("9 characters (~ 9 B with ASCII encoding)", (string)data["Script Character Count"]);
            Assert.Equal("9 B (approximate)", (string)data["Script Size (UTF-8)"]);
            Assert.EndsWith("KB", (string)data["Message Payload Size (estimate)"]);
            Assert.Equal(new[] { "ZalrilioEndpoint", "SqlPrompt", "SentSilently", "PromptException", "CustomData" }, Tags(details));
            // The key starts with the exception type name, then "@", then the frame that threw,
            // which is Thrown.
            Assert.StartsWith("InvalidOperationException@ZalriLio-ErrorReportingTests.Thrown", (string)details["GroupingKey"]);
            Assert.Equal((string)details["GroupingKey"], (string)data["GroupingKey"]);
            // The machine name is sent only as ComputeHash of Environment.MachineName, never in
            // plain text.
            Assert.Equal(RaygunGroupingKeyProvider.ComputeHash(Environment.MachineName), (string)details["MachineName"]);
        }

        [Fact]
        public void UnreportableExceptions_AreDropped()
        {
            var message = NewName();
            // The six calls that follow should all be dropped: a cancellation, a disposed object,
            // an invalid COM object, a plain ExternalException, a message with a null exception,
            // and a message wrapping a cancellation.
            ErrorReporter.SendErrorWithoutRateLimit(new OperationCanceledException(message));
            ErrorReporter.SendErrorWithoutRateLimit(new ObjectDisposedException("form", message));
            ErrorReporter.SendErrorWithoutRateLimit(new InvalidComObjectException(message));
            ErrorReporter.SendErrorWithoutRateLimit(new ExternalException(message));
            ErrorReporter.SendErrorWithoutRateLimit(message, null);
            ErrorReporter.SendErrorWithoutRateLimit(message, new OperationCanceledException("wrapped"));
            // With TEAMCITY_VERSION set, even an ordinary InvalidOperationException is expected to
            // be dropped. The finally clears it so later tests report normally.
            Environment.SetEnvironmentVariable("TEAMCITY_VERSION", "2026.1");
            try
            {
                ErrorReporter.SendErrorWithoutRateLimit(new InvalidOperationException(message));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEAMCITY_VERSION", null);
            }
            // COMException derives from ExternalException but is expected to be sent, so the
            // ExternalException drop matches only that exact type.
            ErrorReporter.SendErrorWithoutRateLimit(new COMException(message + " subclass of ExternalException"));

            // Waiting for two reports gives any wrongly sent report 5 seconds to show up. Single
            // then requires that only the COMException arrived.
            var reports = ErrorReports(message, count: 2, timeoutMilliseconds: 5000);
            Assert.Equal(message + " subclass of ExternalException", (string)reports.Single().Report["Details"]["Error"]["Message"]);
        }

        [Fact]
        public void GroupingKey_UsesARegisteredHandler_AndIsCutToTheLimitWithAHashOfTheWholeKey()
        {
            // The handler supplies the message part of the key for this exception type. Its spaces
            // are gone from the expected key, so "custom info 42" appears as "custominfo42".
            RaygunGroupingKeyProvider.RegisterCustomExceptionInformationHandler(typeof(CustomInformationException), e => "custom info " + e.Message);
            var exception = Thrown(new CustomInformationException("42"));

            var key = RaygunGroupingKeyProvider.CreateGroupingKey(exception, 1000);
            Assert.Equal("custominfo42@ZalriLio-ErrorReportingTests.Thrown", key);

            var cut = RaygunGroupingKeyProvider.CreateGroupingKey(exception, 20);
            // Worked example for a limit of 20: the first 11 characters of the full key, then "_",
            // then the first 8 characters of the full key's hash, which is 11 + 1 + 8 = 20.
            Assert.Equal(key.Substring(0, 11) + "_" + RaygunGroupingKeyProvider.ComputeHash(key).Substring(0, 8), cut);
        }

        [Fact]
        public void TooLargeReport_RedactsAssembliesThenLogLines_ResendingEachTime_ThenFallsBack()
        {
            // 80 lines of 2000 characters fill the logged lines the report carries, making the
            // report too large for the limit set below.
            var filler = new string('x', 2000);
            for (var i = 0; i < 80; i++)
                Log.Info(filler);

            try
            {
                // The server compares this limit with the request body as received, before it
                // gunzips anything.
                Server.SizeLimit = 40 * 1024;
                var redacted = NewName();
                ErrorReporter.SendErrorWithoutRateLimit(Thrown(new InvalidOperationException(redacted)));
                var attempts = ErrorReports(redacted, count: 3);
                // Each 413 leads to another attempt. The second attempt has the assemblies
                // redacted, and the third has the log lines redacted too and is accepted.
                Assert.Equal(new[] { 413, 413, 200 }, attempts.Select(a => a.Status));
                Assert.Equal(new[] { false, true, true }, attempts.Select(a => IsRedacted(a.Report, "Loaded Assemblies (Name|Location|ProductVersion)")));
                Assert.Equal(new[] { false, false, true }, attempts.Select(a => IsRedacted(a.Report, "Last Log Lines (75)")));

                // No redaction fits in 100 bytes. After the three refused attempts, index 3 is a
                // fallback report tagged "Exception reporting failure" that has the original
                // message and no custom data, and index 4 is a failure report whose inner error
                // carries that message.
                Server.SizeLimit = 100;
                var refused = NewName();
                ErrorReporter.SendErrorWithoutRateLimit(Thrown(new InvalidOperationException(refused)));
                var refusals = ErrorReports(refused, count: 5);
                Assert.All(refusals, r => Assert.Equal(413, r.Status));
                var fallback = refusals[3].Report["Details"];
                Assert.Equal(new[] { "Exception reporting failure" }, Tags(fallback));
                Assert.Equal(refused, (string)fallback["Error"]["Message"]);
                Assert.Null(fallback["UserCustomData"]["CLR Version"]);
                Assert.Equal(new[] { "Exception reporting failure" }, Tags(refusals[4].Report["Details"]));
                Assert.Equal(refused, (string)refusals[4].Report["Details"]["Error"]["InnerError"]["Message"]);
            }
            finally
            {
                // The limit is reset in finally so later tests are not refused.
                Server.SizeLimit = StandInServer.StandInServer.DefaultSizeLimit;
            }
        }

        /// <summary>
        /// This is the placeholder text the reporter puts in place of a field it had to remove.
        /// </summary>
        private static bool IsRedacted(JObject report, string field)
            => (string)report["Details"]["UserCustomData"][field] == "Redacted: too large for Raygun";

        /// <summary>
        /// Values keeps the array's order, so tests that use Equal on Tags also check the order.
        /// </summary>
        private static string[] Tags(JToken details) => details["Tags"].Values<string>().ToArray();

        private static void Fail(string message) => throw new InvalidOperationException(message);

        /// <summary>
        /// A newly created exception has no stack trace. Throwing and catching it here gives it
        /// one, with Thrown as the throwing frame, which grouping keys rely on.
        /// </summary>
        private static Exception Thrown(Exception exception)
        {
            try
            {
                throw exception;
            }
            catch (Exception thrown)
            {
                return thrown;
            }
        }

        /// <summary>
        /// The exception has a type of its own so the registered handler applies only to this
        /// test's exception.
        /// </summary>
        private sealed class CustomInformationException : Exception
        {
            public CustomInformationException(string message) : base(message)
            {
            }
        }

        private sealed class Script : IScriptProvider
        {
            private readonly string _text;

            public Script(string text)
            {
                _text = text;
            }

            /// <summary>
            /// EndIndex is the full text length, so the whole script counts.
            /// </summary>
            public int EndIndex => _text.Length;
            public string GetAllText() => _text;
        }
    }
}
