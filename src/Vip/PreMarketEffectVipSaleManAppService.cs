/*
 * Builds a per-salesman effect report for VIP marketing plans that hand out gift certificates. For
 * each salesman, plan and certificate type it counts the cards given a certificate and the cards
 * whose used certificate appears in a sale, then nets the sale amount and computes a usage rate.
 * GetSqlString puts request, branch and data-grant filters into three placeholders of one SQL
 * text. GetParams supplies the named parameters those filters use, so both must test the same
 * condition keys. The other overrides tell the inherited report base how to sort, group and total
 * the rows, which PreMarketEffectVipSaleManDTO carries.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Vip.Contract;
    using EVMETOR.ESHOP5.Domain.Vip.Implement;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;

    public class PreMarketEffectVipSaleManAppService : BaseGroupReportAppService<PreMarketEffectVipSaleManDTO>
    {
        private IVipSettingService _sysVipSet;
        public PreMarketEffectVipSaleManAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Cards come from t_rm_gift_certificate, and the inner join to t_rm_saleman drops
            // cards without a salesman. Subquery b keeps certificates of approved plans with
            // status '3' that are tied to a sale flow, and is matched on card, plan and
            // certificate number. send_type like '_1___' requires a second character of '1'.
            // sell_way 'B' rows count negatively, so a sale of 100 and a 'B' row of 30 give 70.
            // gift_rate is sale_cnt/gift_cnt to four places, for example 3 of 8 cards gives
            // 0.3750, and it is 0 when no cards were given.
            string sql = @"

select c.sale_id, s.sale_name, 
a.plan_no, a.plan_name, a.send_type , count(distinct g.card_id) as gift_cnt, count(distinct b.card_id) as sale_cnt, 
isnull(sum(b.sale_money * (case when b.sell_way = 'B' then -1 else 1 end)),0) as sale_amount,
ct.cert_code, (case ct.cert_type when '0' then '代金券'  else (case ct.cert_type when '1' then '领用券' else '折扣券' end) end) as cert_typename, ct.cert_amt as send_amt, 
(case when count(distinct g.card_id) != 0 then convert(numeric(14,4), (count(distinct b.card_id)*1.0000)/ (count(distinct g.card_id)*1.0000)) else 0 end) as gift_rate 
from t_vip_mk_plan_master as a 
left join t_rm_gift_certificate as g on g.plan_no = a.plan_no
left join t_rm_giftcert_baseinfo as ct on ct.cert_code = g.cert_code 
left join t_rm_vip_info as c on c.card_id = g.card_id 
inner join t_rm_saleman as s on s.sale_id = c.sale_id 
left join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
left join ( 
	select a.sale_money,a.sell_way,a.flow_no,g1.giftcert_no,g1.card_id,g1.plan_no      
	from (
		select giftcert_no,flow_no,card_id,a.plan_no,g.status      
		from t_vip_mk_plan_master as a 
			inner join t_rm_gift_certificate as g on g.plan_no = a.plan_no 
		where a.approve_flag = '1' and  a.send_type like '_1___' and g.status = '3' {0} 
	) as g1 
	inner join t_rm_saleflow as a on g1.flow_no = a.flow_no 
	inner join  t_bd_item_info as d on d.item_no = a.item_no 	
	where (1=1) {2}
) as b on b.card_id = c.card_id and b.plan_no = g.plan_no and b.giftcert_no = g.giftcert_no 
where a.send_type like '_1___' {0} {1}   
group by c.sale_id, s.sale_name, a.plan_no, a.plan_name, a.send_type, ct.cert_code, ct.cert_type, ct.cert_amt 
							";
            // whereFilter fills {0}, which appears both inside subquery b and in the outer WHERE;
            // whereFilter2 fills {1}, outer only; where_dept fills {2}, inside b only, where alias
            // d is the item table.
            StringBuilder whereFilter = new StringBuilder();
            StringBuilder whereFilter2 = new StringBuilder();
            StringBuilder where_dept = new StringBuilder();
            // Date, plan number and plan name filters sit in {0}, so they limit both the given
            // certificates and the sales counted against them.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereFilter.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereFilter.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                whereFilter.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                whereFilter.Append(" AND a.plan_name LIKE @plan_name");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Salesman and approval filters use alias c or the outer a, so they belong only in
                // the outer query.
                whereFilter2.Append(" AND (c.sale_id LIKE @sale_man)");
            }
            if (conditions.ContainsKey("program_status") && !string.IsNullOrEmpty(conditions["program_status"].ToObject<string>().Trim()))
            {
                whereFilter2.Append(" AND a.approve_flag = @program_status");
            }
            else
            {
                // Without a requested status, plans with approve_flag '1' or '2' are listed,
                // though sales in b still come only from flag '1' plans.
                whereFilter2.Append(" AND a.approve_flag in ('1','2')");
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The salesman id value is taken from the condition sale_id in GetParams.
                whereFilter2.Append(" and( c.sale_id = @sale_id ) ");
            }
            //门店数据权限
            string dept = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Branch limits apply to every operator except "1001". Branch "0000" without area
            // login adds no limit.
            if (currentOperId != "1001")
            {
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(dept))
                    {
                        whereFilter.Append(" AND left(a.branch_flag,4) IN(" + dept + ")");
                    }
                }
                else
                {
                    // A branch login with an empty grant list adds 1=2, which returns no rows;
                    // with a list, the first four characters of branch_flag must be in it.
                    if (currentBranchNo != "0000")//设置了门店权限(门店登录)
                    {
                        if (!string.IsNullOrEmpty(dept))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                // A branch header also sees plans of branches whose branch_header
                                // equals the grant, plus the trade_type '1' branch with that
                                // number.
                                whereFilter.Append(" AND left(a.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = " + dept + " or (trade_type = '1' and branch_no =" + dept + ") )");
                            }
                            else
                            {
                                whereFilter.Append(" AND left(a.branch_flag,4) IN(" + dept + ")");
                            }
                        }
                        else
                        {
                            whereFilter.Append(" AND 1=2");
                        }
                    }
                }
            }
            //数据权限
            Domain.Admin.Contract.DataRightType dataType;
            string dataItemID;
            // The grant filter applies only when price data authorization is on; then an operator
            // without a grant gets 1=2 and no sales rows.
            bool hasDataRight = this.UsePriceDataAuthorization();
            bool hasData = CheckDataGrant(currentOperId, out dataType, out dataItemID);
            if (hasDataRight)
            {
                if (hasData)
                {
                    if (dataType == Domain.Admin.Contract.DataRightType.ByBrand)
                    {
                        string is6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With setting "1" brands match whole codes; otherwise the first two or
                        // first one characters of item_brand are tested against the list.
                        if (is6bit == "1")
                        {
                            where_dept.AppendFormat(" AND (d.item_brand IN({0})) ", dataItemID);
                        }
                        else
                        {
                            where_dept.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", dataItemID);
                        }
                    }
                    else if (dataType == Domain.Admin.Contract.DataRightType.ByDept)
                    {
                        // Department grants test the first two or first one characters of
                        // item_clsno against the granted list.
                        where_dept.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", dataItemID);
                    }
                }
                else
                {
                    where_dept.Append(" AND 1=2");
                }
            }
            // Placeholders are filled positionally, so each builder must stay in its slot.
            string result = string.Format(sql, whereFilter, whereFilter2, where_dept);
            return result;
        }

        protected override string GetSumSqlString()
        {
            // Only the counts and amount are totalled; summing gift_rate or send_amt across rows
            // would not be meaningful.
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // Each branch mirrors a test in GetSqlString; a fragment without its parameter would
            // fail at execution. An unparsable begin date falls back to an early fixed date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900,1,1,0,0,0);
                if (tempDate.HasValue) beginDate = tempDate.Value;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999,1,1,0,0,0);
                if (tempDate.HasValue)
                {
                    // An end date of today or later uses the supplied time when present; any other
                    // day D becomes D 23:59:59, so the whole day is included. A null parse keeps
                    // the far-future fallback.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Plan number, plan name and salesman match by prefix: "PM" becomes "PM%".
                parms.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("program_status") && !string.IsNullOrEmpty(conditions["program_status"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@program_status", conditions["program_status"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id yields an empty string, so the filter then matches no
                // salesman.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parms.Add(new SqlParameter("@sale_id", saleId));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            // Rows order by sale_id ascending, then plan_no descending.
            return "sale_id,plan_no desc";
        }
        protected override List<string> GetGroupByFields()
        {
            // Grouping and ordering both use sale_id, so subtotals come per salesman.
            return new List<string>() { "sale_id" };
        }
        protected override List<string> GetOrderByFields()
        {
            return new List<string>() { "sale_id" };
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                { "gift_cnt",new SumExpression("SUM(gift_cnt)")},
                { "sale_cnt",new SumExpression("SUM(sale_cnt)")},
                { "sale_amount",new SumExpression("SUM(sale_amount)")}
            };
        }
    }

    /// <summary>
    /// Property names match the SQL column aliases, which is how result columns map onto them.
    /// </summary>
    public class PreMarketEffectVipSaleManDTO : BaseReportDTO
    {
        public string sale_id { get; set; }
        public string sale_name { get; set; }

        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string send_type { get; set; }
        public string cert_code { get; set; }
        public string cert_typename { get; set; }
        public int gift_cnt { get; set; }
        public int sale_cnt { get; set; }
        /// <summary>
        /// The amounts are nullable because certificate columns come from left joins; sale_amount
        /// is already coalesced to 0 in SQL.
        /// </summary>
        public decimal? sale_amount { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? gift_rate { get; set; }

    }
}
