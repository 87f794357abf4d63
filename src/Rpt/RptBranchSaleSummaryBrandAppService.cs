/*
 * Builds the SQL and parameters for a sale summary read from the daily sum table and grouped by
 * the first four characters of the branch number and by item brand. GetSqlString picks one of two
 * SELECT templates and fills its single {0} slot with AND clauses for user filters, the branch
 * grant and item data rights. GetParams must supply a value for every @name those clauses use,
 * under the same conditions. GetSumSqlString and GetDefaultSort use the SELECT aliases, so
 * renaming a column means changing all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryBrandAppService : BaseReportAppService<RptBranchSaleSummaryBrandDTO>
    {
        protected override bool ReportUseHisdb => true;

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The flag becomes true only when the key is present and its value converts to true; a
            // missing key leaves it false.
            bool not_contain_ws = false;
            if (conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<Boolean>())
                not_contain_ws = conditions["not_contain_ws"].ToObject<Boolean>();

            string whereStr = "";
            // With the flag set, quantity and amount come only from the pos_ columns: sales minus
            // returns, plus pos_send_qty for quantity. A.so_qty and A.so_amt are neither summed
            // nor used in the non-zero row filter.
            if (not_contain_ws)
            {
                // Grouping on left(branch_no,4) rolls branches that share a four-character prefix
                // into one row, and the branch-name and main-supplier joins use that same prefix.
                // The inner join keeps a row only when its supplier exists with flag S, taking the
                // branch main-supplier row or else the item's main_supcust. avg_cost_amt_notax
                // divides each row's cost by 1 + purchase_tax, so 113 at a tax of 0.13 gives 100.
                whereStr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_brand,D.item_brandname,
                               isnull(sum(isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(pos_amt - pos_ret_amt ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,  
 ISNULL(sum(isnull(A.avg_cost_amt,0)/(1 + B.purchase_tax)),0)  as avg_cost_amt_notax,      
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A  with(nolock) 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_brand  D on   B.item_brand = D.item_brand
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                             LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=left(a.branch_no,4) AND bb.item_no=a.item_no
							 inner JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and
                              (isnull(A.pos_qty,0) <> 0  or  isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0  or isnull(A.pos_send_qty,0) <> 0)
                                 GROUP BY left(A.branch_no,4),C.branch_name,B.item_brand,D.item_brandname ";
            }
            else
            {
                // Without the flag, A.so_qty and A.so_amt are added to the pos_ figures, and a row
                // with only those non-zero still passes the filter. In both templates, a row where
                // pos_amt or pos_ret_amt is null adds null to the amount sum, and SUM skips it.
                whereStr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_brand,D.item_brandname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + pos_amt - pos_ret_amt ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
 ISNULL(sum(isnull(A.avg_cost_amt,0)/(1 + B.purchase_tax)),0)  as avg_cost_amt_notax,     
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A  with(nolock) 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_brand  D on   B.item_brand = D.item_brand
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                             LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=left(a.branch_no,4) AND bb.item_no=a.item_no
							 inner JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and
                               (isnull(A.pos_qty,0) <> 0  or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                                 GROUP BY left(A.branch_no,4),C.branch_name,B.item_brand,D.item_brandname ";
            }


            // Each clause starts with AND and lands before the non-zero filter, which carries its
            // own leading and. With no clauses the WHERE still reads correctly.
            StringBuilder moreCondition = new StringBuilder();

            // A key present with a blank or whitespace-only value adds no clause. GetParams
            // applies the same test, so each clause and its parameter appear together.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                moreCondition.Append(" AND A.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                moreCondition.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // cc.supcust_no is the supplier resolved by the inner join, so this filter follows
                // branch-specific main suppliers as well.
                moreCondition.Append(" AND cc.supcust_no like @sup_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                moreCondition.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                moreCondition.Append(" AND C.branch_clsno like @branch_area ");
            }
            // 单表权限映射处理
            string str_branch_power = GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            moreCondition.Append(str_branch_power);

            DataRightType dataRightType = default(DataRightType);
            string dataRights = default(string);
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool checkDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRights);

            // Item data rights apply only when price data authorization is on. A granted operator
            // then gets a brand or class restriction, and an operator without a grant gets no
            // rows.
            if (usePriceDataAuthorization && checkDataGrant)
            {
                if (dataRightType == DataRightType.Brand)
                {
                    //品牌权限
                    var brand_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                    // With brand_one_level_6bit set to 1, a brand must match a granted code
                    // exactly. Any other value, including the default 0, also accepts a brand
                    // whose first one or two characters are granted, so a grant of 01 covers brand
                    // 0105.
                    if (brand_6bit == "1")
                    {
                        // dataRights is placed verbatim inside IN(...), so it must already be a
                        // comma-separated SQL list.
                        moreCondition.AppendFormat(" AND (B.item_brand IN({0})) ", dataRights);
                    }
                    else
                    {
                        moreCondition.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataRights);
                    }
                }
                else if (dataRightType == DataRightType.ItemClass)
                {
                    // Class rights use the same one- or two-character prefix match on item_clsno.
                    // Any other right type adds no item filter.
                    moreCondition.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataRights);
                }
            }
            else
            {
                if (usePriceDataAuthorization && !checkDataGrant)
                {
                    // 1=2 is never true, so the query returns no rows.
                    moreCondition.Append(" AND 1=2");
                }
            }
            // String.Format fills {0} with the collected clauses. Any literal brace added to the
            // templates would have to be doubled.
            var sqlString = String.Format(whereStr, moreCondition);

            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_brand";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //sql字符串参数部分
            List<SqlParameter> paras = new List<SqlParameter>();
            // A missing or blank date keeps these far-off bounds, which leaves that side of the
            // range open.
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginTime = dt.Value;
            }
            paras.Add(new SqlParameter("@beginDate", beginTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date of today or later, with time supplied, ends the range at that
                    // time. Otherwise the range runs to 23:59:59 of the end date, which covers the
                    // whole day because the query compares oper_date truncated to its day.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", endTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters get a trailing % so LIKE matches by prefix: 01 becomes 01% and
                // matches branch 0101.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup_no = conditions["sup_no"].ToObject<string>().Trim();
                // A value that starts with [ and contains ] is cut to the text between [ and the
                // first ], and no % is added: [S01]Name gives S01. Any other value is matched by
                // prefix.
                if (sup_no.IndexOf('[') == 0 && sup_no.Contains('[') && sup_no.Contains(']'))
                {
                    //此供应商为记录式供应商
                    sup_no = sup_no.Substring(1, sup_no.IndexOf(']') - 1);

                    paras.Add(new SqlParameter("@sup_no", sup_no));
                }
                else
                {
                    // 非记录式供应商
                    paras.Add(new SqlParameter("@sup_no", sup_no + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
        /// <summary>
        /// Returns true when at least one supplier row has this number and flag. Null arguments are
        /// queried as empty strings.
        /// </summary>
        private Boolean checkSupplyNo(String supcust_no, String supcust_flag)
        {
            EvmetorRepository _repo = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = _repo.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;

            }
        }
    }
}
