using System;
using System.IO;
using System.IO.Compression;

// The readers keep their open image in statics: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TORTEZA.Tests
{
    /// <summary>
    /// Unpacks the gzip'd disk images of tests/data (made by tests/data/*.sh) into a temp folder.
    /// </summary>
    internal static class TestImages
    {
        internal static readonly string DataDir = FindDataDir();

        static string FindDataDir()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            // The loop walks up from the output folder to the first folder holding tests/data. If
            // none does, it ends at null and Path.Combine throws.
            while (strDir != null && !Directory.Exists(Path.Combine(strDir, "tests", "data")))
            {
                // Without TrimEnd, a trailing separator makes GetDirectoryName return the same
                // folder, and the loop never moves up.
                strDir = Path.GetDirectoryName(strDir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(strDir, "tests", "data");
        }

        /// <summary>Unpacks the named files (without .gz) into a new temp folder and returns it.</summary>
        internal static string Unpack(params string[] p_strNames)
        {
            // Each call gets a fresh folder, so tests never share or overwrite an unpacked image.
            string strFolder = Path.Combine(Path.GetTempPath(), "torteza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            foreach (string strName in p_strNames)
            {
                using (FileStream objIn = File.OpenRead(Path.Combine(DataDir, strName + ".gz")))
                using (GZipStream objZip = new GZipStream(objIn, CompressionMode.Decompress))
                using (FileStream objOut = File.Create(Path.Combine(strFolder, strName)))
                {
                    objZip.CopyTo(objOut);
                }
            }
            return strFolder;
        }
    }
}
