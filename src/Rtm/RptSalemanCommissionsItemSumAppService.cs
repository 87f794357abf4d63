/*
 * Builds the SQL for a commission report from t_rm_saleflow rows grouped by branch and
 * salesperson, with quantity, amount and commission totals. GetSqlString filters the raw flow rows
 * in an inner WHERE, and puts item, branch-permission and price-data-permission filters in an
 * outer WHERE. GetParams supplies the @ values for the date, branch, salesperson, class and brand
 * conditions, which GetSqlString tests in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 提成方式统计表(按商品)
    /// </summary>
    public class RptSalemanCommissionsItemSumAppService : BaseReportAppService<RptSalemanCommissionsItemSumDTO>
    {
        /// <summary>
        /// Slot {0} filters t_rm_saleflow before the sign and rate are worked out; slot {1} filters
        /// after the branch, item and salesman joins.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,
            string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {

            // db_flag makes sell_way 'B' rows count negatively. dpfm_type '0' bases commission on
            // sale_money and any other value on sale_qnty; a row rate above 0 forces '0'. For
            // example, sale_money 50 at rate 0.1 gives 5, or -5 when sell_way is 'B'; type '1'
            // with 3 units at item_rate 2 gives 6. A zero sale_price with no row rate gives rate
            // 0. Branches roll up by the first four characters of a.branch_no, and a missing
            // salesman shows a fixed placeholder name.
            string sql = @"
SELECT  b.branch_no ,
        b.branch_name ,
        a.sale_man ,
        sale_name = ISNULL(sm.sale_name, '默认营业员') ,
        SUM(a.sale_qnty * a.db_flag) AS sale_qty ,
        SUM(a.sale_money * a.db_flag) AS sale_money ,
        CONVERT(NUMERIC(16, 4), SUM(( CASE a.dpfm_type WHEN '0' THEN a.sale_money ELSE a.sale_qnty END ) * a.sale_rate * a.db_flag)) AS dpfm_amt
FROM    ( SELECT    branch_no ,
                    item_no ,
                    sale_man ,
                    ( CASE sell_way WHEN 'B' THEN -1 ELSE 1 END ) AS db_flag ,
                    sale_qnty,
                    sale_money ,
                    ( CASE WHEN sale_rate > 0 THEN sale_rate when sale_price=0 then convert(NUMERIC(16, 4),0) ELSE item_rate END ) AS sale_rate,
                    ( CASE WHEN sale_rate > 0 THEN '0' ELSE dpfm_type END ) AS dpfm_type
          FROM      t_rm_saleflow
          {0}
        ) a
        INNER JOIN t_bd_branch_info b ON b.trade_type IN ( '0', '3', '8' ) AND SUBSTRING(a.branch_no,1,4)= b.branch_no                                         
        INNER JOIN t_bd_item_info c ON a.item_no = c.item_no                                       
        LEFT JOIN t_bd_item_cls d ON d.item_clsno = c.item_clsno
        LEFT JOIN t_bd_item_brand e ON e.item_brand = c.item_brand
        LEFT JOIN t_rm_saleman sm ON sm.sale_id=a.sale_man
        {1}
GROUP BY b.branch_no ,
        b.branch_name ,
        a.sale_man,
        sm.sale_name";
            StringBuilder sbCondition = new StringBuilder();
            // Always added, so slot {0} is never empty and only 'A' and 'B' rows reach the db_flag
            // sign logic.
            sbCondition.Append(" AND ( sell_way = 'A' or sell_way = 'B')");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  
            {
                sbCondition.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND branch_no LIKE @branch_no");
            }
            if(conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND sale_man LIKE @sale_man");
            }

            StringBuilder sbWhere = new StringBuilder();
            // These filters go into sbWhere because item_clsno and item_brand come from the joined
            // t_bd_item_info alias c, not from t_rm_saleflow.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.item_brand LIKE @item_brand");
            }
            //权限过滤
            string levelBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                // The negated condition is true only when currentBranchNo is "0000" and
                // isAreaLogin is true; only then does the branch list restriction apply.
                if (!(currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin == false)))
                {
                    // levelBranch is placed into IN(...) as given, so it must already be a SQL
                    // value list. When it is empty, "1=2" returns no rows at all.
                    if (!string.IsNullOrEmpty(levelBranch)) sbWhere.Append(" AND left(a.branch_no,4) IN(" + levelBranch + ")");
                    else sbWhere.Append(" AND 1=2");
                }
            }


            DataRightType dataType;
            string dataRightValues;
            bool boolPrice = UsePriceDataAuthorization();
            // CheckDataGrant fills dataType and dataRightValues through out parameters; these are
            // read only when price data authorization is on and the check returned true.
            bool boolRight = CheckDataGrant(currentOperId, out dataType, out dataRightValues);
            string brand_one_level_6bit;
            //价格数据授权
            if (boolPrice)
            {
                //有权限数据
                if (boolRight)
                {
                    //商品分类
                    if (dataType == DataRightType.GoodsClass)
                    {
                        // When the brand_one_level_6bit value is "1", the brand must match a
                        // listed value exactly; otherwise its first two or first one characters
                        // are compared against the list.
                        brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            sbWhere.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightValues);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", dataRightValues);
                        }
                    }
                    else if (dataType == DataRightType.Brand)//品牌
                    {
                        // dataRightValues fills both {0} slots, so one list tests both the
                        // two-character and the one-character prefix.
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightValues);
                    }
                }
                else
                {
                    // With price authorization on but no data grant, "1=2" empties the result.
                    sbWhere.Append(" AND 1=2");
                }
            }

            string whereStr = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string leftStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // whereStr always has content, so {0} always becomes " WHERE 1=1 AND ( sell_way ...)".
            string queryStr = string.Format(sql, whereStr, leftStr);
            return queryStr;
        }

        /// <summary>
        /// 设置默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // branch_no is a column of the outer SELECT and GROUP BY.
            return "branch_no";
        }

        /// <summary>
        /// Same date handling as the brand report: an end date of today or later uses the passed
        /// time if present, and otherwise the end of that day. There is no item_no parameter
        /// because GetSqlString never references one.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            
            List<SqlParameter> sp = new List<SqlParameter>();
            DateTime? dt;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null) beginDate = (DateTime)dt;
                sp.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    if (DateTime.Compare((DateTime)dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sp.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            
            return sp;
        }

        //求和sql
        protected override string GetSumSqlString()
        {
            // Totals the three numeric columns of the query; the aliases must match its SELECT
            // names.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
