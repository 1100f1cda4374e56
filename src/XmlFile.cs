/*
 * Binds an XmlReadWrite document to one file on disk. Every constructor parses the file
 * immediately, and the source-based constructor first copies or unzips the file when it is absent.
 * Save writes back to the same path and records its last-write time. Update compares that time
 * with the disk and, on any difference, re-reads the file between the OnStartUpdate and
 * OnEndUpdate hooks. The Write overloads send the same XML to a zip entry, a stream or another
 * path.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Domino
{
    public class XmlFile : XmlReadWrite
    {
        /// <summary>
        /// Lowercased copy of the file name; it is compared with lowercased zip entry names and
        /// becomes the entry name in Write(ZipStorer).
        /// </summary>
        public readonly string FileName = null;
        public readonly FileInfo File;

        /// <summary>
        /// The constructors leave this at its default, so CheckForUpdate reports a change until
        /// Save or Update records the real time.
        /// </summary>
        public DateTime ModifyTime;

        public XmlFile(FileInfo file, string header) : base(header) 
        {
            this.FileName = file.Name.ToLower();
            this.File = file;
            // Read errors are swallowed because throw_exception is false, so a missing or
            // malformed file leaves the object in its default state.
            this.Read_From_File(this.File.FullName, false);
        }

        public XmlFile(string directory, string filename, string header)
            : base(header)
        {
            this.FileName = filename.ToLower();
            this.File = new FileInfo(Path.Combine(directory, filename));
            this.Read_From_File(this.File.FullName, false);
        }

        public XmlFile(string source, string directory, string filename, string header)
            : base(header)
        {
            this.FileName = filename.ToLower();
            this.File = new FileInfo(Path.Combine(directory, filename));
            // Only a missing file is fetched from source; an existing copy is kept and read as is.
            if(File.Exists == false) ExtractFileFromSource(source);
            this.Read_From_File(this.File.FullName, false);
        }

        public bool Exists
        {
            get
            {
                return File.Exists;
            }
        }

        private void ExtractFileFromSource(string source)
        {
            if (Path.GetExtension(source).ToLower() != ".zip")
            {
                // A source that is not a .zip is treated as a directory holding a file of the same
                // name, and the copy overwrites the target.
                System.IO.File.Copy(Path.Combine(source, File.Name), File.FullName, true);
            }
            else
            {
                using (ZipStorer zip = ZipStorer.Open(source, FileAccess.Read))
                {
                    foreach (ZipStorer.ZipFileEntry entry in zip.ReadCentralDir())
                    {
                        // Zip entries are matched case-insensitively against FileName and
                        // extracted to the target path.
                        if (entry.FilenameInZip.ToLower() == FileName)
                            zip.ExtractFile(entry, File.FullName);
                    }
                }
            }
        }

        public void Write(ZipStorer zip)
        {
            this.Write_To_Zip(zip, this.FileName);
        }

        public void Write(Stream stream)
        {
            this.Write_To_Stream(stream);
        }

        public void Write(string file)
        {
            this.Write_To_File(file);
        }

        public void Save()
        {
            this.Write_To_File(this.File.FullName);
            // Recording the time of this write keeps the next CheckForUpdate from reporting the
            // object's own save as a change.
            ModifyTime = GetModifyTime();
        }

        public void Save(string directory)
        {
            // Writes a copy elsewhere; File and ModifyTime stay unchanged.
            this.Write_To_File(Path.Combine(directory, this.File.Name));
        }

        public bool Update()
        {
            if (CheckForUpdate())
            {
                // Runs before re-reading, while the previously read state is still in place.
                OnStartUpdate();
                Read_From_File(File);
                ModifyTime = GetModifyTime();
                OnEndUpdate();
                return true;
            }
            else return false;
        }

        protected virtual void OnStartUpdate()
        {
        }

        protected virtual void OnEndUpdate()
        {
        }

        public bool CheckForUpdate()
        {
            DateTime t = GetModifyTime();
            // Any difference, older or newer, counts as an update.
            return ModifyTime != t;
        }

        public DateTime GetModifyTime()
        {
            return System.IO.File.GetLastWriteTime(File.FullName);
        }
    }
}
