/*
 * Gives each test its own empty database folder, then runs that test's setup SQL through the
 * application's own database handler.
 */
using System;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

// every test points the one config's connection at its own database
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lordalia.Tests
{
    public static class TestDatabase
    {
        public static void Fresh(params string[] pInserts)
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "lordalia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            // The database is opened from the folder set here. The cache is reset straight after
            // the switch so that lists read from a previous test's database are not served again.
            AppDomain.CurrentDomain.SetData("DataDirectory", lFolder);
            BelraBex.GarletorCache.ResetAll();
            Execute(pInserts);
        }

        public static void Execute(params string[] pStatements)
        {
            // One handler runs all statements in the order given. If a statement throws, the ones
            // after it do not run.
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
