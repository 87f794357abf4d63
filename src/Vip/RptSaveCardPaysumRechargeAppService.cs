/*
 * Builds the SQL for a stored-value card recharge summary report as overrides of
 * BaseReportAppService. GetSqlString produces a grouped SELECT over card balance movements joined
 * to card info, the card's branch and one payment row per flow number, and splices a WHERE clause
 * into its {0} placeholder. GetParams supplies the SqlParameters for the @placeholders, so each
 * filter must be added in both methods under the same test. Row visibility depends on the
 * operator, branch, area login, granted card types and a system setting. GetSumSqlString and
 * GetDefaultSort name columns produced by that SELECT.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡充值统计
    /// </summary>
    public class RptSaveCardPaysumRechargeAppService : BaseReportAppService<RptSaveCardPaysumRechargeDTO>
    {
        /// <summary>
        /// Created in the constructor and read only in GetSqlString, where it supplies the list of
        /// card types the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSaveCardPaysumRechargeAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Sums are grouped per card, operation, operator, memo, db_flag and calendar day, because
        /// style 111 turns ope_date into a yyyy/mm/dd string. So debits and credits on the same day
        /// stay in separate rows. The payment subquery numbers t_rm_payflow rows per flow_no
        /// ordered by pay_way and keeps rn = 1. This way a flow with several payment rows joins
        /// once and does not multiply the sums. send_amt is the signed amount minus real_amt:
        /// db_flag 1, consum_amt 120 and real_amt 100 give 20.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //t_rm_vip_savelist 为原储值卡消费表
            string sqlstr = @"
SELECT  a.card_id ,
        a.card_no ,
        c.vip_name ,
        c.card_type ,
        ( dbo.fn_get_card_type_name(c.card_type) ) AS type_name ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        CONVERT(varchar(10),a.ope_date,111) AS oper_date ,
        consum_amt = sum(a.db_flag * a.consum_amt) ,
        sum(a.real_amt) as real_amt,
        sum(a.db_flag * a.consum_amt-a.real_amt) as send_amt,
        a.oper_des ,
        a.memo ,
        c.vip_spec_date1 ,
        c.vip_spec_date2 ,
        c.vip_spec_date3,
        c.sale_id,sale_name=(SELECT sale_name FROM  t_rm_saleman  WHERE sale_id=c.sale_id), 
        isnull(p.pay_way,'') as pay_way,
        isnull(p.pay_name,'') as pay_name, a.item_no as recharge_sale_id,recharge_sale_name=(SELECT sale_name FROM  t_rm_saleman  WHERE sale_id=p.sale_man),
dbo.fn_get_branch_name(LEFT(c.branch_no, 4)) AS fakabranch_no
FROM    t_rm_vip_savelist a
        inner join t_rm_vip_info c on a.card_id = c.card_id
		inner join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
        left join (
        select flow_no,t_rm_payflow.pay_way,sale_man,
        pay_name   = (select top 1 case t_bd_payment_info.pay_way  when 'RMB' then '人民币现金' 
                                                                   when 'WXF' then '线下微支付' 
                                                                   when 'ZFB' then pay_name 
                                                                   when 'CRD' then pay_name 
                                                                   when 'WZF' then '商城微支付'
                                                                   else pay_name end
                                                                   from t_bd_payment_info 
        where t_rm_payflow.pay_way = t_bd_payment_info.pay_way 
        and (t_bd_payment_info.pay_way in ('RMB','WXF','ZFB','CRD','WZF','SWX','SZF','CHQ') OR t_bd_payment_info.pay_memo<>'系统默认')
        )
        from (select *, row_number() over (partition by flow_no order by pay_way) as rn from t_rm_payflow) t_rm_payflow
        where t_rm_payflow.rn = 1
        )p on a.flow_no = p.flow_no and isnull(p.flow_no,'')<>''
{0} group by a.card_id,a.card_no,c.vip_name,c.card_type,a.branch_no,a.oper_type,a.oper_id,CONVERT(varchar(10),a.ope_date,111),a.db_flag,a.oper_des,a.memo,c.vip_spec_date1,c.vip_spec_date2,c.vip_spec_date3,c.sale_id,p.pay_way,p.pay_name,a.item_no,p.sale_man,LEFT(c.branch_no, 4)";

            StringBuilder condi = new StringBuilder();
            // Zero-amount movements are dropped. Because this line always runs, condi is never
            // empty.
            condi.Append(" AND ISNULL(a.consum_amt, 0) <> 0");
            //去掉储值卡消费业务
            condi.Append(@" AND ( a.oper_des = '储值卡充值'
									OR a.oper_des in( '营销赠送','普通营销','会员绑定营销','会员普通营销','绑定营销','会员评价赠送' ) 
                                    OR a.oper_des = '批量制卡(预存金额)'
                                    OR a.oper_des = '换卡转入余额'
                                    OR a.oper_des = '积分转储值'
                                    OR a.oper_des = '换卡余额清零'
                                    OR a.oper_des = '储值卡批量充值'
                                    OR a.oper_des = '充值赠送金额返利'
                                   )");
            // Each optional filter appears only when its value is present and non-blank after
            // trimming. This test must match the one in GetParams, or the SQL references an
            // undeclared parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condi.Append(" AND a.ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condi.Append(" AND a.ope_date <= @endDate ");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so this is a prefix match: 88 matches 8801.
                // card_type and branch_no behave the same way.
                condi.Append(" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condi.Append(" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condi.Append(" AND a.branch_no LIKE @branch_no");
            }

            // Operator 1001 gets none of the visibility filters below, so it sees every matching
            // row.
            if (currentOperId != "1001")
            {
                // curBranchs is pasted directly into the SQL text, inside IN(...) and after = in
                // the subqueries. An empty value leads to AND 1=2 below, which returns no rows.
                string curBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, rows are limited to cards whose salesperson equals
                // @sale_id, and the card-type and branch rules in the else block are skipped.
                // GetParams adds @sale_id under the same test.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    condi.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is a list of card types inserted into IN(...), and it
                    // takes priority over the branch-based card rules.
                    string grantVipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo); // 只查询该卡类型下的卡数据授权操作员
                    // Branch 0000 without an area login adds no card filter here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantVipType))
                        {
                            condi.Append(" and c.card_type in (" + grantVipType + ") ");
                        }
                        else
                        {
                            // Branches are compared on the first four characters of the card's
                            // issuing branch.
                            if (!string.IsNullOrEmpty(curBranchs))
                                condi.Append(" AND left(c.branch_no,4) IN(" + curBranchs + ")"); // 总部地区管理员
                            else
                                condi.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantVipType))
                        {
                            condi.Append(" and c.card_type in (" + grantVipType + ") ");
                        }
                        else
                        {
                            // For trade type 1, a card is visible if its issuing branch has
                            // curBranchs as branch_header, or is curBranchs itself with trade_type
                            // 1.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read without a ContainsKey check, so callers must
                                // always send it in this path. A value of 0 also admits cards
                                // issued at branches whose isviponly is 0.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condi.Append(" AND (" +
                                                 " bd.isviponly='0'" +
                                                 " or left(c.branch_no,4) IN("+ " select branch_no from t_bd_branch_info where branch_header = " + curBranchs + " or (trade_type = '1' and branch_no =" + curBranchs + ") ) )");
                                }
                                else
                                {
                                    condi.Append(" AND left(c.branch_no,4) IN(" + " select branch_no from t_bd_branch_info where branch_header = " + curBranchs + " or (trade_type = '1' and branch_no =" + curBranchs + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condi.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // Cards issued at branches flagged isviponly 1 must have been
                                    // issued at a granted branch, compared on the full branch_no
                                    // rather than its first four characters.
                                    condi.Append(" AND bd.isviponly='1'");
                                    condi.Append(" AND c.branch_no IN(" + curBranchs + ")");
                                }
                            }
                        }
                    }
                }
                // This block filters on the branch where the movement happened (a.branch_no) and
                // is added on top of the card filters above. It applies to any branch other than
                // 0000, or to 0000 with an area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // The setting falls back to "0" when unset, so by default movements are
                    // limited to granted branches.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1") //开启查询所有权限或者独立卡
                    {
                        if (!string.IsNullOrEmpty(curBranchs))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                condi.Append(" AND left(a.branch_no,4) IN(" + " select branch_no from t_bd_branch_info where branch_header = " + curBranchs + " or (trade_type = '1' and branch_no =" + curBranchs + ") )");
                            }
                            else
                            {
                                condi.Append(" AND left(a.branch_no,4) IN(" + curBranchs + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, the query returns nothing.
                            condi.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Since condi always has content, a WHERE is always emitted. It lands in {0}, just
            // before the group by.
            string where = condi.Length > 0 ? string.Format(" WHERE 1=1 {0}", condi.ToString()) : "";
            string retSql = string.Format(sqlstr, where);
            return retSql;
        }

        /// <summary>
        /// These names must match the column aliases in the grouped SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt,SUM(send_amt) AS send_amt";
        }

        /// <summary>
        /// Adds a parameter only for filters that GetSqlString adds, using the same presence tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that parses to null falls back to 1900-01-01, so the bound stays in
                // the SQL but excludes nothing.
                DateTime? ss = conditions["beginDate"].ToObject<DateTime?>();
                DateTime temp = new DateTime(1900, 01, 01, 0, 0, 0);
                if (ss != null)
                {
                    temp = (DateTime)conditions["beginDate"].ToObject<DateTime?>();

                }
                sqlParams.Add(new SqlParameter("@beginDate", temp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? ss = conditions["endDate"].ToObject<DateTime?>();
                // A null end date falls back to 9999-01-01.
                DateTime temp = new DateTime(9999, 01, 01, 0, 0, 0);

                if (ss != null)
                {
                    DateTime dt = (DateTime)conditions["endDate"].ToObject<DateTime?>();
                    // An end date of today or later, when time is given, is replaced by time as
                    // the cut-off. Any other end date, given as midnight, is moved to 23:59:59 of
                    // the same day so that whole day is included.
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        temp = (DateTime)time;
                    }
                    else
                    {
                        temp = ((DateTime)conditions["endDate"].ToObject<DateTime?>()).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", temp));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trailing % makes LIKE match on the prefix. card_type and branch_no below
                // work the same way.
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id becomes an empty string, which matches only cards
                // whose sale_id is an empty string.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                sqlParams.Add(new SqlParameter("@sale_id", saleId));
            }
            return sqlParams;
        }
        protected override string GetDefaultSort()
        {
            // oper_date is a yyyy/mm/dd string, so sorting it descending as text puts the newest
            // day first.
            string res = "oper_date desc,card_id asc,card_no asc";
            return res;
        }
    }
}
