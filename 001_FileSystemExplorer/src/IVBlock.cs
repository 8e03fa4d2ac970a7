namespace File_System_Explorer
{
    /// <summary>
    /// Record type byte of a VBLK (offset 0x13 of its header). The names are what the helper
    /// panels match; TocBlock and PrivHead mark the LDM headers that are not VBLKs.
    /// </summary>
    public enum VblkType : byte
    {
        TocBlock = 0x00,
        PrivHead = 0x01,
        VblkComponent = 0x32,
        VblkPartition = 0x33,
        /// <summary>Disk, GUID stored as text.</summary>
        VblkDisk1 = 0x34,
        /// <summary>Disk group, GUID stored as text.</summary>
        VblkDiskGroup1 = 0x35,
        /// <summary>Disk, GUIDs stored as binary.</summary>
        VblkDisk2 = 0x44,
        /// <summary>Disk group, GUIDs stored as binary.</summary>
        VblkDiskGroup2 = 0x45,
        VblkVolume = 0x51
    }

    /// <summary>
    /// A record of the Logical Disk Manager database.
    /// </summary>
    public interface IVBlock
    {
        VblkHeader Header { get; }
    }
}
