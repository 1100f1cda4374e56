// Пример библиотеки: сведения о запуске (START) и следующий релиз версии продукта.
// example.exe product=<id> version=<макет или проект> [uri=<общее хранилище>] [company=<компания>]
using System;

namespace Domino.Example
{
    /// <summary>
    /// Optional arguments overwrite the stored Uri and Company settings. When an argument is
    /// absent, the value already stored is left as it is.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            try
            {
                if (START.ArgExist("uri")) Workplace.Info.SetString("Uri", START.ArgValue("uri"));
                if (START.ArgExist("company")) Workplace.Info.SetString("Company", START.ArgValue("company"));

                Console.WriteLine("Продукт: {0}", START.ProductID);
                Console.WriteLine("Версия: {0}", START.VersionID);
                Console.WriteLine("Рабочая версия: {0}", START.WorkingVersionID);

                // Console.WriteLine is the callback, so any message CREATE passes to it appears on
                // the console.
                Version release = CREATE.CreateNextRelease(START.ProductID, START.VersionID, "", Console.WriteLine);
                Console.WriteLine("Релиз: {0}", release);
                return 0;
            }
            catch (Exception e)
            {
                // Any exception, from reading the arguments or from creating the release, prints
                // only its message and gives exit code 1. Success gives 0.
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
