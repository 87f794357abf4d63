using System;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 单据参考信息: prices, stock and recent history of an item shown beside a sheet line.
    /// POItemService.GetItemStockPrice fills the item's prices and stock; the sheet services add
    /// the rest.
    /// </summary>
    public class ReferenceInfoDTO
    {
        public ReferenceInfoDTO()
        {
            StoreStock = new List<BranchStock>();
        }

        public string item_no { get; set; }

        public string main_supcust { get; set; }

        /// <summary>A barcode of the item, where a sheet lists its stock by barcode.</summary>
        public string item_barcode { get; set; }

        /// <summary>助记码, or the text a sheet lists beside the barcode (its supplier's name).</summary>
        public string item_rem { get; set; }

        public string customerNo { get; set; }

        /// <summary>进价</summary>
        public decimal? price { get; set; }

        /// <summary>零售价</summary>
        public decimal? sale_price { get; set; }

        /// <summary>批发价</summary>
        public decimal? base_price { get; set; }

        /// <summary>配送价</summary>
        public decimal? scheme_price { get; set; }

        public decimal? sale_min_price { get; set; }

        public decimal? spec_saleprice { get; set; }

        public decimal? top_price { get; set; }

        public decimal? bottom_price { get; set; }

        public decimal? counter_price { get; set; }

        public decimal? cust_contract_price { get; set; }

        public decimal? supcust_contract_price { get; set; }

        /// <summary>本店库存</summary>
        public decimal? stock_qty { get; set; }

        /// <summary>他店库存</summary>
        public decimal? other_stock { get; set; }

        public DateTime? last_date { get; set; }

        public decimal? last_price { get; set; }

        public decimal? last_valid_price { get; set; }

        public decimal? last_qty { get; set; }

        public decimal? yesterday { get; set; }

        public decimal? seven_ago { get; set; }

        public decimal? week_sale { get; set; }

        public decimal? uncollected { get; set; }

        /// <summary>Whether StoreStock lists the stock of every store.</summary>
        public bool isOtherStore { get; set; }

        /// <summary>The item's stock at each store; empty unless isOtherStore.</summary>
        public List<BranchStock> StoreStock { get; set; }

        /// <summary>The item's recent purchase prices, one row per sheet line.</summary>
        public DataTable HistoryPrice { get; set; }
    }
}
