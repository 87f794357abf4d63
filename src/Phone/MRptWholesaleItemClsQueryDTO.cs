namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;
    using System.Collections.Generic;

    /// <summary>
    /// 批发商品分类汇总查询DTO
    /// </summary>
    public class MRptWholesaleItemClsQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        ///批发订货列表
        /// </summary>
        public List<MRptWholesaleItemdata> item_data { get; set; }
    }
    /// <summary>
    /// 批发商品分类汇总查询DTO
    /// </summary>
    public class MRptWholesaleItemdata
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal item_number { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal item_amount { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal item_price { get; set; }
        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_subno { get; set; }
    }
}
