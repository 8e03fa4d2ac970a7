/*
 * Parses the body of a disk VBLK record whose identifier is stored as text. The constructor reads
 * fields in a fixed order from a MemoryStream: a length-prefixed object id, then three
 * length-prefixed strings (name, identifier and last device name), then a 4-byte flags value and
 * an 8-byte commit transaction id. As it goes, it fills MarkerList with the start and end byte
 * offsets of each field. Any exception is swallowed, so fields read before the failure keep their
 * values and the rest stay zero or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_System_Explorer
{
    public class VblkDisk1 : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly String _guid = "";
        private readonly String _lastDeviceName = "";
        private readonly uint _flags;
        private readonly ulong _commitTransactionId;
        /// <summary>
        /// Holds inclusive start and end offsets into headerData, one pair per field. The start of
        /// a length-prefixed field is the position of its length byte.
        /// </summary>
        private readonly List<uint> _markerList = new List<uint>();

        /// <summary>
        /// Numbers are assembled most significant byte first: a length byte of 2 followed by 0x01
        /// 0x2C gives 1*256 + 44 = 300. Strings map each byte to one char. A length byte of 0
        /// leaves the value at 0 or empty. Past the end of the buffer ReadByte returns -1, so a
        /// missing length byte makes its loop run zero times.
        /// </summary>
        public VblkDisk1(VblkHeader h, byte[] headerData)
        {
            try
            {
                _header = h;
                _recordType = h.RecordType;

                Library.HexDump.HexDump.DumpHex(headerData, 16);

                using (MemoryStream memStream = new MemoryStream(headerData))
                {
                    // Offset 0 opens the first pair. With an object id length of 2, the id ends at
                    // offset 2 and the next field starts at 3, so the list begins 0, 2, 3.
                    _markerList.Add((uint)memStream.Position);

                    int ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _objectId *= 256;
                        _objectId += (ulong)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)memStream.Position);

                    ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _name += (char)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)(memStream.Position));

                    ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _guid += (char)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)(memStream.Position));

                    ObjectIdLength = memStream.ReadByte();
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _lastDeviceName += (char)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)(memStream.Position));

                    // Flags have a fixed width and no length byte, so the loop count is set
                    // directly.
                    ObjectIdLength = 4;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _flags *= 256;
                        _flags += (uint)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)(memStream.Position));

                    ObjectIdLength = 8;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _commitTransactionId *= 256;
                        _commitTransactionId += (uint)memStream.ReadByte();
                    }

                    // Only an end marker is added here, so the list already ends on a complete
                    // pair and needs no trimming.
                    _markerList.Add((uint)(memStream.Position - 1));
                }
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

        public string ObjectGuid
        {
            get
            {
                return _guid;
            }
        }

        public string LastDeviceName
        {
            get
            {
                return _lastDeviceName;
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
