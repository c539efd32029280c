/*
 * Finds the classes of the executing assembly that are assignable to T, by their Module name, and
 * creates them on request. The name table is built once per T and then cached under a lock, unless
 * a reload is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace jp.co.belnoria.ws
{
    /// <summary>Finds the concrete module classes assignable to T by their Module name.</summary>
    public static class PluginManager<T> where T : class
    {
        private static Dictionary<string, Type> plugins;
        private static readonly object locker = new object();

        public static void FindPlugins(bool reload)
        {
            lock (locker)
            {
                if (plugins != null && !reload)
                {
                    return;
                }
                var found = new Dictionary<string, Type>();
                foreach (var type in Assembly.GetExecutingAssembly().GetTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)))
                {
                    var module = type.GetCustomAttribute<ModuleAttribute>(false);
                    // An unnamed class is skipped, and when two classes share a name only the
                    // first one enumerated is kept.
                    if (module != null && !string.IsNullOrEmpty(module.Name) && !found.ContainsKey(module.Name))
                    {
                        found.Add(module.Name, type);
                    }
                }
                plugins = found;
            }
        }

        public static T GetInstance(string name)
        {
            FindPlugins(false);
            Type type;
            // A null or empty name looks up "Default"; a name that is not found gives null.
            if (!plugins.TryGetValue(string.IsNullOrEmpty(name) ? "Default" : name, out type))
            {
                return null;
            }
            // Each call creates a new instance.
            return (T)Activator.CreateInstance(type);
        }
    }
}
