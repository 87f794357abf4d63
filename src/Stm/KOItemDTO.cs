using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品要货DTO
    /// </summary> 
    public class KOItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 售价
        /// </summary> 
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 配货规格
        /// </summary>
        public string box_conn_qty { get; set; }
    }
}
