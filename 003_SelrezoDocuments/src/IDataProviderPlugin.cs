using System;
using System.Collections.Generic;
using Selrezo.Documents;

namespace DataProviderPluginContract
{
    /// <summary>
    /// Contract between the explorer and a data provider plug-in found in the Plugins folder.
    /// </summary>
    public interface IDataProviderPlugin
    {
        /// <summary>
        /// Name shown in the provider list; also the key the explorer keeps the plug-in under.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// A plug-in that needs Administrator privilege is only offered to an elevated explorer.
        /// </summary>
        Boolean needsAdmin { get; }

        /// <summary>
        /// The default extension first, then the pieces of the open-file dialog filter.
        /// </summary>
        List<String> FileExtensions { get; }

        void Do();

        Boolean Load(String targetDisk);

        List<DiskInfo> GetPhysicalDisks();

        Byte[] ReadSector(DiskInfo di, UInt64 startSector, UInt32 sectorCount);
    }
}
