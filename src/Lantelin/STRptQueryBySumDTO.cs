/*
 * Receives one row of the store item sales summary; the property names match the column aliases of
 * the summary query in STRptQueryBySumAppService. ret_qty and ret_amt arrive as absolute values,
 * and avg_saleprice is 0 when the quantities net to zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 门店商品销售汇总表
    /// </summary>
    public class STRptQueryBySumDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }//销售数量
        public decimal? sale_amt { get; set; }//销售金额
        public decimal? ret_qty { get; set; }//退货数量
        public decimal? giv_qty { get; set; }//赠送数量
        public decimal? ret_amt { get; set; }//退货金额
        public decimal? giv_amt { get; set; }//赠送金额
        public decimal? sale_price { get; set; }//吊牌价
        public decimal? avg_saleprice { get; set; }//均价
        public string item_size { get; set; }//规格
        public string unit_no { get; set; }//单位
        public string item_subno { get; set; }
        public string item_subname { get; set; }
    }
}
