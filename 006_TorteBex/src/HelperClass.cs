using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace TorteBex
{
	/// <summary>Runs the reports' SELECTs on the database.</summary>
	public static class HelperClass
	{
		/// <summary>Runs a SELECT on the database of the named connection string ("" for the default one).</summary>
		public static DataSet GetDataSet1(string pSql, string pConnection)
		{
			return GetDataSet2(pSql, new List<Structs.DBParam>(), pConnection);
		}

		/// <summary>Runs a SELECT with its parameters.</summary>
		public static DataSet GetDataSet2(string pSql, IEnumerable<Structs.DBParam> pParams, string pConnection = "")
		{
			using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(pConnection))
			{
				lDb.CreateCommand(pSql);
				foreach (Structs.DBParam lParam in pParams)
				{
					lDb.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
				}
				return lDb.GetDataSet();
			}
		}

		public static DataTable GetDataSetTable(DataSet pDataSet)
		{
			return pDataSet.Tables[0];
		}
	}

	/// <summary>A statement's parameter under the name the refunds report uses.</summary>
	public class DBParam : Structs.DBParam
	{
	}
}

namespace TorteBex.Structs
{
	/// <summary>A parameter of a statement: its name, type and value.</summary>
	public class DBParam
	{
		public string Name { get; set; }
		public DbType DBType { get; set; }
		public object Value { get; set; }
	}
}
