using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lordalia.Tests
{
    public class DatabaseTests
    {
        private static List<string> readStrings(string pSql, params object[] pParams)
        {
            List<string> lRows = new List<string>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSql);
                for (int i = 0; i < pParams.Length; i += 2)
                {
                    lDb.AddParameter((string)pParams[i], DbType.DateTime, pParams[i + 1]);
                }
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    while (lRdr.Read())
                    {
                        lRows.Add(lDb.SQLGetString(lRdr, 0));
                    }
                }
            }
            return lRows;
        }

        private static void freshHotel()
        {
            TestDatabase.Fresh(
                "INSERT INTO SdlProducts (Name, Description) VALUES ('Room 1', 'Sea view')",
                "INSERT INTO SdlProducts (Name, Description) VALUES ('Room 2', NULL)",
                "INSERT INTO SdContacts (Firstname, Lastname, EmailAddress) VALUES ('Ann', 'Lee', 'ann@example.com')",
                "INSERT INTO SdContacts (Firstname, Lastname, EmailAddress) VALUES ('Bob', 'Roe', 'bob@example.com')",
                "INSERT INTO SdReservations (ProductID, ContactID, DateArrival, DateDepart) VALUES (1, 1, '2026-01-02', '2026-01-05')",
                "INSERT INTO SdReservations (ProductID, ContactID, DateArrival, DateDepart) VALUES (2, 2, '2026-02-02', '2026-02-06')",
                "INSERT INTO SdReservations (ProductID, ContactID, DateArrival, DateDepart) VALUES (2, 1, '2026-03-01', '2026-03-03')");
        }

        [Fact]
        public void NoLockIsNullAndStringJoinInASubqueryGiveTheRoomName()
        {
            freshHotel();
            // the docket's room-name statement
            string lSql = "SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=";
            Assert.Equal(new[] { "Room 1 - Sea view" }, readStrings(lSql + "1)"));
            Assert.Equal(new[] { "Room 2 - " }, readStrings(lSql + "2)"));
        }

        [Fact]
        public void TopInSubqueriesAndStatementsAndDateParametersPickTheRightRows()
        {
            freshHotel();
            string lSql = "SELECT (SELECT TOP 1(SdContacts.Firstname) FROM SdContacts(NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID) + ' ' +" +
                " (SELECT TOP 1 SdReservations.ReservationID FROM SdReservations R2 ORDER BY R2.ReservationID DESC) FROM SdReservations(NOLOCK)" +
                " WHERE SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate ORDER BY SdReservations.ReservationID";
            Assert.Equal(new[] { "Bob 2", "Ann 3" }, readStrings(lSql, "@StartDate", new DateTime(2026, 2, 1), "@EndDate", new DateTime(2026, 3, 31)));
            Assert.Equal(new[] { "bob@example.com" }, readStrings("SELECT TOP 1 EmailAddress FROM SdContacts WITH (NOLOCK) ORDER BY ContactID DESC"));
            Assert.Equal(new[] { "Ann" }, readStrings("SELECT Firstname FROM SdContacts WHERE ContactID=1AND Lastname='Lee'"));
            Assert.Equal(2, Utils.CountRows("SdReservations", "INNER JOIN SdContacts C ON C.ContactID=SdReservations.ContactID WHERE C.Firstname='Ann'"));
        }

        [Fact]
        public void DataSetsAndNonQueriesGoThroughTheConfiguredProvider()
        {
            freshHotel();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdContacts SET Lastname = Lastname + '-Smith' WHERE ContactID=" + 2);
                Assert.Equal(1, lDb.ExecuteNonQuery());
                lDb.CreateCommand("SELECT Lastname, GETDATE() FROM SdContacts ORDER BY ContactID");
                DataTable lTable = lDb.GetDataSet().Tables[0];
                Assert.Equal("Roe-Smith", lTable.Rows[1][0]);
                Assert.Equal(DateTime.Today, Convert.ToDateTime(lTable.Rows[0][1]).Date);
            }
        }

        [Fact]
        public void NullsReadAsTheValuesCallersTestFor()
        {
            Assert.Equal(0m, Utils.SQLObjectGetDecimal(DBNull.Value));
            Assert.Equal(0, Utils.SQLObjectGetId(DBNull.Value));
            Assert.Equal("", Utils.SQLObjectGetString(DBNull.Value));
            Assert.Equal(SqlDateTime.MinValue.Value, Utils.SQLObjectGetDateTime(DBNull.Value));
            Assert.Equal(0d, Utils.SQLGetDouble(DBNull.Value));
            Assert.Equal(12.5m, Utils.SQLObjectGetDecimal(12.5d));

            freshHotel();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT Description, NULL, NULL, NULL, NULL FROM SdlProducts WHERE ProductID=2");
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    Assert.True(lRdr.Read());
                    Assert.Equal("", lDb.SQLGetString(lRdr, 0));
                    Assert.Equal(0, lDb.SQLGetId(lRdr, 1));
                    Assert.Equal(0m, lDb.SQLGetDecimal(lRdr, 2));
                    Assert.Equal(Guid.Empty, lDb.SQLGetGuid(lRdr, 3));
                    Assert.Equal(SqlDateTime.MinValue.Value, lDb.SQLGetDateTime(lRdr, 4));
                }
            }
        }
    }
}
