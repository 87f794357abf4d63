/*
 * Builds the SQL for a stock-count report grouped by branch and supplier, along with its
 * parameters, totals and default sort. GetSqlString fills a {0} slot with filters taken from the
 * conditions and from the operator's branch and data rights. GetParams binds the matching @
 * parameters, so both methods must test each condition key the same way. The supplier parameter is
 * first cut out of bracketed input. GetSumSqlString and GetDefaultSort rely on the select-list
 * aliases.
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
    public class RptPDSheetAnalysisSupplierAppService : BaseReportAppService<RptPDSheetAnalysisSupplierDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // A line's supplier is the branch's main supplier for that item, matched on the
            // branch's first four characters, or else the item's main_supcust. Rows group on the
            // full branch_no. Example: cost 113 at tax 0.13 gives check_notax_amt 13. plus_amt is
            // the sale amount minus the cost amount of the counted quantity. The LEFT JOIN
            // attaches only to b, because it follows b directly.
            String sql = @" SELECT    
								  b.branch_no,
								  d.branch_name,

								  --供应商名称
								  dbo.fn_get_sup_name(isnull(w.supcust_no,c.main_supcust), 'S') AS sup_name ,
								  --供应商编码
								  isnull(w.supcust_no,c.main_supcust) as sup_no,

								  sum(b.stock_qty) as stock_qty,   
								  sum(b.check_qty) as check_qty,   
								  sum(b.balance_qty) as balance_qty,   
								  sum(b.in_price * b.check_qty) as check_amt,  
								  sum(b.sale_price * b.check_qty) as check_sale_amt,  
								  sum(b.in_price * b.check_qty * c.purchase_tax/ ( 1 +  c.purchase_tax)) as check_notax_amt,  
								  sum(b.in_price * b.balance_qty) as balance_amt,
								  sum(b.sale_price * b.balance_qty) as balance_sale_amt,
								  plus_amt = sum(b.sale_price * b.check_qty) - sum(b.in_price * b.check_qty)

							FROM t_im_check_init a with(nolock),   
								  t_im_check_sum b with(nolock)
								  left join t_bd_branch_mainsup w with(nolock) ON  LEFT(b.branch_no,4)=w.branch_no and w.item_no = b.item_no
								  ,
								  t_bd_item_info c with(nolock) ,
								  t_bd_branch_info d with(nolock)

							WHERE 
								  ( a.sheet_no = b.sheet_no ) and
								  ( b.item_no = c.item_no ) and
								  ( b.branch_no = d.branch_no ) and  
								  ( a.oper_date between  @begindate and @enddate  ) 
								{0}
							group by 
								  b.branch_no,
								  d.branch_name,   
								  isnull(w.supcust_no,c.main_supcust) ";

            // Each LIKE filter below pairs with a parameter in GetParams that ends in %, making it
            // a prefix match.
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {

                where.Append(" AND a.sheet_no like @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {

                where.Append(" AND b.branch_no like @branch_no");
            }

            // The supplier is an exact match against the same fallback expression the select list
            // uses.
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                where.Append(" AND isnull(w.supcust_no,c.main_supcust) = @supcust_no ");
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                where.Append(" AND c.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                where.Append(" AND c.item_clsno like @item_clsno ");
            }

            // Only an explicit true drops lines whose difference is zero. A missing key or false
            // keeps them.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<Boolean>())
            {
                where.Append("  and b.balance_qty<>0  ");
            }

            // Operator "1001" skips branch limits. At a branch other than "0000" only the granted
            // branch is shown, and at "0000" with area login the granted list is shown. An empty
            // grant adds 1=2, which yields no rows.
            String grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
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
            // The data-grant result filters rows only when UsePriceDataAuthorization is true. A
            // failed grant then adds 1=2, and class rights match the first two or first one
            // characters of the class.
            DataRightType dataR = 0;
            string supClsOrBrandStr = string.Empty;
            var isUsePriceDateRight = this.UsePriceDataAuthorization();
            var result2 = this.CheckDataGrant(currentOperId, out dataR, out supClsOrBrandStr);
            if (isUsePriceDateRight)
            {
                if (result2)
                {
                    if (dataR == DataRightType.Brand)
                    {
                        // When the setting is "1", brands must match exactly. Otherwise the first
                        // two or first one characters are compared.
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
            // The filter text replaces {0}, and the SQL text holds no other braces.
            string result = string.Format(sql, where.ToString());

            return result;
        }

        /// <summary>
        /// Only the quantities and the two balance amounts get totals, and check_amt,
        /// check_sale_amt, check_notax_amt and plus_amt get none. The aliases must match
        /// GetSqlString's select list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,
					SUM(check_qty) AS check_qty,
					SUM(balance_qty) AS balance_qty,
					SUM(balance_amt) AS balance_amt,
					SUM(balance_sale_amt) AS balance_sale_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            // Missing or blank dates fall back to these wide bounds.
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
                    // Today or later, with time given, becomes time. Otherwise the day is extended
                    // to 23:59:59.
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

                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                string supcustNo = conditions["supcust_no"].ToObject<String>().Trim();
                // Keeps the text after the first '[' up to the next ']'. For example, "Name[S01]"
                // gives "S01". With no '[' IndexOf returns -1, the start becomes 0 and the whole
                // string is kept; with no ']' everything after '[' is kept.
                supcustNo=supcustNo.Substring(supcustNo.IndexOf('[') + 1);
                int endIndex = supcustNo.IndexOf(']');
                if (endIndex >= 0)
                    supcustNo = supcustNo.Remove(endIndex);
                sqlParams.Add(new SqlParameter("@supcust_no", supcustNo));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                // The trailing % makes brand and class prefix matches.
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Sorts on the select-list aliases branch_no and sup_name.
            return "branch_no,sup_name";
        }
    }
}
