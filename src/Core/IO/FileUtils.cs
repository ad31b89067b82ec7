using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalriLio.SqlPrompt.Core.IO
{
    public static class FileUtils
    {
        private static readonly string[] s_SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// For example 1536 bytes with precision 2 gives "1.5 KB"; units step by 1024.
        /// </summary>
        public static string FormatFileSize(long bytes, int precision)
        {
            double size = bytes;
            var unit = 0;
            while (Math.Abs(size) >= 1024 && unit < s_SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return $"{Math.Round(size, precision)} {s_SizeUnits[unit]}";
        }

        /// <summary>
        /// The last lines of the file, the last one first, at most count of them. The file is read
        /// while others may still be writing it, as a log appender does.
        /// </summary>
        public static IEnumerable<string> ReverseEnumerateLinesFromFile(string path, bool includeEmptyLines, int count)
        {
            var lines = new List<string>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (includeEmptyLines || line.Length > 0)
                        lines.Add(line);
                }
            }

            return Enumerable.Reverse(lines).Take(count);
        }
    }
}
