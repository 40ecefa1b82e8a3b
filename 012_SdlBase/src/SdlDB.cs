using System;
using SBase;
using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;

namespace SdlBase
{
	/// <summary>The client layer's access to the Lordalia server; here the server's side runs in process, on the database.</summary>
	public class SdlDB
	{
		public enum LogType
		{
			Error
		}

		/// <summary>Whether the client layer has been set up.</summary>
		public static bool Active { get; set; }

		public static DBServer DBServer { get; private set; }

		/// <summary>Sets up the client layer for the given program.</summary>
		public SdlDB(ShAppTypes pAppType)
		{
			DBServer = new DBServer();
		}

		/// <summary>Writes the exception to the log (SBase.Utils' log file).</summary>
		public static void WriteLog(Exception pException, LogType pLogType)
		{
			Utils.WriteLog(pException, (Utils.LogType)Enum.Parse(typeof(Utils.LogType), pLogType.ToString()));
		}
	}
}

namespace SdlBase.LordaliaWCF
{
	/// <summary>The server's side of the client layer, in process, on the database.</summary>
	public class DBServer
	{
		/// <summary>Drops the server's cached lists; they are read again from the database when next asked for.</summary>
		public void ResetCache()
		{
			BelraBex.GarletorCache.ResetAll();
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
