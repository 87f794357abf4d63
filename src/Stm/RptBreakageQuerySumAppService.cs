/*
 * Builds the SQL for a breakage summary grouped by item. For approved sheet lines with trans_no
 * 'JO', it adds up quantity and cost amount over lines with db_no '-' and prices sales through
 * dbo.fn_get_sale_price. GetSqlString fills the template's {0} slot with optional filters, a
 * branch-scope clause and a data-authorization clause, in the same way as the branch and reason
 * report. GetParams supplies the matching @ parameters under the same non-blank tests. The base
 * report class receives the summary-column and default-sort strings from the overrides.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损汇总查询汇总报表APP
    /// </summary>
    public class RptBreakageQuerySumAppService : BaseReportAppService<RptBreakageQuerySumDTO>
    {
        /// <summary>
        /// Returns the query with the WHERE extras substituted into {0}; any literal brace added to
        /// the template would need doubling for string.Format.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // sale_price is summed over every line, whatever its db_no. Three lines at price 5
            // give sale_price 15, while sale_amount counts only the '-' quantities times each
            // line's branch price.
            sbSql.Append(
                @"SELECT 
                            a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                            SUM(case when m.db_no='-' then (a.real_qty) else 0 end) as real_qty, --出库数量
                            SUM(case when m.db_no='-' then (a.real_qty*(a.valid_price)) else 0 end) as sub_amt, --出库金额

                            SUM(dbo.fn_get_sale_price(A.item_no,m.branch_no)) as sale_price,
    
                            SUM(((case when m.db_no='-' then (a.real_qty) else 0 end)*dbo.fn_get_sale_price(A.item_no,m.branch_no))) as sale_amount
                        FROM 
                            t_im_sheet_detail a,
                            t_im_sheet_master m,
                            t_bd_item_info b,
                            t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'JO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                        group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no ");
            #region 查询条件

            // There is no reason_no filter in this report, so a reason_no condition is ignored
            // here and in GetParams.
            StringBuilder whereCondition = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // With the '%' that GetParams appends, this matches branch numbers starting with
                // the given text.
                whereCondition.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND m.order_man like @order_man ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND b.item_clsno like @item_clsno ");
            }
            //6.24需求 增加权限控制：总部-全部，门店-本门店，区域-区域
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips branch scoping. Otherwise an area login uses the granted list,
            // branch "0000" uses the header test, a branch header sees the branches it heads, and
            // any other branch sees only its own prefix.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    whereCondition.Append(" AND left(m.branch_no,4) IN(" + branchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        whereCondition.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // The branch number is written as a string literal, so its quotes are
                        // doubled first.
                        whereCondition.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + EscapeSqlLiteral(currentBranchNo) + "' or ( trade_type='1' and branch_no='" + EscapeSqlLiteral(currentBranchNo) + "')) ");
                    }
                    else
                    {
                        whereCondition.Append(" and left(m.branch_no,4) = '" + EscapeSqlLiteral(currentBranchNo) + "' ");
                    }
                }
            }
            #region 数据授权 增加商品品牌授权
            Domain.Admin.Contract.DataRightType dataType;
            string allowedDatas = null;
            bool useDataAuth = UsePriceDataAuthorization();
            bool grant = CheckDataGrant(currentOperId, out dataType, out allowedDatas);
            if (useDataAuth)
            {
                if (grant)
                {
                    if (dataType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        ///品牌
                        string brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // Setting "1" means exact brand match; any other value compares the first
                        // one or two characters of item_brand with allowedDatas.
                        if (brand_one_level == "1")
                        {
                            whereCondition.AppendFormat(" AND (b.item_brand IN({0})) ", allowedDatas);
                        }
                        else
                        {
                            whereCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", allowedDatas);
                        }
                    }
                    else if (dataType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        ///分类
                        whereCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", allowedDatas);
                    }
                }
                else
                {
                    // Authorization on without a grant yields no rows.
                    whereCondition.Append(" AND 1=2");
                }
            }
            #endregion

            #endregion
            string sql = string.Format(sbSql.ToString(), whereCondition);
            return sql;
        }

        /// <summary>
        /// Doubles single quotes for a T-SQL literal; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected override string GetSumSqlString()
        {
            // Only quantity and cost amount are totalled; the sale columns have no summary.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by item_no when no sort is given.
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var t = conditions["beginDate"].ToObject<DateTime?>();
                if (t != null)
                    beginDate = t.Value;
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var t = conditions["endDate"].ToObject<DateTime?>();
                if (t != null)
                {
                    DateTime tempEndDate = t.Value;
                    DateTime now = DateTime.Now;
                    // An end date of today or later, with a time supplied, ends the range at that
                    // time. Otherwise 23:59:59 is added, so a midnight date covers the whole day.
                    if (DateTime.Compare(tempEndDate, now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = t.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                   
            }
            Params.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' suffix turns LIKE into a prefix match on the trimmed input.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            return Params;
        }
    }
}
