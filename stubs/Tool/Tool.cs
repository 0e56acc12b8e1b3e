// Stand-in for the tools that XGDShell starts (XGDExtract.exe, god.exe, AddList.exe, Explore.exe,
// Settings.exe, Updates.exe, About.exe), which are not part of this source. Copied under each name,
// it prints its own file name and each argument in brackets, and appends that line to launched.log
// in its working directory.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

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

            // Tools started together take turns: the lock on the log's first byte is held by one
            // process at a time, and each writes at the end that it finds.
            using (FileStream Log = new FileStream("launched.log", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                while (true)
                {
                    try
                    {
                        Log.Lock(0, 1);
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(10);
                    }
                }
                byte[] Bytes = Encoding.UTF8.GetBytes(Line + Environment.NewLine);
                Log.Seek(0, SeekOrigin.End);
                Log.Write(Bytes, 0, Bytes.Length);
            }
        }
    }
}
