/*
 * Holds one row of a salesperson commission report broken down by branch, salesperson and item.
 * Besides quantities and amounts, each row carries the item's class, brand and supplier columns.
 * The type has no behaviour of its own. Its property names are the snake-case report column names,
 * and it derives from BaseReportDTO like the summary row type.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员提成品种明细
    /// </summary>
    public class RptSaleManPercentageItemDetailDTO : BaseReportDTO
    {
       
        public string branch_no
        {
            get; set;
        }
    
        public string branch_name
        {
            get; set;
        }       

        public string sale_man
        {
            get; set;
        }

        public string sale_name
        {
            get; set;
        }
             
        public string item_no
        {
            get; set;
        }

        public string item_name
        {
            get; set;
        }
    
        /// <summary>
        /// Quantities and amounts are nullable decimals, so a row can carry no value at all rather
        /// than a zero.
        /// </summary>
        public decimal? sale_qty
        {
            get; set;
        }

        public decimal? sale_money
        {
            get; set;
        }

        public decimal? dpfm_amt
        {
            get; set;
        }

        public decimal? rate
        {
            get; set;
        }
   
        public decimal? profit_amt
        {
            get; set;
        }

        public decimal? profit_rate
        {
            get; set;
        }

        public decimal? send_qty
        {
            get; set;
        }

        public decimal? return_qty
        {
            get; set;
        }
    
        public decimal? deduct_qty
        {
            get; set;
        }
    
        /// <summary>
        /// Item class and brand each come as a code plus a display name, in separate properties.
        /// </summary>
        public string item_clsno
        {
            get; set;
        }
    
        public string item_clsname
        {
            get; set;
        }
    
        public string item_brand
        {
            get; set;
        }
    
        public string item_brandname
        {
            get; set;
        }

        public decimal? deduct_amt
        {
            get; set;
        }

        public decimal? break_amt
        {
            get; set;
        }

        public string main_supcust
        {
            get; set;
        }

        public string sup_name
        {
            get; set;
        }
    }
}
