/*
 * Builds release archives and draft folders for a product version from files on disk.
 * CreateNextRelease picks the path by version kind. A project version goes through
 * project_to_release, which reads containers.xml through get_project_containers, zips each
 * container under project, writes version info and adds the .domino bin folder. A draft version is
 * first synced between the shared and workplace folders by SyncDevelopingDraft, then zipped by
 * draft_to_release without its top-level source folder. CreateDraft lays a project's containers
 * out as a new draft folder on disk, and all copying and progress output goes through DIRECTORY
 * with an output delegate that may be null.
 */
using System;
using System.Xml;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Compression;

namespace Domino
{
	/// <summary>Контейнер функций создания новых версий продукта</summary>
	public static class CREATE
	{
		#region Макет (версия в разработке)
		/// <summary>Синхронизирует источники макета с источниками проекта</summary>
		public static void SyncDevelopingDraft(string product_id, Version version_id, DIRECTORY.Output output = null)
		{
			// Only a version that Workplace reports as under construction is synced; for any other
			// version the method returns without writing to output.
			if (Workplace.PRODUCT_VERSION_UNDER_CONSTRACTION(product_id, version_id))
			{
				DIRECTORY.WriteLine(output, "Синхронизация {0}.{1} ...", product_id, version_id);
				
				// The shared folder is passed to SyncDirectory as the source and the workplace
				// folder as the destination, but files move in both directions by last write time.
				string workplace_folder = Workplace.DIRECTORY.PRODUCT_VERSION(product_id, version_id);
				// The filter drops only a top-level file or folder named exactly source;
				// SyncDirectory passes no filter below the top level, so everything nested is
				// synced. Only files present in the shared folder are compared, so files that
				// exist solely in the workplace folder stay where they are.
				string shared_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, version_id);

				// Листовые контейнеры
				DIRECTORY.SyncDirectory(shared_folder, workplace_folder, name => name != "source", output);

				DIRECTORY.WriteLine(output, "Синхронизация завершена.", product_id, version_id);
			}
		}
		#endregion

		#region Вспомогательные функции
		/// <summary>Копирует исполняемые файлы данной версии Домино (гибкий вариант - с отказом по правилам)</summary>
		private static void copy_domino_bin(Version version_id, ZipStorer zip, DIRECTORY.Output output = null)
		{
			// A null version adds nothing to the archive. The .domino bin folder of that version
			// goes in under bin, and release_bin_filter is applied only to files directly in bin,
			// not in its subfolders.
			if (version_id == null) return;
			string product_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(".domino", version_id);
			DIRECTORY.CopyDirectory(Path.Combine(product_folder, "bin"), "bin", zip, release_bin_filter);
		}

		/// <summary>Копирует исполняемые файлы данной версии Домино</summary>
		private static void copy_domino_bin(Version version_id, string build_folder)
		{
			// This file-system overload copies the whole .domino bin folder into build_folder\bin
			// with no filter, so nethasp.ini and .sft files are kept.
			if (version_id == null) return;
			string product_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(".domino", version_id);
			DIRECTORY.CopyDirectory(Path.Combine(product_folder, "bin"), Path.Combine(build_folder, "bin"));
		}
		
		/// <summary>Копирует из данной версии Домино исполняемые файлы для выпускаемого решения </summary>
		private static void copy_domino_release_bin(Version version_id, string build_folder)
		{
			if (version_id == null) return;
			string product_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(".domino", version_id);
			DIRECTORY.CopyDirectory(Path.Combine(product_folder, "bin"), Path.Combine(build_folder, "bin"));
		}
		
		/// <summary>Фильтр файлов Домино, помещаемых в дистибутив - не копирует *.sft, nethasp.ini, tnsnames.ora</summary>
		private static bool release_bin_filter(string file_name)
		{
			// The match is exact and case-sensitive, but the zip copy routines pass lower-cased
			// names, so NetHasp.INI is rejected there as well.
			switch (file_name)
			{
				case "nethasp.ini":
				case "tnsnames.ora":
					return false;
			}
			
			// Path.GetExtension returns only the last extension with its dot: key.sft gives .sft
			// and is rejected, while key.sft.bak gives .bak and is kept.
			switch (Path.GetExtension(file_name))
			{
				case ".sft":
					return false;
			}
			
			return true;
		}
		#endregion

