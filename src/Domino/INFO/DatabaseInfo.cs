using System;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace Domino
{
	/// <summary>Карточка данных базы данных Домино, позволяет задать ключевые признаки</summary>
	public class DatabaseInfo : IDatabaseInfo
	{
		public DatabaseInfo(Uri server, string scheme_name = "")
		{
			SchemeName = scheme_name;
			Server = server;
			Description = string.Empty;
			Segment = 0;
			Profile = "";
		}
		
		/// <summary>Название схемы - если не задано, то взять из параметра подключения</summary>
		public string SchemeName { get; set; }

		/// <summary>Uri сервера</summary>
		public Uri Server { get; set; }
		
		/// <summary>Человекопонятное описание</summary>
		public string Description { get; set; }
		
		/// <summary>Сегмент, к которому относится база данных</summary>
		public int Segment { get; set; }
		
		/// <summary>Профиль базы данных</summary>
		public string Profile { get; set; }

		/// <summary>Версия продукта, которая сопадает с этой базой данных</summary>
		public Version Version { get; set; }
		
		public override string ToString()
		{
			return SchemeName;
		}
		
		/// <summary>Возвращает имя схемы базы данных из строки подключения Domino</summary>
		public static string GetSchemeName(Uri database)
		{
			try
			{
				var parts = database.PathAndQuery.Split(new char[] {'/'});
				return parts[2].ToUpper(); // w/host:1521/dbns
			}
			catch
			{
				return string.Empty;
			}
		}
		
		/// <summary>Возвращает строку подключения к серверу </summary>
		public static Uri GetServer(Uri database)
		{
			try
			{
				var parts = database.PathAndQuery.Split(new char[] {'/'});
				string new_uri = parts[1]; // w/host:1521/dbns
				UriBuilder builder = new UriBuilder(database);
				builder.Path = new_uri;
				return builder.Uri;
			}
			catch
			{
				return null;
			}
		}
	}
}
