/*
 * Builds a report of sales amounts per branch, supplier, payment method and sale way, splitting
 * each payment across the item lines of its sale flow. GetSqlString joins sale lines to payment
 * lines on flow_no and branch_no and puts filters and permission fragments into a WHERE clause. It
 * also hides supplier names unless the current branch may see them. GetParams supplies a parameter
 * for each filter GetSqlString adds, under the same key tests, and GetSumSqlString and
 * GetDefaultSort total and order the grouped rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupcustPayWayAppService : BaseReportAppService<RptSupcustPayWayDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isVisible = false;
            BranchService branchService = new BranchService();
            // Names are shown for branch number "0000" or when GetIsSupVisible returns "1". Any
            // other result puts the literal '****' in sup_name.
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isVisible = true;
            }
            // Each sale line takes a share of each payment row of its flow: its signed sale_money
            // over the payment's signed sale_amount, times the signed pay_amount, kept to two
            // decimals. A line of 30 in a flow of 100, paid 100 by one method, gets 30. For
            // sell_way 'B', a.sale_money and both payment amounts are negated, and for 'D' only
            // pay_amount is. The share is 0 when b.sell_way is 'C' or sale_amount is 0, which also
            // avoids dividing by zero. The supplier is the branch's main supplier, joined on the
            // first four characters of branch_no, else the item's main_supcust.
            string s = @"select aa.branch_no,aa.branch_name,aa.supcust_no,aa.sup_name,aa.pay_way,aa.pay_name,aa.sale_way,SUM(aa.assign_amount) as assign_amount from (
		select
         j.branch_no,j.branch_name,isnull(h.supcust_no,c.main_supcust) supcust_no,sup_name={0},b.pay_way,i.pay_name,
		 (select top 1 code_name from t_bd_base_code where type_no='SW' and code_id=isnull(h.sup_type,g.sale_way)) sale_way,
         convert(numeric(12,2),(case when b.sell_way='C' or b.sale_amount=0 then 0 else ((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end)  
		 /(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end )
		 *(case b.sell_way when 'A' then b.pay_amount when 'B' then -b.pay_amount when 'C' then 0  when 'D' then -b.pay_amount else b.pay_amount end)) end)) as assign_amount         
         from t_rm_saleflow a with(nolock) inner join t_rm_payflow b with(nolock) on a.flow_no=b.flow_no and a.branch_no=b.branch_no
                              inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no 
							  left join t_bd_branch_mainsup h on LEFT(a.branch_no,4)=h.branch_no and a.item_no=h.item_no
							  left join t_bd_supcust_info g with(nolock) on isnull(h.supcust_no,c.main_supcust)=g.supcust_no and g.supcust_flag='S'
                              left join t_bd_payment_info i with(nolock) on b.pay_way=i.pay_way and i.pay_flag='0'
							  left join t_bd_branch_info j with(nolock) on a.branch_no=j.branch_no
         {1}
		 ) aa
		 group by aa.branch_no,aa.branch_name,aa.supcust_no,aa.sup_name,aa.pay_way,aa.pay_name,aa.sale_way";//供应商隐藏后销售方式不能根据供应商关联获得，业务确认可以取门店商品主供应商的销售方式

            // Each fragment begins with AND and the builder is later wrapped in "WHERE 1=1", so
            // fragments can be added in any order.
            StringBuilder dynWhere = new StringBuilder();

            #region 条件
            // 开始日期beginDate
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dynWhere.Append(" AND a.oper_date >= @beginDate ");

            }
            // 截止日期endDate
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end date is passed as given; a date-only value takes in the whole of that day.
                dynWhere.Append(" AND (a.oper_date <= @endDate OR (@endDate = CAST(@endDate AS date) AND a.oper_date < DATEADD(day, 1, @endDate))) ");

            }
            //门店编号 branch_no
            if (conditions.ContainsKey("branch_no") &&
               !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                dynWhere.Append(" AND a.branch_no LIKE @branch_no "); // 前方一致查询
            }

            //供应商 supcust_no
            if (conditions.ContainsKey("supcust_no") &&
                !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Uses the same fallback expression as the select, so the filter follows the
                // branch-level supplier when one exists.
                dynWhere.Append(" AND isnull(h.supcust_no,c.main_supcust) LIKE @supcust_no ");
            }

            //付款方式
            if (conditions.ContainsKey("pay_way") &&
               !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Exact match, so the parameter is bound without %.
                dynWhere.Append(" AND b.pay_way = @pay_way");
            }

            //门店类型
            if (conditions.ContainsKey("branch_clsno") &&
               !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                dynWhere.Append(" AND j.branch_clsno LIKE @branch_clsno ");
            }

            //销售方式
            if (conditions.ContainsKey("sale_way") &&
               !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                dynWhere.Append(" AND isnull(h.sup_type,g.sale_way) = @sale_way ");
            }

            // Branch permissions apply to the sale line's branch, while class and brand
            // permissions apply to the item table c.
            string strWhereBranch = GrantByBranch("a", "branch_no", conditions, currentOperId,
            currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dynWhere.Append(strWhereBranch);
            // 按商品类别权限过滤
            string strWhereClass = GrantByClass("c", "item_clsno", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dynWhere.Append(strWhereClass);
            // 按商品品牌权限过滤
            string strWhereBrand = GrantByBrand("c", "item_brand", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            dynWhere.Append(strWhereBrand);
            #endregion
            // With no fragments, the inner query has no WHERE clause and reads every sale line
            // joined to its payments.
            string finalWhere = dynWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", dynWhere.ToString()) : "";
            // {0} becomes either the column g.sup_name or a quoted literal. Hidden rows still
            // group per supplier number, but all are named '****'.
            string sqlStr = string.Format(s, isVisible ? "g.sup_name" : "'****'", finalWhere);

            return sqlStr;
        }
        protected override string GetSumSqlString()
        {
            // Totals assign_amount, the only numeric column of the grouped result.
            return "SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// 生成SQL变量
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Date parameters are added only when their key is present, because GetSqlString
            // references them only then.
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                    beginDate = d.Value;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime endDate = new DateTime(9999, 01, 01, 0, 0, 0);
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    // No end-of-day time is added here, so a value with a time part limits rows to
                    // that moment.
                    endDate = d.Value;
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string item_sup = conditions["supcust_no"].ToObject<string>().Trim();

                // "[10021]abc" becomes "10021" for an exact match. Any other value gets % and
                // matches as a prefix.
                if (item_sup.IndexOf('[') == 0 && item_sup.Contains('[') && item_sup.Contains(']'))
                {
                    item_sup = item_sup.Substring(1, item_sup.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", item_sup));
                }
                else
                    parms.Add(new SqlParameter("@supcust_no", item_sup + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way and sale_way are bound without % because GetSqlString compares them with
                // =.
                parms.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no,pay_way";
        }
    }
    /// <summary>
    /// One grouped row. assign_amount sums the allocated payment shares, and sup_name may hold
    /// '****'.
    /// </summary>
    public class RptSupcustPayWayDTO : BaseReportDTO
    {
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string supcust_no { set; get; }
        public string sup_name { set; get; }
        public string pay_way { set; get; }
        public string pay_name { set; get; }
        public string sale_way { set; get; }
        public decimal? assign_amount { set; get; }
    }
}
