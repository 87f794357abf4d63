/*
 * Builds the SQL and parameters for a sales summary by branch, item and day, read from
 * t_rm_daysum, which a grouped-report base class then runs. GetBranchSqlString creates a temporary
 * #branch table of the branches the operator may see. The main query from GetSqlString inner-joins
 * that table, so the #branch statement must have run on the same connection before it. Both SQL
 * builders and GetParams test the same condition keys in the same way, which gives each @name
 * placeholder added to the SQL a matching parameter. GetSumSqlString and GetSumDictionary give
 * totals over the summed result columns. Grouping and the default sort are by branch_no.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店商品销售分析
    /// </summary>
    public class RptSaleAnalysisItemBranchAppService : BaseGroupReportAppService<RptSaleAnalysisItemBranchDTO>
    {
        /// <summary>
        /// Fixed to true for this report whatever the conditions are.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fills the template's two placeholders. {1} extends the ON clause of the #branch join,
        /// and {0} opens the WHERE clause. The join matches on the first four characters of
        /// a.branch_no, so a row for branch "010203" pairs with the #branch row "0102". The
        /// supplier table is joined in the WHERE with supcust_flag 'S', so an item with no matching
        /// supplier row drops out of the report. Any literal braces added to the template must be
        /// doubled, because it goes through String.Format.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns are stored with a sign, so abs() shows them as positive; sum_qty and sum_amt
            // subtract those absolute sums too. Example: sale 10, ret -2, giv 1 gives ret_qty 2 and
            // sum_qty 10 - 2 + 1 = 9.
            string strSql = @"
                            SELECT a.branch_no as branch_no, 
         c.branch_name as branch_name,   
         a.item_no,
         h.branch_clsno,
         h.branch_clsname,
         b.item_name as item_name,
         a.oper_date,   
         sum(a.sale_qty)as sale_qty,   
         sum(a.sale_amt)as sale_amt,  
         sum(abs(a.ret_qty)) as ret_qty,   
         sum(abs(a.ret_amt)) as ret_amt,  
         sum(a.giv_qty) as giv_qty,   
         sum(a.giv_amt) as giv_amt,
         b.item_subno,   
         b.item_subname,   
         b.unit_no,   
         b.item_size,   
			b.item_clsno as item_clsno ,
         item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
			b.pro_code1,
			b.pro_code2,
			b.pro_code3,
			b.pro_code4,
			b.pro_code5,
			b.pro_code6,
            round(sum(a.sale_qty)-sum(abs(a.ret_qty)) +sum(a.giv_qty),4) as sum_qty,
            round(sum(a.sale_amt)-sum(abs(a.ret_amt)),4) as sum_amt
    FROM t_bd_item_info b,   t_bd_supcust_info sup,           
         t_bd_branch_info  c ,
			t_rm_daysum a 
            INNER JOIN #branch h ON h.branch_no = left(a.branch_no,4) {1}
           {0} and
        ( b.item_no = a.item_no ) and  
                 ( a.branch_no = c.branch_no )   and
        ( sup.supcust_no = b.main_supcust AND sup.supcust_flag='S' )
        group by a.branch_no , 
                 c.branch_name,  
                 h.branch_clsno,
                 h.branch_clsname, 
                 a.item_no,
                 b.item_name ,
                 a.oper_date,   
                 b.item_subno,   
                 b.item_subname,   
                 b.unit_no,   
                 b.item_size,   
			        b.item_clsno ,
			        b.pro_code1,
			        b.pro_code2,
			        b.pro_code3,
			        b.pro_code4,
			        b.pro_code5,
			        b.pro_code6,
					b.purchase_spec
                            ";

            // Row filters, which end up after WHERE.
            StringBuilder sqlCondition = new StringBuilder();
            // Conditions on the #branch join, which end up in its ON clause through {1}.
            StringBuilder rightCondition = new StringBuilder();

            // Every filter below is added only when its key is present and its trimmed value is
            // non-empty. GetParams uses the same test, so the SQL never names a parameter that was
            // not supplied.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.oper_date <= @endDate ");
            }

            // This is a prefix match, because GetParams adds "%" to the value. For example, "01"
            // matches branches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_subno LIKE @item_subno");
            }
            //品牌查询
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_brand LIKE @item_brand");
            }
            //条码
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Matches either the item code or any barcode of the item. The single @item_no
                // parameter is used twice.
                sqlCondition.Append(" AND (a.item_no LIKE @item_no OR a.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no )) ");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, the branch class goes on the join rather than the
                // WHERE. The same filter is also applied when #branch is built.
                rightCondition.Append(" AND h.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND isnull(sup.supcust_no,b.main_supcust) LIKE @supcust_no");
            }

            //隔离商品大类
            string strGrantClass = "";
            // Both grant helpers get alias "b", which is t_bd_item_info in this query. Renaming
            // that alias in the template means changing it in these calls too. Their fragments are
            // appended after the user filters.
            strGrantClass = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(strGrantClass);
            //隔离商品品牌
            string strGrantBrand = "";
            strGrantBrand = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(strGrantBrand);

            // The WHERE is always emitted, since the template follows {0} with "and".
            string strCondition = String.Format(" WHERE 1=1 {0}", sqlCondition.ToString());

            // Argument order matters: strCondition fills {0} and rightCondition fills {1}.
            string strSqlFinal = String.Format(strSql.ToString(), strCondition,rightCondition);
            return strSqlFinal;
        }

        /// <summary>
        /// 门店临时表
        /// </summary>
        /// <returns></returns>
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";
            // SELECT INTO creates #branch. The inner join to t_bd_branch_area keeps only branches
            // whose class has an area row.
            strSql = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";

            StringBuilder sqlCondition = new StringBuilder();
            // Shares the @branch_clsno parameter with the main query's join condition.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//门店类型
            {
                sqlCondition.Append(" AND a.branch_clsno LIKE @branch_clsno");
            }


            string strGrantBranch = "";
            // Alias "a" here is t_bd_branch_info.
            strGrantBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlCondition.Append(strGrantBranch);

            // A WHERE is added only when there is some condition. With none, {0} becomes empty and
            // every branch that has an area row is copied in.
            string strCondition = sqlCondition.Length > 0 ? String.Format(" WHERE 1=1 {0}", sqlCondition.ToString()) : "";

            string strSqlFinal = String.Format(strSql, strCondition);
            return strSqlFinal;
        }

        /// <summary>
        /// 求和的总记录SQL拼装 
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These sum the result columns by their aliases from the main query. ret_qty and
            // ret_amt are therefore totals of values that are already absolute.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// 求和字段表达式，当有视图重命名字段时，用到此表达式 
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Maps the same eight column names to their SUM expressions, and must stay in step
            // with GetSumSqlString.
            return new Dictionary<string, SumExpression>
            {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")},
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // Groups by branch_no only, which matches the default sort below.
            return new List<string> { "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // Returns an empty list, so no order-by fields are added here.
            List<string> lstFields = new List<string>();
            return lstFields;
        }

        /// <summary>
        /// The time argument can replace the end bound when the end date is today or later. Each
        /// parameter below matches a filter added under the same key test in the SQL builders.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDay = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is used when the date value converts to null.
                DateTime beginTemp = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDay != null)
                {
                    beginTemp = beginDay.Value;
                }
                para.Add(new SqlParameter("@beginDate", beginTemp));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDay = conditions["endDate"].ToObject<DateTime?>();
                // This fallback is used when the end value converts to null.
                DateTime endTemp = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDay != null)
                {

                    // An end date of today or later, with time supplied, uses that exact time as
                    // the bound. Without time, or for a past date, the bound is the end of that
                    // day.
                    if (DateTime.Compare(endDay.Value, DateTime.Now.Date) >= 0 && time != null)
                    {//若为当天
                        endTemp = time.Value;
                    }
                    else
                    {
                        // For example, an end date at midnight becomes the same day at 23:59:59,
                        // so the whole day falls within "<= @endDate".
                        endTemp = endDay.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                para.Add(new SqlParameter("@endDate", endTemp));
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns LIKE into a prefix match. item_subno, item_clsno,
                // supcust_no and branch_clsno are treated the same way below.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Typed as VarChar of length 40, and compared against both item_no and
                // item_barcode.
                SqlParameter sqlParam = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                sqlParam.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                para.Add(sqlParam);
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the "brand_one_level_6bit" setting (default "0") is "1", the brand is
                // passed without "%". LIKE then requires the whole value to match instead of a
                // prefix.
                string brandIsOnlyEqual = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                //品牌一级编码为全匹配时
                if (brandIsOnlyEqual == "1")
                {
                    para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Wrapped in "%" on both sides, so any part of the name matches.
                para.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            return para;

        }


        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The default sort key, the same field as the grouping.
            return "branch_no";
        }
    }
}
