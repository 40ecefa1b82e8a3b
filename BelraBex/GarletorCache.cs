/*
 * Keeps process-wide static caches of venue settings, interface settings, active titles, payment
 * types, users, products and taxes. Each cache is loaded from the database on its first read and
 * reused until ResetAll sets its backing field back to null. GetDataSet and GetDataTable are the
 * query path for these caches and for the other loader classes, which pass their SQL through them
 * and read the first table. Reading Interfaces loads ActiveVenue first to get the venue ID.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    public partial class GarletorCache
    {
        /// <summary>
        /// A null field means not loaded yet. Each getter tests for null and fills the field once,
        /// and ResetAll returns it to null to force a fresh query.
        /// </summary>
        private static SdlVenueInfo mActiveVenue;
        private static SdlInterfaces mInterfaces;
        private static SdlLookup mLuLookupTitlesActive;
        private static List<SdlPaymentType> mPaymentTypes;
        private static List<SdlUser> mUsers;
        private static List<SdlProduct> mProducts;
        private static List<TaxInfo> mTaxes;

        public static SdlVenueInfo ActiveVenue
        {
            get
            {
                if (mActiveVenue == null)
                {
                    // The venue ID comes from the VenueID app setting. Convert.ToInt32 turns a
                    // missing setting into 0, which is then passed to SdlVenueInfo.Load.
                    mActiveVenue = SdlVenueInfo.Load(Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]));
                }
                return mActiveVenue;
            }
        }

        public static SdlInterfaces Interfaces
        {
            get
            {
                if (mInterfaces == null)
                {
                    mInterfaces = new SdlInterfaces();
                    // Reading ActiveVenue here loads the venue first if needed, so the interface
                    // settings are those of the configured venue.
                    mInterfaces.Load(ActiveVenue.VenueID);
                }
                return mInterfaces;
            }
            set
            {
                // Assigning null makes the next read reload from the database. Assigning an object
                // replaces the cache until ResetAll.
                mInterfaces = value;
            }
        }

        public static SdlLookup LuLookupTitlesActive
        {
            get
            {
                if (mLuLookupTitlesActive == null)
                {
                    mLuLookupTitlesActive = new SdlLookup();
                    // Only active titles are read, sorted by name, and copied into the lookup list
                    // as ID and name pairs.
                    foreach (DataRow lRow in GetDataTable(GetDataSet("SELECT TitleID, Name FROM SdlLookupTitles WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY Name")).Rows)
                    {
                        mLuLookupTitlesActive.list.Add(new SdlLookupElement { ID = Utils.SQLObjectGetId(lRow[0]), name = Utils.SQLObjectGetString(lRow[1]) });
                    }
                }
                return mLuLookupTitlesActive;
            }
        }

        public static List<SdlPaymentType> PaymentTypes
        {
            get { return cachedList(ref mPaymentTypes, "SELECT PaymentTypeID, Name, IsActive FROM SdlPaymentTypes WITH (NOLOCK) ORDER BY PaymentTypeID", R => new SdlPaymentType { PaymentTypeID = Utils.SQLObjectGetId(R[0]), Name = Utils.SQLObjectGetString(R[1]), IsActive = SQLObjectGetBoolean(R[2]) }); }
        }

        public static List<SdlUser> Users
        {
            // FullName joins first and last name with a space and then trims, so a user with only
            // the first name Ann gets Ann with no trailing space.
            get { return cachedList(ref mUsers, "SELECT UserID, Firstname, Lastname, FloatControl FROM SdUsers WITH (NOLOCK) ORDER BY UserID", R => new SdlUser { UserID = Utils.SQLObjectGetId(R[0]), FullName = (Utils.SQLObjectGetString(R[1]) + " " + Utils.SQLObjectGetString(R[2])).Trim(), FloatControl = SQLObjectGetBoolean(R[3]) }); }
        }

        public static List<SdlProduct> Products
        {
            get { return cachedList(ref mProducts, "SELECT ProductID, Name, Description FROM SdlProducts WITH (NOLOCK) ORDER BY ProductID", R => new SdlProduct { ProductID = Utils.SQLObjectGetId(R[0]), Name = Utils.SQLObjectGetString(R[1]), Description = Utils.SQLObjectGetString(R[2]) }); }
        }

        private static List<TaxInfo> taxes
        {
            get { return cachedList(ref mTaxes, "SELECT TaxID, Name, Percentage FROM SdlTaxes WITH (NOLOCK) ORDER BY TaxID", R => new TaxInfo { mID = Utils.SQLObjectGetId(R[0]), mName = Utils.SQLObjectGetString(R[1]), mPercentage = Utils.SQLObjectGetDecimal(R[2]) }); }
        }

        /// <summary>
        /// Through ref, the built list is stored straight into the caller's static field. The query
        /// runs only while that field is null. A query with no rows still yields an empty, non-null
        /// list, so it is not queried again until ResetAll.
        /// </summary>
        private static List<T> cachedList<T>(ref List<T> pList, string pSql, Func<DataRow, T> pRead)
        {
            if (pList == null)
            {
                pList = GetDataTable(GetDataSet(pSql)).Rows.Cast<DataRow>().Select(pRead).ToList();
            }
            return pList;
        }

        /// <summary>
        /// Nulls each cache field and calls resetAccounting, so the next read of each cached
        /// property queries the database again.
        /// </summary>
        public static void ResetAll()
        {
            mActiveVenue = null;
            mInterfaces = null;
            mLuLookupTitlesActive = null;
            mPaymentTypes = null;
            mUsers = null;
            mProducts = null;
            mTaxes = null;
            mAccounts = null;
            mAppSecurities = null;
            mLuLookupPOSRevenueIDs = null;
            resetAccounting();
        }

        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            // Returns null when no tax with that ID is in the cached list.
            return taxes.FirstOrDefault(T => T.mID == pTaxID);
        }

        public static int GetDefaultTaxID()
        {
            return ActiveVenue.DefaultTaxID;
        }

        public static string GetDefaultTaxName()
        {
            return GetTaxInfo(GetDefaultTaxID()).mName ?? "";
        }

        public static DataSet GetDataSet(string pSql)
        {
            // Each call opens its own database handler, and the using block disposes it once the
            // data set has been returned.
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSql);
                return lDb.GetDataSet();
            }
        }

        public static DataTable GetDataTable(DataSet pDataSet)
        {
            // Only the first table of the set is used, so the set must hold at least one table.
            return pDataSet.Tables[0];
        }

        public static decimal TruncateDecimals(decimal pValue, int pDecimals)
        {
            // Scales up, drops the fraction toward zero, then scales back. 12.3456 with 2 decimals
            // gives 1234.56, truncated to 1234, then 12.34. Likewise -12.3456 gives -12.34, not
            // -12.35.
            decimal lFactor = (decimal)Math.Pow(10, pDecimals);
            return Math.Truncate(pValue * lFactor) / lFactor;
        }

        public static SdlUser GetUserFromUserID(int pUserID)
        {
            return Users.FirstOrDefault(U => U.UserID == pUserID);
        }

        public static string UserDisplayName(int pUserID)
        {
            SdlUser lUser = GetUserFromUserID(pUserID);
            // An unknown user ID yields an empty string instead of null.
            return lUser == null ? "" : lUser.FullName;
        }

        public static bool IsZero(decimal pValue)
        {
            // Math.Round uses its default round-to-even rule at two places. 0.004 and 0.005 both
            // round to 0.00 and count as zero, while 0.006 rounds to 0.01 and does not.
            return Math.Round(pValue, 2) == 0;
        }

        public static Image ResizeImage(Image pImage, int pWidth, int pHeight)
        {
            // Scales to exactly the given size without keeping the aspect ratio. The caller gets a
            // new Bitmap to dispose.
            return new Bitmap(pImage, pWidth, pHeight);
        }

        public static string GetCountryString(int pCountryID)
        {
            DataTable lTable = GetDataTable(GetDataSet("SELECT Name FROM SdlCountries WITH (NOLOCK) WHERE CountryID=" + pCountryID.ToString()));
            return lTable.Rows.Count > 0 ? Utils.SQLObjectGetString(lTable.Rows[0][0]) : "";
        }

        public static bool IsLordaliaDevelopmentPC()
        {
            bool lIsDevelopmentPC;
            // True only when the setting parses as a boolean true, such as true in any letter
            // case. A missing setting or a value like 1 gives false.
            return bool.TryParse(ConfigurationManager.AppSettings["LordaliaDevelopmentPC"], out lIsDevelopmentPC) && lIsDevelopmentPC;
        }

        internal static bool SQLObjectGetBoolean(object pValue)
        {
            // Null and DBNull both read as false; any other value goes through Convert.ToBoolean.
            return !(pValue == null || pValue is DBNull) && Convert.ToBoolean(pValue);
        }

        internal static int ExecuteNonQuery(string pSql)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSql);
                return lDb.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// An empty subclass. Inherited static members are reached through it too, so SdlCache and
    /// GarletorCache share one set of cache fields.
    /// </summary>
    public class SdlCache : GarletorCache
    {
    }

    public class SdlUser
    {
        public int UserID { get; set; }
        public string FullName { get; set; }
        public bool FloatControl { get; set; }
    }

    public class SdlProduct
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class SdlLookup
    {
        public List<SdlLookupElement> list = new List<SdlLookupElement>();
    }

    public class SdlLookupElement
    {
        public int ID { get; set; }
        public string name { get; set; }
    }

    public class SdlInterfaces
    {
        public int ESDDeviceID { get; set; }
        public string ThirdPartyServer { get; set; }
        public int KeyCardProvider { get; set; }
        public string KeyCardHostName { get; set; }
        public int KeyCardPortNumber { get; set; }
        public string KeyCardLicenseCode { get; set; }
        public string KeyCardApplicationName { get; set; }
        public string KeyCardUserGroup { get; set; }
        public string KeyCardUserType { get; set; }
        public int KeyCardDeviceID { get; set; }
        public bool KeyCardTrackOnly { get; set; }
        public bool AllowDuplicateKeyCards { get; set; }
        public bool PreventNonZeroCutCard { get; set; }

        public bool Load(int pVenueID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT ESDDeviceID, ThirdPartyServer, KeyCardProvider, KeyCardHostName, KeyCardPortNumber, KeyCardLicenseCode, KeyCardApplicationName, " +
                "KeyCardUserGroup, KeyCardUserType, KeyCardDeviceID, KeyCardTrackOnly, AllowDuplicateKeyCards, PreventNonZeroCutCard FROM SdlInterfaces WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString()));
            // When the venue has no row, a blank row from NewRow is read instead, so every
            // property is still assigned. Its cells are DBNull unless a default is set, which
            // makes the three boolean flags false.
            DataRow lRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
            ESDDeviceID = Utils.SQLObjectGetId(lRow[0]);
            ThirdPartyServer = Utils.SQLObjectGetString(lRow[1]);
            KeyCardProvider = Utils.SQLObjectGetId(lRow[2]);
            KeyCardHostName = Utils.SQLObjectGetString(lRow[3]);
            KeyCardPortNumber = Utils.SQLObjectGetId(lRow[4]);
            KeyCardLicenseCode = Utils.SQLObjectGetString(lRow[5]);
            KeyCardApplicationName = Utils.SQLObjectGetString(lRow[6]);
            KeyCardUserGroup = Utils.SQLObjectGetString(lRow[7]);
            KeyCardUserType = Utils.SQLObjectGetString(lRow[8]);
            KeyCardDeviceID = Utils.SQLObjectGetId(lRow[9]);
            KeyCardTrackOnly = GarletorCache.SQLObjectGetBoolean(lRow[10]);
            AllowDuplicateKeyCards = GarletorCache.SQLObjectGetBoolean(lRow[11]);
            PreventNonZeroCutCard = GarletorCache.SQLObjectGetBoolean(lRow[12]);
            // The return value only says whether a stored row was found; the properties are filled
            // either way.
            return lTable.Rows.Count > 0;
        }
    }
}
