/*
 * Builds a per-plan summary of gift certificates for plans whose send_type has '1' in second
 * place, grouped by certificate type. For each group it counts distinct members given
 * certificates, counts distinct members whose status '3' certificates link through flow_no to sale
 * flow rows, nets their sale money, and divides the two counts into a rate. The template has three
 * slots: {0} holds plan filters and appears both inside the sales subquery and in the outer WHERE,
 * {1} holds the salesman filter, and {2} holds the goods data-grant filter applied to sale lines.
 * GetParams supplies the @ names those filters use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// <br>描 述：营销-活动效果统计报表-VIP未享受导购员销售提成统计报表 </br>
    /// <br>日 期：2019-06-12</br>
    /// </summary>
    public class PreMarketEffectVipNoSaleManAppService : BaseReportAppService<PreMarketEffectVipNoSaleManDTO>
    {
        /// <summary>
        /// Created in the constructor; this class makes no calls on it.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public PreMarketEffectVipNoSaleManAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Assembles the three filter strings and formats them into the template. Filters in
        /// sqlWhere may use only alias a, because that text is also placed in the subquery, where a
        /// is the plan master and c does not exist.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // For sale_amount, lines with sell_way 'B' count negative: sales of 100 and a 'B' line
            // of 30 give 70, and no sales give 0 through isnull. For gift_rate, 8 buying members
            // out of 20 given certificates yields 0.4000, and 0 given yields 0 instead of a divide
            // error. A cert_type of '0' or '1' gets its own name; any other value, null included,
            // gets the third name.
            string sqlStr = @"
select 
a.plan_no, a.plan_name, a.send_type , count(distinct g.card_id) as gift_cnt, count(distinct b.card_id) as sale_cnt, 
isnull(sum(b.sale_money * (case when b.sell_way = 'B' then -1 else 1 end)),0) as sale_amount,
ct.cert_code, (case ct.cert_type when '0' then '代金券'  else (case ct.cert_type when '1' then '领用券' else '折扣券' end) end) as cert_typename, ct.cert_amt as send_amt, 
(case when count(distinct g.card_id) != 0 then convert(numeric(14,4), (count(distinct b.card_id)*1.0000)/ (count(distinct g.card_id)*1.0000)) else 0 end) as gift_rate 
from t_vip_mk_plan_master as a 
left join t_rm_gift_certificate as g on g.plan_no = a.plan_no 
left join t_rm_giftcert_baseinfo as ct on ct.cert_code = g.cert_code 
left join t_rm_vip_info as c on c.card_id = g.card_id 
left join t_rm_saleman as s on s.sale_id = c.sale_id 
left join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
left join ( 
	select a.sale_money,a.sell_way,a.flow_no,g1.giftcert_no,g1.card_id ,g1.plan_no   
	from (
		select giftcert_no,flow_no,card_id,a.plan_no,g.status      
		from t_vip_mk_plan_master as a 
			inner join t_rm_gift_certificate as g on g.plan_no = a.plan_no 
		where a.approve_flag = '1' 
            and a.send_type like '_1___'
            and g.status = '3' {0} 
	) as g1 
	inner join t_rm_saleflow as a on g1.flow_no = a.flow_no 
	inner join  t_bd_item_info as d on d.item_no = a.item_no 
	where 1=1 {2}	
) as b on b.card_id = c.card_id and b.plan_no = g.plan_no and b.giftcert_no = g.giftcert_no
where a.send_type like '_1___'
{0} {1} 
group by a.plan_no, a.plan_name, a.send_type, ct.cert_code, ct.cert_type, ct.cert_amt 
							";

            // sqlWhere goes to {0}, sqlWhereSaleman to {1} and sqlWhereGoodsGrant to {2}.
            StringBuilder sqlWhere = new StringBuilder();
            StringBuilder sqlWhereSaleman = new StringBuilder();
            StringBuilder sqlWhereGoodsGrant = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.plan_name LIKE @plan_name");
            }
            // program_status is an exact match. Because the subquery also requires approve_flag
            // '1', choosing '2' still lists plans but finds no sales, so sale_cnt and sale_amount
            // come out 0.
            if (conditions.ContainsKey("program_status") && !string.IsNullOrEmpty(conditions["program_status"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.approve_flag = @program_status");
            }
            else {
                // With no status given, plans with approve_flag '1' or '2' are shown.
                sqlWhere.Append(" AND a.approve_flag in ('1','2')");
            }
            // Goes into {1}, the outer WHERE only, because alias c exists only outside the
            // subquery. Members left unmatched by the left joins have a null sale_id and fail this
            // test.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                sqlWhereSaleman.Append(" and( c.sale_id = @sale_id ) ");
            }
            //2020-03-04  按用户的授权门店进行筛选
            string userBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            //按授予门店组织数据权限
            if (currentOperId != "1001")
            {
                // In both login paths plans are scoped by the first four characters of
                // branch_flag; branch "0000" without area login gets no branch filter.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(userBranchStr)) sqlWhere.Append(" AND left(a.branch_flag,4) IN(" + userBranchStr + ")");
                    else sqlWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(userBranchStr))
                    {
                        //判断是否管理门店或是品牌结算模式
                        if (IsBranchHeader(currentBranchNo))
                            sqlWhere.Append(" AND left(a.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = " + userBranchStr + " or (trade_type = '1' and branch_no =" + userBranchStr + ") )");
                        else
                            sqlWhere.Append(" AND left(a.branch_flag,4) IN(" + userBranchStr + ")");
                    }
                    else
                    {
                        // An empty grant list hides every plan, in the subquery as well as in the
                        // outer query.
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }

            // Same goods data-grant logic as the gift report, but written into {2}, after the
            // subquery's "where 1=1", so leaving it empty is valid.
            DataRightType type;
            string brand;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool isOk = CheckDataGrant(currentOperId, out type, out brand);
            if (usePriceDataAuthorization)
            {
                if (isOk)
                {
                    if (type == DataRightType.Class)
                    {
                        string sysValue07 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (sysValue07 == "1")
                        {
                            //一级品牌关联所有2级品牌的商品
                            sqlWhereGoodsGrant.AppendFormat(" AND (d.item_brand IN({0})) ", brand);
                        }
                        else
                        {
                            sqlWhereGoodsGrant.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", brand);
                        }
                    }
                    else if (type == DataRightType.Suit)
                    {
                        sqlWhereGoodsGrant.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", brand);
                    }
                }
                else
                {
                    // A failed grant check removes every sale line, so sale_cnt and sale_amount
                    // become 0, while gift_cnt still counts issued certificates.
                    sqlWhereGoodsGrant.Append(" AND 1=2");
                }
            }

            // Arguments are given in slot order; {0} appears twice in the template and receives
            // the same text both times.
            sqlStr = string.Format(sqlStr, sqlWhere, sqlWhereSaleman, sqlWhereGoodsGrant);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            // gift_rate is averaged over rows, not recomputed from the summed counts: rows of 0.5
            // and 0.1 give 0.3, whatever their member counts.
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount, avg(gift_rate) as gift_rate";
        }

        /// <summary>
        /// Creates the parameters matching GetSqlString's filters, with the same key tests. The end
        /// date is handled as in the gift report: it is capped by time when today or later, or else
        /// moved to 23:59:59.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            DateTime? date;
            //查询时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null) beginDate = date.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    DateTime cover = date.Value;
                    DateTime now = DateTime.Now;
                    if (DateTime.Compare(cover, now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("program_status") && !string.IsNullOrEmpty(conditions["program_status"].ToObject<string>().Trim()))
            {
                // No % is added, since approve_flag is compared with = rather than LIKE.
                list.Add(new SqlParameter("@program_status", conditions["program_status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key sends an empty string to the salesman filter.
                list.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return list;
        }

        protected override string GetDefaultSort() {
            return "plan_no desc";
        }
    }

    /// <summary>
    /// One grouped result row. The counts are plain int because COUNT never yields null, while
    /// amounts and rate stay nullable.
    /// </summary>
    public class PreMarketEffectVipNoSaleManDTO : BaseReportDTO
    {
        /// <summary>
        ///方案编号
        ///</summary>
        public string plan_no { get; set; }
        /// <summary>
        ///方案名称
        ///</summary>
        public string plan_name { get; set; }
        /// <summary>
        ///赠送方式
        ///</summary>
        public string send_type { get; set; }
        /// <summary>
        ///券号类型
        ///</summary>
        public string cert_code { get; set; }
        /// <summary>
        ///券类型名称
        ///</summary>
        public string cert_typename { get; set; }
        /// <summary>
        ///发放人数
        ///</summary>
        public int gift_cnt { get; set; }
        /// <summary>
        ///导购员非消费人数
        ///</summary>
        public int sale_cnt { get; set; }
        /// <summary>
        ///总销售额
        ///</summary>
        public decimal? sale_amount { get; set; }
        /// <summary>
        ///券面额
        ///</summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        ///赠送转化率
        ///</summary>
        public decimal? gift_rate { get; set; }
    }
}
