/*
 * Builds the query and parameters for a phone report listing items that branches hold in stock but
 * have sold zero or fewer units, net, over the last 30 days. GetSqlString fills the one {0} slot
 * of a fixed query with AND clauses taken from request conditions, the operator's branch grants
 * and an optional brand or category grant. GetParams supplies the @-parameters those clauses name,
 * and GetDefaultSort gives the fallback order. Each optional filter is guarded by the same
 * condition test in both methods, so the two must change together.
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
    public class MRptUnSalableStockAppService : BasePhoneReportAppService<MRptUnSalableStockDTO>
    {
        /// <summary>
        /// Returns finished SQL text. Values typed by the user stay in @-parameters, but the grant
        /// lists from GetGrantBranch and CheckDataGrant are pasted in as SQL text, so they must
        /// already be literals or comma-separated literal lists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Stock e is totalled per item and four-character branch prefix, and it joins only
            // price rows whose branch_no equals that prefix; HAVING drops negative totals, which
            // ISNULL then reads as 0. Each sales day row nets pos_qty - pos_ret_qty + pos_send_qty
            // + so_qty, so 10 sold and 12 returned gives -2, which still passes sale_qty <= 0. The
            // literal must hold no brace besides {0}, or the final string.Format throws.
            string tempSql = @"SELECT a.item_no,a.branch_no,d.branch_name,c.item_name ,c.build_date ,                       
ISNULL(e.stock_qty, 0) AS stock_qty ,--库存         
(stock_qty*c.price) AS stock_amt,--库存金额  
ISNULL(b.sale_qty, 0) AS sale_qty ,--最近销量               
ISNULL(b.sale_amt, 0) AS sale_amt , --最近销售额  
a.last_pmdate AS last_pmdate --最近进货日期  
FROM t_pc_branch_price a with(nolock)
INNER JOIN t_bd_item_info c with(nolock) ON a.item_no=c.item_no
INNER JOIN t_bd_branch_info d with(nolock) ON a.branch_no = d.branch_no 
LEFT JOIN ( SELECT  item_no ,LEFT(branch_no, 4) AS branch_no ,SUM(stock_qty) AS stock_qty,AVG(avg_cost) AS avg_cost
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
{0}";
            StringBuilder whereStr = new StringBuilder();
            // A missing key or a blank value adds no clause; GetParams runs the same test, so
            // @branch_no is never named without a value.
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
            // Operator "1001" gets no branch scoping; any other operator falls into exactly one of
            // the three cases below, chosen by current branch and area login.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant list here, as in the other two cases, appends AND 1=2, which
                    // keeps the SQL valid but returns no rows.
                    if (!string.IsNullOrEmpty(grantedBranchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a branch header, a row qualifies when its four-character branch
                            // prefix is a branch whose branch_header equals the grant, or is the
                            // granted branch itself with trade_type '1'.
                            whereStr.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantedBranchNo);
                        }
                        else
                        {
                            // Any other branch sees only rows whose prefix equals the grant, so
                            // the grant must be a single literal here.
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
                        // Area login at "0000": rows must fall in the granted list, and branches
                        // with trade_type '1' are then removed even if granted.
                        whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantedBranchNo))
                    {
                        // Plain login at "0000": the granted list only chooses between this clause
                        // and AND 1=2. Rows from branches whose branch_header is not '0000', or
                        // whose trade_type is '1', are excluded.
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
            bool isAuthorityExsits = CheckDataGrant(currentOperId, out dataRightType, out brandOrClassList);
            if (isUsePriceAuthority)
            {
                if (isAuthorityExsits)
                {
                    //授权类型（品牌授权、商品类型授权）
                    if (dataRightType == DataRightType.Brand)
                    {
                        // A setting value of "1" compares the whole item_brand to the grant list.
                        // Any other value, including the default "0", matches the brand's first
                        // two or first one characters, so brand 'ABX' passes for grant 'AB' or
                        // 'A'.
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
                        // Category grants match the first two or first one characters of
                        // item_clsno, so class '0312' passes for '03' or '0'.
                        whereStr.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", brandOrClassList);
                    }
                }
                else
                {
                    whereStr.Append(" AND 1=2");
                }
            }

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
                // A trailing % makes the LIKE a prefix match. Size 6 leaves room for five
                // characters plus the %, so '03' becomes '03%'.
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
                // Size 8 here fits seven characters plus the %.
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
            // Every listed row has sale_qty 0 or below, so descending order puts items with no net
            // sales before those with net returns, for example 0 before -2.
            return "sale_qty desc";
        }
    }

    /// <summary>
    /// One report row; stock_amt is stock quantity times the item's price, and last_pmdate keeps
    /// the date value from the price row unconverted.
    /// </summary>
    public class MRptUnSalableStockDTO : BasePhoneReportDTO
    {
        private string _itemNo;
        public string item_no
        {
            get { return this._itemNo; }
            set { this._itemNo = value; }
        }
        private string _itemName;
        public string item_name
        {
            get { return this._itemName; }
            set { this._itemName = value; }
        }
        private string _branchNo;
        public string branch_no
        {
            get { return this._branchNo; }
            set { this._branchNo = value; }
        }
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
        private Nullable<decimal> _saleQty;
        public Nullable<decimal> sale_qty
        {
            get { return this._saleQty; }
            set { this._saleQty = value; }
        }
        private Nullable<decimal> _stockAmt;
        public Nullable<decimal> stock_amt
        {
            get { return this._stockAmt; }
            set { this._stockAmt = value; }
        }
        private Nullable<DateTime> _buildDate;
        public Nullable<DateTime> build_date
        {
            get { return this._buildDate; }
            set { this._buildDate = value; }
        }
        private Nullable<DateTime> _lastPmdate;
        public Nullable<DateTime> last_pmdate
        {
            get { return this._lastPmdate; }
            set { this._lastPmdate = value; }
        }

    }
}
