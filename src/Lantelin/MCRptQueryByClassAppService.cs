/*
 * Builds the combined-item report by item class, using approved sheets only. GetSqlString returns
 * fixed SQL grouped by class and sheet, and GetParams fills its five named parameters from the
 * request conditions. GetSumSqlString totals the quantity and money columns, and GetDefaultSort
 * orders by class. Dates and text filters are turned into parameters by the same rules as the
 * per-sheet report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByClassAppService : BaseReportAppService<MCRptQueryByClassDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        private IOperGrantService operGntSrv = new OperGrantService();
       
        /// <summary>
        /// Grouping by both item_clsno and sheet_no gives one row per sheet within a class, not one
        /// per class; class-wide figures come from GetSumSqlString adding those rows. The class is
        /// that of the combined item, because t_bd_item_info is joined on comb_item_no.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo = null, string currentBranchTradeType = null, bool isAreaLogin = false, string currentAreaNo = null)
        {
            string tmpSql = "";
            StringBuilder sqlBld = new StringBuilder();
            // All lines in a group belong to one sheet, so the master's com_item_qty repeats on
            // each line. SUM(DISTINCT) reduces the repeats to the single value: three lines of
            // quantity 5 give 5, not 15. tax_money is the tax share of a tax-inclusive amount:
            // price 11, quantity 2 and tax 0.1 give 22 × 0.1 / 1.1 = 2, with mrin_money 22.
            // excluding_tax_money rounds both sums to two decimals before subtracting, here 22.00
            // − 2.00 = 20.00.
            sqlBld.Append(@"                                      
                      SELECT  t_bd_item_info.item_clsno ,
                    SUM(DISTINCT t_ms_sheet_master.com_item_qty) AS com_item_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )) AS tax_money ,
                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,
                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS mrin_money ,
                    item_clsname = ( SELECT TOP 1
                                            item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  item_clsno = t_bd_item_info.item_clsno
                                   ),
                     convert(decimal(18,2),(SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty))) - convert(decimal(18,2),(SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty
                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )))) as excluding_tax_money            
            FROM    t_bd_item_info ,
                    t_ms_sheet_detail ,
                    t_ms_sheet_master
            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_master.comb_item_no )
                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )
                    AND ( t_ms_sheet_master.trans_no IN ( 'MC', 'MS' ) )
                    AND ( t_ms_sheet_master.approve_flag = '1' )
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                    AND (t_ms_sheet_master.branch_no LIKE @branch_no 
                    AND t_ms_sheet_master.branch_no LIKE @branch_no)
                    AND t_bd_item_info.item_clsno LIKE @item_clsno
                    AND t_ms_sheet_master.comb_item_no LIKE @item_no
            GROUP BY t_bd_item_info.item_clsno,t_ms_sheet_master.sheet_no  ");

            tmpSql = sqlBld.ToString();
            return tmpSql;

        }

        /// <summary>
        /// Adds the per-sheet rows into overall totals. Every name is an alias from GetSqlString's
        /// select list, and the embedded line break is only whitespace.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(com_item_qty) AS com_item_qty,SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,\r\n                     SUM(tax_money) AS tax_money,SUM(excluding_tax_money) AS excluding_tax_money ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            //chkDate
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpVar = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpVar != null)
                    beginDate = (DateTime)tmpVar;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpVar = conditions["endDate"].ToObject<DateTime?>();
                if (tmpVar != null)
                {
                    DateTime endDateTmp = (DateTime)tmpVar;
                    DateTime now = DateTime.Now;
                    // A current or future end date is capped at time when one is passed; a past
                    // one is extended to 23:59:59 of its day.
                    if (System.DateTime.Compare(endDateTmp, now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = tmpVar.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));
            // Each text filter becomes a prefix LIKE pattern with a trailing %, or '%' when it is
            // blank or missing.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_clsno", "%"));
            }
          
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", "%"));
            }

            return parameters;
        }



        /// <summary>
        /// Orders by item_clsno, the grouping column, so the per-sheet rows of a class sit next to
        /// each other.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }




    }
}
