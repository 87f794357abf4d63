/*
 * Produces a sales analysis by branch and top-level item class from t_rm_daysum daily summaries,
 * with sale, return, gift and discount totals and a split of net amount into pre-tax and tax
 * parts. GetSqlString builds the grouped inner query and its WHERE text, and GetParams binds the
 * matching values under the same key tests. The group, sum and sort methods give the base group
 * report its subtotal columns and order. Query runs the base query and then drops subtotal rows
 * when the caller turns them off.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisBigClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// {0} takes the whole WHERE clause, or nothing. {1} is the class prefix length, and the
        /// same value must be used in the select list and in GROUP BY. The derived columns work
        /// like this: sum_qty is sale minus return plus gift quantity, and sum_amt is sale minus
        /// return amount. not_tax_amt is the net amount divided by (1 + sale_tax), and tax_amt is
        /// the net amount minus that. For net 113 with sale_tax 0.13, not_tax_amt is 100 and
        /// tax_amt is 13. When sale_tax is null the divisor is 1, so 100 splits into 100 and 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlstr = @"select 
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
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt
                                                               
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

            //条件部分
            StringBuilder builder = new StringBuilder();
            // Every clause begins with AND, because the collected text is placed after "WHERE
            // 1=1". Each key adds its clause only when it is present and not blank after trimming.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This filters on the full item class code with a prefix pattern, while the output
                // groups by only the first {1} characters.
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //百货超市组织类型标识
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // This keeps rows whose branch number's first four characters equal a branch_no in
                // t_bd_branch_info with the requested trade_type. A null branch number becomes an
                // empty string and matches only if such a branch_no exists.
                builder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // The branch, item-class and item-brand privilege texts are appended after the user
            // filters. If any of them is non-empty, a WHERE clause is produced even when no user
            // filter was given.
            string privilegeSql = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(privilegeSql);

            string itemClsPrivilegeSql = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(itemClsPrivilegeSql);

            string itemBrandPrivilegeSql = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(itemBrandPrivilegeSql);

            // The WHERE keyword is added only when some text was collected. Otherwise {0} is empty
            // and every summary row is grouped.
            string conditionSql = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";

            //格式化sql string
            string qryStr = string.Format(sqlstr, conditionSql, "2");
            return qryStr;
        }

        protected override string GetSumSqlString()
        {
            // These nine sums leave out not_tax_amt and tax_amt, so this text produces no total
            // for those two columns.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // The keys match the nine columns in GetSumSqlString, and not_tax_amt and tax_amt are
            // not among them.
            return new Dictionary<string, SumExpression>() { 
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // This grouping order, branch class and then branch, matches the default sort, so the
            // base report groups and sorts on the same columns.
            return new List<string>() { "branch_clsno", "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // An empty list adds no extra ordering fields of its own.
            List<string> orderByFields = new List<string>();
            return orderByFields;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listPar = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the conversion yields no value, this early fallback keeps the lower bound
                // from excluding anything.
                DateTime beginDateValue = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDateValue = beginDate.Value;
                listPar.Add(new SqlParameter("@beginDate", beginDateValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateValue = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, given with a caller-supplied time, is capped
                    // at that time, so the range stops at the moment passed in. If time is null,
                    // or the date is in the past, the date is extended to the end of its own day.
                    if (endDate.Value.Date >= DateTime.Now.Date && time != null)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        // This adds 23:59:59 to the given value. A bare date ends at 23:59:59 that
                        // day, so a row stamped later within that final second is excluded. A date
                        // that already has a time part moves later by the same amount.
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listPar.Add(new SqlParameter("@endDate", endDateValue));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the branch, item-class and branch-class filters prefix
                // matches.
                listPar.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listPar.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            /*添加百货或超市类型查询*/
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // trade_type is compared with equality, so it gets no wildcard.
                listPar.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return listPar;
        }

        protected override string GetDefaultSort()
        {
            // This is the same column pair as GetGroupByFields, so default sorting follows the
            // grouping.
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> retList = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum is true when the key is missing or null. Otherwise it is true only for the
            // string "1", so "0" or any other value removes the subtotals.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)//移除分组小计
            {
                // Rows are removed when branch_no or branch_clsno contains the subtotal marker.
                // Null values are skipped, and ordinary data rows are left in place.
                retList.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                retList.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return retList;
        }
    }
}
