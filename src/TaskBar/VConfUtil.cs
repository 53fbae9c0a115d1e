/*
 * Wraps the native vconf calls with argument checks and keeps a per-key set of registered
 * callbacks. The set stops a key and callback pair from being registered twice. It also holds a
 * reference to each delegate handed to native code, so the garbage collector does not reclaim it
 * while it is registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TaskBar
{
    public static class VConfUtil
    {
        public delegate void VconfCallBack(IntPtr node, IntPtr userData);

        private static readonly object _locker = new object();
        /// <summary>
        /// Guarded by _locker; with delegate equality, the same method on the same target counts as
        /// a duplicate.
        /// </summary>
        private static readonly Dictionary<string, HashSet<VconfCallBack>> _registeredCallbacks =
            new Dictionary<string, HashSet<VconfCallBack>>();

        public static int GetInt(string key, out int value)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            return Interop.Vconf.vconf_get_int(key, out value);
        }

        public static int NotifyKeyChanged(string key, VconfCallBack callback, IntPtr userData)
        {
            if (key == null || callback == null)
                throw new ArgumentNullException(key == null ? "key" : "callback");
            lock (_locker)
            {
                HashSet<VconfCallBack> set;
                if (!_registeredCallbacks.TryGetValue(key, out set))
                {
                    set = new HashSet<VconfCallBack>();
                    _registeredCallbacks.Add(key, set);
                }
                // A pair already present returns 0 without calling native code, the same value a
                // successful registration returns.
                if (!set.Add(callback))
                    return 0;
            }
            // Called outside the lock so native registration never blocks other callers of this
            // method. A failed registration is forgotten, so a retry registers again.
            int result = Interop.Vconf.vconf_notify_key_changed(key, callback, userData);
            if (result != 0)
            {
                lock (_locker)
                    _registeredCallbacks[key].Remove(callback);
            }
            return result;
        }
    }
}
