/*
 * Flat item record with explicit backing fields and no base class. Its strings pass through as
 * they are set, and its four decimal? members are written to JSON by EvmetorDecimalConverter.
 */
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
 public class LliaoBackItemSelectDTO
    {
     /// <summary>
     /// Each property only reads or writes its private field, with no trimming, validation or
     /// defaulting, so a member stays null until it is assigned.
     /// </summary>
     private string _item_no;

     public string item_no
     {
         get { return _item_no; }
         set { _item_no = value; }
     }
     private string _item_subno;

     public string item_subno
     {
         get { return _item_subno; }
         set { _item_subno = value; }
     }
     private string _item_name;

     public string item_name
     {
         get { return _item_name; }
         set { _item_name = value; }
     }
     private string _unit_no;

     public string unit_no
     {
         get { return _unit_no; }
         set { _unit_no = value; }
     }
     private string _sup_name;

     public string sup_name
     {
         get { return _sup_name; }
         set { _sup_name = value; }
     }
        private string _item_size;

        public string item_size
        {
            get { return _item_size; }
            set { _item_size = value; }
        }
     private string _item_rem;

     public string item_rem
     {
         get { return _item_rem; }
         set { _item_rem = value; }
     }
     private decimal? _sale_price;

     /// <summary>
     /// EvmetorDecimalConverter sets the JSON form of the price. The total, stock and spec members
     /// use the same converter, so all four serialise in one format.
     /// </summary>
     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? sale_price
     {
         get { return _sale_price; }
         set { _sale_price = value; }
     }
     private decimal? _sale_total;

     /// <summary>
     /// sale_total is stored independently of sale_price and stock_qty; nothing here computes it
     /// from them, so the caller must set it.
     /// </summary>
     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? sale_total
     {
         get { return _sale_total; }
         set { _sale_total = value; }
     }
        private decimal? _stock_qty;

     /// <summary>
     /// stock_qty holds only what the caller assigns; reading it does not query stock.
     /// </summary>
     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? stock_qty
     {
         get { return _stock_qty; }
         set { _stock_qty = value; }
     }
     private decimal? _spec;

     /// <summary>
     /// spec uses the converter as well, so it is written in the same numeric form as the prices.
     /// </summary>
     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? spec
     {
         get { return _spec; }
         set { _spec = value; }
     }
    }
}
