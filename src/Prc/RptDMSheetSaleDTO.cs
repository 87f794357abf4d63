using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 推广指引销售统计报表DTO
    /// </summary>
    public class RptDMSheetSaleDTO : BaseReportDTO
    {
        #region 属性
        /// <summary>
        /// 计划号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 促销价
        /// </summary>
        public decimal? spec_saleprice { get; set; }
        /// <summary>
        /// 限量
        /// </summary>
        public decimal? limit_qty { get; set; }
        /// <summary>
        /// 促销销量
        /// </summary>
        public decimal sale_qty { get; set; }
        /// <summary>
        /// 促销销售额
        /// </summary>
        public decimal sale_amt { get; set; }
        /// <summary>
        /// 预约销量
        /// </summary>
        public decimal pre_saleqty { get; set; }
        /// <summary>
        /// 销售进度
        /// </summary>
        public string sale_rate { get; set; }
        /// <summary>
        /// 促销开始
        /// </summary>
        public DateTime? start_date { get; set; }
        /// <summary>
        /// 促销结束
        /// </summary>
        public DateTime? end_date { get; set; }
        #endregion
    }
}
