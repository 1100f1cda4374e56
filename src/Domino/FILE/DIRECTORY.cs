/*
 * Copies, updates and syncs folder trees on disk, packs folders into ZipStorer archives and
 * unpacks them, and cuts names out of file names by prefix and suffix. The disk routines share one
 * comparison, CompareTo, which treats write times within one second as equal: Update copies only
 * newer source files, and Sync lets the newer side win in either direction. Each Directory variant
 * applies its filter only at the top level, to file names and to lower-cased folder names, and
 * then recurses with no filter. Progress goes through the Output delegate, and every writer does
 * nothing when it is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Compression;

namespace Domino
{
	public static class DIRECTORY
	{
		public delegate void Output(string msg);
		
		#region Fields
		/// <summary>
		/// This is the tolerance used by CompareTo: a difference of up to one second either way
		/// counts as equal.
		/// </summary>
		static TimeSpan precision = new TimeSpan(0, 0, 0, 1);
		#endregion
		
		#region Methods
		/// <summary>
		/// msg is formatted only when output is set, so a null output costs nothing.
		/// </summary>
		public static void WriteLine(Output output, string msg, params object[] args)
		{
			if (output != null)
				output(string.Format(msg, args));
		}
		
		/// <summary>
		/// msg is passed on unformatted, so braces in it are safe. C# picks this overload over the
		/// params form whenever no args are given.
		/// </summary>
		public static void WriteLine(Output output, string msg)
		{
			if (output != null)
				output(msg);
		}
		#endregion

		#region Операции с файлами и папками
		/// <summary>
		/// Returns 1 when src is more than a second newer, -1 when it is more than a second older,
		/// and 0 otherwise. Example: src 10:00:02.0 and dst 10:00:00.5 differ by 1.5 s, giving 1.
		/// File.GetLastWriteTime reports a missing file as the year 1601, so an absent dst makes
		/// src count as newer.
		/// </summary>
		private static int CompareTo(string src_file, string dst_file)
		{
			TimeSpan span = File.GetLastWriteTime(src_file) - File.GetLastWriteTime(dst_file);
			
			if (span > precision)
				return 1;
			else if (span < -precision)
				return -1;
			else
				return 0;
		}
		
		static void copy_file(string src, string dest, Output output)
		{
			// An existing destination is overwritten, and the log line is written only after the
			// copy succeeds.
			File.Copy(src, dest, true);
			if (output != null)
			{
				output(string.Format("{0} => {1}", src, dest));
			}
		}
		
		/// <summary>Копирует только файлы (без поддиректорий)</summary>
		public static void CopyFiles(string src, string dest, Func<string, bool> where = null, Output output = null)
		{
			// The destination is created first so File.Copy has a folder to write into; here the
			// filter sees file names in their original case.
			Directory.CreateDirectory(dest);

			foreach (string f in Directory.GetFiles(src))
			{
				string file_name = Path.GetFileName(f);
				
				if (where == null || where(file_name))
				{
					string dest_name = Path.Combine(dest, file_name);
					copy_file(f, dest_name, output);
				}
			}
		}
		
		/// <summary>Обновляет только файлы (без поддиректорий)</summary>
		public static void UpdateFiles(string src, string dest, Func<string, bool> where = null, Output output = null)
		{
			Directory.CreateDirectory(dest);

			foreach (string f in Directory.GetFiles(src))
			{
				string file_name = Path.GetFileName(f);
				
				if (where == null || where(file_name))
				{

					string dest_name = Path.Combine(dest, file_name);
					// A destination that is equal within a second, or newer, is left untouched.
					if (CompareTo(f, dest_name) > 0)
						copy_file(f, dest_name, output);
				}
			}
		}

		/// <summary>Синхронизирует папки по датам (без поддиректорий). Можно обновлять файлы, а потом обратно выгружать их в центральную папку./// </summary>
		public static void SyncFiles(string src, string dest, Func<string, bool> where, Output output)
		{
			Directory.CreateDirectory(dest);

			foreach (string f in Directory.GetFiles(src))
			{
				string file_name = Path.GetFileName(f);
				
				if (where == null || where(file_name))
				{

					string dest_name = Path.Combine(dest, file_name);
					switch (CompareTo(f, dest_name))
					{
						case 1: copy_file(f, dest_name, output); break;
							
						case 0: break;
							
						// A newer destination file is copied back over the source, so edits flow
						// in both directions. Files that exist only in dest are never visited.
						case -1: copy_file(dest_name, f, output); break;
					}
				}
			}
		}

		/// <summary>Копирует и поддиректории</summary>
		public static void CopyDirectory(string src, string dest, Func<string, bool> where = null, Output output = null)
		{
			CopyFiles(src, dest, where, output);

			foreach (string folder in Directory.GetDirectories(src)) 
			{
				// The destination subfolder is created with the lower-cased name that the filter
				// saw, and nested calls receive no filter.
				string folder_name = Path.GetFileName(folder).ToLower();
				if (where == null || where(folder_name))
					CopyDirectory(folder, Path.Combine(dest, folder_name), null, output);
			}
		}
		
		/// <summary>Обновляет и поддиректории</summary>
		public static void UpdateDirectory(string src, string dest, Func<string, bool> where = null, Output output = null)
		{
			UpdateFiles(src, dest, where, output);

			foreach (string folder in Directory.GetDirectories(src))
			{
				string folder_name = Path.GetFileName(folder).ToLower();
				if (where == null || where(folder_name))
					UpdateDirectory(folder, Path.Combine(dest, folder_name), null, output);
			}
		}
		
		/// <summary>Синхронизирует папки по датам и обращается к поддиректориям</summary>
		public static void SyncDirectory(string src, string dest, Func<string, bool> where = null, Output output = null)
		{
			SyncFiles(src, dest, where, output);

			foreach (string folder in Directory.GetDirectories(src))
			{
				string folder_name = Path.GetFileName(folder).ToLower();
				if (where == null || where(folder_name))
					SyncDirectory(folder, Path.Combine(dest, folder_name), null, output);
			}
		}
		#endregion

		#region Методы архивации (zip)
		/// <summary>Копирует только файлы (без поддиректорий)</summary>
		public static void CopyFiles(string src, string zip_name, ZipStorer zip, Func<string, bool> file_filter = null, Output output = null)
		{
			foreach (string f in Directory.GetFiles(src))
			{
				// Entry names are lower-cased before filtering, so release_bin_filter matches
				// regardless of case. With an empty zip_name, Path.Combine leaves the name alone
				// and the file lands at the archive root.
				string file_name_lwr = Path.GetFileName(f).ToLower();
				if (file_filter == null || file_filter(file_name_lwr))
				{
					string zip_file_name = Path.Combine(zip_name, file_name_lwr);
					
					zip.AddFile(ZipStorer.Compression.Deflate, f, zip_file_name, null);
					
					WriteLine(output, zip_file_name);
				}
			}
		}
		
		/// <summary>Копирует и поддиректории</summary>
		public static void CopyDirectory(string src, string zip_name, ZipStorer zip, Func<string, bool> file_filter = null, Output output = null)
		{
			CopyFiles(src, zip_name, zip, file_filter, output);

			// Subfolder names keep their case in entry paths, unlike file names, and the filter is
			// not passed down.
			foreach (string folder in Directory.GetDirectories(src)) 
				CopyDirectory(folder, Path.Combine(zip_name, Path.GetFileName(folder)), zip, null, output);
		}
		#endregion
		
		#region Create or extract zip file
		public static void CreateZipFile(string file, string directory)
		{
			// Any existing archive is deleted first, and entry paths are relative to directory.
			File.Delete(file);
			using (ZipStorer zip = ZipStorer.Create(file, ""))
			{
				CopyDirectory(directory, "", zip);
				zip.Close();
			}
		}
		
		public static void ExtractZipFile(string zip_file, string directory)
		{
			// root is the full target path with a trailing separator, so a target under C:\output
			// is not taken as inside C:\out.
			string root = get_root_folder(directory);
			
			using (ZipStorer zip = ZipStorer.Open(zip_file, FileAccess.Read))
			{
				foreach (var item in zip.ReadCentralDir())
				{
					// Entries ending in a slash are directory entries and are not extracted.
					if (!item.FilenameInZip.EndsWith("/"))
					{
						string target = Path.Combine(directory, item.FilenameInZip);
						// An entry whose resolved path falls outside root, such as one starting
						// with ..\, is skipped without an error.
						if (!Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase))
							continue;
						zip.ExtractFile(item, target);
					}
				}
			}
		}
		
		private static string get_root_folder(string directory)
		{
			// A null or empty directory means the current directory.
			string root = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			return root;
		}
		#endregion
		
		#region File names extraction functions
		public static string ExtractNameFromFile(string file, string prefix, string postfix)
		{
			string file_name = Path.GetFileName(file).ToLower();
			// The name is lower-cased first, so only a lower-case prefix can match. Example:
			// Prod.1.2.ZIP with prefix prod. and postfix .zip gives 1.2.zip after the prefix is
			// cut, and then 1.2.
			string temp = file_name.StartsWith(prefix) ? file_name.Substring(prefix.Length) : file_name;
			return ExtractNameFromFile(temp, postfix);
		}
		
		public static string ExtractNameFromFile(string file, string postfix)
		{
			string file_name = Path.GetFileName(file).ToLower();
			// A name that does not end with the postfix comes back whole and lower-cased.
			return file_name.EndsWith(postfix) ? file_name.Substring(0, file_name.Length - postfix.Length) : file_name;
		}
		
		public static List<string> GetFileNames(string path, string postfix)
		{
			List<string> result = new List<string>();
			// Any error, such as a missing folder or a null postfix, yields an empty list instead
			// of an exception.
			try
			{
				// Example: postfix XML searches *.xml, and Defaults.xml yields defaults. A
				// three-letter pattern also matches longer extensions such as .xmlx; those names
				// come back whole because EndsWith fails.
				string pre = "." + postfix.ToLower();
				
				foreach (var item in Directory.GetFiles(path, "*" + pre))
				{
					result.Add(ExtractNameFromFile(item, pre));
				}
			}
			catch { }

			return result;
		}
		
		public static IEnumerable<string> GetFileNames(string path, string prefix, string postfix)
		{
			try
			{
				string file_prefix = prefix.ToLower() + ".";
				string file_postfix = "." + postfix.ToLower();
				
				// The pattern is prefix.*.postfix: prefix domino with postfix zip matches
				// domino.1.0.zip and yields 1.0. GetFiles runs inside the try, but the Select runs
				// only when the result is enumerated.
				return Directory.GetFiles(path, file_prefix + "*" + file_postfix)
					.Select(f => ExtractNameFromFile(f, file_prefix, file_postfix));
			}
			catch
			{
				return new string[0];
			}
		}
		#endregion
	}
}
