/*
 * Builds a sales report that totals each branch's daily sales for each two-character item class
 * prefix, reading t_da_jxc_daysum joined to the item, branch and class tables. GetSqlString
 * assembles the SQL text from a template and optional filter fragments. GetParams supplies the
 * parameters those fragments reference, so both must test the same condition keys in the same way.
 * GetSumSqlString and GetDefaultSort give the totals expression and the ordering over that query's
 * columns, and HandleExportDatas adds each row's share of total sales before export.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryBranchBigClassDateAppService : BaseReportAppService<RptSaleSummaryBranchBigClassDateDTO>
    {
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 按条件查询，构造SQL
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by branch, day and the first two characters of item_clsno, and only
            // daily rows with some nonzero quantity or amount are kept. The date test compares the
            // day part of oper_date, as yyyy-mm-dd text, with the two parameters. Quantity adds
            // pos_send_qty, but amount has no matching term. avg_rate is profit plus kb_amt2 over
            // net sales, or 0 when sales are 0: 20 on 100 gives 0.2. Tax-free columns divide by 1
            // plus the row's tax rate, else the item's rate, so 113 at 0.13 gives 100. {0} and {1}
            // extend the inner join conditions and {2} the WHERE clause.
            string baseSql = @"SELECT left(B.item_clsno,2) as item_clsno,dbo.fn_get_cls_name(left(B.item_clsno,2)) as item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                            isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,c.branch_no,c.branch_name,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0)/ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,
                             isnull(sum((isnull(a.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))),0) as not_tax_amt,  --不含税销售金额
                             sum(a.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt   --不含税成本金额
                             ,isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt,a.oper_date AS sale_date
                        FROM t_da_jxc_daysum A with(nolock)  
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0} 
							 inner join t_bd_branch_info C with(nolock) on C.branch_no = A.branch_no {1} 
                             left join t_bd_item_cls  D with(nolock) on   B.item_clsno = D.item_clsno
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {2}
                              and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY left(B.item_clsno,2),c.branch_no,c.branch_name,a.oper_date ";

            //构造动态where条件
            StringBuilder dynWhere = new StringBuilder();
            // Fragments collected here land in the ON clause of the inner join to
            // t_bd_branch_info. A row whose branch fails them is dropped, just as a WHERE test
            // would drop it.
            StringBuilder dynCondBranch = new StringBuilder();
            // Collects filters on columns of A, the main supplier and item_sup_flag, and is placed
            // into the WHERE clause at {2}.
            StringBuilder dynCondSup = new StringBuilder();

            #region 
            //商品大类 item_clsno
            if (conditions.ContainsKey("item_clsno")&&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Every fragment starts with AND so that it can follow the join condition. The
                // value bound to @item_clsno in GetParams ends with %, which makes this a prefix
                // match.
                dynWhere.Append(" AND B.item_clsno like @item_clsno"); 
            }
            //品牌
            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                dynWhere.Append(" AND B.item_brand like @item_brand ");
            }
            // 按商品类别权限过滤
            string strWhereClass = GrantByClass("B", "item_clsno", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The GrantByClass result is appended unchanged after the join condition, so it must
            // be empty or start with a connective such as AND.
            dynWhere.Append(strWhereClass);
            // 按商品品牌权限过滤
            string strWhereBrand = GrantByBrand("B", "item_brand", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dynWhere.Append(strWhereBrand);
            #endregion

            #region 
            // 门店地区 branch_area
            if (conditions.ContainsKey("branch_area") && 
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                dynCondBranch.Append(" AND C.branch_clsno like @branch_area ");

            }
            // Branch permissions are tested on alias C inside the branch join, next to the area
            // filter.
            string strCondBranch = GrantByBranch("C", "branch_no", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dynCondBranch.Append(strCondBranch);
            //门店 branch_no
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                dynCondBranch.Append(" AND C.branch_no like @branch_no"); // 前方一致查询
            }
            #endregion
            #region
            //供应商 sup_no
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                dynCondSup.Append(" AND A.main_sup like @sup_no ");
            }
            #endregion

            //营销方式
            if (conditions.ContainsKey("sale_way") &&
                !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                dynCondSup.Append(" AND A.item_sup_flag like @sale_way ");
            }

            if (conditions.ContainsKey("divOrganizationType") &&
                !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps only branches whose first four characters equal a branch_no in
                // t_bd_branch_info that has the given trade_type.
                dynCondBranch.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }

            // The three builders fill {0}, {1} and {2} in that order, and an empty builder leaves
            // its spot blank.
            string sqlStr = string.Format(baseSql, dynWhere, dynCondBranch, dynCondSup);

            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            // avg_rate is recomputed from the summed profit and sales instead of adding the
            // per-row rates. Rows of 10 on 100 and 30 on 100 give 40/200 = 0.2, where adding rates
            // would give 0.4. The column names match the aliases from GetSqlString.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt"; 
        }

        protected override string GetDefaultSort()
        {
            // item_clsno already holds two characters, so LEFT here leaves it unchanged.
            return " branch_no ASC , LEFT(item_clsno, 2) ASC ,sale_date ASC ";
        }

        /// <summary>
        /// 生成SQL变量
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same key test GetSqlString uses for its fragment,
            // so every name in the SQL has a value. @beginDate and @endDate are always added
            // because the template always uses them.
            List<SqlParameter> parms = new List<SqlParameter>();
            // 开始日期
            DateTime beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
            // A missing beginDate or endDate falls back to these far bounds, so the date test then
            // excludes nothing on that side.
            DateTime endDate = new DateTime(9999, 01, 01, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                    beginDate = d.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    // If the requested end day is today or later and the caller passes time, that
                    // moment becomes the end. Otherwise the end is the requested day at 23:59:59.
                    if (DateTime.Compare((DateTime)d, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)d).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));

            //门店编号
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match, so "01" matches "0101" and
                // "0102".
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%")); // 前方一致查询
            }
            //品牌
            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string item_sup = conditions["sup_no"].ToObject<string>().Trim();

                // A value like "[10021]abc" is cut to the text between the leading [ and the first
                // ]. Here IndexOf(']') is 6 and Substring(1, 5) gives "10021", which is matched
                // exactly. Any other value gets % for a prefix match.
                if (item_sup.IndexOf('[') == 0 && item_sup.Contains('[') && item_sup.Contains(']'))
                {
                    item_sup = item_sup.Substring(1, item_sup.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@sup_no", item_sup));
                }
                else
                    parms.Add(new SqlParameter("@sup_no", item_sup + "%"));
            }

            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") &&
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") &&
                !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") &&
                !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Passed without %, since the subquery compares trade_type with =.
                parms.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return parms;
        }

        protected override void HandleExportDatas(List<RptSaleSummaryBranchBigClassDateDTO> lst)
        {
            base.HandleExportDatas(lst);
            // Sum over decimal? skips nulls. Rows of 300 and 100 get shares of 0.75 and 0.25, a
            // zero total sets every share to 0, and a row with null so_amt gets a null share.
            var sumSaleAmt = lst.Sum(c => c.so_amt);
            foreach (var item in lst)
            {
                item.sale_rate = sumSaleAmt == 0 ? 0 : item.so_amt / sumSaleAmt;
            }
        }

        /// <summary>
        /// Returns true when at least one t_bd_supcust_info row has both the given number and flag.
        /// A null argument is sent as an empty string.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            string sqlStr = "";

            EvmetorRepository repo = new EvmetorRepository();
            sqlStr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> terms = repo.Database.SqlQuery<t_bd_supcust_info>(sqlStr,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (terms.Count == 0)
            {
                return false; ;
            }
            else
            {
                return true;
            }
        }

        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // v5.3.0 增加百分比占用列格式为0.00%
            base.HandleExcelColumnStyleDic(dic);
            // The key check keeps Dictionary.Add from throwing when the base call has already set
            // formatSaleRate.
            if (!dic.Keys.Contains("formatSaleRate"))
            {
                dic.Add("formatSaleRate", "0.00%");
            }
        }
    }

    /// <summary>
    /// One result row, with properties named like the SQL aliases. sale_rate has no SQL column and
    /// is filled in by HandleExportDatas.
    /// </summary>
    public class RptSaleSummaryBranchBigClassDateDTO : BaseReportDTO,IKBDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        public decimal? so_qty { get; set; }
        public decimal? so_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? sale_rate { get; set; }
        //不含税销售金额，不含税成本金额
        public decimal? not_tax_amt { get; set; }
        public decimal? not_tax_cost_amt { get; set; }

        public decimal? kb_sale_amt { get; set; }
        public string sale_date { get; set; }
    }
}
