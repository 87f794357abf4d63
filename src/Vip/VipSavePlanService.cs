/*
 * Declares data-carrying types for VIP saving plans: a plan header with its approval, stop and
 * operator details, a second class with the same members, and a detail row pairing a saved amount
 * with a sent amount. A plan holds its detail rows in save_amt, which lets a header and its lines
 * move together. The types hold values only and do no checks.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;


namespace EVMETOR.ESHOP5.Application.Vip{
	/// <summary>
	/// Plan header; the dates are nullable so a step not yet taken, such as approval or stop, stays
	/// null instead of a default date.
	/// </summary>
	public class VipSavePlanDTO : BaseEntityDTO
	{
		/// <summary>
		/// Each backing field sits just before the documentation comment of the property that wraps
		/// it.
		/// </summary>
		private string planNo;/// <summary>
		/// 方案编号
		/// </summary>		
		public string plan_no
		{
		    get{ return planNo; }
		    set{ planNo = value;}
		}

		private string planName;/// <summary>
		/// 方案名称
		/// </summary>		
		public string plan_name
		{
		    get{ return planName; }
		    set{ planName = value;}
		}

		/// <summary>
		/// Stored as a string; this class gives its values no meaning.
		/// </summary>
		private string approveFlag;/// <summary>
		/// 审批标志
		/// </summary>		
		public string approve_flag
		{
		    get{ return approveFlag; }
		    set{ approveFlag = value;}
		}

		private System.DateTime? beginDate;/// <summary>
		/// 开始日期
		/// </summary>		
		public System.DateTime? begin_date
		{
		    get{ return beginDate; }
		    set{ beginDate = value;}
		}

		private System.DateTime? endDate;/// <summary>
		/// 结束日期
		/// </summary>		
		public System.DateTime? end_date
		{
		    get{ return endDate; }
		    set{ endDate = value;}
		}

		private string operName;/// <summary>
		/// 处理人
		/// </summary>		
		public string oper_name
		{
		    get{ return operName; }
		    set{ operName = value;}
		}

		private System.DateTime? operDate;/// <summary>
		/// 处理时间
		/// </summary>		
		public System.DateTime? oper_date
		{
		    get{ return operDate; }
		    set{ operDate = value;}
		}

		private string confirmName;/// <summary>
		/// 审批人
		/// </summary>		
		public string confirm_name
		{
		    get{ return confirmName; }
		    set{ confirmName = value;}
		}

		private System.DateTime? confirmDate;/// <summary>
		/// 审批时间
		/// </summary>		
		public System.DateTime? confirm_date
		{
		    get{ return confirmDate; }
		    set{ confirmDate = value;}
		}

		/// <summary>
		/// The stop name and date together record who ended the plan and when.
		/// </summary>
		private string stopName;/// <summary>
		/// 终止人
		/// </summary>		
		public string stop_name
		{
		    get{ return stopName; }
		    set{ stopName = value;}
		}

		private System.DateTime? stopDate;/// <summary>
		/// 终止时间
		/// </summary>		
		public System.DateTime? stop_date
		{
		    get{ return stopDate; }
		    set{ stopDate = value;}
		}

		/// <summary>
		/// vip_type holds the type code and type_name below holds its name, so the two are set
		/// separately.
		/// </summary>
		private string vipType;/// <summary>
		/// 会员类型
		/// </summary>		
		public string vip_type
		{
		    get{ return vipType; }
		    set{ vipType = value;}
		}

		private string branchNo;/// <summary>
		/// 机构
		/// </summary>		
		public string branch_no
		{
		    get{ return branchNo; }
		    set{ branchNo = value;}
		}

		private string memoText;/// <summary>
		/// 备注
		/// </summary>		
		public string memo
		{
		    get{ return memoText; }
		    set{ memoText = value;}
		}

                #region 节假日前储值方案明细档,明细修改时使用
		/// <summary>
		/// Null until assigned, so readers must check before iterating; the name save_amt here
		/// means a list, while in VipSaveAmtDTO it means one decimal.
		/// </summary>
		private List<VipSaveAmtDTO> saveAmtList;
		public List<VipSaveAmtDTO> save_amt
		{
		    get{ return saveAmtList; }
		    set{ saveAmtList = value;}
		}
		#endregion

		private string typeName;/// <summary>
		/// 会员类型名称
		/// </summary>		
		public string type_name
		{
		    get{ return typeName; }
		    set{ typeName = value;}
		}
	}
	
	
	/// <summary>
	/// Same members as VipSavePlanDTO, kept as a separate type; a change to one does not reach the
	/// other.
	/// </summary>
	public class VipSavePlanListDTO : BaseEntityDTO
	{
		private string planNo;/// <summary>
		/// 方案编号
		/// </summary>		
		public string plan_no
		{
		    get{ return planNo; }
		    set{ planNo = value;}
		}
		
		private string planName;/// <summary>
		/// 方案名称
		/// </summary>		
		public string plan_name
		{
		    get{ return planName; }
		    set{ planName = value;}
		}
		
		private string approveFlag;/// <summary>
		/// 审批标志
		/// </summary>		
		public string approve_flag
		{
		    get{ return approveFlag; }
		    set{ approveFlag = value;}
		}
		
		private System.DateTime? beginDate;/// <summary>
		/// 开始日期
		/// </summary>		
		public System.DateTime? begin_date
		{
		    get{ return beginDate; }
		    set{ beginDate = value;}
		}
		
		private System.DateTime? endDate;/// <summary>
		/// 结束日期
		/// </summary>		
		public System.DateTime? end_date
		{
		    get{ return endDate; }
		    set{ endDate = value;}
		}
		
		private string operName;/// <summary>
		/// 处理人
		/// </summary>		
		public string oper_name
		{
		    get{ return operName; }
		    set{ operName = value;}
		}
		
		private System.DateTime? operDate;/// <summary>
		/// 处理时间
		/// </summary>		
		public System.DateTime? oper_date
		{
		    get{ return operDate; }
		    set{ operDate = value;}
		}
		
		private string confirmName;/// <summary>
		/// 审批人
		/// </summary>		
		public string confirm_name
		{
		    get{ return confirmName; }
		    set{ confirmName = value;}
		}
		
		private System.DateTime? confirmDate;/// <summary>
		/// 审批时间
		/// </summary>		
		public System.DateTime? confirm_date
		{
		    get{ return confirmDate; }
		    set{ confirmDate = value;}
		}
		
		private string stopName;/// <summary>
		/// 终止人
		/// </summary>		
		public string stop_name
		{
		    get{ return stopName; }
		    set{ stopName = value;}
		}
		
		private System.DateTime? stopDate;/// <summary>
		/// 终止时间
		/// </summary>		
		public System.DateTime? stop_date
		{
		    get{ return stopDate; }
		    set{ stopDate = value;}
		}
		
		private string vipType;/// <summary>
		/// 会员类型
		/// </summary>		
		public string vip_type
		{
		    get{ return vipType; }
		    set{ vipType = value;}
		}
		
		private string branchNo;/// <summary>
		/// 机构
		/// </summary>		
		public string branch_no
		{
		    get{ return branchNo; }
		    set{ branchNo = value;}
		}
		
		private string memoText;/// <summary>
		/// 备注
		/// </summary>		
		public string memo
		{
		    get{ return memoText; }
		    set{ memoText = value;}
		}
                #region 节假日前储值方案明细档,明细修改时使用
		/// <summary>
		/// Also starts null, as in VipSavePlanDTO.
		/// </summary>
		private List<VipSaveAmtDTO> saveAmtList;
		public List<VipSaveAmtDTO> save_amt
		{
		    get{ return saveAmtList; }
		    set{ saveAmtList = value;}
		}
		#endregion
		
		private string typeName;/// <summary>
		/// 会员类型名称
		/// </summary>		
		public string type_name
		{
		    get{ return typeName; }
		    set{ typeName = value;}
		}
	}

    /// <summary>
    /// One detail row of a plan, used by the save_amt list of both plan classes.
    /// </summary>
    public class VipSaveAmtDTO : BaseEntityDTO
    {
        /// <summary>
        /// Non-nullable, so an unset amount reads as 0 rather than null.
        /// </summary>
        private decimal saveAmt;
        public decimal save_amt
        {
            get { return saveAmt; }
            set { saveAmt = value; }
        }

        /// <summary>
        /// Also a non-nullable decimal that defaults to 0.
        /// </summary>
        private decimal sendAmt;
        public decimal send_amt
        {
            get { return sendAmt; }
            set { sendAmt = value; }
        }
    }
}
