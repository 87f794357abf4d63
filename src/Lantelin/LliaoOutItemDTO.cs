/*
 * Extends BaseItemDTO with the same price, supplier, class, brand and total fields as
 * LliaoBackItemDTO, as plain auto-properties with no logic.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
   public class LliaoOutItemDTO:BaseItemDTO
    {
       /// <summary>
       /// Carries no JsonConverter attribute, unlike sale_price in LliaoOutItemSelectDTO.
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
        /// box_conn_qty is stored as a string, so arithmetic on it needs parsing first.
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
