/*
 * Static database helpers plus a DBServer class that runs queries and saves venue interface
 * settings on the default connection. The value converters forward to Utils and DatabaseHandler,
 * and logging maps this class's LogType onto Utils.LogType by name. A single DBServer is created
 * on demand and shared through SdlDB.DBServer. SdlInterfaces and ShAppTypes give the BelraBex
 * interface type and the app type their names in this namespace. GetDataSet2 runs any SQL with
 * typed parameters and returns a disconnected DataSet. SaveInterfaces decides between update and
 * insert by counting the venue's rows first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlBase.LordaliaWCF;
using SdlBase.SemperWCF.Structs;
using SdlBase.LordaliaWCF.Enums;

namespace SdlBase
{
    public class SdlDB
    {
        public enum LogType
        {
            /// <summary>
            /// Each name here must also exist in Utils.LogType, because WriteLog maps by name and
            /// Enum.Parse throws ArgumentException on a missing one.
            /// </summary>
            Error
        }

        public static bool Active { get; set; }

        private static DBServer mDBServer;

        public static DBServer DBServer
        {
            // Created on first read and reused after that.
            get
            {
                if (mDBServer == null)
                {
                    mDBServer = new DBServer();
                }
                return mDBServer;
            }
        }

        public SdlDB(ShAppTypes pAppType)
        {
            // Opens and closes a connection on the default connection string, so a missing config
            // entry or an unreachable server throws here.
            using (DatabaseHandler.GetDatabaseHandler())
            {
            }
        }

        public static string SQLBoolean(bool pValue)
        {
            return DatabaseHandler.SQLBoolean(pValue);
        }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return SdlCache.GetDataTable(pDataSet);
        }

        public static string SQLGetString(object pValue)
        {
            return Utils.SQLObjectGetString(pValue);
        }

        public static DateTime SQLGetDateTime(object pValue)
        {
            return Utils.SQLObjectGetDateTime(pValue);
        }

        public static decimal SQLGetDecimal(object pValue)
        {
            return Utils.SQLObjectGetDecimal(pValue);
        }

        public static int SQLGetId(object pValue)
        {
            return Utils.SQLObjectGetId(pValue);
        }

        public static string GetCurrentIP()
        {
            IPAddress lAddress = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(A => A.AddressFamily == AddressFamily.InterNetwork);
            return (lAddress ?? IPAddress.Loopback).ToString();
        }

        public static void WriteLog(Exception pException, LogType pLogType)
        {
            // For example, SdlDB.LogType.Error becomes Utils.LogType.Error through its name.
            Utils.WriteLog(pException, (Utils.LogType)Enum.Parse(typeof(Utils.LogType), pLogType.ToString()));
        }
    }
}

namespace SdlBase.LordaliaWCF
{
    /// <summary>
    /// Gives BelraBex.SdlInterfaces a name in this namespace without adding anything.
    /// </summary>
    public class SdlInterfaces : BelraBex.SdlInterfaces
    {
    }

    public class DBServer
    {
        public void ResetCache()
        {
            BelraBex.GarletorCache.ResetAll();
        }

        public DataSet GetDataSet1(string pSql)
        {
            // The same as GetDataSet2 with an empty parameter list.
            return GetDataSet2(pSql, new List<DBParam>());
        }

        public DataSet GetDataSet2(string pSql, List<DBParam> pParams)
        {
            // Each call opens its own connection and closes it once the DataSet is filled, so the
            // DataSet is disconnected.
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSql);
                foreach (DBParam lParam in pParams)
                {
                    lDb.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                }
                return lDb.GetDataSet();
            }
        }

        public SdlInterfaces LoadInterfaces()
        {
            SdlInterfaces lInterfaces = new SdlInterfaces();
            // Always loads the venue set in appSettings, not one chosen by the caller.
            lInterfaces.Load(SdlCache.ActiveVenueID);
            return lInterfaces;
        }

        public bool SaveInterfaces(ref SdlInterfaces pInterfaces, int pVenueID, bool pResetCache)
        {
            // Works in two steps on one connection: count the venue's rows, then update them or
            // insert one.
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT COUNT(*) FROM SdlInterfaces WHERE VenueID=" + pVenueID.ToString());
                int lRows = Convert.ToInt32(lDb.GetDataSet().Tables[0].Rows[0][0]);
                // The venue ID goes in as digits, and every setting goes through parameters, so
                // null settings become NULL. The new command disposes the count command.
                lDb.CreateCommand(lRows > 0
                    ? "UPDATE SdlInterfaces SET ThirdPartyServer=@ThirdPartyServer, KeyCardHostName=@KeyCardHostName, KeyCardPortNumber=@KeyCardPortNumber, KeyCardLicenseCode=@KeyCardLicenseCode, " +
                        "KeyCardApplicationName=@KeyCardApplicationName, KeyCardUserGroup=@KeyCardUserGroup, KeyCardUserType=@KeyCardUserType, KeyCardProvider=@KeyCardProvider, " +
                        "AllowDuplicateKeyCards=@AllowDuplicateKeyCards, PreventNonZeroCutCard=@PreventNonZeroCutCard WHERE VenueID=" + pVenueID.ToString()
                    : "INSERT INTO SdlInterfaces (VenueID, ThirdPartyServer, KeyCardHostName, KeyCardPortNumber, KeyCardLicenseCode, KeyCardApplicationName, KeyCardUserGroup, KeyCardUserType, " +
                        "KeyCardProvider, AllowDuplicateKeyCards, PreventNonZeroCutCard) VALUES (" + pVenueID.ToString() + ", @ThirdPartyServer, @KeyCardHostName, @KeyCardPortNumber, @KeyCardLicenseCode, " +
                        "@KeyCardApplicationName, @KeyCardUserGroup, @KeyCardUserType, @KeyCardProvider, @AllowDuplicateKeyCards, @PreventNonZeroCutCard)");
                lDb.AddParameter("@ThirdPartyServer", DbType.String, pInterfaces.ThirdPartyServer);
                lDb.AddParameter("@KeyCardHostName", DbType.String, pInterfaces.KeyCardHostName);
                lDb.AddParameter("@KeyCardPortNumber", DbType.Int32, pInterfaces.KeyCardPortNumber);
                lDb.AddParameter("@KeyCardLicenseCode", DbType.String, pInterfaces.KeyCardLicenseCode);
                lDb.AddParameter("@KeyCardApplicationName", DbType.String, pInterfaces.KeyCardApplicationName);
                lDb.AddParameter("@KeyCardUserGroup", DbType.String, pInterfaces.KeyCardUserGroup);
                lDb.AddParameter("@KeyCardUserType", DbType.String, pInterfaces.KeyCardUserType);
                lDb.AddParameter("@KeyCardProvider", DbType.Int32, pInterfaces.KeyCardProvider);
                lDb.AddParameter("@AllowDuplicateKeyCards", DbType.Boolean, pInterfaces.AllowDuplicateKeyCards);
                lDb.AddParameter("@PreventNonZeroCutCard", DbType.Boolean, pInterfaces.PreventNonZeroCutCard);
                // Returns true when at least one row was written. If the venue has several rows,
                // the update changes all of them.
                return lDb.ExecuteNonQuery() > 0;
            }
        }
    }
}

namespace SdlBase.LordaliaWCF.Enums
{
    public enum ShAppTypes
    {
        WEBHOST
    }
}
