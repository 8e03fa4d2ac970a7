using System;

namespace Selrezo.Documents
{
    /// <summary>
    /// Describes one physical disk; Size is in bytes and BytesPerSector gives the unit for
    /// sector-based fields elsewhere.
    /// </summary>
    public class DiskInfo
    {
        public String Name;
        public String Caption;
        // Physical disk ID
        public String DeviceID;
        public String Description;
        public String Manufacturer;
        public String MediaType;
        public String Model;
        public String SerialNumber;
        public Int64 Size;
        // Size found by reading the device, where it differs from the reported Size
        public Int64 ActualSize;
        public UInt32 BytesPerSector;
        // Number of partitions on the drive
        public int PartitonCount;
        /// <summary>
        /// Links this disk to its examination; Identifier is this record's own key.
        /// </summary>
        public Guid ExplorationId;
        public Guid Identifier;
    }
}
