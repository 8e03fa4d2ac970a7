/*
 * Decodes raw on-disk headers for Logical Disk Manager (LDM) metadata, MBR partition tables and
 * GPT partition tables from byte buffers into read-only objects. Each parser pins its buffer,
 * marshals a packed struct from it, and copies out the fields. LDM fields are stored big-endian,
 * so they go through Endian to be byte-swapped. MBR and GPT fields are taken as marshalled, with
 * no swap. LogicalDiskManager ties the LDM pieces together: its constructor parses the private
 * header, ProcessVmdb must run before ProcessVblocks because the VMDB supplies the block size, and
 * ProcessToc can run at any time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace File_System_Explorer {
    /// <summary>Provides a reverse endian method for UInt16, UInt32 and UInt64 data types.</summary>
    public static class Endian {
        /// <summary>Reverse the endian for the input UInt16, UInt32 or UInt64.</summary>
        /// <param name="input">UInt16, UInt32 or UInt64 data type to be reversed.</param>
        /// <returns>The new data type or null if the type is unknown.</returns>
        public static Object ReverseEndian(Object input) {
            // The match is on the exact runtime type of the boxed value, so a boxed Int32 or Byte
            // falls through to the null branch. The caller must unbox the result to the same type
            // that was passed in.
            if (input.GetType() == typeof(UInt16)) {
                // BitConverter produces bytes in host order, so on a little-endian host a UInt16
                // of 0x0200 becomes bytes 00 02, reverses to 02 00 and reads back as 0x0002.
                Byte[] data = BitConverter.GetBytes((UInt16)input);
                Array.Reverse(data);
                return BitConverter.ToUInt16(data, 0);
            }
            else if (input.GetType() == typeof(UInt32)) {
                Byte[] data = BitConverter.GetBytes((UInt32)input);
                Array.Reverse(data);
                return BitConverter.ToUInt32(data, 0);
            }
            else if (input.GetType() == typeof(UInt64)) {
                Byte[] data = BitConverter.GetBytes((UInt64)input);
                Array.Reverse(data);
                return BitConverter.ToUInt64(data, 0);
            }
            else {
                // Any type other than the three unsigned widths yields null. A caller that casts
                // this straight to a value type, as PrivHead does, throws NullReferenceException.
                return null;
            }
        }

        /// <summary>Reverse the endian for the input UInt32.</summary>
        /// <param name="input">4 byte unsigned integer to be reversed.</param>
        /// <returns>Reversed 4 byte unsigned integer.</returns>
        public static UInt32 ReverseUInt32(UInt32 input) {
            // This is the strongly typed form of the UInt32 branch above and needs no boxing or
            // casting. For example, 0x11223344 comes back as 0x44332211 whatever the host order,
            // because the bytes are reversed in place.
            Byte[] data = BitConverter.GetBytes(input);
            Array.Reverse(data);
            return BitConverter.ToUInt32(data, 0);
        }


        /// <summary>Reverse the endian for the input UInt16.</summary>
        /// <param name="input">2 byte unsigned integer to be reversed.</param>
        /// <returns>Reversed 2 byte unsigned integer.</returns>
        public static UInt16 ReverseUInt16(UInt16 input) {
            Byte[] data = BitConverter.GetBytes(input);
            Array.Reverse(data);
            return BitConverter.ToUInt16(data, 0);
        }

        /// <summary>Reverse the endian for the input UInt64.</summary>
        /// <param name="input">8 byte unsigned integer to be reversed.</param>
        /// <returns>Reversed 8 byte unsigned integer.</returns>
        public static UInt64 ReverseUInt64(UInt64 input) {
            Byte[] data = BitConverter.GetBytes(input);
            Array.Reverse(data);
            return BitConverter.ToUInt64(data, 0);
        }
    }
    #region LDMVblk
    /// <summary>
    /// Collects one disk's LDM metadata. The header is parsed at construction; the VMDB, TOC and
    /// VBLK list are filled later by the Process methods from buffers the caller reads off the
    /// disk.
    /// </summary>
    public class LogicalDiskManager {
        /// <summary>
        /// This is the only part with a public setter, so a caller can swap in a header read from
        /// another copy, such as the secondary private header.
        /// </summary>
        private PrivHead _privateHeader;
        public PrivHead PrivateHeader {
            get { return _privateHeader; }
            set { _privateHeader = value; }
        }
        /// <summary>
        /// This stays null until ProcessVmdb runs. ProcessVblocks dereferences it, so calling
        /// ProcessVblocks first throws.
        /// </summary>
        private Vmdb _vmdb;
        public Vmdb LdmVmdb {
            get { return _vmdb; }
        }
        private TocBlock _tocBlock;
        public TocBlock LdmTocBlock { get{ return _tocBlock;} }


        /// <summary>
        /// Each ProcessVblocks call appends to this list and never clears it, so processing the
        /// same buffer twice duplicates its entries.
        /// </summary>
        private List<IVBlock> _vBlockList = new List<IVBlock>();
        public List<IVBlock> BlockList { get { return _vBlockList; } }


        /// <summary>
        /// The buffer must begin with the private header and hold at least 391 bytes, or PrivHead
        /// throws ArgumentException.
        /// </summary>
        public LogicalDiskManager(Byte[] buffer) {
            _privateHeader = new PrivHead(buffer);
        }

        /// <summary>
        /// Splits the buffer into fixed-size VBLKs of LdmVmdb.SizeOfVblk bytes. Each VBLK is parsed
        /// as a header plus h.Length bytes of record data, and a typed record is created by record
        /// type. If the VMDB signature did not match, SizeOfVblk is 0 and the division in the loop
        /// bound throws DivideByZeroException.
        /// </summary>
        public void ProcessVblocks(Byte[] buffer) {
            UInt32 numVblks = 0;

            // The block count is the quotient, so trailing bytes that cannot fill a whole block
            // are ignored. For example, 1000 bytes with 128-byte blocks gives 7 blocks. Both i and
            // numVblks count the same index; numVblks is the UInt32 used for offsets.
            for (UInt64 i = 0; i < (UInt64)buffer.Length / LdmVmdb.SizeOfVblk; i++, numVblks++) {
                UInt32 diff = numVblks * LdmVmdb.SizeOfVblk;
                // The header of block n starts at n * SizeOfVblk. With 128-byte blocks, block 3
                // starts at 384.
                VblkHeader h = new VblkHeader(buffer, numVblks * LdmVmdb.SizeOfVblk);
                // The record data begins 24 bytes after each block's start, so block 3 at 384
                // copies from 408 onward. If h.Length runs past the end of the buffer, the copy
                // throws IndexOutOfRangeException.
                Byte[] headerData = new Byte[h.Length];
                for (UInt64 j = 0; j < h.Length; j++) {
                    headerData[j] = buffer[diff + j + 24];
                }
                // Record types not listed here add nothing to BlockList, so the list index does
                // not match the block index once any block is skipped.
                switch (h.RecordType) {
                    case (VblkType.VblkDisk1):
                        _vBlockList.Add(new VblkDisk1(h, headerData));
                        break;
                    case (VblkType.VblkDisk2):
                        _vBlockList.Add(new VblkDisk2(h, headerData));
                        break;
                    case (VblkType.VblkComponent):
                        _vBlockList.Add(new VblkComponent(h, headerData));
                        break;
                    case (VblkType.VblkPartition):
                        _vBlockList.Add(new VblkPartition(h, headerData));
                        break;
                    case (VblkType.VblkVolume):
                        _vBlockList.Add(new VblkVolume(h, headerData));
                        break;
                    case (VblkType.VblkDiskGroup1):
                        _vBlockList.Add(new VblkDiskGroup1(h, headerData));
                        break;
                    case (VblkType.VblkDiskGroup2):
                        _vBlockList.Add(new VblkDiskGroup2(h, headerData));
                        break;
                }
            }
        }

        /// <summary>
        /// Must run before ProcessVblocks, because the block size and first-block offset come from
        /// this VMDB.
        /// </summary>
        public void ProcessVmdb(Byte[] buffer) {
            _vmdb = new Vmdb(buffer);
        }

        /// <summary>
        /// Independent of the other Process calls. It only replaces the stored TOC block.
        /// </summary>
        public void ProcessToc(Byte[] buffer) {
            _tocBlock = new TocBlock(buffer);
        }
    }


    /// <summary>
    /// Parses the LDM private header. Its numeric fields are big-endian on disk and are
    /// byte-swapped after marshalling. Strings are ASCII bytes cut at the first NUL.
    /// </summary>
    public class PrivHead : IVBlock {

        #region variables used for reading from disk

        /// <summary>
        /// The fields add up to exactly 391 bytes with Pack = 1, so Marshal.SizeOf returns 391 and
        /// the constructor requires at least that many bytes. Changing a field width shifts every
        /// later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 391)]
        struct _LdmHeader {

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Signature;
            /// <summary>
            /// Private Header Area Checksum (sum of 127 u32 values).
            /// <para>If present, Primary and Secondary Private headers both share the same checksum.</para>
            /// </summary>
            public uint checksum;
            /// <summary>Private Header major version (2).</summary>
            public UInt16 major;
            /// <summary>Private Header minor version (12).</summary>
            public UInt16 minor;
            /// <summary>
            /// Read as a big-endian count of 100-nanosecond ticks, which the constructor turns into
            /// a DateTime.
            /// </summary>
            public UInt64 timestamp;
            /// <summary>A primitive transaction sequence number.</summary>
            public UInt64 sequenceNumber;
            /// <summary>Location of the Primary Private Header, relative to start of device.</summary>
            public UInt64 primaryPrivateHeaderLBA;
            /// <summary>Location of the Secondary Private Header, relative to start of device.</summary>
            public UInt64 secondaryPrivateHeaderLBA;
            /// <summary>A GUID used to identify the disk.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] diskId;
            /// <summary>A GUID used to identify the disk's owner.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] hostId;
            /// <summary>A GUID used to identify the Disk Group.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] diskGroupId;
            /// <summary>ASCII string identifying the Disk Group.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
            public byte[] diskGroupName;
            /// <summary>Size in bytes of Logical Sector of Disk.</summary>
            public uint bytesPerBlock;
            /// <summary>Processing Indicator flags</summary>
            public uint privateHeaderFlags;
            /// <summary>If disk not part of a multidisk object, set to 1. If part of multidisk part of set 1.... n</summary>
            public UInt16 publicRegionSliceNumber;
            /// <summary>disk slice number within private region.</summary>
            public UInt16 privateRegionSliceNumber;
            /// <summary>First byte, in sectors, of Public Region of volume.</summary>
            public UInt64 publicRegionStart;
            /// <summary>Size, in Logical Units, of Public Region.</summary>
            public UInt64 publicRegionSize;
            /// <summary>First byte, in sectors, of Private Region of volume.</summary>
            public UInt64 privateRegionStart;
            /// <summary>Size, in sectors, of Private Region.</summary>
            public UInt64 privateRegionSize;
            /// <summary>First Block of the Primary Table Of Contents</summary>
            public UInt64 primaryTocLba;
            /// <summary>First Block of the Secondary Table Of Contents</summary>
            public UInt64 secondaryTocLba;
            /// <summary>Number of copies of Configuration Database.</summary>
            public UInt32 numberOfConfigs;
            /// <summary>Number of copies of Transaction Log.</summary>
            public UInt32 numberOfLogs;
            /// <summary>Size, in LBA(?), of each Configuration Database (size == 2048 read from file).</summary>
            public UInt64 configSize;
            /// <summary>Size, in LBA, of each Transaction Log. (size == 512 read from file).</summary>
            public UInt64 logSize;
            /// <summary>MBR signature of the Physical Disk this header is on.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] diskSignature;
            /// <summary>
            /// Together these take the last 32 bytes of the 391. They are marshalled but never
            /// copied out, and neither is diskSignature.
            /// </summary>
            Guid diskSetGuid;
            Guid diskSetGuidDuplicate;
        }


        #endregion

        #region variables

        private readonly ulong _primaryPrivateHeaderLBA;
        private readonly ulong _secondaryPrivateHeaderLBA;
        private readonly string _version;
        private readonly DateTime _timestamp;
        private readonly ulong _sequenceNumber;
        private readonly String _diskId;
        private readonly String _hostId;
        private readonly String _diskGroupId;
        private readonly String _diskGroupName;
        private readonly UInt32 _bytesPerBlock;
        private readonly UInt32 _privateHeaderFlags;
        private readonly UInt16 _publicRegionSliceNumber;
        private readonly UInt16 _privateRegionSliceNumber;
        private readonly UInt64 _publicRegionStart;
        private readonly UInt64 _publicRegionSize;
        private readonly UInt64 _privateRegionStart;
        private readonly UInt64 _privateRegionSize;
        private readonly UInt64 _primaryTocLba;
        private readonly UInt64 _secondaryTocLba;
        private readonly UInt32 _numberOfConfigs;
        private readonly UInt32 _numberOfLogs;
        private readonly UInt64 _configSize;
        private readonly UInt64 _logSize;
        private readonly String _signature;
        private readonly  VblkHeader _header;

        /// <summary>
        /// Fixed for every instance, whatever the buffer holds, so consumers of IVBlock can tell
        /// this record apart from parsed VBLKs.
        /// </summary>
        private readonly VblkType _recordType = VblkType.PrivHead;

        /// <summary>
        /// Nothing is ever added here, so MarkerList is always empty for a private header.
        /// </summary>
        private readonly List<UInt32> _markerList = new List<UInt32>();

        #endregion

        #region accessors

        public String Signature { get { return _signature; } }

        public String DiskGroupName { get { return _diskGroupName; } }
        public UInt64 PrimaryPrivateHeaderLBA { get { return _primaryPrivateHeaderLBA; } }
        public UInt64 SecondaryPrivateHeaderLBA { get { return _secondaryPrivateHeaderLBA; } }
        public String Version { get { return _version; } }
        public UInt64 PrimaryTocLba { get { return _primaryTocLba; } }
        public UInt64 SecondaryTocLba { get { return _secondaryTocLba; } }
        public UInt32 BytesPerBlock { get { return _bytesPerBlock; } }
        public DateTime Timestamp { get { return _timestamp; } }
        public UInt64 SequenceNumber { get { return _sequenceNumber; } }
        public UInt32 PrivateHeaderFlags { get { return _privateHeaderFlags; } }
        public UInt16 PublicRegionSliceNumber { get { return _publicRegionSliceNumber; } }
        public UInt16 PrivateRegionSliceNumber { get { return _privateRegionSliceNumber; } }
        public UInt64 PublicRegionStart { get { return _publicRegionStart; } }
        public UInt64 PrivateRegionStart { get { return _privateRegionStart; } }
        public UInt64 PublicRegionSize { get { return _publicRegionSize; } }
        public UInt64 PrivateRegionSize { get { return _privateRegionSize; } }
        public UInt32 NumberOfConfigs { get { return _numberOfConfigs; } }
        public UInt32 NumberOfLogs { get { return _numberOfLogs; } }
        public UInt64 ConfigSize { get { return _configSize; } }
        public UInt64 LogSize { get { return _logSize; } }
        public String DiskId { get { return _diskId; } }
        public String HostId { get { return _hostId; } }
        public String DiskGroupId { get { return _diskGroupId; } }
        public VblkHeader Header { get { return _header; } }
        public VblkType RecordType { get { return _recordType; } }

        public List<UInt32> MarkerList { get { return _markerList; } }

        #endregion

        /// <summary>
        /// If the first eight bytes are not exactly PRIVHEAD, only Signature is set. Every other
        /// field keeps its default, with zero numbers and null strings, and no exception is raised.
        /// </summary>
        public PrivHead(Byte[] buffer) {
            // The struct is 391 bytes, so shorter buffers are rejected before marshalling reads
            // past the array.
            if (buffer.Length < Marshal.SizeOf(typeof(_LdmHeader))) {
                throw new ArgumentException("Buffer is too small for a private header.", "buffer");
            }
            // The array is pinned only while PtrToStructure copies it into the managed struct, so
            // the handle can be freed right after.
            GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            _LdmHeader header = (_LdmHeader)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), typeof(_LdmHeader));
            h.Free();

            // All eight signature bytes are kept, NULs included, so a name padded with NUL never
            // equals PRIVHEAD.
            _signature = "";
            foreach (Byte c in header.Signature) {
                _signature += (Char) c;
            }

            if (_signature == "PRIVHEAD") {
                // Each field is boxed into ReverseEndian and unboxed back to the same width. The
                // cast only works because the field type matches one of the three supported types.
                _primaryPrivateHeaderLBA = (UInt64) Endian.ReverseEndian(header.primaryPrivateHeaderLBA);
                _secondaryPrivateHeaderLBA = (UInt64) Endian.ReverseEndian(header.secondaryPrivateHeaderLBA);
                // Major and minor versions are each swapped, then joined with a dot. A header
                // storing 00 02 and 00 0C reads as "2.12".
                _version = ((UInt16)Endian.ReverseEndian(header.major)) + "." + 
                           ((UInt16)Endian.ReverseEndian(header.minor));
                _primaryTocLba = (UInt64) Endian.ReverseEndian(header.primaryTocLba);
                _secondaryTocLba = (UInt64) Endian.ReverseEndian(header.secondaryTocLba);
                _bytesPerBlock = (UInt32) Endian.ReverseEndian(header.bytesPerBlock);
                // The swapped tick count is applied from 0001-01-01, then shifted by 1600 years.
                // Zero ticks therefore becomes 1601-01-01, and each 10,000,000 ticks adds one
                // second.
                UInt64 initialTimestamp = (UInt64) Endian.ReverseEndian(header.timestamp);
                _timestamp = new DateTime((long) initialTimestamp);
                // new DateTime throws ArgumentOutOfRangeException if the tick count exceeds
                // DateTime.MaxValue.Ticks. AddYears throws if the result passes year 9999.
                _timestamp = _timestamp.AddYears(1600);
                _sequenceNumber = (UInt64) Endian.ReverseEndian(header.sequenceNumber);
                _privateHeaderFlags = (UInt32) Endian.ReverseEndian(header.privateHeaderFlags);
                _publicRegionSliceNumber = (UInt16) Endian.ReverseEndian(header.publicRegionSliceNumber);
                _privateRegionSliceNumber = (UInt16) Endian.ReverseEndian(header.privateRegionSliceNumber);
                _publicRegionStart = (UInt64) Endian.ReverseEndian(header.publicRegionStart);
                _privateRegionStart = (UInt64) Endian.ReverseEndian(header.privateRegionStart);
                _publicRegionSize = (UInt64) Endian.ReverseEndian(header.publicRegionSize);
                _privateRegionSize = (UInt64) Endian.ReverseEndian(header.privateRegionSize);
                _numberOfConfigs = (UInt32) Endian.ReverseEndian(header.numberOfConfigs);
                _numberOfLogs = (UInt32) Endian.ReverseEndian(header.numberOfLogs);
                _configSize = (UInt64) Endian.ReverseEndian(header.configSize);
                _logSize = (UInt64) Endian.ReverseEndian(header.logSize);

                // The three ID fields are 64-byte ASCII buffers. Reading stops at the first NUL,
                // so an ID with no NUL uses all 64 bytes, and one starting with NUL gives an empty
                // string.
                _diskId = "";
                foreach (Byte c in header.diskId) {
                    if (c == 0x00) break;
                    _diskId += ((Char)c);
                }
                _hostId = "";
                foreach (Byte c in header.hostId) {
                    if (c == 0x00) break;
                    _hostId += (Char) c;
                }
                _diskGroupId = "";
                foreach (Byte c in header.diskGroupId) {
                    if (c == 0x00) break;
                    _diskGroupId += (Char) c;
                }

                // The 31-byte group name is cut at the first NUL, like the ID fields.
                _diskGroupName = "";
                foreach (Byte c in header.diskGroupName) {
                    if (c == 0x00) break;
                    _diskGroupName += (Char)c;
                }

            }
        }
        
    }
    /// <summary>
    /// Parses a component VBLK record from the data that follows its header. Most fields are a
    /// length byte followed by that many big-endian bytes. MarkerList records the byte ranges of
    /// each field within headerData.
    /// </summary>
    public class VblkComponent : IVBlock {
        #region variables

        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly UInt64 _objectId;
        private readonly String _name = "";
        private readonly String _state = "";
        private readonly Byte _layout;
        private readonly UInt32 _flags;
        private readonly UInt64 _numberOfPartitions;
        private readonly UInt64 _commitTransactionId;
        private readonly UInt64 _volumeId;
        private readonly UInt64 _logsId;
        private readonly UInt64 _stripeSizeLba;
        private readonly UInt64 _numberOfColumns;
        /// <summary>
        /// The list holds alternating start and end offsets, one pair per field. Index 0 is the
        /// start of the first field and index 1 its last byte.
        /// </summary>
        private readonly List<UInt32> _markerList = new List<UInt32>();
        #endregion variables

        #region accessors

        public VblkHeader Header { get { return _header; } }
        public VblkType RecordType { get { return _recordType; } }
        public UInt64 ObjectId { get { return _objectId; } }
        public String Name { get { return _name; } }
        public String State { get { return _state; } }
        public Byte Layout { get { return _layout; } }
        public UInt32 Flags { get { return _flags; } }
        public UInt64 NumberOfPartitions { get { return _numberOfPartitions; } }
        public UInt64 CommitTransactionId { get { return _commitTransactionId; } }
        public UInt64 VolumeId { get { return _volumeId; } }
        public UInt64 LogsId { get { return _logsId; } }
        public UInt64 StripeSizeLba { get { return _stripeSizeLba; } }
        public UInt64 NumberOfColumns { get { return _numberOfColumns; } }
        public List<UInt32> MarkerList { get { return _markerList; } }

        #endregion

        /// <summary>
        /// Fields are read strictly in sequence from one stream, so their order must match the
        /// on-disk record. Reordering any block below misreads every field after it.
        /// </summary>
        public VblkComponent(VblkHeader h, Byte[] headerData) {
            try {
                _header = h;
                _recordType = h.RecordType;
                // Any exception while reading, such as a null headerData, is caught by the empty
                // catch. The object is then left with whatever fields were filled before the
                // failure.
                using (MemoryStream ms = new MemoryStream(headerData)) {
                    // The first start marker is position 0; each later start is recorded right
                    // after the previous field's end.
                    _markerList.Add((UInt32)ms.Position);
                    // This is a variable-width integer: a length byte, then that many bytes, most
                    // significant first. Length 2 with bytes 01 02 gives 1 * 256 + 2 = 258. Length
                    // 0 leaves the value 0.
                    int length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _objectId = (_objectId * 256) + (UInt64)ms.ReadByte();
                    }
                    // Position - 1 is the last byte of the field just read. For the example above,
                    // the field spans offsets 0 to 2.
                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // The name is a length-prefixed string of single-byte characters, each byte
                    // widened to a Char.
                    length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _name += (Char)ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _state += (Char)ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // This is a single fixed byte with no length prefix, so its start and end
                    // markers are equal.
                    _layout = (Byte)ms.ReadByte();

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // Flags is a fixed 4-byte big-endian field with no length byte. Bytes 00 00 01
                    // 00 give 256.
                    length = 4;
                    for (int i = 0; i < length; i++) {
                        _flags= (_flags * 256) + (UInt32)ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // The partition count uses the same length-prefixed form as the object ID.
                    length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _numberOfPartitions = (_numberOfPartitions * 256) + (UInt32)ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // The commit transaction ID is a fixed 8 bytes, with no length byte.
                    length = 8;
                    for (int i = 0; i < length; i++) {
                        _commitTransactionId = (_commitTransactionId * 256) + (UInt32)ms.ReadByte();
                    }

                    // The end marker is written before the skip and the next start after it, so
                    // the 8 skipped bytes fall outside every marked range.
                    _markerList.Add((UInt32)ms.Position - 1);

                    // length still holds 8 from the commit ID, so this discards the next 8 bytes
                    // without storing them.
                    for (int i = 0; i < length; i++) {
                        ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position);

                    // The volume ID is length-prefixed, like the object ID.
                    length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _volumeId = (_volumeId * 256) + (UInt32)ms.ReadByte();
                    }
                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // The logs ID is length-prefixed, like the object ID.
                    length = ms.ReadByte();
                    for (int i = 0; i < length; i++) {
                        _logsId = (_logsId * 256) + (UInt32)ms.ReadByte();
                    }

                    _markerList.Add((UInt32)ms.Position - 1);
                    _markerList.Add((UInt32)ms.Position);

                    // Stripe size and column count are only present when bit 0x10 of the VBLK
                    // header flags is set. Without it, the record ends after the logs ID.
                    if ((_header.Flags & 0x0010) != 0) {

                        length = ms.ReadByte();
                        for (int i = 0; i < length; i++) {
                            _stripeSizeLba = (_stripeSizeLba * 256) + (UInt32)ms.ReadByte();
                        }
                        _markerList.Add((UInt32)ms.Position - 1);
                        _markerList.Add((UInt32)ms.Position);

                        length = ms.ReadByte();
                        for (int i = 0; i < length; i++) {
                            _numberOfColumns = (_numberOfColumns * 256) + (UInt32)ms.ReadByte();
                        }
                        _markerList.Add((UInt32)ms.Position - 1);
                        _markerList.Add((UInt32)ms.Position);

                    }
                }
            // Each field also adds the start of the next one, so the last entry is a start with no
            // field after it. Removing it leaves complete start/end pairs. This line sits inside
            // the try, so a failed parse skips it.
            _markerList.RemoveAt(_markerList.Count -1);
            }
            catch {            }
        }
    }

    #endregion


    /// <summary>
    /// Reads the four primary entries of an MBR partition table from a sector buffer, in table
    /// order, without filtering out empty slots.
    /// </summary>
    public class PartitionTable {
        /// <summary>
        /// The standard MBR table starts at byte 446 and holds four 16-byte entries, so the buffer
        /// must reach at least byte 510. A shorter buffer makes a PartitionRecord constructor
        /// throw.
        /// </summary>
        private const int PARTITION_TABLE_START = 446;
        private readonly List<PartitionRecord> _PartitionRecordList = new List<PartitionRecord>();
        public PartitionTable(Byte[] Buffer) {
            // All four slots are always added, so empty entries appear as records with zero sector
            // counts rather than being dropped.
            _PartitionRecordList.Add(new PartitionRecord(Buffer, PARTITION_TABLE_START));
            _PartitionRecordList.Add(new PartitionRecord(Buffer, PARTITION_TABLE_START + 16));
            _PartitionRecordList.Add(new PartitionRecord(Buffer, PARTITION_TABLE_START + 32));
            _PartitionRecordList.Add(new PartitionRecord(Buffer, PARTITION_TABLE_START + 48));
        }

        /// <summary>Contains the index of the list partitions IN THE ORDER THEY APPEAR IN THE PARTITION TABLE.</summary>
        public List<PartitionRecord> PartitionRecordList {
            get { return _PartitionRecordList; }
        }
    }

    /// <summary>
    /// Copies one 16-byte MBR partition entry out of a buffer at a given offset and remembers that
    /// offset.
    /// </summary>
    public class PartitionRecord {
        /// <summary>
        /// Explicit offsets pin every field to its byte within the 16-byte entry, independent of
        /// the field types' natural alignment.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        struct _PartitionRecord {
            [FieldOffset(0)]
            public byte BootIndicator;
            [FieldOffset(1)]
            public byte FirstHead;
            [FieldOffset(2)]
            public byte FirstSector;
            [FieldOffset(3)]
            public byte FirstTrack;
            [FieldOffset(4)]
            public Selrezo.Documents.PartitionType FileSystem;
            [FieldOffset(5)]
            public byte LastHead;
            [FieldOffset(6)]
            public byte LastSector;
            [FieldOffset(7)]
            public byte LastTrack;
            /// <summary>
            /// The start sector and sector count are marshalled in host byte order with no swap.
            /// This matches the little-endian MBR layout on a little-endian host.
            /// </summary>
            [FieldOffset(8)]
            public UInt32 StartSector;
            [FieldOffset(12)]
            public UInt32 NumSectors;
        }

        /// <summary>
        /// The whole entry is held as the private struct. The accessors below expose only some of
        /// its fields, and the CHS head, sector and track bytes stay internal.
        /// </summary>
        private readonly _PartitionRecord p;
        /** Define our public class accessors for contained data. */
        public Selrezo.Documents.PartitionType FileSystem { get { return p.FileSystem; } }
        public byte BootIndicator { get { return p.BootIndicator; } }

        public UInt32 StartSector { get { return p.StartSector; } }
        public UInt32 SectorCount { get { return p.NumSectors; } }

        /// <summary>
        /// This is the byte offset the entry was read from within the caller's buffer, such as 446,
        /// 462, 478 or 494 for the four table slots.
        /// </summary>
        public UInt32 Offset { get { return offset; } }

        private readonly UInt32 offset;
        /// <summary>
        /// Throws ArgumentOutOfRangeException unless 16 bytes fit from Offset. The sum is widened
        /// to Int64 so that a UInt32 offset near its maximum cannot wrap.
        /// </summary>
        public PartitionRecord(Byte[] Buffer, UInt32 Offset) {
            if ((Int64)Offset + Marshal.SizeOf(typeof(_PartitionRecord)) > Buffer.Length) {
                throw new ArgumentOutOfRangeException("Offset");
            }
            offset = Offset;
            // The array is pinned only while the 16 bytes at Offset are copied into the struct.
            GCHandle h = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            p = (_PartitionRecord) Marshal.PtrToStructure( 
                        Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, (Int32)Offset), typeof(_PartitionRecord));
            h.Free();
        }
    }

    /// <summary>
    /// Parses a GPT header and then, from a separate buffer, its partition entry array. It keeps
    /// only entries whose type GUID does not map to "Unused Entry".
    /// </summary>
    public class GptPartitionTable {

        #region Variables

        /// <summary>
        /// Pack = 1 lays the 92 bytes out as the GPT header is stored. Values are used as
        /// marshalled because GPT fields are little-endian.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 92)]
        struct _GptHeader {
            /// <summary>
            /// Must be the equal to 45 46 49 20 50 41 52 54 or “EFI PART”.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Signature;

            /// <summary>
            /// Minor GPT version.
            /// <para>This corresponds to a minor version 0x0000 (meaning 0.0, for Version 1.0).</para>
            /// </summary>
            public UInt16 MinorVersion;
            /// <summary>
            /// Major GPT version.
            /// <para>This corresponds to a major version 0x0001 (meaning UEFI 1, for Version 1.0).</para>
            /// </summary>
            public UInt16 MajorVersion;
            /// <summary>
            /// htonl(92)</summary>
            public UInt32 HeaderSize;
            /// <summary> CRC32 of header </summary>
            public UInt32 Crc;
            /// <summary> must be zero </summary>
            public UInt32 Padding1;
            /// <summary> Current LBA (location of this header copy) </summary>
            public UInt64 CurrentLba;
            /// <summary> Backup LBA (location of the other header copy) </summary>
            public UInt64 BackupLba;
            /// <summary> First usable LBA for partitions (primary partition table last LBA + 1) </summary>
            public UInt64 FirstUsableLba;
            /// <summary> Last usable LBA (secondary partition table first LBA - 1)</summary>
            public UInt64 LastUsableLba;
            /// <summary>
            /// Guid marshals from 16 bytes with its first three parts in host order, which matches
            /// GPT's mixed-endian GUID storage on a little-endian host.
            /// </summary>
            public Guid DiskGuid;
            /// <summary> Starting LBA of GUID partition entries (always 2 in primary copy) </summary>
            public UInt64 StartingLba;
            /// <summary> Number of partition entries </summary>
            public UInt32 NumberOfEntries;
            /// <summary> Size of a partition entry (usually 128) </summary>
            public UInt32 EntrySize;
            /// <summary> CRC32 of partition entries array </summary>
            public UInt32 Crc2;
        }


        #endregion

        #region public accessors

        /// <summary>
        /// Only the header values needed for display and entry parsing are kept. CRCs, LBAs and the
        /// signature are marshalled but not stored.
        /// </summary>
        readonly Guid _diskGuid;
        readonly UInt32 _versionMinor;
        readonly UInt32 _versionMajor;
        readonly UInt32 _headerSize;
        readonly UInt64 _startingLba;
        readonly UInt32 _numberOfEntries;
        readonly UInt32 _entrySize;

        /// <summary>
        /// This list is filled only by ProcessEntries and is empty until then. Each call appends,
        /// so repeated calls add duplicates.
        /// </summary>
        readonly List<GptPartitionRecord> _partitionRecordList = new List<GptPartitionRecord>();
        #endregion

        /// <summary>
        /// The buffer must hold at least the 92-byte header or ArgumentException is thrown. The
        /// constructor does not parse entries; call ProcessEntries with the entry array afterwards.
        /// </summary>
        public GptPartitionTable(Byte[] Buffer) {
            if (Buffer.Length < Marshal.SizeOf(typeof(_GptHeader))) {
                throw new ArgumentException("Buffer is too small for a GPT header.", "Buffer");
            }
            GCHandle h = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            _GptHeader headerstruct = (_GptHeader)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, 0), typeof(_GptHeader));
            h.Free();
            _diskGuid = headerstruct.DiskGuid;
            _versionMinor = headerstruct.MinorVersion;
            _versionMajor = headerstruct.MajorVersion;
            _headerSize = headerstruct.HeaderSize;
            _startingLba = headerstruct.StartingLba;
            _numberOfEntries = headerstruct.NumberOfEntries;
            _entrySize = headerstruct.EntrySize;
        }

        /// <summary>
        /// Walks the entry buffer EntrySize bytes at a time, as long as a full 128-byte record fits
        /// from the current offset. Each in-use entry is added to PartitionRecordList, and the
        /// method returns true on every path that does not throw.
        /// </summary>
        public Boolean ProcessEntries(Byte[] Buffer) {
            UInt64 offset = 0;
            Selrezo.Documents.GuidPartitionType guidmap = new Selrezo.Documents.GuidPartitionType();
            // For a 16384-byte buffer and EntrySize 128, the offsets run 0, 128, and so on up to
            // 16256, so 128 entries are examined. The loop stops once fewer than 128 bytes remain.
            while (offset + 128 <= (UInt64)Buffer.Length) {
                GptPartitionRecord p = new GptPartitionRecord(Buffer, (UInt32)offset);
                // The type name comes from a lookup on the type GUID. Only the exact string
                // "Unused Entry" causes an entry to be skipped.
                String type = guidmap.FromGuid(p.PartitionTypeGuid);
                if (type != "Unused Entry") _partitionRecordList.Add(p);
                // With an EntrySize of 0 the offset would never advance, so only the entry at
                // offset 0 is examined.
                if (_entrySize == 0) break;
                offset += _entrySize;
            }
            return true;
        }

        public Guid DiskGuid {
            get { return _diskGuid; }
        }

        /// <summary>
        /// Major then minor, so a header with major 1 and minor 0 reads as "1.0".
        /// </summary>
        public String Version {
            get { return _versionMajor + "." + _versionMinor; }
        }

        public UInt32 HeaderSize {
            get { return _headerSize; }
        }

        public UInt64 StartingLba {
            get { return _startingLba; }
        }

        public UInt32 NumberOfEntries {
            get { return _numberOfEntries; }
        }

        public UInt32 EntrySize {
            get { return _entrySize; }
        }

        public List<GptPartitionRecord> PartitionRecordList {
            get { return _partitionRecordList; }
        }
    }

    /// <summary>
    /// Copies one 128-byte GPT partition entry out of a buffer at a given offset, decoding its
    /// UTF-16 name.
    /// </summary>
    public class GptPartitionRecord {
        #region Variables

        /// <summary>
        /// The fields cover 16 + 16 + 8 + 8 + 8 + 72 = 128 bytes, the usual GPT entry size. The
        /// constructor requires all 128 bytes to be present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 128)]
        struct _GptRecord {
            /// <summary>
            /// Parition Type Guid!
            /// </summary>
            public Guid PartitionTypeGuid;

            /// <summary>
            /// This GUID identifies the partition itself, while PartitionTypeGuid identifies what
            /// kind of partition it is.
            /// </summary>
            public Guid UniqueGuid;

            public UInt64 FirstLba;
            public UInt64 LastLba;
            public UInt64 Flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 72)]
            public Byte[] PartitionName;
        }
        #endregion

        #region public accessors

        /// <summary>
        /// Partition Name in Unicode.
        /// <para>Length is 36 unicode characters.</para>
        /// </summary>
        readonly String _name;

        readonly Guid _partitionTypeGuid;
        readonly Guid _uniqueGuid;
        readonly UInt64 _firstLba;
        readonly UInt64 _lastLba;
        readonly UInt64 _flags;
        readonly UInt32 _offset;

        public UInt32 Offset {
            get { return _offset; }
        }

        public String Name {
            get { return _name; }
        }

        public Guid PartitionTypeGuid {
            get { return _partitionTypeGuid; }
        }

        public Guid UniqueGuid {
            get { return _uniqueGuid; }
        }

        public UInt64 FirstLba {
            get { return _firstLba; }
        }

        public UInt64 LastLba {
            get { return _lastLba; }
        }

        public UInt64 Flags {
            get { return _flags; }
        }

        #endregion

        /// <summary>
        /// Throws ArgumentOutOfRangeException unless 128 bytes fit from offset. The sum is widened
        /// to Int64 so it cannot wrap.
        /// </summary>
        public GptPartitionRecord(Byte[] Buffer, UInt32 offset) {
            if ((Int64)offset + Marshal.SizeOf(typeof(_GptRecord)) > Buffer.Length) {
                throw new ArgumentOutOfRangeException("offset");
            }
            GCHandle h = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            _GptRecord record = (_GptRecord)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, (Int32)offset), typeof(_GptRecord));
            h.Free();
            // Encoding.Unicode decodes the 72 name bytes as UTF-16 little-endian, giving 36
            // characters including any NUL padding.
            String nameString = System.Text.Encoding.Unicode.GetString(record.PartitionName);

            // Only trailing NULs are removed. A NUL in the middle stays in the name, and an
            // all-NUL field yields an empty string.
            _name = nameString.TrimEnd(new Char[] { '\0' });
            _partitionTypeGuid = record.PartitionTypeGuid;
            _uniqueGuid = record.UniqueGuid;
            _firstLba = record.FirstLba;
            _lastLba = record.LastLba;
            _flags = record.Flags;
            _offset = offset;
        }
    }

    /// <summary>
    /// Parses an LDM TOC block: an 8-byte magic, a checksum, a sequence number, and two region
    /// descriptors for the config and log areas. All numbers are big-endian and are swapped after
    /// marshalling.
    /// </summary>
    public class TocBlock : IVBlock {
        /// <summary>
        /// The fields add up to 8 + 4 + 8 + 16 + 34 + 34 = 104 bytes, so the buffer must hold at
        /// least 104.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 104)]
        struct _TocBlock {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] magic;
            public UInt32 checksum;
            public UInt64 updateSequenceNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] zeroes;
            public _TocRegion config;
            public _TocRegion log;
        }

        /// <summary>
        /// One 34-byte region descriptor: an 8-byte name, then flags, start, size and copy number.
        /// The unk1 field and the trailing zeroes are skipped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 34)]
        struct _TocRegion {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] name;
            public UInt16 flags;
            public UInt64 start;
            public UInt64 size;
            public UInt16 unk1;
            public UInt16 copyNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] zeroes;
        }

        #region variables

        /// <summary>
        /// The checksum is swapped and stored, but no accessor returns it and nothing compares it.
        /// </summary>
        private readonly UInt32 _checksum;
        private readonly UInt64 _updateSequenceNumber;
        private readonly String _configName;
        private readonly String _logName;
        private readonly String _signature;
        private readonly UInt16 _configFlags;
        private readonly UInt16 _logFlags;
        private readonly UInt64 _configStart;
        private readonly UInt64 _logStart;
        private readonly UInt64 _configSize;
        private readonly UInt64 _logSize;
        private readonly UInt16 _configCopyNumber;
        private readonly UInt16 _logCopyNumber;
        private readonly VblkHeader _header;
        private readonly VblkType _recordType = VblkType.TocBlock;

        #endregion

        #region accessors

        public UInt64 ConfigStart { get { return _configStart; } }
        public UInt64 UpdateSequenceNumber { get { return _updateSequenceNumber; } }
        public String ConfigName { get { return _configName; } }
        public String LogName { get { return _logName; } }
        public UInt16 ConfigFlags { get { return _configFlags; } }
        public UInt16 LogFlags { get { return _logFlags; } }
        public UInt64 LogStart { get { return _logStart; } }
        public UInt64 TocConfigSize { get { return _configSize; } }
        public UInt64 LogSize { get { return _logSize; } }
        public UInt16 LogCopyNumber { get { return _logCopyNumber; } }
        public VblkHeader Header { get { return _header; } }
        public VblkType RecordType { get { return _recordType; } }
        public String Signature { get { return _signature; } }
        public UInt16 ConfigCopyNumber { get { return _configCopyNumber; } }
        #endregion

        /// <summary>
        /// If the magic is not exactly TOCBLOCK, only Signature is set. The numbers stay 0, and
        /// ConfigName and LogName stay null.
        /// </summary>
        public TocBlock(Byte[] buffer) {
            if (buffer.Length < Marshal.SizeOf(typeof(_TocBlock))) {
                throw new ArgumentException("Buffer is too small for a TOC block.", "buffer");
            }
            GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            _TocBlock toc = (_TocBlock)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), typeof(_TocBlock));
            h.Free();
            // All eight magic bytes are kept, so only an exact TOCBLOCK passes the check below.
            _signature = "";
            foreach (Byte c in toc.magic) {
                _signature += (Char)c;
            }

            if (_signature == "TOCBLOCK") {
                // Each value uses the typed swap helpers, so no boxing is involved. For example, a
                // size stored as 00 .. 00 08 00 comes back as 2048.
                _checksum = Endian.ReverseUInt32(toc.checksum);
                _updateSequenceNumber = Endian.ReverseUInt64(toc.updateSequenceNumber);
                _configFlags = Endian.ReverseUInt16(toc.config.flags);
                _logFlags = Endian.ReverseUInt16(toc.log.flags);
                _configStart = Endian.ReverseUInt64(toc.config.start);
                _logStart = Endian.ReverseUInt64(toc.log.start);
                _configSize = Endian.ReverseUInt64(toc.config.size);
                _logSize = Endian.ReverseUInt64(toc.log.size);
                _configCopyNumber = Endian.ReverseUInt16(toc.config.copyNumber);
                _logCopyNumber = Endian.ReverseUInt16(toc.log.copyNumber);

                // Region names are read up to the first NUL, or all 8 bytes if there is none.
                _configName = "";
                foreach (Byte c in toc.config.name) {
                    if ((Char)c == '\0') break;
                    _configName += (Char)c;
                }

                _logName = "";
                foreach (Byte c in toc.log.name) {
                    if ((Char)c == '\0') break;
                    _logName += (Char)c;
                }
            }
        }

    }

    /// <summary>
    /// Parses the VMDB header, which gives the VBLK size and the first-VBLK offset used when
    /// splitting the VBLK area.
    /// </summary>
    public class Vmdb : IVBlock {
        #region variables

        /// <summary>
        /// The meaningful fields take 22 bytes, and the rest of the declared 80 is padding. The
        /// constructor still requires 80 bytes in the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 80)]
        private struct _Vmdb {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] signature;
            /// <summary>
            /// The three 32-bit fields are big-endian on disk and are swapped in the constructor.
            /// The update status is read but never stored.
            /// </summary>
            public UInt32 VBLKSEQNUMTOP; //ByteSwaps
            public UInt32 VBLKSIZE; //ByteSwaps
            public UInt32 FIRSTVBLKOFFSET; //ByteSwaps
            public UInt16 UpdateStatus;
            public UInt16 RevNum;
            public UInt16 RevNum2;
        };

        private readonly UInt16 _versionHigh;
        private readonly UInt16 _versionLow;
        private readonly UInt32 _vblkSize;
        private readonly UInt32 _firstVblkOffset;
        private readonly UInt32 _sequenceNumberOfLastVblk;
        private readonly VblkHeader _header;

        #endregion

        #region accessors

        public UInt16 VersionHigh { get { return _versionHigh; } }

        public UInt16 VersionLow { get { return _versionLow; } }

        public UInt32 SizeOfVblk { get { return _vblkSize; } }

        public UInt32 FirstVblkOffset { get { return _firstVblkOffset; } }

        public UInt32 SequenceNumberOfLastVblk { get { return _sequenceNumberOfLastVblk; } }

        public VblkHeader Header { get { return _header; } }

        #endregion

        /// <summary>
        /// Throws ArgumentException for buffers under 80 bytes. A buffer whose first four bytes are
        /// not VMDB leaves every value 0, including SizeOfVblk, which ProcessVblocks divides by.
        /// </summary>
        public Vmdb(Byte[] Buffer) {
            if (Buffer.Length < Marshal.SizeOf(typeof(_Vmdb))) {
                throw new ArgumentException("Buffer is too small for a VMDB header.", "Buffer");
            }
            GCHandle h = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            _Vmdb mdb = (_Vmdb)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, 0), typeof(_Vmdb));
            h.Free();
            // The full four signature bytes are compared with no NUL trimming.
            String signature = "";
            foreach (Byte c in mdb.signature) {
                signature += (Char)c;
            }
            
            if (signature == "VMDB") {
                // RevNum becomes the high version and RevNum2 the low one.
                _versionHigh = Endian.ReverseUInt16(mdb.RevNum);
                _versionLow = Endian.ReverseUInt16(mdb.RevNum2);
                // SizeOfVblk sets the stride ProcessVblocks uses. A stored value of 00 00 00 80
                // swaps to 128.
                _vblkSize = Endian.ReverseUInt32(mdb.VBLKSIZE);
                _firstVblkOffset = Endian.ReverseUInt32(mdb.FIRSTVBLKOFFSET);
                _sequenceNumberOfLastVblk = Endian.ReverseUInt32(mdb.VBLKSEQNUMTOP);
            }


        }
    }
}
