/*
 * Loads an assembly from a file path, creates the first exported type that can be assigned to T,
 * and caches that single instance so later calls return the same object. The map and its lock are
 * static per closed generic type, so InterfaceFactory<IA> and InterfaceFactory<IB> keep separate
 * caches. Get checks the path, then consults the cache under the lock. Only on a miss does it call
 * LoadFromAssembly, which adds the new instance to the map before returning it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelveVia.Migrate.Common
{
    public class InterfaceFactory<T> where T : class
    {
        /// <summary>
        /// Keyed by the class name when one is given, otherwise by the file path. For example,
        /// Get("a.dll") and Get("a.dll", null, "Ns.Impl") make two entries and two instances.
        /// </summary>
        private static Dictionary<string, T> _interfaceMap = new Dictionary<string, T>();
        private static readonly object _sync_root = new object();

        public InterfaceFactory()
        {
        }

        public static T Get(string path, object[] parameters = null, string className = null)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("path must have a value when using InterfaceFactory");

            if (!File.Exists(path))
                throw new FileNotFoundException("Unable to locate: " + path);

            // Lookup and load both run under the lock, so concurrent requests for one key create a
            // single instance. Parameters have no effect on a cache hit.
            lock (_sync_root)
            {
                if (_interfaceMap.ContainsKey(string.IsNullOrEmpty(className) ? path : className))
                    return _interfaceMap[string.IsNullOrEmpty(className) ? path : className];
                else
                    return MelveVia.Migrate.Common.InterfaceFactory<T>.LoadFromAssembly(path, parameters, className);
            }
        }

        private static T LoadFromAssembly(string path, object[] args, string className)
        {
            Assembly assembly = Assembly.LoadFile(path);
            if (assembly == null)
                throw new Exception("Unable to load assembly: " + path);
            // With no className, the first matching type in GetExportedTypes order wins. With a
            // className, the full name must match, ignoring case.
            Type type = assembly.GetExportedTypes().FirstOrDefault(x => typeof(T).IsAssignableFrom(x) && (string.IsNullOrEmpty(className) || x.FullName != null && x.FullName.Equals(className, StringComparison.OrdinalIgnoreCase)));
            if (type == null)
                throw new Exception("Unable to locate type in assembly: " + path);
            // With arguments, a constructor fitting them is chosen and the type name is matched
            // ignoring case. Without arguments, the public parameterless constructor is used.
            T instance = args != null ? (T)assembly.CreateInstance(type.FullName, true, BindingFlags.CreateInstance, null, args, CultureInfo.InvariantCulture, null) : (T)assembly.CreateInstance(type.FullName);
            _interfaceMap.Add(string.IsNullOrEmpty(className) ? path : className, instance);
            return instance;
        }
    }
}
