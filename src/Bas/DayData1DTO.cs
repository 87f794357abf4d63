/*
 * Holds the first big-screen result as plain settable properties with no logic.
 * BranchComplateRateDTO carries a monthly and a daily rate, and DayData1DTO groups name lists,
 * amount lists and two single balances. Every list property stays null until the producer assigns
 * it, so a consumer must null-check before reading.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    //一期大屏接口返回
    public class BranchComplateRateDTO
    {
        /// <summary>
        /// Both rates are plain decimals with no range check, and an unset rate reads as 0.
        /// </summary>
        public decimal MonthRate { get; set; }
        public decimal DayRate { get; set; }

    }
    public class DayData1DTO
    {
        /// <summary>
        /// The type does not tie this name list to the sales list below by length or order; any
        /// index pairing is up to the code that fills both.
        /// </summary>
        public List<string> BranchArea { get; set; } //地区名称集合
        public List<BranchAreaSaleDTO> BranchAreaSale { get; set; } //地区的累计销售
        public List<string> SalableClass { get; set; }   //可售品牌类
        public List<Entitys> SalableClassAmt { get; set; } //可售品牌类的销售占比  
        public List<string> SalableBrand { get; set; }  //可售品牌名称
        public List<decimal> SalableBrandAmt { get; set; } //可售品牌销售金额集合
        public List<decimal> SaleAmtByMonth { get; set; }  //每月的销售集合
        public List<decimal> SaleAmtByOldMonth { get; set; }  //去年每月的销售集合
        public List<decimal> SaleChainRatio { get; set; }  //环比
        public List<int> DayPoint { get; set; } //每日销售集合
        public List<decimal> StockAmtSplit { get; set; }//库存额区间
        public List<decimal> SaleAmtSplit { get; set; } //销售额区间
        public List<string> StockClass { get; set; }//库存分类代码
        public List<Entitys> StockClassAmt { get; set; }//库存分类代码销售额占比
        public List<string> VipClass { get; set; } //会员分等
        public List<Entitys> VipClassAmt { get; set; }//会员分等销售额占比

        /// <summary>
        /// Unlike the lists, these two balances default to 0 rather than null when never set.
        /// </summary>
        public decimal ReceivableAmt { get; set; }//应收账款
        public decimal PayableAmt { get; set; }//应付账款
    }
}
