/*
 * Builds a sales analysis of daily item sums per brand and top-level item class for a
 * grouped-report base class that totals rows by brand. GetSqlString aggregates sale, return, gift
 * and discount figures per brand and class, then derives net quantity and net amount. Its filters
 * come from request conditions, from a system setting that chooses exact or prefix brand matching,
 * and from the base class's branch, class and brand grant fragments. GetParams supplies values for
 * exactly the placeholders written under the same conditions, appending the LIKE wildcard and
 * building the date bounds. GetSumSqlString, GetSumDictionary and GetGroupByFields name columns by
 * the query's aliases.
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
    /// 品牌大类-销售情况分析AppService
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassMAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassMDTO>
    {
        /// <summary>
        /// Fixed to true for this report; the base class decides what the switch changes.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the query with its single {0} placeholder replaced by a WHERE clause. The values
        /// come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // The class join uses the first four characters of the item's class code, so
            // sub-classes roll up into their four-character class. sum_qty = sale - return + gift
            // quantity: 10 sold, 2 returned and 1 given gives 9. sum_amt = sale - return amount,
            // so gift amount is not subtracted: 100 sold and 20 returned gives 80. pre_amt totals
            // dct_amount. Each isnull turns an empty sum into 0.
            var sql = @"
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
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,4)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            #region 加入条件
            StringBuilder whereCnd = new StringBuilder();
            // Always added, so whereCnd is never empty and the WHERE is always written. Because
            // this test reads t_bd_item_cls, daily rows without a matching four-character class
            // drop out despite the left join.
            whereCnd.Append(" and Len(t_bd_item_cls.item_clsno)>=4 ");
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Inclusive lower bound; GetParams supplies a DateTime.
                whereCnd.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Inclusive upper bound; GetParams moves it to the end of the day or to the given
                // time.
                whereCnd.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%', so this is a prefix match on branch codes.
                whereCnd.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Matches the item's full class code by prefix, not the truncated four-character
                // code used for grouping.
                whereCnd.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting defaults to "0". "1" gives an exact brand match, and anything else
                // gives a prefix match. GetParams reads the setting again and must take the same
                // branch, or the wildcard would not fit the operator.
                var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    whereCnd.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    whereCnd.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }
                
            }

            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereCnd.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            #endregion
            #region 权限条件,此处需要注意!!!;管理分店与管理供应商对应的字段条件不一致
            // The grant fragments are appended after the user filters. Each names its own table
            // and column, as the region heading warns.
            string filteredGrantBranchCondition = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereCnd.Append(filteredGrantBranchCondition);
            string filteredGrantClassCondition = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereCnd.Append(filteredGrantClassCondition);
            string filteredGrantBrandCondition = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereCnd.Append(filteredGrantBrandCondition);
            #endregion
            // whereCnd always holds the class-length test, so in practice the WHERE branch is
            // always taken.
            string whereConditionsStr = whereCnd.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCnd.ToString()) : "";
            var tsql = string.Format(sql, whereConditionsStr);
            return tsql;
        }

        /// <summary>
        /// Totals every quantity and amount column, including the derived sum_qty and sum_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Keys are the query's column aliases, each paired with the aggregate that totals that
        /// column.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>() {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")}
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped by item_brand, so the class rows for one brand form a group.
            return new List<string>() {"item_brand"};
        }

        protected override List<string> GetOrderByFields()
        {
            // An empty list adds no order fields; GetDefaultSort still orders by brand.
            var orderByFields = new List<string>();
            return orderByFields;
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                    && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A date that converts is used as is; a null conversion falls back to a fixed
                // early floor, so the bound still exists.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>(); DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0); if (beginDate != null) minDate = (DateTime)beginDate;
                parameters.Add(new SqlParameter("@beginDate", minDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null end date falls back to a far-future ceiling.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>(); DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with a time supplied, is capped at that time.
                    // Otherwise the date moves to 23:59:59 on the same day, so an end date at
                    // 00:00 covers that whole day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        maxDate = (DateTime)time;
                    }
                    else
                    {
                        maxDate = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", maxDate));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A value v becomes v%, matching the LIKE in GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Appends '%' so that sub-classes under the given class code match.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Read again so that the parameter fits the operator chosen in GetSqlString: the
                // exact value for "=", or the value plus '%' for LIKE.
                var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match on the branch class code: v becomes v%.
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
        /// <summary>
        /// 默认排序条件
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by brand code when the request gives no sort.
            return "item_brand";
        }
    }
}
