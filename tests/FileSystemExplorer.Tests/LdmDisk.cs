using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using File_System_Explorer;

namespace FileSystemExplorer.Tests
{
    /// <summary>
    /// The data of a VBLK record, built field by field; each field's first and last byte are noted
    /// as the record's marker list should give them.
    /// </summary>
    internal class VblkData
    {
        private readonly List<byte> _bytes = new List<byte>();

        public readonly List<uint> Markers = new List<uint>();

        public VblkData Field(params byte[] bytes)
        {
            Markers.Add((uint)_bytes.Count);
            _bytes.AddRange(bytes);
            Markers.Add((uint)_bytes.Count - 1);
            return this;
        }

        /// <summary>A length byte, then the value big-endian in as few bytes as it takes.</summary>
        public VblkData Number(ulong value)
        {
            byte[] bytes = LdmDisk.BigEndian(value, 8).SkipWhile(b => b == 0).DefaultIfEmpty((byte)0).ToArray();
            return Field(new[] { (byte)bytes.Length }.Concat(bytes).ToArray());
        }

        /// <summary>A length byte, then the text.</summary>
        public VblkData Text(string text)
        {
            return Field(new[] { (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());
        }

        public VblkData Skip(int count)
        {
            _bytes.AddRange(new byte[count]);
            return this;
        }

        public byte[] ToArray()
        {
            return _bytes.ToArray();
        }
    }

    /// <summary>
    /// A disk laid out as the Logical Disk Manager lays out a dynamic disk: an MBR with a 0x42
    /// partition, PRIVHEAD at sector 6, the TOCBLOCK and VMDB where they point, then the VBLKs.
    /// </summary>
    internal class LdmDisk
    {
        public const int SectorSize = 512;
        public const int VblkSize = 128;
        public const ulong PrivateRegionStart = 20;
        public const ulong TocLba = 2;
        public const ulong ConfigStart = 10;

        public readonly byte[] Bytes = new byte[40 * SectorSize];

        public LdmDisk(params byte[][] vblks)
        {
            // MBR: one dynamic-volume partition record
            Bytes[446 + 4] = 0x42;
            Put(446 + 8, BitConverter.GetBytes(63u));
            Put(510, 0x55, 0xAA);

            int privHead = 6 * SectorSize;
            Put(privHead, Encoding.ASCII.GetBytes("PRIVHEAD"));
            Put(privHead + 240, Encoding.ASCII.GetBytes("TestDg0"));
            Put(privHead + 283, BigEndian(63, 8));
            Put(privHead + 299, BigEndian(PrivateRegionStart, 8));
            Put(privHead + 315, BigEndian(TocLba, 8));

            int toc = (int)(PrivateRegionStart + TocLba) * SectorSize;
            Put(toc, Encoding.ASCII.GetBytes("TOCBLOCK"));
            Put(toc + 36, Encoding.ASCII.GetBytes("config"));
            Put(toc + 46, BigEndian(ConfigStart, 8));

            // VMDB: the VBLKs start one sector on, four to a sector, numbered from 4
            int vmdb = (int)(PrivateRegionStart + ConfigStart) * SectorSize;
            Put(vmdb, Encoding.ASCII.GetBytes("VMDB"));
            Put(vmdb + 4, BigEndian((ulong)(4 + vblks.Length), 4));
            Put(vmdb + 8, BigEndian(VblkSize, 4));
            Put(vmdb + 12, BigEndian(SectorSize, 4));
            Put(vmdb + 18, BigEndian(4, 2));
            Put(vmdb + 20, BigEndian(10, 2));

            for (int slot = 0; slot < vblks.Length; slot++)
            {
                if (vblks[slot] != null)
                    Put(vmdb + SectorSize + slot * VblkSize, vblks[slot]);
            }
        }

        /// <summary>
        /// A VBLK record: the 24-byte header (flags and type at 0x12 and 0x13), then its data.
        /// </summary>
        public static byte[] Vblk(VblkType type, byte flags, VblkData data)
        {
            byte[] body = data.ToArray();
            byte[] record = new byte[24 + body.Length];
            Encoding.ASCII.GetBytes("VBLK").CopyTo(record, 0);
            BigEndian(7, 4).CopyTo(record, 4);
            BigEndian(1, 2).CopyTo(record, 14);
            record[18] = flags;
            record[19] = (byte)type;
            BigEndian((ulong)body.Length, 4).CopyTo(record, 20);
            body.CopyTo(record, 24);
            return record;
        }

        public byte[] Sectors(ulong start, uint count)
        {
            byte[] sectors = new byte[count * SectorSize];
            Array.Copy(Bytes, (long)start * SectorSize, sectors, 0, sectors.Length);
            return sectors;
        }

        public static byte[] BigEndian(ulong value, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }

        private void Put(int offset, params byte[] bytes)
        {
            bytes.CopyTo(Bytes, offset);
        }
    }
}
