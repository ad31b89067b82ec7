using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport;

namespace ZalriLio.SQLPrompt.UsageReporting.Tests
{
    /// <summary>
    /// Opens a modal dialog on a thread of its own and finds it, as a user would see it.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Returns once the dialog shows the error's details, so its bindings are in place.
        /// </summary>
        public static ExceptionReportingForm Open(Action showDialog, out Thread dialogThread)
        {
            var thread = new Thread(() => showDialog()) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            dialogThread = thread;

            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                var form = Application.OpenForms.OfType<ExceptionReportingForm>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
                var shown = false;
                if (form != null)
                    Do(form, () => shown = Find<TextBox>(form, "errorDetails").Text.Length > 0);
                if (shown)
                    return form;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The dialog did not open.");
                Thread.Sleep(100);
            }
        }

        public static void Do(Form form, Action action) => form.Invoke(action);

        public static TControl Find<TControl>(Form form, string name) where TControl : Control
            => (TControl)form.Controls.Find(name, true).Single();
    }
}