		#region Релиз
		/// <summary>Создает zip-архив на основе собранной папки релиза</summary>
		private static void create_release_zip_file(string product_id, Version release_version_id, string release_folder)
		{
			// The archive is created with an empty comment, and files directly in release_folder
			// go to the archive root.
			string release_file = LOCATION.FILE.PRODUCT_RELEASE(product_id, release_version_id);
			using (ZipStorer release = ZipStorer.Create(release_file, ""))
			{
				// Копируем файлы в корне
				DIRECTORY.CopyFiles(release_folder, "", release);

				foreach (string folder in Directory.GetDirectories(release_folder))
				{
					// Top-level folder names are lower-cased for the entry prefix, and only bin
					// gets release_bin_filter; every other folder, project included, is copied
					// whole.
					string name = Path.GetFileName(folder).ToLower();
					
					switch (name)
					{
						case "bin":
							DIRECTORY.CopyDirectory(folder, name, release, release_bin_filter);
							break;
						
						case "project":
							DIRECTORY.CopyDirectory(folder, name, release);
							break;
						
						default:
							DIRECTORY.CopyDirectory(folder, name, release);
							break;
					}
				}
			}
		}

		/// <summary>Из проекта делает релиз</summary>
		private static Version project_to_release
		(
			string product_id,
			Version project,
			string comment,
			DIRECTORY.Output output
		)
		{
			// The release number is fixed before the try block, so the catch can name it in its
			// message.
			Version release_id = LOCATION.GET.GetNextProjectRelease(product_id, project);
				
			string project_folder = Workplace.DIRECTORY.PRODUCT_VERSION(product_id, project);
			
			try
			{
				FileInfo release_file_info = new FileInfo(LOCATION.FILE.PRODUCT_RELEASE(product_id, release_id));

				// Any earlier archive with this release number is removed first; FileInfo.Delete
				// does nothing when the file is absent.
				release_file_info.Delete();
				
				using (ZipStorer release_zip = ZipStorer.Create(release_file_info.FullName, comment))
				{
					// A missing or malformed containers.xml surfaces here as an exception, which
					// the catch below wraps with the product and release.
					var containers = get_project_containers(product_id, project, output);
						
					copy_project_containers(containers, release_zip, output);
						
					// Version info starts from the project's workplace folder. It then gets the
					// release ID, the product ID and, as its Domino version, whatever VERSION.Max
					// picks from the .domino releases at Workplace.Uri, and it is written into the
					// archive.
					VersionInfo info = new VersionInfo(project_folder);
					info.DominoVersionID = VERSION.Max(LOCATION.GET.GetReleases(Workplace.Uri, ".domino"));
					info.ID = release_id;
					info.ProductID = product_id;
					info.Write(release_zip);

					DIRECTORY.WriteLine(output, "Копирование исполняемых файлов ...");
					// The same DominoVersionID just written into the version info selects the bin
					// folder; if it is null, no Domino binaries are added.
					copy_domino_bin(info.DominoVersionID, release_zip);
				}
				
				return release_id;
			}
			catch (Exception error)
			{
				// The failure is written to output and rethrown with the original exception as the
				// inner exception.
				string message = string.Format("Ошибка создания версии {0}.{1} : {2}", product_id, release_id, error.Message);
				DIRECTORY.WriteLine(output, message);
				throw new Exception(message, error);
			}
		}
		
		/// <summary>Из макета делает релиз</summary>
		private static Version draft_to_release
		(
			string product_id,
			Version draft,
			string comment,
			DIRECTORY.Output output
		)
		{
			// The draft is read from the shared location folder, not the workplace folder;
			// CreateNextRelease syncs the two just before this call.
			string draft_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, draft);
			
			Version release_id = LOCATION.GET.GetNextDraftRelease(product_id, draft);

			VersionInfo info = new VersionInfo(draft_folder);
			
