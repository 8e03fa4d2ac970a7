/*
 * Plain data holder for one GPT partition entry: type and unique GUIDs, first and last LBA,
 * attributes and name.
 */
using System;

namespace Selrezo.Documents
{
    public class GuidPartitionEntry
    {
        public Guid PartitionType;
        public Guid UniquePartition;
        public UInt64 FirstLba;
        public UInt64 LastLba;
        public UInt64 AttributeFlags;
        public String PartitionName;
        public Guid ExplorationId;
        public Guid Identifier;
        public Guid Parent;
    }
}
