/*
 * Maps the version info XML file to fields. Reading takes the root element's attributes for the
 * version id, the product id and two component versions, and writing emits the same four
 * attributes. The file name is fixed as version.info.xml.
 */
using Domino;
using System;
using System.Xml;

namespace Domino
{
	public class VersionInfo : XmlFile
	{
		private const string DOMINO="domino";
		private const string VERSION_ID="version";
		private const string PRODUCT_ID="product";
		private const string ORACLE_INSTATNT_CLIENT="oracle_instatnt_client";

		public static string GetFileName()
		{
			return "version.info.xml";
		}

		public Version OracleInstatntClientVersionID=null;
		public Version DominoVersionID=null;
		public Version ID { get; set; }=null;
		public string ProductID { get; set; }=null;

		public VersionInfo(string directory) : base(directory, GetFileName(), "version.info")
		{
		}

		public VersionInfo(string source, string directory) : base(source, directory, GetFileName(), "version.info")
		{
		}

		public static VersionType GetVersionType(Version ID)
		{
			if (ID.Revision>=0)
				return VersionType.Release;

			if (ID.Build>=0)
				return VersionType.Draft;

			return VersionType.Project;
		}

		protected override void ReadHeader(XmlReader r)
		{
			while (r.MoveToNextAttribute())
			{
				try
				{
					switch (r.Name.ToLower())
					{
						case ORACLE_INSTATNT_CLIENT:
							// An unparsable value leaves the field null instead of failing.
							Version.TryParse(r.Value, out OracleInstatntClientVersionID);
							break;
						case DOMINO:
							Version.TryParse(r.Value, out DominoVersionID);
							break;
						case VERSION_ID:
							// The Version constructor throws on a bad value. The catch below then
							// skips that attribute, leaves ID unchanged and keeps reading the
							// rest.
							ID=new Version(r.Value);
							break;
						case PRODUCT_ID:
							ProductID=r.Value.ToLower();
							break;
					}
				}
				catch { }
			}
		}

		protected override void WriteContent(XmlWriter w)
		{
			Domino.XmlReadWrite.WriteAttributeString(w, ORACLE_INSTATNT_CLIENT, OracleInstatntClientVersionID);
			Domino.XmlReadWrite.WriteAttributeString(w, DOMINO, DominoVersionID);
			Domino.XmlReadWrite.WriteAttributeString(w, VERSION_ID, ID);
			Domino.XmlReadWrite.WriteAttributeString(w, PRODUCT_ID, ProductID);
		}
	}
}
