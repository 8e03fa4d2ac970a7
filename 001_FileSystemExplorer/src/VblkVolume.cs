/*
 * Parses the body of a volume VBLK record into typed fields and records each field's byte range in
 * MarkerList. The constructor walks headerData once in a fixed order. It mixes length-prefixed
 * numbers and strings, fixed-width numbers, a 14-byte state text, single bytes, 4 skipped bytes
 * and a 16-byte GUID. After the fixed part, the flags of the passed VblkHeader select up to four
 * optional fields, read in the order of bits 0x8, 0x20, 0x80 and 2. An exception stops parsing
 * silently, keeping the fields read before it and leaving the rest at zero or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_System_Explorer
{
    public class VblkVolume : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly String _type = "";
        private readonly String _disableDriveLetterAssignment = "";
        private readonly String _state = "";
        private readonly byte _readPolicy;
        private readonly ulong _volumeNumber;
        private readonly uint _flags;
        private readonly ulong _numberOfComponents;
        private readonly ulong _commitTransactionId;
        private readonly ulong _unknownTransactionId;
        private readonly ulong _size;
        private readonly byte _partitionType;
        private readonly Guid _guid;
        private readonly ulong _id1;
        private readonly ulong _id2;
        private readonly ulong _columnSizeLba;
        private readonly String _mountHint = "";

        /// <summary>
        /// Holds two entries per parsed field: inclusive start and end offsets into headerData. The
        /// start of a length-prefixed field is its length byte.
        /// </summary>
        private readonly List<uint> _markerList = new List<uint>();

        /// <summary>
        /// Every length-prefixed number is read most significant byte first: length 2 with 0x03
        /// 0xE8 gives 3*256 + 232 = 1000. A length byte of 0 leaves the value at 0 but still uses
        /// one byte. Past the end of the buffer ReadByte returns -1, so a missing length byte reads
        /// nothing.
        /// </summary>
        public VblkVolume(VblkHeader h, byte[] headerData)
        {
            try
            {
                _header = h;
                _recordType = h.RecordType;

                using (MemoryStream memStream = new MemoryStream(headerData))
                {
                    // Opens the first pair at offset 0. Each later field closes the pair with
                    // Position - 1 and opens the next one with Position.
                    _markerList.Add((uint)memStream.Position);

                    int ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _objectId *= 256;
                        _objectId += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _name += (char)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _type += (char)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _disableDriveLetterAssignment += (char)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // The state is a fixed 14-byte field. Zero bytes are dropped, so "abc"
                    // followed by 11 zero bytes becomes "abc". All 14 bytes are always consumed,
                    // whatever their content.
                    ObjectLength = 14;

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        char c = (char)memStream.ReadByte();
                        if (c != 0) _state += c;
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // A single byte with no length prefix, so its pair starts and ends on the same
                    // offset.
                    _readPolicy = (byte)memStream.ReadByte();

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _volumeNumber *= 256;
                        _volumeNumber += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // Fixed 4-byte flags, most significant byte first. The value is stored but not
                    // used to choose the optional fields.
                    ObjectLength = 4;
                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _flags *= 256;
                        _flags += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _numberOfComponents *= 256;
                        _numberOfComponents += (uint)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // ObjectLength stays 8 for the following loop too, so both transaction ids are
                    // fixed 8-byte values.
                    ObjectLength = 8;
                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _commitTransactionId *= 256;
                        _commitTransactionId += (uint)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _unknownTransactionId *= 256;
                        _unknownTransactionId += (uint)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _size *= 256;
                        _size += (uint)memStream.ReadByte();
                    }
                    // Only an end marker is added here. The 4 bytes after the size are consumed
                    // unread, and the next start marker is placed after them, so they fall outside
                    // every pair.
                    _markerList.Add((uint)(memStream.Position - 1));

                    ObjectLength = 4;

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        memStream.ReadByte();
                    }

                    _markerList.Add((uint)memStream.Position);

                    // Another one-byte field, so its start and end markers are equal.
                    _partitionType = (byte)memStream.ReadByte();

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // The 16 bytes go to the Guid(byte[]) constructor, which treats its first
                    // three groups as little-endian.
                    ObjectLength = 16;
                    byte[] guidBuffer = new byte[16];
                    for (int i = 0; i < ObjectLength; i++)
                    {
                        guidBuffer[i] = (byte)memStream.ReadByte();
                    }
                    _guid = new Guid(guidBuffer);

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // Optional fields are chosen by the VblkHeader's flags, not by _flags above.
                    // They sit one after another in the stream, so the checks must stay in this
                    // order: 0x8, 0x20, 0x80, then 2.
                    if ((_header.Flags & 8) != 0)
                    {
                        ObjectLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectLength; i++)
                        {
                            _id1 *= 256;
                            _id1 += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);

                    }

                    // Without bit 0x20, no bytes are consumed here and Id2 stays 0.
                    if ((_header.Flags & 0x20) != 0)
                    {
                        ObjectLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectLength; i++)
                        {
                            _id2 *= 256;
                            _id2 += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);

                    }

                    // Length-prefixed like the other optional numbers; without bit 0x80,
                    // ColumnSizeLba stays 0.
                    if ((_header.Flags & 0x80) != 0)
                    {
                        ObjectLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectLength; i++)
                        {
                            _columnSizeLba *= 256;
                            _columnSizeLba += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);

                    }

                    // The mount hint is length-prefixed text whose zero bytes are dropped, like
                    // the state field, but its length comes from the stream rather than being
                    // fixed.
                    if ((_header.Flags & 2) != 0)
                    {
                        ObjectLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectLength; i++)
                        {
                            char c = (char)memStream.ReadByte();
                            if (c != 0) _mountHint += c;
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);

                    }
                }
                // The final entry is always a start opened after the last field read, with no end;
                // removing it leaves only complete pairs. This step is skipped if parsing throws.
                _markerList.RemoveAt(_markerList.Count - 1);
            }
            catch
            {
            }
        }

        #region Properties

        public VblkHeader Header
        {
            get
            {
                return _header;
            }
        }

        public VblkType RecordType
        {
            get
            {
                return _recordType;
            }
        }

        public ulong ObjectId
        {
            get
            {
                return _objectId;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
        }

        public string DisableDriveLetterAssignment
        {
            get
            {
                return _disableDriveLetterAssignment;
            }
        }

        public string State
        {
            get
            {
                return _state;
            }
        }

        public byte ReadPolicy
        {
            get
            {
                return _readPolicy;
            }
        }

        public ulong VolumeNumber
        {
            get
            {
                return _volumeNumber;
            }
        }

        public uint Flags
        {
            get
            {
                return _flags;
            }
        }

        public ulong NumberOfComponents
        {
            get
            {
                return _numberOfComponents;
            }
        }

        public ulong CommitTransactionId
        {
            get
            {
                return _commitTransactionId;
            }
        }

        public ulong UnknownTransactionId
        {
            get
            {
                return _unknownTransactionId;
            }
        }
        public ulong Size
        {
            get
            {
                return _size;
            }
        }

        public byte PartitionType
        {
            get
            {
                return _partitionType;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return _guid;
            }
        }

        /// <summary>
        /// The live list is returned, so a caller that modifies it changes this record's markers.
        /// </summary>
        public List<uint> MarkerList
        {
            get
            {
                return _markerList;
            }

        }

        public ulong Id1
        {
            get
            {
                return _id1;
            }
        }

        public ulong Id2
        {
            get
            {
                return _id2;
            }
        }

        public ulong ColumnSizeLba
        {
            get
            {
                return _columnSizeLba;
            }
        }

        public string MountHint
        {
            get
            {
                return _mountHint;
            }
        }

        #endregion
    }
}
