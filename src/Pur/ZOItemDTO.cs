using System;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Item data shown when building a requisition. It adds price, storage place, packing and
    /// supplier fields to the base item.
    /// </summary>
    public class ZOItemDTO : Core.BaseItemDTO
    {
        /// <summary>
        /// 售价
        /// </summary>
        public Nullable<decimal> sale_price { get; set; }
        /// <summary>
        /// 位置编号
        /// </summary>
        public string place_no { get; set; }
        /// <summary>
        /// 位置名称
        /// </summary>
        public string place_name { get; set; }
        /// <summary>
        /// 包装比
        /// </summary>
        public Nullable<int> package_ratio { get; set; }
        /// <summary>
        /// 申购规格
        /// </summary>
        public Nullable<decimal> purchase_spec { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 英文名
        /// </summary>
        public string item_englishname { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 箱装量
        /// </summary>
        public string box_conn_qty { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
    }
}
