using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Compares order lines by flow_id alone, so lines with the same flow_id count as duplicates
    /// even if every other field differs.
    /// </summary>
    public class YDDetailsDTOComparer : IEqualityComparer<YDDetailDTO>
    {
        /// <summary>
        /// A null x or y throws here, because flow_id is read without a null check.
        /// </summary>
        public bool Equals(YDDetailDTO x, YDDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// The hash comes from flow_id, so lines with equal flow_id always share a hash.
        /// </summary>
        public int GetHashCode(YDDetailDTO obj)
        {
            return obj.flow_id.GetHashCode();
        }
    }

    /// <summary>
    /// One line of a store-to-store transfer order. The comments below map each field to its column
    /// in t_ydgl_order_detail. Money and quantity fields are nullable decimals that go through
    /// EvmetorDecimalConverter in JSON. produce_date and valid_date use the YMD date converter,
    /// while the master's valid_date uses EvmetorDateTimeConverter. stock_type stays a string code
    /// ("0", "1" or "2"), and box_conn_qty is also a string, not a number.
    /// </summary>
    public class YDDetailDTO : BaseBusinessDetailDTO
    {   //有效期  : t_ydgl_order_detail.valid_date
        //条码  : t_ydgl_order_detail.item_barcode
        //移售单价  : t_ydgl_order_detail.sale_price
        //移售金额  : t_ydgl_order_detail.sale_total
        //订货包装  : t_ydgl_order_detail.po_large_qty
        //订货数量  ：t_ydgl_order_detail.po_real_qty
        //订货进价  : t_ydgl_order_detail.po_price
        //移动加权平均进价 : t_ydgl_order_detail.avg_rate
        //库存类别  : t_ydgl_order_detail.stock_type
        //本店库存  : t_ydgl_order_detail.my_stock
        //其他店库存  : t_ydgl_order_detail.other_stock
        //生产日期 : t_ydgl_order_detail.produce_date
        //货位号  : t_ydgl_order_detail.product_area
        //调出门店编码  : t_ydgl_order_detail.branch_no
        //箱规  : t_ydgl_order_detail.package_ratio
        //品牌  : t_ydgl_order_detail.item_brandname
        //类别编码  : t_ydgl_order_detail.item_clsno
        //类别名称  : t_ydgl_order_detail.item_clsname
        //主供应商编码 : t_ydgl_order_detail.main_supcust
        //主供应商名称 : t_ydgl_order_detail.main_supcustname
        //待移状态 : t_ydgl_order_detail.dyqty
        //箱装量 : t_ydgl_order_detail.box_conn_qty

        ///<summary>移售单价】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        ///<summary>移售总值】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        ///<summary>发送数量】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }

        ///<summary>平均移库成本】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        ///<summary>生产日期】</summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        ///<summary>到期日期】</summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        ///<summary>商品条码】</summary>
        public string item_barcode { get; set; }

        ///<summary>订货大包装量】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { get; set; }

        ///<summary>订货数量】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { get; set; }

        ///<summary>订货进价】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { get; set; }

        ///<summary>应发数量】</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { get; set; }

        ///<summary>库存类型: 0:正常,1:损耗商品,2:停用商品】</summary>
        public string stock_type { get; set; }

        ///<summary>本店库存】</summary>
        public decimal? my_stock { get; set; }

        ///<summary>其他店库存】</summary>
        public decimal? other_stock { get; set; }

        ///<summary>货位号】</summary>
        public string product_area { get; set; }

        ///<summary>调出门店编号】</summary>
        public string branch_no { get; set; }

        ///<summary>调入门店编号】</summary>
        public string d_branch_no { get; set; }

        ///<summary>箱规】</summary>
        public int? package_ratio { get; set; }

        ///<summary>商品品牌】</summary>
        public string item_brandname { get; set; }

        ///<summary>商品类别编码】</summary>
        public string item_clsno { get; set; }

        ///<summary>商品类别名称】</summary>
        public string item_clsname { get; set; }

        ///<summary>主供应商编码】</summary>
        public string main_supcust { get; set; }

        ///<summary>主供应商名称】</summary>
        public string main_supcustname { get; set; }

        ///<summary>待移数量】</summary>
        public decimal? dyqty { get; set; }

        ///<summary>箱装量】</summary>
        public string box_conn_qty { get; set; }
    }
}
