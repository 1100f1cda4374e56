/*
 * Models products and their versions as cached objects, each backed by XML description files read
 * through the XmlFile base. Product.Open and ProductVersion.Open return one shared instance per
 * key. ProductInfo reads the product's display name and program file and derives the product type
 * from the program. ProductVersion lazily opens its version description and a change Protocol,
 * chosen by whether the version is a release. It can append change records, copy a release package
 * to an archive folder, or render its change history as HTML. Protocol holds Record entries in
 * memory, and they reach the file only when Save is called.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace Domino
{
	#region CLASSES
	public class Product
	{
		/// <summary>
		/// Cache keyed by lower-cased product id, created on first Open.
		/// </summary>
		private static Dictionary<string, Product> products = null;
		public readonly string ID = null;
		private Product(string ID)
		{
			// ID is lower-cased, but ProductInfo receives the id exactly as passed, so its folder
			// lookup uses the caller's casing.
			this.ID = ID.ToLower();
			Info = new ProductInfo(ID);
		}
		public override string ToString()
		{
			return ID;
		}
		/// <summary>
		/// Open("ABC") and Open("abc") return the same instance, because the key and the stored ID
		/// are both lower-cased.
		/// </summary>
		public static Product Open(string id)
		{
			if (products == null)
				products = new Dictionary<string, Product>();
			Product product;
			if (products.TryGetValue(id.ToLower(), out product))
				return product;
			else
			{
				product = new Product(id);
				products.Add(product.ID, product);
				return product;
			}
		}
		public readonly ProductInfo Info;
	}
	public class ProductInfo : XmlFile 
	{
		public readonly ProductType ProductType ;
		public readonly string ProductID;
		public string Name = string.Empty;
		public string ProgramFileName = null;
		/// <summary>
		/// Field initializers run before the base constructor. If the base constructor fills the
		/// fields through ReadHeader, those values survive to the checks below.
		/// </summary>
		public ProductInfo(string product_id)
			: base(LOCATION.DIRECTORY.PRODUCT(product_id), "product.info.xml", "product.info") 
		{
			this.ProductID = product_id.ToLower();
			// A missing or blank program attribute counts as domino8.exe, so the product type
			// defaults to Domino8Product.
			if (string.IsNullOrWhiteSpace(ProgramFileName)) ProgramFileName = "domino8.exe"; // Нужно именно так, если прочитали из описания файла
			// ReadHeader lower-cases the program name, so a file value such as "Domino77.EXE"
			// still matches here. Any other program name gives ProductType.Other.
			switch (ProgramFileName)
			{
				case "domino8.exe":
					ProductType = ProductType.Domino8Product;
					break;
				case "domino77.exe":
					ProductType = ProductType.Domino77Product;
					break;
				default:
					ProductType = ProductType.Other;
					break;
			}
		}
		/// <summary>
		/// Признак необходимости указания соединения с базой данных. Некоторые приложения не работают с прикладной базой.
		/// </summary>
		public bool DatabaseNeeded { get { return this.ProductID != ".domino" && this.ProgramFileName != "domino77.exe"; } }
		#region READ
		protected override void ReadHeader(XmlReader r)
        {
            // Attribute names are matched case-insensitively, and unknown attributes are ignored.
            while (r.MoveToNextAttribute())
            {
                switch (r.Name.ToLower())
                {
                    case "name":
                        Name = r.Value;
                        break;
                    case "program":
                        ProgramFileName = r.Value.ToLower();
                        break;
					default:
						break;
                }
            }
        }
		protected override void WriteContent(XmlWriter w)
		{
			XmlReadWrite.WriteAttributeString(w, "name", Name);
			XmlReadWrite.WriteAttributeString(w, "program", ProgramFileName);
		}
		#endregion READ
	}
	public class ProductVersion
	{
		/// <summary>
		/// Cache keyed by VERSION.FULL_NAME of product and version, shared by all products.
		/// </summary>
		private static Dictionary<string, ProductVersion> _versions_ = null;
		private VersionInfo _info_ = null;
		private const string CHANGES = "changes";

		private Protocol _changes = null;
		private Protocol.Record PublicateInfo = null;
		public readonly string ProductID;
		public readonly Version ID;
		private ProductVersion(string product_id, Version id)
		{
			ProductID = product_id;
			ID = id;
		}
		/// <summary>
		/// Returns null when either argument is null; otherwise every call with the same full name
		/// returns the same object.
		/// </summary>
		public static ProductVersion Open(string product_id, Version id)
		{
			if (id == null || product_id == null)
				return null;
			if (_versions_ == null)
				_versions_ = new Dictionary<string, ProductVersion>();
			ProductVersion version;
			string key = VERSION.FULL_NAME(product_id, id);
			if (_versions_.TryGetValue(key, out version))
				return version;
			else
			{
				version = new ProductVersion(product_id, id);
				_versions_[key] = version;
				return version;
			}
		}
		private readonly ProductVersion[] no_versions = new ProductVersion[] {};
		private Log Log = Domino.Log.WorkplaceLog;
		public string FullName { get { return VERSION.FULL_NAME(ProductID, ID); } }
		public VersionInfo Info
		{
			get
			{
				// Built on first access. A release is described from its release package plus the
				// local workplace folder, and any other version is described from the local
				// workplace folder alone.
				if (_info_ == null)
				{
					if (VERSION.IS_RELEASE(this.ID))
						_info_ = new VersionInfo(LOCATION.FILE.PRODUCT_RELEASE(ProductID, ID), Workplace.DIRECTORY.PRODUCT_VERSION(ProductID, ID));
					else
						_info_ = new VersionInfo(Workplace.DIRECTORY.PRODUCT_VERSION(ProductID, ID));
				}
				return _info_;
			}
		}
		public Protocol Changes
		{
			get
			{
				if (_changes == null)
				{
					// A release reads its change protocol from the release package plus the
					// workplace folder. Any other version uses the version folder at LOCATION, not
					// the workplace copy.
					if (VERSION.IS_RELEASE(ID))
						_changes = new Protocol(LOCATION.FILE.PRODUCT_RELEASE(ProductID, ID), Workplace.DIRECTORY.PRODUCT_VERSION(ProductID, ID), CHANGES);
					else
						_changes = new Protocol(LOCATION.DIRECTORY.PRODUCT_VERSION(ProductID, ID), CHANGES);
				}
				return _changes;
			}
		}
		/// <summary>
		/// The last record in list order, or null when the protocol holds none.
		/// </summary>
		public Protocol.Record ChangeInfo { get { return Changes.Records().LastOrDefault(); } }
		public string PublicatedFilePath { get { return Resource.ProductsPath(Workplace.Uri, ProductID, FullName + ".zip"); } }
		public bool Publicated { get { return File.Exists(PublicatedFilePath); } }
		/// <summary>
		/// Load clears and rereads the file before adding, so Save writes the file's current
		/// records plus the new ones rather than an older in-memory list. Blank or whitespace
		/// comments are skipped, and each other comment becomes its own CHANGE record against
		/// FullName.
		/// </summary>
		public void FixChange(params string[] comments)
		{
			Changes.Load();
			foreach (string comment in comments)
			{
				if (!string.IsNullOrWhiteSpace(comment)) 
					this.Changes.Add(Protocol.CHANGE, FullName , comment);
			}
			Changes.Save();
		}
		public override string ToString()
		{
			// Projects and drafts get a suffix after the version, such as "(Проект)" or "(Макет)".
			// Releases show the bare version.
			if (VERSION.IS_PROJECT(ID))
				return string.Format("{0} (Проект)", ID);
			else if (VERSION.IS_DRAFT(ID))
				return string.Format("{0} (Макет)", ID);
			else
				return ID.ToString();
		}
		/// <summary>
		/// Публикация версии с показом окна сообщений
		/// </summary>
		public void PublicateShow()
		{
			MessageForm.Show(string.Format("Публикация {0}", FullName), Publicate);
		}
		/// <summary>
		/// Публикация версии: копирование пакета релиза в архив
		/// </summary>
		public void Publicate()
		{
			// Only releases are archived; other versions return without doing anything.
			if (!VERSION.IS_RELEASE(ID))
				return;
			PublicateInfo = new Protocol.Record(Protocol.PUBLICATE, FullName);
			DateTime created = DateTime.Now;
			string old_file_name = string.Format("{0} {1}.full.zip", ProductID.ToUpper(), created.ToString("yyyy-MM-dd HH-mm"));
			string old_file_path = Path.Combine(
				LOCATION.DIRECTORY.OLD_PRODUCTS, ProductID, ID.Major.ToString() + "." + ID.Minor.ToString(), old_file_name);
			string file_path = LOCATION.FILE.PRODUCT_RELEASE(ProductID, ID);
			// File.Copy does not overwrite, so publishing the same product twice within one minute
			// fails on the copy. Any failure is shown and logged, not thrown.
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(old_file_path));
				File.Copy(file_path, old_file_path);
			}
			catch (Exception e)
			{
				Domino.Log.WorkplaceLog.Show("Публикация {0} : {1}", FullName, e.Message);
			}
		}
		public void About()
		{
			HtmlWriter w = new HtmlWriter();
			w.WriteLine("<table>");
			w.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", "Продукт", ProductID);
			w.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", "Версия", ID);
			if (ChangeInfo != null) w.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", "Дата последнего изменения", ChangeInfo.Date);
			w.WriteLine("</table>");
			if (!Changes.Empty)
			{
				// Starts at the default DateTime, so the first record prints a date heading unless
				// its date is that default.
				DateTime last_date = new DateTime();
				w.WriteLine("<table>");
				// Records are listed newest first, and a date heading is emitted each time the
				// calendar day changes between consecutive records.
				foreach (var r in Changes.Records().OrderByDescending(p => p.Date)) 
				{
					if (last_date.Date != r.Date.Date)
					{
						last_date = r.Date;
						w.WriteLine("<div class=\"date\">{0}</div>", r.Date.ToShortDateString());
					}
					w.WriteLine("<div class=\"text\">{0}<br /></div>", r.Description);
				}
				w.WriteLine("</table>");
			}
			w.Close();
			new WebForm(w.ToString()).ShowDialog();
		}
	}
	public class Protocol : XmlFile
	{
		public const string CHANGE = "change";
		public const string PUBLICATE = "publicate";
		public const string CREATE = "create";

		/// <summary>
		/// One protocol entry. The action becomes the XML element name, and the other fields become
		/// short attributes.
		/// </summary>
		public class Record
		{
			private const string MACHINE_NAME = "comp";
			private const string USER_NAME = "usr";
			private const string WORKPLACE_NAME = "wp";
			private const string DESCRIPTION = "txt";
			private const string DATE = "date";
			private const string OBJECT = "obj";
			public readonly string ActionName;
			public readonly string ObjectName;
			public readonly string UserName;
			public readonly string MachineName;
			public readonly string WorkplaceName;
			public readonly DateTime Date;
			public string Description = string.Empty;
			/// <summary>
			/// A new record is stamped with the current machine, user, workplace name and time.
			/// </summary>
			public Record(string action, string o)
			{
				ActionName = action.ToLower();
				ObjectName = o;
				MachineName = Environment.MachineName;
				UserName = Environment.UserName;
				WorkplaceName = Workplace.Name;
				Date = DateTime.Now;
			}
			/// <summary>
			/// Rebuilds a record from the element at the reader's position. The element name
			/// becomes the action, and the object name is lower-cased. A date that does not parse
			/// leaves Date at its default value.
			/// </summary>
			public Record(XmlReader r)
			{
				ActionName = r.Name.ToLower();
				try 
	            { 
		            while (r.MoveToNextAttribute())
					{
						switch (r.Name.ToLower())
						{
							case OBJECT:
								this.ObjectName = r.Value.ToLower();
								break;
							case MACHINE_NAME:
								this.MachineName = r.Value;
								break;
							case USER_NAME:
								this.UserName = r.Value;
								break;
							case WORKPLACE_NAME:
								this.WorkplaceName = r.Value;
								break;
							case DESCRIPTION:
								this.Description = r.Value;
								break;
							case DATE:
								DateTime.TryParse(r.Value, out Date);
								break;
							default:
								break;
						}
					}
		            // Moves the reader back from the attributes to the element, so the caller
		            // continues reading from the element.
		            r.MoveToElement();
	            }
	            catch {}
			}
			public void WriteElement(XmlWriter w)
			{
				w.WriteStartElement(this.ActionName);
				// Object and description are written only when not blank. Date uses the current
				// culture's format, which is also what TryParse reads by default.
				if (!string.IsNullOrWhiteSpace(ObjectName)) w.WriteAttributeString(OBJECT, ObjectName);
				w.WriteAttributeString(MACHINE_NAME, MachineName);
				w.WriteAttributeString(USER_NAME, UserName);
				w.WriteAttributeString(WORKPLACE_NAME, WorkplaceName);
				w.WriteAttributeString(DATE, Date.ToString());
				if (!string.IsNullOrWhiteSpace(Description)) w.WriteAttributeString(DESCRIPTION, Description);
				w.WriteEndElement();
			}
		}
		private List<Record> records = new List<Record>();

		public Protocol(string folder, string name)
			: base(folder, name, "protocol")
		{
		}
		/// <summary>
		/// Takes an extra source argument, which ProductVersion passes as the release package path.
		/// </summary>
		public Protocol(string source, string folder, string name) : base(source, folder, name, "protocol") { }
		public IEnumerable<Record> Records()
		{
			return records;
		}
		public bool Empty { get { return records.Count == 0; } }
		/// <summary>
		/// Добавить запись в протокол
		/// Чтобы попасть в файл нужно его сохранить
		/// </summary>
		/// <param name="op">Действие</param>
		/// <param name="object_name">Объект</param>
		/// <param name="description">Описание</param>
		public Record Add(string op, string object_name, string description)
		{
			var record = new Record(op, object_name);
			record.Description = description;
			records.Add(record);
			return record;
		}
		/// <summary>
		/// Загрузить записи из файла
		/// </summary>
		public void Load()
		{
			// Clears first, so loading twice does not duplicate records.
			records.Clear();
			Read_From_File(File);
		}
		/// <summary>
		/// Every child element becomes a Record whatever its name, because the element name is
		/// stored as the action.
		/// </summary>
		protected override void ReadElement(XmlReader r, string name)
		{
			records.Add(new Record(r));
		}
		protected override void WriteContent(XmlWriter w)
		{
			foreach (var rec in records) rec.WriteElement(w);
		}
	}
	#endregion CLASSES
}
