/*
 * Loads an assembly file that sits beside baseType's assembly, then resolves the type by name.
 * GetInstance also creates an instance with the parameterless constructor.
 */
using System;

namespace Sage.Business.Transportation
{
    internal static  class TransportationUtilities
    {
        public static object GetInstance(string typeName, Type baseType)
        {
            LoadAssembly(typeName, baseType);
            Type instanceType = Type.GetType(typeName, false);

            return Activator.CreateInstance(instanceType);

        }

        public static void LoadAssembly(string typeName, Type baseType)
        {
            string path = System.IO.Path.GetDirectoryName(new Uri(baseType.Assembly.CodeBase).LocalPath);
            // Only the second comma-separated part of the name is used as the file name.
            System.Reflection.Assembly.LoadFile(System.IO.Path.Combine(path, typeName.Split(',')[1].Trim() + ".dll"));
        }
        
    }
}
