/*
 * Parses the body of a disk group VBLK record that carries binary GUIDs, without marker
 * bookkeeping. The fixed part is a length-prefixed object id and name, two 16-byte GUIDs, 4
 * skipped bytes and an 8-byte commit transaction id. The flags of the VblkHeader passed in decide
 * whether config and log counts (bit 0x8) and a minors value (bit 0x10) follow, in that order. Any
 * exception is swallowed, keeping the values read up to that point and leaving the rest at zero or
 * empty.
 */
using System;
using System.IO;

namespace File_System_Explorer
{
    public class VblkDiskGroup2 : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly Guid _guid;
        private readonly Guid _lastDiskSetGuid;
        private readonly ulong _commitTransactionId;
        private readonly ulong _numberOfConfigs;
        private readonly ulong _numberOfLogs;
        private readonly ulong _minors;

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

        public Guid ObjectGuid
        {
            get
            {
                return _guid;
            }
        }

        public Guid LastDiskSetGuid
        {
            get
            {
                return _lastDiskSetGuid;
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
        /// h must be the header decoded for this same record, because its Flags choose the optional
        /// fields. Numbers are built most significant byte first: length 2 with 0x01 0x00 gives
        /// 256. Strings take one char per byte.
        /// </summary>
        public VblkDiskGroup2(VblkHeader h, byte[] headerData)
        {
            try
            {
                _header = h;
                _recordType = h.RecordType;


                using (MemoryStream memStream = new MemoryStream(headerData))
                {

                    int ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _objectId *= 256;
                        _objectId += (ulong)memStream.ReadByte();
                    }

                    ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _name += (char)memStream.ReadByte();
                    }

                    ObjectIdLength = 16;
                    // One buffer serves both GUIDs. Guid is a value type filled when it is
                    // constructed, so refilling the buffer for the second GUID leaves _guid
                    // unchanged.
                    byte[] guidBuffer = new byte[16];
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        guidBuffer[i] = (byte)memStream.ReadByte();
                    }
                    _guid = new Guid(guidBuffer);

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        guidBuffer[i] = (byte)memStream.ReadByte();
                    }
                    _lastDiskSetGuid = new Guid(guidBuffer);

                    // These four bytes are consumed and discarded so that the commit transaction
                    // id starts at its own offset.
                    ObjectIdLength = 4;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        memStream.ReadByte();
                    }

                    ObjectIdLength = 8;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _commitTransactionId *= 256;
                        _commitTransactionId += (uint)memStream.ReadByte();
                    }

                    // Both counts are length-prefixed, so a length byte of 0 leaves a count at 0
                    // while still consuming that byte.
                    if ((_header.Flags & 0x8) != 0)
                    {
                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _numberOfConfigs *= 256;
                            _numberOfConfigs += (uint)memStream.ReadByte();
                        }

                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _numberOfLogs *= 256;
                            _numberOfLogs += (uint)memStream.ReadByte();
                        }

                    }

                    // This block is read only after the 0x8 block, matching the stream order. When
                    // neither flag is set, parsing ends after the commit transaction id.
                    if ((_header.Flags & 0x10) != 0)
                    {
                        ObjectIdLength = memStream.ReadByte();
                        for (int i = 0; i < ObjectIdLength; i++)
                        {
                            _minors *= 256;
                            _minors += (uint)memStream.ReadByte();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
