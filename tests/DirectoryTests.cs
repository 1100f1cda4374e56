/*
 * Covers DIRECTORY helpers in one pass: UpdateDirectory merging, a zip round trip, copying into a
 * ZipStorer with a per-file callback, and GetFileNames matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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
            // The empty file goes into the zip too, so the round trip also covers a zero-length
            // entry.
            Storage.Write("dir/dest/empty.txt", "");
            // The source copy of sub/old.txt is made an hour older, so UpdateDirectory is expected
            // to add new.txt but keep the newer destination copy.
            File.SetLastWriteTime(Path.Combine(src, "sub", "old.txt"), DateTime.Now.AddHours(-1));

            DIRECTORY.UpdateDirectory(src, dest);

            Assert.Equal("src", File.ReadAllText(Path.Combine(dest, "new.txt")));
            Assert.Equal("dest", File.ReadAllText(Path.Combine(dest, "sub", "old.txt")));

            string zip = Storage.At("dir/dest.zip"), copy = Storage.At("dir/copy");
            DIRECTORY.CreateZipFile(zip, dest);
            DIRECTORY.ExtractZipFile(zip, copy);

            // Each file becomes its path relative to the folder plus "=" and its text, sorted, so
            // the comparison ignores the root folder and enumeration order.
            Func<string, string[]> files = d => Directory.GetFiles(d, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(d.Length) + "=" + File.ReadAllText(f)).OrderBy(f => f).ToArray();
            Assert.Equal(files(dest), files(copy));

            List<string> added = new List<string>();
            using (ZipStorer zip_storer = ZipStorer.Create(Storage.At("dir/out.zip"), ""))
                DIRECTORY.CopyDirectory(dest, "", zip_storer, null, added.Add);
            // The callback is expected to receive paths relative to dest, built with the platform
            // separator.
            Assert.Contains(Path.Combine("sub", "old.txt"), added);

            Storage.Write("names/log.catalog.txt", "");
            // For log.catalog.txt with prefix "log" and extension "txt", only the middle part
            // "catalog" is expected back.
            Assert.Equal(new[] { "catalog" }, DIRECTORY.GetFileNames(Storage.At("names"), "log", "txt"));
        }
    }
}
