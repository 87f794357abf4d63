/*
 * Builds a grouped sales report that totals daily summary rows per branch area, branch and
 * six-character item class prefix, with sale, return, gift, discount and net-of-tax figures.
 * GetSqlString and GetParams read the same condition keys under the same tests, so every named
 * placeholder the SQL gains gets a matching parameter. Permission fragments from the base class
 * are appended to the same WHERE text as the user conditions. The other overrides supply the total
 * expressions, grouping fields and default sort for the base class. Query then drops subtotal rows
 * when the caller turns them off.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisSmallClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the WHERE clause and {1} the class prefix length. The net-of-tax amount
            // divides sales minus returns by 1 + sale_tax, and a missing sale_tax counts as 0.
            // Example: sales 113, returns 0 and sale_tax 0.13 give not_tax_amt 100 and tax_amt 13.
            // sum_qty adds gift quantity back, while sum_amt leaves gift amounts out.
            string ret = @"select 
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

            // Each fragment starts with AND, so any combination can follow the fixed "WHERE 1=1"
            // built below.
            StringBuilder sbCondition = new StringBuilder();
            #region 自助查询条件

            #region 日期
            // The date bound applies only when the key exists and its text is not blank. GetParams
            // uses the same test, so @beginDate is declared exactly when it is referenced.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>() ?? "").Trim()))
            {
                sbCondition.Append(@" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND t_rm_daysum.oper_date <= @endDate ");
            }
            #endregion
            #region 门店编码
            // Prefix match: GetParams appends % to the value, so branch code 01 matches 0101, 0102
            // and so on.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            #endregion
            #region 品类
            // The full item class number is matched against the typed prefix before it is cut to
            // six characters for grouping.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            #endregion
            #region 区域
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(@" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            #endregion
            #region 门店经营类型
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose branch code's first four characters equal the full code of some
                // branch with the chosen trade type. A row with no branch info is compared as an
                // empty string.
                sbCondition.Append(@" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            #endregion    
            #endregion
            #region 按权限过滤
            // Permission fragments go after the user conditions in the same WHERE. The table and
            // column names passed here must match the names used in the FROM clause above.
            string sbByBranch = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition.Append(sbByBranch);
            string sbByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition.Append(sbByClass);
            string sbByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition.Append(sbByBrand);
            #endregion

            // The WHERE clause is emitted only when some condition or permission fragment was
            // collected, and so is the rule that class numbers have at least six characters.
            // Otherwise the placeholder becomes an empty string.
            String where = sbCondition.Length > 0 ? String.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", sbCondition.ToString(), "6") : "";
            // Fills {0} with the WHERE text and {1} with 6. LEFT(item_clsno,6) therefore turns
            // class 01020304 into 010203, and all classes under it are summed together.
            string sqlString = string.Format(ret, where, "6");
            return sqlString;
        }

        /// <summary>
        /// 获取分组SQL查询的统计公式
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals cover nine output columns, the same nine that are keys in GetSumDictionary.
            // not_tax_amt and tax_amt are not among them.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Maps each totalled column to its SUM expression. Dictionary.Add throws on a repeated
        /// key, so each column can appear only once.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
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
            return dictionary;
        }
        /// <summary>
        /// 获取分组SQL查询的分组字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Grouping levels are branch area first, then branch, in the same order as
            // GetDefaultSort.
            List<String> fields = new List<string>();
            fields.Add("branch_clsno");
            fields.Add("branch_no");
            return fields;
        }

        /// <summary>
        /// 获取SQL查询的排序字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            List<String> fields = new List<string>();
            return fields;
        }


        /// <summary>
        /// 获取SQL查询的自助查询条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {   
            // Adds one parameter per condition that GetSqlString turned into SQL, using the same
            // key and blank tests. The time argument affects only the end date.
            var parameters = new List<SqlParameter>();
            #region 自助查询条件

            #region 日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>() ?? "").Trim()))
            {
                // When the token gives no date, a far-past default is used, so the lower bound
                // excludes nothing.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) beginDate = date.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // A far-future default applies when the token gives no date.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    DateTime userDate = date.Value;
                    // An end date of today or later is cut off at the supplied time when one is
                    // given. Any other end date is stretched to 23:59:59 of its day so the whole
                    // day is included; for example, a past day D at midnight becomes D 23:59:59.
                    if (DateTime.Compare(userDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        userDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        endDate = userDate;
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            #endregion
            #region 门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in GetSqlString a prefix match. A % or _ typed by
                // the user keeps its wildcard meaning.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 区域
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 门店经营类型
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Trade type is compared with = in the subquery, so no wildcard is added.
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            #endregion    
            #endregion

            return parameters;
        }

        /// <summary>
        /// 获得默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by branch area then branch, matching the grouping levels.
            return "branch_clsno,branch_no";
        }

        /// <summary>
        /// 获得查询结果集
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前登录用户编码</param>
        /// <param name="currentBranchNo">当前登录处理方门店编码</param>
        /// <param name="currentBranchTradeType">当前登录处理方门店类型</param>
        /// <param name="isAreaLogin">是否区域控制登录</param>
        /// <param name="currentAreaNo">当前登录处理方区域</param>
        /// <returns></returns>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, Object> mapping, int? pageIndex, int? pageSize, string sort, bool asc,
                Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Subtotal filtering below works on the list base.Query returns, after that call has
            // run.
            List<RptSaleAnalysisClassDTO> dtos = base.Query(mapping, pageIndex, pageSize, sort, asc,
                 conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            // hasSum is true unless the key is present with a non-null value other than "1", so a
            // missing key keeps subtotals. For example, hasSum "0" gives false and the rows below
            // are removed.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            //是否显示小计
            if (!hasSum)
            {
                // Subtotal rows are recognised by the text 小计 in branch_no or branch_clsno. Rows
                // with a null code are kept.
                dtos.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                dtos.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return dtos; 
        }
        
    }
}
