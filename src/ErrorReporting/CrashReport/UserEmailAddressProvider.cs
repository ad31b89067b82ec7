/*
 * Keeps the crash-report email in a text file under the user's local application data folder, in a
 * subfolder named for the product and its major version. A read trims surrounding whitespace, and
 * a missing or unreadable file yields null. A write replaces the whole file, and write errors are
 * swallowed. Writing null leaves an empty file, which later reads back as an empty string rather
 * than null.
 */
using ZalriLio.SqlPrompt.Core;
using ZalriLio.SqlPrompt.Core.Utils;
using System;
using System.IO;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting.CrashReport
{
    internal sealed class UserEmailAddressProvider : IUserEmailAddressProvider
    {
        public string GetUserEmailAddress()
        {
            var emailAddressFilePath = GetFilePathForEmailAddressFile();

            if (!File.Exists(emailAddressFilePath))
                return null;

            try
            {
                using (var file = new StreamReader(emailAddressFilePath))
                    return file.ReadToEnd().Trim();
            }
            catch
            {
            }

            return null;
        }

        public void SetUserEmailAddress(string emailAddress)
        {
            try
            {
                using (var file = new StreamWriter(GetFilePathForEmailAddressFile()))
                    file.Write(emailAddress);
            }
            catch
            {
            }
        }

        private string GetFilePathForEmailAddressFile()
        {
            return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ZalriLio\\" + ProductInfo.ProductNameAndMajorVersion + "\\DefaultEmail");
        }
    }
}
