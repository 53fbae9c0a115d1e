/*
 * Declares the two native vconf entry points that VConfUtil wraps: reading an integer key and
 * registering a change callback. Both return an int status, which VConfUtil's registration treats
 * as failure when nonzero.
 */
using System;
using System.Runtime.InteropServices;

namespace TaskBar
{
    internal static class Interop
    {
        public const string VconfLib = "libvconf.so.0";

        internal static class Vconf
        {
            [DllImport(VconfLib, EntryPoint = "vconf_get_int")]
            internal static extern int vconf_get_int(string key, out int intval);

            [DllImport(VconfLib, EntryPoint = "vconf_notify_key_changed")]
            internal static extern int vconf_notify_key_changed(string key, VConfUtil.VconfCallBack callback, IntPtr userData);
        }
    }
}
