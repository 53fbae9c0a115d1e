/*
 * Resolves a file through the shell namespace, loads a verb name from Shell32.dll's string table,
 * and invokes the file's verb whose name matches it exactly. LockApp returns true only when a
 * matching verb was found and invoked.
 */
using System;
using System.IO;
using Shell32;

namespace Taskbar
{
    class Win7Taskbar
    {
        #region 第一种方法
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int LoadString(IntPtr hInstance, uint uID, System.Text.StringBuilder lpBuffer, int nBufferMax);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        public static bool LockApp(bool isLock, string appPath)
        {
            var shell = new Shell();

            // A directory the shell cannot resolve yields null and ends the call with false.
            Folder folder = shell.NameSpace(Path.GetDirectoryName(appPath));
            if (folder == null) return false;
            FolderItem folderItem = folder.ParseName(Path.GetFileName(appPath));
            if (folderItem == null) return false;

            var pszVerb = new System.Text.StringBuilder(255);
            IntPtr ptrstr = LoadLibrary("Shell32.dll");
            // ID 5386 is loaded when isLock is true, otherwise 5387, so the text matches the verb
            // names in the system's language.
            LoadString(ptrstr, isLock ? (uint)5386 : (uint)5387, pszVerb, pszVerb.Capacity + 1);
            FreeLibrary(ptrstr);

            foreach (FolderItemVerb f in folderItem.Verbs())
            {
                // The first exact, case-sensitive match is invoked and ends the search.
                if (f.Name == pszVerb.ToString())
                {
                    f.DoIt();
                    return true;
                }
            }
            return false;//未找到，则为快捷方式或者不存在
        }


        #endregion
    }
}
