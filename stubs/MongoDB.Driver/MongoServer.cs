// Stand-in for the legacy API of the MongoDB driver (MongoClient.GetServer, MongoServer,
// MongoDatabase, MongoCollection<T> and AsQueryable), which NuGet here does not serve.
// No server is reached: the documents are kept as BSON in memory, shared by every client of one
// connection string as a server would share them.
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    public class MongoClient
    {
        private readonly string _connectionString;

        public MongoClient( string connectionString )
        {
            _connectionString = connectionString;
        }

        public MongoServer GetServer()
        {
            return new MongoServer( _connectionString );
        }
    }

    /// <summary>
    /// The databases of one connection string.
    /// </summary>
    public class MongoServer
    {
        private static readonly Dictionary<string, Dictionary<string, MongoDatabase>> _servers =
            new Dictionary<string, Dictionary<string, MongoDatabase>>();

        private readonly Dictionary<string, MongoDatabase> _databases;

        internal MongoServer( string connectionString )
        {
            lock ( _servers )
            {
                if ( !_servers.TryGetValue( connectionString, out _databases ) )
                {
                    _databases = new Dictionary<string, MongoDatabase>();
                    _servers.Add( connectionString, _databases );
                }
            }
        }

        public void Connect()
        {
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return _databases.Keys.ToList();
        }

        public MongoDatabase GetDatabase( string databaseName )
        {
            MongoDatabase database;
            if ( !_databases.TryGetValue( databaseName, out database ) )
            {
                database = new MongoDatabase();
                _databases.Add( databaseName, database );
            }
            return database;
        }

        public void DropDatabase( string databaseName )
        {
            _databases.Remove( databaseName );
        }

        /// <summary>
        /// A server kept in memory loses its documents when it stops.
        /// </summary>
        public void Shutdown()
        {
            _databases.Clear();
        }
    }

    public class MongoDatabase
    {
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();

        public MongoCollection<T> GetCollection<T>( string collectionName )
        {
            List<BsonDocument> documents;
            if ( !_collections.TryGetValue( collectionName, out documents ) )
            {
                documents = new List<BsonDocument>();
                _collections.Add( collectionName, documents );
            }
            return new MongoCollection<T>( documents );
        }
    }

    public class MongoCollection<T>
    {
        private readonly List<BsonDocument> _documents;

        internal MongoCollection( List<BsonDocument> documents )
        {
            _documents = documents;
        }

        public void Insert( T document )
        {
            _documents.Add( ToDocument( document ) );
        }

        /// <summary>
        /// Replaces the stored document with the same Id, or adds the document.
        /// </summary>
        public void Save( T document )
        {
            BsonDocument stored = ToDocument( document );
            int index = _documents.FindIndex( d => d["_id"].Equals( stored["_id"] ) );
            if ( index >= 0 )
                _documents[index] = stored;
            else
                _documents.Add( stored );
        }

        internal List<T> ReadAll()
        {
            return _documents.Select( d => BsonSerializer.Deserialize<T>( d ) ).ToList();
        }

        /// <summary>
        /// An empty Id is given a new one, as the driver does before it sends a document.
        /// </summary>
        private static BsonDocument ToDocument( T document )
        {
            object id;
            System.Type idType;
            IIdGenerator generator;
            var idProvider = BsonSerializer.LookupSerializer<T>() as IBsonIdProvider;
            if ( idProvider != null && idProvider.GetDocumentId( document, out id, out idType, out generator ) &&
                 generator != null && generator.IsEmpty( id ) )
            {
                idProvider.SetDocumentId( document, generator.GenerateId( null, document ) );
            }
            return document.ToBsonDocument();
        }
    }
}

namespace MongoDB.Driver.Linq
{
    public static class LinqExtensionMethods
    {
        public static IQueryable<T> AsQueryable<T>( this MongoCollection<T> collection )
        {
            return Queryable.AsQueryable( collection.ReadAll() );
        }
    }
}
