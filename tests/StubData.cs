/*
 * Gives the tests one private copy of the repository's stubs/data folder, made once in a new temp
 * folder on first use, and publishes its path through SCADA_STUB_DATA so the code under test reads
 * the copy. The assembly attribute runs tests one at a time, since they share this folder and
 * SiteHost's static cookie.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telrelor.Tests
{
    /// <summary>
    /// A fresh copy of the stand-ins' sample data folder (stubs/data) for the tests, named by SCADA_STUB_DATA
    /// </summary>
    public static class StubData
    {
        public static readonly string Repository = FindRepository();

        static string FindRepository()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test's base directory until one holds stubs/data; if none does,
            // GetDirectoryName ends in null and Path.Combine throws.
            while (!Directory.Exists(System.IO.Path.Combine(dir, "stubs", "data")))
            {
                dir = System.IO.Path.GetDirectoryName(dir);
            }
            return dir;
        }

        static readonly Lazy<string> folder = new Lazy<string>(() =>
        {
            string dir = Repository;
            string copy = Path.Combine(System.IO.Path.GetTempPath(), "telrelor-tests-" + Guid.NewGuid().ToString("N"));
            Copy(System.IO.Path.Combine(dir, "stubs", "data"), copy);
            Environment.SetEnvironmentVariable("SCADA_STUB_DATA", copy);
            return copy;
        });

        public static string Folder => folder.Value;

        public static string In(params string[] parts) => System.IO.Path.Combine(Folder, System.IO.Path.Combine(parts));

        /// <summary>
        /// Copies the tree recursively; File.Copy does not overwrite, so a target file that already
        /// exists throws.
        /// </summary>
        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, System.IO.Path.Combine(to, System.IO.Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                Copy(dir, System.IO.Path.Combine(to, System.IO.Path.GetFileName(dir)));
            }
        }
    }
}
