using System;
using File_System_Explorer.Models;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// The debug panel: the engine's messages, one a line.
    /// </summary>
    public class DebugTraceViewModel : ViewModelBase
    {
        private readonly DebugTrace _debugTrace;

        public DebugTraceViewModel(DebugTrace debugTrace)
        {
            _debugTrace = debugTrace;
        }

        public string Text
        {
            get { return _debugTrace.DebugMessage.Value; }
        }

        public void Append(string message)
        {
            // Each call rebuilds the whole text, so its cost grows with the trace; every message
            // ends with a newline.
            _debugTrace.DebugMessage.Value = Text + message + Environment.NewLine;
            // Text has no setter, so the change is raised here by hand.
            OnPropertyChanged("Text");
        }
    }
}
