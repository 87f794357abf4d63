/*
 * Flat item record that matches LliaoBackItemSelectDTO member for member: private backing fields
 * behind pass-through properties, no base class, and EvmetorDecimalConverter on its four decimal?
 * members for JSON output.
 */
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
 public class LliaoOutItemSelectDTO
    {
     /// <summary>
     /// Each property only reads or writes its field, with no validation, trimming or defaults, so
     /// unset members stay null.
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
     /// EvmetorDecimalConverter controls the JSON form of sale_price, and the same attribute on
     /// sale_total, stock_qty and spec keeps all four in one format.
     /// </summary>
     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? sale_price
     {
         get { return _sale_price; }
         set { _sale_price = value; }
     }
     private decimal? _sale_total;

     /// <summary>
     /// sale_total is stored independently; nothing here derives it from sale_price and a quantity.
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

     [JsonConverter(typeof(EvmetorDecimalConverter))]
     public decimal? spec
     {
         get { return _spec; }
         set { _spec = value; }
     }
    }
}
