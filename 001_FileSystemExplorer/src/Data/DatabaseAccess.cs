using File_System_Explorer.Models;
using Selrezo.Documents;
using Selrezo.Preferences;
using MongoDB.Bson;
using System;
using System.Runtime.CompilerServices;
namespace File_System_Explorer.Data
{
    /// <summary>
    /// Facade over the document database used by the rest of the tool. Construction starts the
    /// database and prepares its preferences, so building one may launch a server process.
    /// </summary>
    public class DatabaseAccess
    {
        #region Public_Members 

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            private set
            {
                _isActive = value;
            }
        }

        #endregion

        #region Private_Members

        private IDatabaseProvider _database;
        private bool _useLocalMongo;
        private bool _isActive = false;

        #endregion

        #region	Constructors

        public DatabaseAccess()
        {
            // Start must run before Initialise, because Initialise only does work once IsActive
            // has been set from the started database.
            Start();

            Initialise();
        }

        #endregion

        #region	Private_Methods
        private void Start()
        {
            // The cast throws if the setting is missing or not a boolean. It runs outside the try
            // block, so that failure escapes the constructor.
            _useLocalMongo = ( bool) Properties.Settings.Default["useLocalMongo"];
            _database = new Mongo();

            string dbPath = Properties.Settings.Default["databaseLocation"].ToString();
            string connection  = Properties.Settings.Default["connectionString"].ToString();

            try
            {
                if ( _useLocalMongo )
                {
                    // Connect to in-house mongo instance
                    _database.StartLocalDatabase( dbPath, connection );                   
                }
                else
                {
                    // StartRemoteDatabase always returns false and never marks the provider
                    // active, so this branch leaves IsActive false.
                    _database.StartRemoteDatabase( "hello" );
                }
            }
            catch ( Exception e )
            {
                // the cause goes to the trace
                System.Diagnostics.Trace.WriteLine( "Error starting the database: " + e.Message );
            }

            // IsActive is the only signal that the start succeeded.
            IsActive = _database.IsActive;         
        }

        /// <summary>
        /// Called after the database start up process to prepare basic data
        /// structures for non NULL data structures ( Explorations... etc )
        /// </summary>
        private void Initialise()
        {
            if ( IsActive )
            {
                // ReadPreferences inserts a default preferences document when the collection is
                // empty, so this read can also write.
                var prefs = _database.ReadPreferences();

                if ( prefs != null )
                {
                    // A document with no port yet gets the default port; a stored port stays.
                    if ( prefs.databasePort == 0 )
                        prefs.databasePort = 111;
                    _database.WritePreferences( prefs );
                }

                _database.GetExplorations();
            }
        }

        #endregion

        #region	Public_Methods	


        public Boolean UpdateExplorations( ExplorationCollection collection )
        {
            return _database.UpdateExplorations( collection );
        }

        public ExplorationCollection GetExplorations()
        {
            return _database.GetExplorations();
        }

        public Guid CreateDiskRecord( DiskArtifact d, string explorationName )
        {
            // No record is created here. Callers always get Guid.Empty, which other methods treat
            // as "not found".
            return Guid.Empty;
        }

        public Guid CreateArtifactRecord( IArtifact d, string explorationName)
        {
            return _database.CreateArtifactRecord( d, explorationName );
        }
         
        private Guid GetId( string explorationName )
        {
            return _database.GetId( explorationName );
        }
        
        /// <summary>
        /// Removes the database holding the records of a particular exploration
        /// </summary>
        /// <param name="explorationName">The name of the exploration to be expunged </param>
        public bool FlushExploration( string explorationName )
        {
            // The exploration's database is named after the exploration, with spaces turned into
            // underscores.
            return _database.RemoveExplorationRecords( explorationName );
        }

        public DiskInfo GetDiskRecord( Guid DatabaseReference, string explorationName )
        {
            return _database.GetDiskRecord( DatabaseReference, explorationName );
        }

        #endregion	Public_Methods



    }
}
