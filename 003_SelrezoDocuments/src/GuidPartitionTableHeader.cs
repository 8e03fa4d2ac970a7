/*
 * Plain data holder for the GPT header fields: signature, revision, CRCs, current and backup LBAs,
 * usable LBA range, disk GUID, and the location, count and size of partition entries.
 */
using System;

namespace Selrezo.Documents
{
    public class GuidPartitionTableHeader
    {
        public String Signature;
        public String Revision;
        public UInt32 HeaderSize;
        public UInt32 Crc;
        public UInt64 CurrentLba;
        public UInt64 BackupLba;
        public UInt64 FirstUsableLba;
        public UInt64 LastUsableLba;
        public Guid DiskGuid;
        public UInt64 StartingLba;
        public UInt32 NumberPartitionEntries;
        public UInt32 PartitionEntrySize;
        public UInt32 PartitionCrc;
        public Guid ExplorationId;
        public Guid Identifier;
        public Guid Parent;
    }
}
