/*
 * Builds a store sales report grouped by store and by a six-character item class prefix, reading
 * from the daily sales summary table. GetSqlString assembles the T-SQL text and GetParams binds
 * values for it; both apply the same presence-and-non-empty test to each condition key, so each
 * @name placeholder added for a key gets a matching parameter. The system setting
 * "sale_class_profit" is read separately in GetSqlString, GetSumSqlString and GetSumDictionary,
 * and decides whether gross-profit columns exist, so all three must keep the same choice or totals
 * would name columns the query lacks. Query delegates to base.Query and then strips subtotal rows
 * unless hasSum asks for them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店销售分析统计-按小类
    /// </summary>
    public class RptSaleAnalysisSmallClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Picks one of two query templates, then fills {0} with the WHERE clause built from the
        /// conditions and grant filters and {1} with "6", the class prefix length used by LEFT in
        /// the select list and GROUP BY. For example, an item_clsno of "0102030405" is reported and
        /// grouped as "010203". The templates contain no other braces, which string.Format would
        /// otherwise reject.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only the exact value "1" turns on the profit columns; the default "0" and any other
            // value select the plain template.
            bool saleClassProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0", true) == "1" ? true : false;

            //签收为零售的系统参数（改为 1：零售）
            string tradeVersions = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1", true);

            string cmdTxt = "";

            // The profit template adds a left join to t_da_jxc_daysum, matched on the same date,
            // the first four characters of branch_no and the converted item number, and computes
            // avg_profit_amt as net amount minus (sale_qty - ret_qty + giv_qty) * cost_price. For
            // example, sale_amt 100, ret_amt 10, quantities 10, 1, 1 and cost_price 6 give 90 -
            // 10*6 = 30, and profit_rate = 30 / 90; so_amt of 0 gives a rate of 0. Rows with
            // item_sup_flag 'C' and a zero or null sup_ly_rate add 0 profit. In both templates
            // not_tax_amt is net / (1 + sale_tax), so net 113 at sale_tax 0.13 gives 100 and
            // tax_amt 13.
            if (saleClassProfit)
            {
                //各门店各小类的各项数据汇总，为了和相关汇总报表一致，加入税额和不含税金额
                cmdTxt = @"select 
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
                                isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt  ,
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
                //各门店各小类的各项数据汇总，为了和相关汇总报表一致，加入税额和不含税金额
                cmdTxt = @"select 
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
                                isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt  ,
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

            // Collects clauses that each begin with " AND", so they can follow the "WHERE 1=1"
            // prefix added later in any combination.
            StringBuilder sb = new StringBuilder();


            // A key that is present but blank after trimming adds no clause; GetParams uses the
            // same test, so @beginDate is bound exactly when this clause is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            // Paired with the end-of-day widening in GetParams, which makes this inclusive bound
            // cover the whole selected day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date <= @endDate ");

            }

            // GetParams appends "%" to the value, so this is a prefix match: "01" keeps stores
            // "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                	 sb.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Filters on the full item class code, not the six-character prefix shown in the
                // report, so a shorter input such as "01" matches every class under it.
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }         
     
            //经营方式
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose store's first four characters appear among branch numbers with
                // the chosen trade_type; the value is compared exactly, without wildcards.
                sb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            //加上权限过滤
            string strBranchGrant = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant fragments count toward sb.Length, so a non-empty grant alone is enough to
            // produce a WHERE clause.
            sb.Append(strBranchGrant);

            //加上对小类的权限过滤
            string strClassGrant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Applied to t_bd_item_info.item_clsno, which is joined in both templates, so this
            // fragment can reference it in either mode.
            sb.Append(strClassGrant);
           
            //加上对品牌的权限过滤
            string strBrandGrant = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Also applied to t_bd_item_info, here on item_brand.
            sb.Append(strBrandGrant);
            
            //生成where信息
            string whereString = sb.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}",
              sb.ToString(),
              "6"
              ) : "";
            

            // The LEN filter in whereString and the template's {1} both use 6, so only classes
            // with codes of at least six characters are kept and they merge at that depth. When sb
            // is empty no WHERE is emitted, the LEN filter drops out, and shorter class codes
            // appear under their own shorter values, since LEFT returns the whole string. Changing
            // the depth means changing both "6" values.
            string sqlString = string.Format(cmdTxt,
                            whereString,
                            "6"
                            );

            return sqlString;

        }


        /// <summary>
        /// Returns a select list of totals over the inner query's column aliases. avg_profit_amt is
        /// included only in profit mode, because only that template produces it; profit_rate,
        /// not_tax_amt and tax_amt are never totaled here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            bool saleClassProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0", true) == "1" ? true : false;

            if (saleClassProfit)
            {
                return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
                     SUM(sum_amt) AS sum_amt,SUM(avg_profit_amt) AS avg_profit_amt";
            }
            else
            {
                return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
                     SUM(sum_amt) AS sum_amt";
            }
        }

        /// <summary>
        /// Maps each output column to its aggregate expression, with the same columns as
        /// GetSumSqlString and the same profit condition. Dictionary.Add throws on a repeated key,
        /// so each column may be added only once.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            bool saleClassProfit = _sysSetSrv.GetSystemValByVarId("sale_class_profit", "0", true) == "1" ? true : false;

            Dictionary<string, SumExpression> dicSumField = new Dictionary<string, SumExpression>();

            dicSumField.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dicSumField.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dicSumField.Add("ret_qty", new SumExpression("SUM(ret_qty)"));
            dicSumField.Add("ret_amt", new SumExpression("SUM(ret_amt)"));
            dicSumField.Add("giv_qty", new SumExpression("SUM(giv_qty)"));
            dicSumField.Add("giv_amt", new SumExpression("SUM(giv_amt)"));
            dicSumField.Add("pre_amt", new SumExpression("SUM(pre_amt)")); 
            dicSumField.Add("sum_qty", new SumExpression("SUM(sum_qty)"));
            dicSumField.Add("sum_amt", new SumExpression("SUM(sum_amt)"));
            if (saleClassProfit)
            {
                dicSumField.Add("avg_profit_amt", new SumExpression("SUM(avg_profit_amt)"));
            }

            return dicSumField;
        }

        /// <summary>
        /// Lists branch_clsno before branch_no, the same order as GetDefaultSort.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> lstFields = new List<string>();
            lstFields.Add("branch_clsno");
            lstFields.Add("branch_no");
            return lstFields;
        }

        /// <summary>
        /// Returns an empty list, so this report adds no order-by fields of its own.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> lstFields = new List<string>();

            return lstFields;
        }



        /// <summary>
        /// 生成参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters for exactly the condition keys that GetSqlString turned into
            // placeholders; names must match those placeholders, since the SQL text refers to
            // them.
            List<SqlParameter> parameters = new List<SqlParameter>();



            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that parses to null still binds @beginDate, falling back to 1900-01-01
                // so the lower bound admits every row.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dzero = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue) dzero = dt.Value;
                parameters.Add(new SqlParameter("@beginDate", dzero));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();

                // Fallback upper bound used when endDate parses to null, so the inclusive
                // comparison still admits all realistic dates.
                DateTime dTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    DateTime selTime = (DateTime)dt;
                    DateTime today = DateTime.Now;
                    // An end date of today or later, when the caller passes a time, is replaced by
                    // that time. Otherwise the date is pushed to 23:59:59 of the same day, so a
                    // midnight value still includes that whole day's rows under the "<="
                    // comparison. Without a time, a future end date also takes this branch.
                    if (DateTime.Compare(selTime, today.Date) >= 0 && time.HasValue)
                    {
                        dTemp = (DateTime)time;
                    }
                    else
                    {
                        dTemp = (DateTime)dt;
                        dTemp = dTemp.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", dTemp));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                 // The "%" suffix turns the LIKE clause into a prefix match; the trimmed input is
                 // used, so surrounding spaces do not break the match.
                 parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Same prefix rule as branch_no, applied to the full item class code.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Same prefix rule, applied to the store class code.
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }           
      

            //经营方式
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Bound without a wildcard because the SQL compares trade_type with "=".
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by store class, then store, matching GetGroupByFields.
            return "branch_clsno,branch_no";
        }

        /// <summary>
        /// Matches rows whose branch_no contains the subtotal text "小计"; the null check keeps
        /// Contains from running on rows with no branch_no.
        /// </summary>
        static Predicate<RptSaleAnalysisClassDTO> match = delegate(RptSaleAnalysisClassDTO t)
        {
            return t.branch_no != null && t.branch_no.Contains("小计");
        };
        /// <summary>
        /// Same test on branch_clsno, which catches subtotal rows labelled at the store class
        /// level.
        /// </summary>
        static Predicate<RptSaleAnalysisClassDTO> match1 = delegate(RptSaleAnalysisClassDTO t)
        {
            return t.branch_clsno != null && t.branch_clsno.Contains("小计");
        };
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {

            // Runs the base report flow with the same arguments, including time, which GetParams
            // uses for the end-date bound.
            List<RptSaleAnalysisClassDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // A missing or null hasSum key counts as true and keeps subtotals. Any present value
            // other than "1" counts as false.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? (conditions["hasSum"].ToObject<string>() == "1" ? true : false) : true;
            if (!hasSum)
            {
                // Both predicates are applied, so subtotal rows labelled in either column are
                // removed; data rows whose labels contain that text would be removed too.
                list.RemoveAll(match);
                list.RemoveAll(match1);
            }
            

            // Returns the same list instance from base.Query, changed in place when subtotals were
            // removed.
            return list;
        }

    }
}
