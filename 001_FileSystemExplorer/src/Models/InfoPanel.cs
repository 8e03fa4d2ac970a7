/*
 * Holds the information text for an info panel in a plain field, so setting Information raises no
 * notification; the public eventHandler field is never invoked in this class.
 */
using System.ComponentModel;

namespace File_System_Explorer.Models
{
    public class InfoPanel
    {
        #region Public_Memebers
        public PropertyChangedEventHandler eventHandler = null;

        private string _information = null;
        /// <summary>
        /// The information text to be displayed.
        /// </summary>
        public string Information
        {
            get
            {
                return _information;
            }
            set
            {
                _information = value;
            }
        }
        #endregion Public_Memebers  
    }
}
