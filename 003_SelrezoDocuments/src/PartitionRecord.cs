/*
 * Plain data holder for one MBR partition table entry: boot flag, CHS start and end, partition
 * type byte, LBA start sector and sector count.
 */
using System;

namespace Selrezo.Documents
{
    public class PartitionRecord
    {
        public Boolean IsBootable;
        public byte FirstHead;
        public byte FirstSector;
        public byte FirstTrack;
        public PartitionType FileSystem;
        public byte LastHead;
        public byte LastSector;
        public byte LastTrack;
        public Int32 StartSector;
        public Int32 SectorCount;
        public Boolean InUse;
        public Guid ExplorationId;
        public Guid Identifier;
        public Guid Parent;
    }
}
