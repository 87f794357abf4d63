/*
 * Builds the SQL for a per-store, per-brand sales report, along with its parameters, total
 * expressions and grouping fields, for the base report class. It only counts sale lines whose flow
 * has a payment row matched to an order in t_order_bill_weixin. The operator's grants come in as
 * SQL fragments from GrantByClass, GrantByBrand and GrantByBranch. GetSqlString and GetParams test
 * the same condition keys in the same way, so each @name placeholder in the text gets exactly one
 * SqlParameter. Changing a check in one means changing it in the other. Query defers to the base
 * class and then can strip rows labelled 小计 from what it returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 销售分析报表（品牌）
    /// </summary>
    public class RptSaleAnalysisBrandWeixinAppService : BaseGroupReportAppService<RptSaleAnalysisBrandWeixinDTO>
    {
        /// <summary>
        /// Returns an outer select over the aggregated derived table cls, giving one row per store
        /// class, store and brand. The {0} slot sits inside the derived table before GROUP BY. The
        /// date, store and branch-grant filters placed there therefore restrict sale lines before
        /// summing, not the finished totals.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // In the aggregates, sell_way 'A' rows count as sales and 'B' rows as returns, each
            // rounded to 4 places. sum_amt is sale minus return, so sales 500 and returns 50 give
            // 450. The untaxed amount is money / (1 + sale_tax), with the tax as the remainder,
            // and both are negated for returns: 113 at rate 0.13 splits into 100 and 13. Any other
            // sell_way adds to not_tax_amt, tax_amt and pre_amt but to no sale or return column.
            StringBuilder sqlStr = new StringBuilder();
            #region 内层子查询

            // The subquery keeps each sale line once even when several pay rows or messaging-shop
            // orders match its flow through the OR join, so amounts are not multiplied by the join
            // fan-out.
            sqlStr.Append(@"
                select cls.branch_no,
	                           cls.branch_name,
	                           cls.branch_clsno,
                               cls.branch_clsname,
	                           cls.item_brand,
                               cls.item_brandname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.pre_amt,
                               (cls.sale_qty - cls.ret_qty ) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额                                  
                        FROM
                        ( SELECT 
                               t_bd_branch_info.branch_clsno,
                               t_bd_branch_area.branch_clsname,
                               a.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               t_bd_item_brand.item_brand,
	                           t_bd_item_brand.item_brandname,                              
                               round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                               round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                               round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                               round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                               round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) else (a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) end ),4) as not_tax_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) end ),4) as tax_amt
                          FROM (select a.flow_no, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
where exists (select 1 from t_rm_payflow pay with(nolock)
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id
where pay.flow_no = a.flow_no) ) a");

            // This is an inner join, so sale lines whose item_no has no item row drop out. It
            // supplies sale_tax for the tax split and item_brand for the brand lookup. Whatever
            // text the two grant helpers return lands directly after this ON condition.
            sqlStr.Append(@" inner join t_bd_item_info on a.item_no = t_bd_item_info.item_no ");
            string strGrant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlStr.Append(strGrant);
            string strGrant1 = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlStr.Append(strGrant1);
            // When the system value brand_one_level_6bit is "1" the brand must match exactly.
            // Otherwise LIKE with the trailing % added in GetParams gives a prefix match, so "01"
            // also matches "0102". GetParams reads the same setting, and both must keep the same
            // rule.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brandOneLevel6BitSystemValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLevel6BitSystemValue == "1")
                {
                    sqlStr.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    sqlStr.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }
            }

            // Conditions appended to this inner join's ON clause act as row filters, because a
            // sale line with no matching branch row is dropped either way.
            sqlStr.Append(@" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlStr.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // Keeps stores whose first four characters of branch_no equal the branch_no of some
            // branch with trade_type @trade_type. A null branch_no is treated as ''.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sqlStr.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            #region 加入连锁体系
            // Brand and store-class lookups are left joins, so sales with an unknown brand or
            // class still count. Because the brand key grouped on comes from t_bd_item_brand, all
            // unknown brands of one store collapse into a single group with null brand code and
            // name.
            sqlStr.Append(@" left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand                            
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                             GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                t_bd_branch_area.branch_clsname,
                                a.branch_no,
                                t_bd_branch_info.branch_name,                               
                                t_bd_item_brand.item_brand,
                                t_bd_item_brand.item_brandname
                        ) cls ");
            #endregion
            #endregion
            #region 外层where条件
            // These fragments reference the derived-table alias a and end up in the {0} slot, not
            // in a WHERE on the outer select.
            StringBuilder whereSqlStr = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.branch_no LIKE @branch_no");
            }
            // The branch grant is appended whether or not any other filter is set.
            string grantStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereSqlStr.Append(grantStr);
            #endregion
            // 1=1 lets every fragment begin with AND. With nothing collected, {0} becomes empty
            // and no WHERE is emitted.
            string whereSql = whereSqlStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSqlStr.ToString()) : "";
            // All text appended to sqlStr, grant fragments included, passes through string.Format
            // here, so literal braces in it would be read as placeholders.
            string sqlQuery = string.Format(sqlStr.ToString(), whereSql);
            return sqlQuery;
        }

        /// <summary>
        /// The seven expressions match the keys of GetSumDictionary. Neither includes not_tax_amt
        /// or tax_amt, so those two columns have no total expression here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},
                {"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},
                {"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")},
            };
        }

        /// <summary>
        /// Store class then store, the same order GetDefaultSort returns. GetOrderByFields adds no
        /// fields of its own.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>
            {
                 "branch_clsno",
                "branch_no"
            };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }

        /// <summary>
        /// Creates only the parameters GetSqlString references, under the same key checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to a fixed early date,
                // leaving the lower bound effectively open.
                DateTime? beginDt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime paraBeginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDt != null) paraBeginDt = (DateTime)beginDt;
                listParam.Add(new SqlParameter("@beginDate", paraBeginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDt = conditions["endDate"].ToObject<DateTime?>();
                DateTime paraEndDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDt != null)
                {
                    // An end date of today or later is capped at time when time is given.
                    // Otherwise the bound is the last whole second of the chosen day, so a past
                    // day D gives D 23:59:59. A null conversion falls back to a far-future date.
                    if (DateTime.Compare((DateTime)endDt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        paraEndDt = (DateTime)time;
                    }
                    else
                    {
                        paraEndDt = ((DateTime)endDt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParam.Add(new SqlParameter("@endDate", paraEndDt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in the WHERE a prefix match: "01" becomes "01%"
                // and also matches store "0101".
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brandOneLevel6BitSystemValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLevel6BitSystemValue == "1")
                {
                    listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Same prefix rule for the store class filter on the branch join.
                listParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // trade_type is compared with =, so it gets no wildcard.
                listParam.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return listParam;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        /// <summary>
        /// 根据传入的参数查询
        /// </summary>
        public override List<RptSaleAnalysisBrandWeixinDTO> Query(Dictionary<int, object> mapping,int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisBrandWeixinDTO> list = base.Query( mapping,pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is missing or null. When present, only the
            // string "1" keeps the labelled rows.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // A row goes if either key contains 小计. Rows whose keys are null are kept.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;

        }
    }
}
