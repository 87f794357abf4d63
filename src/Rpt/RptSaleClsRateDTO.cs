using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row per store and category; each amount and quantity has a matching rate_ share column.
    /// </summary>
    public class RptSaleClsRateDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 类别号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? pos { get; set; }
        /// <summary>
        /// 零售占比
        /// </summary>
        public decimal? rate_pos { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? pos_qty { get; set; }
        /// <summary>
        /// 零售数量占比
        /// </summary>
        public decimal? rate_pos_qty { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public decimal? so { get; set; }
        /// <summary>
        /// 批发销售占比
        /// </summary>
        public decimal? rate_so { get; set; }
        /// <summary>
        /// 批发数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 批发数量占比
        /// </summary>
        public decimal? rate_so_qty { get; set; }
        /// <summary>
        /// 销售合计
        /// </summary>
        public decimal? totalall { get; set; }
        /// <summary>
        /// 销售合计_占比
        /// </summary>
        public decimal? rate_all { get; set; }
        /// <summary>
        /// 销售数量合计
        /// </summary>
        public decimal? total_qty { get; set; }
        /// <summary>
        /// 销售数量合计_占比
        /// </summary>
        public decimal? rate_all_qty { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit { get; set; }
        /// <summary>
        /// 毛利_占比
        /// </summary>
        public decimal? rate_profit { get; set; }
    }
}
