/*
 * Loads a small disk, saved as a sparse and as a flat VMDK, through VmdkProvider. Both images must
 * read back the same sectors as the raw disk, and a missing or raw file must load nothing. The
 * test also parses the disk's GPT the way the engine does: the header from sector 1, then the
 * entry array.
 */
using System;
using System.IO;
using System.Linq;
using File_System_Explorer;
using Selrezo.Documents;
using Selrezo.Vmdk;
using Xunit;

namespace FileSystemExplorer.Tests
{
    /// <summary>
    /// Data/ holds a 256 KiB disk with a GPT (partitions "EFI" at 40-99, filled with a pattern,
    /// and "data" at 100-449, left empty) as a sparse VMDK and as a flat one; flat-flat.vmdk is
    /// the raw disk itself.
    /// </summary>
    public class VmdkTests
    {
        private static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Theory]
        [InlineData("sparse.vmdk")]
        [InlineData("flat.vmdk")]
        public void ImageGivesOneDiskWithTheRawDisksBytes(string image)
        {
            VmdkProvider provider = new VmdkProvider();

            Assert.True(provider.Load(DataFile(image)));
            DiskInfo disk = provider.GetPhysicalDisks().Single();
            Assert.Equal(image, disk.Name);
            Assert.Equal(262144L, disk.Size);
            Assert.Equal(512u, disk.BytesPerSector);
            // 512 sectors of 512 bytes is the whole 262144-byte disk, so this compares every byte
            // with the raw file.
            Assert.Equal(File.ReadAllBytes(DataFile("flat-flat.vmdk")), provider.ReadSector(disk, 0, 512));
            // Sector 40 is the first sector of "EFI", and each byte is i*7+3 cut to 8 bits. For
            // example, byte 40 holds 283 mod 256 = 27.
            Assert.Equal(Enumerable.Range(0, 512).Select(i => (byte)(i * 7 + 3)), provider.ReadSector(disk, 40, 1));
            // Sectors 200 and 201 lie in the empty "data" partition and read as 1024 zeros.
            Assert.Equal(new byte[1024], provider.ReadSector(disk, 200, 2));
            // A disk whose name matches no loaded image reads as null.
            Assert.Null(provider.ReadSector(new DiskInfo { Name = "other.vmdk" }, 0, 1));
        }

        [Fact]
        public void MissingOrUnreadableImageLoadsNothing()
        {
            VmdkProvider provider = new VmdkProvider();

            Assert.False(provider.Load(DataFile("missing.vmdk")));
            Assert.Null(provider.GetPhysicalDisks());
            // The raw disk is not a VMDK image, so it loads nothing and leaves no disk.
            Assert.False(provider.Load(DataFile("flat-flat.vmdk")));
            Assert.Null(provider.GetPhysicalDisks());
        }

        [Fact]
        public void GptInTheImageGivesEachUsedEntryWithItsType()
        {
            VmdkProvider provider = new VmdkProvider();
            provider.Load(DataFile("sparse.vmdk"));
            DiskInfo disk = provider.GetPhysicalDisks().Single();

            // as Engine's ProcessGpt reads it
            GptPartitionTable table = new GptPartitionTable(provider.ReadSector(disk, 1, 1));
            ulong arrayBytes = (ulong)table.EntrySize * table.NumberOfEntries;
            Assert.InRange(arrayBytes, 1UL, (ulong)disk.Size);
            Assert.Equal(2UL, table.StartingLba);
            // The array is read in whole sectors: arrayBytes / 512 sectors starting at LBA 2.
            table.ProcessEntries(provider.ReadSector(disk, table.StartingLba, (uint)(arrayBytes / disk.BytesPerSector)));

            Assert.Equal(new[] { "EFI", "data" }, table.PartitionRecordList.Select(p => p.Name));
            Assert.Equal(new ulong[] { 40, 99, 100, 449 }, table.PartitionRecordList.SelectMany(p => new[] { p.FirstLba, p.LastLba }));
            // Offset is each entry's byte position within the array, so the second entry at 128
            // shows 128-byte entries.
            Assert.Equal(new uint[] { 0, 128 }, table.PartitionRecordList.Select(p => p.Offset));
            GuidPartitionType types = new GuidPartitionType();
            Assert.Equal(new[] { "EFI System", "" }, table.PartitionRecordList.Select(p => types.FromGuid(p.PartitionTypeGuid)));
            Assert.Equal(new Guid("0FC63DAF-8483-4772-8E7D-3D69D8477DE4"), table.PartitionRecordList[1].PartitionTypeGuid);
        }
    }
}
