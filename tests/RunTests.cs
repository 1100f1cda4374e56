using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Domino.Tests
{
    public class RunTests
    {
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
            Storage.Write("storage/project/runp/main.prj", "runp");

            foreach (Version v in new[] { release, draft, new Version(8, 1) })
            {
                string args = Started(RUN.RunProductVersion("runp", v, Database, true));
                string project = args.Trim('"', ' ').Replace("\" /prjedit", "");
                Assert.EndsWith(" /prjedit", args);
                Assert.Equal("runp", Path.GetFileName(project));
                Assert.Contains(":1638483[1] v=SCH1", File.ReadAllText(Path.Combine(project, "DataBase", "Contence")));
            }
        }

        [Fact]
        public void Domino77DraftGetsRootIni()
        {
            Version draft = Storage.Draft("d77", new Version(7, 2, 1), "domino77.exe");
            Storage.Program("storage/products/d77/7.2.1/bin/domino77.exe");

            string args = Started(RUN.RunProductVersion("d77", draft, null));

            Assert.Equal("sw.ini=" + Path.Combine(Workplace.DIRECTORY.PRODUCT_VERSION("d77", draft), "project", "root.ini"), args);
        }
    }
}