			try
			{
				// A draft that names no Domino version gets no Domino binaries. A draft that names
				// one must name a final release as VERSION.IS_RELEASE judges it; otherwise the
				// method throws before any file is deleted.
				if (info.DominoVersionID != null)
					if (!VERSION.IS_RELEASE(info.DominoVersionID))
						throw new Exception("Должна быть окончательная версия Домино");
				
				// release_name appears only in the progress message; the archive path comes from
				// the next line.
				string release_name = LOCATION.FILE_NAME.PRODUCT_RELEASE(product_id, release_id);

				string release_file = LOCATION.FILE.PRODUCT_RELEASE(product_id, release_id);
				// File.Delete does nothing when the archive does not exist yet.
				File.Delete(release_file);
				
				DIRECTORY.WriteLine(output, "Создание {0}.{1}", product_id, release_id);
				DIRECTORY.WriteLine(output, "Копирование {0} => {1}", draft_folder, release_name);
				
				using (ZipStorer release = ZipStorer.Create(release_file, comment))
				{
					// Version info with the release ID and product ID is written first, and the
					// root file copy below leaves out the draft folder's version.info.xml.
					info.ID = release_id;
					info.ProductID = product_id;
					info.Write(release);
					
					DIRECTORY.CopyFiles(draft_folder, "", release, name => name != "version.info.xml");

					foreach (string folder in Directory.GetDirectories(draft_folder))
					{
						// Only top-level folder names are lower-cased here: bin is filtered,
						// source is left out, and every other folder is copied whole.
						string name = Path.GetFileName(folder).ToLower();
						
						switch (name)
						{
							case "bin":
								DIRECTORY.CopyDirectory(folder, name, release, release_bin_filter);
								break;
							
							// continue here applies to the foreach, so the whole source folder is
							// skipped.
							case "source": // источники не выдаем
								continue;
							
							default:
								DIRECTORY.CopyDirectory(folder, name, release);
								break;
						}
					}
					
					// Требуемые бинарники Домино проверяем в информации.
					if (info.DominoVersionID != null)
						copy_domino_bin(info.DominoVersionID, release);
					
					// Returning inside the using block still disposes the archive before the
					// caller receives the ID.
					return release_id;
				}
			}
			catch (Exception error)
			{
				// Unlike project_to_release, this path does not write the message to output; the
				// caller gets it only through the wrapped exception.
				string message = string.Format("Ошибка создания версии {0}.{1} : {2}", product_id, release_id, error.Message);
				throw new Exception(message, error);
			}
		}

		/// <summary>
		/// Maps each container key to its full lower-cased path. Example: project="C:\Work\Alpha"
		/// gives key alpha for c:\work\alpha and root c:\work\, and a container path
		/// C:\Work\Alpha\Forms then gives key alpha\forms. The project folder is added without an
		/// existence check, while a container is added only if its folder exists and its key is not
		/// blank.
		/// </summary>
		private static Dictionary<string, string> get_project_containers(string product_id, Version project_version_id, DIRECTORY.Output output)
		{
			try
			{
				DIRECTORY.WriteLine(output, "Создание проектных контейнеров ...");
				
				Dictionary<string, string> result = new Dictionary<string, string>();
					
				string project_root = null;
				string folder = LOCATION.DIRECTORY.PROJECTS(product_id, project_version_id);
				
				// containers.xml is read from the folder named after the product inside the
				// PROJECTS folder of this project version.
				string master_path = Path.Combine(folder, product_id);
				
				// Учитываются только существующие папки всех подуровней проекта
				using (XmlReader file = XmlReader.Create(Path.Combine(master_path, "containers.xml")))
				{
					while (file.Read())
					{
						if (!file.IsStartElement())
							continue;

						switch (file.Name.ToLower())
						{
							case "containers":
								// A missing attribute gives null and ToLower throws; a key that is
								// already present makes Dictionary.Add throw. The catch wraps both
								// cases.
								string project_full_name = file.GetAttribute("project").ToLower();
								string project_name = Path.GetFileName(project_full_name);
								
								result.Add(project_name, project_full_name);
								// project_root keeps its trailing separator, so container keys
								// come out with no leading separator. A container element read
								// before any containers element sees a null root, and Replace then
								// throws.
								project_root = project_full_name.Substring(0, project_full_name.Length - project_name.Length);

								break;
								
							case "container":
								string container_full_name = file.GetAttribute("path").ToLower();
								// Replace removes every occurrence of the root string, not only
								// the leading one.
								string container_name = container_full_name.Replace(project_root, string.Empty);

								if (Directory.Exists(container_full_name) && !string.IsNullOrWhiteSpace(container_name))
									result.Add(container_name, container_full_name);

								break;
						}
					}
				}
				
				return result;
			}
			catch (Exception error)
			{
				string message = string.Format("Нет информации о составе проекта {0}.{1} : {2}", product_id, project_version_id, error.Message);
				throw new Exception(message, error);
			}
		}

		private static void copy_project_containers(Dictionary<string, string> containers, ZipStorer zip, DIRECTORY.Output output)
		{
			DIRECTORY.WriteLine(output, "Копирование проектных контейнеров ...");
			
			int count = 0;
			
			foreach (var item in containers)
			{
				string container_path = item.Value;
				// Each container lands under project plus its key, for example
				// project\alpha\forms; the progress line prints the pair as [key, value].
				string container_name = Path.Combine("project", item.Key);
				
				DIRECTORY.WriteLine(output, "Копирование проектного контейнера \"{0}\"", item);
				
				DIRECTORY.CopyDirectory(container_path, container_name, zip);
				count++;
			}
			
			DIRECTORY.WriteLine(output, "Итого скопировано {0} контейнеров", count);
		}
		
		private static void copy_project_containers(Dictionary<string, string> containers, string product_folder, DIRECTORY.Output output)
		{
			// This is the same layout on disk: each container is copied to
			// product_folder\project\key, and CopyDirectory creates any folders that do not exist.
			string project_folder = Path.Combine(product_folder, "project");
			
			DIRECTORY.WriteLine(output, "Копирование проектных контейнеров в {0} ...", project_folder);
			
			int count = 0;
			
			foreach (var item in containers)
			{
				string container_path = item.Value;
				string container_name = Path.Combine(project_folder, item.Key);
				
				DIRECTORY.WriteLine(output, "Копирование проектного контейнера \"{0}\"", item);
				
				DIRECTORY.CopyDirectory(container_path, container_name);
				count++;
			}
			
			DIRECTORY.WriteLine(output, "Итого скопировано {0} контейнеров", count);
		}
		
		/// <summary>Создает следующий релиз на основе данной версии</summary>
		/// <remarks>Если версия является окончательным релизом кидается исключение</remarks>
		public static Version CreateNextRelease
		(
			string product_id,
			Version version,
			string comment,
			DIRECTORY.Output output = null
		)
		{
			DIRECTORY.WriteLine(output, "Создание нового релиза версии {0}.{1}", product_id, version);
			
			Version release_id = null;
			
			// Project versions are tested first. A version that VERSION treats as neither a
			// project nor a draft is reported to output and then thrown as an exception.
			if (VERSION.IS_PROJECT(version))
			{
				release_id = project_to_release(product_id, version, comment, output);
			}
			else if (VERSION.IS_DRAFT(version))
			{
				// Перед сборкой релиза из макета выполняем синхронизацию
				SyncDevelopingDraft(product_id, version, output);
				
				// The sync just before this call brings workplace files that are more than a
				// second newer into the shared draft folder, which is the folder draft_to_release
				// reads.
				release_id = draft_to_release(product_id, version, comment, output);
			}
			else
			{
				string message = string.Format("Невозможно создать новый релиз на основании версии {0}", version);
				DIRECTORY.WriteLine(output, message);
				throw new Exception(message);
			}

			DIRECTORY.WriteLine(output, "Релиз {0}.{1} успешно создан.", product_id, release_id);
			return release_id;
		}
		#endregion

		#region Макет
		/// <summary>Создает макет из проекта - если переданная версия не является макетом, метод ничего не делает</summary>
		/// <returns><c>null</c> - если переданная версия не является макетом</returns>
		public static Version CreateDraft
		(
			string product_id,
			Version draft,
			string comment,
			DIRECTORY.Output output = null
		)
		{
			Log workplace_log = Log.WorkplaceLog;

			// A version that is not a draft returns null instead of throwing, so callers must
			// check the result.
			if (!VERSION.IS_DRAFT(draft))
				return null;
			
			// Both the containers and the version info come from the project that VERSION.PROJECT
			// derives from the draft.
			Version project = VERSION.PROJECT(draft);

			try
			{
				string draft_folder = LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, draft);
				// The draft folder is created in the shared location, and the project containers
				// are then copied into its project subfolder.
				Directory.CreateDirectory(draft_folder); // готовим папку створа
				
				var containers = get_project_containers(product_id, project, output);
				
				copy_project_containers(containers, draft_folder, output);
				
				// Version info is read from the project's shared folder, given the draft ID and
				// product ID, and saved into the draft folder, where draft_to_release later reads
				// it.
				VersionInfo info = new VersionInfo(LOCATION.DIRECTORY.PRODUCT_VERSION(product_id, project));
				info.ID = draft;
				info.ProductID = product_id;
				info.Save(draft_folder);

				return draft;
			}
			catch (Exception error)
			{
				// The wrapped message names the source project, not the draft.
				string message = string.Format("Ошибка создания макета от проекта {0}.{1} : {2}", product_id, project.ToString(), error.Message);
				throw new Exception(message, error);
			}
		}
		#endregion
	}
}
