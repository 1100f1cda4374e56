/*
 * Installs a product release. It returns false if the release is already installed; otherwise it
 * extracts it, rewrites the ROOT entry in project\root.ini for major version 7, and then applies
 * the general installation fix.
 */
using Domino;
using System;
using System.IO;

namespace Domino
{

	public class UPDATE
	{
		public static void AdaptingDomino77AfterInstallation(string product_folder)
		{
			System.Text.RegularExpressions.Regex regex=new System.Text.RegularExpressions.Regex(@"^\ *root\ *=", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			string root_config=Path.Combine(product_folder, "project", "root.ini");
			string[] root_file_text=File.ReadAllLines(root_config);
			for (int i=0; i<root_file_text.Length; ++i)
			{
				// Any line that starts with optional spaces, "root", optional spaces and "=", in
				// any case, is replaced whole, so "  Root = C:\old" becomes "ROOT=" followed by
				// product_folder.
				if (regex.IsMatch(root_file_text[i]))
					root_file_text[i]=string.Format("ROOT={0}", product_folder);
			}

			File.WriteAllLines(root_config, root_file_text);
		}

		public static bool InstallRelease(string product_id, Version version_id)
		{
			if (Workplace.Run.IsProductInstalled(product_id, version_id))
				return false;

			Workplace.Run.ExtractRelease(product_id, version_id, false);
			string version_root_directory=Workplace.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
			if (version_id.Major==7)
			{
				// root.ini is read from the extracted version directory, so this step must come
				// after ExtractRelease.
				AdaptingDomino77AfterInstallation(version_root_directory);
			}

			Workplace.Run.FixProductInstallation(product_id, version_id);
			return true;
		}
	}
}
