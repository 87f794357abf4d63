/*
 * Produces a per-branch commission report. The SQL sums signed payflow amounts and visitor counts
 * over each branch's record sheets, then applies one entered rate and one per-person price to
 * those totals. GetSqlString puts the branch and date filters into the inner query. GetParams
 * sends parameters for those same conditions, plus @extract_rate and @person_price, which the
 * select list always uses. The SUM list and the default sort use the outer query's aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchExtractBranchAppService : BaseReportAppService<RptBranchExtractBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query folds each record's payflow rows into one row, so person_num is
            // counted once per record before the outer query sums it per branch; a record with no
            // 'A' or 'B' payments gets sale_amt 0. Example: records of (100, 5 people) and (50, 3
            // people), rate 0.1 and price 2 give sale_amt 150, sale_extract_amt 15, person_num 8,
            // person_extract_amt 16 and all_extract_amt 31.
            string strSql = @"select branch_no,branch_name,sum(sale_amt) as sale_amt,@extract_rate as extract_rate,sum(sale_amt)*@extract_rate as sale_extract_amt,sum(person_num) as person_num,
@person_price as person_price,sum(person_num)*@person_price as person_extract_amt,sum(sale_amt)*@extract_rate+sum(person_num)*@person_price as all_extract_amt 
from (
select s.record_no,b.branch_no,b.branch_name,isnull(sum(case p.sell_way when 'A' then p.sale_amount when 'B' then -p.sale_amount end),0) as sale_amt,
s.person_num
from t_rm_record_sheet s
left join t_bd_branch_info b on b.branch_no = s.branch_no
left join t_rm_payflow p on p.record_no = s.record_no
where 1 = 1 {0}
group by b.branch_no,b.branch_name,s.record_no,s.person_num
) t
group by branch_no,branch_name  ";

            #region 查询条件
            // 'where 1 = 1' lets every clause begin with ' AND '. The filters act on record sheets
            // before the per-record grouping.
            StringBuilder where = new StringBuilder();
            // 分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(@" AND b.branch_no like @branch_no ");
            }
            // 开始时间；
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.recept_date >= @beginDate");
            }
            // 结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(@" AND s.recept_date <= @endDate");
            }
            #endregion

            // {0} is the only format item in the text, so any other brace added to this SQL must
            // be doubled.
            string sql = string.Format(strSql, where);
            return sql;
        }


        protected override string GetSumSqlString()
        {
            return "SUM(person_num) AS person_num,SUM(sale_extract_amt) AS sale_extract_amt,SUM(person_extract_amt) AS person_extract_amt,SUM(sale_amt) AS sale_amt,SUM(all_extract_amt) AS all_extract_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 设置查询变量；
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            DateTime defaultBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime defaultEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null) defaultBeginDate = begin.Value;
            }
            list.Add(new SqlParameter("@beginDate", defaultBeginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    DateTime endTime = end.Value;
                    // A given end date of today or later becomes the supplied time, if any;
                    // otherwise the range ends at 23:59:59 of the chosen day.
                    if (DateTime.Compare(endTime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        defaultEndDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", defaultEndDate));

            //分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes a prefix match, so '01' also takes '0101'.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //提成比例 
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // The rate multiplies each branch's summed sales directly.
                list.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // With no rate entered, the parameter is typed and holds DBNull, so it goes to SQL
                // as NULL and every commission column using it comes out NULL, not zero.
                list.Add(new SqlParameter("@extract_rate", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }
            //人头提成价
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else
            {
                // With no price, person_price, person_extract_amt and all_extract_amt are NULL for
                // every branch.
                list.Add(new SqlParameter("@person_price", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }

            return list;
        }
    }
}
