/*
 * Extends the item line with pro_id, item_subno and unit_no on top of BaseEntityDTO. Every
 * property simply stores and returns its private field with no validation.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
	public class ItemBuSttingDetailDTO : BaseEntityDTO
	{
		private int proId;

		private string itemNo;

		private string itemName;

		private decimal? itemPrice;

		private string itemSubno;

		private string unitNo;

		/// <summary>
		/// pro_id is a non-nullable int, so an unset value reads as 0, while item_price below can
		/// remain null.
		/// </summary>
		public int pro_id
		{
			get
			{
				return proId;
			}
			set
			{
				proId = value;
			}
		}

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

		public string item_subno
		{
			get
			{
				return itemSubno;
			}
			set
			{
				itemSubno = value;
			}
		}

		public string unit_no
		{
			get
			{
				return unitNo;
			}
			set
			{
				unitNo = value;
			}
		}
	}
}
