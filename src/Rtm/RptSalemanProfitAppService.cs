/*
 * Builds the SQL for a salesperson profit report that groups stock-flow rows by the first four
 * characters of the branch number and by a resolved salesperson id. GetSqlString returns one
 * statement with a WHERE clause made of optional filters, operator branch scope and brand or
 * category data rights. GetParams supplies values for the @ names that clause may use, and it
 * checks each condition key the same way so the names and values stay paired. GetSumSqlString and
 * GetDefaultSort give the base report class the totals expression and the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanProfitAppService : BaseReportAppService<RptSalemanProfitDTO>
    {
        /// <summary>
        /// The inner derived table resolves order_man1 in three steps: the flow row's order_man if
        /// it is non-empty, otherwise the first non-empty sale_man in t_rm_saleflow whose flow_no
        /// equals the row's voucher_no and whose item_no matches, otherwise '9999'. cost_price1 is
        /// read from the daily summary for the same day, item and four-character branch, and falls
        /// back to the row's own cost_price only when a matching summary row has a null price.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();


            // Rows with db_no '+' are negated in quantity and amount, and all other rows count as
            // positive. For example, a '+' row with real_qty 2 adds -2 to sale_qty. profit_amt is
            // summed without a sign change. sale_name becomes '9999' when no t_rm_saleman row
            // matches.
            sbSql.Append(@" SELECT  left(t_im_flow.branch_no,4) as branch_no, branch_name = dbo.fn_get_branch_name(left(t_im_flow.branch_no,4)),
                                isnull(t_im_flow.order_man1,'') as sale_id,sale_name =isnull(( select top 1 sale_name from t_rm_saleman where sale_id=t_im_flow.order_man1),'9999'),  
                                sum(case when t_im_flow.db_no='+' THEN -t_im_flow.real_qty ELSE t_im_flow.real_qty END) as sale_qty,
                                sum(case when t_im_flow.db_no='+' THEN -t_im_flow.sheet_amt ELSE t_im_flow.sheet_amt END) as sale_amt,  
                                sum(profit_amt) as sale_profit
                                 
                                from (select isnull((case when isnull(ouFLOW.order_man,'')<>'' then isnull(ouFLOW.order_man,'') ELSE (select top 1 isnull(inFlow.sale_man,'') from t_rm_saleflow inFlow where inFlow.flow_no=ouFLOW.voucher_no and isnull(inFlow.sale_man,'')<>'' and ouFLOW.item_no=inFLOW.item_no and inFLOW.branch_no=inFLOW.branch_no) end),'9999') as order_man1,
                                (select isnull(t_da_jxc_daysum.cost_price,ouFLOW.cost_price) from t_da_jxc_daysum  where t_da_jxc_daysum.oper_date = convert(char(10) , ouFLOW.oper_date, 121) 
                                and t_da_jxc_daysum.item_no = ouFLOW.item_no and t_da_jxc_daysum.branch_no = left(ouFLOW.branch_no,4)  ) cost_price1,* from t_im_flow ouFLOW) as t_im_flow left outer join t_bd_item_info on t_im_flow.item_no = t_bd_item_info.item_no
                         {0}
                        ");

            // GROUP BY is appended after the {0} placeholder, so the WHERE text substituted at the
            // end lands before it.
            sbSql.Append(@"  GROUP BY left(t_im_flow.branch_no,4),t_im_flow.order_man1 ");


            // Every fragment starts with " AND", so the fragments can be joined directly after
            // "WHERE 1=1".
            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // Each optional filter is added only when its key exists and its trimmed value is
                // non-empty, and GetParams adds the matching parameter under the same test.
                sbWhere.Append(" AND t_im_flow.sale_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                sbWhere.Append(" AND t_im_flow.sale_date <= @endDate ");
            }

            // Only transaction type 'PT' is ever reported, whatever the conditions.
            sbWhere.Append(" AND t_im_flow.trans_no in('PT') ");

            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // GetParams appends '%' to the value, so this is a prefix match. A value of 0101
                // matches any branch number starting with 0101.
                sbWhere.Append(" AND t_im_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && (!string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())))
            {
                // The condition key is sale_man but the parameter is @sale_id, which GetParams
                // wraps in '%' on both sides, so any id containing the text matches.
                sbWhere.Append(" AND isnull(t_im_flow.order_man1,'') like @sale_id");
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                sbWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            // 过滤都为0的数据
            sbWhere.Append(" AND (t_im_flow.real_qty <> 0) ");

            // 根据是否主管获取当前可授权的机构数据
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Branch scoping is skipped entirely when the operator id is "1001". In every other
            // case grantBranch is pasted into the SQL text as it stands, not passed as a
            // parameter.
            if (currentOperId != "1001")
            {

                // For a branch other than "0000", a branch header sees branches whose
                // branch_header equals grantBranch plus its own trade_type '1' branch. Any other
                // branch sees only rows whose first four characters equal grantBranch.
                if (currentBranchNo != "0000")
                {
                    if ((!string.IsNullOrEmpty(grantBranch)))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(t_im_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(t_im_flow.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // "1=2" makes the query return no rows when the operator has no granted
                        // branch.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if ((!string.IsNullOrEmpty(grantBranch)))
                    {
                        // In the area-login case grantBranch is used as an IN list, and trade_type
                        // '1' branches are then removed from it.
                        sbWhere.Append(" AND left(t_im_flow.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(t_im_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部
                    if ((!string.IsNullOrEmpty(grantBranch)))
                    {
                        // Here grantBranch is only tested for emptiness. The filter itself
                        // excludes every branch whose header is not '0000' or whose trade_type is
                        // '1'.
                        sbWhere.Append(" AND left(t_im_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }


            //商品进销存授权过滤
            DataRightType dataRightType;
            string grantValue;
            // The price data authorization switch decides everything below. When it is off, no
            // brand or category filter is added. When it is on and the operator has no grant,
            // "1=2" hides all rows. When a grant exists but is neither BRAND nor CATEGORY, nothing
            // is added.
            bool bIsOpen = UsePriceDataAuthorization();
            bool isSetGrant = CheckDataGrant(currentOperId, out dataRightType, out grantValue);
            if (bIsOpen)
            {
                if (isSetGrant)
                {
                    //敏感品牌
                    if (dataRightType == DataRightType.BRAND)
                    {

                        // The system value defaults to "0". Only "1" compares item_brand exactly.
                        // Any other value matches either the first two or the first character of
                        // the brand. grantValue goes inside IN(...) as raw text, so it must
                        // already be a SQL value list.
                        string brandOneOpen = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                        if (brandOneOpen == "1")
                        {
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantValue);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantValue);
                        }

                    }
                    //敏感分类
                    else if (dataRightType == DataRightType.CATEGORY)
                    {
                        // A category is granted when either its first two characters or its first
                        // character appears in grantValue.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantValue);
                    }
                    //有权限 无授权信息，不授权
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }

            }

            // The trans_no and real_qty fragments are always appended, so sbWhere is never empty
            // here and the WHERE branch is the one taken.
            string sqlWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string sql = string.Format(sbSql.ToString(), sqlWhere);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Only the three summed columns are totalled. avg_pre is computed per row in the DTO,
            // not in SQL.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listSqlParameter = new List<SqlParameter>();

            DateTime? opDate = new DateTime();

            if (conditions.ContainsKey("beginDate") && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // A begin date that converts to null falls back to the fixed early DateTime below,
                // so the >= filter still binds a value.
                opDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (opDate.HasValue)
                {
                    beginDate = opDate.Value;
                }
                listSqlParameter.Add(new SqlParameter("@beginDate", beginDate));
            }


            if (conditions.ContainsKey("endDate") && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                opDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (opDate.HasValue)
                {
                    var date = opDate.Value;
                    // When the end date is today or later and a time is supplied, that exact time
                    // becomes the upper bound. Otherwise the bound is the end date at 23:59:59, so
                    // the whole last day is included under the <= comparison.
                    if (DateTime.Compare(date, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = opDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listSqlParameter.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing '%' produces the prefix match used by the LIKE in GetSqlString.
                listSqlParameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("sale_man") && (!string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())))
            {
                // The value is wrapped in '%' on both sides for a substring match on the resolved
                // salesperson id.
                listSqlParameter.Add(new SqlParameter("@sale_id", "%" + conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                // The trailing '%' means a category code also matches all of its subcategories by
                // prefix.
                listSqlParameter.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }

            return listSqlParameter;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the four-character branch_no column produced in the SELECT.
            return "branch_no";
        }
    }
}
