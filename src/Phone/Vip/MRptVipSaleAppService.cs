/*
 * Builds the SQL for a per-sale member report and a per-sale item breakdown, both run against the
 * sales flow tables. GetSqlString assembles the list query with optional filters and
 * branch-permission clauses, and GetParams supplies the matching @-parameters from the same
 * conditions dictionary. A clause and its parameter are both added only when the key exists and
 * its trimmed value is non-empty, so the two methods must keep the same checks. GetVipSaleDetail
 * reuses GetParams and expects conditions to carry flow_no, which the list query itself never
 * uses.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// 按单(会员)
    /// </summary>
    public class MRptVipSaleAppService : BasePhoneReportAppService<MRptVipSaleDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder subsql = new StringBuilder();

            // One output row per sale flow, member and branch, summed by the GROUP BY appended at
            // the end.
            subsql.Append("SELECT vip.vip_name as vip_name,vip.card_no as card_no,sale.flow_no as flow_no,branch.branch_name as branch_name,");
            // sell_way 'C' counts as zero, 'B' is subtracted and every other value is added; an
            // 'A' line of 30 with a 'B' line of 10 on the same flow gives 20.
            subsql.Append("SUM(( CASE sale.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -sale.sale_money ELSE sale.sale_money END )) AS sale_money  ");
            subsql.Append("FROM t_rm_saleflow sale with(nolock) inner join t_rm_vip_info vip with(nolock)  ");
            subsql.Append("on sale.card_id=vip.card_id inner join t_bd_branch_info branch ");
            // The branch name comes from matching only the first four characters of the sale's
            // branch_no, so sub-branch codes roll up to their four-character parent. The where 1=1
            // lets every later filter start with AND.
            subsql.Append("on left(sale.branch_no,4)=branch.branch_no where 1=1 ");

            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The parameter carries a trailing %, so this is a prefix match on branch_no.
                subsql.Append(" AND sale.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("query") &&
                !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // One @query value is tested against both card number and member name, each as a
                // prefix.
                subsql.Append(" AND (vip.card_no like @query or vip.vip_name like @query ) ");
            }
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subsql.Append(" AND sale.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subsql.Append(" AND sale.oper_date <= @endDate ");
            }

            // The result is concatenated directly into the SQL below; when it is empty, the added
            // AND 1=2 makes the query return no rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//查询可以查看的门店

            // For operator 1001 none of the branch clauses are added. All of these clauses filter
            // on the member's own branch (vip.branch_no), not on the branch where the sale
            // happened.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // When IsBranchHeader is true, the filter allows every branch whose
                        // branch_header equals grantBranch, plus grantBranch itself when its
                        // trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //门店管理机构登录
                            subsql.Append(" AND left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            //其它门店登录
                            subsql.Append(" AND left(vip.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        subsql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    //地区登录
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is used as the contents of an IN list, and branches
                        // with trade_type '1' are then removed from it.
                        subsql.Append(" AND left(vip.branch_no,4) IN(" + grantBranch + ")");
                        subsql.Append(" AND left(vip.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        subsql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部登录
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is only checked for emptiness here. The allowed set is every
                        // branch except those with a header other than '0000' or with trade_type
                        // '1'.
                        subsql.Append(" AND left(vip.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        subsql.Append(" AND 1=2");
                    }
                }
            }

            // Because flow_no is in the grouping, each flow yields one row per member and branch.
            subsql.Append("group by vip.vip_name ,sale.flow_no, branch.branch_name,vip.card_no ");

            return subsql.ToString();
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            //取当前时间
            DateTime? dtNow = DateTime.Now;
            // Parameters are created only for non-blank values, mirroring the checks in
            // GetSqlString. Both callers share this list, so it can hold parameters that a given
            // query does not reference.
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes the match a prefix: a value 12 matches any branch_no starting
                // with 12.
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the lower bound falls back to 1900-01-01.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) value = beginDate.Value;
                lstParam.Add(new SqlParameter("@beginDate", value) { SqlDbType = SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the token converts to null, the upper bound falls back to the year 9999.
                DateTime value = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date at or after the current moment is clamped to the time captured
                    // when the method started.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && dtNow.HasValue)
                    {
                        //当前时间被包含进来了
                        value = dtNow.Value;
                    }
                    else
                    {
                        //判断时间是否包含时分秒
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            value = endDate.Value;
                        }
                        else
                        {
                            // A past date given with no time part, at exactly midnight, is widened
                            // to 23:59:59 of that day, so the whole day is included. A date that
                            // carries a time is kept as given.
                            value = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", value) { SqlDbType = SqlDbType.DateTime });
            }
            return lstParam;
        }
        /// <summary>
        /// 获取业务中的默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by descending flow_no, compared as text.
            return " flow_no desc";
        }

        public List<MRptVipSaleDTO> GetVipSaleDetail(Dictionary<string, JToken> conditions)
        {
            StringBuilder subsql = new StringBuilder(); 
            // item_amount is computed per line before summing. item_price is the highest line
            // price. For two lines of price 10, item_price is 10.
            subsql.Append("select item_name,sum(number) as number,sum(number*item_price) as item_amount,max(item_price) as item_price from (");
            subsql.Append("SELECT b.item_name,");
            // 'B' and 'D' negate only the quantity, so their amount is subtracted. A 'D' line of
            // qty 2 at price 10 gives number -2 and item_amount -20.
            subsql.Append("(CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN  a.sale_price  WHEN 'C' THEN a.sale_price WHEN 'D' THEN a.sale_price END) as item_price, ");
            subsql.Append("(CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ) as number ");
            subsql.Append(" FROM t_rm_saleflow a with(nolock)	inner join	  t_bd_item_info  b with(nolock) ");
            subsql.Append("on a.item_no=b.item_no ");
            subsql.Append("where a.flow_no=@flow_no  ");
            // UNION ALL keeps duplicate rows, so matching lines from t_rm_saleflow and
            // t_rm_order_saleflow are both summed.
            subsql.Append("union all ");
            subsql.Append("select   b.item_name, ");
            subsql.Append("(CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN  a.sale_price  WHEN 'C' THEN a.sale_price WHEN 'D' THEN a.sale_price END) as item_price,");
            subsql.Append("(CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ) as number ");
            subsql.Append("from t_rm_order_saleflow a with(nolock) inner join	 t_bd_item_info b with(nolock) ");
            subsql.Append("on a.item_no=b.item_no ");
            subsql.Append("where a.flow_no=@flow_no ");
            subsql.Append("union all ");
            // Coupon package sales come from payment rows with the given memo text. Because the
            // joins are left joins, an unmatched package row has a null name and null figures.
            subsql.Append("select    c.certbags_name as item_name,");
            subsql.Append("( CASE a.sell_way WHEN 'A' THEN b.certbags_price WHEN 'B' THEN  b.certbags_price  WHEN 'C' THEN b.certbags_price WHEN 'D' THEN b.certbags_price END) AS item_price,");
            subsql.Append("( CASE a.sell_way WHEN 'A' THEN b.sale_num WHEN 'B' THEN -( b.sale_num ) WHEN 'C' THEN b.sale_num WHEN 'D' THEN -( b.sale_num ) END ) AS number ");
            subsql.Append(" from t_rm_payflow a with(nolock) left join	  t_vip_certbags_flow b with(nolock) ");
            subsql.Append(" ON a.flow_no = b.flow_no  	left join t_vip_certbags_set c on c.certbags_id = b.certbags_id  ");
            subsql.Append(" WHERE   (a.flow_no = @flow_no and a.memo = '券包销售') ");
            // Grouping is by name alone, so items or packages with the same name from any of the
            // three sources merge into one line.
            subsql.Append(") t group by t.item_name ");


            List<SqlParameter> sqlParams = GetParams(conditions);
            // SqlQuery maps result columns to DTO properties by name, so the aliases in the SQL
            // must match the property names.
            var resultSql = Repository.Database.SqlQuery<MRptVipSaleDTO>(subsql.ToString(), sqlParams.ToArray());
            List<MRptVipSaleDTO> resultList = resultSql.ToList();
            return resultList;
        }
    }
}
