/*
 * Carries one row of scale item data for the report base class, with item, barcode-format and
 * packing fields. sale_price, tare and packweight are nullable decimals so arithmetic and
 * formatting can use them, while flags and codes stay strings.
 */
namespace EVMETOR.ESHOP5.Application.Scale
{
    public class ScaleItemInfoDTO : Core.BaseReportDTO
    {
        public string item_name { get; set; }
        /// <summary>
        /// Nullable, so an item without a price stays null instead of becoming zero.
        /// </summary>
        public decimal? sale_price { get; set; }
        public string measure_flag { get; set; }
        public string flow { get; set; } //流水号
        public string partno { get; set; } //机顶盒id
        public string id { get; set; }  //条码格式库序号，标识
        public string item_no { get; set; }  //商品编码
        public string weighing { get; set; }    //称重商品标志，0普通 1计重商品  2计价
        public string usedate { get; set; } //有效天数
        public string bartype { get; set; } //条码类型
        public string unit { get; set; }
        /// <summary>
        /// Unlike the string field of the same name in ScaleDetailDTO, this is numeric and may be
        /// null.
        /// </summary>
        public decimal? tare { get; set; }    //去皮重量
        public string packtype { get; set; }        //称重打包标志
        public decimal? packweight { get; set; }  //打包重量
        public string packerror { get; set; }   //打包误差商品
        public string account { get; set; } //称重金额标志
        public string other1 { get; set; }  //其他1
        public string other2 { get; set; }  //其他2
        public string other3 { get; set; }  //其他3
        public string other4 { get; set; }  //其他4
        public string other5 { get; set; }  //其他5
        public string other6 { get; set; }  //其他6
        public string other7 { get; set; }  //其他7
        public string other8 { get; set; }  //其他8

        public string depart_no { get; set; }//部门编码

    }
}
