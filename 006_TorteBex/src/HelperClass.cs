using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlBase;

namespace TorteBex
{
    /// <summary>Runs the reports' SELECTs on the database, through the client layer's server.</summary>
    public static class HelperClass
    {
        /// <summary>Runs a SELECT on the database of the named connection string ("" for the default one).</summary>
        public static DataSet GetDataSet1(string pSql, string pConnection)
        {
            return SdlDB.DBServer.GetDataSet1(pSql, pConnection);
        }

        /// <summary>Runs a SELECT with its parameters.</summary>
        public static DataSet GetDataSet2(string pSql, IEnumerable<Structs.DBParam> pParams, string pConnection = "")
        {
            return SdlDB.DBServer.GetDataSet2(pSql, pParams.Cast<SdlBase.SemperWCF.Structs.DBParam>().ToList(), pConnection);
        }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return SdlDB.GetDataSetTable(pDataSet);
        }
    }

    /// <summary>A statement's parameter under the name the refunds report uses.</summary>
    public class DBParam : Structs.DBParam
    {
    }
}

namespace TorteBex.Structs
{
    /// <summary>A statement's parameter under the name the uninvoiced report uses.</summary>
    public class DBParam : SdlBase.SemperWCF.Structs.DBParam
    {
    }
}
