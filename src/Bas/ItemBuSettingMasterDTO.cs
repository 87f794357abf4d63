/*
 * Holds one setting header record for report use. It has seven get/set properties, and each reads
 * and writes its own private field with no checks or conversion, so any value, including null
 * strings, passes through unchanged.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
	public class ItemBuSettingMasterDTO : BaseReportDTO
	{
		private int proId;

		private string settingNo;

		private string describe;

		private string proType;

		private string flagValue;

		private string settingName;

		private DateTime? creationTime;

		/// <summary>
		/// pro_id is a non-nullable int, so a value that was never set reads as 0.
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

		/// <summary>
		/// The describl property reads and writes the describe field, so callers bind by the
		/// property name, not the field name.
		/// </summary>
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

		public string setting_name
		{
			get
			{
				return settingName;
			}
			set
			{
				settingName = value;
			}
		}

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
