using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Header of a production order. branch_no and branch_name hide the base members with new, so
    /// code that reads them through a BaseBusinessMasterDTO reference gets the base values, not
    /// these.
    /// </summary>
    public class MKMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        ///生产部门
        /// </summary>
        [DisplayName("生产部门")]
        public virtual string DeptNo { get; set; }

        ///<summary>
        ///成品建档
        ///</summary>
        public virtual string Com_flag { get; set; }
        ///<summary>
        ///是否入库
        ///</summary>
        public virtual string In_flag { get; set; }
        ///<summary>
        ///BOM单
        ///</summary>
        public virtual string Bom_no { get; set; }
        ///<summary>
        ///组别
        ///</summary>
        public virtual string Group_no { get; set; }
        ///<summary>
        ///业务类型
        ///</summary>
        public virtual string Bs_type { get; set; }
        ///<summary>
        ///原料领用仓
        ///</summary>
        [DisplayName("原料仓库")]
        public virtual string bom_branch_no { get; set; }
        /// <summary>
        /// 生产数量
        /// </summary>
        [DisplayName("数量")]
        public virtual decimal? Com_item_qty { get; set; }
        ///<summary>
        ///调拔单号
        ///</summary>
        public virtual string Trans_no { get; set; }
        ///<summary>
        ///配送中心
        ///</summary>
        public virtual string Db_no { get; set; }
        ///<summary>
        ///仓库
        ///</summary>
        [DisplayName("入库仓库")]
        public virtual new string branch_no { get; set; }
        ///<summary>
        ///调入单位
        ///</summary>
        public virtual string D_branch_no { get; set; }
        ///<summary>
        ///凭证
        ///</summary>
        public virtual string Voucher_no { get; set; }
        ///<summary>
        ///供应商
        ///</summary>
        public virtual string Supcust_no { get; set; }
        ///<summary>
        ///币种
        ///</summary>
        public virtual string Coin_no { get; set; }
        ///<summary>
        ///支付方式
        ///</summary>
        public virtual string Pay_way { get; set; }
        ///<summary>
        ///支付日期
        ///</summary>
        public virtual DateTime? Pay_date { get; set; }
        ///<summary>
        ///支付总额
        ///</summary>
        public virtual decimal? Order_amt { get; set; }
        ///<summary>
        ///交易状态
        ///</summary>
        public virtual string Order_status { get; set; }
        ///<summary>
        ///配送标志
        ///</summary>
        public virtual string Trans_flag { get; set; }
        ///<summary>
        ///财务核算
        ///</summary>
        public virtual string Acct_flag { get; set; }
        ///<summary>
        ///应付金额
        ///</summary>
        public virtual decimal? Sheet_amt { get; set; }
        ///<summary>
        ///确认标志
        ///</summary>
        public virtual string Branch_flag { get; set; }

        ///<summary>
        ///所在仓位名称
        ///</summary>
        public virtual new string branch_name { get; set; }

        ///<summary>
        ///原料仓位名称
        ///</summary>
        public virtual string bom_branch_name { get; set; }

        /// <summary>
        /// 配货员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 配货员名称
        /// </summary>
        public string order_manName { get; set; }

    }

    /// <summary>
    /// Flat list-view row for production orders. sheet_amt and the two dates go through custom Json
    /// converters when serialized, so their wire format is set by those converters.
    /// </summary>
    public class MKOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 入库中心
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 入库中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 领用仓
        /// </summary>
        public string bom_branch_no { get; set; }

        /// <summary>
        /// 领用仓名称
        /// </summary>
        public string bom_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据总金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员编号
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? oper_date { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 审核员名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 原因编码
        /// </summary>
        public string reason_no { get; set; }

        /// <summary>
        /// 原因名称
        /// </summary>
        public string reason_name { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 配送中心编号
        /// </summary>
        public string db_no { get; set; }

        /// <summary>
        /// 发货日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }


    }
}
