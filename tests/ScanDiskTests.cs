using System.IO;
using Xunit;

namespace TORTEZA.Tests
{
    public class ScanDiskTests
    {
        /// <summary>
        /// Console.Out is shared by the whole process. The finally puts it back and keeps the
        /// output even when Main throws, so later tests print to the real console again.
        /// </summary>
        static int Run(string p_strPath, out string p_strOut)
        {
            TextWriter objOld = System.Console.Out;
            StringWriter objOut = new StringWriter();
            System.Console.SetOut(objOut);
            try
            {
                return ScanDisk.Program.Main(new[] { p_strPath });
            }
            finally
            {
                System.Console.SetOut(objOld);
                p_strOut = objOut.ToString();
            }
        }

        [Fact]
        public void ScansAVhdAndPrintsPartitionsFoldersAndFiles()
        {
            string strDir = TestImages.Unpack("fat32-fixed.vhd");
            string strOut;
            Assert.Equal(0, Run(Path.Combine(strDir, "fat32-fixed.vhd"), out strOut));
            Assert.Contains("partition FAT32 at sector 2048", strOut);
            Assert.Contains("folder Partition0/DOCS/SUB", strOut);
            Assert.Contains("file   Partition0/DOCS/SUB/DEEP.TXT 18 bytes", strOut);
            Assert.Contains("file   Partition0/A long file name for the test.txt 25 bytes", strOut);
            Assert.Contains("3000 bytes (deleted)", strOut);
        }

        [Fact]
        public void AVmdkStopsAtTheKeyCheckAndABadPathIsRefused()
        {
            string strDir = TestImages.Unpack("fat32-sparse.vmdk");
            string strOut;
            // As asserted, the exit code is 1 when the scan finds nothing and 2 for a path that
            // does not exist.
            Assert.Equal(1, Run(Path.Combine(strDir, "fat32-sparse.vmdk"), out strOut));
            Assert.Contains("nothing found", strOut);
            Assert.Equal(2, Run(Path.Combine(strDir, "missing.vhd"), out strOut));
        }
    }
}
