using System;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace Lordalia.Tests
{
    /// <summary>Points the config's connection string at a fresh database file, made from db/schema.sql by the stand-in.</summary>
    public static class TestDatabase
    {
        public static void Fresh(params string[] pInserts)
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "lordalia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            AppDomain.CurrentDomain.SetData("DataDirectory", lFolder);
            BelraBex.GarletorCache.ResetAll();
            Execute(pInserts);
        }

        public static void Execute(params string[] pStatements)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (string lSql in pStatements)
                {
                    lDb.CreateCommand(lSql);
                    lDb.ExecuteNonQuery();
                }
            }
        }
    }
}
