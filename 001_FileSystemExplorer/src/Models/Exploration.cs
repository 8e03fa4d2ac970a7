using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using File_System_Explorer.Data;

namespace File_System_Explorer.Models
{
    /// <summary>
    /// The engine's data store: the artifact tree of the open exploration, the helper panel's
    /// items and the part of the disk in view. Artifacts are recorded in the database as they come.
    /// </summary>
    public class Exploration : INotifyPropertyChanged
    {
        #region Private_Members

        private DatabaseAccess _database;
        private string _explorationName = "";
        private string _helperTitle = "";
        private readonly ObservableCollection<IArtifact> _artifacts = new ObservableCollection<IArtifact>();
        private readonly ObservableCollection<HelperItem> _helperItems = new ObservableCollection<HelperItem>();

        #endregion Private_Members

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public_Members

        /// <summary>
        /// Artifacts in the order they were found; each names its parent.
        /// </summary>
        public ObservableCollection<IArtifact> Artifacts
        {
            get { return _artifacts; }
        }

        /// <summary>
        /// Items of the helper panel; each names its parent.
        /// </summary>
        public ObservableCollection<HelperItem> HelperItems
        {
            get { return _helperItems; }
        }

        public string HelperTitle
        {
            get { return _helperTitle; }
            set
            {
                _helperTitle = value;
                if ( PropertyChanged != null )
                    PropertyChanged( this, new PropertyChangedEventArgs( "HelperTitle" ) );
            }
        }

        /// <summary>
        /// Name of the open exploration. Naming an exploration starts it with an empty tree.
        /// </summary>
        public string ExplorationName
        {
            get { return _explorationName; }
            set
            {
                _explorationName = value;
                _artifacts.Clear();
            }
        }

        public ulong? StartSector { get; set; }

        public ulong? SectorCount { get; set; }

        public string ActiveDisk { get; set; }

        public ulong? SelectionStartSector { get; set; }

        public ulong? SelectionLength { get; set; }

        #endregion Public_Members

        #region Public_Methods

        /// <summary>
        /// Adds an artifact to the tree and records it for the open exploration.
        /// </summary>
        public void NewArtifact( IArtifact artifact )
        {
            artifact.DatabaseReference = _database.CreateArtifactRecord( artifact, ExplorationName );
            _artifacts.Add( artifact );
        }

        public void NewHelper( HelperItem item )
        {
            _helperItems.Add( item );
        }

        public void FlushHelperItems()
        {
            _helperItems.Clear();
        }

        public void StartDatabaseService()
        {
            _database = new DatabaseAccess();
        }

        public bool FlushExploration( string explorationName )
        {
            return _database.FlushExploration( explorationName );
        }

        public ExplorationCollection GetExplorations()
        {
            return _database.GetExplorations();
        }

        public bool UpdateExplorations( ExplorationCollection collection )
        {
            return _database.UpdateExplorations( collection );
        }

        #endregion Public_Methods
    }
}
