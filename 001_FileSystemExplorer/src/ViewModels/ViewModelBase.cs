using System.ComponentModel;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// Tells the views of a view model's changes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Item type of the list selection.
    /// </summary>
    public interface IListHeader
    {
    }
}
