/*
 * Builds the query and parameters for a per-category report of approved XQ sheet lines. It joins
 * each line's item to its class and sums real_qty as old_weight and order_qty as new_weight, with
 * their ratio. GetSqlString writes optional filters that reference named parameters, and GetParams
 * reads the same conditions dictionary to supply them. GrantByBranch yields row-rights text that
 * string.Format places at {0} in the WHERE clause, after all filters are appended. Totals and sort
 * expressions come from GetSumSqlString and GetDefaultSort.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptXianqieClsAppService : BaseReportAppService<RptXianqieClsDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = new StringBuilder();
            sql.Append(" SELECT  t_bd_item_cls.item_clsno as item_clsno, ");
            sql.Append(" t_bd_item_cls.item_clsname as item_clsname,  ");
            sql.Append(" SUM(ISNULL(t_im_sheet_detail.real_qty, 0)) AS old_weight,");
            sql.Append("SUM(ISNULL(t_im_sheet_detail.order_qty, 0)) AS new_weight,");
            // When old_weight sums to 0, the divisor is new_weight, so 0 old and 5 new give 1.
            // When both are 0, NULLIF makes the divisor NULL and the outer ISNULL returns 0,
            // unlike the per-item report. Otherwise 10 old and 12 new give 12 / 10.
            sql.Append("ISNULL(SUM(ISNULL(t_im_sheet_detail.order_qty, 0)) / (case SUM(ISNULL(t_im_sheet_detail.real_qty, 0)) when 0 then NULLIF(SUM(ISNULL(t_im_sheet_detail.order_qty, 0)), 0)  else SUM(ISNULL(t_im_sheet_detail.real_qty, 0)) end), 0) as zh_rate ");
            sql.Append(" FROM    t_im_sheet_detail ");
            sql.Append(" INNER JOIN t_im_sheet_master ON t_im_sheet_master.sheet_no = t_im_sheet_detail.sheet_no ");
            sql.Append(" INNER JOIN t_bd_item_info ON  t_im_sheet_detail.item_no = t_bd_item_info.item_no ");
            // The inner joins drop lines whose item or class row is missing. Literal braces in
            // this SQL must be doubled for string.Format.
            sql.Append(" INNER JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno  where t_im_sheet_master.trans_no = 'XQ' AND t_im_sheet_master.approve_flag='1' and t_im_sheet_detail.db_no='-' {0}  ");
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Style 120 gives oper_date as yyyy-mm-dd text, so the bounds compare as strings
                // in that format and endDate spans its whole day.
                sql.Append(" AND  CONVERT(nvarchar(10),t_im_sheet_master.oper_date,120)  >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sql.Append(" AND  CONVERT(nvarchar(10),t_im_sheet_master.oper_date,120)  <= @endDate ");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND  t_im_sheet_detail.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                // Filters on the item's class code; GetParams adds %, so 01 also matches codes
                // such as 0102.
                sql.Append(" AND  t_bd_item_info.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND  t_im_sheet_master.branch_no like @branch_no ");
            }
            // Groups per class, so each row sums all matching items of that class.
            sql.Append(" GROUP BY t_bd_item_cls.item_clsno,t_bd_item_cls.item_clsname ");
            var dataParamters = new StringBuilder();
            var grant = GrantByBranch("t_im_sheet_master", "branch_flag", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dataParamters.Append(grant);
            string str = string.Format(sql.ToString(), dataParamters.ToString());
            return str;
        }
        /// <summary>
        /// Supplies parameters under the names GetSqlString writes. Date strings go in trimmed, and
        /// code values get a trailing % for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim() ?? ""));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim() ?? ""));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            if (conditions.ContainsKey("branch_no"))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            return paramList;
        }
        /// <summary>
        /// Only the two weight sums get totals; zh_rate has none.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(old_weight) AS old_weight,SUM(new_weight) AS new_weight";
        }
        protected override string GetDefaultSort()
        {
            // Sorts by the item_clsno alias, highest code first.
            return " item_clsno desc ";
        }
    }
}
