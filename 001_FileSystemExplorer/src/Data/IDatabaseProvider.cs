using File_System_Explorer.Models;
using Selrezo.Documents;
using Selrezo.Preferences;
using System;

namespace File_System_Explorer.Data
{
    /// <summary>
    /// Storage behind DatabaseAccess: preferences, the exploration list and the records of each
    /// exploration.
    /// </summary>
    public interface IDatabaseProvider
    {
        Boolean IsActive { get; }

        /// <summary>
        /// Returns false when no database could be started, and IsActive then stays false.
        /// </summary>
        Boolean StartLocalDatabase( string databaseLocation, string connectionString );

        Boolean StartRemoteDatabase( String connectionString );

        FsxPreferences ReadPreferences();

        Boolean WritePreferences( FsxPreferences prefs );

        ExplorationCollection GetExplorations();

        Boolean UpdateExplorations( ExplorationCollection Explorations );

        Guid GetId( string name );

        /// <summary>
        /// Guid.Empty means no record was made.
        /// </summary>
        Guid CreateArtifactRecord( IArtifact artifact, string name );

        Boolean RemoveExplorationRecords( String explorationName );

        DiskInfo GetDiskRecord( Guid DatabaseReference, string explorationName );
    }
}
