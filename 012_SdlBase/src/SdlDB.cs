using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;

namespace SdlBase
{
	/// <summary>The client layer's access to the Lordalia server; here the server's side runs in process, on the database.</summary>
	public class SdlDB
	{
		/// <summary>Whether the client layer has been set up.</summary>
		public static bool Active { get; set; }

		public static DBServer DBServer { get; private set; }

		/// <summary>Sets up the client layer for the given program.</summary>
		public SdlDB(ShAppTypes pAppType)
		{
			DBServer = new DBServer();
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
