/*
 * Builds file-system paths under a workplace root for company, product, exchange, config and
 * report folders. It also models typed network resources (parent, hasp, server, host, database)
 * whose URIs are loaded from XML or the registry, keeps a company's or node's resource list in
 * resources.xml, and wraps a registry key that lists installed products and their versions. Many
 * path helpers take the root, company, node or location from Workplace. ResourceInfo derives a
 * lowercase ID from type and name, and ResourcesInfo keys its dictionary by that ID, so every
 * lookup rebuilds the same ID from type and name. Product.Run starts a process at the working
 * version and then records that version as the startup version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;

namespace Domino
{
    public static class Resource
    {
        /// <summary>
        /// Joins the root URI's local path with the segments in order. Because Path.Combine is
        /// used, a rooted segment discards everything before it, and an empty segment list leaves
        /// the root path unchanged.
        /// </summary>
        public static string GetPath(Uri uri, params string[] paths)
        {
            return Path.Combine(uri.LocalPath, Path.Combine(paths));
        }
		
		/// <summary>
		/// The zip lives in products/&lt;product_id&gt;/, and LOCATION.FILE_NAME.PRODUCT_RELEASE
		/// builds the file name from the id and version.
		/// </summary>
		public static string GetProductZipFile(Uri uri, string product_id, Version version)
        {
            return Path.Combine(uri.LocalPath, "products", product_id, LOCATION.FILE_NAME.PRODUCT_RELEASE(product_id, version));
        }
		
        public static string ProductsPath(Uri uri, params string[] paths)
        {
            return GetPath(uri, "products", Path.Combine(paths));
        }
        /// <summary>
        /// Uses the Workplace root; the overload below also takes the company from
        /// Workplace.Company.
        /// </summary>
        public static string CompanyPath(CompanyInfo c, params string[] paths)
        {
            return GetPath(Workplace.Uri, "company", c.ID, Path.Combine(paths));
        }

        public static string CompanyPath(params string[] paths)
        {
            return GetPath(Workplace.Uri, "company", Workplace.Company, Path.Combine(paths));
        }

        /// <summary>
        /// Only builds the DirectoryInfo; it does not check that the folder exists.
        /// </summary>
        public static DirectoryInfo GetDirectory(Uri uri, params string[] paths)
        {
            return new DirectoryInfo(Path.Combine(uri.LocalPath, Path.Combine(paths)));
        }
        /// <summary>
        /// Returns true at the first subfolder of company/&lt;id&gt;/Exchange where
        /// NodeInfo.FindInitFile finds something. Any exception, such as a missing Exchange folder,
        /// is swallowed and gives false.
        /// </summary>
        public static bool ExistsNodes_with_InitFile(Uri uri, CompanyInfo C)
        {
            try
            {
                foreach (var d in GetDirectory(uri, "company", C.ID, "Exchange").GetDirectories())
                {
                    if (NodeInfo.FindInitFile(d) != null) return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Same scan as above, but each subfolder is tested with NodeInfo.Node_With_Resources.
        /// </summary>
        public static bool ExistsNodes_with_Resources(Uri uri, CompanyInfo C)
        {
            try
            {
                foreach (var d in GetDirectory(uri, "company", C.ID, "Exchange").GetDirectories())
                {
                    if (NodeInfo.Node_With_Resources(d)) return true;
                }
            }
            catch { }
            return false;
        }

        public static WorkplaceConfig[] GetConfigs(Uri uri, CompanyInfo C)
        {
            return GetConfigs(uri, C.ID);
        }
        /// <summary>
        /// Loads every *.xml file in company/&lt;company&gt;/config. A file whose WorkplaceConfig
        /// constructor throws is skipped, and a missing folder gives an empty array instead of an
        /// exception.
        /// </summary>
        public static WorkplaceConfig[] GetConfigs(Uri uri, string company)
        {
            List<WorkplaceConfig> r = new List<WorkplaceConfig>();
            try
            {
                foreach (var f in GetDirectory(uri, "company", company, "config").GetFiles("*.xml"))
                {
                    try
                    {
                        r.Add(new WorkplaceConfig(f));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return r.ToArray();
        }
        /// <summary>
        /// Takes the company from Workplace.Company rather than from a parameter, and returns null
        /// if WorkplaceConfig throws.
        /// </summary>
        public static WorkplaceConfig GetConfig(Uri uri, string config)
        {
            try
            {
                return new WorkplaceConfig(GetPath(uri, "company", Workplace.Company, "config"), config);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Node info comes from the current location's folder:
        /// company/&lt;company&gt;/Locations/&lt;LocationID&gt;.
        /// </summary>
        public static NodeInfo GetWorkplaceNodeInfo()
        {
            return new NodeInfo(GetDirectory(Workplace.Uri, "company", Workplace.Company, "Locations", Workplace.LocationID));
        }
        public static DirectoryInfo GetCompanyDirectory(Uri uri, params string[] paths)
        {
            return new DirectoryInfo(Path.Combine(uri.LocalPath, "company", Workplace.Company, Path.Combine(paths)));
        }

        public static string GetCompanyPath(Uri uri, params string[] paths)
        {
            return Path.Combine(uri.LocalPath, "company", Workplace.Company, Path.Combine(paths));
        }

        public static string CompanyInbox(Uri uri, string company, params string[] paths)
        {
            return GetPath(uri, "company", company, "inbox", Path.Combine(paths));
        }

        public static string CompanyOutbox(Uri uri, string company, params string[] paths)
        {
            return GetPath(uri, "company", company, "outbox", Path.Combine(paths));
        }
        public static string CompanyReports(Uri uri, string company, params string[] paths)
        {
            return GetPath(uri, "company", company, "reports", Path.Combine(paths));
        }

        public static string CompanyReports(params string[] paths)
        {
            return CompanyReports(Workplace.Uri, Workplace.Company, paths);
        }

        public static string CompanyInbox(params string[] paths)
        {
            return CompanyInbox(Workplace.Uri, Workplace.Company, paths);
        }

        public static string CompanyOutbox(params string[] paths)
        {
            return CompanyOutbox(Workplace.Uri, Workplace.Company, paths);
        }

        /// <summary>
        /// The node folder name comes from CONST.DIRECTORY_NAME.Node(Workplace.Node);
        /// ExchangeOutbox below uses the same folder with "Out" in place of "In".
        /// </summary>
        public static string ExchangeInbox(params string[] paths)
        {
            return GetPath(Workplace.Uri, "company", Workplace.Company, "Exchange", CONST.DIRECTORY_NAME.Node(Workplace.Node), "In", Path.Combine(paths));
        }

        public static string ExchangeOutbox(params string[] paths)
        {
            return GetPath(Workplace.Uri, "company", Workplace.Company, "Exchange", CONST.DIRECTORY_NAME.Node(Workplace.Node), "Out", Path.Combine(paths));
        }
    }
    /// <summary>
    /// Holds one resource as a type, an optional name, a mutable URI and a derived ID.
    /// ResourcesInfo uses the ID as its dictionary key.
    /// </summary>
    public class ResourceInfo
    {
        public string Description { get; set; } = "";

        /// <summary>
        /// Appends the scheme name to the server URI's path and creates a Database resource with ID
        /// "database:&lt;scheme lowercased&gt;". patch_uri_builder leaves Database URIs unchanged.
        /// </summary>
        public static ResourceInfo CreateDatabase(Uri server, string scheme_name)
        {
            var uri_builder = new UriBuilder(server);
		    uri_builder.Path = System.IO.Path.Combine(uri_builder.Path, scheme_name);
			
            return new ResourceInfo(ResourceType.Database, scheme_name, uri_builder.Uri);
        }
		
        /// <summary>
        /// Makes a new UriBuilder from the source's Uri, so later changes to Host, Port or Path on
        /// the copy leave the original alone.
        /// </summary>
        public ResourceInfo(ResourceInfo resource)
        {
            Type = resource.Type;
            Name = resource.Name;
            Description = resource.Description;
            uri_builder = new UriBuilder(resource.uri_builder.Uri);
            ID = resource.ID;
        }

        /// <summary>
        /// The ID is lowercased and split at the first ':', so "Server:Main" gives ID
        /// "server:main", type Server and name "main". The URI is read from the subkey's "Uri"
        /// value, and an unknown type throws.
        /// </summary>
        public ResourceInfo(string id, Microsoft.Win32.RegistryKey resources)
        {
            ID = id.ToLower();
            string[] ss = ID.Split(id_separator, 2);
            Type = StringToType(ss[0]);
            if (ss.Length == 2) Name = ss[1];

            using (var r_key = resources.OpenSubKey(ID))
            {
                uri_builder = new UriBuilder(r_key.GetValue("Uri").ToString());
            }
            patch_uri_builder();
        }
        public ResourceInfo(ResourceType type, string name, Uri uri)
        {
            Type = type;
            uri_builder = new UriBuilder(uri);
            Name = name;
            ID = ResourceID(Type, Name);
            patch_uri_builder();
        }

        /// <summary>
        /// Reads the attributes of the current element. Unknown attributes are ignored, and the
        /// name is lowercased. Without a uri attribute, the field's default builder is kept.
        /// </summary>
        public ResourceInfo(XmlReader r)
        {
            while (r.MoveToNextAttribute())
                switch (r.Name.ToLower())
                {
                    case "type": Type = StringToType(r.Value); break;
                    case "uri": uri_builder = new UriBuilder(r.Value); break;
                    case "name": Name = r.Value.ToLower(); break;
                    case "description": Description = r.Value; break;
                }

            ID = ResourceID(Type, Name);
            patch_uri_builder();
        }
        private void patch_uri_builder()
        {
            switch (Type)
            {
                case ResourceType.Server:
                    uri_builder.Scheme = "oracledb";

                    if (String.IsNullOrWhiteSpace(System.IO.Path.GetFileName(uri_builder.Path)))
                    {
                        uri_builder.Path = "orcl";
                    }
                    if (uri_builder.Port < 1000) uri_builder.Port = 1521; 
                    break;
			}
        }
        /// <summary>
        /// A blank name gives the bare type, for example "hasp". Otherwise the result is
        /// "type:name" with the name lowercased, for example "server:main".
        /// </summary>
        public static string ResourceID(ResourceType type, string name) { return String.IsNullOrWhiteSpace(name) ? TypeToString(type) : String.Format("{0}:{1}", TypeToString(type), name.ToLower()); }
        /// <summary>
        /// Returns null for any value not listed here.
        /// </summary>
        public static string TypeToString(ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Parent: return "parent";
                case ResourceType.Hasp: return "hasp";
                case ResourceType.Server: return "server";
                case ResourceType.Host: return "host";
                case ResourceType.Database: return "database";

                default: return null;
            }
        }
        /// <summary>
        /// Matches case-insensitively and throws an Exception naming the text for anything not
        /// listed. This makes an unknown type in XML or the registry fail the whole resource.
        /// </summary>
        public static ResourceType StringToType(string s)
        {
            switch (s.ToLower())
            {
                case "parent": return ResourceType.Parent;
                case "hasp": return ResourceType.Hasp;
                case "server": return ResourceType.Server;
                case "host": return ResourceType.Host;
                case "database": return ResourceType.Database;

                default: throw new Exception(String.Format("Незвестний тип ресурса \"{0}\".", s));
            }
        }

        public string TypeName { get { return TypeToString(Type); } }
        public ResourceType Type { get; }
        public Uri Uri { get { return uri_builder.Uri; } }
        /// <summary>
        /// The Host, Port and Path setters edit the builder directly, so Uri reflects them at once.
        /// ID and Name are not recomputed.
        /// </summary>
        public string Host { get { return uri_builder.Host; } set { uri_builder.Host = value; } }
        public int Port { get { return uri_builder.Port; } set { uri_builder.Port = value; } }

        public string Path { get { return uri_builder.Path; } set { uri_builder.Path = value; } }
        public string Name { get; }
        public string ID { get; }
        /// <summary>
        /// Shows the description when there is one, otherwise the full URI.
        /// </summary>
        public override string ToString()
        {
            return String.IsNullOrWhiteSpace(Description) ? Uri.ToString() : Description;
        }
        /// <summary>
        /// Writes attributes onto an element the caller has already opened, leaving out a blank
        /// name or description. The attribute names match those the XmlReader constructor reads.
        /// </summary>
        public void WriteContence(XmlWriter w)
        {
            w.WriteAttributeString("type", TypeName);
            if (!String.IsNullOrWhiteSpace(Name)) w.WriteAttributeString("name", Name);
            w.WriteAttributeString("uri", Uri.ToString());
            if (!String.IsNullOrWhiteSpace(Description)) w.WriteAttributeString("description", Description);
        }

        private static char[] id_separator = new char[] { ':' };
        /// <summary>
        /// Every constructor replaces this default except the XmlReader one, which replaces it only
        /// when a uri attribute is present.
        /// </summary>
        private UriBuilder uri_builder = new UriBuilder();
    }

    /// <summary>
    /// Stores resources.xml for a company folder, a node's exchange folder or any given directory.
    /// Reading and writing go through the XmlFile base, via the overrides below.
    /// </summary>
    public class ResourcesInfo : XmlFile
    {
        public ResourcesInfo(Uri uri, string company)
            : base(Resource.GetPath(uri, "company", company), "resources.xml", "resources")
        {
        }
		
        public ResourcesInfo(Uri uri, string company, int node)
            : base(Resource.GetPath(uri, "company", company, "Exchange", CONST.DIRECTORY_NAME.Node(node)), "resources.xml", "resources")
        {
        }
        public ResourcesInfo(DirectoryInfo dir)
            : base(dir.FullName, "resources.xml", "resources")
        {
        }

        public string DatabaseScheme { get; set; } = string.Empty;
        public TimeSpan ClockFrequency { get; set; } = Workplace.DefaultClockFrequency;
		
        /// <summary>
        /// Keyed by ResourceInfo.ID, so a second resource with the same type and name replaces the
        /// first.
        /// </summary>
        public Dictionary<string, ResourceInfo> Resources = new Dictionary<string, ResourceInfo>();
        /// <summary>
        /// Replaces any entry with the same ID. Exceptions, for example from a null resource, are
        /// swallowed.
        /// </summary>
        public void AddResource(ResourceInfo resource)
        {
            try
            {
                Resources[resource.ID] = resource;
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds the key with ResourceID, so (Server, "Main") looks up "server:main". A missing
        /// key gives null instead of KeyNotFoundException.
        /// </summary>
        public ResourceInfo GetResource(ResourceType type, string name = null)
        {
            try
            {
                return Resources[ResourceInfo.ResourceID(type, name)];
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Same lookup as GetResource, returning only the URI, or null when the key is missing.
        /// </summary>
        public Uri GetResourceUri(ResourceType type, string name = null)
        {
            try
            {
                return Resources[ResourceInfo.ResourceID(type, name)].Uri;
            }
            catch
            {
                return null;
            }
        }
        public override string ToString()
        {
            return File.FullName;
        }
        /// <summary>
        /// Calls the base Update only when CheckForUpdate returns true, and reports whether it did.
        /// </summary>
        public bool TryUpdate()
        {
            if (CheckForUpdate())
            {
                Update();
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Each root attribute is parsed on its own. A frequency that TimeSpan.Parse rejects is
        /// skipped and the default is kept, while "00:00:30" gives 30 seconds.
        /// </summary>
        protected override void ReadHeader(XmlReader r)
        {
            while (r.MoveToNextAttribute())
                try
                {
                    switch (r.Name.ToLower())
                    {
                        case "database": DatabaseScheme = r.Value; break;
						case "frequency": ClockFrequency = TimeSpan.Parse(r.Value); break;
                    }
                }
                catch
                {
                }
        }
        /// <summary>
        /// Only "resource" elements are read, and a later duplicate ID overwrites an earlier one.
        /// Exceptions from ResourceInfo, such as an unknown type, are not caught here.
        /// </summary>
        protected override void ReadElement(XmlReader r, string name)
        {
            switch (name)
            {
                case "resource":
                    {
                        ResourceInfo res = new ResourceInfo(r);
                        Resources[res.ID] = res;
                        break;
                    }
            }
        }
        /// <summary>
        /// Writes the header attributes first and then one resource element per entry. The
        /// attribute names match those ReadHeader and the ResourceInfo XmlReader constructor read
        /// back.
        /// </summary>
        protected override void WriteContent(XmlWriter w)
        {
            XmlReadWrite.WriteAttributeString(w, "database", DatabaseScheme);
			XmlReadWrite.WriteAttributeString(w, "frequency", ClockFrequency);
            
			foreach (var res in Resources.Values)
            {
                w.WriteStartElement("resource");
                XmlReadWrite.WriteAttributeString(w, "type", res.TypeName);
                XmlReadWrite.WriteAttributeString(w, "uri", res.Uri.ToString());
                XmlReadWrite.WriteAttributeString(w, "name", res.Name);

                XmlReadWrite.WriteAttributeString(w, "description", res.Description);

                w.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Maps product ids to subkeys of one registry key, which the static constructor takes from
    /// Workplace.WorkingConfigReg on first use.
    /// </summary>
    public static class WorkingConfig
    {
        public static Microsoft.Win32.RegistryKey Key;
        static WorkingConfig()
        {
            Key = Workplace.WorkingConfigReg;
        }
        /// <summary>
        /// CreateSubKey opens the subkey if it already exists, so this also works for an existing
        /// product. The key is writable.
        /// </summary>
        public static Product CreateProduct(string id)
        {
            return new Product(Key.CreateSubKey(id), id);
        }
        public static Product GetProduct(string name)
        {
            return new Product(Key.OpenSubKey(name, true), name);
        }
        /// <summary>
        /// Any exception from opening or starting the product is written to the workplace log with
        /// the product id, and null is returned.
        /// </summary>
        public static System.Diagnostics.Process Run(string product, string args = "")
        {
            try
            {
                return GetProduct(product).Run(args);
            }
            catch (Exception e)
            {
                Log.WorkplaceLog.WriteLine("Start {0} : {1}", product, e.Message);
                return null;
            }
        }
        /// <summary>
        /// A failure is rethrown wrapped in a message that names the product, keeping the original
        /// as the inner exception. SetWorkingVersion below does the same.
        /// </summary>
        public static void SetStartupVersion(string product_id, Version version)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Key.OpenSubKey(product_id, true)) key.SetValue(Product.STARTUP_VERSION, version.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Запись версии {0} : {1}", product_id, e.Message), e);
            }
        }
        public static void SetWorkingVersion(string product_id, Version version)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Key.OpenSubKey(product_id, true)) key.SetValue(Product.WORKING_VERSION, version.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Запись версии {0} : {1}", product_id, e.Message), e);
            }
        }
        /// <summary>
        /// Returns null when the subkey or value is missing or the text is not a valid version.
        /// GetWorkingVersion below behaves the same way.
        /// </summary>
        public static Version GetConfigVersion(string product_id)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Key.OpenSubKey(product_id)) return new Version(key.GetValue(Product.CONFIG_VERSION).ToString());
            }
            catch
            {
                return null;
            }
        }
        public static Version GetWorkingVersion(string product_id)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Key.OpenSubKey(product_id)) return new Version(key.GetValue(Product.WORKING_VERSION).ToString());
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Builds a list with one writable Product per subkey name. Each Product keeps its registry
        /// key open.
        /// </summary>
        public static IEnumerable<Product> GetProducts()
        {
            List<Product> rs = new List<Product>();
            foreach (var n in GetProductNames()) { rs.Add(GetProduct(n)); }
            return rs;
        }
        public static string[] GetProductNames()
        {
            return Key.GetSubKeyNames();
        }
        /// <summary>
        /// Passes false for throwOnMissingSubKey, so deleting an absent product does nothing.
        /// </summary>
        public static void DeleteProduct(string name)
        {
            Key.DeleteSubKey(name, false);
        }


        /// <summary>
        /// Each property reads or writes its registry value directly on every access; nothing is
        /// cached.
        /// </summary>
        public class Product
        {
            public string Description { get; set; } = "";

            public Product(Microsoft.Win32.RegistryKey key, string id) { Key = key; ID = id; }
            public string ID { get; }
            /// <summary>
            /// A missing value reads as an empty string.
            /// </summary>
            public string Name { get { return Key.GetValue("Name", "").ToString(); } set { set_value("Name", value); } }
            public string Program { get { return Key.GetValue("Program", "").ToString(); } set { set_value("Program", value); } }
            public string DatabaseName { get { return Key.GetValue(DATABASE_NAME, "").ToString(); } set { set_value(DATABASE_NAME, value); } }
            public Version WorkingVersion { get { return get_version(WORKING_VERSION); } set { set_value(WORKING_VERSION, value); } }
            public Version ConfigVersion { get { return get_version(CONFIG_VERSION); } set { set_value(CONFIG_VERSION, value); } }
            public Version StartupVersion { get { return get_version(STARTUP_VERSION); } set { set_value(STARTUP_VERSION, value); } }

            /// <summary>
            /// Returns null when the value is missing or not a valid version string.
            /// </summary>
            private Version get_version(string name)
            {
                try
                {
                    return new Version(Key.GetValue(name).ToString());
                }
                catch
                {
                    return null;
                }
            }
            /// <summary>
            /// Assigning null deletes the value, for example WorkingVersion = null. Any other value
            /// is stored as its ToString text.
            /// </summary>
            private void set_value(string name, object o)
            {
                if (o == null) Key.DeleteValue(name, false);
                else Key.SetValue(name, o.ToString());
            }
            /// <summary>
            /// StartupVersion is updated only after StartProcess returns, so if starting throws,
            /// the recorded startup version stays the same.
            /// </summary>
            public System.Diagnostics.Process Run(string args)
            {
                var r = Workplace.Run.StartProcess(this.ID, this.WorkingVersion, this.Program, args);
                this.StartupVersion = this.WorkingVersion;
                return r;
            }

            /// <summary>
            /// These value names are shared with the static WorkingConfig methods, which read and
            /// write the same registry values.
            /// </summary>
            public const string STARTUP_VERSION = "StartupVersion";
            public const string WORKING_VERSION = "WorkingVersion";
            public const string CONFIG_VERSION = "ConfigVersion";
            public const string DATABASE_NAME = "DatabaseName";

            public Microsoft.Win32.RegistryKey Key;
        }
    }
}
