namespace EVMETOR.ESHOP5.Application.Scale
{
    /// <summary>
    /// Detail line of a scale document. Scale fields are all strings here, while ScaleItemInfoDTO
    /// holds sale_price, tare and packweight as nullable decimals.
    /// </summary>
    public class ScaleDetailDTO : Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// 价格
        /// </summary>
        public string sale_price { get; set; }
        /// <summary>
        /// 称重标记
        /// </summary>
        public string measure_flag { get; set; }



        /// <summary>
        /// 所属部门
        /// </summary>
        public string depart_no { get; set; }



        public string id { get; set; }  //条码格式库序号，标识
        /// <summary>
        /// The weighing code is kept as a string, so compare it against "0", "1" or "2" rather than
        /// numbers.
        /// </summary>
        public string weighing { get; set; }    //称重商品标志，0普通 1计重商品  2计价
        public string usedate { get; set; } //有效天数
        public string unit { get; set; }
        public string tare { get; set; }    //去皮重量
        public string packtype { get; set; }        //称重打包标志
        public string packweight { get; set; }  //打包重量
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
    }
}
