/*
 * Carries one item line (number, name, price) through pass-through properties. item_price is
 * nullable, so a missing price stays null rather than becoming 0.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
	public class ItemBuSttingDetail
	{
		private string itemNo;

		private string itemName;

		private decimal? itemPrice;

		public string item_no
		{
			get
			{
				return itemNo;
			}
			set
			{
				itemNo = value;
			}
		}

		public string item_name
		{
			get
			{
				return itemName;
			}
			set
			{
				itemName = value;
			}
		}

		public decimal? item_price
		{
			get
			{
				return itemPrice;
			}
			set
			{
				itemPrice = value;
			}
		}
	}
}
