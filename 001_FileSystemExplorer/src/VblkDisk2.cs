/*
 * Parses the body of a disk VBLK record that carries binary GUIDs, without keeping marker offsets.
 * Fields are read in this order: a length-prefixed object id and name, two 16-byte GUIDs, a
 * length-prefixed last device name, 4-byte flags and an 8-byte commit transaction id. Any
 * exception is swallowed, so values read before the failure are kept and later ones stay zero or
 * empty.
 */
using System;
using System.IO;

namespace File_System_Explorer
{
    public class VblkDisk2 : IVBlock
    {
        private readonly VblkHeader _header;
        private readonly VblkType _recordType;
        private readonly ulong _objectId;
        private readonly String _name = "";
        private readonly Guid _guid;
        private readonly Guid _diskSetGuid;
        private readonly String _lastDeviceName = "";
        private readonly uint _flags;
        private readonly ulong _commitTransactionId;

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

        public Guid DiskSetGuid
        {
            get
            {
                return _diskSetGuid;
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

        /// <summary>
        /// Integers are built most significant byte first by multiplying by 256 for each byte read:
        /// a length byte of 2 with 0x01 0x00 gives 256. Strings take one char per byte, and a
        /// length byte of 0 leaves the value empty while still consuming that byte.
        /// </summary>
        public VblkDisk2(VblkHeader h, byte[] headerData)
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
                    // The 16 bytes go to the Guid(byte[]) constructor, which reads its first three
                    // groups little-endian. As a result, the displayed form differs from the raw
                    // byte order.
                    byte[] guidBuffer = new byte[16];
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        guidBuffer[i] = (byte)memStream.ReadByte();
                    }
                    _guid = new Guid(guidBuffer);

                    // The same buffer is refilled for the second GUID. _guid is a value already
                    // built from the first 16 bytes, so refilling the buffer does not change it.
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        guidBuffer[i] = (byte)memStream.ReadByte();
                    }

                    ObjectIdLength = memStream.ReadByte();

                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _lastDeviceName += (char)memStream.ReadByte();
                    }

                    // This Guid is built after the device name is read. guidBuffer has not changed
                    // since the second 16 bytes were stored, so it still holds the second GUID.
                    _diskSetGuid = new Guid(guidBuffer);

                    // Flags and the commit id have fixed widths of 4 and 8 bytes and carry no
                    // length byte.
                    ObjectIdLength = 4;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _flags *= 256;
                        _flags += (uint)memStream.ReadByte();
                    }

                    ObjectIdLength = 8;
                    for (int i = 0; i < ObjectIdLength; i++)
                    {
                        _commitTransactionId *= 256;
                        _commitTransactionId += (uint)memStream.ReadByte();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
