/*
 * Tree artifact for one partition, typed as PartitionRecord. Besides the placement values the
 * other artifacts also carry (StartSector, SectorCount, Offset), it holds partition entry values:
 * a PartitionType, a bootable flag, its own start sector and sector count, GPT type and unique
 * GUIDs with flags, a size and an IVBlock item. Only Name, Parent and Checked are Assisticant
 * observables; every other member is a plain field behind a pass-through property, so changing it
 * notifies no view. Parent goes through the same ancestor walk as the other artifacts.
 */
using System;
using Assisticant.Fields;
using Selrezo.Documents;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// Diskinfo for a device ( secondary storage device -- user auxillary / primary )
    /// </summary>
    public class PartitionArtifact : IArtifact
    {
        private bool _enumerated = false;
        private bool _expanded = false;
        private Guid _databaseReference;
        private ulong _startSector;
        private ulong _sectorCount;
        private uint _offset;
        private PartitionType _partitionType;
        private bool _bootable;
        private ulong _partitionStartSector;
        private ulong _partitionSectorCount;

        /// <summary>
        /// The three GPT values are kept as given; nothing here checks them against PartitionType
        /// or Bootable.
        /// </summary>
        private Guid _partitionTypeGuid;
        private Guid _uniqueGuid;
        private ulong _gptFlags;
        
        private uint _artifactSize;
        private IVBlock _vBlockItem;




        public Guid PartitionTypeGuid
        {
            get { return _partitionTypeGuid; }
            set { _partitionTypeGuid = value; }
        }

        /// <summary>
        /// Applies to GPT partitions. Globally unique for each partition.
        /// </summary>
        public Guid UniqueGuid
        {
            get { return _uniqueGuid; }
            set { _uniqueGuid = value; }
        }

        public ulong GptFlags
        {
            get { return _gptFlags; }
            set { _gptFlags = value; }
        }

        // ================

        private Observable<string> _name = new Observable<string>();
        
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name.Value = value;
            }
        }

        
        
        private Observable<IArtifact> _parent = new Observable<IArtifact>();
        
        public IArtifact Parent
        {
            get
            {
                return _parent.Value;
            }
            set
            {
                // A value that would make this partition its own ancestor is ignored silently,
                // leaving the old parent in place.
                if ( IsValidParent( value ) )
                {
                    _parent.Value = value;
                }
            }
        }

        // ================

        private Observable<bool> _checked = new Observable<bool>();
        /// <summary>
        /// The getter reads the observable, so a view that reads Checked is tracked for later
        /// changes.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked.Value = value;
            }
        }


        /// <summary>
        /// Follows Parent links upward from the candidate: null ends the walk with true, and
        /// finding this ends it with false. Example: with disk D as the parent of partition P,
        /// setting P.Parent = D walks D and then null and is accepted, while setting D.Parent = P
        /// would walk P and then D itself and be refused by DiskArtifact's copy of this check.
        /// </summary>
        public bool IsValidParent( IArtifact candidate )
        {
            while ( true )
            {
                if ( candidate == null )
                {
                    return true;
                }
                if ( candidate == this )
                {
                    return false;
                }
                candidate = candidate.Parent;
            }
        }
       

        public bool Enumerated
        {
            get
            {
                return _enumerated;
            }
            set
            {
                _enumerated = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                _expanded = value;
            }
        }

        /// <summary>
        /// StartSector and SectorCount are separate fields from PartitionStartSector and
        /// PartitionSectorCount; no setter copies one pair into the other.
        /// </summary>
        public ulong StartSector
        {
            get
            {
                return _startSector;
            }
            set
            {
                _startSector = value;
            }
        }

        public ulong SectorCount
        {
            get
            {
                return _sectorCount;
            }
            set
            {
                _sectorCount = value;
            }
        }

        public uint Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        public ArtifactType Type
        {
            get
            {
                // Fixed value, independent of PartitionType.
                return ArtifactType.PartitionRecord;
            }
        }

        public Guid DatabaseReference
        {
            get
            {
                return _databaseReference;
            }
            set
            {
                _databaseReference = value;
            }
        }

        public PartitionType PartitionType
        {
            get
            {
                return _partitionType;
            }
            set
            {
                _partitionType = value;
            }
        }

        public bool Bootable
        {
            get
            {
                return _bootable;
            }
            set
            {
                _bootable = value;
            }
        }

        public ulong PartitionStartSector
        {
            get
            {
                return _partitionStartSector;
            }
            set
            {
                _partitionStartSector = value;
            }
        }

        public ulong PartitionSectorCount
        {
            get
            {
                return _partitionSectorCount;
            }
            set
            {
                _partitionSectorCount = value;
            }
        }


        /// <summary>
        /// Stored as given; nothing in this class derives it from the sector counts.
        /// </summary>
        public uint ArtifactSize
        {
            get 
            {
                return _artifactSize;
            }
            set
            {
                _artifactSize = value;
            }
        }

        /// <summary>
        /// Held as an interface reference; the setter also accepts null.
        /// </summary>
        public IVBlock VBlockItem
        {
            get
            {
                return _vBlockItem;
            }
            set
            {
                _vBlockItem = value;
            }
        }
    }
}
