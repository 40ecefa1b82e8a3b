/*
 * Reads the detail lines of one purchase order through SdlCache into PurchaseOrderDetailsStruct
 * objects, turning NULL columns into defaults.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlBase;
using SdlBase.SemperWCF.Structs;

namespace DorraVan
{
    public partial class BookmarkClass
    {
        private List<PurchaseOrderDetailsStruct> getProductsList(string pOrderNo)
        {
            // The order number is embedded with its single quotes doubled, and the lines come back
            // sorted by DetailID.
            string lSql = "SELECT ProductID, UnitsOrdered, PriceIncl, ExcludeTax, Remarks FROM SdlPurchaseOrderDetails WITH (NOLOCK) WHERE OrderNumber='" + pOrderNo.Replace("'", "''") + "' ORDER BY DetailID";
            return SdlCache.GetDataTable(SdlCache.GetDataSet(lSql)).Rows.Cast<DataRow>().Select(R => new PurchaseOrderDetailsStruct
            {
                ProductID = Utils.SQLObjectGetId(R[0]),
                UnitsOrdered = Utils.SQLObjectGetDecimal(R[1]),
                PriceIncl = Utils.SQLObjectGetDecimal(R[2]),
                ExcludeTax = !(R[3] is System.DBNull) && System.Convert.ToBoolean(R[3]),
                Remarks = Utils.SQLObjectGetString(R[4])
            }).ToList();
        }
    }
}

// BookmarkClass names these namespaces of the server's API but uses nothing from them.
namespace SdlBase.SemperWCF.SupTrans
{
}

namespace SdlBase.SemperWCF.SdhTransaction
{
}

namespace SdlBase.SemperWCF.SdsTransactions
{
}
