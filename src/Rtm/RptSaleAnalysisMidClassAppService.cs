/*
 * Builds a sales report that sums daily sales rows per branch and per item class, with class codes
 * cut to their first four characters. It serves a grouped-report base class and fills it in
 * through overrides. GetSqlString assembles the detail query text and its WHERE filter, while
 * GetParams supplies the matching SqlParameter values from the same conditions dictionary, so the
 * two must test the same keys in the same way. The system setting sale_class_profit switches
 * gross-profit columns on or off; GetSqlString, GetSumSqlString and GetSumDictionary each read it,
 * so they agree on whether avg_profit_amt exists. Query runs the base query and can strip subtotal
 * rows afterwards.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 单位分类销售分析查询
    /// </summary>
    public class RptSaleAnalysisMidClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the full SQL text: the chosen template gets the WHERE clause at {0} and the
        /// class code length "4" at {1}. The condition keys tested here decide which @ placeholders
        /// appear, and GetParams must add a parameter for each of them under the same tests.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 定义SQL语句
            // Only the exact value "1" enables profit columns; the default "0" or any other value
            // selects the plain template.
            bool isclsProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0") == "1";
            string sTradeVersions = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1");
            string sql = "";
            if (isclsProfit)
            {
                // Profit variant, summed per branch and four-character class. avg_profit_amt
                // subtracts (sold - returned + given) quantity times cost_price from the net
                // amount. For example, sale 100, return 10 and quantities 10/1/1 at cost 8 give 90
                // - 10*8 = 10. The CASE yields 0 for rows with supplier flag 'C' and a zero or
                // null sup_ly_rate. profit_rate divides by so_amt and falls back to 0 when so_amt
                // is 0, so the example gives 10 / 90 ≈ 0.111. The cost row is joined on date, the
                // branch code's first four characters and the item number returned by
                // fn_get_conver_item.
                sql = @"select 
                               cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                           
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,       
                               cls.pre_amt,                        
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,
                               (cls.sale_amt - cls.ret_amt ) as sum_amt,                        
                                cls.not_tax_amt,            --不含税金额 
	                            cls.tax_amt,                 --税额 
                                profit_rate = (CASE cls.so_amt WHEN 0 THEN 0 ELSE cls.avg_profit_amt / cls.so_amt END),
                                cls.avg_profit_amt --毛利   
                        FROM
                        ( SELECT 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
	                            t_bd_branch_info.branch_name,	                           
                                left(t_bd_item_info.item_clsno,{1}) as item_clsno, 
                                item_clsname = dbo.fn_get_cls_name(left(t_bd_item_info.item_clsno,{1})),                          
	                            isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                            isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                            isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                            isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                            isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                                isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                                isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                                isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                                isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt,

                                SUM(t_rm_daysum.sale_amt - t_rm_daysum.ret_amt) AS so_amt ,                                
                                SUM(
                                    CASE WHEN ISNULL(a.sup_ly_rate,0)=0 AND a.item_sup_flag='C' THEN 0
                                    ELSE (t_rm_daysum.sale_amt - t_rm_daysum.ret_amt - ( t_rm_daysum.sale_qty - t_rm_daysum.ret_qty + t_rm_daysum.giv_qty ) * a.cost_price)
                                    END 
							  ) AS avg_profit_amt

                          FROM t_rm_daysum with(nolock) left join t_bd_item_info with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no

                            left join t_da_jxc_daysum a with(nolock) on t_rm_daysum.oper_date= a.oper_date and left(t_rm_daysum.branch_no,4)=a.branch_no and dbo.fn_get_conver_item(t_rm_daysum.item_no)=a.item_no 

                            left join t_bd_item_cls with(nolock) on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba with(nolock) on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";
                    }
            else
            {
                // Plain variant with the same grouping and amounts but no cost join, so it has no
                // profit_rate or avg_profit_amt columns. In both variants not_tax_amt divides the
                // net amount by (1 + sale_tax), so 113 at a rate of 0.13 gives 100, and tax_amt is
                // the remaining 13. A null rate counts as 0.
                sql = @"select 
                               cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                           
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,       
                               cls.pre_amt,                        
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,
                               (cls.sale_amt - cls.ret_amt ) as sum_amt,                        
                                cls.not_tax_amt,            --不含税金额 
	                            cls.tax_amt                 --税额 
                        FROM
                        ( SELECT 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
	                            t_bd_branch_info.branch_name,	                           
                                left(t_bd_item_info.item_clsno,{1}) as item_clsno, 
                                item_clsname = dbo.fn_get_cls_name(left(t_bd_item_info.item_clsno,{1})),                          
	                            isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                            isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                            isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                            isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                            isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                                isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                                isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                                isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                                isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt,

                                SUM(t_rm_daysum.sale_amt - t_rm_daysum.ret_amt) AS so_amt 

                          FROM t_rm_daysum with(nolock) left join t_bd_item_info with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_item_cls with(nolock) on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba with(nolock) on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";
            }
            // Each clause starts with " AND" so it can follow the "1=1" anchor built below. A
            // condition is skipped when its key is missing or its text trims to empty. Both date
            // bounds are inclusive.
            StringBuilder filter = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            // These LIKE filters match by prefix because GetParams appends "%" to each value.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose branch code's first four characters equal the branch_no of some
                // branch with the given trade_type.
                filter.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // The strings returned by the three grant helpers are appended unchanged, so a
            // non-empty result must bring its own leading " AND". Each helper is told the table
            // and column its filter applies to.
            string sqlBranchCondition = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(sqlBranchCondition);

            string sqlItemClassCondition = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(sqlItemClassCondition);
            string sqlItemBrandCondition = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(sqlItemBrandCondition);

            // The four-character minimum on item_clsno is added only when some filter text exists.
            // With no conditions and empty grant strings, whereSql is empty and the query has no
            // WHERE clause at all, so shorter class codes are kept and grouped under their full
            // code.
            string whereSql = filter.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", filter.ToString(), "4") : "";


            // The same "4" fills {1} here and the length check above, so the GROUP BY cut and the
            // minimum length use one width. Changing the width means changing both literals.
            string sqlResult = string.Format(sql, whereSql, "4");

            return sqlResult;

            #endregion
        }
        /// <summary>
        /// Returns the column list of sums, matching GetSumDictionary. avg_profit_amt appears only
        /// when profit is on, and the derived columns profit_rate, not_tax_amt and tax_amt are not
        /// summed here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            bool isclsProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0") == "1";
            if (isclsProfit)
            {
                return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\n                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,\r\n                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,\r\n                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,\r\n                     SUM(sum_amt) AS sum_amt,SUM(avg_profit_amt) AS avg_profit_amt";
            }
            else
            {
                return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\n                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,\r\n                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,\r\n                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,\r\n                     SUM(sum_amt) AS sum_amt";
            }
        }

        /// <summary>
        /// 获取求和的列
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Read here as in GetSqlString, so avg_profit_amt is summed only when the query
            // produces that column.
            bool isclsProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0") == "1";

            Dictionary<string, SumExpression> dictionary = new Dictionary<string, SumExpression>();
            dictionary.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dictionary.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dictionary.Add("ret_qty", new SumExpression("SUM(ret_qty)"));
            dictionary.Add("ret_amt", new SumExpression("SUM(ret_amt)"));
            dictionary.Add("giv_qty", new SumExpression("SUM(giv_qty)"));
            dictionary.Add("giv_amt", new SumExpression("SUM(giv_amt)"));
            dictionary.Add("pre_amt", new SumExpression("SUM(pre_amt)"));
            dictionary.Add("sum_qty", new SumExpression("SUM(sum_qty)"));
            dictionary.Add("sum_amt", new SumExpression("SUM(sum_amt)"));
            if (isclsProfit)
            {
                dictionary.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            }
            return dictionary;
        }
        /// <summary>
        /// Grouping keys for the grouped report: branch class, then branch.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_clsno", "branch_no" };
        }
        /// <summary>
        /// Returns an empty list, so this service adds no ordering fields of its own.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> lists = new List<string>();
            return lists;
        }
        /// <summary>
        /// Builds parameters for the placeholders GetSqlString emitted, using identical key and
        /// empty-text tests. time is the cut-off used when the end date reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the lower bound falls back to a fixed early date
                // so the clause still has a value; a parsed date keeps its own time part.
                DateTime startDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    startDate = (DateTime)beginDate;
                paras.Add(new SqlParameter("@beginDate", startDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Same fallback for the upper bound, using a far-future date when the token
                // converts to null.
                DateTime stopDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with time supplied, is bounded by time
                    // instead of the end of that day. For example, endDate today and time 14:30
                    // gives stopDate 14:30 today, and a future endDate is also cut to 14:30 today.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        stopDate = (DateTime)time;
                    }
                    else
                    {
                        // Otherwise the bound is the end date plus 23:59:59, which covers that
                        // whole day when its time part is midnight.
                        stopDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paras.Add(new SqlParameter("@endDate", stopDate));
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE into a prefix match, so "01" matches branch
                // codes "0101" and "0102".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Unlike the other three filters, the trade type is passed without "%" because it
                // is compared with "=" inside the subquery.
                paras.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paras;
        }

        /// <summary>
        /// The default ordering follows the group keys, so rows of one branch class stay together,
        /// ordered by branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        /// <summary>
        /// Calls the base query with all arguments unchanged, then filters the returned list in
        /// place.
        /// </summary>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is missing or its token is null. When present,
            // only "1" keeps it true, so any other value removes subtotal rows.
            bool is_hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!is_hasSum)
            {
                // Rows count as subtotals when branch_no or branch_clsno contains the text 小计
                // (subtotal). Null values are checked first so Contains is never called on null,
                // and both fields are checked because either can carry the marker.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }
    }
}
