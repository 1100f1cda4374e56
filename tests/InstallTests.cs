/*
 * Checks release installation on the workplace. A second install of the same release reports
 * false, and root.ini is rewritten for the install folder. A missing release zip throws and leaves
 * the product not installed.
 */
using System;
using System.IO;
using Xunit;

namespace Domino.Tests
{
    public class InstallTests
    {
        [Fact]
        public void ReleaseInstalledOnce()
        {
            Version draft = Storage.Draft("inst", new Version(7, 1, 1));
            Storage.Write("storage/products/inst/7.1.1/project/root.ini", "[main]\nRoot = c:\\old\nname=inst");
            Version release = CREATE.CreateNextRelease("inst", draft, "");

            Assert.True(UPDATE.InstallRelease("inst", release));
            Assert.False(UPDATE.InstallRelease("inst", release));

            string folder = Workplace.DIRECTORY.PRODUCT_VERSION("inst", release);
            // The key written as "Root" comes back as uppercase ROOT pointing at the installed
            // folder, while other lines stay as written.
            Assert.Equal(new[] { "[main]", "ROOT=" + folder, "name=inst" }, File.ReadAllLines(Path.Combine(folder, "project", "root.ini")));
        }

        [Fact]
        public void MissingReleaseZip()
        {
            Version release = new Version(8, 9, 9, 0);

            Assert.ThrowsAny<IOException>(() => UPDATE.InstallRelease("rel", release));
            Assert.False(Workplace.Run.IsProductInstalled("rel", release));
        }
    }
}
