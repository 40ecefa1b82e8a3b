using System;
using System.Collections.Generic;
using System.IO;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using Newtonsoft.Json;

namespace BelraBexExample
{
	/// <summary>Totals an export's transactions (a JSON file) into its summary lines and posts them to the accounting system at the
	/// config's AccountingURL.</summary>
	public static class Program
	{
		public static int Main(string[] pArgs)
		{
			if (pArgs.Length < 2)
			{
				Console.WriteLine("usage: BelraBexExample.exe EXPORT.json EXPORTID [CloseAndPost|MonthEnd|DayEnd]");
				return 1;
			}
			AccountingExportStruct lExport = JsonConvert.DeserializeObject<AccountingExportStruct>(File.ReadAllText(pArgs[0]));
			ReportAccountingType lType = pArgs.Length > 2 ? (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pArgs[2]) : ReportAccountingType.CloseAndPost;
			int lExportID = int.Parse(pArgs[1]);

			List<AccountingLineItem> lLines = GarletorAccountingExports.DoSummaryTotals(lExport, lType, lExportID);
			Console.WriteLine("Summary lines:\n" + JsonConvert.SerializeObject(lLines, Formatting.Indented));

			AccountingPostData lData = new AccountingPostData { ExportID = lExportID, ExportDate = lExport.Balances.CloseDate.Date, ReportAccountingType = lType, LineItems = lLines };
			string lJson = "";
			string lMessage;
			bool lDone = SdlAccountingExports.PostToSummary(lData, ref lJson, out lMessage);
			Console.WriteLine("Posted:\n" + lJson);
			Console.WriteLine(lDone ? "Export " + lExportID + " posted" : "Export " + lExportID + " not posted: " + lMessage);
			return lDone ? 0 : 1;
		}
	}
}
