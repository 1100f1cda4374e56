// Замена стороннего класса ZipStorer (однофайловый zip, не поставляется через NuGet):
// только вызываемые проектом члены, работа передана System.IO.Compression.ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        public enum Compression { Store, Deflate }

        public class ZipFileEntry
        {
            public string FilenameInZip;
            public long FileSize;
            internal ZipArchiveEntry Entry;
        }

        private FileStream stream;
        private ZipArchive archive;
        private string comment;

        private ZipStorer(FileStream stream, ZipArchiveMode mode, string comment)
        {
            this.stream = stream;
            this.comment = comment;
            archive = new ZipArchive(stream, mode, true, Encoding.UTF8);
        }

        public static ZipStorer Create(string file, string comment)
        {
            return new ZipStorer(new FileStream(file, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create, comment);
        }

        public static ZipStorer Open(string file, FileAccess access)
        {
            if (access == FileAccess.Read)
                return new ZipStorer(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read), ZipArchiveMode.Read, null);
            return new ZipStorer(new FileStream(file, FileMode.Open, FileAccess.ReadWrite), ZipArchiveMode.Update, null);
        }

        private static string entry_name(string filename_in_zip)
        {
            return filename_in_zip.Replace('\\', '/').TrimStart('/');
        }

        private static CompressionLevel level(Compression method)
        {
            return method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
        }

        /// <summary>
        /// The comment argument is ignored here, whereas ZipStorer stores it as the file's comment
        /// in the central directory.
        /// </summary>
        public void AddFile(Compression method, string path, string filename_in_zip, string comment)
        {
            archive.CreateEntryFromFile(path, entry_name(filename_in_zip), level(method));
        }

        /// <summary>
        /// The comment argument is ignored here too, whereas ZipStorer keeps it with the stored
        /// entry.
        /// </summary>
        public void AddStream(Compression method, string filename_in_zip, Stream source, DateTime modify_time, string comment)
        {
            ZipArchiveEntry entry = archive.CreateEntry(entry_name(filename_in_zip), level(method));
            entry.LastWriteTime = modify_time;
            using (Stream s = entry.Open())
                source.CopyTo(s);
        }

        /// <summary>
        /// Only the name and size are filled in, whereas ZipStorer's entries also carry fields such
        /// as the comment and modification time.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry e in archive.Entries)
                entries.Add(new ZipFileEntry { FilenameInZip = e.FullName, FileSize = e.Length, Entry = e });
            return entries;
        }

        public void ExtractFile(ZipFileEntry entry, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            entry.Entry.ExtractToFile(path, true);
        }

        public void ExtractFile(ZipFileEntry entry, Stream target)
        {
            using (Stream s = entry.Entry.Open())
                s.CopyTo(target);
        }

        /// <summary>Закрывает архив; комментарий архива пишется в запись конца центрального каталога</summary>
        public void Close()
        {
            if (archive == null) return;
            archive.Dispose();
            archive = null;
            if (!string.IsNullOrEmpty(comment))
            {
                byte[] text = Encoding.UTF8.GetBytes(comment);
                stream.Seek(-2, SeekOrigin.End);
                stream.Write(BitConverter.GetBytes((ushort)text.Length), 0, 2);
                stream.Write(text, 0, text.Length);
            }
            stream.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
