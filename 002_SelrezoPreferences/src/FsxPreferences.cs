/*
 * Plain settings object pairing a MongoDB ObjectId with an exploration folder, database location
 * and port.
 */
using MongoDB.Bson;

namespace Selrezo.Preferences
{
    public class FsxPreferences
    {
        public FsxPreferences() { }

        public ObjectId Id { get; set; }
        public string explorationFolder { get; set; }
        public string databaseLocation { get; set; }
        public int databasePort { get; set; }
    }
}
