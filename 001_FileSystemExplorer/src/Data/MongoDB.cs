using File_System_Explorer.Models;
using Selrezo.Documents;
using Selrezo.Preferences;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using File_System_Explorer.Properties;
using System.Threading;

namespace File_System_Explorer.Data
{
    /// <summary>
    /// Wrapper that gives the exploration list a document Id. All explorations live in one document
    /// inside the "explorations" collection.
    /// </summary>
    public class MongoExplorationCollection
    {
        // ( mongo ) Exploration Collection Object
        public ObjectId Id { get; set; }

        public ExplorationCollection baseCollection;
    }

    /// <summary>
    /// Artifact document stored in the per-exploration database. referenceId is the handle returned
    /// to callers.
    /// </summary>
    public class MongoArtifact
    {
        // ( mongo ) Artifact Id
        public ObjectId Id { get; set; }

        // Exploration Identifier associated with the artifact 
        public Guid explorationId;

        // Reference to the artifact record
        public Guid referenceId;

        // As well as the artifact itself
        public IArtifact artifact;

        public MongoArtifact()
        {
            // A fresh Guid is assigned on construction, so every saved artifact gets a distinct
            // reference.
            referenceId = Guid.NewGuid();
        }
    }

    public class MongoPartition
    {
        // ( mongo ) Partition Collection Object
        public ObjectId Id { get; set; }

        // Exploration Identifier associated with the artifact 
        public Guid explorationId;

        // As well as the partition record itself
        public PartitionRecord partRecord;
    }

    public class MongoDisk
    {
        // ( mongo ) Disk Collection Object
        public ObjectId Id { get; set; }

        // Exploration Identifier associated with the artifact 
        public Guid explorationId;

        // Reference to the disk record
        public Guid referenceId;

        // As well as the disk information itself
        public DiskInfo diskInfo;

        public MongoDisk()
        {
            // A fresh Guid is assigned on construction; GetDiskRecord looks disks up by this
            // value.
            referenceId = Guid.NewGuid();
        } 
    }   
    /// <summary>
    /// Implementation of the IDatabaseProvider interface using
    /// Mongo DB as the underlying data storage mechanism
    /// </summary>
    public class Mongo : IDatabaseProvider
    {
        #region	Private_Members

        private bool _isActive;
        private MongoServer _server;
        private Process _mongo;

        #endregion	Private_Members
        #region	Constructors

        /// <summary>
        /// Runs on the finalizer thread. Stop asks the server to shut down, and the short sleep
        /// gives mongod time to exit before it is killed as a fallback.
        /// </summary>
        ~Mongo()
        {
            Stop();
            Thread.Sleep( 100 );
            if ( _mongo != null && !_mongo.HasExited )
                _mongo.Kill();
        }

        #endregion	Constructors
        #region	IDatabaseProvider_Interface_Implementation_Methods

        // ==========================
        //
        // Public accessors
        //
        // ==========================		
        // IDatabaseProvider

        public Boolean IsActive { get { return _isActive; } }

        public String Name { get { return "MongoDB"; } }

        #endregion	IDatabaseProvider_Interface_Implementation_Methods
        #region	Public_Methods	

        public void Do() { }

        /// <summary>
        /// Gets the mongo db up and running
        /// </summary>
        /// <returns>Returns false if this call was unsuccessful</returns>
        public Boolean StartLocalDatabase( string databaseLocation, string connectionString )
        {
            string mongodbLocation;

            try
            {
                // BaseDirectory ends in a separator, so plain concatenation gives a valid path,
                // e.g. "C:\app\" + "MongoDB\bin\".
                var working = AppDomain.CurrentDomain.BaseDirectory;
                mongodbLocation = working + @"MongoDB\bin\";
                var mongodbLocationInfo = new DirectoryInfo( mongodbLocation );
                var databaseLocationInfo = new DirectoryInfo( databaseLocation );

                // If either folder or mongod.exe is missing, nothing is started and the provider
                // stays inactive.
                if ( mongodbLocationInfo.Exists && databaseLocationInfo.Exists )
                {
                    var mongodInfo = new FileInfo( mongodbLocation + @"mongod.exe" );
                    if ( mongodInfo.Exists )
                    {
                        try
                        {
                            var psInfo = new ProcessStartInfo();
                            psInfo.UseShellExecute = true;
                            // Both the executable and the data path are quoted so that paths with
                            // spaces survive as single arguments.
                            psInfo.FileName = "\"" + mongodbLocation + "mongod.exe\"";
                            psInfo.Arguments = "-dbpath \"" + databaseLocation + "\"";
                            psInfo.WindowStyle = ProcessWindowStyle.Hidden;

                            _mongo = Process.Start( psInfo );

                            // The client connects right after the launch with no wait, so Connect
                            // may fail while mongod is still starting; that failure returns false.
                            var client = new MongoClient( connectionString );
                            _server = client.GetServer();
                            _server.Connect();
                            _isActive = true;
                        }
                        catch
                        {
                            // a server that was launched but cannot be reached is not left running
                            if ( _mongo != null )
                            {
                                if ( !_mongo.HasExited )
                                    _mongo.Kill();
                                _mongo.Dispose();
                                _mongo = null;
                            }
                            return false;
                        }
                    }
                }
            }
            catch ( Exception )
            {
                return false;
            }

            // Active only when the server was launched and connected.
            return _isActive;
        }

