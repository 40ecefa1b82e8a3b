/*
 * Lists seven tabs, each with a fixed number from one to seven.
 */
namespace SulUtils
{
	public enum SelectedTab
	{
		/// <summary>
		/// Numbering starts at one, so the default value zero names no tab.
		/// </summary>
		General	= 1,
		Reservations = 2,
		FrontDesk = 3,
		Accounting = 4,
		Admin = 5,
		View = 6,
		Stock = 7
	}
}
