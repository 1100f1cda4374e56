using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Domino.Tests
{
    public class DirectoryTests
    {
        [Fact]
        public void UpdateKeepsNewerAndZipRoundTrip()
        {
            string src = Storage.At("dir/src"), dest = Storage.At("dir/dest");
            Storage.Write("dir/src/new.txt", "src");
            Storage.Write("dir/src/sub/old.txt", "src");
            Storage.Write("dir/dest/sub/old.txt", "dest");
            File.SetLastWriteTime(Path.Combine(src, "sub", "old.txt"), DateTime.Now.AddHours(-1));

            DIRECTORY.UpdateDirectory(src, dest);

            Assert.Equal("src", File.ReadAllText(Path.Combine(dest, "new.txt")));
            Assert.Equal("dest", File.ReadAllText(Path.Combine(dest, "sub", "old.txt")));

            string zip = Storage.At("dir/dest.zip"), copy = Storage.At("dir/copy");
            DIRECTORY.CreateZipFile(zip, dest);
            DIRECTORY.ExtractZipFile(zip, copy);

            Func<string, string[]> files = d => Directory.GetFiles(d, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(d.Length) + "=" + File.ReadAllText(f)).OrderBy(f => f).ToArray();
            Assert.Equal(files(dest), files(copy));
        }
    }
}