        // ==========================

        /// <summary>
        /// Remote databases are not supported
        /// </summary>
        public Boolean StartRemoteDatabase( String connectionString )
        {
            return false;
        }

        // ==========================

        public Boolean Stop()
        {
            // If the database was never started, _server is null; the resulting exception is
            // caught and reported as false.
            try
            {
                _server.Shutdown();
                _isActive = false;
            }
            catch ( Exception )
            {
                return false;
            }

            return true;
        }


        public FsxPreferences ReadPreferences()
        {
            FsxPreferences prefs = null;

            try
            {
                // Silent test connection
                _server.GetDatabaseNames();

                var prefDb = _server.GetDatabase( "fsx" );
                var prefCollection = prefDb.GetCollection<FsxPreferences>( "preferences" );
                var count = prefCollection.AsQueryable().Count();

                // The first run seeds a default document, so later calls always find at least one.
                if ( count == 0 )
                {
                    prefs = new FsxPreferences();
                    prefs.databaseLocation = "test";
                    prefCollection.Insert( prefs );
                }
                else
                {
                    // The filter accepts any non-negative port, so in practice this picks the
                    // first stored preferences document.
                    prefs = prefCollection.AsQueryable().Where( c => c.databasePort >= 0 ).First();
                }

                return prefs;
            }
            catch
            {
                return null;
            }
        }

