/*
 * Builds the SQL for a stock-count report that groups count lines by a four-character branch
 * prefix and a two-character item class, along with its bound parameters, totals and default sort.
 * GetSqlString writes the query with a {0} slot and fills it with filters chosen from the
 * conditions dictionary and from the operator's branch and data rights. GetParams turns the same
 * conditions into @ parameters. Each optional filter must be added in both methods under the same
 * key test, or the SQL names a parameter that is never bound. GetSumSqlString and GetDefaultSort
 * refer to the select-list aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点减值损失统计表(按小类)
    /// </summary>
    public class RptPDSheetAnalysisClsAppService : BaseReportAppService<RptPDSheetAnalysisClsDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder();
            // The branch is cut to its first four characters, and classes join on the first two
            // characters of the item class code, so sub-branches and sub-classes roll up into one
            // row each.
            strSql.Append("SELECT left(b.branch_no,4) as branch_no,dbo.fn_get_branch_name(left(b.branch_no,4)) as branch_name,");
            strSql.Append(" d.item_clsno as item_clsno,d.item_clsname as item_clsname, ");
            strSql.Append("sum(b.stock_qty) as stock_qty,sum(b.check_qty) as check_qty,sum(b.balance_qty) as balance_qty,");
            // When a count line has no in_price, the item's price is used instead for every cost
            // amount.
            strSql.Append("sum(isnull(b.in_price,c.price)  *  b.balance_qty) as in_amt,sum(isnull(b.in_price,c.price)  *  b.check_qty) AS  inPrice,");
            // Because purchase_tax is in the GROUP BY, one branch and class yields one row per
            // distinct tax rate. Example: a cost total of 100 at tax 0.13 gives not_tax_inPrice 87
            // and purchase_tax_amt 13.
            strSql.Append("(sum(isnull(b.in_price,c.price)*b.check_qty)*(1-isnull(c.purchase_tax,0))) AS not_tax_inPrice,isnull(c.purchase_tax,0) as purchase_tax,(sum(isnull(b.in_price,c.price)*b.check_qty)*isnull(c.purchase_tax,0)) as purchase_tax_amt,");
            strSql.Append("sum(b.sale_price  *  b.check_qty) AS salePrice,sum(b.sale_price  *  b.balance_qty) as sale_amt ");
            strSql.Append("  FROM t_im_check_init a,t_im_check_sum b,t_bd_item_info c,t_bd_item_cls d  ");
            // Items with combine_sta '1' are left out.
            strSql.Append("  WHERE ( a.sheet_no = b.sheet_no ) and (b.item_no = c.item_no) and c.combine_sta<>'1' ");                      
            strSql.Append("  and ( d.item_clsno  = left(c.item_clsno,2) ) ");
            // string.Format puts the filter text built below into {0}.
            strSql.Append("  and ( a.oper_date between @begindate and @enddate ) {0}");        
            strSql.Append(" group by left(b.branch_no,4),d.item_clsno,d.item_clsname,c.purchase_tax");
            StringBuilder where = new StringBuilder();
            // Each LIKE filter is paired with a same-named parameter in GetParams that appends %,
            // which makes it a prefix match.
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {

                where.Append(" AND a.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {

                where.Append(" AND b.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                where.Append(" AND c.item_clsno like @item_clsno ");
            }
            // Only an explicit true drops lines whose difference is zero.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<Boolean>())
            {
                where.Append("  and b.balance_qty<>0  ");
            }
            //是否仅仅查库存为正(如果是批次管理，则是指批次库存中有正的库存)库存
            if (conditions.ContainsKey("balance_qty"))
            {
                // A positive value keeps only lines whose difference is above zero, and a negative
                // value keeps only those below zero. Zero adds no filter.
                if (conditions["balance_qty"].ToObject<int>() > 0)
                    where.Append(" AND b.balance_qty>0 ");
                //仅仅查库存为负(如果是批次管理，则是指批次库存中有负的库存)库存
                else if (conditions["balance_qty"].ToObject<int>() < 0)
                    where.Append(" AND b.balance_qty<0 ");
            }
            String grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips branch limits. Others at a branch other than "0000" see only
            // the granted branch, and at "0000" with area login they see the granted list. At
            // "0000" without area login there is no branch limit. An empty grant adds 1=2, which
            // returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.AppendFormat(" AND left(b.branch_no,4)={0}", grantBranch);
                    }
                    else
                        where.Append(" AND 1=2");
                }
                else
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        where.AppendFormat(" AND left(b.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                        where.Append(" AND 1=2");
                }
            }
            // CheckDataGrant always runs, but its outcome filters rows only when
            // UsePriceDataAuthorization is true. A failed grant then empties the result with 1=2.
            DataRightType dataR = 0;
            string supClsOrBrandStr = string.Empty;
            var isUsePriceDateRight = this.UsePriceDataAuthorization();
            var result2 = this.CheckDataGrant(currentOperId, out dataR, out supClsOrBrandStr);
            if (isUsePriceDateRight)
            {
                if (result2)
                {
                    // Brand rights are handled here. Class rights match the first two or first one
                    // characters of the item class, and any other right type adds no filter.
                    if (dataR == DataRightType.Brand)
                    {
                        // When this setting is "1", the brand must match a listed code exactly.
                        // Otherwise its first two or first one characters must match.
                        var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (c.item_brand IN({0})) ", supClsOrBrandStr);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", supClsOrBrandStr);
                        }
                    }
                    else if (dataR == DataRightType.Cls)
                    {
                        where.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", supClsOrBrandStr);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }

            string result = string.Format(strSql.ToString(), where.ToString());

            return result;
        }


        /// <summary>
        /// The aliases must match the select-list aliases of GetSqlString, since each total sums a
        /// result column by name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice,
                     SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(purchase_tax_amt) AS purchase_tax_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            // Missing or blank dates fall back to these wide bounds, so the range filter drops
            // nothing by itself.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    beginDate = date.Value;
            }
            sqlParams.Add(new SqlParameter("@begindate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // An end date of today or later, with time supplied, is replaced by time. Any
                    // other end date is stretched to 23:59:59 of that day, so a past day D becomes
                    // D 23:59:59 and the whole day is included.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@enddate", endDate));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {

                // The trimmed value plus % gives a prefix match: "01" matches "01", "0101" and so
                // on.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }                    
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // These are select-list aliases, so branch_no here is the four-character form.
            return "branch_no,item_clsno";
        }

    }
}
