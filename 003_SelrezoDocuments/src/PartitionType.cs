/*
 * Names the one-byte MBR partition type codes so that a type byte read from a partition entry can
 * be cast to a readable value.
 */
namespace Selrezo.Documents
{
    /// <summary>
    /// The underlying type is byte, so a raw type byte casts directly; a byte with no matching
    /// member still casts, and ToString then gives the number instead of a name.
    /// </summary>
    public enum PartitionType : byte
    {
        Unknown = 0x00,
        Fat12 = 0x01,
        XenixRoot = 0x02,
        XenixUsr = 0x03,
        Fat16Small = 0x04,
        Extended = 0x05,
        Fat16 = 0x06,
        Ntfs = 0x07,
        Fat32 = 0x0B,
        Fat32Lba = 0x0C,
        Fat16Lba = 0x0E,
        ExtendedLba = 0x0F,
        HiddenFat12 = 0x11,
        VendorConfig = 0x12,
        HiddenFat16Small = 0x14,
        HiddenFat16 = 0x16,
        HiddenNtfsHpfs = 0x17,
        HiddenFat32 = 0x1B,
        HiddenFat32Lba = 0x1C,
        HiddenFat16Lba = 0x1E,
        WindowsRecoveryEnvoronment = 0x27,
        WindowsDynamicVolume = 0x42,
        Minix1 = 0x80,
        EarlyLinux = 0x81,
        LinuxSwap = 0x82,
        LinuxNative = 0x83,
        Hibernation = 0x84,
        LinuxLvm = 0x8E,
        LaptopHibernation = 0xA0,
        MacOSX = 0x0A8,
        MacOSXBoot = 0xAB,
        MacOSXHfs = 0xAF,
        Ntft = 0xC0,
        DellOem = 0xDE,
        GptProtective = 0xEE,
        EfiSystem = 0xEF,
        VMwareFileSystem = 0xFB,
        VMwareSwap = 0xFC,
        IbmOem = 0xFE
    }
}
