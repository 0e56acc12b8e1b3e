// Stand-in for the tools that XGDShell starts (XGDExtract.exe, god.exe, AddList.exe, Explore.exe,
// Settings.exe, Updates.exe, About.exe), which are not part of this source. Copied under each name,
// it prints its own file name and each argument in brackets, and appends that line to launched.log
// in its working directory.
using System;
using System.IO;
using System.Reflection;

namespace Tool
{
    static class Program
    {
        static void Main(string[] Args)
        {
            string Line = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            foreach (string Arg in Args)
            {
                Line += " [" + Arg + "]";
            }
            Console.WriteLine(Line);
            File.AppendAllText("launched.log", Line + Environment.NewLine);
        }
    }
}
