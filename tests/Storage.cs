/*
 * Gives all tests one temporary storage and workplace. The static constructor runs before the
 * first use of any member. It points XDG_DATA_HOME under Root, writes the workplace settings,
 * company resources with a hasp server and an sft file, and a packed .domino release whose files
 * later turn up in product releases. Parallel test runs are disabled because these settings and
 * files are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Domino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Domino.Tests
{
    /// <summary>Общее хранилище и рабочее место тестов во временной папке; настройки пишутся в реестр рабочего места</summary>
    public static class Storage
    {
        /// <summary>
        /// Eight hex characters of a new Guid keep each run in its own folder.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "domino-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        /// <summary>
        /// A four-part number, so this Domino build counts as a release.
        /// </summary>
        public static readonly Version DominoRelease = new Version(8, 1, 0, 0);

        static Storage()
        {
            // Set before any other workplace call, so workplace files land under Root/home; the
            // log test writes there directly.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "home"));
            Directory.CreateDirectory(At("storage"));
            // The trailing slash makes the Uri denote a folder, so relative Uris resolve inside it
            // rather than beside it.
            Workplace.Info.SetString("Uri", new Uri(At("storage") + "/").ToString());
            Workplace.Info.SetString("Company", "comp");
            Workplace.Info.SetString("Location", "loc");
            Workplace.Info.SetString("Name", "wp1");
            Workplace.Info.SetInt("Node", 1);
            Write("storage/company/comp/resources.xml", "<resources><resource type=\"hasp\" uri=\"udp://hasp-host/\" /></resources>");
            Write("storage/company/comp/sft/comp.sft", "sft");
            string bin = "storage/products/.domino/" + DominoRelease + "/bin/";
            Program(bin + "domino8.exe");
            // These files sit in the Domino release only so that tests can check they are left out
            // of product releases.
            foreach (string f in new[] { "old.sft", "nethasp.ini", "tnsnames.ora" }) Write(bin + f, f);
            DIRECTORY.CreateZipFile(LOCATION.FILE.PRODUCT_RELEASE(".domino", DominoRelease), At("storage/products/.domino/" + DominoRelease));
        }

        public static string At(string path)
        {
            return Path.Combine(Root, path);
        }

        public static string Write(string path, string text)
        {
            // Creates any missing parent folders and returns the full path, so callers can use the
            // result directly.
            string file = At(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>Заглушка Домино из stubs/ под нужным именем</summary>
        public static void Program(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(At(path)));
            // Overwrite is allowed, so repeated calls may replace an existing program.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DominoStub.exe"), At(path), true);
        }

        /// <summary>Макет продукта на хранилище: version.info.xml и проект</summary>
        public static Version Draft(string product_id, Version draft, string program = null)
        {
            string folder = "storage/products/" + product_id + "/";
            // The program attribute is written only when a name is given.
            Write(folder + "product.info.xml", program == null ? "<product.info />" : "<product.info program=\"" + program + "\" />");
            // The draft folder is named by the version string, e.g. 8.1.2, and version.info
            // records DominoRelease as its Domino version.
            Write(folder + draft + "/version.info.xml", "<version.info domino=\"" + DominoRelease + "\" version=\"" + draft + "\" product=\"" + product_id + "\" />");
            Write(folder + draft + "/project/" + product_id + "/main.prj", product_id);
            return draft;
        }

        /// <summary>Выполняет показ окна; таймер закрывает открытые окна и возвращает их текст</summary>
        public static string Shown(Action show)
        {
            string text = "";
            using (Timer timer = new Timer { Interval = 300 })
            {
                // A WinForms Timer ticks only while a message loop runs, as inside the window show
                // opens. Each tick, every 300 ms, collects each open form's type, title and
                // control texts, then closes it.
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // A WebBrowser contributes its document text, and other controls
                        // contribute their Text.
                        text += form.GetType().Name + ": " + form.Text + "\n" + string.Join("\n", form.Controls.Cast<Control>().Select(c => c is WebBrowser ? ((WebBrowser)c).DocumentText : c.Text));
                        form.Close();
                    }
                };
                timer.Start();
                show();
            }
            return text;
        }
    }
}
