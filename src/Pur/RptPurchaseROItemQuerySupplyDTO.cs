using System;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Property names equal the query's column aliases. The supplier query does not select item_no,
    /// so it stays unset in this report.
    /// </summary>
    public class RptPurchaseROItemQuerySupplyDTO:BaseReportDTO
    {
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
    /// 商品编号
    /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品类型编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类型名称
        /// </summary>
        public string item_clsname
        {
            get;
            set;
        }

        /// <summary>
        /// 退货数量
        /// </summary>
        public Nullable<decimal> return_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public Nullable<decimal> return_amt { get; set; }

        /// <summary>
        /// 退赠品货数量
        /// </summary>
        public Nullable<decimal> send_qty { get; set; }

        /// <summary>
        /// 退赠品货金额
        /// </summary>
        public Nullable<decimal> send_amt { get; set; }
        /// <summary>
        /// 退货税金
        /// </summary>
        public Nullable<decimal> tax_ro_amt { get; set; }
    }
}
