/*
 * Ranks branches by how much stock they hold of items with zero or negative net sales over the
 * last 30 days, returning at most five. GetSqlString wraps the item-level unsold-stock query in an
 * outer group-and-sort, filling its {0} slot with filters from request conditions, branch grants
 * and an optional brand or category grant. GetParams binds the @-parameters those filters name.
 * Ordering and the row limit live in the SQL itself, so GetDefaultSort returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptUnsalableBranchAppService : BasePhoneReportAppService<MRptUnsalableBranchDTO>
    {
        /// <summary>
        /// The {0} slot sits inside the derived table, before the outer GROUP BY, so appended
        /// clauses must use the inner aliases a to e; the outer alias a exposes only the selected
        /// columns. Grouping also by branch_no keeps two branches that share a name as separate
        /// rows, though only the name is returned.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The outer select sums stock_qty per store, keeps only branch_name and that total and
            // sorts by it desc, so top 5 returns the largest holdings. Stock e is summed per item and first four
            // characters of branch_no. Sales b are net quantities since 30 days before now. An
            // item counts when it has sale_qty <= 0 or no sales row, stock above 0 and sale_flag
            // '0'.
            string tempSql = @"
select top 5 a.branch_name,SUM(a.stock_qty) AS stock_qty
from
(SELECT a.item_no,a.branch_no,d.branch_name,c.item_name ,c.build_date ,                       
ISNULL(e.stock_qty, 0) AS stock_qty ,--库存         
(stock_qty*c.price) AS stock_amt,--库存金额  
ISNULL(b.sale_qty, 0) AS sale_qty ,--最近销量               
ISNULL(b.sale_amt, 0) AS sale_amt , --最近销售额  
ISNULL(CONVERT(CHAR(10), a.last_pmdate, 121), '') AS last_pmdate --最近进货日期  
FROM t_pc_branch_price a with(nolock)
INNER JOIN t_bd_item_info c with(nolock) ON a.item_no=c.item_no
INNER JOIN t_bd_branch_info d with(nolock) ON a.branch_no = d.branch_no 
LEFT JOIN ( SELECT  item_no ,LEFT(branch_no, 4) AS branch_no ,SUM(stock_qty) AS stock_qty,MAX(avg_cost) AS avg_cost
			FROM  t_im_branch_stock with(nolock) 
			GROUP BY item_no ,LEFT(branch_no, 4)
			HAVING  SUM(stock_qty) >= 0
			) e ON a.branch_no = e.branch_no
AND a.item_no = e.item_no
LEFT JOIN ( SELECT  branch_no ,item_no ,sale_qty = SUM(isnull(pos_qty,0)- isnull(pos_ret_qty,0)+ isnull(pos_send_qty,0)+ isnull(so_qty,0)) ,
			sale_amt = SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)+ isnull(so_amt,0)) ,
			profit_amt = SUM(( isnull(pos_amt,0) - isnull(pos_ret_amt,0) + isnull(so_amt,0) ) - ( isnull(pos_qty,0)
							- isnull(pos_ret_qty,0)+ isnull(pos_send_qty,0)+ isnull(so_qty,0) )* cost_price)
			FROM    t_da_jxc_daysum with(nolock)
			WHERE 1=1 AND  oper_date >= dateadd(dd,-30,getdate())
			GROUP BY branch_no,item_no) b ON a.item_no = b.item_no AND a.branch_no = b.branch_no
WHERE   (1=1) and ( b.sale_qty <= 0 OR b.sale_qty IS NULL ) and  stock_qty > 0 and a.sale_flag='0'
{0}
) as a group by a.branch_no,a.branch_name order by SUM(a.stock_qty) desc";
            StringBuilder whereStr = new StringBuilder();
            // A missing key or a blank value adds no clause, and GetParams makes the same test
            // when choosing between a pattern and DBNull.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND d.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND c.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND d.branch_clsno like @branch_clsno");
            }
            var grantedBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch scoping. For every other operator, an empty grant
            // list ends in AND 1=2, so the outer query returns no branches at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantedBranchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Branch header: the four-character prefix must be a branch whose
                            // branch_header is the grant, or the granted branch itself when its
                            // trade_type is '1'.
                            whereStr.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantedBranchNo);
                        }
                        else
                        {
                            // Non-header branch: only rows whose prefix equals the single granted
                            // value.
                            whereStr.AppendFormat(" AND left(a.branch_no,4)={0}", grantedBranchNo);
                        }
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantedBranchNo))
                    {
                        whereStr.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantedBranchNo);
                        // Applied after the IN list, so a granted branch with trade_type '1' still
                        // drops out.
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantedBranchNo))
                    {
                        // Only the emptiness of the grant list matters here; its values are not
                        // used.
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
            }

            DataRightType dataRightType;
            string brandOrClassList;
            //是否使用价格数据授权
            bool isUsePriceAuthority = this.UsePriceDataAuthorization();
            // Evaluated unconditionally, but dataRightType and brandOrClassList matter only when
            // price authorization is on.
            bool isAuthorityExsits = CheckDataGrant(currentOperId, out dataRightType, out brandOrClassList);
            if (isUsePriceAuthority)
            {
                if (isAuthorityExsits)
                {
                    //授权类型（品牌授权、商品类型授权）
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Brand grants: with this setting at "1", the whole item_brand must be
                        // listed; otherwise its first two or first one characters must be, so
                        // 'ABX' passes for 'AB'.
                        string brand_level_symbol = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_level_symbol == "1")
                        {
                            whereStr.AppendFormat(" AND (c.item_brand IN({0})) ", brandOrClassList);
                        }
                        else {
                            whereStr.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", brandOrClassList);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Category grants use the same two-or-one character prefix test on
                        // item_clsno, so '0312' passes for '03' or '0'.
                        whereStr.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", brandOrClassList);
                    }
                }
                else
                {
                    // Price authorization on without a grant yields an empty report.
                    whereStr.Append(" AND 1=2");
                }
            }

            // Format fills the one {0} placeholder; any other literal brace added to tempSql would
            // make it throw.
            string sqlStr = string.Format(tempSql.ToString(), whereStr);
            return sqlStr;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@an_qty", Convert.ToInt32(0))
            {
                SqlDbType = SqlDbType.Int
            });
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Trimmed input plus %, so '03' becomes '03%'; Size 6 fits five characters before
                // the %.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 6
                });
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_clsno", DBNull.Value)
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 6
                });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 6

                });
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_no", DBNull.Value)
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 6
                });
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Size 8 fits seven characters of branch class plus the %.
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 8
                });
            }
            return sqlParams;
        }


        protected override string GetDefaultSort()
        {
            // Empty because the statement already ends with ORDER BY SUM(a.stock_qty) desc.
            return string.Empty;
        }
    }

    /// <summary>
    /// One of at most five rows; stock_qty is the summed per-item unsold stock of that branch.
    /// </summary>
    public class MRptUnsalableBranchDTO : BasePhoneReportDTO
    {
        private string _branchName;
        public string branch_name
        {
            get { return this._branchName; }
            set { this._branchName = value; }
        }
        private Nullable<decimal> _stockQty;
        public Nullable<decimal> stock_qty
        {
            get { return this._stockQty; }
            set { this._stockQty = value; }
        }

    }
}
