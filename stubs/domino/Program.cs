// Заглушка программ Домино (domino8.exe, domino77.exe, программа продукта): не сама программа,
// а простая замена для запуска из RUN и Workplace.Run. Печатает своё имя, аргументы и рабочую папку.
using System;
using System.IO;

namespace DominoStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("{0} {1} [{2}]", Path.GetFileName(Environment.GetCommandLineArgs()[0]), string.Join(" ", args), Environment.CurrentDirectory);
            return 0;
        }
    }
}
