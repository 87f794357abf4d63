/*
 * Builds the member sales ranking, grouped by brand, class or item depending on the rank_type
 * condition. Each query sums net quantity and net money per group from the sale-flow rows of
 * member cards. It divides each group's money by the grand total of the same filtered rows to get
 * the group's share. GetSqlString collects the branch grant from GrantByBranch and the operator's
 * brand or class grant into strWhere, which fills both {0} slots. GetParams always supplies
 * @beginDate and @endDate and rejects a request without rank_type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 会员消费数据钻取分析
    /// </summary>
    public class RptVipSaleRankAnalysisAppservice : BasePhoneReportAppService<RptVipSaleRankAnalysisDTO>
    {
        /// <summary>
        /// Returns an empty string when rank_type is missing or is not rank_brand, rank_cls or
        /// rank_item. Every template repeats {0} in the totals subquery e and in the outer WHERE,
        /// so the denominator of sale_per is filtered exactly like the numerator. Filter fragments
        /// may therefore use only aliases a, b, d and bd, which exist in both places.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder strWhere = new StringBuilder();
            //构造操作员-品牌小类权限SQL
            OperGrantService operSrv = new OperGrantService();
            
            sql = "";
            if (conditions.ContainsKey("rank_type") && !string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim()))
            {
                string rankType = conditions["rank_type"].ToObject<string>().Trim();
                if(rankType=="rank_brand")
                {
                    // sell_way 'B' rows count negative for both quantity and money. 'C' rows add
                    // quantity but no money. sale_per is a group's money over e.allsale_money, or
                    // 0 when that total is 0: a brand selling 250 out of 1000 shows 0.25. Subquery
                    // e yields a single row, joined on 1=1 to every sale row. It is listed in
                    // GROUP BY so it can be selected. The first column carries no alias.
                    sql = @" SELECT  left(b.item_brand,2) ,
                                            dbo.fn_get_brand_name(left(b.item_brand,2)) AS code_name ,        
                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
                                            sale_per = (case e.allsale_money when 0 then 0 else 
			                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)
                                    FROM    t_rm_saleflow a with(nolock) 
                                            inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                            inner join t_rm_vip_info d with(nolock) on a.card_id = d.card_id 
		                                    inner join t_bd_branch_info bd with(nolock) on  d.branch_no = bd.branch_no 
		                                    left outer join 
                                            (
                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                                                FROM    t_rm_saleflow a with(nolock) 
                                                        inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                                        inner join t_rm_vip_info d with(nolock) on a.card_id = d.card_id
                                                        inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no  
                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  
                                            ) e on 1=1
                                         WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  ";
                    // With brand_one_level_6bit set to "1", rows are grouped by the whole
                    // item_brand, so several rows can show the same two-character code and name.
                    // Otherwise they are grouped by the same two-character prefix that is
                    // selected.
                    string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                    if (brandOneLevel == "1")
                    {
                        sql += " GROUP BY b.item_brand,e.allsale_money order by sale_money desc ";
                    }
                    else
                    {
                        sql += " GROUP BY left(b.item_brand,2),e.allsale_money order by sale_money desc ";
                    }
                }
                else if (rankType=="rank_cls")
                {
                    // Groups by the first two characters of item_clsno and names them through
                    // fn_get_cls_name. The net money, quantity and share rules match the brand
                    // query.
                    sql = @" SELECT  left(b.item_clsno,2) ,
                                            dbo.fn_get_cls_name(left(b.item_clsno,2)) AS code_name ,        
                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
                                            sale_per = (case e.allsale_money when 0 then 0 else 
			                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)
                                    FROM    t_rm_saleflow a with(nolock) 
                                            inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                            inner join t_rm_vip_info d with(nolock) on a.card_id = d.card_id 
		                                    inner join t_bd_branch_info bd with(nolock) on  d.branch_no = bd.branch_no 
		                                    left outer join 
                                            (
                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                                                FROM    t_rm_saleflow a with(nolock) 
                                                        inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                                        inner join t_rm_vip_info d with(nolock) on a.card_id = d.card_id
                                                        inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no  
                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  
                                            ) e on 1=1
                                        WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  
                                    GROUP BY left(b.item_clsno,2),e.allsale_money 
                                    order by sale_money desc ";
                }
                else if(rankType=="rank_item")
                {
                    // Groups by item_no, giving one row per item, with the same net and share
                    // rules as the other rankings.
                    sql = @" SELECT b.item_no ,
                                            dbo.fn_get_item_name(b.item_no) AS code_name ,        
                                            sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                                            sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
                                            sale_per = (case e.allsale_money when 0 then 0 else 
			                                                            SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)/e.allsale_money end)
                                    FROM    t_rm_saleflow a with(nolock) 
                                            inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                            inner join t_rm_vip_info d with(nolock) on a.card_id = d.card_id 
		                                    inner join t_bd_branch_info bd with(nolock) on  d.branch_no = bd.branch_no 
		                                    left outer join 
                                            (
                                                SELECT  allsale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                                                FROM    t_rm_saleflow a with(nolock) 
                                                        inner join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                                                        inner join t_rm_vip_info d  with(nolock) on a.card_id = d.card_id
                                                        inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no  
                                                WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  
                                            ) e on 1=1
                                        WHERE 1=1 AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate {0}  
                                    GROUP BY b.item_no,e.allsale_money 
                                    order by sale_money desc ";
                }
            }

            // The branch restriction is built for alias a's branch_no, so the grant follows the
            // sale-flow row's branch rather than bd, the branch on the member record.
            string strWhereByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strWhereByBranch);

            //品牌，小类权限
            //构造  品牌小类授权SQL
            string data_grant_con;

            DataRightType dataRight;
            string brandOrCls;
            // The brand or class grant is added only when UsePriceDataAuthorization is on. With it
            // on and nothing granted, AND 1=2 empties the result.
            bool useDataGrant = this.UsePriceDataAuthorization();
            bool hasData = this.CheckDataGrant(currentOperId, out dataRight, out brandOrCls);

            if (useDataGrant)
            {
                if (hasData)
                {
                    // Setting "1" matches full brand codes; otherwise a granted code matches
                    // brands whose first two or first one characters equal it. Unlike the stock
                    // report, the fragment lands directly in the outer AND chain, so the
                    // parentheses keep each OR from widening the WHERE.
                    if (dataRight == DataRightType.Brand)
                    {
                        data_grant_con = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (data_grant_con == "1")
                        {
                            strWhere.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrCls);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrCls);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        // Class grants use the same two-or-one character prefix match on
                        // item_clsno, wrapped in parentheses for the same reason.
                        strWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrCls);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }

            // Both {0} slots receive the same accumulated text, which keeps the share numerator
            // and denominator consistent.
            string strSql = String.Format(sql, strWhere);
            return strSql;
        }

        /// <summary>
        /// Throws an Exception when rank_type is missing or blank, before any date parameter is
        /// built.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? sysDateTime = DateTime.Now;
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("rank_type") && !string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim()))
            {
            }
            else
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            DateTime? searchBeginDate;
            // Both date parameters are always added. A missing or blank beginDate gets the fixed
            // early default, so @beginDate is never absent from the command.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                searchBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(1900, 1, 1, 0, 0, 0);
                //获取时间，一定不为空
                if (searchBeginDate != null)
                    datetime = searchBeginDate.Value;

                paramsList.Add(new SqlParameter("@beginDate", datetime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                paramsList.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            // A missing endDate gets the fixed far-future default. Otherwise a value at or after
            // now is clamped to sysDateTime. A past value with a time part is used as is, and a
            // past bare date is moved to 23:59:59 of that day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                searchBeginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (searchBeginDate != null)
                {
                    if (DateTime.Compare(searchBeginDate.Value, DateTime.Now) >= 0)
                    {
                        if (sysDateTime != null)
                            datetime = sysDateTime.Value;
                    }
                    else
                    {
                        DateTime endDate = searchBeginDate.Value;//此处一定有值（前一个if）
                        //条件：选择的是历史日
                        if (endDate.TimeOfDay.Ticks > 0)
                        {
                            datetime = searchBeginDate.Value;
                        }
                        else
                        {
                            datetime = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }

                paramsList.Add(new SqlParameter("@endDate", datetime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                paramsList.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            
            return paramsList;
        }

        /// <summary>
        /// Returns no default sort; each template already ends with ORDER BY sale_money desc.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
