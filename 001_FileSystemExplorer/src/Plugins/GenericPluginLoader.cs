using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace File_System_Explorer.Plugins
{
    /// <summary>
    /// Finds the plug-ins of one contract in a folder of assemblies.
    /// </summary>
    /// <typeparam name="T">contract the plug-ins implement</typeparam>
    public static class GenericPluginLoader<T>
    {
        /// <summary>
        /// One instance of every public concrete class that implements T in the DLLs of the
        /// folder. Each DLL is loaded from there with its dependencies.
        /// </summary>
        /// <param name="path">folder, relative to the program's own folder</param>
        /// <returns>the plug-ins; empty when the folder is missing</returns>
        public static ICollection<T> LoadPlugins( string path )
        {
            List<T> plugins = new List<T>();
            string folder = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, path );

            if ( !Directory.Exists( folder ) )
                return plugins;

            foreach ( string dll in Directory.GetFiles( folder, "*.dll" ) )
            {
                Assembly assembly = Assembly.LoadFrom( dll );
                foreach ( Type type in assembly.GetExportedTypes() )
                {
                    if ( type.IsClass && !type.IsAbstract && typeof( T ).IsAssignableFrom( type ) )
                        plugins.Add( (T)Activator.CreateInstance( type ) );
                }
            }

            return plugins;
        }
    }
}
