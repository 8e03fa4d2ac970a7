/*
 * Holds one observable debug message; assigning the property updates the existing observable's
 * value rather than replacing it.
 */
using Assisticant.Fields;


namespace File_System_Explorer.Models
{
    public class DebugTrace
    {
        public Observable<string> DebugMessage
        {
            get
            {
                return _debugMessage;
            }
            set
            {
                _debugMessage.Value = value;
            }
        }
        private Observable<string> _debugMessage = new Observable<string>();
    }
}
