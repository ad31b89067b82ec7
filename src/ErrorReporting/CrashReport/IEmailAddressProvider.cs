/*
 * Reads and stores the user's email for crash reports. The null provider returns no email and
 * discards writes, so it needs no storage.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport
{
    public interface IUserEmailAddressProvider
    {
        string GetUserEmailAddress();
        void SetUserEmailAddress(string emailAddress);
    }

    internal sealed class NullUserEmailAddressProvider : IUserEmailAddressProvider
    {
        public string GetUserEmailAddress() { return null; }
        public void SetUserEmailAddress(string emailAddress) { }
    }
}
