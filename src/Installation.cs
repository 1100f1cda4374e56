/*
 * Creates Windows .lnk shortcuts through the Windows Script Host COM object. A ShortcutInfo
 * instance carries a target, a fallback icon and a description, and its Create method builds a
 * shortcut from them. The static CreateShortcut builds one from its arguments alone. Both create
 * the folder first, set only the non-empty options, save, and log the outcome instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Domino
{
    public class ShortcutInfo
    {
        public string TargetPath = null;
        public string FileIco = null;
        public string Description = null;


        public ShortcutInfo(string target_path)
        {
            TargetPath = target_path;
        }

        /// <summary>
        /// Resolves the target program from the product id, version and program name, and the
        /// product icon from the product id, through Workplace.FILE; Description stays null.
        /// </summary>
        public ShortcutInfo(string product_id, Version version_id, string program_name)
        {
            TargetPath = Workplace.FILE.PRODUCT_PROGRAM(product_id, version_id, program_name);
            FileIco = Workplace.FILE.PRODUCT_ICO(product_id);
        }

        /// <summary>
        /// The shortcut is named after the product and passes the product id as its command-line
        /// arguments, so CreateProductRun(dir, "abc") writes dir\abc.lnk, which launches TargetPath
        /// with the argument "abc".
        /// </summary>
        public void CreateProductRun(string dir, string product_id)
        {
            Create(dir, product_id, product_id, Workplace.FILE.PRODUCT_ICO(product_id));
        }

        /// <summary>
        /// Unlike Create, this sets no description and has no fallback icon. Any failure is logged
        /// and swallowed, so callers get no signal that the shortcut was not written.
        /// </summary>
        public static void CreateShortcut(string target_file, string shortcut_dir, string shortcut_name, string arguments, string icon_location = null)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so repeated calls
                // for the same folder are fine.
                Directory.CreateDirectory(shortcut_dir);
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortCut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path.Combine(shortcut_dir, shortcut_name) + ".lnk");

                shortCut.TargetPath = target_file;
                if (!string.IsNullOrWhiteSpace(icon_location) && File.Exists(icon_location))
                    shortCut.IconLocation = icon_location;
                if (!string.IsNullOrWhiteSpace(arguments))
                    shortCut.Arguments = arguments;
                shortCut.Save();
                Log.UpdateLog.WriteLine("Create shrotcat \"{0} \\ {1}\" => {2}, icon={3}", shortcut_name, shortcut_dir, target_file, shortCut.IconLocation);

            }
            catch (Exception exception)
            {
                Log.WorkplaceLog.WriteLine("Create shrotcat \"{0} \\ {1}\" => {2} : {3}", shortcut_name, shortcut_dir, target_file, exception.Message);
            }
        }

        public void Create(string shortcut_dir, string shortcut_name, string arguments, string icon_location = null)
        {
            try
            {
                Directory.CreateDirectory(shortcut_dir);
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortCut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Path.Combine(shortcut_dir, shortcut_name) + ".lnk");

                if (!string.IsNullOrWhiteSpace(Description))
                    shortCut.Description = Description;
                shortCut.TargetPath = TargetPath;
                // An explicit icon is used only if it names an existing file. Otherwise FileIco is
                // tried under the same rule, and if neither exists IconLocation keeps the shell's
                // default.
                if (!string.IsNullOrWhiteSpace(icon_location) && File.Exists(icon_location))
                    shortCut.IconLocation = icon_location;
                else
                    if (!string.IsNullOrWhiteSpace(FileIco) && File.Exists(FileIco))
                    shortCut.IconLocation = FileIco;
                if (!string.IsNullOrWhiteSpace(arguments))
                    shortCut.Arguments = arguments;
                shortCut.Save();
                Log.WorkplaceLog.WriteLine("Create shrotcat \"{0} \\ {1}\" => {2}, icon={3}", shortcut_name, shortcut_dir, TargetPath, shortCut.IconLocation);

            }
            catch (Exception exception)
            {
                Log.WorkplaceLog.WriteLine("Create shrotcat \"{0} \\ {1}\" => {2} : {3}", shortcut_name, shortcut_dir, TargetPath, exception.Message);
            }
        }
    }
}
