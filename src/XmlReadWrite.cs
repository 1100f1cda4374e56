/*
 * Base for XML documents whose root element is named by Header. Subclasses override three methods:
 * ReadHeader, which sees the reader on the root element; ReadElement, which receives every later
 * start element with its name lowercased; and WriteContent, which writes between the root's start
 * and end tags. Reads come from a file, a stream or one entry of a zip archive, and writes go to a
 * file, a stream or a new deflated zip entry. Static overloads take delegates instead of the
 * virtual methods, so callers can supply their own header and element handling.
 */
using System;
using System.IO;
using System.Xml;
using System.IO.Compression;

namespace Domino
{
    public class XmlReadWrite
    {
        /// <summary>
        /// Root element name used by every instance write.
        /// </summary>
        public readonly string Header = null;

        public XmlReadWrite(string header)
        {
            this.Header = header;
        }

        protected void Read_From_Zip(string zip_file, string filename)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipStorer zip = ZipStorer.Open(zip_file, FileAccess.Read))
            {
                foreach (ZipStorer.ZipFileEntry entry in zip.ReadCentralDir())
                {
                    // Entry names compare case-insensitively and only the first match is read; a
                    // missing entry leaves the object unchanged.
                    if (entry.FilenameInZip.ToLower() == filename.ToLower())
                    {
                        zip.ExtractFile(entry, stream);
                        // Extraction leaves the position at the end, so the stream is rewound
                        // before parsing.
                        stream.Seek(0, SeekOrigin.Begin);
                        this.Read_From_Stream(stream);
                        break;
                    }
                }
            }
        }

        protected static void Read_From_Stream(Stream stream, Action<XmlReader> head_reader, Action<XmlReader, string> element_reader = null)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // head_reader runs only when the document has content; element_reader is optional,
                // and without it the body is not walked.
                if (reader.MoveToContent() != XmlNodeType.None) head_reader(reader);
                if (element_reader != null)
                    while (reader.Read())
                    {
                        if (reader.IsStartElement()) element_reader(reader, reader.Name.ToLower());
                    }
                reader.Close();
            }
        }

        protected void Read_From_Stream(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // MoveToContent skips the prolog and stops on the root element, so ReadHeader can
                // read its attributes.
                if (reader.MoveToContent() != XmlNodeType.None) ReadHeader(reader);
                while (reader.Read())
                {
                    // The first Read moves past the root, so the root is never passed to
                    // ReadElement. Nested elements at any depth are passed with lowercased names,
                    // e.g. <Item> arrives as 'item'.
                    if (reader.IsStartElement()) ReadElement(reader, reader.Name.ToLower());
                }
            }
        }

        protected void Read_From_File(FileInfo file)
        {
            Read_From_File(file.FullName, false);
        }

        protected void Read_From_File(string file, bool throw_exception = false)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    if (reader.MoveToContent() != XmlNodeType.None) ReadHeader(reader);
                    while (reader.Read())
                    {
                        if (reader.IsStartElement()) ReadElement(reader, reader.Name.ToLower());
                    }
                
                }
            }
            catch (Exception e) 
            {
                // With throw_exception false, a missing file or malformed XML is swallowed, and
                // whatever ReadHeader and ReadElement already processed stays.
                if (throw_exception) throw e;
            }
        }

        protected virtual void WriteContent(XmlWriter w)
        {
        }

        protected virtual void ReadHeader(XmlReader r)
        {
        }

        protected virtual void ReadElement(XmlReader r, string name)
        {
        }

        /// <summary>
        /// A null object, or one whose text is empty or whitespace, writes no attribute, so readers
        /// see the attribute as absent rather than blank.
        /// </summary>
        protected static void WriteAttributeString(XmlWriter w, string name,  object o)
        {
            if (o != null)
            {
                string s = o.ToString();
                if (!string.IsNullOrWhiteSpace(s)) w.WriteAttributeString(name, s);
            }
        }
        /// <summary>
        /// String arguments bind to this overload and follow the same blank-value rule.
        /// </summary>
        protected static void WriteAttributeString(XmlWriter w, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))  w.WriteAttributeString(name, value);
        }

        protected void Write_To_Zip(ZipStorer zip, string filename)
        {
            // The document is serialized to memory first, then rewound so that AddStream reads it
            // from the start.
            MemoryStream stream = new MemoryStream();
            this.Write_To_Stream(stream);
            stream.Seek(0, SeekOrigin.Begin);
            // The entry is deflated and timestamped with the current local time.
            zip.AddStream(ZipStorer.Compression.Deflate, filename, stream, DateTime.Now, null);
        }

        protected static void Write_To_Stream(Stream stream, string header, Action<XmlWriter> writer)
        {
            // No XML declaration is written and the output is indented; the instance writers use
            // the same settings.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = true,
            };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement(header);
                writer(w);
                w.WriteEndElement();
                w.Close();
            }
        }

        protected static void Write_To_File(string file, string header, Action<XmlWriter> writer)
        {
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = true,
            };
            using (XmlWriter w = XmlWriter.Create(file, settings))
            {
                w.WriteStartElement(header);
                writer(w);
                w.WriteEndElement();
                w.Close();
            }
        }

        protected void Write_To_Stream(Stream stream)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Indent = true,
                };
                using (XmlWriter w = XmlWriter.Create(stream, settings))
                {
                    w.WriteStartElement(this.Header);
                    this.WriteContent(w);
                    w.WriteEndElement();
                    w.Close();
                }
            }
            catch (Exception e)
            {
                // Any write failure is rethrown as a new Exception whose message carries Header
                // and the original message, with the original kept as InnerException.
                throw new Exception(string.Format("Ошибка записи {0} : {1}", this.Header, e.Message), e);
            }
        }

        protected void Write_To_File(string file)
        {
            // Creates the parent folder first, so writing into a directory that does not yet exist
            // does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = true,
            };
            using (XmlWriter w = XmlWriter.Create(file, settings))
            {
                w.WriteStartElement(this.Header);
                this.WriteContent(w);
                w.WriteEndElement();
                w.Close();
            }
        }
    }
}
