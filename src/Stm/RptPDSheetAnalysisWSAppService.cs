/*
 * Builds a per-branch check-sheet summary. For sheets whose check_init oper_date falls in the
 * requested range, check_sum rows are joined to item info, items with combine_sta '1' are left
 * out, and quantities and amounts are summed by branch. GetSqlString fills one filter placeholder
 * from optional conditions, branch rights and brand or class rights. GetParams supplies the
 * values, and GetSumSqlString totals the grouped columns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisWSAppService : BaseReportAppService<RptPDSheetAnalysisWSDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT b.branch_no,dbo.fn_get_branch_name(b.branch_no) as branch_name,");
            builder.Append("sum(b.stock_qty) as stock_qty,sum(b.check_qty) as check_qty,sum(b.balance_qty) as balance_qty,");
            // Cost amounts use the sheet's in_price and fall back to the item's price when
            // in_price is NULL; for example, in_price NULL, price 5 and balance_qty 3 add 15 to
            // in_amt. Sale amounts use b.sale_price only.
            builder.Append("sum(isnull(b.in_price,c.price)  *  b.balance_qty) as in_amt,sum(isnull(b.in_price,c.price)  *  b.check_qty) AS  inPrice,sum(b.sale_price  *  b.check_qty) AS salePrice,sum(b.sale_price  *  b.balance_qty) as sale_amt ");
            builder.Append("  FROM t_im_check_init a,t_im_check_sum b,t_bd_item_info c  ");
            builder.Append("  WHERE ( a.sheet_no = b.sheet_no ) and (b.item_no = c.item_no)  and c.combine_sta<>'1' ");
            // The date range is always in the WHERE clause, which is why GetParams adds both dates
            // every time. {0} takes all other filters and sits before the group by.
            builder.Append("  and ( a.oper_date between @begindate and @enddate ) {0} ");
            builder.Append(" group by b.branch_no");
            StringBuilder conditionStr = new StringBuilder();

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND a.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND b.branch_no like @branch_no");
            }
            // only_validStock drops lines whose balance_qty is 0. Unlike the text filters, it is
            // read as a bool with no blank check.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                conditionStr.Append("  and b.balance_qty<>0  ");
            }

            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The admin operator and a headquarters operator not logged in by area get no branch
            // restriction. Other operators outside headquarters get CreateCondition, headquarters
            // area logins get CreateConditionIn, and an empty grantBranch gives 1=2.
            if (currentOperId != ProjectContent.ADMIN_USER_ID)
            {
                if (currentBranchNo != ProjectContent.HEADQUARTERS_BRANCH_NO)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        conditionStr.AppendFormat(" AND {0}", this.CreateCondition(grantBranch, "b.branch_no"));
                    }
                    else
                    {
                        conditionStr.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == ProjectContent.HEADQUARTERS_BRANCH_NO && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        conditionStr.AppendFormat(" AND {0}", this.CreateConditionIn(grantBranch, "b.branch_no"));
                    }
                    else
                    {
                        conditionStr.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataType;
            string having;
            bool isUsePriceDataRight = UsePriceDataAuthorization();//系统设置用户是否需要根据品牌/分类设置权限   
            bool IsDataExit = this.CheckDataGrant(currentOperId, out dataType, out having);//用户是否有数据的权限  
            // When brand or class rights are enabled, a missing grant returns no rows. A grant
            // whose type is neither brand nor class adds no filter.
            if (isUsePriceDataRight)
            {
                //柜组品牌说明：1--品牌权限; 0--类权限"
                if (IsDataExit)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId(SysSetCodes.sys_brand_one_level_6bit_sta, SysSetDefaultValues.sys_brand_one_level_6bit_sta, true);
                        // With the setting at "1", the full c.item_brand is compared via
                        // CreateConditionIn. Otherwise having goes verbatim into IN(...) against
                        // the first one or two characters, so brand 0312 passes with '03' or '0'
                        // listed.
                        if (brand_one_level_6bit == "1")
                        {
                            conditionStr.AppendFormat(" AND ({0}) ", this.CreateConditionIn(having, "c.item_brand"));
                        }
                        else
                        {
                            conditionStr.AppendFormat(" AND (LEFT(c.item_brand,2) IN({0}) OR  LEFT(c.item_brand,1) IN({0})) ", having);
                        }
                    }
                    else if (dataType == DataRightType.ItemClass)
                    {
                        // The same prefix test applies to class codes: 1205 passes with '12' or
                        // '1' in having.
                        conditionStr.AppendFormat(" AND (LEFT(c.item_clsno,2) IN({0}) OR LEFT(c.item_clsno,1) IN({0})) ", having);
                    }
                }
                else
                {
                    conditionStr.Append(" AND 1=2");//表示没有权限
                }
            }

            string strSQL = string.Format(builder.ToString(), conditionStr.ToString());
            return strSQL;
        }

        protected override string GetSumSqlString()
        {
            // Sums over the aliases that the grouped query returns, so a column renamed there must
            // also be renamed here and in RptPDSheetAnalysisWSDTO.
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            // Fixed wide bounds are used when a date is absent or parses to null, since the query
            // always needs both parameters.
            DateTime beginTime = new DateTime(1900, 1, 1);
            DateTime endTime = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null) beginTime = ((DateTime)begin);
            }

            paramList.Add(new SqlParameter("@begindate", beginTime));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    DateTime tt = (DateTime)end;
                    DateTime today = DateTime.Now;
                    // An end date of today or later, when a time is given, uses that time. Other
                    // end dates become 23:59:59 of the same day; for example, end date D yields D
                    // 23:59:59.
                    if (DateTime.Compare(tt, today.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        DateTime e = ((DateTime)end);
                        e = e.AddHours(23);
                        e = e.AddMinutes(59);
                        endTime = e.AddSeconds(59);
                    }
                }

            }

            // The parameter names are lower case to match @begindate and @enddate in the SQL text.
            paramList.Add(new SqlParameter("@enddate", endTime));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' gives a prefix LIKE; for example, '01' becomes '01%'.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            // Rows default to branch order.
            return "branch_no";
        }
    }
}
