/*
 * Keeps a database card in the registry. BaseWorkplaceInfo wraps a RegistryKey with typed getters
 * and setters that store every value as a string. WorkplaceDatabaseInfo maps each property onto a
 * named value under that key, so each read or write goes straight to the registry. Getters return
 * an empty string, 0 or null when a value is missing or cannot be parsed.
 */
using System;
using Microsoft.Win32;

namespace Domino
{
	public class BaseWorkplaceInfo
	{
		public readonly RegistryKey Key;

		public BaseWorkplaceInfo(RegistryKey key)
		{
			Key = key;
		}
		
		public string GetString(string prop_name)
		{
			try
			{
				return Key.GetValue(prop_name).ToString();
			}
			catch
			{
				return string.Empty;
			}
		}

		public void SetString(string prop_name, string prop_value)
		{
			// A blank value deletes the entry instead of storing it; passing false lets
			// DeleteValue skip an absent value without throwing.
			if (string.IsNullOrWhiteSpace(prop_value))
				Key.DeleteValue(prop_name, false);
			else
				Key.SetValue(prop_name, prop_value);
		}
		
		public int GetInt(string prop_name)
		{
			try
			{
				// A missing value makes GetValue return null, so ToString throws and the result is
				// 0, as it is for non-numeric text.
				return int.Parse(Key.GetValue(prop_name).ToString());
			}
			catch
			{
				return 0;
			}
		}
		
		public void SetInt(string prop_name, int prop_value)
		{
			Key.SetValue(prop_name, prop_value.ToString());
		}
		
		public Version GetVersion(string prop_name)
		{
			try
			{
				return Version.Parse(Key.GetValue(prop_name).ToString());
			}
			catch
			{
				return null;
			}
		}
		
		public void SetVersion(string prop_name, Version prop_value)
		{
			// A null version removes the entry, so GetVersion returns null again.
			if (prop_value == null)
				Key.DeleteValue(prop_name, false);
			else
				Key.SetValue(prop_name, prop_value.ToString());
		}
		
	}
	
	public class WorkplaceDatabaseInfo : BaseWorkplaceInfo, IDatabaseInfo
	{
		public WorkplaceDatabaseInfo(RegistryKey key) : base(key) { }
		
		/// <summary>
		/// Copies five shared fields from another card into the registry; Version is not copied.
		/// </summary>
		private void Update(IDatabaseInfo i)
		{
			Server = i.Server;
			SchemeName = i.SchemeName;
			Segment = i.Segment;
			Description = i.Description;
			Profile = i.Profile;
		}
		
		public string SchemeName { get { return GetString("Scheme"); } set { SetString("Scheme", value); } }
		public Uri Server
		{
			// A missing or malformed "Uri" value gives null instead of an exception.
			get { try { return new Uri(Key.GetValue("Uri").ToString()); } catch { return null; } }
			set { Key.SetValue("Uri", value.ToString()); }
		}
		public string Description { get { return GetString("Description"); } set { SetString("Description", value); } }
		public int Segment { get { return GetInt("Segment"); } set { SetInt("Segment", value); } }
		public int Variant { get { return GetInt("Variant"); } set { SetInt("Variant", value); } }
		public string DatabaseType { get { return GetString("Type"); } set { SetString("Type", value); } }
		public string Company { get { return GetString("Company"); } set { SetString("Company", value); } }
		public string Profile { get { return GetString("Profile"); } set { SetString("Profile", value); } }
		public Version Version { get { return GetVersion("Version"); } set { SetVersion("Version", value); } }
		
		public override string ToString()
		{
			return SchemeName;
		}
	}
}
