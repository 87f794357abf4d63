using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 同步追溯明细报表实体
    /// </summary>
    public class RptDOSheetTraceStateDTO : BaseReportDTO
    {
        /// <summary>
        /// 订单单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商号
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 供应商名
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 订单日期
        /// </summary>
        public string work_date { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 制单人名
        /// </summary>
        public string confirm_manname { get; set; }
        /// <summary>
        /// 订货总量
        /// </summary>
        public decimal? real_qty_total { get; set; }
        /// <summary>
        /// 订货金额
        /// </summary>
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 同步总量
        /// </summary>
        public decimal? real_qty_di_total { get; set; }
        /// <summary>
        /// 同步金额
        /// </summary>
        public decimal? di_sheet_amt { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 同步单号
        /// </summary>
        public string di_sheet_no { get; set; }
        /// <summary>
        /// 同步日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public System.DateTime? di_work_date { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        public string do_memo { get; set; }
        /// <summary>
        /// 同步备注
        /// </summary>
        public string di_memo { get; set; }
    }
}
