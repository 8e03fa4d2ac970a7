using Assisticant.Fields;
using File_System_Explorer.ViewModels;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// Container for the list selection.
    /// </summary>
    public class ListSelection
    {
        /// <summary>
        /// The selected list item.
        /// </summary>
        public IListHeader SelectedListItem
        {
            get { return _selectedListItem.Value; }
            set { _selectedListItem.Value = value; }
        }

        /// <summary>
        /// The selected list item.
        /// </summary>
        private Observable<IListHeader> _selectedListItem = new Observable<IListHeader>();
    }
}
