/*
 * Collects process-wide startup facts once, in the static constructor: the executable, its
 * directories, and the product id and version. The product id and version come first from
 * command-line arguments, and otherwise from the version info file in the product directory;
 * argument lookups go through RunInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Domino
{
	public static class START
	{
		public readonly static string ExecutableFile=Application.ExecutablePath;
		public readonly static string ProgramName;
		public readonly static string BinDirectory;
		public readonly static string ProductDirectory;

		public readonly static RunInfo Info=new RunInfo();
		public readonly static Version VersionID;
		public readonly static string ProductID;

		static START()
		{
			BinDirectory=Path.GetDirectoryName(ExecutableFile);
			// The product directory is the parent of the folder that holds the executable.
			ProductDirectory=Path.GetDirectoryName(BinDirectory);

			ProductID=ArgValue(OPTION_NAME.PRODUCT);
			// TryParse leaves VersionID null when the argument is absent or unparsable, which
			// triggers the fallback to the version info file below.
			Version.TryParse(ArgValue(OPTION_NAME.VERSION), out VersionID);

			VersionInfo vi=new VersionInfo(ProductDirectory);
			if (VersionID==null)
				VersionID=vi.ID;

			if (string.IsNullOrWhiteSpace(ProductID))
				ProductID=vi.ProductID;

			ProgramName=Path.GetFileName(Application.ExecutablePath).ToLower();

			if (!string.IsNullOrWhiteSpace(ArgValue(OPTION_NAME.PRODUCT)))
				ProductID=ArgValue(OPTION_NAME.PRODUCT);
		}

		public static class OPTION_NAME
		{
			public const string PRODUCT="product";
			public const string VERSION="version";

			public const string PRJEDIT="/prjedit";
		}

		/// <summary>
		/// A release version is returned as it is; drafts and projects resolve to a release chosen
		/// by LOCATION.
		/// </summary>
		public static Version WorkingVersionID
		{
			get
			{
				if (VERSION.IS_RELEASE(VersionID))
					return VersionID;

				if (VERSION.IS_DRAFT(VersionID))
					return LOCATION.GET.GetNextDraftRelease(ProductID, VersionID);

				return LOCATION.GET.GetNextProjectRelease(ProductID, VersionID);
			}
		}

		public static string ArgValue(string name, string def_value=null)
		{
			try
			{
				// First throws when no argument matches, and the catch turns that into def_value.
				// Only the query name is lowercased, so stored names must already be lowercase to
				// match.
				return Info.Args.First(a => a.Name==name.ToLower()).Value;
			}
			catch
			{
				return def_value;
			}
		}

		public static bool ArgExist(string name)
		{
			return (Arg(name)!=null);
		}

		public static ArgInfo Arg(string name)
		{
			try
			{
				return Info.Args.First(a => a.Name==name.ToLower());
			}
			catch
			{
				return null;
			}
		}
	}
}
