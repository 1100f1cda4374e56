/*
 * Covers workplace-side parts: WorkingConfig starting a product's working release, company
 * resources and node exchange folders, saved defaults, shortcut files, logs, and database cards in
 * the workplace registry key. Most tests write through one object and read back through a fresh
 * one, so they check what was stored rather than in-memory state.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Domino.Tests
{
    public class WorkplaceTests
    {
        [Fact]
        public void WorkingProductStarts()
        {
            Version draft = Storage.Draft("wc", new Version(8, 4, 1), "wc.exe");
            Storage.Program("storage/products/wc/8.4.1/bin/wc.exe");
            Version release = CREATE.CreateNextRelease("wc", draft, "");
            WorkingConfig.Product product = WorkingConfig.CreateProduct("wc");
            product.Program = "wc.exe";
            product.WorkingVersion = release;

            // The program is expected to run from the installed release folder, with the arguments
            // passed unchanged; afterwards the startup version is expected to equal the release.
            Process p = WorkingConfig.Run("wc", "a b");

            Assert.True(p.WaitForExit(30000));
            Assert.Equal(0, p.ExitCode);
            Assert.Equal(Workplace.FILE.PRODUCT_PROGRAM("wc", release, "wc.exe"), p.StartInfo.FileName);
            Assert.Equal("a b", p.StartInfo.Arguments);
            Assert.Equal(release, WorkingConfig.GetProduct("wc").StartupVersion);
            // An unknown product gives null from Run, while SetWorkingVersion for it is expected
            // to throw.
            Assert.Null(WorkingConfig.Run("unknown"));
            Assert.Throws<Exception>(() => WorkingConfig.SetWorkingVersion("unknown", release));
        }

        [Fact]
        public void ResourcesAndNodes()
        {
            Uri uri = Workplace.Uri;
            ResourcesInfo resources = new ResourcesInfo(uri, "res");
            resources.DatabaseScheme = "SCH";
            resources.ClockFrequency = TimeSpan.FromMinutes(5);
            resources.AddResource(new ResourceInfo(ResourceType.Server, null, new Uri("http://srv/")));
            resources.AddResource(new ResourceInfo(ResourceType.Host, "Main", new Uri("tcp://host1/")));
            resources.Save();
            // Right after Save, TryUpdate is expected to report false.
            Assert.False(resources.TryUpdate());
            // Node 1 gets its own resources with a different hasp host; node 2 has only an init
            // file.
            Storage.Write("storage/company/res/Exchange/node1/resources.xml", "<resources><resource type=\"hasp\" uri=\"udp://node-hasp/\" /></resources>");
            Storage.Write("storage/company/res/Exchange/node2/init.xml", "<init />");

            ResourcesInfo read = new ResourcesInfo(uri, "res");

            Assert.Equal("SCH", read.DatabaseScheme);
            Assert.Equal(TimeSpan.FromMinutes(5), read.ClockFrequency);
            Assert.Equal(new Uri("oracledb://srv:1521/orcl"), read.GetResourceUri(ResourceType.Server));
            // The resource saved as "Main" is found as "main", so names are expected to match
            // regardless of case.
            Assert.Equal(new Uri("tcp://host1/"), read.GetResourceUri(ResourceType.Host, "main"));
            // Changing Host on a new ResourceInfo built from the stored resource is expected to
            // leave the stored Uri unchanged.
            new ResourceInfo(read.GetResource(ResourceType.Host, "main")).Host = "host2";
            Assert.Equal(new Uri("tcp://host1/"), read.GetResourceUri(ResourceType.Host, "main"));
            // Reading for node 1 is expected to take that node's hasp host over the company one.
            Assert.Equal("node-hasp", new ResourcesInfo(uri, "res", 1).GetResourceUri(ResourceType.Hasp).Host);
            // The company is named "Res" while the folder is "res", so company names are expected
            // to match regardless of case.
            Assert.True(Resource.ExistsNodes_with_Resources(uri, new CompanyInfo("Res")));
            Assert.True(Resource.ExistsNodes_with_InitFile(uri, new CompanyInfo("Res")));
            Assert.False(Resource.ExistsNodes_with_InitFile(uri, new CompanyInfo("comp")));
            // The inbox path follows company comp and node 1 set by Storage.
            Assert.Equal(Storage.At("storage/company/comp/Exchange/node1/In/f.xml"), Resource.ExchangeInbox("f.xml"));
        }

        [Fact]
        public void DefaultsSavedAndReadBack()
        {
            WorkplaceConfig config = Resource.GetConfig(Workplace.Uri, "defaults");
            DEFAULTS.Defaults.Product(config, "p1").VersionID = new Version(8, 1);
            DEFAULTS.Defaults.Form("main").Size = new Size(300, 200);
            DEFAULTS.Defaults.Save();

            Defaults read = new Defaults();

            Assert.Equal(new Version(8, 1), read.Product(config, "p1").VersionID);
            using (Form form = new Form())
            {
                // The form is saved as "main" and read as "Main"; SetSize applies the saved size
                // to the form.
                read.Form("Main").SetSize(form);
                Assert.Equal(new Size(300, 200), form.Size);
            }
        }

        [Fact]
        public void ShortcutNamesProgram()
        {
            ShortcutInfo shortcut = new ShortcutInfo("sc", new Version(8, 1, 0, 0), "sc.exe") { Description = "Ярлык" };

            shortcut.Create(Storage.At("links"), "sc", "/prjedit");

            // The shortcut file is read as text, and its first three lines are expected to give
            // the installed program path, the arguments and the description.
            Assert.Equal(new[] { "TargetPath=" + Workplace.FILE.PRODUCT_PROGRAM("sc", new Version(8, 1, 0, 0), "sc.exe"), "Arguments=/prjedit", "Description=Ярлык" },
                File.ReadAllLines(Storage.At("links/sc.lnk")).Take(3));
        }

        [Fact]
        public void LogWritesAndMovesToBak()
        {
            Log.Create("testlog").WriteLine("строка {0}", 1);
            // A second Create with the same name is expected to append to the same log; the shown
            // window is expected to carry the process name.
            string shown = Storage.Shown(() => Log.Create("testlog").Show("показ {0}", 2));
            Storage.Write("home/Domino/Workplace/log/big.log", new string('x', 100001));
            // Opening a log that already holds 100001 characters is expected to move it whole to
            // big.bak and start a small new log.
            Log.Create("big");

            string log = File.ReadAllText(Path.Combine(Workplace.Root, "log", "testlog.log"));
            Assert.Contains("строка 1", log);
            Assert.Contains("показ 2", log);
            Assert.Contains(Process.GetCurrentProcess().ProcessName, shown);
            Assert.Equal(100001, new FileInfo(Path.Combine(Workplace.Root, "log", "big.bak")).Length);
            Assert.True(new FileInfo(Path.Combine(Workplace.Root, "log", "big.log")).Length < 1000);
        }

        [Fact]
        public void DatabaseCards()
        {
            Uri database = new Uri("oracledb://dbhost:1521/orcl/SCH2");
            // The scheme is the last path segment of the database Uri, and the server is the Uri
            // without it.
            Assert.Equal("SCH2", DatabaseInfo.GetSchemeName(database));
            Assert.Equal(new Uri("oracledb://dbhost:1521/orcl"), DatabaseInfo.GetServer(database));

            using (RegistryKey key = Workplace.Info.Key.CreateSubKey(@"Databases\db1"))
            {
                IDatabaseInfo card = new DatabaseInfo(DatabaseInfo.GetServer(database), "SCH2") { Description = "База", Segment = 3 };
                // The object is never used after assignment and is read back through a new
                // instance, so each setter is expected to store its value in the registry key.
                WorkplaceDatabaseInfo info = new WorkplaceDatabaseInfo(key) { Server = card.Server, SchemeName = card.SchemeName, Description = card.Description, Segment = card.Segment, Version = new Version(8, 1) };
            }
            WorkplaceDatabaseInfo read = new WorkplaceDatabaseInfo(Workplace.Info.Key.OpenSubKey(@"Databases\db1"));
            Assert.Equal(new Uri("oracledb://dbhost:1521/orcl"), read.Server);
            // ToString is expected to give the scheme name.
            Assert.Equal("SCH2", read.ToString());
            Assert.Equal("База", read.Description);
            Assert.Equal(3, read.Segment);
            Assert.Equal(new Version(8, 1), read.Version);
        }
    }
}