        public Boolean WritePreferences( FsxPreferences prefs )
        {
            FsxPreferences fsxPrefs = null;

            try
            {
                // Silent test connection
                _server.GetDatabaseNames();

                var prefDb = _server.GetDatabase( "fsx" );
                var prefCollection = prefDb.GetCollection<FsxPreferences>( "preferences" );
                var count = prefCollection.AsQueryable().Count();

                // On an empty collection a new document with the fields of prefs is stored.
                if ( count == 0 )
                {
                    fsxPrefs = new FsxPreferences();
                    fsxPrefs.databaseLocation = prefs.databaseLocation;
                    fsxPrefs.explorationFolder = prefs.explorationFolder;
                    fsxPrefs.databasePort = prefs.databasePort;
                    prefCollection.Insert( fsxPrefs );
                }
                else
                {
                    // Save replaces the document that has a matching id, or inserts one if there
                    // is none.
                    prefCollection.Save( prefs );
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method extracts the Exploration Collection from the mongo database
        /// </summary>
        public ExplorationCollection GetExplorations()
        {
            MongoExplorationCollection mongoCollection;
            try
            {
                // Silent test connection
                _server.GetDatabaseNames();

                var fsxDb = _server.GetDatabase( "fsx" );
                var expCollection = fsxDb.GetCollection<MongoExplorationCollection>( "explorations" );
                var count = expCollection.AsQueryable().Count();

                if ( count == 0 )
                {
                    // An empty collection gives null, the same result as a failure, so callers
                    // cannot tell the two apart.
                    return null;
                }

                mongoCollection = expCollection.AsQueryable().
                        Where( c => c.baseCollection.Explorations != null ).
                        First();
            }
            catch
            {
                return null;
            }

            // Only the first document whose list is not null is used.
            return mongoCollection.baseCollection;
        }

        /// <summary>
        /// Method updates an exploration collection in our database
        /// via the base collection class
        /// </summary>
        /// <param name="Explorations">Collection of Exploration Records</param>
        public Boolean UpdateExplorations( ExplorationCollection Explorations )
        {
            try
            {
                // Silent test connection
                _server.GetDatabaseNames();

                var fsxDb = _server.GetDatabase( "fsx" );
                var expCollection = fsxDb.GetCollection<MongoExplorationCollection>( "explorations" );
                var count = expCollection.AsQueryable().Count();

                // On first use the given collection is stored as is, even when its list is null.
                if ( count == 0 )
                {
                    // Perform first time database update
                    var mc = new MongoExplorationCollection();
                    mc.baseCollection = Explorations;
                    expCollection.Save( mc );
                    return true;
                }

                var mongoCollection = expCollection.AsQueryable().
                        Where( c => c.baseCollection.Explorations != null ).First();

                // The list inside the stored document is replaced in place with the given records
                // and then saved back. This throws if Explorations.Explorations is null, and the
                // catch turns that into false.
                mongoCollection.baseCollection.Explorations.Clear();

                foreach ( var exp in Explorations.Explorations )
                {
                    mongoCollection.baseCollection.Explorations.Add( exp );
                }
                expCollection.Save( mongoCollection );
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method looks up the Explorations table; nothing is removed and
        /// the call always reports failure
        /// </summary>        
        public Boolean ClearExplorationTable()
        {
            try
            {
                // Silent test connection
                _server.GetDatabaseNames();
                var fsxDb = _server.GetDatabase( "fsx" );

                // Get hold of the base collection
                var expCollection = fsxDb.GetCollection<ExplorationCollection>( "explorations" );
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Retrives the Guid for a particular exploration.
        /// If the named exploration doesn't exist within our DB, an empty
        /// Guid is returned.
        /// </summary>
        /// <param name="name">Exploration Name</param>
        /// <returns>Unique-Guid for the exploration</returns>
        public Guid GetId( string name )
        {
            // Name matching is exact and case-sensitive; the first match wins.
            if ( name == null )
                return Guid.Empty;

            var explorations = GetExplorations();

            if ( explorations == null || explorations.Explorations == null )
                return Guid.Empty;

            foreach ( var exploration in explorations.Explorations )
            {
                if ( exploration.Name == name )
                {
                    return exploration.Identifier;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Disk records are not created; the call always returns an empty Guid.
        /// </summary>
        /// <param name="d">Information about the hard disk / storage drive / flash drive / sd card </param>
        /// <returns>Empty Guid</returns>
        public Guid CreateDiskRecord( DiskInfo d )
        {
            return Guid.Empty;
        }

        /// <summary>
        /// Create a database ( not the Saved Explorations variety ) record 
        /// referencing a particular FSX Artifact IArtifact. 
        /// </summary>         
        /// <returns>Unique-Guid reference to the artifact in our database</returns>
        public Guid CreateArtifactRecord( IArtifact artifact, string name )
        {
            // The exploration must already be registered; otherwise nothing is stored and
            // Guid.Empty is returned.
            var guid = GetId( name );

            if ( guid == Guid.Empty )
            {
                // meaning the exploration does not exist
                return Guid.Empty;
            }

            try
            {
                // Construct
                var ma = new MongoArtifact();
                ma.artifact = artifact;
                ma.explorationId = guid;

                // Spaces become underscores to form the database name, e.g. "Case One" becomes
                // "Case_One". The same mapping is used for removal and lookup.
                var databaseName = name.Replace( ' ', '_' );

                // Silent test connection
                _server.GetDatabaseNames();

                var newExplorationDb = _server.GetDatabase( databaseName );
                var expCollection = newExplorationDb.GetCollection<MongoArtifact>( "artifact" );
                expCollection.Save( ma );

                return ma.referenceId;
            }
            catch
            {
                return Guid.Empty;
            }
        }

        public Boolean RemoveExplorationRecords( String explorationName )
        {
            try
            {
                // Remove the named exploration database
                var databaseName = explorationName.Replace( ' ', '_' );
                // The program's own database and the server's system databases are not an
                // exploration's to drop.
                if ( databaseName == "fsx" || databaseName == "admin" || databaseName == "local" || databaseName == "config" )
                    return false;
                // This drops the whole per-exploration database, removing its artifacts and disks
                // together.
                _server.DropDatabase( databaseName );
                return true;
            }
            catch
            {

            }

            // Failed to remove database
            return false;
        }

        public DiskInfo GetDiskRecord( System.Guid DatabaseReference, string explorationName )
        {
            try
            {
                // New database per exploration
                var databaseName = explorationName.Replace( ' ', '_' );

                // Silent test connection
                _server.GetDatabaseNames();

                var db = _server.GetDatabase( databaseName );
                var diskCollection = db.GetCollection<MongoDisk>( "disk" );

                // First throws when no disk matches; the catch turns that into null.
                var d = diskCollection.AsQueryable().Where( e => e.referenceId == DatabaseReference ).First();
                
                return d.diskInfo;
            }
            catch
            {
                return null;
            }
        }

        #endregion	Public_Methods	  
        #region	Private_Methods	

        /// <summary>
        /// Retrives the name of a particular exploration.
        /// </summary>
        /// <param name="g">Unique-Guid for the exploration</param>
        /// <returns>Exploration Name</returns>
        private string GetName( Guid g )
        {
            // An empty string means either not found or no explorations.
            var explorations = GetExplorations();

            if ( explorations == null || explorations.Explorations == null )
                return "";

            foreach ( var exploration in explorations.Explorations )
            {
                if ( exploration.Identifier == g )
                {
                    return exploration.Name;
                }
            }

            return "";
        }

        #endregion	Private_Methods	
    }
}
