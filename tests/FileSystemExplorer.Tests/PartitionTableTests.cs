/*
 * Builds MBR sectors by hand and checks how PartitionTable splits the four 16-byte records
 * starting at byte 446 into boot flag, type, start sector and sector count. It also checks that a
 * buffer too short for the table is refused.
 */
using System;
using System.Linq;
using File_System_Explorer;
using Selrezo.Documents;
using Xunit;

namespace FileSystemExplorer.Tests
{
    public class PartitionTableTests
    {
        [Fact]
        public void MbrRecordsGiveTypeBootFlagStartCountAndOffset()
        {
            // The first record is bootable (0x80) with type 0x07. The second has type 0xEE and the
            // largest 32-bit sector count. The last two stay zero and read as Unknown.
            byte[] sector = new byte[512];
            sector[446] = 0x80;
            sector[446 + 4] = 0x07;
            BitConverter.GetBytes(2048u).CopyTo(sector, 446 + 8);
            BitConverter.GetBytes(409600u).CopyTo(sector, 446 + 12);
            sector[462 + 4] = 0xEE;
            BitConverter.GetBytes(1u).CopyTo(sector, 462 + 8);
            BitConverter.GetBytes(0xFFFFFFFFu).CopyTo(sector, 462 + 12);

            PartitionTable table = new PartitionTable(sector);

            Assert.Equal(new uint[] { 446, 462, 478, 494 }, table.PartitionRecordList.Select(r => r.Offset));
            Assert.Equal(new[] { "Ntfs", "GptProtective", "Unknown", "Unknown" },
                table.PartitionRecordList.Select(r => r.FileSystem.ToString()));
            Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, table.PartitionRecordList.Select(r => r.BootIndicator));
            Assert.Equal(new uint[] { 2048, 1, 0, 0 }, table.PartitionRecordList.Select(r => r.StartSector));
            Assert.Equal(new uint[] { 409600, 0xFFFFFFFF, 0, 0 }, table.PartitionRecordList.Select(r => r.SectorCount));
            // EnumerateDisk makes an artifact of each record that is not Unknown
            Assert.Equal(2, table.PartitionRecordList.Count(r => r.FileSystem != PartitionType.Unknown));
        }

        [Fact]
        public void SectorTooShortForTheTableIsRefused()
        {
            // The fourth record ends at byte 510, past the 500 bytes given.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PartitionTable(new byte[500]));
        }
    }
}
