/*
 * Holds one row of the approved purchase order report. Its property names match the column aliases
 * of the query in PurValideAppService, including the capitalized Order_status. Each public
 * property only reads and writes its private backing field. The two date properties use
 * EvmetorDateTimeConverter for Newtonsoft JSON conversion.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单审核数据传输对象。
    /// </summary>
    public class PurValideDTO : BaseReportDTO
    {
        //分店编号
        private string branchNo;

        //分店名称
        private string branchName;

        //日期
        private DateTime? operDate;

        //交货期
        private DateTime? validDate;

        //过期天数
        private int? chaDate;

        //单据状态
        private string orderStatus;

        //业务员编号
        private string orderMan;

        //操作员名称
        private string operName;

        //供应商编号
        private string supNo;

        //供应商名称
        private string supName;

        //单据号
        private string sheetNo;

        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no
        {
            // sheet_no is also the report's default sort column.
            get { return sheetNo; }
            set { sheetNo = value; }
        }

        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no
        {
            get { return branchNo; }
            set { branchNo = value; }
        }

        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name
        {
            get { return branchName; }
            set { branchName = value; }
        }

        /// <summary>
        /// 日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return operDate; }
            set { operDate = value; }
        }

        /// <summary>
        /// 交货期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date
        {
            // valid_date arrives with its time set to midnight, because the query converts it
            // through date-only text.
            get { return validDate; }
            set { validDate = value; }
        }

        /// <summary>
        /// 过期天数
        /// </summary>
        public int? cha_date
        {
            // cha_date holds a day count: positive once the deadline has passed, zero on the
            // deadline day and negative before it.
            get { return chaDate; }
            set { chaDate = value; }
        }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string Order_status
        {
            // Order_status holds the text label from the query's CASE, not the numeric status; a
            // status outside 0 to 3 comes back as null.
            get { return orderStatus; }
            set { orderStatus = value; }
        }

        /// <summary>
        /// 业务员编号
        /// </summary>
        public string order_man
        {
            get { return orderMan; }
            set { orderMan = value; }
        }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name
        {
            // oper_name comes from a subquery on the operator table and is null when no operator
            // row matches.
            get { return operName; }
            set { operName = value; }
        }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no
        {
            // sup_no is filled from d.supcust_no under the sup_no alias.
            get { return supNo; }
            set { supNo = value; }
        }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name
        {
            // sup_name holds either the real supplier name or the mask '****', depending on the
            // current branch.
            get { return supName; }
            set { supName = value; }
        }


    }
}
