/*
 * Builds the per-supplier sales summary query over daily item totals, along with its totals row,
 * default sort and parameters, for the base report service to run. GetSqlString fills three slots
 * of one SQL template. Item filters go into the item join, and branch, supplier and sale-way
 * filters go into the WHERE. The third slot gets either the supplier name or a masked placeholder.
 * GetParams tests the same condition keys the same way, so it adds a value for every filter
 * GetSqlString adds; a named parameter with no value fails when the query runs. Suppliers with no
 * sales quantity, amount or kb_sale_amt are dropped by the outer query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// AppService层  仅是对Domain层的一个包装，不建议增加业务逻辑operLogService
    /// 命名规范 实体类+AppService
    /// </summary>
    public class RptSaleSummarySupAppService : BaseReportAppService<RptSaleSummarySupDTO>
    {
        /// <summary>
        /// Set to true for this report; the base class reads this flag when deciding how to run it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo)
        {
            // Supplier names start hidden. They show only for branch "0000" or when
            // GetIsSupVisible returns "1" for the current branch; otherwise sup_name becomes the
            // constant '****' through slot {2}.
            bool isShowSupName = false;
            BranchService branchServiceBasic = new BranchService();
            if(currentBranchNo == "0000" || branchServiceBasic.GetIsSupVisible(currentBranchNo)=="1")
            {
                isShowSupName = true;
            }
            // Slot {0} lands inside the inner join's ON clause, so item filters there, each
            // starting with AND, drop sales rows as a WHERE would; slot {1} follows the date
            // range. avg_rate divides profit including kb_amt2 by net sales (so plus pos minus
            // returns), and the CASE returns 0 when net sales are 0: profit 30 on net sales 120
            // gives 0.25. not_tax_amt divides each row's net sales by 1 plus its own sale tax,
            // falling back to the item's rate: 113 at 0.13 gives 100.
            string f_sqlString = @"select * from (
                        SELECT A.main_sup,{2} as sup_name,
                               isnull(S.supcust_clsno,'') as supcust_clsno,isnull(Z.supcust_clsname,'') as supcust_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(A.pos_qty,0) - isnull(A.pos_ret_qty,0) + isnull(A.pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(isnull(A.pi_qty,0)),0)  as pi_qty,
                             isnull(sum(A.pi_amt),0)  as pi_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)), 0)  END AS avg_rate,

                             sum((isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt ,

                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)   
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0}
                             left join t_bd_item_cls D with(nolock) on ( D.item_clsno = B.item_clsno )
                             left join t_bd_supcust_info S with(nolock) on S.supcust_flag = 'S' and ( S.supcust_no = A.main_sup) 
                             left join t_bd_supcust_cls  Z with(nolock) on Z.supcust_flag = 'S' and ( S.supcust_clsno = Z.supcust_clsno) 
                        WHERE (A.oper_date between @beginDate and @endDate )  
                               {1}
                        GROUP BY A.main_sup,isnull(S.sup_name,A.main_sup),isnull(S.supcust_clsno,''),isnull(Z.supcust_clsname,'')
                        ) AA where  (so_qty<>0 or so_amt<>0 or isnull( kb_sale_amt,0) <> 0 )";
            
            System.Text.StringBuilder sb = new System.Text.StringBuilder();//范表查询内
            System.Text.StringBuilder sb2 = new System.Text.StringBuilder();//范围范表查询外
            //连锁权限
            var itemString = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(itemString);
            var itemString1 = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(itemString1);
            
            // A filter is added only when its key exists and its trimmed text is non-empty.
            // GetParams applies the identical test, which keeps each @name paired with a value.
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") &&
                !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_no like @item_no");
            }
            //连锁权限
            var branchString = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb2.Append(branchString);

            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb2.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sb2.Append(" AND A.main_sup like @sup_no ");
            }
            if (conditions.ContainsKey("sale_way") &&
                !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sb2.Append(" AND A.item_sup_flag like @sale_way ");
            }
            // Placeholders {0}, {1} and {2} are filled in order; any literal brace added to the
            // template would have to be doubled for string.Format.
            var result = string.Format(f_sqlString, sb.ToString(), sb2.ToString(), isShowSupName?"isnull(S.sup_name,A.main_sup)":"'****'");
            return result;
        }

        /// <summary>
        /// 获取总记录的sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            //查询出不含税金额
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pi_qty) AS pi_qty,SUM(pi_amt) AS pi_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,\r\n(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Default order is by supplier code.
            return "det.main_sup";
        }

        /// <summary>
        /// 设置sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Both date bounds are always added, because the query's BETWEEN always references
            // them. They default to the fixed far-past and far-future values here and are sent as
            // yyyy-MM-dd text.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion result keeps the default.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt != null)
                {
                    beginDate = (DateTime)dt;
                }
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt != null)
                {
                    DateTime selectDate = (DateTime)dt;
                    DateTime now = DateTime.Now;
                    // When the chosen end day is today or later and the caller passed a time, that
                    // time is the upper bound; any earlier day is extended to 23:59:59 of that
                    // day.
                    if (DateTime.Compare(selectDate, now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters get a trailing %, turning LIKE into a prefix match: branch "01"
                // matches "0101" and "0102".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            
            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supCustNo = conditions["sup_no"].ToObject<string>().Trim();
                // A supplier value that starts with [ and contains ] is taken as a bracketed code
                // and matched exactly, without %: "[123]xyz" gives Substring(1, 4 - 1) = "123".
                // Any other value becomes a prefix pattern such as "123%".
                if (supCustNo.IndexOf('[')==0 && supCustNo.Contains('[')&&supCustNo.Contains(']'))
                {
                    supCustNo = supCustNo.Substring(1, supCustNo.IndexOf(']')-1);
                    parameters.Add(new SqlParameter("@sup_no", supCustNo));
                }
                else
                {
                    parameters.Add(new SqlParameter("@sup_no", supCustNo+"%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") &&
                !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            // sale_way is matched against A.item_sup_flag, also as a prefix.
            if (conditions.ContainsKey("sale_way") &&
                !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }
}
