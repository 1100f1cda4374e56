/*
 * Prepares a product's executable folder on the workplace and starts the program, choosing the
 * path by version kind. RunProductVersion sends projects, drafts and releases to separate launch
 * routines. Those routines sync or install files, then write the nethasp.ini network key settings
 * and the .sft certificate copies, and for domino8.exe also the project's database container file.
 * Each then builds a ProcessStartInfo with the project path or ini argument. ArgInfo splits one
 * "name=value" argument. RunInfo parses the current command line and derives the product id and
 * version from the executable's folder layout, product/version/bin/program.
 */
#region USE
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion USE
namespace Domino
{
	#region CLASSES
	public static class RUN
    {
		public static void WriteHaspIni(string exe_folder)
		{
			try
			{
				using (StreamWriter file = File.CreateText(Path.Combine(exe_folder, "nethasp.ini")))
				{
					Uri hasp = Workplace.GetResourceUri(ResourceType.Hasp, null);
					file.WriteLine("[NH_COMMON]");
					file.WriteLine("NH_IPX = Disabled");
					file.WriteLine("NH_NETBIOS = Disabled");
					file.WriteLine("NH_TCPIP = Enabled");
					file.WriteLine("[NH_TCPIP]");
					file.WriteLine("NH_SERVER_ADDR = " + hasp.Host);
					file.WriteLine("NH_TCPIP_METHOD = " + hasp.Scheme);
					file.WriteLine("NH_USE_BROADCAST = Disabled");
					file.Close();
				}
			}
			catch (Exception e)
			{
				throw new Exception(
					string.Format("Write \"nethasp.ini\" to \"{0}' : {1}", exe_folder, e.Message), e);
			}
		}
		public static void WriteSft(string exe_folder)
		{
			try
			{
				// Deletes every existing .sft first, so the folder ends up holding exactly the
				// company's certificate set.
				foreach (string fn in Directory.GetFiles(exe_folder, "*.sft")) File.Delete(fn);
				foreach (string fn in Directory.GetFiles(Resource.CompanyPath("sft"), "*.sft")) 
					File.Copy(fn, Path.Combine(exe_folder, Path.GetFileName(fn)), true);
			}
			catch (Exception e)
			{
				throw new Exception(
					string.Format("Write sertificates to \"{0}' : {1}", exe_folder, e.Message), e);
			}
		}
		/// <summary>
		/// Writes the Contence file in the project's DataBase folder. Its first three fixed lines
		/// embed the database URI, the connection string and the scheme name. A null database
		/// throws before anything is written. All errors are rethrown with a Russian prefix.
		/// </summary>
		public static void CreateDatabaseProjectContainer(string project_folder, Uri database, bool one_database)
		{
			string dbase_folder = Path.Combine(project_folder, "DataBase");
			try
			{
				if (database == null) throw new Exception("Не доступно описание сервера");
				Directory.CreateDirectory(dbase_folder);
				string name_contence = Path.Combine(dbase_folder, "Contence");
				string name_contence_b = Path.Combine(dbase_folder, "Contence.b");
				string[] contence = new string[] 
				{
					string.Format("217[1] rt=533 ri=3 d={0}", database.ToString()),
					string.Format(":28[1] v=\"{0}\"", Workplace.ConnectionString(database)) ,
					string.Format(":1638483[1] v={0}", DatabaseInfo.GetSchemeName(database)),
					":218[1]","::121[1] v=DB1"
				};
				// One database: the file holds only the generated lines.
				if (one_database)
				{
					File.WriteAllLines(name_contence, contence, Encoding.ASCII);
				}
				else
				{
					// Several databases: the project's own Contence is saved once as
					// Contence.Original, or an empty one is created. Each call writes the
					// generated lines followed by that saved copy, so repeated calls replace the
					// added block instead of stacking it.
					string name_contence_original = Path.Combine(dbase_folder, "Contence.Original");
					if (!File.Exists(name_contence_original))
					{
						if (File.Exists(name_contence)) File.Copy(name_contence, name_contence_original);
						else File.WriteAllText(name_contence_original, "");
					}
					File.WriteAllLines(name_contence, contence, Encoding.ASCII);
					File.AppendAllLines(name_contence, File.ReadAllLines(name_contence_original));
				}
				// File.Delete does not throw when Contence.b is missing.
				File.Delete(name_contence_b);
			}
			catch (Exception e)
			{
				string msg = string.Format("Ошибка корректировки описания базы данных в проекте : {0}", e.Message);
				throw new Exception(msg, e);
			}
		}
		#region DOMINO
		/// <summary>
		/// Установка домино - макета из источника при отсутствии таковой
		/// </summary>
		private static void update_domino_draft(Version version_id, out string exe_folder)
		{
			// exe_folder is always set to the draft's bin, even when nothing is copied. A "source"
			// subfolder marks the draft as already installed, and the sync is skipped.
			string draft_folder = Workplace.DIRECTORY.PRODUCT_VERSION(".domino", version_id);
			exe_folder = Path.Combine(draft_folder, "bin");
			if (Directory.Exists(Path.Combine(draft_folder, "source")))
				return;
			string source_path = LOCATION.DIRECTORY.PRODUCT_VERSION(".domino", version_id);
			DIRECTORY.UpdateDirectory(source_path, draft_folder, null, null);
		}
		/// <summary>
		/// Запуск приложения в режиме проекта
		/// <param name="product_id">Продукт</param>
		/// <param name="version_id">Проект</param>
		/// <param name="database_id">Источник данных</param>
		/// <param name="prj_edit">Признак редактирвоания или открытия проекта БД</param>
		/// <returns>Процесс, как результат выполнения шелла</returns>
		/// </summary>
		private static Process run_domino8_project(string product_id, Version version_id, Uri database_id, bool prj_edit) 
		{
			VersionInfo source_info = LOCATION.GET.VersionInfo(product_id, version_id);
			// каталоги проекта
			string nodes_folder = LOCATION.DIRECTORY.PROJECTS(product_id, version_id); // каталоги проекта
			string project_folder = Path.Combine(nodes_folder, product_id);
			string domino_folder;
			// Projects run under the highest ".domino" draft found at the workplace URI, installed
			// locally on first use.
			update_domino_draft(VERSION.Max(LOCATION.GET.GetDrafts(Workplace.Uri, ".domino")), out domino_folder);
			WriteHaspIni(domino_folder);
			WriteSft(domino_folder);
			// Passes false so the project's existing database entries are kept after the generated
			// ones.
			CreateDatabaseProjectContainer(project_folder, database_id, false);
			string exe = Path.Combine(domino_folder, "domino8.exe");
			ProcessStartInfo p = new ProcessStartInfo(exe);
			p.UseShellExecute = false; 
			p.Arguments = string.Format("\"{0}\"", project_folder);
			// The quoted project path is the first argument, and /prjedit is appended only for
			// editing, e.g. "\"C:\\p\\prod\" /prjedit".
			if (prj_edit) p.Arguments += " /prjedit";
			p.WorkingDirectory = Workplace.DIRECTORY.HOME;
			return Process.Start(p);
		}
		private static Process run_domino8_draft(string product_id, Version version_id, Uri database_id, bool prj_edit = false) 
		{
			string new_draft_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
			string draft_folder = Workplace.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
			// Syncs the draft from its source, skipping entries named "project". The project is
			// opened at the source location below rather than from a local copy.
			DIRECTORY.UpdateDirectory(new_draft_folder, draft_folder, (string name) => name != "project", null);
			VersionInfo draft_info = LOCATION.GET.VersionInfo(product_id, version_id);
			
			string domino_folder = Path.Combine(draft_folder, "bin");
			// A draft without its own bin borrows a Domino release named in its description. That
			// version must be a final release, which is installed and then used from the
			// workplace.
			if (!Directory.Exists(domino_folder))
			{
				if (!VERSION.IS_RELEASE(draft_info.DominoVersionID))
					throw new Exception(string.Format("Для макета \"{0}.{1}\" задана версия домино \"{2}\", которая не является окончательным релизом", product_id, version_id, draft_info.DominoVersionID));
				UPDATE.InstallRelease(".domino", draft_info.DominoVersionID);
				domino_folder = Workplace.DIRECTORY.DOMINO_VERSION_BIN(draft_info.DominoVersionID);
			}
			string nodes_folder = Path.Combine(new_draft_folder, "project");
			string project_folder = Path.Combine(nodes_folder, product_id);
			CreateDatabaseProjectContainer(project_folder, database_id, true);
			WriteHaspIni(domino_folder);
			WriteSft(domino_folder);
			ProcessStartInfo p = new ProcessStartInfo();
			p.FileName = Path.Combine(domino_folder, "domino8.exe");
			p.Arguments = string.Format("\"{0}\"", project_folder);
			if (prj_edit) p.Arguments += " /prjedit";
			p.WorkingDirectory = Workplace.DIRECTORY.HOME;
			return Process.Start(p);
		}
		#endregion DOMINO
		#region NONE_DOMINO8
		private static Process run_none_domino8_draft(string product_id, Version version_id, Uri database_id, string ProgramFileName)
		{
			string new_draft_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
			string draft_folder = Workplace.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
			DIRECTORY.UpdateDirectory(new_draft_folder, draft_folder, null, null);
			VersionInfo draft_info = LOCATION.GET.VersionInfo(product_id, version_id);
			string exe_folder = Path.Combine(draft_folder, "bin");
			WriteHaspIni(exe_folder);
			WriteSft(exe_folder);
			ProcessStartInfo p = new ProcessStartInfo();
			// Runs the product's own program from the synced draft's bin.
			p.FileName = Path.Combine(exe_folder, ProgramFileName);
			p.UseShellExecute = false;
			// domino77.exe is pointed at the draft's project/root.ini and runs from its bin. Any
			// other program gets no arguments and runs from the workplace home.
			if (ProgramFileName == "domino77.exe")
			{
				p.Arguments = string.Format("sw.ini={0}", Path.Combine(draft_folder, "project", "root.ini"));
				p.WorkingDirectory = exe_folder;
			}
			else
			{
				p.Arguments = "";
				p.WorkingDirectory = Workplace.DIRECTORY.HOME;
			}
			return Process.Start(p);
		}
		#endregion NONE_DOMINO8
		/// <summary>
		/// Запуск приложения версии "релиз"
		/// <param name="product_id">Продукт</param>
		/// <param name="version_id">Версия</param>
		/// <param name="database_id">Источник данных</param>
		/// <param name="ProgramFileName">Имя исполнимого файла</param>
		/// <param name="prjedit">Признак редактирвоания или открытия проекта БД</param>
		/// <returns>Процесс, как результат выполнения шелла</returns>
		/// </summary>
		public static Process RunRelease(string product_id, Version version_id, Uri database_id, string ProgramFileName, bool prjedit = false)
		{
			try
			{
				// Installs the release first, then rewrites the local version description when its
				// ID is missing or differs, so the local copy names the version being run.
				UPDATE.InstallRelease(product_id, version_id);
				string release_folder = Workplace.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
				VersionInfo info = new VersionInfo(release_folder);
				if (info.ID == null || info.ID != version_id)
				{
					info.ID = version_id;
					info.Save();
				}
				string exe_folder = Path.Combine(release_folder, "bin");
				WriteHaspIni(exe_folder);
				WriteSft(exe_folder);
				ProcessStartInfo p = new ProcessStartInfo();
				p.UseShellExecute = false;
				string exe = Path.Combine(exe_folder, ProgramFileName);
				// domino8.exe gets a single-database container and the project path. domino77.exe
				// gets its root.ini. Anything else starts with no arguments.
				switch (ProgramFileName)
				{
					case "domino8.exe":
						string nodes_folder = Path.Combine(release_folder, "project");
						string project_folder = Path.Combine(nodes_folder, product_id);
						CreateDatabaseProjectContainer(project_folder, database_id, true);
						p.Arguments = string.Format("\"{0}\"", project_folder);
						if (prjedit) p.Arguments += " /prjedit";
						p.WorkingDirectory = Workplace.DIRECTORY.HOME;
						break;
					case "domino77.exe":
						p.Arguments = string.Format("sw.ini={0}", Path.Combine(release_folder, "project", "root.ini"));
						p.WorkingDirectory = exe_folder;
						break;
					default:
						p.Arguments = "";
						p.WorkingDirectory = Workplace.DIRECTORY.HOME;
						break;
				}
				p.FileName = exe;
				return Process.Start(p);
			}   
			catch (Exception e)
			{
				string msg = string.Format("Ошибка при запуске продукта \"{0}.{1}\" : {2}", product_id, version_id, e.Message);
				throw new Exception(msg, e);
			}
		}
		/// <summary>
		/// Запуск приложения версии "черновика"
		/// <param name="product_id">Продукт</param>
		/// <param name="version_id">Скаладка</param>
		/// <param name="database_id">Источник данных</param>
		/// <param name="prjedit">Признак редактирвоания или открытия проекта БД</param>
		/// <returns>Процесс, как результат выполнения шелла</returns>
		/// </summary>
		public static Process RunProductVersion(string product_id, Version version_id, Uri database_id, bool prjedit = false)
		{
			// Checks the version in the order project, draft, release. A version matching none of
			// these throws, and every error is rethrown with the product and version in the
			// message.
			try
			{
				if (VERSION.IS_PROJECT(version_id)) 
				{
					return run_domino8_project(product_id, version_id, database_id, prjedit);
				}
				if (VERSION.IS_DRAFT(version_id)) 
				{
					ProductInfo product_info = new ProductInfo(product_id);
					if (product_info.ProgramFileName == "domino8.exe")
						return run_domino8_draft(product_id, version_id, database_id, prjedit);
					return run_none_domino8_draft(product_id, version_id, database_id, product_info.ProgramFileName);
				}
				if (VERSION.IS_RELEASE(version_id))
				{
					ProductInfo product_info = new ProductInfo(product_id);
					return RunRelease(product_id, version_id, database_id, product_info.ProgramFileName, prjedit);
				}
				throw new Exception("Не определена версия продукта");
			}
			catch (Exception e)
			{
				string msg = string.Format("Ошибка при запуске продукта \"{0}.{1}\" : {2}", product_id, version_id, e.Message);
				throw new Exception(msg, e);
			}
		}
	}
	public class ArgInfo
	{
		private string arg = null;
		public readonly string Name = null;
		public readonly string Value = null;
		public readonly bool IsOption = false;
		public readonly bool IsCommand = false;
		/// <summary>
		/// Splits at the first '=' only, so "database=a=b" gives Name "database" and Value "a=b".
		/// The name is lower-cased, and the value keeps its case.
		/// </summary>
		public ArgInfo(string arg)
		{
			this.arg = arg;
			string[] args = arg.Split(new char[] { '=' }, 2);
			switch (args.Length)
			{
				case 1:
					Name = args[0].ToLower();
					IsCommand = true;
					break;
				case 2:
					Name = args[0].ToLower();
					Value = args[1];
					IsOption = true;
					break;
			}
			// IsOption finally depends only on a leading '/' and replaces the value set above. So
			// "/edit" is a command and an option, and "database=db1" ends with IsOption false.
			IsOption = Name.StartsWith("/");
		}
		public override string ToString()
		{
			return arg;
		}
	}
	public class RunInfo
	{
		public readonly FileInfo ExecutableFile = null;
		public readonly DirectoryInfo ExecutableDirectory = null;
		public readonly DirectoryInfo VersionDirectory = null;
		public readonly DirectoryInfo ProductDirectory = null;
		public readonly Version ProductVersionID = null;
		public readonly string ProductID = null;
		public readonly string ProjectPath = string.Empty;
		public readonly string ProjectID = string.Empty;
		public readonly List<ArgInfo> Args = new List<ArgInfo>();
		public readonly string ArgsString = string.Empty;
		public readonly string DatabaseID = null;
		public RunInfo()
		{
			// Skips the executable path. ArgsString rebuilds the arguments, quoting any that
			// contain a space, and each argument is followed by a space.
			foreach (string arg in Environment.GetCommandLineArgs().Skip(1))
			{
				ArgInfo a = new ArgInfo(arg);
				Args.Add(a);
				switch (a.Name) 
				{
					case "database":
						this.DatabaseID = a.Value;
						break;
					default:
						break;
				}
				if (arg.Contains(' ')) this.ArgsString += string.Format("\"{0}\" ", arg);
				else this.ArgsString += string.Format("{0} ", arg);
			}
			try
			{
				// The project path is the first argument with no '=' and no leading '/'. If there
				// is none, First throws and both values stay empty.
				ProjectPath = Args.First(a => a.Value == null && !a.IsOption).ToString();
				ProjectID = Path.GetFileName(ProjectPath).ToLower();
			}
			catch { }
			// Expects the layout product/version/bin/program.exe. A version folder name that does
			// not parse leaves ProductVersionID null, and the product id is the lower-cased
			// product folder name.
			ExecutableFile = new FileInfo(Application.ExecutablePath);
			ExecutableDirectory = ExecutableFile.Directory;
			VersionDirectory = ExecutableDirectory.Parent;
			ProductDirectory = VersionDirectory.Parent;
			Version.TryParse(VersionDirectory.Name, out ProductVersionID);
			ProductID = ProductDirectory.Name.ToLower();
		}
		/// <summary>
		/// Matches the first argument with that lower-cased name. A command without '=' returns
		/// null, not def_value; def_value is returned only when no argument matches.
		/// </summary>
		public string ArgValue(string name, string def_value = null)
		{
			try { return Args.First(a => a.Name == name.ToLower()).Value; }
			catch { return def_value; }
		}
		public bool ArgExist(string name)
		{
			return Arg(name) != null;
		}
		public ArgInfo Arg(string name)
		{
			try { return Args.First(a => a.Name == name.ToLower()); }
			catch { return null; }
		}
	}
	#endregion CLASSES
}
