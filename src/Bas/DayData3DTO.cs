/*
 * Defines the third big-screen payload and the small types it nests. DayData3DTO holds day sales
 * lists per area and per brand, several Entitys lists, and three nested objects for register
 * amounts, a store map and sale channel counts. MapsDataDTO wraps a list of BranchMapSalesDTO
 * points, while BranchTrendDTO and BranchTopDownRateDTO are separate flat records. Every member is
 * a plain getter and setter.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class DayData3DTO
    {
        public List<string> BranchAreaDay { get; set; }//地区集合
        public List<decimal> BranchAreaDaySale { get; set; }//地区销售额
        public List<string> SalableClassDay { get; set; }//可售品牌集合
        public List<decimal> SalableClassDaySale { get; set; } //可售品牌销售额
        public List<Entitys> VipTypeDaySale { get; set; } //会员分等销售额
        public List<Entitys> PaymentProportion { get; set; } //收款方式
        public List<Entitys> SaleRetQtyProp { get; set; }  //销退数量比例
        public List<Entitys> SaleRetFlowProp { get; set; }//销退流水比例

        /// <summary>
        /// The three nested objects default to null, so reading SalePreAmt.real_amt before
        /// SalePreAmt is assigned throws a NullReferenceException.
        /// </summary>
        public SalePreAmtDTO SalePreAmt { get; set; }//收银台金额
        public MapsDataDTO MapData { get; set; } //门店地图
        public SaleSourceDTO SaleSource { get; set; }//销售渠道

    }
    public class MapsDataDTO
    {
        public string map_name { get; set; }
        public List<BranchMapSalesDTO> map_sales { get; set; }
        /// <summary>
        /// show_map_data is a plain string next to the typed map_sales list; the class derives
        /// neither from the other, so each must be filled on its own.
        /// </summary>
        public string show_map_data { get; set; }
    }
    /// <summary>
    /// Sixteen separate decimal properties m1 to m16 rather than a list, so each is addressed by
    /// name and an unset one reads as 0.
    /// </summary>
    public class BranchTrendDTO
    {
        public decimal m1 { get; set; }
        public decimal m2 { get; set; }
        public decimal m3 { get; set; }
        public decimal m4 { get; set; }
        public decimal m5 { get; set; }
        public decimal m6 { get; set; }
        public decimal m7 { get; set; }
        public decimal m8 { get; set; }
        public decimal m9 { get; set; }
        public decimal m10 { get; set; }
        public decimal m11 { get; set; }
        public decimal m12 { get; set; }
        public decimal m13 { get; set; }
        public decimal m14 { get; set; }
        public decimal m15 { get; set; }
        public decimal m16 { get; set; }
    }
    public class SaleSourceDTO
    {
        /// <summary>
        /// Three independent int counters; nothing here makes them add up to a total, and an unset
        /// one reads as 0.
        /// </summary>
        public int pos { get; set; }
        public int worder { get; set; }
        public int selfcash { get; set; }
    }
    /// <summary>
    /// 门店地图数据单元
    /// </summary>
    public class BranchMapSalesDTO
    {
        public string name { get; set; }
        public decimal value { get; set; }
        public int cnt { get; set; }
        public string geocode { get; set; }
        /// <summary>
        /// Coordinates are decimal rather than double, and geocode is a separate string; the class
        /// does not check that they agree.
        /// </summary>
        public decimal geocodeX { get; set; }
        public decimal geocodeY { get; set; }
    }

    /// <summary>
    /// 收银台金额
    /// </summary>
    public class SalePreAmtDTO
    {
      
        /// <summary>
        /// Two amounts side by side; this class computes no difference between them.
        /// </summary>
        public decimal real_amt { get; set; }
        public decimal pre_amt { get; set; }
    }

    public class BranchTopDownRateDTO
    {
        public decimal rate { get; set; }
        public string branch { get; set; }
    }
}
