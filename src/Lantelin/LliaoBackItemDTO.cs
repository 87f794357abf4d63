/*
 * Extends BaseItemDTO with price, total, supplier, class and brand fields, each a plain
 * auto-property that holds whatever the caller sets.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
   public class LliaoBackItemDTO:BaseItemDTO
    {
       /// <summary>
       /// Carries no JsonConverter attribute, unlike sale_price in LliaoBackItemSelectDTO, so it
       /// serialises with the serializer's default decimal handling.
       /// </summary>
       public decimal? sale_price
       {
           get;
           set;
       }    
       public string product_area
       {
           set;
           get;
       }
        public string sup_name
        {
            set;
            get;
        }
        public string supcust_no
        {
            set;
            get;
        }
        public string item_clsname
        {
            set;
            get;
        }
        public string item_clsno
        {
            set;
            get;
        }
        /// <summary>
        /// box_conn_qty is a string, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string box_conn_qty
        {
            set;
            get;
        }
        public string item_brandname
        {
            set;
            get;
        }
        public string item_supcust
        {
            set;
            get;
        }
        public decimal? sale_total
        {
            set;
            get;
        }
    }
}
