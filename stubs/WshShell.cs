// Простая замена оболочки Windows (COM-класс WshShell из Windows Script Host):
// ярлык пишется обычным текстовым файлом строками Name=value.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Accepts any path. Windows Script Host rejects a shortcut path that does not end in .lnk
        /// or .url.
        /// </summary>
        public object CreateShortcut(string path)
        {
            return new Shortcut(path);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string path) { FullName = path; }
            public string FullName { get; }
            public string Arguments { get; set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new string[]
                {
                    "TargetPath=" + TargetPath, "Arguments=" + Arguments, "Description=" + Description, "IconLocation=" + IconLocation
                });
            }
        }
    }
}
