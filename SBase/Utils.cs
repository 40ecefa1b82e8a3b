/*
 * Shared helpers: a daily text log file, a config flag check, a row counter on the default
 * connection, and converters that turn a DataRow value into a .NET type, mapping null or DBNull to
 * 0, an empty string or SQL Server's smallest datetime. The WriteLog overloads funnel into the
 * string version, which swallows its own failures.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public static class Utils
    {
        /// <summary>
        /// Each value's name is written into the log line as it stands, so File and FILE show as
        /// two different tags.
        /// </summary>
        public enum LogType
        {
            Normal,
            Error,
            Debug,
            File,
            FILE,
            Host,
            Cache,
            Accounting,
            GarletorHandlerError
        }

        public static void WriteLog(Exception pException)
        {
            // An exception logged without a type is tagged Error, and its full ToString, stack
            // trace included, is written.
            WriteLog(pException, LogType.Error);
        }

        public static void WriteLog(Exception pException, LogType pLogType)
        {
            WriteLog(pException.ToString(), pLogType);
        }

        public static void WriteLog(string pMessage, LogType pLogType)
        {
            try
            {
                // The folder comes from LogFolder in appSettings, or is a Logs folder under the
                // program's base directory when unset. It is created if missing.
                string lFolder = ConfigurationManager.AppSettings["LogFolder"];
                if (string.IsNullOrEmpty(lFolder))
                {
                    lFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                }
                Directory.CreateDirectory(lFolder);
                // One file per day is named by that day's date. Each line holds the time stamp,
                // the type in brackets and the message.
                System.IO.File.AppendAllText(Path.Combine(lFolder, "Lordalia_" + DateTime.Today.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + pLogType.ToString() + "] " + pMessage + Environment.NewLine);
            }
            catch (Exception)
            {
                // a log that cannot be written must not stop the caller
            }
        }

        public static bool IsHostedByLordalia()
        {
            bool lHosted;
            // Only a value bool.TryParse reads as true, in any letter case, counts. A missing or
            // other value means false.
            return bool.TryParse(ConfigurationManager.AppSettings["HostedByLordalia"], out lHosted) && lHosted;
        }

        public static int CountRows(string pTable, string pClause)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // pTable and pClause are pasted into the SQL as they are, so pClause must bring
                // its own WHERE, and an empty clause counts the whole table.
                lDb.CreateCommand("SELECT COUNT(*) FROM " + pTable + " " + pClause);
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    // If no row is read, the count is 0.
                    return lRdr.Read() ? lDb.SQLGetId(lRdr, 0) : 0;
                }
            }
        }

        public static decimal SQLObjectGetDecimal(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDecimal(pValue);
        }

        public static int SQLObjectGetId(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToInt32(pValue);
        }

        public static string SQLObjectGetString(object pValue)
        {
            return isNull(pValue) ? "" : Convert.ToString(pValue);
        }

        public static DateTime SQLObjectGetDateTime(object pValue)
        {
            // NULL gives SQL Server's smallest datetime instead of DateTime.MinValue.
            return isNull(pValue) ? SqlDateTime.MinValue.Value : Convert.ToDateTime(pValue);
        }

        public static double SQLGetDouble(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDouble(pValue);
        }

        private static bool isNull(object pValue)
        {
            // Both a null reference and DBNull count as missing.
            return pValue == null || pValue is DBNull;
        }
    }
}
