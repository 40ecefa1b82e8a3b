/*
 * Wraps an ADO.NET connection behind IDatabase. GetDatabaseHandler opens a connection chosen by
 * config name. The returned object keeps one current command: the caller builds it with
 * CreateCommand, fills it with AddParameter and optionally a timeout, then runs it through
 * ExecuteReader, ExecuteNonQuery or GetDataSet. Calling any of those before the first
 * CreateCommand fails because there is no command yet. The SQLGet helpers turn DBNull in a reader
 * column into a fixed default per type, and disposing the handler disposes the command and the
 * connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers
{
    public static class DatabaseHandler
    {
        /// <summary>
        /// This is the name in the config's connectionStrings section used when the caller passes
        /// null or an empty string.
        /// </summary>
        public const string DefaultConnectionName = "Lordalia";

        public static IDatabase GetDatabaseHandler(string pConnection = "")
        {
            // Every call opens a fresh connection, so the caller must dispose the result, usually
            // with a using block.
            return new Database(string.IsNullOrEmpty(pConnection) ? DefaultConnectionName : pConnection);
        }

        public static string SQLBoolean(bool pValue)
        {
            // Gives the digit form of a bit value for pasting into SQL text.
            return pValue ? "1" : "0";
        }
    }

    internal class Database : IDatabase
    {
        private DbProviderFactory mFactory;
        private DbConnection mConnection;
        private DbCommand mCommand;

        public Database(string pConnectionName)
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings[pConnectionName];
            if (lSettings == null)
            {
                // A missing entry fails here with its name, rather than later at Open.
                throw new ConfigurationErrorsException("No connection string named '" + pConnectionName + "' in the config file");
            }
            // ProviderName must be an invariant name registered with DbProviderFactories. The
            // factory is kept because GetDataSet needs it to create an adapter.
            mFactory = DbProviderFactories.GetFactory(lSettings.ProviderName);
            mConnection = mFactory.CreateConnection();
            mConnection.ConnectionString = lSettings.ConnectionString;
            // The connection opens in the constructor, so connection errors surface from
            // GetDatabaseHandler.
            mConnection.Open();
        }

        public void CreateCommand(string pSql)
        {
            CreateCommand(pSql, null);
        }

        public void CreateCommand(string pSql, DbTransaction pTransaction)
        {
            // Only one command is live per handler. Building a new one disposes the previous one,
            // and its parameters and timeout do not carry over.
            if (mCommand != null)
            {
                mCommand.Dispose();
            }
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSql;
            mCommand.Transaction = pTransaction;
        }

        public void AddParameter(string pName, DbType pType, object pValue)
        {
            DbParameter lParam = mCommand.CreateParameter();
            lParam.ParameterName = pName;
            lParam.DbType = pType;
            // A null value becomes DBNull.Value, so the parameter is sent as SQL NULL instead of
            // counting as not supplied.
            lParam.Value = pValue ?? DBNull.Value;
            mCommand.Parameters.Add(lParam);
        }

        public void SetCommandTimeout(int pSeconds)
        {
            // This applies to the current command only, so it must follow CreateCommand.
            mCommand.CommandTimeout = pSeconds;
        }

        public DbDataReader ExecuteReader()
        {
            // The caller owns the returned reader and should dispose it before running another
            // command on this connection.
            return mCommand.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return mCommand.ExecuteNonQuery();
        }

        public DataSet GetDataSet()
        {
            DataSet lDataSet = new DataSet();
            using (DbDataAdapter lAdapter = mFactory.CreateDataAdapter())
            {
                // The adapter runs the current command with its parameters. The connection is
                // already open, so Fill leaves it open.
                lAdapter.SelectCommand = mCommand;
                lAdapter.Fill(lDataSet);
            }
            return lDataSet;
        }

        public int SQLGetId(DbDataReader pReader, int pOrdinal)
        {
            // NULL becomes 0, and other values go through Convert, so a value too large for Int32
            // throws OverflowException.
            return pReader.IsDBNull(pOrdinal) ? 0 : Convert.ToInt32(pReader.GetValue(pOrdinal));
        }

        public string SQLGetString(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? "" : Convert.ToString(pReader.GetValue(pOrdinal));
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? 0 : Convert.ToDecimal(pReader.GetValue(pOrdinal));
        }

        public Guid SQLGetGuid(DbDataReader pReader, int pOrdinal)
        {
            if (pReader.IsDBNull(pOrdinal))
            {
                return Guid.Empty;
            }
            object lValue = pReader.GetValue(pOrdinal);
            if (lValue is Guid)
            {
                return (Guid)lValue;
            }
            // Accepts a native Guid, a 16-byte array, or any value whose text parses as a Guid.
            // Any other text throws FormatException.
            return lValue is byte[] ? new Guid((byte[])lValue) : new Guid(lValue.ToString());
        }

        public bool SQLGetBoolean(DbDataReader pReader, int pOrdinal)
        {
            // NULL reads as false.
            return !pReader.IsDBNull(pOrdinal) && Convert.ToBoolean(pReader.GetValue(pOrdinal));
        }

        public DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal)
        {
            // NULL gives SQL Server's smallest datetime rather than DateTime.MinValue, so the
            // value still fits a datetime column.
            return pReader.IsDBNull(pOrdinal) ? SqlDateTime.MinValue.Value : Convert.ToDateTime(pReader.GetValue(pOrdinal));
        }

        public void Dispose()
        {
            // The command is null if CreateCommand was never called.
            if (mCommand != null)
            {
                mCommand.Dispose();
            }
            mConnection.Dispose();
        }
    }
}
