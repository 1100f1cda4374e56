/*
 * Exercises CREATE against files that the Storage helper lays out. It covers building a draft from
 * a project, numbering and packing releases, refusing bad releases, and two-way syncing of a
 * developing draft between shared storage and the local workplace. Each test checks the resulting
 * folders or opens the release zip to list its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Domino.Tests
{
    public class CreateTests
    {
        /// <summary>Проект на хранилище: главный контейнер, один узел и один отсутствующий</summary>
        static void Project(string product_id)
        {
            string project = Storage.At("storage/project/");
            // For product_id "project" the list names <root>project, <root>nodeproject and
            // <root>missingproject; only the first two get files, so one listed container has no
            // folder at all.
            Storage.Write("storage/project/" + product_id + "/containers.xml", string.Format(
                "<containers project=\"{0}{1}\"><container path=\"{0}node{1}\" /><container path=\"{0}missing{1}\" /></containers>", project, product_id));
            Storage.Write("storage/project/node" + product_id + "/node.prj", "node");
            Storage.Write("storage/products/" + product_id + "/product.info.xml", "<product.info />");
        }

        [Fact]
        public void DraftFromProject()
        {
            Project("project");

            // A three-part version asks for a draft; the test expects the project and its node
            // copied under "project" in the draft folder, no folder for the missing container, and
            // version.info recording the returned number.
            Version draft = CREATE.CreateDraft("project", new Version(8, 2, 1), "");

            string folder = LOCATION.DIRECTORY.PRODUCT_VERSION("project", draft);
            Assert.True(File.Exists(Path.Combine(folder, "project", "project", "containers.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "project", "nodeproject", "node.prj")));
            Assert.False(Directory.Exists(Path.Combine(folder, "project", "missingproject")));
            Assert.Equal(draft, new VersionInfo(folder).ID);
        }

        [Fact]
        public void NextReleaseOfDraft()
        {
            Version draft = Storage.Draft("rel", new Version(8, 1, 1));

            Version release = CREATE.CreateNextRelease("rel", draft, "первый");

            // A release is the draft number with a fourth part starting at 0, and the second call
            // for the same draft gives 8.1.1.1.
            Assert.Equal(new Version(8, 1, 1, 0), release);
            using (ZipArchive zip = ZipFile.OpenRead(LOCATION.FILE.PRODUCT_RELEASE("rel", release)))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("version.info.xml", names);
                Assert.Contains("project/rel/main.prj", names);
                Assert.Contains("bin/domino8.exe", names);
                // Storage packs these three files into the .domino release alongside domino8.exe,
                // but only the executable is expected in the product release.
                Assert.DoesNotContain("bin/old.sft", names);
                Assert.DoesNotContain("bin/nethasp.ini", names);
                Assert.DoesNotContain("bin/tnsnames.ora", names);
            }
            Assert.Equal(new Version(8, 1, 1, 1), CREATE.CreateNextRelease("rel", draft, "второй"));
        }

        [Fact]
        public void NextReleaseOfProject()
        {
            Project("pprj");

            Assert.Equal(new Version(8, 3, 0, 0), CREATE.CreateNextRelease("pprj", new Version(8, 3), ""));
            Assert.Equal(new Version(8, 3, 0, 1), CREATE.CreateNextRelease("pprj", new Version(8, 3), ""));
            using (ZipArchive zip = ZipFile.OpenRead(LOCATION.FILE.PRODUCT_RELEASE("pprj", new Version(8, 3, 0, 1))))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("project/nodepprj/node.prj", names);
                Assert.Contains("bin/domino8.exe", names);
            }
        }

        [Fact]
        public void ReleaseRefused()
        {
            Version draft = Storage.Draft("bad", new Version(8, 1, 3));
            Storage.Write("storage/products/bad/8.1.3/version.info.xml", "<version.info domino=\"8.1.0\" />");

            Assert.Throws<Exception>(() => CREATE.CreateNextRelease("bad", new Version(8, 1, 3, 0), ""));
            Assert.Contains("окончательная версия Домино", Assert.Throws<Exception>(() => CREATE.CreateNextRelease("bad", draft, "")).Message);
        }

        [Fact]
        public void SyncDevelopingDraft()
        {
            Version draft = Storage.Draft("sync", new Version(8, 1, 4));
            string shared = LOCATION.DIRECTORY.PRODUCT_VERSION("sync", draft);
            string local = Workplace.DIRECTORY.PRODUCT_VERSION("sync", draft);
            Directory.CreateDirectory(Path.Combine(local, "source"));
            DateTime old_time = DateTime.Now.AddHours(-1);
            foreach (string f in new[] { "a.txt", "b.txt" })
            {
                File.WriteAllText(Path.Combine(shared, f), "shared");
                File.WriteAllText(Path.Combine(local, f), "local");
            }
            // a.txt is older locally and b.txt is older on storage, so the sync is expected to
            // carry the newer copy in each direction.
            File.SetLastWriteTime(Path.Combine(local, "a.txt"), old_time);
            File.SetLastWriteTime(Path.Combine(shared, "b.txt"), old_time);

            CREATE.SyncDevelopingDraft("sync", draft);

            Assert.Equal("shared", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("local", File.ReadAllText(Path.Combine(shared, "b.txt")));
            Assert.True(File.Exists(Path.Combine(local, "project", "sync", "main.prj")));
            // The local "source" folder must stay local and is not expected on storage.
            Assert.False(Directory.Exists(Path.Combine(shared, "source")));
            List<string> lines = new List<string>();
            // Release creation reports progress through the callback; for this draft with a local
            // copy the output is expected to include the sync-finished line.
            CREATE.CreateNextRelease("sync", draft, "", lines.Add);
            Assert.Contains("Синхронизация завершена.", lines);
        }
    }
}
