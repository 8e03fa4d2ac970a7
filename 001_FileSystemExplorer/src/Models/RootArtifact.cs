/*
 * Artifact at the top of the tree, typed as RootRecord. Its Parent never holds anything but null:
 * the constructor sets it to null, and the setter discards whatever is assigned. Name, Parent and
 * Checked are Assisticant observables; Enumerated, Expanded and the sector values are plain
 * storage.
 */
using System;
using Selrezo.Documents;

namespace File_System_Explorer.Models
{
    public class RootArtifact : IArtifact
    {
        private bool _enumerated = false;
        private bool _expanded = false;
        private Guid _databaseReference;

        public ArtifactType Type
        {
            get
            {
                return ArtifactType.RootRecord;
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

        private Assisticant.Fields.Observable<string> _name = new Assisticant.Fields.Observable<string>();
        private Assisticant.Fields.Observable<IArtifact> _parent = new Assisticant.Fields.Observable<IArtifact>();
        private Assisticant.Fields.Observable<bool> _checked = new Assisticant.Fields.Observable<bool>();

        public RootArtifact()
        {
            Parent = null;
            Enumerated = false;
        }

        public string Name
        {
            get
            {
                // Reads Value explicitly, where the other artifacts convert the observable
                // directly; both return the same string.
                return _name.Value;
            }
            set
            {
                _name.Value = value;
            }
        }

        public IArtifact Parent
        {
            get
            {
                return _parent.Value;
            }
            set
            {
                // The incoming value is ignored, so root.Parent = disk leaves Parent null, and
                // IsValidParent is never consulted.
                _parent.Value = null;
            }
        }
       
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
        /// Same upward walk as the other artifacts: a candidate whose ancestors include this root
        /// returns false, and reaching null returns true. Only outside callers use the result,
        /// since the Parent setter here never calls it.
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

        /// <summary>
        /// Plain auto-properties; nothing in this class sets them.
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
    }
}
