/*
 * Builds a summary of check sheets whose trans_no is 'DC' for the report base class. GetSqlString
 * supplies the query text, GetParams its parameters, GetSumSqlString the totals expression and
 * GetDefaultSort the ordering column. The query joins check master, check detail, item and branch
 * rows. It groups them by sheet, branch and the first two characters of the item class, summing
 * quantities and amounts. Text and parameters are built separately, so every @name in the SQL must
 * have a parameter of the same name.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Utility;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Sale.Contract;
using EVMETOR.ESHOP5.Domain.Sale.Implement;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCRptQueryByClsAppService : BaseReportAppService<DCRptQueryByClsDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// The returned text is fixed: filters arrive only through parameters, so conditions and
        /// the operator and area arguments leave it unchanged. Grouping on
        /// substring(item_clsno,1,2) folds sub-classes together: items in classes 0101 and 0105 on
        /// one sheet give a single row for class 01, with item_clsname looked up for that
        /// two-character code.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlString = "";
            StringBuilder strSql = new StringBuilder();
            // balance_qty is real_qty minus recheck_qty, so a line rechecked at 10 and counted at
            // 8 adds -2, and balance_amt adds -2 times in_price. check_notax_amt sums
            // in_price*real_qty*tax/(1+tax): a counted amount of 113 at purchase_tax 0.13
            // contributes 13. The wrapping select gives every row the constant rownum 1.
            strSql.Append(@"
                     SELECT * from (select 1 rownum,t.*  from(SELECT
                                 t_im_check_master.sheet_no,
	                             t_im_check_master.branch_no,
                                 t_bd_branch_info.branch_name,
                                 substring(t_bd_item_info.item_clsno,1,2) as item_clsno,
	                             item_clsname = (select top 1 item_clsname from t_bd_item_cls where item_clsno = substring(t_bd_item_info.item_clsno,1,2)),
                                 sum(t_im_check_detail.recheck_qty) as stock_qty,
                                 sum(t_im_check_detail.real_qty) as check_qty,
                                 sum(t_im_check_detail.real_qty - t_im_check_detail.recheck_qty) as balance_qty,
                                 sum(t_im_check_detail.in_price * t_im_check_detail.real_qty) as check_amt,
                                 sum(t_im_check_detail.sale_price * t_im_check_detail.real_qty) as check_sale_amt,
                                 sum((t_im_check_detail.sale_price - t_im_check_detail.in_price) * t_im_check_detail.real_qty) as plus_amt,
                                 sum(t_im_check_detail.in_price * t_im_check_detail.real_qty * t_bd_item_info.purchase_tax/ ( 1 +  t_bd_item_info.purchase_tax)) as check_notax_amt,
                                 sum(t_im_check_detail.in_price * (t_im_check_detail.real_qty - t_im_check_detail.recheck_qty)) as balance_amt,
                                 sum(t_im_check_detail.sale_price * (t_im_check_detail.real_qty - t_im_check_detail.recheck_qty)) as balance_sale_amt
                                FROM t_im_check_master,
                                     t_im_check_detail,
                                     t_bd_item_info,
                                     t_bd_branch_info
                                WHERE( t_im_check_master.sheet_no = t_im_check_detail.sheet_no ) and
	                                 (t_im_check_master.trans_no = 'DC') and
                                     ( t_im_check_detail.item_no = t_bd_item_info.item_no ) and
                                     ( t_im_check_master.branch_no = t_bd_branch_info.branch_no ) and
                                      ( t_im_check_master.oper_date between @beginDate and @endDate ) and
                                    --( t_im_check_master.branch_no like '{0}' ) and
                                      ( t_im_check_master.branch_no like @stockNo ) and
                                      t_bd_item_info.item_clsno like @item_clsno group by t_im_check_master.sheet_no,
                            t_im_check_master.branch_no,
                            t_bd_branch_info.branch_name,
                            substring(t_bd_item_info.item_clsno,1,2)) t) tb  ");


            // The only {0} placeholder sits inside a -- comment line of the SQL, so the branch
            // prefix lands in commented text and branch filtering rests on @stockNo alone. Braces
            // added anywhere else in the SQL would be read as format items.
            sqlString = string.Format(strSql.ToString(), currentBranchNo + "%");

            return sqlString;
        }

        /// <summary>
        /// Each name here must match a column alias produced by GetSqlString; text columns such as
        /// names are left out of the totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(check_qty) AS check_qty,SUM(check_amt) AS check_amt,SUM(check_notax_amt) AS check_notax_amt ,SUM(check_sale_amt) AS check_sale_amt ,SUM(plus_amt) AS plus_amt ,SUM(stock_qty) AS stock_qty ,SUM(balance_qty) AS balance_qty ,SUM(balance_amt) AS balance_amt ,SUM(balance_sale_amt) AS balance_sale_amt ";
        }

        /// <summary>
        /// 获取sql的paramter
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Without a begin or end date these far-apart defaults stay in place, so the BETWEEN
            // filter lets every sheet through.
            DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? datetiTemp;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                datetiTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (datetiTemp.HasValue)
                    bDate = datetiTemp.Value;
            }
            parms.Add(new SqlParameter("@beginDate", bDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                datetiTemp = conditions["endDate"].ToObject<DateTime?>();
                if (datetiTemp.HasValue)
                {
                    DateTime tempEnd = datetiTemp.Value;
                    DateTime tempNow = DateTime.Now;
                    // An end date of today or later is replaced by time when time has a value.
                    // Earlier dates, or any date when time is null, are stretched to 23:59:59 of
                    // that day so the whole day counts; an end date of yesterday ends at yesterday
                    // 23:59:59.
                    if (DateTime.Compare(tempEnd, tempNow.Date) >= 0 && time.HasValue)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = datetiTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", eDate));

            // stockNo and item_clsno become prefix patterns: a trimmed 01 becomes 01%, matching
            // 0101, and a missing or blank value becomes %, matching everything. Both parameters
            // are always added because the SQL always names them.
            if (conditions.ContainsKey("stockNo") && !string.IsNullOrEmpty(conditions["stockNo"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@stockNo", conditions["stockNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@stockNo", "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_clsno", "%"));
            }


            return parms;
        }



        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }
    }
}
