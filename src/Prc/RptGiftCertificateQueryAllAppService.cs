/*
 * Builds the gift-certificate report query for the report base class. GetSqlString puts together a
 * SELECT over t_rm_gift_certificate. It joins member, certificate-definition, payment-flow,
 * salesperson and operator tables, and adds one filter clause for each search condition given.
 * GetParams builds the matching SqlParameters from the same condition dictionary. The two methods
 * must stay in step, because every @name written into the SQL needs a parameter of that name. Both
 * use the same presence test: the key exists and its trimmed string is not empty. Operators other
 * than '1001' are also limited by branch grants. GetSumSqlString and GetDefaultSort give the
 * totals expression and the ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class RptGiftCertificateQueryAllAppService : BaseReportAppService<RptGiftCertificateQueryAllDTO>
    {
        /// <summary>
        /// Returns the full SQL text. The template ends inside an open derived table. The condition
        /// built here filters the inner rows, closes that table with ') a', and then filters on the
        /// derived status column. The cashier and salesperson come from the payment flow x first
        /// and fall back to the issuing flow y. Both joins keep only rows with flow_id 1. When
        /// flow_no is empty and memo equals a fixed value, pay_oper is used instead.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Computes display labels in SQL. gift_type '0' and '1' map to two labels and any
            // other value to a third, and a null controlflag counts as '1'. Stored status '2' and
            // '3' pass through. Any other stored status becomes '1' while today is before
            // begin_date or between begin_date and end_date, and '2' after that. For example,
            // stored '0' with an end_date of yesterday gives '2'. Dates are cut to yyyy-mm-dd text
            // (style 121).
            string sqlTemplate = @" 
             select * from 
                        ( 
                        select a.giftcert_no,(case a.gift_type when '0' then '代金券'  else (case a.gift_type when '1' then '领用券' else '折扣券' end) end) as cert_typename,
                        c.memo AS cert_memo ,
                        (select top 1 memo from t_rm_payflow where flow_no=a.flow_no and pay_card=a.giftcert_no) AS pay_memo,
		                CASE WHEN ISNULL( a.controlflag,'1')='2' THEN '数量校验' ELSE '券号校验' END AS controlflag,
		                ISNULL( a.putcount,0) AS putcount,
		                ISNULL( a.quantity,0) AS quantity,
                        a.gift_money,
                        (case status when '2' then '已终止' when '3' then '已用' 
			                                                 else 
                         (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121) and convert(varchar(10),a.end_date,121)) then '可用' 
				                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) then '可用'
			 		                                                  else '已终止' end ) 
			                                                 end ) as cert_status,
                         (case status when '2' then '2' when '3' then '3' 
			                                                 else 
			                                                (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121) and convert(varchar(10),a.end_date,121)) then '1' 
				 		                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) then '1'
                                                                       else '2' end ) 
			                                                 end ) as status,
                        a.card_id,b.vip_name,b.mobile,a.oper_id,dbo.fn_get_oper_name(a.oper_id) as send_opername,dbo.fn_get_branch_name(a.send_branch) as send_branchname,
                        CONVERT(varchar(10),a.begin_date,121) as begin_date,CONVERT(varchar(10),a.end_date,121) as end_date,
                        dbo.fn_get_branch_name(a.pay_branch) as pay_branchname,CONVERT(varchar(10),a.pay_date,121) as pay_date,
                        CONVERT(varchar(10),a.oper_date,121) as oper_date,
                        a.flow_no,a.plan_no, a.send_flowno 
                        ,CASE WHEN ISNULL(a.flow_no,'')='' AND a.memo='已核销' THEN a.pay_oper ELSE ISNULL(x.oper_id,y.oper_id) END as sy_oper --收银员
						,CASE WHEN ISNULL(a.flow_no,'')='' AND a.memo='已核销' THEN (SELECT oper_name FROM t_sys_operator WHERE oper_id=a.pay_oper) ELSE ISNULL(w.oper_name,w1.oper_name) END oper_name
						,ISNULL(x.sale_man,y.sale_man) as sale_man --营业员
						,ISNULL(z.sale_name,z1.sale_name) sale_name
                        from t_rm_gift_certificate a
                        left outer join t_rm_vip_info b on a.card_id=b.card_id
                        left outer join t_rm_giftcert_baseinfo c on a.cert_code=c.cert_code
                        --获取收银员、营业员  or a.send_flowno=x.flow_no
                        left join t_rm_payflow x on (a.flow_no=x.flow_no) and x.flow_id=1
						left join t_rm_payflow y on a.send_flowno=y.flow_no and y.flow_id=1
                        left join t_rm_saleman z on z.sale_id = x.sale_man
						left join t_rm_saleman z1 on z1.sale_id = y.sale_man
						left join t_sys_operator w  on w.oper_id=x.oper_id 
						left join t_sys_operator w1 on w1.oper_id=y.oper_id
            {0}";

            // Collects the AND clauses. It is never empty when read, because the closing clause is
            // always appended below.
            StringBuilder sbCondition = new StringBuilder();
            // Both date bounds compare the yyyy-mm-dd text of oper_date, which sorts the same way
            // as the dates. The time of day is therefore ignored and both ends are inclusive.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND  convert(varchar(10),a.oper_date,121) >=convert(varchar(10),@beginDate,121) ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND convert(varchar(10),a.oper_date,121) <= convert(varchar(10),@endDate,121) ");
            }


            // gift_type, card_id, giftcert_no and send_branch use LIKE with prefix patterns built
            // in GetParams. For example, card_id '88' matches '8801' but not '1880'.
            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.gift_type like @gift_type");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.card_id like  @card_id");
            }

            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.giftcert_no like  @giftcert_no");
            }

            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.send_branch like @send_branch");
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.plan_no like @plan_no");
            }

            // plan_no and cert_clsno get '%' on both sides, so they match anywhere in the value.
            // cert_clsno tests the joined definition c, so certificates without a definition row
            // are dropped when it is set.
            if (conditions.ContainsKey("cert_clsno") && !string.IsNullOrEmpty(conditions["cert_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.cert_clsno like @cert_clsno");
            }

            #region
            string grantBranchInfo = string.Empty;
            // Only operator '1001' skips all the branch scoping below.
            if (currentOperId != "1001")//非admin
            {
                // The grant string is pasted into the SQL text, so it must form valid SQL in each
                // place it is used: a single value in the equality and header cases, and a list
                // inside IN(...) for area login.
                grantBranchInfo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // When sale_flag is true, the branch rules are replaced, not combined. A row is
                // kept when no member matches its card or the member's sale_id equals @sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCondition.Append(" and( (b.card_id is null) or b.sale_id = @sale_id ) ");
                }
                else
                {
                    // For any branch other than '0000', an empty grant adds 1=2, so the report
                    // returns no rows.
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranchInfo))
                        {
                            // A header branch sees certificates from branches whose branch_header
                            // equals the grant, plus the trade_type '1' branch numbered as the
                            // grant. Other branches see only the grant branch. send_branch is cut
                            // to its first four characters for these comparisons.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbCondition.Append(" AND left(a.send_branch,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchInfo + " or (trade_type = '1' and branch_no =" + grantBranchInfo + ") )");
                            }
                            else
                            {
                                sbCondition.Append(" AND left(a.send_branch,4)=" + grantBranchInfo);
                            }
                        }
                        else
                            sbCondition.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranchInfo))
                        {
                            // Area login at '0000' limits the issuing branches to the granted
                            // list.
                            sbCondition.Append(" AND left(a.send_branch,4) IN(" + grantBranchInfo + ")");
                        }
                        else
                            sbCondition.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranchInfo))
                        {
                            // Plain '0000' login drops issuing branches whose branch_header is
                            // anything other than '0000'. The grant is only checked for emptiness
                            // here.
                            sbCondition.Append(" AND left(a.send_branch,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                        }
                        else
                            sbCondition.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // This clause must stay last. It closes the derived table opened in the template and
            // filters on the computed status, not the stored one.
            sbCondition.Append(" ) a where a.status like @status ");

            // The builder always holds the closing clause, so this always gives the WHERE form.
            // The 1=1 lets every clause begin with AND.
            string condition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";

            string sql = string.Format(sqlTemplate, condition);

            return sql;
        }

        /// <summary>
        /// Aggregate over the query's gift_money column, aliased with the same name as the DTO
        /// property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(gift_money) as gift_money";
        }

        /// <summary>
        /// Ordering is giftcert_no descending, with ties broken by card_id ascending.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "giftcert_no desc,card_id asc";
        }

        #region 参数设置
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to no date, a far-past fallback is bound so the lower
                // bound admits every row.
                var paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    paramBeginDate = beginDate.Value;

                parameters.Add(new SqlParameter("@beginDate", paramBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Uses a far-future fallback in the same way for the upper bound.
                var paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // A given end date is moved to 23:59:59 of that day. GetSqlString cuts
                    // @endDate to yyyy-mm-dd, so the added time does not change which rows match.
                    if ((DateTime.Compare(endDate.Value,DateTime.Now.Date) >= 0) && time.HasValue)
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    else
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }

                parameters.Add(new SqlParameter("@endDate", paramEndDate));
            }

            // Prefix pattern: the trimmed value followed by '%'. For example, gift_type '1'
            // becomes '1%'.
            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@gift_type", conditions["gift_type"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@send_branch", conditions["send_branch"].ToObject<string>().Trim() + "%"));

            // Contains patterns, matching the LIKE clauses for plan_no and cert_clsno.
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("cert_clsno") && !string.IsNullOrEmpty(conditions["cert_clsno"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@cert_clsno", "%" + conditions["cert_clsno"].ToObject<string>().Trim() + "%"));

            // Bound whenever sale_flag is true. A missing sale_id key binds an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));

            // Read without a presence check, so the conditions must contain status. An empty
            // status gives '%', which matches each computed status '1', '2' and '3'.
            parameters.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim() + "%"));

            return parameters;
        }
        #endregion
    }
}
