/*
 * Keeps per-user defaults in defaults\defaults.xml under the workplace path: a config ID, one
 * entry per product and config with its version and database, and a saved size per form. DEFAULTS
 * creates a single Defaults object on first access. Defaults is loaded through the XmlFile base,
 * which hands the root attributes to ReadHeader and child elements to ReadElement, and is written
 * back by WriteContent. Product and Form return the stored entry or create and register a new one,
 * so callers' changes to it are included in what WriteContent writes.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Domino
{
	public static class DEFAULTS
	{
		#region Fields
		public static Defaults Defaults
		{
			get
			{
				if (defaults == null)
					defaults = new Defaults ();
				return defaults;
			}
		}
		
		static Defaults defaults = null;
		#endregion
	}
	
	public class ProductDefaults
	{
		public string ConfigID;
		public string ProductID;
		public Version VersionID;
		public string DatabaseID;
		
		public ProductDefaults(WorkplaceConfig config, string product_id)
		{
			ConfigID = config.ID;
			ProductID = product_id;
			VersionID = null;
			DatabaseID = null;
		}
		
		public ProductDefaults(XmlReader reader)
		{
			ConfigID = reader.GetAttribute("config");
			ProductID = reader.GetAttribute("id");
			DatabaseID = reader.GetAttribute("database");
			// A missing or malformed version attribute leaves VersionID null instead of failing
			// the whole load.
			try { VersionID = new Version(reader.GetAttribute("version")); }
			catch { VersionID = null; }
		}
		
		public void Write(XmlWriter writer)
		{
			writer.WriteAttributeString("id", ProductID);
			writer.WriteAttributeString("config", ConfigID);
			if (VersionID != null)
				writer.WriteAttributeString("version", VersionID.ToString());
			if (DatabaseID != null)
				writer.WriteAttributeString("database", DatabaseID);
		}
	}
	
	public class FormDefaults
	{
		public string ID = null;
		public Size Size = Size.Empty;
		
		public FormDefaults(string id)
		{
			ID = id;
		}
		
		public FormDefaults(XmlReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name.ToLower())
				{
					case "id": ID = reader.Value; break;
					case "size":
						try
						{
							// The value is expected as width,height, for example 800,600. A part
							// that does not parse becomes 0, so abc,600 gives 0 by 600. A value
							// without a comma throws on pair[1], the exception is caught, and Size
							// stays empty.
							string[] pair = reader.Value.Split(',');
							int w, h;
							int.TryParse(pair[0], out w);
							int.TryParse(pair[1], out h);
							Size = new Size(w, h);
						}
						catch { }
						break;
				}
			}
		}
		
		public void SetSize(Form form)
		{
			// An empty size means none was saved, so the form keeps its current size.
			if (Size.IsEmpty)
				return;
			
			form.Size = Size;
		}
		
		public void Write(XmlWriter writer)
		{
			writer.WriteAttributeString("id", ID);
			if (!Size.IsEmpty)
				writer.WriteAttributeString("size", string.Format("{0},{1}", Size.Width, Size.Height));
		}
	}
	
	public class ProductDefaultsComparer : IComparer<ProductDefaults>
	{
		public int Compare(ProductDefaults x, ProductDefaults y)
		{
			int conf = x.ProductID.CompareTo(y.ProductID);
			if (conf != 0)
				return conf;
			return x.ConfigID.CompareTo(y.ConfigID);
		}
	}
	
	public class Defaults : XmlFile
	{
		public string ConfigID = null;
		/// <summary>
		/// Entries are ordered by ProductID, then ConfigID. An entry with the same pair as one
		/// already held is not added, so the first one loaded wins; a null ProductID or ConfigID
		/// makes the comparer throw.
		/// </summary>
		SortedSet<ProductDefaults> products = new SortedSet<ProductDefaults> (new ProductDefaultsComparer());
		/// <summary>
		/// Form IDs match regardless of case, and a later form element with the same ID replaces
		/// the earlier one.
		/// </summary>
		SortedList<string, FormDefaults> forms = new SortedList<string, FormDefaults>(StringComparer.OrdinalIgnoreCase);
		
		public Defaults() : base(Path.Combine(CONST.WORKPLACE_PATH, "defaults"), "defaults.xml", "defaults")
		{
		}
		
		protected override void ReadHeader(XmlReader r)
		{
			while (r.MoveToNextAttribute())
			{
				switch (r.Name.ToLower())
				{
					// The config ID is stored lower-cased.
					case "config": ConfigID = r.Value.ToLower(); break;
				}
			}
		}
		
		protected override void ReadElement(XmlReader r, string name)
		{
			switch (name)
			{
				case "product": products.Add(new ProductDefaults (r)); break;
				case "form": FormDefaults def = new FormDefaults(r); forms[def.ID] = def; break;
			}
		}
		
		protected override void WriteContent(XmlWriter w)
		{
			XmlReadWrite.WriteAttributeString(w, "config", ConfigID);
			
			foreach (ProductDefaults pd in products)
			{
				w.WriteStartElement("product");
				pd.Write(w);
				w.WriteEndElement();
			}
			foreach (FormDefaults df in forms.Values)
			{
				w.WriteStartElement("form");
				df.Write(w);
				w.WriteEndElement();
			}
		}
		
		public ProductDefaults Product(WorkplaceConfig config, string product_id)
		{
			ProductDefaults def = products.FirstOrDefault(p => p.ConfigID == config.ID && p.ProductID == product_id);
			if (def != null)
				return def;
			
			// A new entry starts with a null version and database and joins the set, so it is
			// written out with the other products.
			def = new ProductDefaults(config, product_id);
			products.Add(def);
			return def;
		}
		
		public FormDefaults Form(string id)
		{
			FormDefaults result;
			if (forms.TryGetValue(id, out result))
				return result;
			else
			{
				// The new entry is registered at once, so a later call with the same ID in any
				// letter case returns this same object.
				result = new FormDefaults(id);
				forms[result.ID] = result;
				return result;
			}
		}
	}
}
