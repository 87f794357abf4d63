/*
 * Holds a setting header without pro_id or setting_name and serves as the master part of
 * ItemBuSttingInfoDTO. Each property passes its private field through unchanged.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
	public class ItemBuSttingMaster
	{
		private string settingNo;

		private string describe;

		private string proType;

		private string flagValue;

		private DateTime? creationTime;

		public string setting_no
		{
			get
			{
				return settingNo;
			}
			set
			{
				settingNo = value;
			}
		}

		public string describl
		{
			get
			{
				return describe;
			}
			set
			{
				describe = value;
			}
		}

		public string pro_type
		{
			get
			{
				return proType;
			}
			set
			{
				proType = value;
			}
		}

		/// <summary>
		/// The flag property is backed by flagValue, and describl by describe.
		/// </summary>
		public string flag
		{
			get
			{
				return flagValue;
			}
			set
			{
				flagValue = value;
			}
		}

		/// <summary>
		/// creationtime is nullable, so a record without a time keeps null instead of
		/// DateTime.MinValue.
		/// </summary>
		public DateTime? creationtime
		{
			get
			{
				return creationTime;
			}
			set
			{
				creationTime = value;
			}
		}
	}
}
