using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 门店要货追踪表: a requisition line with its shipped, received and difference quantities.
    /// </summary>
    public class RptReplenishTraceDTO : BaseReportDTO
    {
        /// <summary>
        /// 发货机构
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 发货仓库名称
        /// </summary>
        public string dbranch_name { get; set; }

        /// <summary>
        /// 要货机构
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 发货状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 收货状态
        /// </summary>
        public string in_flag { get; set; }

        /// <summary>
        /// 款号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 发货数量
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 要货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 收货数量
        /// </summary>
        public decimal? num1 { get; set; }

        /// <summary>
        /// 差额数量
        /// </summary>
        public decimal? ce_qty { get; set; }

        public decimal? real_rat { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 款号名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string clsName { get; set; }

        /// <summary>
        /// a.price , ---进货价
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 进货价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }

        public decimal? purchase_spec { get; set; }

        /// <summary>
        /// 经营方式
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 维护库存
        /// </summary>
        public string item_stock { get; set; }

        public decimal? stock_qty { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string pro_code7 { get; set; }

        public string pro_code8 { get; set; }

        public string pro_code9 { get; set; }

        public string trans_no { get; set; }
    }
}
