using EVMETOR.ESHOP5.Application.Core;
using System;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// t_ms_sheet_mastDTO数据映射实体
    /// </summary>
    public class LliaoOutMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 部门
        /// </summary>
        [System.ComponentModel.DisplayName("生产部门")]
        public virtual string DeptNo { get; set; }
		/// <summary>
		/// 完成标志{1完全完成（完全处理）;0部分完成（部分处理）}
		/// </summary>		
		public virtual string Com_flag
		{
			get;
			set;
		}
		/// <summary>
		/// {1完全入库;0部分入库}
		/// </summary>		
		public virtual string In_flag
		{
			get;
			set;
		}
		/// <summary>
		/// 物料单号
		/// </summary>		
		public virtual string Bom_no
		{
			get;
			set;
		}
		/// <summary>
		/// 车间
		/// </summary>		
		public virtual string Group_no
		{
			get;
			set;
		}
		/// <summary>
		/// 表示业务类型
		/// </summary>		
		public virtual string Bs_type
		{
			get;
			set;
		}
		/// <summary>
		/// 物料仓库
		/// </summary>
		[System.ComponentModel.DisplayName("原料仓库")]
		public virtual string bom_branch_no
		{
			get;
			set;
		}
		/// <summary>
		/// 合计数量
		/// </summary>	
        [System.ComponentModel.DisplayName("数量")]
        public virtual Nullable<decimal> Com_item_qty
		{
			// Nullable, so a bill with no computed total stays null instead of reading as zero.
			get;
			set;
		}
		/// <summary>
		/// 转换单号
		/// </summary>		
		public virtual string Trans_no
		{
			get;
			set;
		}
		/// <summary>
		/// {3已调拨}
		/// </summary>		
		public virtual string Db_no
		{
			get;
			set;
		}
		/// <summary>
		/// 生产车间（接收方、入库方）
		/// </summary>
		[System.ComponentModel.DisplayName("入库仓库")]
		public virtual string branch_no
		{
			get;
			set;
		}
		/// <summary>
		/// 生产车间（发出方）
		/// </summary>
		public virtual string D_branch_no
		{
			get;
			set;
		}
		/// <summary>
		/// 财务凭证单号
		/// </summary>		
		public virtual string Voucher_no
		{
			get;
			set;
		}
		/// <summary>
		/// 往来客户
		/// </summary>		
		public virtual string Supcust_no
		{
			get;
			set;
		}
		/// <summary>
		/// 币别
		/// </summary>		
		public virtual string Coin_no
		{
			get;
			set;
		}
		/// <summary>
		/// 代收款方式
		/// </summary>		
		public virtual string Pay_way
		{
			get;
			set;
		}
		/// <summary>
		/// 代收款时间
		/// </summary>		
		public virtual Nullable<System.DateTime> Pay_date
		{
			get;
			set;
		}
		/// <summary>
		/// 原币合计金额
		/// </summary>		
		public virtual Nullable<decimal> Order_amt
		{
			get;
			set;
		}
		/// <summary>
		/// 单据状态{0开立状态;1提交状态;3结案状态;4退回状态}
		/// </summary>		
		public virtual string Order_status
		{
			// Held as a string code, so comparisons must use the text codes listed above, not
			// integers.
			get;
			set;
		}
		/// <summary>
		/// 转单状态{0未转档;1已转档（不可修改单据）}
		/// </summary>		
		public virtual string Trans_flag
		{
			// Per the codes above, a value of 1 means the bill has been transferred and must not
			// be edited.
			get;
			set;
		}
		/// <summary>
		/// 记账状态{1已记账（不可修改单据）}
		/// </summary>		
		public virtual string Acct_flag
		{
			// Per the codes above, a value of 1 means the bill is posted and must not be edited.
			get;
			set;
		}
		/// <summary>
		/// 实际消耗金额
		/// </summary>		
		public virtual Nullable<decimal> Sheet_amt
		{
			get;
			set;
		}
		/// <summary>
		/// 状态{0开立状态;1运送状态;2封存状态;3已记账状态;9结案状态}
		/// </summary>		
		public virtual string Branch_flag
		{
			get;
			set;
		}
        /// <summary>
        /// Filled from the branch lookup for display; no status or total in this type depends on
        /// it.
        /// </summary>
        public virtual string branch_name
        {
            get;
            set;
        }
        /// <summary>
        /// Display name for the raw-material warehouse in bom_branch_no, carried alongside the
        /// code.
        /// </summary>
        public virtual string bom_branch_name
        {
            get;
            set;
        }
        /// <summary>
        /// 领料人
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 领料人姓名
        /// </summary>
        public string order_manName { get; set; }
    }
}
