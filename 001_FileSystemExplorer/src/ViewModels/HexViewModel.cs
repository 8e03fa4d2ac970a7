using System;
using System.Collections.Generic;
using File_System_Explorer.Models;
using Library.HexDump;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// The hex panel: the bytes in view as hex-dump text, and the bytes of the selected helper
    /// item highlighted.
    /// </summary>
    public class HexViewModel : ViewModelBase
    {
        private const int BytesPerLine = 16;

        /// <summary>
        /// Characters of one full line of the dump: offset, hex bytes, ASCII and line end.
        /// </summary>
        private static readonly int LineLength = 8 + 2 + 3 * BytesPerLine + 1 + BytesPerLine + Environment.NewLine.Length;

        private readonly HexData _hexData;
        private readonly HelperSelection _helperSelection;
        private string _text = "";

        public HexViewModel(HexData hexData, HelperSelection helperSelection)
        {
            _hexData = hexData;
            _helperSelection = helperSelection;
        }

        public HexData HexData
        {
            get { return _hexData; }
        }

        public string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// Shows new bytes, or nothing for null; any highlight goes.
        /// </summary>
        public void SetContent(byte[] data)
        {
            _hexData.HexBuffer = data;
            _hexData.HighlightList = new List<Highlight>();
            _text = (data == null) ? "" : HexDump.DumpHex(data, BytesPerLine);
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Selecting a helper item highlights its bytes.
        /// </summary>
        public HelperItem SelectedHelperItem
        {
            get { return _helperSelection.SelectedHelperItem; }
            set
            {
                _helperSelection.SelectedHelperItem = value;
                _hexData.HighlightList = new List<Highlight>();
                if (value != null && value.HighlightStart.HasValue && value.HighlightEnd.HasValue)
                {
                    _hexData.AddHighlight(new Highlight
                    {
                        startByte = (long)value.HighlightStart.Value,
                        endByte = (long)value.HighlightEnd.Value
                    });
                }
                OnPropertyChanged("SelectedHelperItem");
            }
        }

        /// <summary>
        /// First character of the text that shows the highlighted bytes.
        /// </summary>
        public int HighlightTextStart
        {
            get { return (_hexData.HighlightList.Count == 0) ? 0 : TextPosition(_hexData.HighlightList[0].startByte); }
        }

        /// <summary>
        /// Number of characters from the first highlighted byte's hex digits to the last's.
        /// </summary>
        public int HighlightTextLength
        {
            get
            {
                if (_hexData.HighlightList.Count == 0)
                    return 0;
                return TextPosition(_hexData.HighlightList[0].endByte) + 2 - HighlightTextStart;
            }
        }

        private static int TextPosition(long index)
        {
            return (int)(index / BytesPerLine * LineLength + 10 + index % BytesPerLine * 3);
        }
    }
}
