using System;

namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// A price of an item.
    /// </summary>
    public class PriceDTO : EVMETOR.ESHOP5.Common.ItemPrice
    {
        /// <summary>ItemNo, Price and BatchPrice (the wholesale lookup's price) read the item_no and price of this row.</summary>
        public override string ItemNo { get { return item_no; } set { item_no = value; } }
        public override decimal? Price { get { return price; } set { price = value; } }
        public override decimal? BatchPrice { get { return price; } set { price = value; } }

        public string item_no { get; set; }

        public decimal? price { get; set; }

        /// <summary>The price under the name the wholesale sheets read it: the same value as price.</summary>
        public decimal? item_price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>The kind of price asked for ("0", "1", "2", "3", "X").</summary>
        public string price_type { get; set; }

        /// <summary>The price level (t_bd_price_typ.price_typ) when the price belongs to one.</summary>
        public string price_typ { get; set; }

        public decimal? sale_price { get; set; }

        /// <summary>The branch the price holds for.</summary>
        public string branch_no { get; set; }

        /// <summary>The price before the last change (scheme prices).</summary>
        public decimal? up_price { get; set; }

        /// <summary>The sale price before the last change (scheme prices).</summary>
        public decimal? up_sale_price { get; set; }

        /// <summary>When the price last changed (scheme prices).</summary>
        public DateTime? pich_on { get; set; }
    }
}
