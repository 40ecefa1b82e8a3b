using System.Windows.Forms;
using Microsoft.Win32;

namespace SulUtils
{
#pragma warning disable 0169
	public enum SelectedTab
	{
		General	= 1,
		Reservations = 2,
		FrontDesk = 3,
		Accounting = 4,
		Admin = 5,
		View = 6,
		Stock = 7
	}
#pragma warning restore 0169

	



}
