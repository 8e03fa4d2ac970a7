/*
 * Builds a dynamic-disk image with LdmDisk and reads it with LogicalDiskManager in the same steps
 * as ProcessDynamicVolume: PRIVHEAD, then TOCBLOCK, then VMDB, then the VBLK sectors. Each step's
 * sector number comes from the header read in the step before, so the calls must run in that
 * order. One test checks the parsed headers and every record's fields. The other feeds each record
 * to Engine.HelperFactory and checks the helper items against it. The static VblkData builders
 * serve both as the records' contents and, through their Markers lists, as the expected field
 * positions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using File_System_Explorer;
using File_System_Explorer.Models;
using File_System_Explorer.ViewModels;
using Selrezo.Documents;
using Xunit;

namespace FileSystemExplorer.Tests
{
    public class LdmTests
    {
        /// <summary>
        /// Skip(4) adds four bytes with no markers, so the marker list jumps over them;
        /// Field(BigEndian(9, 8)) is the eight-byte commit transaction id 9.
        /// </summary>
        private static readonly VblkData DiskGroup = new VblkData().Number(1).Text("TestDg0")
            .Text("8f3a3c4e-1d2b-11e0-9a1b-000c29aabbcc").Skip(4).Field(LdmDisk.BigEndian(9, 8))
            .Number(1).Number(1).Number(2);

        private static readonly VblkData Disk = new VblkData().Number(2).Text("Disk1")
            .Text("8f3a3c4f-1d2b-11e0-9a1b-000c29aabbcc").Text("Harddisk0").Field(LdmDisk.BigEndian(0, 4))
            .Field(LdmDisk.BigEndian(9, 8));

        /// <summary>
        /// Text("") is a lone length byte 0, a one-byte field. Number(2000) is stored as 2, 0x07,
        /// 0xD0, because 2000 needs two bytes. The state field is fourteen bytes, with ACTIVE
        /// padded by zero bytes.
        /// </summary>
        private static readonly VblkData Volume = new VblkData().Number(3).Text("Volume1").Text("gen").Text("")
            .Field(Encoding.ASCII.GetBytes("ACTIVE\0\0\0\0\0\0\0\0")).Field(0).Number(1).Field(LdmDisk.BigEndian(0, 4))
            .Number(1).Field(LdmDisk.BigEndian(9, 8)).Field(LdmDisk.BigEndian(0, 8)).Number(2000).Skip(4).Field(0x07)
            .Field(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray()).Number(11).Number(12).Number(64).Text("C:");

        /// <summary>
        /// Component records carry the volume id 3, matching the object id given to Volume.
        /// </summary>
        private static readonly VblkData Component = new VblkData().Number(4).Text("Volume1-01").Text("ACTIVE")
            .Field(2).Field(LdmDisk.BigEndian(0, 4)).Number(1).Field(LdmDisk.BigEndian(9, 8)).Skip(8)
            .Number(3).Number(0).Number(128).Number(2);

        /// <summary>
        /// Partition records carry the disk offset 2048 as a fixed eight-byte field, then the
        /// component id 4 and the disk id 2 as numbers.
        /// </summary>
        private static readonly VblkData Partition = new VblkData().Number(5).Text("Disk1-01").Field(LdmDisk.BigEndian(0, 4))
            .Field(LdmDisk.BigEndian(9, 8)).Field(LdmDisk.BigEndian(2048, 8)).Field(LdmDisk.BigEndian(0, 8))
            .Number(2000).Number(4).Number(2).Number(1).Number(63);

        /// <summary>
        /// Two sectors of VBLKs: four records, an empty slot, a partition, two empty slots.
        /// </summary>
        private static readonly LdmDisk DynamicDisk = new LdmDisk(
            LdmDisk.Vblk(VblkType.VblkDiskGroup1, 0x18, DiskGroup),
            LdmDisk.Vblk(VblkType.VblkDisk1, 0x00, Disk),
            LdmDisk.Vblk(VblkType.VblkVolume, 0xAA, Volume),
            LdmDisk.Vblk(VblkType.VblkComponent, 0x10, Component),
            null,
            LdmDisk.Vblk(VblkType.VblkPartition, 0x0A, Partition),
            null,
            null);

        /// <summary>
        /// Reads the disk as Engine's ProcessDynamicVolume does; returns the sector of the first VBLK.
        /// </summary>
        private static LogicalDiskManager Read(out ulong vfirst)
        {
            // PRIVHEAD is read alone from sector 6, where LdmDisk writes it.
            LogicalDiskManager ldm = new LogicalDiskManager(DynamicDisk.Sectors(6, 1));
            // The TOCBLOCK sector is 20 + 2 = 22.
            ulong start = ldm.PrivateHeader.PrivateRegionStart + ldm.PrivateHeader.PrimaryTocLba;
            ldm.ProcessToc(DynamicDisk.Sectors(start, 1));
            // The VMDB sector is 20 + 10 = 30.
            start = ldm.PrivateHeader.PrivateRegionStart + ldm.LdmTocBlock.ConfigStart;
            ldm.ProcessVmdb(DynamicDisk.Sectors(start, 1));
            // The first VBLK offset is 512 bytes, so vfirst = 30 + 512 / 512 = 31.
            vfirst = start + ldm.LdmVmdb.FirstVblkOffset / (ulong)LdmDisk.SectorSize;
            // LdmDisk writes the last sequence number as 4 + 8 slots = 12, and four 128-byte VBLKs
            // fit in a sector, so (12 − 4) / (512 / 128) = 2 sectors are read.
            uint numvs = (ldm.LdmVmdb.SequenceNumberOfLastVblk - 4) / ((uint)LdmDisk.SectorSize / ldm.LdmVmdb.SizeOfVblk);
            ldm.ProcessVblocks(DynamicDisk.Sectors(vfirst, numvs));
            return ldm;
        }

        [Fact]
        public void DynamicDiskGivesItsHeadersAndEveryVblk()
        {
            // The MBR record's type byte 0x42 is read as a Windows dynamic volume.
            Assert.Equal(PartitionType.WindowsDynamicVolume, new PartitionTable(DynamicDisk.Sectors(0, 1)).PartitionRecordList[0].FileSystem);

            ulong vfirst;
            LogicalDiskManager ldm = Read(out vfirst);

            Assert.Equal("PRIVHEAD", ldm.PrivateHeader.Signature);
            Assert.Equal("TestDg0", ldm.PrivateHeader.DiskGroupName);
            Assert.Equal(63UL, ldm.PrivateHeader.PublicRegionStart);
            Assert.Equal("config", ldm.LdmTocBlock.ConfigName);
            Assert.Equal(LdmDisk.ConfigStart, ldm.LdmTocBlock.ConfigStart);
            Assert.Equal(12u, ldm.LdmVmdb.SequenceNumberOfLastVblk);
            Assert.Equal(128u, ldm.LdmVmdb.SizeOfVblk);
            Assert.Equal(512u, ldm.LdmVmdb.FirstVblkOffset);
            // The version comes from the two-byte values 4 and 10 at VMDB offsets 18 and 20.
            Assert.Equal("4.10", ldm.LdmVmdb.VersionHigh + "." + ldm.LdmVmdb.VersionLow);
            Assert.Equal(31UL, vfirst);

            // Engine's helper panels match these names
            Assert.Equal(new[] { "VblkDiskGroup1", "VblkDisk1", "VblkVolume", "VblkComponent", "VblkPartition" },
                ldm.BlockList.Select(b => b.Header.RecordType.ToString()));
            // Offsets are byte positions from vfirst: slots 0 to 3 give 0, 128, 256 and 384. The
            // empty slot 4 yields no block, so the partition in slot 5 follows at 640.
            Assert.Equal(new uint[] { 0, 128, 256, 384, 640 }, ldm.BlockList.Select(b => b.Header.Offset));
            // the byte after the header, the Object Id's length
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1 }, ldm.BlockList.Select(b => b.Header.OtherData));

            VblkDiskGroup1 diskGroup = (VblkDiskGroup1)ldm.BlockList[0];
            Assert.Equal("TestDg0", diskGroup.Name);
            Assert.Equal("8f3a3c4e-1d2b-11e0-9a1b-000c29aabbcc", diskGroup.Guid);
            Assert.Equal(new ulong[] { 9, 1, 1, 2 }, new[] { diskGroup.CommitTransactionId, diskGroup.NumberOfConfigs, diskGroup.NumberOfLogs, diskGroup.Minors });
            // Marker lists are compared as they stand; as the helper test adds 24 to them, they
            // count from the first data byte after the header.
            Assert.Equal(DiskGroup.Markers, diskGroup.MarkerList);

            VblkDisk1 disk = (VblkDisk1)ldm.BlockList[1];
            Assert.Equal(new[] { "Disk1", "8f3a3c4f-1d2b-11e0-9a1b-000c29aabbcc", "Harddisk0" }, new[] { disk.Name, disk.ObjectGuid, disk.LastDeviceName });
            Assert.Equal(9UL, disk.CommitTransactionId);
            Assert.Equal(Disk.Markers, disk.MarkerList);

            VblkVolume volume = (VblkVolume)ldm.BlockList[2];
            Assert.Equal(new[] { "Volume1", "gen", "ACTIVE", "C:" }, new[] { volume.Name, volume.Type, volume.State, volume.MountHint });
            Assert.Equal(new ulong[] { 3, 2000, 11, 12, 64 }, new[] { volume.ObjectId, volume.Size, volume.Id1, volume.Id2, volume.ColumnSizeLba });
            // The one-byte field 0x07 in Volume's data is read as the partition type.
            Assert.Equal(7, volume.PartitionType);
            Assert.Equal(Volume.Markers, volume.MarkerList);

            VblkComponent component = (VblkComponent)ldm.BlockList[3];
            Assert.Equal(new[] { "Volume1-01", "ACTIVE" }, new[] { component.Name, component.State });
            Assert.Equal(new ulong[] { 9, 3, 128, 2 }, new[] { component.CommitTransactionId, component.VolumeId, component.StripeSizeLba, component.NumberOfColumns });
            Assert.Equal(Component.Markers, component.MarkerList);

            VblkPartition partition = (VblkPartition)ldm.BlockList[4];
            Assert.Equal("Disk1-01", partition.Name);
            Assert.Equal(new ulong[] { 2048, 2000, 4, 2, 1, 63 }, new[] { partition.DiskOffsetLba, partition.SizeLba, partition.ComponentId, partition.DiskId, partition.ColumnIndex, partition.HiddenSectorsCount });
            Assert.Equal(Partition.Markers, partition.MarkerList);
        }

        [Fact]
        public void HelperPanelOfEachVblkShowsItsFieldsWhereTheRecordHoldsThem()
        {
            ulong vfirst;
            LogicalDiskManager ldm = Read(out vfirst);
            ViewModelLocator locator = new ViewModelLocator();
            Exploration exploration = ((EngineViewModel)locator.engineViewModel).Exploration;

            // the TOCBLOCK's panel marks the config start where TocBlock reads it (LdmDisk puts it at 46)
            locator.Engine.HelperFactory(new PartitionArtifact { Name = "TOCBLOCK", VBlockItem = ldm.LdmTocBlock, PartitionType = PartitionType.WindowsDynamicVolume });
            HelperItem configStart = exploration.HelperItems.Single(i => i.Name == "Start" && i.Parent.Name == "Config Region");
            Assert.Equal(new ulong?[] { 46, 53 }, new[] { configStart.HighlightStart, configStart.HighlightEnd });

            // These are the expected helper names for each record's data fields, in record order,
            // one for each marked field of the matching builder; for example, Disk's four-byte
            // field is Flags.
            Dictionary<VblkType, string[]> fields = new Dictionary<VblkType, string[]>
            {
                { VblkType.VblkDiskGroup1, new[] { "Object Id", "Name", "Guid", "Commit Transaction Id", "Number of Configs", "Number of Logs", "Minors" } },
                { VblkType.VblkDisk1, new[] { "Object Id", "Name", "Guid", "Last Device Name", "Flags", "Commit Transaction Id" } },
                { VblkType.VblkVolume, new[] { "Object Id", "Name", "Type", "Disable Drive Letter Assignment", "State", "Read Policy",
                    "Volume Number", "Flags", "Number of Components", "Commit Transaction Id", "Unknown Transaction Id", "Size",
                    "Partition Type", "Guid", "Id 1", "Id 2", "Column Size Lba", "Mount Hint" } },
                { VblkType.VblkComponent, new[] { "Object Id", "Name", "State", "Layout", "Flags", "Number of Partitions",
                    "Commit Transaction Id", "Volume Id", "Logs Id", "Stripe Size Lba", "Number of Columns" } },
                { VblkType.VblkPartition, new[] { "Object Id", "Name", "Flags", "Commit Transaction Id", "Disk Offset Lba",
                    "Partition Offset In Column Lba", "Size Lba", "Component Id", "Disk Id", "Column Index", "Hidden Sectors Count" } },
            };
            Dictionary<VblkType, VblkData> records = new Dictionary<VblkType, VblkData>
            {
                { VblkType.VblkDiskGroup1, DiskGroup }, { VblkType.VblkDisk1, Disk }, { VblkType.VblkVolume, Volume },
                { VblkType.VblkComponent, Component }, { VblkType.VblkPartition, Partition },
            };

            // A new artifact goes to HelperFactory for each record, and the exploration's helper
            // items are read back after each call.
            foreach (IVBlock vblock in ldm.BlockList)
            {
                // the artifact as ProcessDynamicVolume makes it
                PartitionArtifact artifact = new PartitionArtifact
                {
                    VBlockItem = vblock,
                    Name = vblock.Header.RecordType.ToString(),
                    StartSector = vfirst + vblock.Header.Offset / LdmDisk.SectorSize,
                    SectorCount = 1,
                    Offset = vblock.Header.Offset % LdmDisk.SectorSize,
                    PartitionType = PartitionType.WindowsDynamicVolume
                };
                locator.Engine.HelperFactory(artifact);

                List<HelperItem> items = exploration.HelperItems.ToList();
                // Record data begins after the 24-byte VBLK header, so for the partition the first
                // data byte is 128 + 24 = 152.
                ulong data = artifact.Offset + 24UL;
                Assert.StartsWith("Windows Dynamic Volume - ", exploration.HelperTitle);
                // Item 1 covers the four VBLK signature bytes.
                Assert.Equal(new ulong?[] { artifact.Offset, artifact.Offset + 3 }, new[] { items[1].HighlightStart, items[1].HighlightEnd });
                Assert.Equal("Type", items[8].Name);
                // The Type item marks byte 19 of the record, where LdmDisk.Vblk writes the type.
                Assert.Equal(artifact.Offset + 19, items[8].HighlightStart);
                // The data fields start at item 10; the items before it are not record data.
                Assert.Equal(fields[vblock.Header.RecordType], items.Skip(10).Select(i => i.Name));
                // Each item's start and end, flattened in order, must equal the data start plus
                // the builder's marker pair; for the partition's object id, markers 0 and 1 become
                // 152 and 153.
                Assert.Equal(records[vblock.Header.RecordType].Markers.Select(m => (ulong?)(data + m)),
                    items.Skip(10).SelectMany(i => new[] { i.HighlightStart, i.HighlightEnd }));
            }
        }
    }
}
