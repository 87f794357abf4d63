/*
 * Builds the query and parameters for a report that totals daily sales rows by brand and
 * six-character item class, and adds brand subtotals. GetSqlString wraps a grouped inner query
 * over t_rm_daysum, joined to the item, class, brand and branch tables, in an outer select that
 * derives net figures. It fills the inner WHERE from request conditions and from the base class's
 * branch, class and brand grant fragments. GetParams tests the same condition keys in the same
 * way, so each @name placeholder the SQL uses gets exactly one parameter. The sum, group-by,
 * order-by and default-sort overrides give the base class the brand-level totals and ordering.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 统计分析-品牌销售分析-品牌日销售的汇总应用服务实现类。
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassSAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassSDTO>
    {
        /// <summary>
        /// 是否查询his库
        /// </summary>
        protected override bool ReportUseHisdb
        {
            // Fixed to true; no request condition changes it.
            get { return true; }
        }
        /// <summary>
        /// 获得sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query sums daily rows per brand and class, and isnull turns empty sums
            // into 0. The outer select then nets them: sale_qty 10, ret_qty 2, giv_qty 1 gives
            // sum_qty 9, and sale_amt 100, ret_amt 20 gives sum_amt 80. giv_amt and pre_amt are
            // not subtracted. Classes are joined on the first six characters of the item's class
            // number. {0} is the only format slot.
            string settleSql = @"
                select         cls.item_brand,
                               cls.item_brandname,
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
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt                                                        
                        FROM
                        ( SELECT                                                          
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                                
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,6)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            // wherecalss
            StringBuilder whereBuilder = new StringBuilder();
            // This is always appended first, so the builder is never empty. A row whose item has
            // no matching class has a NULL class number, fails Len(...)>=6, and is dropped.
            whereBuilder.Append(" and Len(t_bd_item_cls.item_clsno)>=6 ");
            // Each filter is added only when its key is present and not blank. GetParams makes the
            // same test, so @beginDate appears in the SQL only when a parameter for it is also
            // created.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(@" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(@" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match. GetParams appends %, so "01" matches every branch number that
                // starts with "01".
                whereBuilder.Append(@" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This filters on the item's full class number, not the six-character class used
                // for grouping, so a longer prefix narrows rows inside one group.
                whereBuilder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting brand_one_level_6bit (default "0") picks an exact match when it is
                // "1" and a prefix match otherwise. GetParams reads the same setting, so the
                // operator and the parameter value stay consistent.
                string item_brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (item_brand_one_level_6bit == "1")
                {
                    whereBuilder.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    whereBuilder.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class prefix filter, reached through the branch_info join on the daily
                // row's branch.
                whereBuilder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            // The grant fragments are appended as returned. They follow "WHERE 1=1" and earlier
            // conditions, so each one must be empty or start with its own AND.
            string grantByBranch = this.GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereBuilder.Append(grantByBranch);
            string grantByClass = this.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereBuilder.Append(grantByClass);
            string grantByBrand = this.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereBuilder.Append(grantByBrand);
            string whereclause = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : "";

            // The clause goes into the inner query before GROUP BY, so filters act on daily rows,
            // not on the grouped totals.
            string strSql = string.Format(settleSql, whereclause);

            return strSql;
        }

        /// <summary>
        /// 获得求和的sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the outer query's columns. Summing the per-row net values gives the same
            // result as netting the summed parts, because the net is a plain difference.
            return $@"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// 获得用于求和的字典
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are the DTO column names, each mapped to the same SUM expression listed in
            // GetSumSqlString; both cover the same nine columns.
            Dictionary<string, SumExpression> sumDict = new Dictionary<string, SumExpression>(){
                 {"sale_qty",new SumExpression("SUM(sale_qty)")},
                 {"sale_amt",new SumExpression("SUM(sale_amt)")},
                 {"ret_qty",new SumExpression("SUM(ret_qty)")},
                 {"ret_amt",new SumExpression("SUM(ret_amt)")},
                 {"giv_qty",new SumExpression("SUM(giv_qty)")},
                 {"giv_amt",new SumExpression("SUM(giv_amt)")},
                 {"pre_amt",new SumExpression("SUM(pre_amt)")},
                 {"sum_qty",new SumExpression("SUM(sum_qty)")},
                 {"sum_amt",new SumExpression("SUM(sum_amt)")}};
            return sumDict;
        }
        /// <summary>
        /// 返回groupby中的字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Grouping on item_brand alone gives one subtotal per brand across all its classes.
            return new List<string>() { "item_brand" };
        }
        /// <summary>
        /// 返回orderby中的字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // Left empty; GetDefaultSort supplies the ordering.
            List<string> orderbyFieldList = new List<string>() { };
            return orderbyFieldList;
        }
        /// <summary>
        /// 返回sql语句中的var变量
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each block mirrors a condition in GetSqlString and is added only under the same
            // key-and-non-blank test.
            List<SqlParameter> sqlParamList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text is non-blank but converts to no date, the bound falls back to a
                // fixed 1900 date, which leaves the range open at the bottom.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1);
                if (beginDate.HasValue)
                    beginDateTime = beginDate.Value;
                sqlParamList.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d2 = conditions["endDate"].ToObject<DateTime?>();
                // With no converted date, the upper bound falls back to year 9999.
                DateTime endDate = new DateTime(9999, 1, 1);
                if (d2.HasValue)
                {
                    // For today or a later day, the supplied time becomes the upper bound. This
                    // compares against the server's local date.
                    if (d2.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // For a past day, the bound is that day at 23:59:59, so the whole day is
                        // included.
                        endDate = d2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamList.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the trailing % is added; any % or _ already in the value also acts as a
                // LIKE wildcard.
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string item_brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (item_brand_one_level_6bit == "1")
                {
                    // Exact value with no %, matching the "=" chosen in GetSqlString for the same
                    // setting.
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return sqlParamList;
        }

        protected override string GetDefaultSort()
        {
            // Sorts on the same field used for grouping.
            return "item_brand";
        }
    }
}
