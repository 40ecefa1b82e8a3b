using System;
using System.Configuration;

namespace SdlBase
{
	/// <summary>The cache under the name the client programs use.</summary>
	public class SdlCache : BelraBex.GarletorCache
	{
		/// <summary>The venue that the config's VenueID setting names (read from the config alone, so a program without a database has it too).</summary>
		public static int ActiveVenueID
		{
			get { return Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]); }
		}
	}
}
