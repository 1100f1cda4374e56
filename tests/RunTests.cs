/*
 * Starts Domino programs through RUN, with the stub copied in place of the real executable, and
 * checks their arguments and the files prepared for them. Started waits up to 30 seconds for a
 * zero exit. It then checks the stub's folder for nethasp.ini naming the company's hasp host and
 * for the company sft file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Domino.Tests
{
    public class RunTests
    {
        /// <summary>
        /// The same server-plus-scheme database Uri is used for every start.
        /// </summary>
        static readonly Uri Database = ResourceInfo.CreateDatabase(new Uri("oracledb://dbhost:1521/orcl"), "SCH1").Uri;

        static string Started(Process p)
        {
            Assert.True(p.WaitForExit(30000));
            Assert.Equal(0, p.ExitCode);
            string bin = Path.GetDirectoryName(p.StartInfo.FileName);
            Assert.Contains("NH_SERVER_ADDR = hasp-host", File.ReadAllText(Path.Combine(bin, "nethasp.ini")));
            Assert.True(File.Exists(Path.Combine(bin, "comp.sft")));
            return p.StartInfo.Arguments;
        }

        [Fact]
        public void ReleaseDraftAndProjectStartDomino()
        {
            Version draft = Storage.Draft("runp", new Version(8, 1, 2));
            Version release = CREATE.CreateNextRelease("runp", draft, "");
            // This main.prj is for the two-part project case in the loop below.
            Storage.Write("storage/project/runp/main.prj", "runp");

            foreach (Version v in new[] { release, draft, new Version(8, 1) })
            {
                string args = Started(RUN.RunProductVersion("runp", v, Database, true));
                // Arguments are a quoted project folder followed by /prjedit; removing the quotes
                // and the flag leaves the folder path.
                string project = args.Trim('"', ' ').Replace("\" /prjedit", "");
                Assert.EndsWith(" /prjedit", args);
                Assert.Equal("runp", Path.GetFileName(project));
                // The DataBase/Contence file of the started project is expected to hold the host,
                // port and service of the server and the scheme name.
                string contence = File.ReadAllText(Path.Combine(project, "DataBase", "Contence"));
                Assert.Contains(":28[1] v=\"dbhost:1521/orcl\"", contence);
                Assert.Contains(":1638483[1] v=SCH1", contence);
            }
        }

        [Fact]
        public void Domino77DraftGetsRootIni()
        {
            Version draft = Storage.Draft("d77", new Version(7, 2, 1), "domino77.exe");
            Storage.Program("storage/products/d77/7.2.1/bin/domino77.exe");

            string args = Started(RUN.RunProductVersion("d77", draft, null));

            // A Domino77 product is expected to receive only sw.ini pointing at root.ini in the
            // local draft folder.
            Assert.Equal("sw.ini=" + Path.Combine(Workplace.DIRECTORY.PRODUCT_VERSION("d77", draft), "project", "root.ini"), args);
        }
    
        [Fact]
        public void NoHaspOrDatabaseThrows()
        {
            string folder = Storage.At("nohasp");
            Directory.CreateDirectory(folder);
            // Company "nohasp" has no resources on storage, so WriteHaspIni fails. The finally
            // block restores "comp" because later tests in this process rely on it.
            Workplace.Info.SetString("Company", "nohasp");
            try
            {
                Assert.Contains("nethasp.ini", Assert.Throws<Exception>(() => RUN.WriteHaspIni(folder)).Message);
            }
            finally
            {
                Workplace.Info.SetString("Company", "comp");
            }
            // With a null database the container cannot be built, and the message says the server
            // description is not available.
            Assert.Contains("Не доступно описание сервера", Assert.Throws<Exception>(() => RUN.CreateDatabaseProjectContainer(folder, null, true)).Message);
        }
    }
}
