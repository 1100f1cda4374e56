/*
 * Holds a company ID kept in lower case and a node folder. It also has static checks for whether a
 * folder contains init.xml or resources.xml.
 */
using System;
using System.IO;

namespace Domino
{
	/// <summary>Компания</summary>
	public class CompanyInfo
	{
		public readonly string ID;

		public CompanyInfo(string id)
		{
			// Lower-casing makes IDs that differ only in case equal and print the same. A null id
			// throws here.
			ID = id.ToLower();
		}

		public override string ToString()
		{
			return ID;
		}
	}

	/// <summary>Узел компании (папка обмена или расположение)</summary>
	public class NodeInfo
	{
		public readonly DirectoryInfo Directory;

		public NodeInfo(DirectoryInfo directory)
		{
			Directory = directory;
		}

		/// <summary>Файл init.xml узла или null</summary>
		public static FileInfo FindInitFile(DirectoryInfo directory)
		{
			FileInfo file = new FileInfo(Path.Combine(directory.FullName, "init.xml"));
			// A missing init.xml gives null, not a FileInfo for a file that does not exist.
			return file.Exists ? file : null;
		}

		/// <summary>У узла есть resources.xml</summary>
		public static bool Node_With_Resources(DirectoryInfo directory)
		{
			return File.Exists(Path.Combine(directory.FullName, "resources.xml"));
		}
	}
}
