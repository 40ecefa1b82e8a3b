namespace SdlBase.SemperWCF.Structs
{
	/// <summary>A line of a purchase order.</summary>
	public class PurchaseOrderDetailsStruct
	{
		public int ProductID { get; set; }
		public decimal UnitsOrdered { get; set; }
		public decimal PriceIncl { get; set; }
		public bool ExcludeTax { get; set; }
		public string Remarks { get; set; }
	}

	/// <summary>A transaction as a document shows it.</summary>
	public struct sTransDispInfo
	{
		public decimal mAmount;
	}
}
