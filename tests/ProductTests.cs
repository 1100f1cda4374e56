/*
 * Covers the product catalogue and version handling: Product.Open caching and program info,
 * version kinds and next-release numbers, the change protocol, publication, the About window, and
 * the start-up output of example.exe. Window tests go through Storage.Shown. example.exe runs as a
 * child process and its standard output is checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Domino.Tests
{
    public class ProductTests
    {
        [Fact]
        public void CatalogueFromStorage()
        {
            Version draft = Storage.Draft("cat", new Version(7, 3, 1), "Domino77.exe");
            Version release = CREATE.CreateNextRelease("cat", draft, "");

            Product product = Product.Open("cat");

            // Opening with a different case is expected to return the very same instance.
            Assert.Same(product, Product.Open("CAT"));
            // The program given as "Domino77.exe" in product.info.xml is reported in lowercase; it
            // makes the product a Domino77Product that needs no database.
            Assert.Equal("domino77.exe", product.Info.ProgramFileName);
            Assert.Equal(ProductType.Domino77Product, product.Info.ProductType);
            Assert.False(product.Info.DatabaseNeeded);
            Assert.Contains("cat", LOCATION.GET.PRODUCTS());
            Assert.Equal(new[] { draft }, LOCATION.GET.PRODUCT_DRAFTS("cat"));
            Assert.Equal(new[] { release }, LOCATION.GET.GetReleases(Workplace.Uri, "cat"));
            // Storage.Draft writes DominoRelease into version.info, and the draft is expected to
            // report it.
            Assert.Equal(Storage.DominoRelease, LOCATION.GET.VersionInfo("cat", draft).DominoVersionID);
        }

        [Fact]
        public void VersionKindsAndNextNumbers()
        {
            Version project = new Version(8, 1), draft = new Version(8, 1, 2), release = new Version(8, 1, 2, 3);

            // The kind follows the part count: two parts make a project, three a draft, four a
            // release.
            Assert.Equal(new[] { VersionType.Project, VersionType.Draft, VersionType.Release }, new[] { project, draft, release }.Select(VersionInfo.GetVersionType).ToArray());
            Assert.True(VERSION.IS_PROJECT(project) && VERSION.IS_DRAFT(draft) && VERSION.IS_RELEASE(release));
            Assert.False(VERSION.IS_RELEASE(draft) || VERSION.IS_DRAFT(project) || VERSION.IS_PROJECT(release) || VERSION.IS_RELEASE(null));
            Assert.Equal(draft, VERSION.DRAFT(release));
            Assert.Equal(project, VERSION.PROJECT(release));
            Assert.Equal(release, VERSION.Max(new[] { draft, release, project }));
            Assert.Equal(new Version(8, 1, 2, 0), LOCATION.GET.GetNextDraftRelease("none", draft));
            Assert.Equal(new Version(8, 1, 0, 0), LOCATION.GET.GetNextProjectRelease("none", project));
            Assert.Null(LOCATION.GET.GetNextDraftRelease("none", release));
            Assert.Null(LOCATION.GET.GetNextProjectRelease("none", draft));
        }

        [Fact]
        public void ChangesRecorded()
        {
            Version draft = Storage.Draft("chg", new Version(8, 1, 5));
            ProductVersion version = ProductVersion.Open("chg", draft);

            // Three descriptions are given but the empty middle one is expected not to be
            // recorded, leaving two records.
            version.FixChange("первое", "", "второе");

            var records = new Protocol(LOCATION.DIRECTORY.PRODUCT_VERSION("chg", draft), "changes").Records().ToList();
            Assert.Equal(new[] { "первое", "второе" }, records.Select(r => r.Description));
            // The object name is the product ID and draft number joined by dots, and the workplace
            // name is the Name set by Storage.
            Assert.Equal("chg.8.1.5", records[1].ObjectName);
            Assert.Equal("wp1", records[1].WorkplaceName);
            Assert.Equal("второе", version.ChangeInfo.Description);
            Version release = CREATE.CreateNextRelease("chg", draft, "");
            // The release zip is expected to carry both change records.
            Assert.Equal(2, new Protocol(LOCATION.FILE.PRODUCT_RELEASE("chg", release), Storage.At("chg"), "Changes").Records().Count());
        }

        [Fact]
        public void PublicateShowCopiesRelease()
        {
            Version release = CREATE.CreateNextRelease("pub", Storage.Draft("pub", new Version(8, 5, 1)), "");

            string shown = Storage.Shown(ProductVersion.Open("pub", release).PublicateShow);

            // The shown text names the release as product and four-part number.
            Assert.Contains("Публикация pub.8.5.1.0", shown);
            Assert.Contains("Выполнено.", shown);
            // Publishing leaves one full zip under the two-part project folder, with the product
            // ID uppercased in the file name.
            Assert.Single(Directory.GetFiles(Storage.At("storage/product/pub/8.5"), "PUB *.full.zip"));
        }

        [Fact]
        public void AboutShowsVersion()
        {
            Version draft = Storage.Draft("about", new Version(8, 1, 6));
            ProductVersion version = ProductVersion.Open("about", draft);
            version.FixChange("изменение");

            string shown = Storage.Shown(version.About);

            // Shown prefixes each form with its type name, so About is expected to open a WebForm.
            Assert.StartsWith("WebForm: ", shown);
        }

        /// <summary>
        /// Runs a program with redirected output and returns what it printed. Output is read to the
        /// end before waiting, so a full pipe cannot stall the child. A non-zero exit code fails
        /// the test.
        /// </summary>
        static string Example(string exe, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        [Fact]
        public void ExampleKnowsStart()
        {
            Storage.Draft("st", new Version(8, 6, 1));

            string output = Example(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.exe"), "product=st version=8.6.1 uri=" + Workplace.Uri + " company=comp");

            Assert.Contains("Продукт: st\nВерсия: 8.6.1\nРабочая версия: 8.6.1.0\n", output);
            Assert.Contains("Релиз: 8.6.1.0", output);
            string bin = Storage.At("storage/products/st/8.6.1/bin");
            Directory.CreateDirectory(bin);
            foreach (string f in new[] { "example.exe", "Domino.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(bin, f));
            // The copy runs from the draft's bin folder with an empty product=, and is still
            // expected to name product st.
            Assert.Contains("Продукт: st\n", Example(Path.Combine(bin, "example.exe"), "product= version=8.6.1"));
        }
    }
}
