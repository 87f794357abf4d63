/*
 * Builds the SQL for the unsalable-goods report in one of two shapes, chosen by the data_type
 * condition, plus the one parameter that SQL needs. GetSqlString picks a query template. It then
 * collects filter fragments into strWhere: an optional branch prefix, the operator's branch grant
 * and the operator's brand or class grant. That text is substituted into every {0} slot of the
 * template. GetParams supplies @branch_no under the same test that adds the LIKE fragment. Both
 * templates use a fixed window of the last 30 days taken from the database clock, so no date
 * parameters are involved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 滞销商品分析
    /// </summary>
    public class RptUnsalableAnalysisAppService : BasePhoneReportAppService<RptUnsalableAnalysisDTO>
    {
        /// <summary>
        /// Returns the finished SQL. When data_type is missing, blank, or neither "list" nor
        /// "graph", sql stays empty and String.Format returns an empty string. The same strWhere
        /// text fills every {0}, so each fragment appended here may use only aliases that exist at
        /// every slot: a, whose branch_no is tested, and d, which is t_bd_item_info in each place.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("data_type") && !string.IsNullOrEmpty(conditions["data_type"].ToObject<string>().Trim()))
            {
                string dataType = conditions["data_type"].ToObject<string>().Trim();
                if (dataType == "list")
                {
                    // Up to 100 branch/item pairs with the most stock, built as the union of two
                    // sets. The first set holds items with any POS sale, return or send activity
                    // in the window whose net pos_qty minus pos_ret_qty is zero or less: 3 sold
                    // and 3 returned nets 0 and qualifies if stock is nonzero. The second set
                    // holds priced items (sale_flag not '2') with nonzero stock and no activity at
                    // all, kept only where the left join to f finds nothing. Stock is summed per
                    // first four characters of branch_no, so sub-branch stock rolls up to its
                    // four-character branch.
                    sql = @"select top 100 a.*
                                from 
                                (
	                                ---有销售业务操作部分的商品
	                                select a.branch_no,e.branch_name,a.item_no,d.item_name, sum(isnull(a.pos_qty,0)-isnull(pos_ret_qty,0)) as sale_qty,MAX(c.stock_qty) as stock_qty
	                                from t_da_jxc_daysum a with(nolock)
	                                inner join t_pc_branch_price b with(nolock) on a.branch_no=b.branch_no and a.item_no=b.item_no and b.sale_flag!='2'
	                                inner join (select left(branch_no,4) as branch_no,item_no,SUM(stock_qty) as stock_qty from t_im_branch_stock with(nolock) group by left(branch_no,4),item_no) c on a.item_no=c.item_no and a.branch_no=c.branch_no
	                                inner join t_bd_item_info d with(nolock) on a.item_no=d.item_no
	                                inner join t_bd_branch_info e with(nolock) on a.branch_no=e.branch_no
	                                where a.oper_date>=CONVERT(varchar(10), DATEADD(D,-30,GETDATE()),121) and (a.pos_qty!=0 or a.pos_ret_qty!=0 or a.pos_send_qty!=0) {0}
	                                group by a.branch_no,e.branch_name,a.item_no,d.item_name
	                                having sum(isnull(a.pos_qty,0)-isnull(pos_ret_qty,0))<=0 and MAX(c.stock_qty)!=0
	                                union
	                                ---无销售业务操作部分的商品
	                                select a.branch_no,a.branch_name,a.item_no,a.item_name,a.sale_qty,a.stock_qty
	                                from(
		                                select a.branch_no,e.branch_name,a.item_no,d.item_name,0 as sale_qty,SUM(c.stock_qty) as stock_qty,f.item_no as nullitem_no
		                                from t_pc_branch_price a with(nolock)
		                                inner join t_im_branch_stock c  with(nolock) on a.branch_no=left(c.branch_no,4) and a.item_no=c.item_no
		                                inner join t_bd_item_info d with(nolock) on a.item_no=d.item_no
		                                inner join t_bd_branch_info e with(nolock) on a.branch_no=e.branch_no
		                                left outer join --去除已有销售业务的门店商品
		                                (
			                                select distinct a.branch_no,a.item_no
			                                from t_da_jxc_daysum a with(nolock)
			                                where  a.oper_date>=CONVERT(varchar(10), DATEADD(D,-30,GETDATE()),121) and (a.pos_qty!=0 or a.pos_ret_qty!=0 or a.pos_send_qty!=0)
		                                )f on a.branch_no=f.branch_no and a.item_no=f.item_no  
		                                where a.sale_flag!='2' {0}
		                                group by a.branch_no,e.branch_name,a.item_no,d.item_name,f.item_no
		                                having isnull(f.item_no,'')='' and SUM(c.stock_qty)!=0
	                                ) a
                                )a
                                order by a.stock_qty desc";
                }
                else if (dataType == "graph")
                {
                    // One row per branch. stock_qty is the total stock of that branch's unsalable
                    // items, built from the same two sets as the list query. The column named
                    // sale_qty holds the branch's total stock of items whose price entry has
                    // sale_flag not '2'. A branch with no match in b gets a null sale_qty. {0}
                    // appears three times here, including the totals subquery, where a is
                    // t_im_branch_stock, so that total is filtered the same way.
                    sql = @"  select a.branch_no,a.branch_name,a.stock_qty,b.stock_qty as sale_qty
                                from 
                                (
	                                select a.branch_no,a.branch_name,SUM(stock_qty) as stock_qty
	                                from 
	                                (
		                                ---有销售业务操作部分的商品
		                                select a.branch_no,e.branch_name,a.item_no,d.item_name, sum(isnull(a.pos_qty,0)-isnull(pos_ret_qty,0)) as sale_qty,MAX(c.stock_qty) as stock_qty
		                                from t_da_jxc_daysum a with(nolock)
		                                inner join t_pc_branch_price b with(nolock) on a.branch_no=b.branch_no and a.item_no=b.item_no and b.sale_flag!='2'
		                                inner join (select left(branch_no,4) as branch_no,item_no,SUM(stock_qty) as stock_qty from t_im_branch_stock with(nolock) group by left(branch_no,4),item_no) c on a.item_no=c.item_no and a.branch_no=c.branch_no
		                                inner join t_bd_item_info d with(nolock) on a.item_no=d.item_no
		                                inner join t_bd_branch_info e with(nolock) on a.branch_no=e.branch_no
		                                where a.oper_date>=CONVERT(varchar(10), DATEADD(D,-30,GETDATE()),121) and (a.pos_qty!=0 or a.pos_ret_qty!=0 or a.pos_send_qty!=0) {0}
		                                group by a.branch_no,e.branch_name,a.item_no,d.item_name
		                                having sum(isnull(a.pos_qty,0)-isnull(pos_ret_qty,0))<=0 and MAX(c.stock_qty)!=0
		                                union
		                                ---无销售业务操作部分的商品
		                                select a.branch_no,a.branch_name,a.item_no,a.item_name,a.sale_qty,a.stock_qty
		                                from(
			                                select a.branch_no,e.branch_name,a.item_no,d.item_name,0 as sale_qty,SUM(c.stock_qty) as stock_qty,f.item_no as nullitem_no
			                                from t_pc_branch_price a with(nolock)
			                                inner join t_im_branch_stock c with(nolock) on a.branch_no=left(c.branch_no,4) and a.item_no=c.item_no
			                                inner join t_bd_item_info d with(nolock) on a.item_no=d.item_no
			                                inner join t_bd_branch_info e with(nolock) on a.branch_no=e.branch_no
			                                left outer join --去除已有销售业务的门店商品
			                                (
				                                select distinct a.branch_no,a.item_no
				                                from t_da_jxc_daysum a with(nolock)
				                                where  a.oper_date>=CONVERT(varchar(10), DATEADD(D,-30,GETDATE()),121) and (a.pos_qty!=0 or a.pos_ret_qty!=0 or a.pos_send_qty!=0)
			                                )f on a.branch_no=f.branch_no and a.item_no=f.item_no  
			                                where a.sale_flag!='2' {0}
			                                group by a.branch_no,e.branch_name,a.item_no,d.item_name,f.item_no
			                                having isnull(f.item_no,'')='' and SUM(c.stock_qty)!=0
		                                ) a
	                                )a
	                                group by a.branch_no,a.branch_name
                                )a
                                left outer join 
                                (
	                                ---非淘汰商品数
	                                select e.branch_no,SUM(a.stock_qty) as stock_qty
	                                from t_im_branch_stock a with(nolock)
	                                inner join t_bd_item_info d with(nolock) on a.item_no=d.item_no
	                                inner join t_bd_branch_info e with(nolock) on left(a.branch_no,4)=e.branch_no
	                                inner join t_pc_branch_price f with(nolock) on left(a.branch_no,4)=f.branch_no and a.item_no=f.item_no and f.sale_flag!='2'
	                                where 1=1 {0}
	                                group by e.branch_no
                                )b on a.branch_no=b.branch_no
                                order by a.stock_qty desc";
                }
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares only the first four characters of branch_no. GetParams appends %, so a
                // value of "01" matches every branch whose four-character prefix starts with 01.
                strWhere.Append(" AND left(a.branch_no,4) LIKE @branch_no ");
            }
            //构造门店权限授权SQL
            string branchSqlStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator "1001" skips every branch restriction below. For any other operator, an
            // empty grant string adds AND 1=2, which returns no rows instead of unfiltered data.
            if (currentOperId != "1001")
            {
                // A specific branch login. A header branch sees branches whose branch_header
                // equals the grant value, plus itself when its trade_type is '1'. Any other branch
                // sees only rows whose four-character prefix equals the grant value. branchSqlStr
                // is spliced in as raw SQL text, so what GetGrantBranch returns has to be valid in
                // that position.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branchSqlStr + " or (trade_type = '1' and branch_no =" + branchSqlStr + ") )");
                        }
                        else
                        {
                            strWhere.Append(" AND left(a.branch_no,4)=" + branchSqlStr);
                        }
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // Area login on "0000": keeps only the granted branches, then removes every
                    // branch whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        strWhere.Append(" AND left(a.branch_no,4) IN(" + branchSqlStr + ")");
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Plain "0000" login: the grant string is only checked for being non-empty.
                    // The filter itself drops branches whose branch_header is not '0000' or whose
                    // trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchSqlStr))
                    {
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
            }
            //构造  品牌小类授权SQL
            string data_grant_con;

            DataRightType dataRight;
            string brandOrCls;
            // CheckDataGrant runs even when the feature is off. Its outputs are used only when
            // useDataGrant is true, so with the feature off no brand or class filter is added at
            // all.
            bool useDataGrant = this.UsePriceDataAuthorization();
            bool hasData = this.CheckDataGrant(currentOperId, out dataRight, out brandOrCls);

            if (useDataGrant)
            {
                // Authorization on but nothing granted adds AND 1=2, so the report comes back
                // empty rather than unrestricted.
                if (hasData)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        // When the system value brand_one_level_6bit is "1", brand codes are
                        // matched whole. Otherwise the granted list is matched against the first
                        // two or the first one characters of item_brand, so a granted code "1"
                        // covers every brand starting with 1.
                        data_grant_con = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (data_grant_con == "1")
                        {
                            strWhere.AppendFormat(" AND  d.item_no IN (SELECT item_no FROM dbo.t_bd_item_info with(nolock)  where item_brand IN({0}))", brandOrCls);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND  d.item_no IN (SELECT item_no FROM dbo.t_bd_item_info with(nolock)   where left(item_brand,2) IN({0}) OR  left(item_brand,1) IN({0})) ", brandOrCls);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        // Class grants use the same two-or-one character prefix match on
                        // item_clsno. In all three branches the OR sits inside the subquery's own
                        // WHERE, so it cannot widen the outer AND chain.
                        strWhere.AppendFormat(" AND d.item_no IN (SELECT item_no FROM dbo.t_bd_item_info with(nolock)  where left(item_clsno,2) IN({0}) OR left(item_clsno,1) IN({0})) ", brandOrCls);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }

            }
            // brandOrCls and branchSqlStr reach the query through strWhere as a format argument,
            // so braces in them are not parsed. The template itself must contain no braces other
            // than {0}.
            string strSql = String.Format(sql, strWhere);
            return strSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            List<SqlParameter> paramsList = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return paramsList;
        }

        /// <summary>
        /// Returns no default sort; both templates already end with ORDER BY a.stock_qty desc.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
