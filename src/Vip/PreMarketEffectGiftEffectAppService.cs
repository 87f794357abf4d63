/*
 * Builds the SQL, parameters, totals expression and default sort for a report that lists, per
 * marketing plan and member, the gift certificates and gift goods handed out. GetSqlString fills a
 * template with two string.Format slots: {0} takes the plan, member and branch filters for the
 * outer WHERE, and {1} takes the goods data-grant filter, which sits only inside the goods half of
 * the union. GetParams must add a SqlParameter for every @name that GetSqlString emits, so both
 * methods test each condition key the same way. Both methods read the same conditions dictionary,
 * and the remaining overrides return fixed strings.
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
    /// <br>描 述：营销-活动效果统计报表-券发放报表 </br>
    /// <br>日 期：2019-06-12</br>
    /// </summary>
    public class PreMarketEffectGiftEffectAppService : BaseReportAppService<PreMarketEffectGiftEffectDTO>
    {
        /// <summary>
        /// Vip setting service, created in the constructor and used here only to get the card-type
        /// list that replaces branch scoping.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public PreMarketEffectGiftEffectAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Joins the filter text from the conditions dictionary with the caller's operator, branch
        /// and area login context. A text filter is added only when its key exists and its trimmed
        /// value is not empty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The union yields rows of two shapes: certificate rows with empty item columns and
            // zero quantity, and gift-goods rows with an empty giftcert_no. Goods rows therefore
            // find no certificate in the later left joins and get a null send_amt. UNION, not
            // UNION ALL, also drops duplicate rows. The inner joins to member and branch drop any
            // row whose card_id has no member. Literal braces added to this SQL would need
            // doubling, or string.Format at the end will fail.
            string sqlStr = @"
	select a.plan_no, a.plan_name, a.send_type , mi.card_id, c.vip_name as card_name, 
    ct.cert_amt as send_amt, mi.giftcert_no as gift_no, mi.item_no, mi.item_name ,mi.gift_nums as send_num,a.send_begin_date, a.send_end_date 
    from t_vip_mk_plan_master as a 	
    left join (
                select '' as item_no, '' as item_name,0 as gift_nums, g.plan_no as plan_no, g.card_id as card_id,g.giftcert_no as giftcert_no  
                from t_rm_gift_certificate as g where status = '1' 
                union 
                select g_item.item_no,d.item_name,g_item.gift_nums,g_item.plan_no,g_item.card_id, '' as giftcert_no
                from t_rm_giftgoodsvip g_item 
                inner join t_bd_item_info as d on d.item_no = g_item.item_no 
                where g_item.gift_flag='0'  {1} 
            ) as mi on mi.plan_no = a.plan_no 
	left join t_rm_gift_certificate as g on g.giftcert_no = mi.giftcert_no
	left join t_rm_giftcert_baseinfo as ct on ct.cert_code = g.cert_code 
    inner join t_rm_vip_info as c on mi.card_id = c.card_id  
    inner join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
							where   (a.send_type like '1____' or a.send_type like '_1___')                                     
							{0}
							";

            // sqlWhere fills slot {0}, the outer WHERE after the send_type test, and
            // sqlWhereGoodsGrant fills slot {1}, inside the goods branch of the union.
            StringBuilder sqlWhere = new StringBuilder();
            StringBuilder sqlWhereGoodsGrant = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // These LIKE filters are prefix matches, because GetParams appends % to each value; a
            // card_id of "88" matches "8801" but not "1880".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.plan_name LIKE @plan_name");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Certificate rows carry item_no '', so any item_no filter removes them; in the
                // same way a giftcert_no filter removes every goods row.
                sqlWhere.Append(" AND mi.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND mi.giftcert_no LIKE @giftcert_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND (c.sale_id LIKE @sale_man)");
            }
            //2020-03-04  按用户的授权门店进行筛选
            string userBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            //按授予门店组织数据权限
            if (currentOperId != "1001")
            {
                // With sale_flag true, only members whose sale_id equals @sale_id are kept, and
                // the card-type and branch scoping in the else part is skipped; the plan branch
                // block further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sqlWhere.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // vipTypes is pasted into an IN list as it stands, so it must already be a
                    // comma-separated list of SQL literals. When it is not empty, it takes the
                    // place of branch scoping in both branches below.
                    string vipTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // There are three cases. Branch "0000" with area login uses card type or grant
                    // branches. Any other branch uses card type or trade-type rules. Branch "0000"
                    // without area login gets no member scoping here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlWhere.Append(" and c.card_type in (" + vipTypes + ") ");
                        }
                        else
                        {
                            // The member's branch is matched on its first four characters. An
                            // empty grant list appends 1=2, so the report returns no rows rather
                            // than every row.
                            if (!string.IsNullOrEmpty(userBranchStr)) sqlWhere.Append(" AND left(c.branch_no,4) IN(" + userBranchStr + ")");
                            else sqlWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //店铺标识(门店消费控制动态条件)
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlWhere.Append(" and c.card_type in (" + vipTypes + ") ");
                        }
                       else
                        {
                        // userBranchStr is compared with = here, so in this path it must hold
                        // exactly one value. Members are kept from branches headed by that branch,
                        // or from that branch itself when its trade_type is '1'.
                        if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read without a ContainsKey test, so callers that
                                // reach this path must send it. A value of "0" also admits any
                                // member of a branch with isviponly '0'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    sqlWhere.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + userBranchStr + " or (trade_type = '1' and branch_no =" + userBranchStr + ") ) )");//控制范围/模式审批控制权限全国情况下
                                else
                                    sqlWhere.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + userBranchStr + " or (trade_type = '1' and branch_no =" + userBranchStr + ") )");
                            }
                            else 
                            {
                                // For trade types other than "1", IsVipOnly "0" keeps only members
                                // of branches with isviponly '0'. Any other value requires
                                // isviponly '1' and a member branch in the grant list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    sqlWhere.Append(" AND bd.isviponly='0'");
                                else
                                {
                                    sqlWhere.Append(" AND bd.isviponly='1'");
                                    sqlWhere.Append(" AND c.branch_no IN(" + userBranchStr + ")");
                                }
                            }
                        }
                    }
                }
                //非全国端登陆且非全屏登陆且开启参数才可查看跨门店消费
                if (!(currentBranchNo == "0000" && isAreaLogin))
                {
                    //非全国端登陆 且不为全屏（全屏不控制门店 需要加入区域控制优先逻辑）
                    if (currentBranchNo != "0000" && (!(currentBranchNo == "0000" && isAreaLogin)))
                    {
                        // Together the two conditions above run this block only when
                        // currentBranchNo is not "0000". It then limits plans by the first four
                        // characters of branch_flag when the vip_otherbranch_qty setting is "0" or
                        // IsVipOnly is "1".
                        if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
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
                                // An empty grant list hides every plan.
                                sqlWhere.Append(" AND 1=2");
                            }
                        }
                    }
                }
            }

            // The goods filter applies only when price data authorization is on; brand comes back
            // from CheckDataGrant as a ready-made IN list.
            DataRightType type;
            string brand;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool isOk = CheckDataGrant(currentOperId, out type, out brand);
            if (usePriceDataAuthorization)
            {
                if (isOk)
                {
                    // The Class right filters on item_brand: on the full code when
                    // brand_one_level_6bit is "1", and otherwise on its first two or first one
                    // characters.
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
                            // For example, a granted value '01' matches an item_brand of '0123'
                            // through left(...,2), and a granted '5' matches '5100' through
                            // left(...,1).
                            sqlWhereGoodsGrant.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", brand);
                        }
                    }
                    else if (type == DataRightType.Suit)
                    {
                        // The Suit right uses the same two-or-one character prefix match, but on
                        // item_clsno.
                        sqlWhereGoodsGrant.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", brand);
                    }
                }
                else
                {
                    // A failed grant check removes only goods rows; certificate rows are outside
                    // slot {1} and still appear.
                    sqlWhereGoodsGrant.Append(" AND 1=2");
                }
            }
            else
            {
                // Adds a condition that is always true, so slot {1} is never left without text.
                sqlWhereGoodsGrant.Append(" and 1=1 ");
            }

            // The StringBuilders become text through string.Format, in slot order {0} then {1}.
            sqlStr = string.Format(sqlStr, sqlWhere, sqlWhereGoodsGrant);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            // Totals over the result columns. Goods rows have a null send_amt, which SUM skips,
            // and certificate rows add 0 to send_num.
            return "sum(send_amt) as send_amt,SUM(send_num) AS send_num";
        }

        /// <summary>
        /// Creates the parameters for the names GetSqlString emitted, using the same key tests.
        /// time, when given, caps an end date that falls today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            DateTime? date;
            //查询时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the 1900 fallback keeps the >= test open at the
                // low end.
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
                    // An end date on or after today's date is replaced by time when time is given.
                    // Otherwise the date is pushed to 23:59:59 of the same day, so a date that
                    // arrives as midnight still includes the whole day's records.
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
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trailing % turns these values into prefix patterns for the LIKE tests.
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id sends an empty string, so only members whose sale_id equals ''
                // pass the sale_flag filter.
                list.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return list;
        }

        protected override string GetDefaultSort() {
            // Sorts by the plan_no column of the result, newest plan numbers first by string
            // order.
            return "plan_no desc";
        }
    }

    /// <summary>
    /// One result row. Property names match the SELECT aliases; send_amt is null for goods rows,
    /// and item fields are empty for certificate rows.
    /// </summary>
    public class PreMarketEffectGiftEffectDTO : BaseReportDTO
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
        ///会员编号
        ///</summary>
        public string card_id { get; set; }
        /// <summary>
        ///会员名称
        ///</summary>
        public string card_name { get; set; }
        /// <summary>
        ///券面额
        ///</summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        ///礼品券号
        ///</summary>
        public string gift_no { get; set; }
        /// <summary>
        ///商品编码
        ///</summary>
        public string item_no { get; set; }
        /// <summary>
        ///商品名称
        ///</summary>
        public string item_name { get; set; }
        /// <summary>
        ///赠送数量
        ///</summary>
        public decimal? send_num { get; set; }
        /// <summary>
        ///赠送起始日期
        ///</summary>
        public DateTime? send_begin_date { get; set; }
        /// <summary>
        ///赠送结束日期
        ///</summary>
        public DateTime? send_end_date { get; set; }
    }
}
