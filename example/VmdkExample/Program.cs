using System;
using DataProviderPluginContract;
using File_System_Explorer.Plugins;
using Library.HexDump;
using Selrezo.Documents;

namespace VmdkExample
{
    /// <summary>
    /// Does the explorer's part for its data-provider plug-ins and no more: finds them in the
    /// Plugins folder, loads the image named on the command line, lists its disks and prints
    /// sector 0 of each as the hex panel shows it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VmdkExample.exe IMAGE");
                return 2;
            }

            foreach (IDataProviderPlugin plugin in GenericPluginLoader<IDataProviderPlugin>.LoadPlugins("Plugins"))
            {
                if (!plugin.Load(args[0]))
                    continue;

                Console.WriteLine(plugin.Name + ": " + args[0]);
                foreach (DiskInfo disk in plugin.GetPhysicalDisks())
                {
                    Console.WriteLine("Disk " + disk.Name + ", " + disk.Size + " bytes, " + disk.BytesPerSector + " bytes per sector");
                    Console.WriteLine("Sector 0:");
                    Console.Write(HexDump.DumpHex(plugin.ReadSector(disk, 0, 1), 16));
                }
                return 0;
            }

            Console.Error.WriteLine("No data provider can read " + args[0]);
            return 1;
        }
    }
}
