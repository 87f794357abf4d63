/*
 * Holds one row of the per-sheet report. Most properties share a name with a column of
 * MCRptQueryByBillAppService's query. Quantities and amounts are nullable decimals and dates are
 * nullable DateTimes, so NULL results such as an empty sheet_qty fit.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByBillDTO : BaseReportDTO
    {
       public string branch_no
       {
           get;
           set;
       }

       public string branch_name
       {
           get;
           set;
       }
       public string sheet_no
       {
           get;
           set;
       }
       public string comb_item_no
       {
           get;
           set;
       }

       public string comb_item_name
       {
           get;
           set;
       }
       public decimal? com_item_qty
       {
           get;
           set;
       }
       public DateTime? oper_date
       {
           get;
           set;
       }
       public DateTime? work_date 
       {
           get;
           set;
       }
       public decimal? sheet_qty 
       {
           get;
           set;
       }
       public decimal? sheet_amt 
       {
           get;
           set;
       }
       public string order_name
       {
           get;
           set;
       }
       public string oper_id
       {
           get;
           set;
       }
       public string oper_name
       {
           get;
           set;
       }
       public string confirm_man
       {
           get;
           set;
       }
       public string confirm_name
       {
           get;
           set;
       }

       public string memo
       {
           get;
           set;
       }

       public string approve_flag
       {
           get;
           set;
       }


       /// <summary>
       /// Derived from approve_flag and has no setter. '1' gives the approved text; any other
       /// value, including null or empty, gives the not-approved text.
       /// </summary>
       public string approve_text
       {
           get {
               if (!string.IsNullOrEmpty(approve_flag)&&approve_flag=="1")
               {
                   return "已审批";
               }
               else 
               {
                   return "未审批";
               }
           }
       }
    }
}
