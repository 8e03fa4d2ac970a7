/*
 * Tree artifact that carries a DiskInfo and reports its type as BootRecord. Name, Parent and
 * Checked live in Assisticant observables, so views that depend on them are notified; the other
 * state is plain fields and auto-properties. Parent assignments pass through IsValidParent, which
 * refuses any value that would put this artifact among its own ancestors.
 */
using System;
using Selrezo.Documents;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// Diskinfo for a device ( secondary storage device -- user auxillary / primary )
    /// </summary>
    public class DiskArtifact : IArtifact
    {
        private bool _enumerated = false;
        private bool _expanded = false;
        private Guid _databaseReference;
        private DiskInfo _diskInfo;
        public DiskInfo DiskInformation
        {
            get
            {
                return _diskInfo;
            }
            set
            {
                _diskInfo = value;
            }
        }

        private Assisticant.Fields.Observable<string> _name = new Assisticant.Fields.Observable<string>();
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

        private Assisticant.Fields.Observable<IArtifact> _parent = new Assisticant.Fields.Observable<IArtifact>();
        public IArtifact Parent
        {
            get
            {
                return _parent.Value;
            }
            set
            {
                // A rejected parent is dropped silently: no exception is thrown, and the previous
                // parent stays.
                if ( IsValidParent( value ) )
                {
                    _parent.Value = value;
                }
            }
        }

        public ArtifactType Type
        {
            get
            {
                // Fixed value; nothing in this class sets the type.
                return ArtifactType.BootRecord;
            }
        }

        private Assisticant.Fields.Observable<bool> _checked = new Assisticant.Fields.Observable<bool>();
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
        /// Walks up from the candidate through each Parent link. Reaching null means there is no
        /// loop and returns true; meeting this object returns false. Example: with A the parent of
        /// B, setting A.Parent = B checks B, then B.Parent, which is A, and returns false. Passing
        /// this itself also returns false.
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
        /// The sector values are plain auto-properties, with no check between StartSector,
        /// SectorCount and Offset.
        /// </summary>
        public ulong StartSector
        {
            get;
            set;
        }

        public ulong SectorCount
        {
            get;
            set;
        }

        public uint Offset
        {
            get;
            set;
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
    }
}
