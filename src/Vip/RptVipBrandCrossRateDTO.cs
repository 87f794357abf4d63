using EVMETOR.ESHOP5.CommonComponent.Security;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the brand cross-rate report; the three levels of brand crossing each carry a
    /// quantity and a sales amount, and cond_id ties the row to its query-condition record.
    /// </summary>
    public class RptVipBrandCrossRateDTO : BaseReportDTO
    {
        /// <summary>
        /// 查询条件表主键
        /// </summary>
        public int cond_id { get; set; }
        /// <summary>
        /// 商品领导品牌编码
        /// </summary>
        public string item_brandno { get; set; }
        /// <summary>
        /// 商品领导品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 会员卡累计数量
        /// </summary>
        public decimal vip_salenum { get; set; }
        /// <summary>
        /// 会员卡交易量
        /// </summary>
        public decimal vip_flownum { get; set; }
        /// <summary>
        /// 客单价(元)
        /// </summary>
        public decimal cust_price { get; set; }
        /// <summary>
        /// 交易总额(元)
        /// </summary>
        public decimal cust_amount { get; set; }
        /// <summary>
        /// 品牌销售累计数量
        /// </summary>
        public decimal brand_salenum { get; set; }
        /// <summary>
        /// 平均销售数量
        /// </summary>
        public decimal avg_salenum { get; set; }
        //一级品牌交叉
        /// <summary>
        /// 一级品牌交叉数量
        /// </summary>
        public decimal match_brandnum1 { get; set; }
        /// <summary>
        /// 一级品牌交叉销售金额
        /// </summary>
        public decimal brandnum1_tax { get; set; }
        //二级品牌交叉
        /// <summary>
        /// 二级品牌交叉数量
        /// </summary>
        public decimal match_brandnum2 { get; set; }
        /// <summary>
        /// 二级品牌交叉销售金额
        /// </summary>
        public decimal brandnum2_tax { get; set; }
        //三级品牌交叉
        /// <summary>
        /// 三级品牌交叉数量
        /// </summary>
        public decimal match_brandnum3 { get; set; }
        /// <summary>
        /// 三级品牌交叉销售金额
        /// </summary>
        public decimal brandnum3_tax { get; set; }
    }
}
