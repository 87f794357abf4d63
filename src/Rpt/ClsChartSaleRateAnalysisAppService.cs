/*
 * Builds the SQL for a class sales chart from the daily summary table t_da_jxc_daysum. It sums
 * so_amt plus pos_amt minus pos_ret_amt for each item class name over a date range, and keeps only
 * rows where some quantity or amount is nonzero. Optional LIKE filters are gathered in whereSb,
 * followed by a branch scope clause chosen from the operator and login branch. The collected
 * clauses are then spliced into the {0} slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class ClsChartSaleRateAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            StringBuilder sqlSb = new StringBuilder();
            // CONVERT style 20 with varchar(10) keeps only the yyyy-mm-dd part, so the range
            // compares whole days as strings. Because of the left joins, items with no class row
            // all group under a null name.
            sqlSb.Append(@"SELECT D.item_clsname as name,
                             isnull(sum(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0) ),0)  as value
                        FROM t_da_jxc_daysum A  with(nolock) 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY D.item_clsname");
            // Every clause added here starts with AND, because it follows the date test at {0}
            // directly.
            StringBuilder whereSb = new StringBuilder();

            // Only the clause text is added here. The matching @branch_no, @item_clsno and
            // @item_brand parameters have to be supplied alongside this SQL.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND B.item_brand like @item_brand");
            }
            // The result is pasted straight into the SQL text, as an IN list or as a single
            // compared value.
            string listBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch scope clause, so it sees every branch the other
            // filters allow.
            if (currentOperId != "1001")
            {
                //商场操作员
                if (currentBranchNo != "0000")
                {
                    // An empty grant string adds "AND 1=2", so the query returns no rows.
                    if (!string.IsNullOrEmpty(listBranchStr))
                    {
                        // For a header branch the grant string is used twice, as the branch_header
                        // value and as its own trade_type '1' branch. The result covers the
                        // branches under it plus itself.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //门店分公司用户操作，将查询下属专柜以及自己的数据
                            whereSb.AppendFormat(" AND left(A.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", listBranchStr);
                        }
                        else
                        {
                            // Otherwise the query keeps only rows whose four-character branch
                            // prefix equals the grant string.
                            whereSb.AppendFormat(" AND left(A.branch_no,4)={0}", listBranchStr);
                        }
                    }
                    else
                        whereSb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // Area login at "0000": the query keeps only granted branches and drops any
                    // branch whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(listBranchStr))
                    {
                        //弹出有权限的门店数据
                        whereSb.AppendFormat(" AND left(A.branch_no,4) IN({0})", listBranchStr);

                        //非门店层级数据不显示
                        whereSb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereSb.Append(" AND 1=2");
                }
                //公司操作
                else if (currentBranchNo == "0000")
                {
                    // Plain "0000" login: here the grant string only decides whether rows come
                    // back at all. The scope excludes branches whose header is not "0000", or
                    // whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(listBranchStr))
                    {
                        whereSb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereSb.Append(" AND 1=2");
                }
            }

            // whereSb replaces {0}. The text holds no {1}, so currentBranchNo does not appear in
            // the output.
            string retVal = string.Format(sqlSb.ToString(), whereSb, currentBranchNo);
            return retVal;
        }
    }
}
