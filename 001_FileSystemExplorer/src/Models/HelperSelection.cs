using Assisticant.Fields;

namespace File_System_Explorer.Models
{
    //=======================
    // Artifact selection
    //=======================

    /// <summary>
    /// Container for the data selection.
    /// </summary>
    public class HelperSelection
    {
        /// <summary>
        /// The selected Data item.
        /// </summary>
        public HelperItem SelectedHelperItem
        {
            get { return _selectedHelperItem.Value; }
            set { _selectedHelperItem.Value = value; }
        }

        #region Private_Members
        /// <summary>
        /// The selected Data item.
        /// </summary>
        private Observable<HelperItem> _selectedHelperItem = new Observable<HelperItem>();
        #endregion Private_Members
    }
}
