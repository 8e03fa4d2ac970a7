/*
 * Tests the explorer's display through a ViewModelLocator. Each test builds artifacts or raw bytes
 * and passes them to the locator's Engine (Display or HelperFactory) or directly to the hex view
 * model. It then reads the results back from the hex, info and engine view models. xUnit creates a
 * new class instance for each test, so every test starts with its own locator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataProviderPluginContract;
using File_System_Explorer.Core;
using File_System_Explorer.Models;
using File_System_Explorer.ViewModels;
using Selrezo.Documents;
using Xunit;

namespace FileSystemExplorer.Tests
{
    public class DisplayTests
    {
        private readonly ViewModelLocator _locator = new ViewModelLocator();

        /// <summary>
        /// Every test reaches the exploration and the helper tree through this cast of the
        /// locator's engine view model.
        /// </summary>
        private EngineViewModel Tree
        {
            get { return (EngineViewModel)_locator.engineViewModel; }
        }

        [Fact]
        public void RootShowsItsNameAndTitleWithNoBytes()
        {
            RootArtifact root = new RootArtifact { Name = "VMWare VMDK", Enumerated = true };
            Tree.Exploration.NewArtifact(root);
            HexViewModel hex = (HexViewModel)_locator.hexViewModel;
            // Sixteen bytes go into the hex panel first, so the checks below show that displaying
            // a root empties the text and drops the buffer, rather than finding them empty from
            // the start.
            hex.SetContent(new byte[16]);

            _locator.Engine.Display(root);

            Assert.Equal("", hex.Text);
            Assert.Null(hex.HexData.HexBuffer);
            Assert.StartsWith("VMWare VMDK", ((InfoViewModel)_locator.infoViewModel).Information);
            Assert.Equal("Root Record", Tree.Exploration.HelperTitle);
            Assert.Null(Tree.Exploration.StartSector);
        }

        [Fact]
        public void GptProtectivePartitionListsTheHeaderAndOneEntryPerChild()
        {
            // the tree as EnumerateNewProvider, EnumerateDisk and ProcessGpt build it
            RootArtifact root = new RootArtifact { Name = "VMWare VMDK" };
            // A sector size of 512 turns each entry's sector and in-sector offset into the
            // absolute byte positions checked below.
            DiskArtifact disk = new DiskArtifact { Name = "gpt.vmdk", DiskInformation = new DiskInfo { BytesPerSector = 512 } };
            PartitionArtifact gpt = new PartitionArtifact { Name = "GptProtective", PartitionType = PartitionType.GptProtective, PartitionStartSector = 1 };
            Tree.Exploration.NewArtifact(root);
            Tree.AddArtifact(disk, root);
            Tree.AddArtifact(gpt, disk);
            // Offsets 0 and 128 give two entries, both in sector 1 (1 + 128 / 512 = 1), at
            // in-sector offsets 0 and 128, so their expected highlight starts are 1 × 512 + 0 =
            // 512 and 1 × 512 + 128 = 640.
            for (uint offset = 0; offset < 256; offset += 128)
                Tree.AddArtifact(new PartitionArtifact { Name = "entry", StartSector = 1 + offset / 512, Offset = offset % 512 }, gpt);

            // The helper panel is built directly from the artifacts, without going through
            // Display.
            _locator.Engine.HelperFactory(gpt);

            List<HelperItem> items = Tree.Exploration.HelperItems.ToList();
            Assert.Equal("Partition Record", Tree.Exploration.HelperTitle);
            List<HelperItem> header = items.Where(i => i.Parent != null && i.Parent.Name == "GPT Header").ToList();
            Assert.Equal(14, header.Count);
            // The eleventh header field spans the eight bytes 72 to 79.
            Assert.Equal(new ulong?[] { 72, 79 }, new[] { header[10].HighlightStart, header[10].HighlightEnd });
            // Entry items are picked by their name prefix, as it stands.
            List<HelperItem> entries = items.Where(i => i.Name.StartsWith("Partiton ")).ToList();
            Assert.Equal(new ulong?[] { 512, 640 }, entries.Select(e => e.HighlightStart));
            // First LBA lies 32 to 39 bytes into a GPT entry, so for the second entry, starting at
            // 640, it spans 672 to 679.
            Assert.Equal(new ulong?[] { 640 + 32, 640 + 39 },
                items.Where(i => i.Parent == entries[1] && i.Name == "First LBA").Select(i => new[] { i.HighlightStart, i.HighlightEnd }).Single());
            // the helper panel shows the items as a tree under its one root
            Assert.Equal(new[] { "GUID PARTITION TABLE" }, Tree.HelperTree.Select(n => n.Name));
            Assert.Equal(new[] { "GPT Header", "Partiton 1", "Partiton 2" }, Tree.HelperTree[0].Children.Select(n => n.Name));
        }

        [Fact]
        public void DiskWhoseSectorCannotBeReadShowsNoBytesAndOnlyTheTableRoot()
        {
            // the provider active as ProcessNewProvider makes it; with no image it reads no disk
            IDataProviderPlugin vmdk = _locator.Engine.Plugins["VMWare VMDK"];
            // The private field is set by reflection so Display reads through the VMDK plugin, the
            // state ProcessNewProvider would leave, without loading an image.
            typeof(Engine).GetField("_activeDataProviderPlugin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_locator.Engine, vmdk);
            DiskArtifact disk = new DiskArtifact { Name = "gone.vmdk", Enumerated = true, DiskInformation = new DiskInfo { Name = "gone.vmdk", BytesPerSector = 512 } };

            // With no image behind the plugin, the disk's sector yields no bytes, so the hex
            // buffer stays null and the helper panel holds only the table root under a Boot Record
            // title.
            _locator.Engine.Display(disk);

            Assert.Null(((HexViewModel)_locator.hexViewModel).HexData.HexBuffer);
            Assert.Equal("Boot Record", Tree.Exploration.HelperTitle);
            Assert.Equal(new[] { "PARTITION TABLE" }, Tree.Exploration.HelperItems.Select(i => i.Name));
        }

        [Fact]
        public void HexPanelShowsTheDumpAndHighlightsTheSelectedHelperItem()
        {
            byte[] sector = new byte[512];
            // The signature fills row 0 for the dump check, and 0x80 and 0xAB mark the first and
            // last byte of the range highlighted below.
            System.Text.Encoding.ASCII.GetBytes("EFI PART").CopyTo(sector, 0);
            sector[0x1be] = 0x80;
            sector[0x1cd] = 0xAB;
            HexViewModel hex = (HexViewModel)_locator.hexViewModel;

            hex.SetContent(sector);
            hex.SelectedHelperItem = new HelperItem { HighlightStart = 0x1be, HighlightEnd = 0x1cd };

            // 512 bytes make 32 rows of 16, and the split yields 33 parts; TrimEnd strips a
            // carriage return that CRLF line ends would leave.
            string[] lines = hex.Text.Split('\n');
            Assert.Equal(33, lines.Length);
            Assert.Equal("00000000  45 46 49 20 50 41 52 54 00 00 00 00 00 00 00 00  EFI PART........", lines[0].TrimEnd('\r'));
            Highlight highlight = hex.HexData.HighlightList.Single();
            Assert.Equal(new long[] { 0x1be, 0x1cd }, new[] { highlight.startByte, highlight.endByte });
            // The range 0x1be to 0x1cd starts two bytes before the end of row 0x1b0 and ends on
            // row 0x1c0, so the shown text spans two rows and only its two ends are checked.
            string shown = hex.Text.Substring(hex.HighlightTextStart, hex.HighlightTextLength);
            Assert.StartsWith("80 00", shown);
            Assert.EndsWith("00 AB", shown);
        }
    }
}
