using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One report row per store and item, filled from the column aliases of
    /// RptHistoricalStockAppService. init_* come from the first day in the range and settle_* from
    /// the last. For pairs with no rows in the range, both come from the last earlier day and every
    /// movement is 0. mi_* include di_*, mo_* include do_*, and pos_qty is sales minus returns plus
    /// pos_send_qty. compute_settle_amt is 0 when every day's closing matches its movements. The
    /// query also returns item_subno, main_supcust, cost_price, sup_name, brand_name and adj_amt,
    /// which have no property here.
    /// </summary>
    public class RptHistoricalStockDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店简称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 小类编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 小类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品简称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 期初结存数量
        /// </summary>
        public decimal? init_qty { get; set; }
        /// <summary>
        /// 期初结存金额
        /// </summary>
        public decimal? init_amt { get; set; }
        /// <summary>
        /// 期初结存金额2
        /// </summary>
        public decimal? init_amt2 { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? pos_qty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? mi_amt { get; set; }
        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 盘点数量
        /// </summary>
        public decimal? oo_qty { get; set; }
        /// <summary>
        /// 盘点金额
        /// </summary>
        public decimal? oo_amt { get; set; }
        /// <summary>
        /// 期末结存数量
        /// </summary>
        public decimal? settle_qty { get; set; }
        /// <summary>
        /// 期末结存金额
        /// </summary>
        public decimal? settle_amt { get; set; }
        /// <summary>
        /// 期末结存金额2
        /// </summary>
        public decimal? settle_amt2 { get; set; }
        /// <summary>
        /// 计算差异
        /// </summary>
        public decimal? compute_settle_amt { get; set; }



        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 购销方式
        /// </summary>
        public string item_sup_flag { get; set; }
        /// <summary>
        /// 大区
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 大区描述
        /// </summary>
        public string branch_clsname { get; set; }


        /// <summary>
        /// 期末无税金额
        /// </summary>
        public decimal? settle_amt_notax { get; set; }



    }
}
