using Domino;
using System;
using System.Collections.Generic;

namespace Domino
{
	public static class VERSION
	{
		/// <summary>
		/// Returns null for an empty sequence.
		/// </summary>
		public static Version Max(IEnumerable<Version> versions)
		{
			Version max_version=null;
			foreach (Version version in versions)
				if (max_version==null || max_version<version)
					max_version=version;
			return max_version;
		}

		private static bool Equals(Version v1, Version v2)
		{
			if (v1==null)
				return (v2==null);
			if (v2==null)
				return false;
			return v1==v2;
		}

		public static string FULL_NAME(string product_id, Version version_id)
		{
			return product_id+"."+version_id;
		}


		/// <summary>
		/// Either argument may be null, in which case the other is returned; the result is null
		/// only when both are null.
		/// </summary>
		public static Version MAX(Version v1, Version v2)
		{
			if (v1==null)
				return v2;
			if (v2==null)
				return v1;
			return v1>v2 ? v1 : v2;
		}

		/// <summary>
		/// Throws on a null argument, and compares only Major and Minor.
		/// </summary>
		public static bool HAS_SOME_PLATFORM(Version v1, Version v2)
		{
			return (v1.Major==v2.Major && v1.Minor==v2.Minor);
		}

		public static Version PLATFORM(Version version)
		{
			return new Version(version.Major, version.Minor);
		}

		public static Version PROJECT(Version version)
		{
			return new Version(version.Major, version.Minor);
		}

		public static bool IS_RELEASE(Version version)
		{
			return version!=null && version.Revision>=0;
		}

		public static Version DRAFT(Version version)
		{
			return new Version(version.Major, version.Minor, version.Build);
		}

		public static bool IS_DRAFT(Version version)
		{
			return version!=null && version.Build>=0 && version.Revision<0;
		}

		public static bool IS_PROJECT(Version version)
		{
			return version!=null && version.Build<0;
		}
	}
}
