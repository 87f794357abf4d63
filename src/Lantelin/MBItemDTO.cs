/*
 * Carries one item's data in a sheet, extending BaseItemDTO with price, area, supplier, category
 * and brand fields. Unlike the pick list rows, none of its decimals has a JSON converter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MBItemDTO : BaseItemDTO
    {
        #region OrderDTO

        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        public string supcust_no { get; set; }

        public string item_clsname { get; set; }
        public string item_clsno { get; set; }

        /// <summary>
        /// A string, not a decimal, so any arithmetic on it needs parsing first.
        /// </summary>
        public string box_conn_qty { get; set; }
        public string item_brandname { get; set; }
        /// <summary>
        ///供应商编号
        /// </summary>
        public string item_supcust { get; set; }
        #endregion
        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? sale_total { get; set; }
    }
}
