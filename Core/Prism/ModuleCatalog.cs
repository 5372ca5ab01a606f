/*
 * Discovers Prism modules by loading every .dll in a folder and collecting the concrete classes
 * that implement IModule. It then filters and orders them by PriorityAttribute for the program
 * named by app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Prism.Modularity;

namespace Core.Prism
{
    /// <summary>Orders modules, lower first; a module whose app is set loads only in that program.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority, string app = null)
        {
            Priority = priority;
            App = app;
        }

        public int Priority { get; }
        public string App { get; }
    }

    /// <summary>Finds the IModule classes in the dlls of a folder.</summary>
    public static class ModuleCatalog
    {
        public static List<Type> FindModules(string folder, string app)
        {
            var types = new List<Type>();
            foreach (var dll in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    // Files that are not .NET assemblies or that fail to load are skipped instead
                    // of stopping the scan.
                    assembly = Assembly.LoadFrom(dll);
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
                {
                    continue;
                }
                types.AddRange(ModuleTypes(assembly));
            }
            return Order(types, app);
        }

        /// <summary>
        /// Modules without the attribute, or with a null App, load in every program; a set App must
        /// equal app exactly. A missing priority sorts last as int.MaxValue, and OrderBy is stable,
        /// so ties keep scan order. For example, with app "Maker", A(1), B(none) and C(5, "Reader")
        /// give A, B.
        /// </summary>
        public static List<Type> Order(IEnumerable<Type> types, string app) => types
            .Select(t => (Type: t, Attr: t.GetCustomAttribute<PriorityAttribute>()))
            .Where(x => x.Attr?.App == null || x.Attr.App == app)
            .OrderBy(x => x.Attr?.Priority ?? int.MaxValue)
            .Select(x => x.Type)
            .ToList();

        static IEnumerable<Type> ModuleTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the loadable ones are still searched.
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
        }
    }
}
