/*
 * Extends GarletorCache with venue and product lookups and a column-width query. The active venue
 * ID comes from appSettings, while the currency symbol and products are read from the inherited
 * ActiveVenue and Products. UIColumnLength asks the database for a column's schema on its own
 * connection. ComboStruct pairs an ID with a description for list controls.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlBase
{
    public class SdlCache : BelraBex.GarletorCache
    {
        public struct ComboStruct
        {
            public int mID;
            public string mDesc;

            /// <summary>
            /// Returning mDesc lets a ComboBox or ListBox show the description while the item keeps
            /// its ID.
            /// </summary>
            public override string ToString()
            {
                return mDesc;
            }
        }

        // read from the config alone, so that a program without a database has it too
        public static int ActiveVenueID
        {
            // A missing VenueID converts to 0, and a value that is not a whole number throws
            // FormatException.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]); }
        }

        public static string ActiveVenueCurrencySymbol
        {
            get { return ActiveVenue.CurrencySymbol; }
        }

        public static string GetProductName(int pProductID)
        {
            // A linear search over Products. An unknown ID gives an empty string, not null.
            BelraBex.SdlProduct lProduct = Products.FirstOrDefault(P => P.ProductID == pProductID);
            return lProduct == null ? "" : lProduct.Name;
        }

        public static string GetProductDescription(int pProductID)
        {
            BelraBex.SdlProduct lProduct = Products.FirstOrDefault(P => P.ProductID == pProductID);
            return lProduct == null ? "" : lProduct.Description;
        }

        public static int UIColumnLength(string pTable, string pColumn)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // TOP 0 returns no rows but still brings the schema. Both names go into the SQL
                // unquoted.
                lDb.CreateCommand("SELECT TOP 0 " + pColumn + " FROM " + pTable);
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    DataRow lColumn = lRdr.GetSchemaTable().Rows[0];
                    Type lType = (Type)lColumn["DataType"];
                    if (lType == typeof(int) || lType == typeof(long) || lType == typeof(short) || lType == typeof(byte))
                    {
                        // Integer columns return the digit count of their largest value: int gives
                        // 10 for 2147483647 and tinyint gives 3 for 255. Other types return the
                        // schema's ColumnSize, such as 50 for nvarchar(50).
                        return lType == typeof(long) ? 19 : lType == typeof(int) ? 10 : lType == typeof(short) ? 5 : 3;
                    }
                    return Convert.ToInt32(lColumn["ColumnSize"]);
                }
            }
        }
    }
}
