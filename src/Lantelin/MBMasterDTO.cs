using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Mfinventory数据传输对象
    /// </summary>
    public class MBMasterDTO : BaseBusinessMasterDTO
    {
        #region Order节点
        /// <summary>
        /// 生产部门
        /// </summary>
        [DisplayName("生产部门")]
        public virtual string DeptNo { get; set; }
        /// <summary>
        /// 配件标志
        /// </summary>
        public virtual string Com_flag { get; set; }
        /// <summary>
        /// 原料标志
        /// </summary>
        public virtual string In_flag { get; set; }
        /// <summary>
        /// 配方编号
        /// </summary>
        public virtual string Bom_no { get; set; }

        /// <summary>
        /// 原料名称
        /// </summary>
        public virtual string Group_no { get; set; }
        /// <summary>
        /// 0装配 1拆卸
        /// </summary>
        public virtual string Bs_type { get; set; }


        /// <summary>
        /// 原料仓库
        /// </summary>
        [DisplayName("原料仓库")]
        public virtual string bom_branch_no { get; set; }

        /// <summary>
        /// 数量 
        /// </summary>
        [DisplayName("数量")]
        public virtual decimal? Com_item_qty { get; set; }
        /// <summary>
        /// 半成品配方
        /// </summary>
        public virtual string Trans_no { get; set; }
        /// <summary>
        /// 调拨单号
        /// </summary>
        public virtual string Db_no { get; set; }

        /// <summary>
        /// 入库仓库
        /// </summary>
        [DisplayName("入库仓库")]
        public virtual string branch_no { get; set; }
        /// <summary>
        /// Warehouse code kept next to branch_no and bom_branch_no.
        /// </summary>
        public virtual string D_branch_no { get; set; }
        /// <summary>
        /// 凭证编号
        /// </summary>
        public virtual string Voucher_no { get; set; }
        /// <summary>
        /// 往来编码
        /// </summary>
        public virtual string Supcust_no { get; set; }
        public virtual string Coin_no { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public virtual string Pay_way { get; set; }
        /// <summary>
        /// Null until a payment date is set.
        /// </summary>
        public virtual System.Nullable<DateTime> Pay_date { get; set; }
        /// <summary>
        /// 订货金额        
        /// </summary>
        public virtual decimal? Order_amt { get; set; }
        /// <summary>
        /// Status is a string code, not an enum, so callers compare raw values.
        /// </summary>
        public virtual string Order_status { get; set; }
        /// <summary>
        /// Flag stored as a string, like the other header flags.
        /// </summary>
        public virtual string Trans_flag { get; set; }
        public virtual string Acct_flag { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public virtual decimal? Sheet_amt { get; set; }


        /// <summary>
        /// 门店标志
        /// </summary>
        public virtual string Branch_flag { get; set; }

        /// <summary>
        /// 入库仓库名称
        /// </summary>
        public virtual string branch_name { get; set; }
        /// <summary>
        /// 原料仓库名称
        /// </summary>
        public virtual string bom_branch_name { get; set; }
        /// <summary>
        /// Code of the person who placed the order. order_manName below carries the display name
        /// for the same person.
        /// </summary>
        public string order_man { get; set; }
        public string order_manName { get; set; }

        #endregion
    }
}
