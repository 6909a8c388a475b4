using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Blueprint41.Modeller.Compare
{
    public static class AssemblyLoader
    {
        /// <summary>
        /// Loads from the bytes of both files, so neither file stays locked.
        /// </summary>
        public static Assembly LoadAssemblyAndPdbByBytes(string dll, string pdb)
        {
            return Assembly.Load(File.ReadAllBytes(dll), File.ReadAllBytes(pdb));
        }

        /// <summary>
        /// Finds a type by its name in the assembly, then in the assemblies it references; null for a
        /// null assembly.
        /// </summary>
        public static Type GetType(Assembly assembly, string name)
        {
            if (assembly == null)
                return null;

            return assembly.GetTypes().Concat(assembly.GetReferencedAssemblies().SelectMany(item => Assembly.Load(item).GetTypes())).FirstOrDefault(item => item.Name == name);
        }

        public static bool IsSubclassOfOrSelf(this Type type, Type baseType)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (current == baseType || (current.IsGenericType && current.GetGenericTypeDefinition() == baseType))
                    return true;
            }
            return false;
        }
    }
}
