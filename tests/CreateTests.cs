using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Domino.Tests
{
    public class CreateTests
    {
        [Fact]
        public void NextReleaseOfDraft()
        {
            Version draft = Storage.Draft("rel", new Version(8, 1, 1));

            Version release = CREATE.CreateNextRelease("rel", draft, "первый");

            Assert.Equal(new Version(8, 1, 1, 0), release);
            using (ZipArchive zip = ZipFile.OpenRead(LOCATION.FILE.PRODUCT_RELEASE("rel", release)))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("version.info.xml", names);
                Assert.Contains("project/rel/main.prj", names);
                Assert.Contains("bin/domino8.exe", names);
                Assert.DoesNotContain("bin/old.sft", names);
                Assert.DoesNotContain("bin/hethasp.ini", names);
                Assert.DoesNotContain("bin/tnsnames.ora", names);
            }
            Assert.Equal(new Version(8, 1, 1, 1), CREATE.CreateNextRelease("rel", draft, "второй"));
        }
    }
}
