// Stand-in for SQL Server: an ADO.NET provider (factory, connection, command, data adapter) that hands each
// statement to SQLite (Mono.Data.Sqlite) after rewriting its T-SQL (TSqlTranslator). Registered in a config
// file's <system.data><DbProviderFactories>; a database file that does not exist is created from the schema.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Only connections and data adapters are created here. CreateCommand and the factory's other
    /// methods keep DbProviderFactory's defaults, which return null, while SqlClientFactory returns
    /// SqlClient objects.
    /// </summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }
    }

    public class SqlServerDataAdapter : DbDataAdapter
    {
    }

    public class SqlServerConnection : DbConnection
    {
        private readonly SqliteConnection mInner = new SqliteConnection();
        private string mConnectionString = "";
        private string mFile = "";

        internal SqliteConnection Inner
        {
            get { return mInner; }
        }

        public override string ConnectionString
        {
            get { return mConnectionString; }
            set { mConnectionString = value ?? ""; }
        }

        public override string Database
        {
            get { return mFile; }
        }

        public override string DataSource
        {
            get { return mFile; }
        }

        public override string ServerVersion
        {
            get { return mInner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return mInner.State; }
        }

        /// <summary>
        /// SqlConnection.Open fails when the database does not exist. Here the file and its folder
        /// are created and schema.sql is run instead, and Database and DataSource then return the
        /// file path rather than a database and server name.
        /// </summary>
        public override void Open()
        {
            DbConnectionStringBuilder lBuilder = new DbConnectionStringBuilder();
            lBuilder.ConnectionString = mConnectionString;
            mFile = expandPath(Convert.ToString(lBuilder["Data Source"]));
            bool lIsNew = !File.Exists(mFile);
            if (lIsNew)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                SqliteConnection.CreateFile(mFile);
            }
            mInner.ConnectionString = "Data Source=" + mFile + ";Version=3;";
            mInner.Open();
            if (lIsNew)
            {
                using (SqliteCommand lCommand = mInner.CreateCommand())
                {
                    lCommand.CommandText = TSqlTranslator.Translate(File.ReadAllText(expandPath("schema.sql")));
                    lCommand.ExecuteNonQuery();
                }
            }
        }

        public override void Close()
        {
            mInner.Close();
        }

        public override void ChangeDatabase(string pDatabaseName)
        {
            // SqlConnection.ChangeDatabase switches to another database; here the call always
            // throws.
            throw new NotSupportedException("The SQL Server stand-in has one database per connection string");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel pIsolationLevel)
        {
            return mInner.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            SqlServerCommand lCommand = new SqlServerCommand();
            lCommand.Connection = this;
            return lCommand;
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                mInner.Dispose();
            }
            base.Dispose(pDisposing);
        }

        private static string expandPath(string pPath)
        {
            string lDataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
            string lPath = pPath.Replace("|DataDirectory|", string.IsNullOrEmpty(lDataDirectory) ? AppDomain.CurrentDomain.BaseDirectory : lDataDirectory + Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lPath));
        }
    }

    public class SqlServerCommand : DbCommand
    {
        private readonly SqliteCommand mInner = new SqliteCommand();
        private SqlServerConnection mConnection;
        private DbTransaction mTransaction;

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return mInner.CommandTimeout; }
            // SqlCommand treats 0 as no time limit and throws on a negative value, but here any
            // value of 0 or below becomes 30.
            set { mInner.CommandTimeout = value > 0 ? value : 30; }
        }

        public override CommandType CommandType { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override bool DesignTimeVisible { get; set; }

        protected override DbConnection DbConnection
        {
            get { return mConnection; }
            set
            {
                mConnection = (SqlServerConnection)value;
                mInner.Connection = mConnection == null ? null : mConnection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return mInner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return mTransaction; }
            set
            {
                mTransaction = value;
                mInner.Transaction = (SqliteTransaction)value;
            }
        }

        public override void Cancel()
        {
            mInner.Cancel();
        }

        /// <summary>
        /// This does nothing, unlike SqlCommand.Prepare, which prepares the statement on the
        /// server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return mInner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior pBehavior)
        {
            mInner.CommandText = TSqlTranslator.Translate(CommandText);
            return mInner.ExecuteReader(pBehavior);
        }

        public override int ExecuteNonQuery()
        {
            mInner.CommandText = TSqlTranslator.Translate(CommandText);
            return mInner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            mInner.CommandText = TSqlTranslator.Translate(CommandText);
            return mInner.ExecuteScalar();
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                mInner.Dispose();
            }
            base.Dispose(pDisposing);
        }
    }
}
