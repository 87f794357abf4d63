/*
 * Builds the SQL text, SQL parameters, grand-total expression and default sort for a sales summary
 * by item brand and item class. The data comes from daily sales rows joined to item, supplier and
 * branch tables. GetSqlString picks one of two query templates depending on whether classType is
 * set. It fills {0} with permission and user filters and {1} with a class code length. GetParams
 * supplies the @-parameters those filters name, so both methods must test the same condition keys
 * the same way. GetSumSqlString totals the column aliases the query produces.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryPpAppService : BaseReportAppService<RptSaleSummaryPpDTO>
    {
        /// <summary>
        /// The template is a composite format string passed to string.Format. {0} becomes the
        /// joined filter clauses and {1} the parsed classType length, so any literal brace added to
        /// either template must be doubled or the format call throws.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var isSuper = false;
            BranchService branchService = new BranchService();

            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSuper = true;
            }
            String sqlStr = "";

            //销售按品牌统计表（根据选择类型）
            if (conditions.ContainsKey("classType") && !string.IsNullOrEmpty(conditions["classType"].ToObject<string>().Trim()))
            {
                 // With classType set, rows are grouped by full class code and brand, and
                 // len(rtrim(B.item_clsno)) >= {1} keeps only longer codes; classType 4 yields >=
                 // 4. CONVERT style 20 cut to ten characters gives yyyy-mm-dd text, which is
                 // compared with the GetParams strings. pos_qty adds sale, return and send
                 // quantities, while pos_qty1 subtracts returns. A null cost_price counts as 0.
                 // pos_profit_per is 0 when the summed amount is null or zero; amount 1000 with
                 // cost 800 gives profit 200 and ratio 0.2.
                 sqlStr = @" SELECT 
		                            sum(pos_qty + pos_ret_qty + pos_send_qty) as pos_qty,
		                            sum(pos_amt + pos_ret_amt) as pos_amt,
		                            sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00)) as pos_cost,
		                            sum(pos_amt + pos_ret_amt) - sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00)) as pos_profit,
		                            --sum(pos_qty) as pos_qty1,
		                            --sum(pos_amt) as pos_amt1,
									sum(pos_qty-pos_ret_qty+pos_send_qty) as pos_qty1,
									sum(pos_amt-pos_ret_amt) as pos_amt1,
		                            sum(pos_ret_qty) as ret_qty,
		                            sum(pos_ret_amt) as ret_amt,
		                            sum(pos_send_qty) as send_qty,
		                            sum(pos_send_amt) as send_amt,
                                    pos_profit_per = case  isnull(  sum(pos_amt + pos_ret_amt),0 ) when 0 then 0  else  (sum(pos_amt + pos_ret_amt) - sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00))) /  sum(pos_amt + pos_ret_amt) end, 
		                            B.item_brand, 
		                            item_brandname = (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand = B.item_brand),
                              item_clsno,
		                      item_clsname= (select item_clsname from dbo.t_bd_item_cls where t_bd_item_cls.item_clsno = B.item_clsno)
                            FROM t_da_jxc_daysum  A with(nolock),   
	                             t_bd_item_info B with(nolock),   
	                             t_bd_supcust_info C with(nolock),   
	                             t_bd_branch_info D with(nolock)     
                            WHERE ( A.item_no = B.item_no )  and 
	                              ( B.main_supcust = C.supcust_no) and
		                           (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  and
	                              ( A.branch_no = D.branch_no )	 And len(rtrim(B.item_clsno)) >= {1} 
                                  {0}
                            GROUP BY  B.item_clsno, B.item_brand";

            }
            else
            {
                 // Without classType, rows are grouped by the first two characters of the class
                 // code, and the class name is looked up on that prefix. Codes 0103 and 0105
                 // therefore fall into one group, 01. This template has no {1}, and string.Format
                 // ignores the unused length argument.
                 sqlStr = @" SELECT 
		                            sum(pos_qty + pos_ret_qty + pos_send_qty) as pos_qty,
		                            sum(pos_amt + pos_ret_amt) as pos_amt,
		                            sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00)) as pos_cost,
		                            sum(pos_amt + pos_ret_amt) - sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00)) as pos_profit,
		                            --sum(pos_qty) as pos_qty1,
		                            --sum(pos_amt) as pos_amt1,
									sum(pos_qty-pos_ret_qty+pos_send_qty) as pos_qty1,
									sum(pos_amt-pos_ret_amt) as pos_amt1,
		                            sum(pos_ret_qty) as ret_qty,
		                            sum(pos_ret_amt) as ret_amt,
		                            sum(pos_send_qty) as send_qty,
		                            sum(pos_send_amt) as send_amt,
                                    pos_profit_per = case  isnull(  sum(pos_amt + pos_ret_amt),0 ) when 0 then 0  else  (sum(pos_amt + pos_ret_amt) - sum((pos_qty + pos_ret_qty + pos_send_qty) * isnull(cost_price,0.00))) /  sum(pos_amt + pos_ret_amt) end, 
		                            B.item_brand, 
		                            item_brandname = (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand = B.item_brand),
                              LEFT(B.item_clsno,2) item_clsno,
		                      item_clsname= (select item_clsname from dbo.t_bd_item_cls where t_bd_item_cls.item_clsno = LEFT(B.item_clsno,2))
                            FROM t_da_jxc_daysum  A with(nolock),   
	                             t_bd_item_info B with(nolock),   
	                             t_bd_supcust_info C with(nolock),   
	                             t_bd_branch_info D with(nolock)     
                            WHERE ( A.item_no = B.item_no )  and 
	                              ( B.main_supcust = C.supcust_no) and
	                              ( A.branch_no = D.branch_no )		
		                           and   (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                                  {0}
                            GROUP BY  LEFT(B.item_clsno,2), B.item_brand";
            }
            #region 过滤条件

            // classTypeQuery collects the class, brand and item filters, and allQuery collects the
            // branch, supplier and sale-way filters. They are joined in that order into {0}, which
            // follows the fixed WHERE conditions, so each clause appended here opens with AND.
            StringBuilder classTypeQuery = new StringBuilder();
            StringBuilder allQuery = new StringBuilder();

            // The inherited grant helpers receive the table alias and column to restrict: B for
            // item columns, A for the daily row's branch column. Their text is appended as
            // returned.
            var ccondition = this.GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            classTypeQuery.Append(ccondition);

            var bcondition = this.GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            classTypeQuery.Append(bcondition);

            // Each user filter is added only when its key exists and its trimmed value is not
            // empty. GetParams applies the same test before adding the matching parameter, so no
            // clause names a parameter that was not supplied.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The parameter value carries a trailing %, so this is a prefix match: 01 matches
                // class codes 0103 and 0105.
                classTypeQuery.Append(" AND B.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                classTypeQuery.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                classTypeQuery.Append(" AND B.item_no like @item_no");
            }

            // The branch restriction targets A.branch_no, the daily row's branch, not a column of
            // the item table.
            var combranchNo = this.GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            allQuery.Append(combranchNo);

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                allQuery.Append(" AND A.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // A bracketed sup_no value reaches this clause without %, which makes the LIKE an
                // exact match unless the value holds its own wildcards.
                allQuery.Append(" AND B.main_supcust like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // sale_way is matched as a prefix of the item's item_sup_flag.
                allQuery.Append(" AND B.item_sup_flag like @sale_way ");
            }
            #endregion

            string clsType = "";
            // This is the same test that chose the template, so a parsed length is only ever
            // placed into the template that contains {1}.
            if (conditions.ContainsKey("classType") && !string.IsNullOrEmpty(conditions["classType"].ToObject<string>().Trim()))
            {
                clsType = conditions["classType"].ToObject<string>().Trim();
            }
            int clsLength;
            // TryParse leaves clsLength at 0 when classType is empty or not a number, such as abc.
            // The filter then becomes len(...) >= 0, which every row passes.
            int.TryParse(clsType, out clsLength);
            string sql = string.Format(sqlStr, classTypeQuery.ToString() + allQuery.ToString(), clsLength);
            return sql;
        }

        /// <summary>
        /// The expression refers to the aliases GetSqlString produces, so renaming an alias there
        /// means renaming it here too. Two groups, one with amount 1000 and profit 200 and one with
        /// amount 500 and profit 50, give 250 / 1500, about 0.1667. A zero or null amount total
        /// gives 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // These are grand totals over the grouped rows. pos_profit_per is taken as total
            // profit over total amount, not as a sum of the per-group ratios.
            return @"sum(pos_qty) as pos_qty,
		                            sum(pos_amt) as pos_amt,
		                            sum(pos_cost) as pos_cost,
		                            sum(pos_profit) as pos_profit,
		                            sum(pos_qty1) as pos_qty1,
		                            sum(pos_amt1) as pos_amt1,
		                            sum(ret_qty) as ret_qty,
		                            sum(ret_amt) as ret_amt,
		                            sum(send_qty) as send_qty,
		                            sum(send_amt) as send_amt,
                                    pos_profit_per = case isnull(sum(pos_amt),0) when 0 then 0 else sum(pos_profit) / sum(pos_amt) end
                                 -- ,SUM(not_tax_amt) AS not_tax_amt,
                                 --   SUM(not_tax_cost_amt) AS not_tax_cost_amt
                                    ";
        }
        /// <summary>
        /// Sorts on the item_brand alias of the query output.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            // Missing dates fall back to a far-past begin and a far-future end, so an absent bound
            // does not narrow the range.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var bDate = conditions["beginDate"].ToObject<DateTime?>();
                if (bDate != null) beginDate = (DateTime)bDate;
            }
            // Both bounds are sent as yyyy-MM-dd text to match the ten-character date text the
            // query builds from oper_date. Strings in this form sort in the same order as the
            // dates they represent.
            paramsList.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var eDate = conditions["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    DateTime tempdate = (DateTime)eDate;
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the end bound, so a future end date is pulled back to the day of
                    // time. Otherwise the end date is pushed to 23:59:59 of its own day.
                    if (DateTime.Compare(tempdate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        DateTime tempdate1 = (DateTime)eDate;
                        DateTime disdate2 = tempdate1.AddHours(23);
                        DateTime disdate3 = disdate2.AddMinutes(59);
                        endDate = disdate3.AddSeconds(59);
                    }
                }
            }

            // Only the date part of endDate reaches the query, because it is formatted as
            // yyyy-MM-dd.
            paramsList.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd")));


            // Every text filter gets a trailing % for the prefix LIKE in GetSqlString. The keys
            // handled here are the same six that add clauses there.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                var supNo = conditions["sup_no"].ToObject<string>().Trim();
                // A value that starts with [ and contains ] is taken as an exact code. The text
                // between the leading [ and the first ] is sent without %, so [S01]Acme sends S01,
                // while S01 alone sends S01%.
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))
                {
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    paramsList.Add(new SqlParameter("@sup_no", supNo));
                }
                else
                {
                    paramsList.Add(new SqlParameter("@sup_no", supNo + "%"));
                }
            }


            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }

            return paramsList;
        }

        /// <summary>
        /// 供应商验证
        /// </summary>
        /// <param name="supcust_no">HQ</param>
        /// <param name="supcust_flag">供应商代码</param>
        /// <returns></returns>
        private bool checkSupplyNo(String supcust_no, String supcust_flag)
        {
            EvmetorRepository repository = new EvmetorRepository();

            //检查HQ供应商与供应商代码是否匹配
            string strSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // The method returns true when at least one supplier row matches both supcust_no and
            // supcust_flag. Null arguments are sent as empty strings.
            List<t_bd_supcust_info> t_bd_SupcustInfo = repository.Database.SqlQuery<t_bd_supcust_info>(strSql, new SqlParameter("@supcust_no", supcust_no ?? ""), new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            // Whole rows are loaded only to test the count; any number of matching rows,
            // duplicates included, gives true.
            if (t_bd_SupcustInfo.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// DTO类
    /// </summary>
    public class RptSaleSummaryPpDTO : BaseReportDTO
    {
    
        /// <summary>
        /// 商品小类代码
        /// </summary>
        public String item_clsno { get; set; }
        /// <summary>
        /// 商品小类名称
        /// </summary>
        public String item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public String item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public String item_brandname { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? pos_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? pos_profit { get; set; }
        /// <summary>
        /// 成本
        /// </summary>
        public decimal? pos_cost { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? pos_profit_per { get; set; }
        /// <summary>
        /// 数量1 退货扣减  赠送累计
        /// </summary>
        public decimal? pos_qty1 { get; set; }
        /// <summary>
        /// 金额1
        /// </summary>
        public decimal? pos_amt1 { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }
    }
}
