/*
 * Decodes the fixed 25-byte header of a VBLK record found at a given offset in a raw buffer. The
 * constructor pins the buffer and copies the bytes into the nested _ExtendedVblk layout, which
 * embeds the 16-byte _VblkHeader. It then builds a four-character signature from the magic bytes.
 * Only when that signature reads "VBLK" are the numeric fields filled; multi-byte values pass
 * through the Endian reverse helpers, while single bytes and the record type are taken as read.
 * The record classes in the other files take one of these headers and read its Flags and
 * RecordType.
 */
using System;
using System.Runtime.InteropServices;

namespace File_System_Explorer
{
    public class VblkHeader
    {
        private uint _sequenceNumber;
        private readonly uint _groupNumber;
        private readonly ushort _recordNumber;
        private readonly ushort _numberOfRecords;
        private readonly ushort _updateStatus;
        private readonly byte _flags;
        private readonly VblkType _type;
        private readonly uint _length;
        private readonly byte _otherData;
        private readonly uint _offset;
        private readonly String _signature;

        #region Properties

        /// <summary>
        /// This is the only settable property; every other value is fixed once the constructor
        /// returns.
        /// </summary>
        public uint SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            set
            {
                _sequenceNumber = value;
            }
        }

        public uint GroupNumber
        {
            get
            {
                return _groupNumber;
            }
        }

        public ushort RecordNumber
        {
            get
            {
                return _recordNumber;
            }
        }

        public ushort NumberOfRecords
        {
            get
            {
                return _numberOfRecords;
            }
        }

        public ushort UpdateStatus
        {
            get
            {
                return _updateStatus;
            }
        }

        public byte Flags
        {
            get
            {
                return _flags;
            }
        }

        public VblkType RecordType
        {
            get
            {
                return _type;
            }
        }

        public uint Length
        {
            get
            {
                return _length;
            }
        }

        public byte OtherData
        {
            get
            {
                return _otherData;
            }
        }

        public uint Offset
        {
            get
            {
                return _offset;
            }
        }

        public string Signature
        {
            get
            {
                return _signature;
            }
        }

        #endregion

        /// <summary>
        /// Precondition: buffer must hold at least 25 bytes starting at offset, which is the size
        /// of _ExtendedVblk, and offset must fit in an int for the cast below. When the signature
        /// is not "VBLK", every field except Offset and Signature stays zero.
        /// </summary>
        public VblkHeader(byte[] buffer, uint offset)
        {

            _offset = offset;

            // Pinning keeps the array from moving while its element address is taken.
            // PtrToStructure copies the data into a new struct, so the handle can be freed right
            // after.
            GCHandle gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            _ExtendedVblk Header = (_ExtendedVblk)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, (int)offset), typeof(_ExtendedVblk));
            gch.Free();

            // Each of the four magic bytes is cast to one char, so the signature is always four
            // characters long, even when the bytes are not text.
            _signature = ""+(char)Header.header.magic[0] + (char)Header.header.magic[1] + (char)Header.header.magic[2] + (char)Header.header.magic[3];

            if (_signature == "VBLK")
            {
                _sequenceNumber = Endian.ReverseUInt32(Header.header.sequenceNumber);
                _groupNumber = Endian.ReverseUInt32(Header.header.groupNumber);
                _recordNumber = Endian.ReverseUInt16(Header.header.recordNumber);
                _numberOfRecords = Endian.ReverseUInt16(Header.header.numberOfRecords);
                _updateStatus = Endian.ReverseUInt16(Header.updateStatus);
                _flags = Header.flags;
                _type = Header.type;
                _length = Endian.ReverseUInt32(Header.length);
                _otherData = Header.otherData;
            }

        }

        /// <summary>
        /// Pack = 1 with Size = 16 makes the struct match 4 + 4 + 4 + 2 + 2 bytes with no padding
        /// between fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        private struct _VblkHeader
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] magic;

            public uint sequenceNumber;
            public uint groupNumber;
            public ushort recordNumber;
            public ushort numberOfRecords;
        }

        /// <summary>
        /// This layout follows the 16-byte base header directly, and Size = 25 fixes the full
        /// header length that callers must have available in the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 25)]
        private struct _ExtendedVblk
        {
            public _VblkHeader header;
            public ushort updateStatus;
            public byte flags;
            public VblkType type;
            public uint length;
            public byte otherData;
        }

    }
}
