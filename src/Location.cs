/*
 * Turns product ids, Version values and the current Workplace Uri into file names, full paths and
 * directory paths. It also scans product folders to list products, versions, drafts and release
 * archives. FILE_NAME builds bare names, DIRECTORY builds folders through Resource, and FILE joins
 * the two; GET and EXISTS then read the disk at those paths. Release archives are named
 * '<product>.<version>.zip', GetReleases parses that pattern back, and the next-release
 * calculations build on it. The listing methods catch every exception and return what they have
 * collected so far, which may be an empty list.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Domino
{
    /// <summary>
    /// None of the nested classes has fields; each call recomputes its result from its arguments
    /// and from Resource and Workplace.
    /// </summary>
    public static class LOCATION
    {
        public static class FILE_NAME
        {
            public const string WorkplaceStatusReport = "workplace_status_report.xml";
            public static string PRODUCT_RELEASE(string product_id, Version version_id)
            {
                return string.Format("{0}.{1}.zip", product_id, version_id.ToString());
            }

            public static string DatabaseInfo(string id)
            {
                return string.Format("{0}.xml", id);
            }

            public static string VersionInfo()
            {
                return "version.info.xml";
            }

            public static string WorkplaceConfig(string id)
            {
                // For id 'abc' this yields 'abc.workplaceconfig.xml'.
                return string.Format("{0}.workplaceconfig.xml", id);
            }
        }

        public static class FILE
        {
            public static string DatabaseInfo(string id)
            {
                // The descriptor for a database id lives under the company-wide databases folder,
                // for example DATABASES joined with 'abc.xml'.
                return Path.Combine(LOCATION.DIRECTORY.DATABASES, LOCATION.FILE_NAME.DatabaseInfo(id));
            }

            public static string VersionInfo(string product_id, Version version_id)
            {
                // The version descriptor sits inside the product's version folder, so each product
                // version has its own version.info.xml.
                return Path.Combine(LOCATION.DIRECTORY.PRODUCT_VERSION( product_id, version_id), FILE_NAME.VersionInfo());
            }

            public static string PRODUCT_RELEASE(string product_id, Version version_id)
            {
                // Release archives sit in the product folder next to its version subfolders, not
                // inside them.
                return Path.Combine(LOCATION.DIRECTORY.PRODUCT(product_id), LOCATION.FILE_NAME.PRODUCT_RELEASE(product_id, version_id));
            }
        }

        public static class DIRECTORY
        {
            public static string OLD_PRODUCTS
            {
                get
                {
                    // Uses the 'product' resource under the workplace, which is a different call
                    // from the ProductsPath root used by PRODUCT and the GET listings.
                    return Resource.GetPath(Workplace.Uri, "product");
                }
            }

            public static string PROJECTS(string product_id, Version version_id)
            {
                string p = Resource.GetPath(Workplace.Uri, "project");
                // A project version may have a subfolder named after its major number. For Major 3
                // the result is project/3 only when project/3/<product_id> exists, otherwise the
                // shared project root. Versions that are neither project nor draft also get the
                // root.
                if (VERSION.IS_PROJECT(version_id))
                {
                    string n = Path.Combine(p, version_id.Major.ToString());
                    if (Directory.Exists(Path.Combine(n, product_id))) return n;
                    else return p;
                }
                else if (VERSION.IS_DRAFT(version_id))
                {
                    // A draft keeps its projects inside its own version folder, e.g.
                    // PRODUCT_VERSION(product, draft) joined with 'project'.
                    return Path.Combine(PRODUCT_VERSION(product_id, version_id), "project");
                }
                else return p;
            }

            public static string DATABASES
            {
                get
                {
                    // Not tied to the workplace Uri: databases resolve through
                    // Resource.CompanyPath.
                    return Resource.CompanyPath("databases");
                }
            }

            public static string DICTIONARIES
            {
                get
                {
                    return Resource.GetPath(Workplace.Uri, "dictionaries");
                }
            }

            public static string PRODUCT(string product_id)
            {
                return Resource.ProductsPath(Workplace.Uri, product_id);
            }

            public static string PRODUCT_VERSION(string product_id, Version version_id)
            {
                return Resource.ProductsPath(Workplace.Uri, product_id, version_id.ToString());
            }

            public static string BIN(string product_id, Version version_id)
            {
                // Binaries live in a 'bin' subfolder of the same version folder that
                // PRODUCT_VERSION returns.
                return Resource.ProductsPath(Workplace.Uri, product_id, version_id.ToString(), "bin");
            }
        }

        public static class EXISTS
        {
            public static bool PRODUCT_VERSION(string product_id, Version version_id)
            {
                // True only if the version folder itself exists; release archives are not checked.
                return Directory.Exists(LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, version_id));
            }
        }


        public static class GET
        {
            public static VersionInfo VersionInfo(string product_id, Version version_id)
            {
                // A blank id or a null version returns null before Cache is touched, so no factory
                // is created for it.
                if (string.IsNullOrWhiteSpace(product_id) || version_id == null) return null;
                // Cache.Open receives both keys and a factory; open_version_info runs only when
                // Cache invokes that factory.
                return Cache<VersionInfo, string, Version>.Open(product_id, version_id, () => open_version_info(product_id, version_id));
            }

            private static VersionInfo open_version_info(string product_id, Version version_id)
            {
                // Loads the descriptor from the version folder named by version_id.
                VersionInfo vi = new VersionInfo(LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, version_id));
                // Version compares by value. If the stored ID is null or differs from the folder's
                // version, the descriptor is stamped with this version and product and saved back,
                // so later reads agree with the folder.
                if (vi.ID != version_id)
                {
                    vi.ID = version_id;
                    vi.ProductID = product_id;
                    vi.Save();
                }
                return vi;
            }

            public static IEnumerable<string> PRODUCTS()
            {
                List<string> products = new List<string>();
                try
                {
                    // Each direct subfolder of the products root counts as a product, with its
                    // name lowercased. Any exception, such as a missing root, ends the scan and
                    // returns the list built so far.
                    foreach (string p in Directory.GetDirectories(Resource.ProductsPath(Workplace.Uri)))
                    {
                        products.Add(Path.GetFileName(p).ToLower());
                    }
                }
                catch { }
                return products;
            }

            public static List<Version> GetDrafts(Uri uri, string product_id)
            {
                List<Version> dcs = new List<Version>();
                try
                {
                    Version dc = null;
                    string product = Resource.GetPath(uri, "products", product_id);
                    foreach (string p in Directory.GetDirectories(product))
                    {
                        // Only subfolders whose names parse as a Version are kept: '2.1.5' is
                        // listed and 'bin' is skipped. No draft filter is applied here, unlike
                        // PRODUCT_DRAFTS.
                        if (Version.TryParse(Path.GetFileName(p), out dc)) dcs.Add(dc);
                    }
                }
                catch { }
                return dcs;
            }

            public static List<Version> GetReleases(Uri uri, string product_id)
            {
                List<Version> pvs = new List<Version>();
                try
                {
                    Version pv = null;
                    string product = Resource.GetPath(uri, "products", product_id);
                    // Matches archives named '<product_id>.<anything>.zip' in the product folder
                    // of the given resource Uri.
                    foreach (string f in Directory.GetFiles(product, product_id + ".*.zip"))
                    {
                        if (Version.TryParse(Path.GetFileNameWithoutExtension(f).ToLower().Replace(product_id + ".", string.Empty), out pv)) pvs.Add(pv);
                    }
                }
                catch { }
                return pvs;
            }

            public static List<Version> GetDraftReleases(Uri uri, string product_id, Version draft)
            {
                // Filters the full release list, so the cost is one folder scan plus one
                // VERSION.DRAFT call per archive.
                List<Version> versions = GetReleases(uri, product_id);
                List<Version> results = new List<Version>();
                try
                {
                    foreach (Version v in versions)
                    {
                        // Keeps a release when its VERSION.DRAFT result equals the requested draft
                        // by value.
                        if (VERSION.DRAFT(v) == draft) results.Add(v);
                    }
                }
                catch { }
                return results;
            }

            public static List<Version> GetProjectReleases(Uri uri, string product_id, Version project)
            {
                List<Version> versions = GetReleases(uri, product_id);
                List<Version> results = new List<Version>();
                try
                {
                    foreach (Version v in versions)
                    {
                        // Same filter as GetDraftReleases, keyed on VERSION.PROJECT instead.
                        if (VERSION.PROJECT(v) == project) results.Add(v);
                    }
                }
                catch { }
                return results;
            }

            public static IEnumerable<Version> Versions(string product_id)
            {
                List<Version> vs = new List<Version>();
                try
                {
                    Version v = null;
                    // Unlike GetDrafts, the folder comes from the current Workplace.Uri rather
                    // than from a passed Uri.
                    string path = LOCATION.DIRECTORY.PRODUCT(product_id);
                    foreach (string p in Directory.GetDirectories(path))
                    {
                        if (Version.TryParse(Path.GetFileName(p), out v))
                        {
                            vs.Add(v);
                        }
                    }
                }
                catch { }
                return vs;
            }

            public static IEnumerable<Version> PRODUCT_DRAFTS(string product_id)
            {
                List<Version> vs = new List<Version>();
                try
                {
                    Version v = null;
                    string path = LOCATION.DIRECTORY.PRODUCT(product_id);
                    foreach (string p in Directory.GetDirectories(path))
                    {
                        if (Version.TryParse(Path.GetFileName(p), out v))
                        {
                            // Same scan as Versions, with an extra VERSION.IS_DRAFT filter.
                            if (VERSION.IS_DRAFT(v)) vs.Add(v);
                        }
                    }
                }
                catch { }
                return vs;
            }

            public static string GetProductReleaseFile(string resource, string product_id, Version version)
            {
                // Places the archive directly under <resource>/products, without the product
                // subfolder that FILE.PRODUCT_RELEASE adds.
                return Path.Combine(resource, "products", LOCATION.FILE_NAME.PRODUCT_RELEASE(product_id, version));
            }

            public static Version GetNextDraftRelease(string product_id, Version draft)
            {
                try
                {
                    // Non-draft input returns null instead of a number.
                    if (!VERSION.IS_DRAFT(draft)) return null;
                    Version max = VERSION.Max(GetDraftReleases(Workplace.Uri, product_id, draft));
                    // The first release of a draft gets revision 0: draft 2.1.5 with no archives
                    // gives 2.1.5.0.
                    if (max == null) return new Version(draft.Major, draft.Minor, draft.Build, 0);
                    return new Version(draft.Major, draft.Minor, draft.Build, max.Revision + 1);
                }
                catch 
                {
                    return null;
                }
            }

            public static Version GetNextProjectRelease(string product_id, Version project)
            {
                try
                {
                    if (!VERSION.IS_PROJECT(project)) return null;
                    Version max = VERSION.Max(GetProjectReleases(Workplace.Uri, product_id, project));
                    // With no releases a project starts at Major.Minor.0.0, e.g. project 3.2 gives
                    // 3.2.0.0.
                    if (max == null) return new Version(project.Major, project.Minor, 0, 0);
                    return new Version(project.Major, project.Minor, max.Build, max.Revision + 1);
                }
                catch 
                {
                    return null;
                }
            }
        }
    }
}
