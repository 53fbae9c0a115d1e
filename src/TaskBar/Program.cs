using System;

namespace Taskbar
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any other argument count, or an argument shorter than three characters, is ignored,
            // so the process exits without doing anything.
            if (args.Length == 1 && args[0].Length >= 3)
            {
                string arg = args[0];
                string type = arg.Substring(0, 1);
                // Characters 1 and 2 are skipped unread; "@@@" stands for a space, so
                // "1??C:\@@@a.exe" yields "C:\ a.exe".
                string path = arg.Substring(3).Replace("@@@", " ");
                if (type == "1")
                {
                    //程序的location，不是快捷方式的
                    Win7Taskbar.LockApp(true, path);
                }
                else if (type == "0")
                {
                    Win7Taskbar.LockApp(false, path);
                }
            }
        }
    }
}
