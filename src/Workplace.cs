/*
 * Locates a workplace's data. Settings are kept in a registry key under the current user, and
 * files in a folder tree under local application data, with each product version in
 * products\<id>\<version>. Run ties these together: it unpacks a release zip into that folder,
 * records the install under the Installed subkey, and starts a program from the version's bin
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Domino
{
    public static class CONST
    {
        /// <summary>Локальная папка рабочего места</summary>
        public static readonly string WORKPLACE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Domino", "Workplace");

        public static class DIRECTORY_NAME
        {
            /// <summary>Папка обмена узла</summary>
            public static string Node(int node)
            {
                // For example, node 3 gives the folder name node3.
                return "node" + node;
            }
        }
    }

    /// <summary>Рабочее место: настройки (реестр HKEY_CURRENT_USER\Software\Domino\Workplace) и локальные папки</summary>
    public static class Workplace
    {
        /// <summary>
        /// CreateSubKey opens the key or creates it if it is missing. This runs once, when
        /// Workplace is first used.
        /// </summary>
        public static readonly BaseWorkplaceInfo Info = new BaseWorkplaceInfo(Registry.CurrentUser.CreateSubKey(@"Software\Domino\Workplace"));

        /// <summary>
        /// Each property reads the registry on every access, so values set through Info are seen at
        /// once. Uri throws if the stored text is not a valid absolute URI.
        /// </summary>
        public static Uri Uri { get { return new Uri(Info.GetString("Uri")); } }
        public static string Company { get { return Info.GetString("Company"); } }
        public static string LocationID { get { return Info.GetString("Location"); } }
        public static int Node { get { return Info.GetInt("Node"); } }
        public static string Name { get { return Info.GetString("Name"); } }

        public static string Root { get { return CONST.WORKPLACE_PATH; } }
        public static readonly TimeSpan DefaultClockFrequency = TimeSpan.FromMinutes(1);

        public static RegistryKey WorkingConfigReg { get { return Info.Key.CreateSubKey("WorkingConfig"); } }

        public static Uri GetResourceUri(ResourceType type, string name)
        {
            return new ResourcesInfo(Uri, Company).GetResourceUri(type, name);
        }

        /// <summary>Строка соединения host:port/service из oracledb://host:port/service/SCHEME</summary>
        public static string ConnectionString(Uri database)
        {
            Uri server = DatabaseInfo.GetServer(database);
            return server.Authority + server.AbsolutePath;
        }

        /// <summary>Макет разрабатывается на этом рабочем месте (в его папке есть source)</summary>
        public static bool PRODUCT_VERSION_UNDER_CONSTRACTION(string product_id, Version version_id)
        {
            // Both checks must hold. Because of the short-circuit, the disk is not checked for
            // versions that are not drafts.
            return VERSION.IS_DRAFT(version_id) && Directory.Exists(Path.Combine(DIRECTORY.PRODUCT_VERSION(product_id, version_id), "source"));
        }

        public static class DIRECTORY
        {
            public static string HOME
            {
                get
                {
                    // CreateDirectory does nothing when the folder already exists, so every read
                    // of HOME makes sure the root is present.
                    Directory.CreateDirectory(Root);
                    return Root;
                }
            }

            public static string PRODUCT_VERSION(string product_id, Version version_id)
            {
                // Product abc with version 1.2 gives <Root>\products\abc\1.2. Version.ToString
                // prints only the components that were given.
                return Path.Combine(Root, "products", product_id, version_id.ToString());
            }

            public static string DOMINO_VERSION_BIN(Version version_id)
            {
                return Path.Combine(PRODUCT_VERSION(".domino", version_id), "bin");
            }
        }

        public static class FILE
        {
            public static string PRODUCT_PROGRAM(string product_id, Version version_id, string program)
            {
                return Path.Combine(DIRECTORY.PRODUCT_VERSION(product_id, version_id), "bin", program);
            }

            public static string PRODUCT_ICO(string product_id)
            {
                return Path.Combine(LOCATION.DIRECTORY.PRODUCT(product_id), product_id + ".ico");
            }
        }

        public static class Run
        {
            private const string INSTALLED = "Installed";

            /// <summary>Распаковывает релиз в папку версии на рабочем месте</summary>
            public static void ExtractRelease(string product_id, Version version_id, bool clear)
            {
                string folder = DIRECTORY.PRODUCT_VERSION(product_id, version_id);
                // With clear set, the old version folder is removed first, so no files from an
                // earlier extraction remain. Without it, extraction goes into the existing folder.
                if (clear && Directory.Exists(folder)) Directory.Delete(folder, true);
                Domino.DIRECTORY.ExtractZipFile(LOCATION.FILE.PRODUCT_RELEASE(product_id, version_id), folder);
            }

            public static void FixProductInstallation(string product_id, Version version_id)
            {
                using (RegistryKey key = Info.Key.CreateSubKey(INSTALLED))
                    key.SetValue(VERSION.FULL_NAME(product_id, version_id), DateTime.Now.ToString());
                Log.UpdateLog.WriteLine("Установлен {0}", VERSION.FULL_NAME(product_id, version_id));
            }

            public static bool IsProductInstalled(string product_id, Version version_id)
            {
                using (RegistryKey key = Info.Key.OpenSubKey(INSTALLED))
                {
                    // A version counts as installed only if the Installed key exists, holds its
                    // entry and the version folder is still on disk. Deleting the folder by hand
                    // therefore makes it count as not installed.
                    return key != null && key.GetValue(VERSION.FULL_NAME(product_id, version_id)) != null
                        && Directory.Exists(DIRECTORY.PRODUCT_VERSION(product_id, version_id));
                }
            }

            public static Process StartProcess(string product_id, Version version_id, string program, string args)
            {
                UPDATE.InstallRelease(product_id, version_id);
                ProcessStartInfo p = new ProcessStartInfo(FILE.PRODUCT_PROGRAM(product_id, version_id, program), args);
                // The file is launched directly as an executable, not through the shell. The
                // working directory is HOME, whose getter creates it if it is missing.
                p.UseShellExecute = false;
                p.WorkingDirectory = DIRECTORY.HOME;
                return Process.Start(p);
            }
        }
    }
}
