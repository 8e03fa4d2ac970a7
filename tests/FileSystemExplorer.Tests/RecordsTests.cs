/*
 * Runs Mongo against a MongoDB server on localhost. An exploration list is saved and read back,
 * and an artifact is written into the database named after its exploration. Removing the
 * exploration then drops that database. Without a server beside the program, the database stays
 * inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using File_System_Explorer.Data;
using File_System_Explorer.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Xunit;

namespace FileSystemExplorer.Tests
{
    public class RecordsTests
    {
        [Fact]
        public void ExplorationListAndArtifactsAreStoredAndRemoved()
        {
            // mongod only starts on Windows: Mongo gets the server handle that its start would give it
            MongoServer server = new MongoClient("mongodb://localhost").GetServer();
            Mongo mongo = new Mongo();
            typeof(Mongo).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mongo, server);
            Guid identifier = Guid.NewGuid();
            ExplorationRecord record = new ExplorationRecord { Name = "Case One", Identifier = identifier, CreateDate = DateTime.Now };

            Assert.True(mongo.UpdateExplorations(new ExplorationCollection { Explorations = new List<ExplorationRecord> { record } }));
            Assert.Equal(identifier, mongo.GetExplorations().Explorations.Single().Identifier);

            Guid reference = mongo.CreateArtifactRecord(new RootArtifact { Name = "VMWare VMDK" }, "Case One");
            Assert.NotEqual(Guid.Empty, reference);
            // The exploration name "Case One" becomes the database "Case_One". The artifact is
            // stored under an "artifact" field that carries its "_t" type discriminator.
            BsonDocument stored = server.GetDatabase("Case_One").GetCollection<BsonDocument>("artifact").AsQueryable().Single();
            Assert.Equal("RootArtifact", stored["artifact"]["_t"].AsString);
            Assert.Equal("VMWare VMDK", stored["artifact"]["Name"].AsString);

            // No exploration named "Case Two" was saved, so no record is made and Guid.Empty comes
            // back.
            Assert.Equal(Guid.Empty, mongo.CreateArtifactRecord(new RootArtifact(), "Case Two"));

            Assert.True(mongo.RemoveExplorationRecords("Case One"));
            Assert.DoesNotContain("Case_One", server.GetDatabaseNames());
        }

        [Fact]
        public void NoServerBesideTheProgramLeavesTheDatabaseInactive()
        {
            Mongo mongo = new Mongo();

            // There is no server to start in the test output folder, so the start fails and
            // IsActive stays false.
            Assert.False(mongo.StartLocalDatabase(AppDomain.CurrentDomain.BaseDirectory, "mongodb://localhost"));
            Assert.False(mongo.IsActive);
        }
    }
}
