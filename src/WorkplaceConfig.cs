/*
 * Keeps one workplace's settings in an XML file: a display name, resources keyed by resource id,
 * numeric options, and products keyed case-insensitively by id, each with a default version and a
 * database resource name. Reading goes through ReadHeader and ReadElement, which skip malformed
 * resource and product elements, and WriteContent writes the same shape back. Methods that call
 * Save persist the whole file at once, while AddResource and RemoveResource change memory only.
 * WorkplaceConfigProductInfo holds one product entry and points back to its config for resource
 * lookup and saving.
 */
using Domino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Domino
{
    public class WorkplaceConfigProductInfo
    {
        private const string attrVERSION = "version";
        private const string attrID = "id";
        private const string attrDATABASE = "database";

        public readonly WorkplaceConfig Config;

        public string ID { get; set; } = null;
        public Version Version { get; set; } = null;
        public string DatabaseConfigName { get; set; } = null;

        public WorkplaceConfigProductInfo(WorkplaceConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Reads the product element's attributes: the id is lowercased and the catch skips an
        /// unparsable version. A missing or blank id throws, and ReadElement catches that, so the
        /// element is dropped.
        /// </summary>
        public WorkplaceConfigProductInfo(WorkplaceConfig config, XmlReader r)
        {
            Config = config;
            while (r.MoveToNextAttribute())
            {
                try
                {
                    switch (r.Name.ToLower())
                    {
                        case attrID:
                            ID = r.Value.ToLower();
                            break;
                        case attrVERSION:
                            Version = new Version(r.Value);
                            break;
                        case attrDATABASE:
                            DatabaseConfigName = r.Value;
                            break;
                    }
                }
                catch { }
            }
            if (string.IsNullOrWhiteSpace(ID))
                throw new Exception("Unknown product");
        }

        /// <summary>
        /// Unlike the other constructors, this one keeps the id in its given case. The product list
        /// compares ids without regard to case, so lookups still match.
        /// </summary>
        public WorkplaceConfigProductInfo(WorkplaceConfig config, string product_id)
        {
            ID = product_id;
            Config = config;
        }

        public WorkplaceConfigProductInfo(WorkplaceConfig config, string product_id, string database_id)
        {
            Config = config;
            ID = product_id.ToLower();
            DatabaseConfigName = database_id;
        }

        /// <summary>
        /// Copies only the id and the database name, so Version stays null in the copy.
        /// </summary>
        public WorkplaceConfigProductInfo(WorkplaceConfig config, WorkplaceConfigProductInfo product)
        {
            Config = config;
            ID = product.ID;
            DatabaseConfigName = product.DatabaseConfigName;
        }

        /// <summary>
        /// The getter returns null when no Database resource has this name. The setter also
        /// registers the resource in the config, replacing any with the same id, but does not save.
        /// </summary>
        public ResourceInfo Database
        {
            get
            {
                return Config.GetResource(ResourceType.Database, DatabaseConfigName);
            }
            set
            {
                Config.AddResource(value);
                DatabaseConfigName=value.Name;
            }
        }

        /// <summary>
        /// Saves the whole config file, not just this product.
        /// </summary>
        public void ChangeDefaultVersionID(Version ID)
        {
            Version=ID;
            Config.Save();
        }
    }

    public class WorkplaceConfig : Domino.XmlFile
    {
        private const string CONFIG_DIRECTORY="config";
        private const string WORKPLACECONFIG="workplaceconfig";
        private const string WORKPLACECONFIG_XML="workplaceconfig.xml";

        private const string elemPRODUCT="product";
        private const string elemOPTION="option";

        private const string attrID="id";

        private const string attrDATABASES="databases";

        private const string attrNAME="name";
        private const string attrVERSION="version";
        private const string attrVERSIONS="versions";
        private const string attrDATABASE="database";

        /// <summary>
        /// Keys are case-insensitive, so "ABC" and "abc" name the same product. Because this is a
        /// SortedList, WriteContent also emits products in key order.
        /// </summary>
        private SortedList<string, WorkplaceConfigProductInfo> products=new SortedList<string, WorkplaceConfigProductInfo>(StringComparer.OrdinalIgnoreCase);
        public HashSet<Option> Options=new HashSet<Option>();
        public string ID { get; }=string.Empty;
        public string Name { get; set; }=string.Empty;
        public Dictionary<string, ResourceInfo> Resources { get; }=new Dictionary<string, ResourceInfo>();

        public WorkplaceConfig(string directory, string id) : base(directory, LOCATION.FILE_NAME.WorkplaceConfig(id), WORKPLACECONFIG)
        {
            // A null or blank id becomes empty; any other id is lowercased.
            ID=(string.IsNullOrWhiteSpace(id) ? string.Empty : id.ToLower());
        }

        public WorkplaceConfig(FileInfo file) : base(file, WORKPLACECONFIG)
        {
            // For example, "Main.WorkplaceConfig.xml" gives the ID "main", while a name without
            // that suffix keeps its full lowercased form.
            ID=file.Name.ToLower().Replace(".workplaceconfig.xml", "");
        }

        public IEnumerable<WorkplaceConfigProductInfo> Products
        {
            get
            {
                return products.Values;
            }
        }

        protected override void ReadHeader(XmlReader r)
        {
            while (r.MoveToNextAttribute())
            {
                switch (r.Name.ToLower())
                {
                    case attrNAME:
                        Name=r.Value;
                        break;
                }
            }
        }

        protected override void ReadElement(XmlReader r, string name)
        {
            // Switches on the reader's current element name, not on the name parameter.
            switch (r.Name.ToLower())
            {
                case "resource":
                    try
                    {
                        AddResource(new ResourceInfo(r));
                    }
                    catch { }
                    break;

                case elemPRODUCT:
                    try
                    {
                        WorkplaceConfigProductInfo product=new WorkplaceConfigProductInfo(this, r);
                        // A second product with an id that is already present makes Add throw. The
                        // catch drops it, so the first one read is kept.
                        products.Add(product.ID, product);
                    }
                    catch { }
                    break;
                case elemOPTION:
                    // This has no try block, so a missing or non-numeric id throws out of
                    // ReadElement. Any integer is accepted, even one with no named Option.
                    Options.Add((Option)int.Parse(r.GetAttribute(attrID)));
                    break;
            }
        }

        protected override void WriteContent(XmlWriter w)
        {
            Domino.XmlReadWrite.WriteAttributeString(w, attrNAME, Name);

            foreach (ResourceInfo resource in Resources.Values)
            {
                w.WriteStartElement("resource");
                resource.WriteContence(w);
                w.WriteEndElement();
            }

            foreach (WorkplaceConfigProductInfo product in products.Values)
            {
                w.WriteStartElement(elemPRODUCT);
                Domino.XmlReadWrite.WriteAttributeString(w, attrID, product.ID);
                Domino.XmlReadWrite.WriteAttributeString(w, attrVERSION, product.Version);
                Domino.XmlReadWrite.WriteAttributeString(w, attrDATABASE, product.DatabaseConfigName);
                w.WriteEndElement();
            }

            try
            {
                foreach (Option option in Options)
                {
                    // Options are stored by numeric value, so ProjectEdit is written as id="100".
                    string option_string=((int)option).ToString();
                    w.WriteStartElement(elemOPTION);
                    w.WriteAttributeString(attrID, option_string);
                    w.WriteEndElement();
                }
            }
            catch { }
        }

        /// <summary>
        /// Resets all in-memory state to empty, so content read afterwards replaces what was held
        /// before instead of adding to it.
        /// </summary>
        protected override void OnStartUpdate()
        {
            products.Clear();
            Resources.Clear();
            Options.Clear();
            Name=string.Empty;
        }

        public override string ToString()
        {
            // Falls back to the id when no display name is set.
            return string.IsNullOrWhiteSpace(Name) ? ID : Name;
        }

        public bool ContainsProduct(string product_id)
        {
            try
            {
                // SortedList throws on a null key, and the catch makes that count as not present.
                return products.ContainsKey(product_id);
            }
            catch
            {
                return false;
            }
        }

        private WorkplaceConfigProductInfo get_or_create_product(string product_id)
        {
            try
            {
                // A missing key makes the indexer throw. The catch then creates an empty entry
                // under the given id and adds it without saving.
                return products[product_id];
            }
            catch
            {
                WorkplaceConfigProductInfo product=new WorkplaceConfigProductInfo(this, product_id);
                products.Add(product_id, product);
                return product;
            }
        }

        /// <summary>
        /// Creates the product entry if needed, stores the database resource and its name, and then
        /// saves.
        /// </summary>
        public void ChnageDatabase(string product_id, ResourceInfo database)
        {
            var product=get_or_create_product(product_id);
            product.Database=database;
            Save();
        }

        /// <summary>
        /// Returns null both when the product is unknown and when its database resource is not
        /// found.
        /// </summary>
        public ResourceInfo GetDatabase(string product_id)
        {
            try
            {
                return products[product_id].Database;
            }
            catch
            {
                return null;
            }
        }

        public WorkplaceConfigProductInfo GetProduct(string product_id)
        {
            try
            {
                return products[product_id];
            }
            catch
            {
                return null;
            }
        }

        public void RemoveProduct(string product_id)
        {
            // Removing an absent id changes nothing, but the file is saved either way.
            products.Remove(product_id);
            Save();
        }

        /// <summary>
        /// Replaces any existing entry under the same id with a fresh one, which drops its version
        /// and database name, and then saves. Any exception, including one from Save, returns null.
        /// </summary>
        public WorkplaceConfigProductInfo AddProduct(string product_id)
        {
            try
            {
                WorkplaceConfigProductInfo product=new WorkplaceConfigProductInfo(this, product_id);
                products[product.ID]=product;
                Save();
                return product;
            }
            catch
            {
                return null;
            }
        }

        public ResourceInfo GetResource(ResourceType type, string name)
        {
            try
            {
                // A missing resource returns null through the catch.
                return Resources[ResourceInfo.ResourceID(type, name)];
            }
            catch
            {
                return null;
            }
        }

        public bool ContainsResource(ResourceType type, string name)
        {
            return Resources.ContainsKey(ResourceInfo.ResourceID(type, name));
        }

        public bool ContainsResource(string ID)
        {
            return Resources.ContainsKey(ID);
        }

        public void AddResource(ResourceInfo resource)
        {
            // Overwrites any resource with the same id; the change stays in memory until Save is
            // called.
            Resources[resource.ID] = resource;
        }

        public void RemoveResource(ResourceType type, string name)
        {
            Resources.Remove(ResourceInfo.ResourceID(type, name));
        }

        public void RemoveResource(string ID)
        {
            Resources.Remove(ID);
        }

        /// <summary>
        /// Values are persisted as their integers, so existing numbers must not change.
        /// </summary>
        public enum Option
        {
            ProjectEdit=100,
        }
    }
}
