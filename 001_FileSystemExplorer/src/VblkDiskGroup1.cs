/*
 * Parses the body of a disk group VBLK record whose identifier is stored as text, and records each
 * field's byte range in MarkerList. The fixed part is a length-prefixed object id, name and
 * identifier, then 4 skipped bytes and an 8-byte commit transaction id. Which optional fields
 * follow depends on the flags of the VblkHeader passed in. Bit 0x8 adds config and log counts, and
 * bit 0x10 adds a minors value; they are read in that order. Errors are swallowed, leaving the
 * fields read so far.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_System_Explorer
{
    public class VblkDiskGroup1 : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly String _guid = "";
        private readonly ulong _commitTransactionId;
        private readonly ulong _numberOfConfigs;
        private readonly ulong _numberOfLogs;
        private readonly ulong _minors;
        /// <summary>
        /// A flat list of inclusive start/end offset pairs into headerData. Each start points at
        /// the field's length byte or at its first fixed byte.
        /// </summary>
        private readonly List<uint> _markerList = new List<uint>();

        /// <summary>
        /// Variable-length numbers are a length byte followed by that many bytes, most significant
        /// first: length 1 with byte 0x05 gives 5, and length 2 with 0x01 0x00 gives 256. Strings
        /// take one char per byte.
        /// </summary>
        public VblkDiskGroup1(VblkHeader h, byte[] headerData)
        {
            try
            {
                _header = h;
                _recordType = h.RecordType;

                Library.HexDump.HexDump.DumpHex(headerData, 16);

                using (MemoryStream memStream = new MemoryStream(headerData))
                {
                    // Opens the first pair. Every later field closes the previous pair with
                    // Position - 1 and opens the next one with Position.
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

                    // These 4 bytes are consumed but not stored. The end marker above and the
                    // start marker below leave them outside every pair.
                    ObjectIdLength = 4;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position));

                    ObjectIdLength = 8;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _commitTransactionId *= 256;
                        _commitTransactionId += (uint)memStream.ReadByte();
                    }

                    _markerList.Add((uint)(memStream.Position - 1));
                    _markerList.Add((uint)(memStream.Position));

                    // This check uses the VblkHeader's flags, not anything in this body. The 0x8
                    // block must be read before the 0x10 block because the two are consecutive in
                    // the stream.
                    if ((_header.Flags & 0x8) != 0)
                    {
                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _numberOfConfigs *= 256;
                            _numberOfConfigs += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)(memStream.Position));

                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _numberOfLogs *= 256;
                            _numberOfLogs += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)(memStream.Position));

                    }


                    if ((_header.Flags & 0x10) != 0)
                    {
                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _minors *= 256;
                            _minors += (uint)memStream.ReadByte();
                        }

                        _markerList.Add((uint)(memStream.Position - 1));
                        _markerList.Add((uint)(memStream.Position));

                    }
                }
                // Every field adds an end and then a new start, so the last entry is always a
                // start with no end; removing it leaves only complete pairs. If an exception
                // occurs, this line is skipped and the unmatched start stays.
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

        public string Guid
        {
            get
            {
                return _guid;
            }
        }

        public ulong CommitTransactionId
        {
            get
            {
                return _commitTransactionId;
            }
        }

        public ulong NumberOfConfigs
        {
            get
            {
                return _numberOfConfigs;
            }
        }

        public ulong NumberOfLogs
        {
            get
            {
                return _numberOfLogs;
            }
        }

        public ulong Minors
        {
            get
            {
                return _minors;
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

        #endregion
    }
}
