using System;
using Assisticant.Fields;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// Represents a "item" to be viewed in the helper view.
    /// </summary>
    public class HelperItem
    {
        #region Public_Members

        private bool _expanded = false;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="HelperItem"/> is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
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
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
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

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public HelperItem Parent
        {
            get
            {
                return _parent;
            }
            // Unlike Parent on the artifacts, this does not call IsValidParent, so a cycle can be
            // assigned.
            set
            {
                _parent.Value = value;
            }
        }
        #endregion Public_Members

        #region Private_Memebers

        /// <summary>
        /// The name of the item.
        /// </summary>
        private Observable<string> _name = new Observable<string>();

        /// <summary>
        /// The parent of this item
        /// </summary>
        private Observable<HelperItem> _parent = new Observable<HelperItem>();

        /// <summary>
        /// Selects the range to be highlighted
        /// </summary>
        private Observable<System.Nullable<ulong>> _highlightStart = new Observable<System.Nullable<ulong>>();

        /// <summary>
        /// Selects the range to be highlighted
        /// </summary>
        private Observable<System.Nullable<ulong>> _highlightEnd = new Observable<System.Nullable<ulong>>();
       
        #endregion Private_Memebers

        /// <summary>
        /// Gets or sets the HighlightStart nullable object.
        /// </summary>
        /// <value>
        /// Representation of a highlight section of the Item
        /// </value>
        public System.Nullable<ulong> HighlightStart
        {
            // Null means no highlight start; both ends are set separately and are not checked
            // against each other.
            get
            {
                return _highlightStart;
            }
            set
            {
                _highlightStart.Value = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the HighlightEnd null object.
        /// </summary>
        /// <value>
        /// Representation of a highlight section of the Item
        /// </value>
        public System.Nullable<ulong> HighlightEnd
        {
            get
            {
                return _highlightEnd;
            }
            set
            {
                _highlightEnd.Value = value;
            }
        }

        /// <summary>
        /// Returns true for null, and false when this item is among the candidate's ancestors. A
        /// cycle above the candidate that does not include this item makes it loop forever.
        /// </summary>
        public bool IsValidParent( HelperItem candidate )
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

        public HelperItem()
        {
            Parent = null;
            Expanded = false;
        }

    }
}
