/*
 * Contract of a database handler: build one command, add parameters, run it, and convert reader
 * columns with DBNull mapped to defaults. Disposing it releases the connection.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    public interface IDatabase : IDisposable
    {
        /// <summary>
        /// Each call replaces the previous command, and the second overload enlists the new command
        /// in pTransaction.
        /// </summary>
        void CreateCommand(string pSql);
        void CreateCommand(string pSql, DbTransaction pTransaction);
        void AddParameter(string pName, DbType pType, object pValue);
        void SetCommandTimeout(int pSeconds);
        DbDataReader ExecuteReader();
        int ExecuteNonQuery();
        DataSet GetDataSet();

        /// <summary>
        /// Each reads column pOrdinal of the reader's current row and returns a type default when
        /// it is NULL.
        /// </summary>
        int SQLGetId(DbDataReader pReader, int pOrdinal);
        string SQLGetString(DbDataReader pReader, int pOrdinal);
        decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal);
        Guid SQLGetGuid(DbDataReader pReader, int pOrdinal);
        bool SQLGetBoolean(DbDataReader pReader, int pOrdinal);
        DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal);
    }
}
