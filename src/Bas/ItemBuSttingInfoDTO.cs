/*
 * Bundles one ItemBuSttingMaster with a list of ItemBuSttingDetail lines under BaseItemDTO.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
	public class ItemBuSttingInfoDTO : BaseItemDTO
	{
		private List<ItemBuSttingDetail> itemSettingDetail;

		private ItemBuSttingMaster itemSttingMaster;

		/// <summary>
		/// No list is created here, so ItemSettingDetail is null until assigned, and callers must
		/// check it before iterating.
		/// </summary>
		public List<ItemBuSttingDetail> ItemSettingDetail
		{
			get
			{
				return itemSettingDetail;
			}
			set
			{
				itemSettingDetail = value;
			}
		}

		public ItemBuSttingMaster ItemSttingMaster
		{
			get
			{
				return itemSttingMaster;
			}
			set
			{
				itemSttingMaster = value;
			}
		}
	}
}
