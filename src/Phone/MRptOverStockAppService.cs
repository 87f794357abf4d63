/*
 * Builds the SQL for a phone overstock report. For each active, non-combined item in each
 * four-character branch group, it pairs current stock with recent sales and keeps the rows whose
 * stock is at least @an_qty times the sales of the last @an_day days. GetSqlString puts a filter
 * string into the {0} slot of a fixed query: user filters, branch visibility by login kind, and
 * brand or class data rights. GetParams supplies the matching parameters and must add each @name
 * the filter uses, under the same conditions. GetSumSqlString and GetDefaultSort give the summary
 * select list and the sort column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Phone
{
    [Serializable()]
    public class MRptOverStockAppService : BasePhoneReportAppService<MRptOverStockDTO>
    {

        /// <summary>
        /// 获取查询SQL语句
        /// 新增及修改页面的系列查询语句可在此重写
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo)
        {
            string strSql = "";
            // Collects AND-clauses in order and is placed at {0} by string.Format at the end, so
            // each clause must start with a space.
            StringBuilder strFilter = new StringBuilder();
            // e is each item/branch row on its latest daysum date, f sums sales since @an_day days
            // before today, and g totals stock by the first four characters of branch_no. All are
            // inner joins, so an item appears only with rows in e, f and g for the same branch
            // code. oper_date is the latest day with nonzero pi_qty, or '' when none exists.
            // d_pi_qty and d_pi_amt read that day, and with no such day the 1900-01-01 fallback
            // matches nothing, so they become 0.00.
            strSql = @"
SELECT a.item_no,a.item_subno,a.item_name,a.item_size,a.price,a.sale_price,a.build_date,A.item_clsno,a.unit_no,
dbo.fn_get_cls_name(A.item_clsno) as item_clsname,A.item_brand,dbo.fn_get_brand_name(A.item_brand) as item_brandname,
A.main_supcust,dbo.fn_get_sup_name(A.main_supcust,'S') as sup_name,

isnull(
(select max(ltrim(rtrim(oper_date))) 
from t_da_jxc_daysum temp with(nolock) 
where temp.item_no=a.item_no and temp.branch_no=g.branch_no and temp.pi_qty <> 0 ) ,'') 
as oper_date,

d_pi_qty = isnull((select top 1 pi_qty from t_da_jxc_daysum temp with(nolock)
where temp.item_no=a.item_no and temp.branch_no=g.branch_no and 
temp.oper_date = (isnull((select max(oper_date) from t_da_jxc_daysum temp1 with(nolock)
where temp1.item_no=a.item_no and temp1.branch_no=g.branch_no and temp1.pi_qty <> 0 ) ,'1900-01-01'))),0.00),

d_pi_amt = isnull((select top 1 pi_amt from t_da_jxc_daysum temp with(nolock) 
where temp.item_no=a.item_no and temp.branch_no=g.branch_no 
and temp.oper_date = (isnull((select max(oper_date) from t_da_jxc_daysum temp1 with(nolock) 
where temp1.item_no=a.item_no and temp1.branch_no=g.branch_no and temp1.pi_qty <> 0 ) ,'1900-01-01')) ),0.00),

e.oper_date as e_oper_date,e.sale_qty,e.sale_amt,e.avg_profitamt,--isnull(f.sale_qty,0) as sale_qty,f.sale_amt as sale_amt,
f.avg_profitamt as f_avg_profitamt,g.stock_qty,g.branch_no,dbo.fn_get_branch_name(g.branch_no) as branch_name
from t_bd_item_info a with(nolock), t_bd_item_cls as c with(nolock),

(select y.branch_no, y.item_no, y.oper_date,(isnull(so_qty,0) +isnull(pos_qty,0) -isnull(pos_ret_qty,0) +isnull(pos_send_qty,0)) as sale_qty,
(isnull(so_amt,0) + isnull(pos_amt,0)-isnull(pos_ret_amt,0)) as sale_amt, avg_profit_amt as avg_profitamt 	
from t_da_jxc_daysum y with(nolock) where 1=1 and y.oper_date = (select max(oper_date) 
from t_da_jxc_daysum temp with(nolock) where temp.item_no=y.item_no and temp.branch_no=y.branch_no)) as e,

(select branch_no,item_no,sum(isnull(so_qty,0) +isnull(pos_qty,0) -isnull(pos_ret_qty,0) +isnull(pos_send_qty,0)) as sale_qty,sum(isnull(so_amt,0) + isnull(pos_amt,0)-isnull(pos_ret_amt,0)) as sale_amt,
sum(avg_profit_amt) as avg_profitamt  from t_da_jxc_daysum with(nolock)  where oper_date >= convert(char(10),dateadd(day,-@an_day,getdate() ),121)  
group by item_no,branch_no) as f, 

(SELECT item_no,left(branch_no,4) as branch_no,sum(stock_qty) as stock_qty ,sum(isnull(stock_qty,0)*isnull(avg_cost,0)) as stock_amt 
FROM t_im_branch_stock with(nolock) WHERE 1=1 group by item_no,left(branch_no,4) ) as g,  
t_bd_branch_info as h with(nolock) 
where a.item_clsno = c.item_clsno and g.branch_no=e.branch_no 
and g.branch_no=f.branch_no and g.branch_no=h.branch_no and a.item_no = e.item_no 
and a.item_no= f.item_no and a.item_no = g.item_no and a.status='1' 
and a.combine_sta ='0' and a.item_no not in (select item_no from t_bd_item_combsplit) {0}
 ";

            // Each optional filter is added only when the key exists and its trimmed value is
            // non-empty. GetParams uses the same test, so the @ parameter exists exactly when its
            // clause does. Values get a trailing % there, so these LIKEs are prefix matches.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) //商品分类
            {
                strFilter.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) //商品品牌
            {
                strFilter.Append(" AND a.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店编码
            {
                // Matches against g's branch code, which is already cut to four characters.
                strFilter.Append(" AND g.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//门店类型
            {
                strFilter.Append(" AND h.branch_clsno like @branch_clsno");
            }

            // With @an_qty 30, stock 300 and window sales 10 give 300/10 = 30 and pass, while
            // sales of 12 give 25 and drop out. When sales are zero or negative the CASE yields
            // @an_qty itself, so such an item with positive stock always passes and no division by
            // zero occurs.
            strFilter.Append(" and (case when f.sale_qty <= 0 then @an_qty else g.stock_qty / f.sale_qty end ) >= @an_qty and g.stock_qty > 0 ");

            //门店限制
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the branch code can sit inside the quoted literals below.
            // It stays null when currentBranchNo is null.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");

            // Operator "1001" gets no branch restriction. An area login is limited to its granted
            // groups with header '0000' and trade_type not '1'. Branch "0000" sees branches with
            // header '0000' and trade_type not '1'. A header branch sees the branches it heads,
            // plus itself when its trade_type is '1'. Any other branch sees only its own
            // four-character group.
            if (currentOperId != "1001")
            {
                //地区后台
                if (isAreaLogin)
                {
                    // grantBranch is inserted verbatim inside IN(...), so it must already be SQL
                    // list text.
                    strFilter.Append(" AND left(g.branch_no,4) IN(" + grantBranch + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                //门店后台
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        //总部门店后台
                        strFilter.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strFilter.Append(" and left(g.branch_no,4) in (select branch_no from t_bd_branch_info with(nolock)  where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        //子门店后台
                        else
                        {
                            strFilter.Append(" and left(g.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }

            //商品授权控制
            DataRightType dataRightType;
            string dataRightCode;
            // When price data authorization is off, no item-rights clause is added. When it is on
            // and CheckDataGrant returns false, AND 1=2 empties the report.
            bool itemGrant = UsePriceDataAuthorization();
            bool grant = CheckDataGrant(currentOperId, out dataRightType, out dataRightCode);
            if (itemGrant)
            {
                if (grant)
                {
                    #region 品牌授权
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Setting brand_one_level_6bit (default "0") picks the rule. "1" requires
                        // exact brand codes, and any other value matches the code list against the
                        // first one or two characters of item_brand. dataRightCode is inserted
                        // verbatim into IN(...).
                        string brandControltype = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandControltype == "1")
                        {
                            strFilter.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightCode);
                        }
                        else
                        {
                            strFilter.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightCode);
                        }
                    }
                    #endregion
                    #region 分类授权
                    else if (dataRightType == DataRightType.Class)
                    {
                        // An item passes when the first one or two characters of its class code
                        // appear in dataRightCode.
                        strFilter.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightCode);
                    }
                    #endregion
                }
                else
                {
                    strFilter.Append(" AND 1=2");
                }
            }
            // strSql holds a single {0} and no other braces. A literal brace added to the SQL
            // would make string.Format throw unless it is doubled.
            string sql = string.Format(strSql, strFilter);
            return sql;
        }

        /// <summary>
        /// 获取系列参数
        /// 新增及修改页面的系列查询参数可在此重写
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // @an_qty (the stock-to-sales multiple) and @an_day (the sales window in days) are
            // always sent because the fixed SQL and the overstock clause use them. Changing them
            // here moves the report threshold.
            parms.Add(new SqlParameter("@an_qty", 30) { SqlDbType = SqlDbType.Int });
            parms.Add(new SqlParameter("@an_day", 5) { SqlDbType = SqlDbType.Int });
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //门店编码
            {
                // The trailing % makes a prefix match. Size = 6 limits the value sent to six
                // characters, counting the appended %.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())) //商品分类
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())) //商品品牌
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) //门店类型
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return parms;
        }
        protected override string GetSumSqlString()
        {
            // Aggregate select list. Its aliases overItemCount, sale_qty and stock_qty match
            // MRptOverStockDTO properties, and overItemCount is the number of overstock rows.
            return "COUNT(1) AS overItemCount, SUM(sale_qty) as sale_qty ,SUM(stock_qty) as stock_qty";
        }
        protected override string GetDefaultSort()
        {
            // item_no is a column of the main select, so it works as the sort key.
            return "item_no";
        }
    }
}
