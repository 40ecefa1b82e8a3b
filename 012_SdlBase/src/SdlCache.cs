using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlBase
{
    /// <summary>The cache under the name the client programs use.</summary>
    public class SdlCache : BelraBex.GarletorCache
    {
        /// <summary>An item of a combo box: shown by its description.</summary>
        public struct ComboStruct
        {
            public int mID;
            public string mDesc;

            public override string ToString()
            {
                return mDesc;
            }
        }

        /// <summary>The venue that the config's VenueID setting names (read from the config alone, so a program without a database has it too).</summary>
        public static int ActiveVenueID
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]); }
        }

        public static string ActiveVenueCurrencySymbol
        {
            get { return ActiveVenue.CurrencySymbol; }
        }

        /// <summary>The product's name, "" for an unknown one.</summary>
        public static string GetProductName(int pProductID)
        {
            BelraBex.SdlProduct lProduct = Products.FirstOrDefault(P => P.ProductID == pProductID);
            return lProduct == null ? "" : lProduct.Name;
        }

        /// <summary>The product's description, "" for an unknown one.</summary>
        public static string GetProductDescription(int pProductID)
        {
            BelraBex.SdlProduct lProduct = Products.FirstOrDefault(P => P.ProductID == pProductID);
            return lProduct == null ? "" : lProduct.Description;
        }

        /// <summary>How many characters the column takes: its declared length, or the digits of a whole-number column.</summary>
        public static int UIColumnLength(string pTable, string pColumn)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT TOP 0 " + pColumn + " FROM " + pTable);
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    DataRow lColumn = lRdr.GetSchemaTable().Rows[0];
                    Type lType = (Type)lColumn["DataType"];
                    if (lType == typeof(int) || lType == typeof(long) || lType == typeof(short) || lType == typeof(byte))
                    {
                        return lType == typeof(long) ? 19 : lType == typeof(int) ? 10 : lType == typeof(short) ? 5 : 3;
                    }
                    return Convert.ToInt32(lColumn["ColumnSize"]);
                }
            }
        }
    }
}
