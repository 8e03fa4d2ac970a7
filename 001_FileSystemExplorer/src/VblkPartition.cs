/*
 * Parses the body of a partition VBLK record and records each field's byte range in MarkerList.
 * Fields are read strictly in sequence: a length-prefixed object id and name, 4-byte flags, three
 * fixed 8-byte values (commit transaction id, disk offset and offset within the column), then a
 * length-prefixed size, component id and disk id. The VblkHeader's flags decide whether a column
 * index (bit 0x8) and a hidden sectors count (bit 2) follow, in that order. The body's own flags
 * field is stored but does not steer parsing. Exceptions are swallowed, leaving earlier fields
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_System_Explorer
{
    public class VblkPartition : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly uint _flags;
        private readonly ulong _commitTransactionId;
        private readonly ulong _diskOffsetLba;
        private readonly ulong _partitionOffsetInColumnLba;
        private readonly ulong _sizeLba;
        private readonly ulong _componentId;
        private readonly ulong _diskId;
        private readonly ulong _columnIndex;
        private readonly ulong _hiddenSectorsCount;
        /// <summary>
        /// Holds inclusive start/end offsets into headerData, two entries per field read.
        /// </summary>
        private readonly List<uint> _markerList = new List<uint>();

        /// <summary>
        /// Numbers are assembled most significant byte first, multiplying by 256 per byte: a length
        /// byte of 3 with 0x00 0x10 0x00 gives 4096. Strings take one char per byte. Past the end
        /// of the buffer ReadByte returns -1, so a missing length byte makes its loop run zero
        /// times.
        /// </summary>
        public VblkPartition(VblkHeader h, byte[] headerData)
        {
            try
            {
                _header = h;
                _recordType = h.RecordType;

                using (MemoryStream memStream = new MemoryStream(headerData))
                {
                    // With an object id of length 1 and an empty name, the markers begin 0, 1, 2,
                    // 2, 3. The name's start and end are both its length byte.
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

                    // Flags are a fixed 4 bytes with no length byte; the value is kept only for
                    // the Flags property.
                    ObjectLength = 4;
                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _flags *= 256;
                        _flags += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // ObjectLength stays 8 for the next two loops as well, so the disk offset and
                    // the offset within the column are also fixed 8-byte values.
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
                        _diskOffsetLba *= 256;
                        _diskOffsetLba += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _partitionOffsetInColumnLba *= 256;
                        _partitionOffsetInColumnLba += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // From here on, widths come from length bytes again.
                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _sizeLba *= 256;
                        _sizeLba += (uint)memStream.ReadByte();
                    } 
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _componentId *= 256;
                        _componentId += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectLength; i++)
                    {
                        _diskId *= 256;
                        _diskId += (uint)memStream.ReadByte();
                    }
                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    // This tests the VblkHeader's flags rather than _flags read above; both
                    // optional blocks depend on the header alone.
                    if ((_header.Flags & 8) != 0)
                    {

                        ObjectLength = memStream.ReadByte();

                        for (int i = 0; i < ObjectLength; i++)
                        {
                            _columnIndex *= 256;
                            _columnIndex += (uint)memStream.ReadByte();
                        }
                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);
                    }

                    // The hidden sectors count is read after the column index when both bits are
                    // set, following the stream order. Without bit 2, HiddenSectorsCount stays 0.
                    if ((_header.Flags & 2) != 0)
                    {
                        ObjectLength = memStream.ReadByte();

                        for (int i = 0; i < ObjectLength; i++)
                        {
                            _hiddenSectorsCount *= 256;
                            _hiddenSectorsCount += (uint)memStream.ReadByte();
                        }
                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)memStream.Position);
                    }
                }
                // Drops the start marker opened after the last field read, because it has no
                // matching end. This step is skipped if parsing throws, so an unmatched start then
                // remains.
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

        public uint Flags
        {
            get
            {
                return _flags;
            }
        }

        public ulong CommitTransactionId
        {
            get
            {
                return _commitTransactionId;
            }
        }

        public ulong DiskOffsetLba
        {
            get
            {
                return _diskOffsetLba;
            }
        }

        public ulong PartitionOffsetInColumnLba
        {
            get
            {
                return _partitionOffsetInColumnLba;
            }
        }

        public ulong SizeLba
        {
            get
            {
                return _sizeLba;
            }
        }

        public ulong ComponentId
        {
            get
            {
                return _componentId;
            }
        }

        public ulong DiskId
        {
            get
            {
                return _diskId;
            }
        }

        public ulong ColumnIndex
        {
            get
            {
                return _columnIndex;
            }
        }

        public ulong HiddenSectorsCount
        {
            get
            {
                return _hiddenSectorsCount;
            }
        }

        /// <summary>
        /// The live list is returned, so a caller that changes it changes this record's markers.
        /// </summary>
        public List<uint> MarkerList
        {
            get
            {
                return _markerList;
            }
        }

        #endregion
    }
}
