using Assisticant.Fields;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace File_System_Explorer.Models
{
    public class Highlight
    {
        // Start and end byte of the highlight
        public long startByte;
        public long endByte;

        // identify a highlighted area
        public int identity;

        /// <summary>
        /// Color.Empty means no colour is set, so the view's default applies.
        /// </summary>
        public Color foregroundColour = Color.Empty;
        public Color backgroundColour = Color.Empty;
    }

    public class HexData
    {
        #region Public_Memebers
        /// <summary>
        /// Has no meaning as data. Each write changes an observable so that dependent views
        /// refresh.
        /// </summary>
        public int TestChange
        {
            get
            {
                return _testChange;
            }
            set
            {
                _testChange.Value = value;
            }
        }

        // model to induce change in the underlying data displayed
        private Observable<int> _testChange = new Observable<int>();
        #endregion Public_Memebers

        #region Private_Members
        /// <summary>
        /// The hex data in a buffer to be displayed.
        /// </summary>
        private byte[] _hexBuffer = null;


        /// <summary>
        /// Not read by BufferSize, which uses the buffer's length directly.
        /// </summary>
        private long _bufferSize = 0;

        private List<Highlight> _highlightList = null;
        #endregion Private_Memebers  

        public PropertyChangedEventHandler eventHandler = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="HexData"/> class. 
        /// </summary>
        public HexData()
        {
            // Starts with one 16-byte row, so BufferSize is 16 until a new buffer is set.
            _hexBuffer = new byte[16];
            _highlightList = new List<Highlight>();
        }

        /// <summary>
        /// Gets the size of the buffer.
        /// </summary>
        /// <value>
        /// The size of the buffer.
        /// </value>
        public long BufferSize
        {
            get
            {
                if ( this._hexBuffer == null )
                {
                    return 0;
                }
                return this._hexBuffer.LongLength;
            }
        }

        /// <summary>
        /// Gets or sets the hex buffer.
        /// </summary>
        /// <value>
        /// The hex buffer.
        /// </value>
        public byte[] HexBuffer
        {
            get
            {
                return this._hexBuffer;
            }
            set
            {
                _hexBuffer = value;
            }
        }

        public List<Highlight> HighlightList
        {
            get
            {
                return _highlightList;
            }
            set
            {
                _highlightList = value;

                // notify the view
                TestChange = value.GetHashCode();
            }
        }

        /// <summary>
        /// Add a new highlight.
        /// </summary>
        /// <param name="hl">New highlight to be added.</param>
        public void AddHighlight( Highlight hl )
        {
            if ( hl != null )
            {
                HighlightList.Add( hl );

                // reflect the change in the view; a new value each time, so the observable changes
                TestChange = TestChange + 1;
            }
        }
    }
}
