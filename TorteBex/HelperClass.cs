using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlBase;

namespace TorteBex
{
    public static class HelperClass
    {
        public static DataSet GetDataSet1(string pSql, string pConnection)
        {
            return SdlDB.DBServer.GetDataSet1(pSql);
        }

        public static DataSet GetDataSet2(string pSql, IEnumerable<Structs.DBParam> pParams)
        {
            // Each parameter is cast to the SdlBase DBParam type, which Structs.DBParam derives
            // from, so the cast holds for every element.
            return SdlDB.DBServer.GetDataSet2(pSql, pParams.Cast<SdlBase.SemperWCF.Structs.DBParam>().ToList());
        }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return SdlDB.GetDataSetTable(pDataSet);
        }
    }

    /// <summary>
    /// Derives from Structs.DBParam, so instances can also be passed to GetDataSet2.
    /// </summary>
    public class DBParam : Structs.DBParam
    {
    }
}

namespace TorteBex.Structs
{
    public class DBParam : SdlBase.SemperWCF.Structs.DBParam
    {
    }
}
