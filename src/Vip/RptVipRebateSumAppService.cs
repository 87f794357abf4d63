/*
 * Builds a per-branch summary of stored-value card money. GetSqlString produces a T-SQL query that
 * totals each VIP card's t_rm_vip_savelist amounts, sums them by branch, and derives a remaining
 * amount and a return amount at a caller-given rate. The query is assembled by substituting three
 * fragments into a format string: card-level filters, transaction-level filters and the rate
 * literal. GetParams supplies values for the @ names those fragments use, so both methods must
 * test the same condition keys the same way. RptVipRebateSumDTO carries one grouped row.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Text;
    using System;

    public class RptVipRebateSumAppService : BaseReportVipDecryAppService<RptVipRebateSumDTO>
    {
        /// <summary>
        /// Returns query text only. The text changes only with which condition keys are present and
        /// non-blank, with the branch grant, and with the rate, which is written into the SQL as a
        /// literal rather than sent as a parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //更改内容：1、新增字段 pay_amount 实付
            //添加返还金额和返还比例的字段
            var sql = @"select branch_no,branch_name,SUM(consum_amt) as consum_amt,SUM(cons_amt) as cons_amt,SUM(settle_amt) as settle_amt,
              SUM(real_amt) as real_amt,SUM(residual_amt1) as residual_amt1,sum(pay_amount) as pay_amount
			,(SUM(consum_amt)-SUM(cons_amt)) as remain_amt,(SUM(consum_amt)-SUM(cons_amt))*{2} as return_amt
             from (
           select card_id,sale_id,residual_amt1,card_no,card_type,vip_name,card_status,oper_id,vip_tel,oper_date
           ,branch_no,branch_name,consum_amt,cons_amt,settle_amt,real_amt,branch_clsno,(real_amt-cons_amt) as pay_amount
             from (    
                      SELECT t_rm_vip_info.card_id,v.branch_clsno,t_rm_vip_info.oper_date,
                      t_rm_vip_info.sale_id,0.0 AS residual_amt1,
                                     t_rm_vip_info.card_no,   
                                      (select type_id from t_rm_vip_type where t_rm_vip_type.type_id = t_rm_vip_info.card_type) as card_type,   
                                     t_rm_vip_info.vip_name,   
                                   -- (case t_rm_vip_info.card_status when '0' then '正常' when '1' then '无效' when '2' then '挂失' when '3' then '作废' else '黑名单' end) as card_status,   
									 t_rm_vip_info.card_status,                                    
									dbo.fn_get_oper_name(t_rm_vip_info.oper_id) as oper_id,   
                                     t_rm_vip_info.vip_tel,
                                     branch_no = t_rm_vip_info.branch_no,
                                     branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_rm_vip_info.branch_no),
			                            (select isnull(sum(t_rm_vip_savelist.consum_amt*db_flag),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                              ((t_rm_vip_savelist.oper_type = '4' and db_flag=1) or (t_rm_vip_savelist.oper_type = '7'  and db_flag=-1))
                                                   {1}
                                                  ) as consum_amt,  --db_flag=1 储存卡返还的不算作充值
			                             (select isnull(sum(case t_rm_vip_savelist.oper_des when '储值卡消费' then isnull(t_rm_vip_savelist.consum_amt,0) else -1*isnull(t_rm_vip_savelist.consum_amt,0) end),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
			                                   ( t_rm_vip_savelist.oper_des='储值卡消费' or t_rm_vip_savelist.oper_des='储值卡金额返还')
					                             --( t_rm_vip_savelist.oper_type = '5' or (t_rm_vip_savelist.oper_type = '4' and t_rm_vip_savelist.db_flag='-1')) 
					                              {1} ) as cons_amt,
                                   ((select isnull(sum(t_rm_vip_savelist.consum_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and ( t_rm_vip_savelist.oper_type = '4' or   t_rm_vip_savelist.oper_type = '6' or 
			 			                            t_rm_vip_savelist.oper_type = 'G' or
           			                            t_rm_vip_savelist.oper_type = 'H') ) - (select isnull(sum(t_rm_vip_savelist.consum_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                             ( t_rm_vip_savelist.oper_type = '5'  or t_rm_vip_savelist.oper_type = '7'  )  ) ) as settle_amt,

                                     (select isnull(sum(t_rm_vip_savelist.real_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
					                              t_rm_vip_savelist.oper_type = '4' 
                	                             {1}
                	                            ) as real_amt
                                FROM t_rm_vip_info  
								LEFT JOIN t_rm_saleman b with(nolock) ON b.sale_id=t_rm_vip_info.sale_id 
								left JOIN t_bd_branch_info v with(nolock)  ON v.branch_no = b.branch_no
                                   
                         ) aa      
	                      where (aa.card_type in (select type_id from t_rm_vip_type where saving_flag='1' ) )
			                  {0}      	                     
			        ) g group by branch_no,branch_name";
            // These fragments go into {1}, inside the savelist subqueries. They restrict which
            // transactions are summed, not which cards appear. The @beginDate and @endDate names
            // must match what GetParams adds under the same key tests.
            var conBuilder = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conBuilder.Append(" AND ope_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conBuilder.Append(" AND ope_date <= @endDate ");
            }

            // These fragments go into {0} and decide which cards feed a branch's totals. Each LIKE
            // pairs with a GetParams value ending in %, which gives prefix matching.
            var conBuilder2 = new StringBuilder();
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND  ( aa.card_status like @card_status ) ");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND ( aa.card_type like @card_type ) ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND ( isnull(aa.branch_no,'')  like @branch_no )");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // branch_clsno comes from the join to the salesperson's branch v, whereas
                // aa.branch_no is the card's own branch from t_rm_vip_info.
                conBuilder2.Append(" AND aa.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("sale_man") &&
                !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND (aa.sale_id LIKE @sale_man)");
            }
            // The card dates filter on the card's own oper_date. beginDate and endDate, by
            // contrast, filter on transaction dates inside the subqueries.
            if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND aa.oper_date >= @cardbeginDate ");
            }

            if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
            {
                conBuilder2.Append(" AND aa.oper_date <= @cardendDate ");
            }
            var returnRateSb = new StringBuilder();
            // If the key "rate" is absent, the rate falls back to 0, the same as a blank rate.
            if (conditions.ContainsKey("rate"))
            {
                decimal rate;
                // A JSON null gives a null string, which is not "". TryParse then fails on it, so
                // the rate also ends up as 0.
                if (conditions["rate"].ToObject<string>() == "")
                {
                    returnRateSb.Append("0");
                }
                else if (decimal.TryParse(conditions["rate"].ToObject<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                {
                    // Writing the value back with InvariantCulture keeps a dot decimal in the SQL
                    // whatever the server culture. Example: rate "0.05" with branch sums
                    // consum_amt 1000 and cons_amt 600 gives remain_amt 400 and return_amt
                    // 400*0.05 = 20.
                    returnRateSb.Append(rate.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // Text such as "abc" becomes 0, so return_amt is zero and the query still
                    // runs.
                    returnRateSb.Append("0");
                }
            }
            else
            {
                returnRateSb.Append("0");
            }
            // The returned string is inserted into the SQL text as given. It must therefore
            // already be valid both after = and inside IN(...), as used below.
            var branchNo = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // No branch restriction is added when currentOperId is "1001", or when currentBranchNo
            // is "0000" without area login. Every other login is narrowed to its granted branches.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                             // The same restriction goes into both fragments. conBuilder limits
                             // the summed transactions and conBuilder2 limits which cards are
                             // kept.
                             conBuilder.AppendFormat(" AND branch_no={0}", branchNo);
						  conBuilder2.AppendFormat(" AND aa.branch_no={0}", branchNo);
                    }
                    else
                    {
                             // An empty grant appends 1=2 to both fragments, so the report returns
                             // no rows rather than widening to all branches.
                             conBuilder.Append(" AND 1=2");
                            conBuilder2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        conBuilder.AppendFormat(" AND branch_no IN({0})", branchNo);
                        conBuilder2.AppendFormat(" AND aa.branch_no IN({0})", branchNo);
                    }
                    else
                    {
                        conBuilder.Append(" AND 1=2");
                        conBuilder2.Append(" AND 1=2");
                    }
                }
            }
            // Argument order maps conBuilder2 to {0}, conBuilder to {1} and returnRateSb to {2}.
            // Swapping them moves filters to the wrong level of the query. Any literal brace added
            // to sql would need doubling for this call.
            var preSql = string.Format(sql, conBuilder2, conBuilder,returnRateSb);
            return preSql;
        }
              

        /// <summary>
        /// Totals over the grouped output. Each alias must exist among GetSqlString's columns.
        /// settle_amt is not totalled here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(consum_amt) AS consum_amt,SUM(cons_amt) AS cons_amt,SUM(pay_amount) AS pay_amount,
SUM(real_amt) AS real_amt,SUM(residual_amt1) AS residual_amt1,SUM(remain_amt) AS remain_amt,SUM(return_amt) AS return_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no ";
        }

        /// <summary>
        /// Uses the same present-and-non-blank tests as GetSqlString, so each emitted @ name gets
        /// one parameter. When time is given, it replaces the end of a range reaching today or
        /// later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var resultList = new List<SqlParameter>();
            // begin and end are shared by both date pairs. A card date that converts to no value
            // reuses whatever the earlier pair set, or else these defaults.
            var begin = new DateTime(1900, 1, 1, 0, 0, 0);

            var end = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue) begin = temp.Value;
                resultList.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {

                    var timeBegin = temp.Value;
                    // An end day of today or later, with time supplied, cuts off at time.
                    // Otherwise the cutoff is 23:59:00 of that day; for example, a past day D
                    // gives D 23:59:00.
                    if (DateTime.Compare(timeBegin, DateTime.Now.Date) >= 0 && time.HasValue)
                    {

                        end = time.Value;
                    }
                    else
                    {
                        end = temp.Value.AddHours(23).AddMinutes(59);
                    }

                    resultList.Add(new SqlParameter("@endDate", end));
                }
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // ALL becomes "%", which matches every status. Any other value is a prefix, so "1"
                // also matches "10".
                if (conditions["card_status"].ToObject<string>().Trim() == "ALL")
                {
                    resultList.Add(new SqlParameter("@card_status", "%"));
                }
                else
                {
                    resultList.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // card_type, branch_no and branch_clsno all become trimmed prefixes; for example,
                // "01" matches "01", "010" and "0123".
                resultList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // SqlParameter cuts a longer value to Size. "00012" becomes "00012%", but
                // "000123%" is sent as "000123" without the trailing %.
                resultList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%")
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 6
                });
            }
            if (conditions.ContainsKey("cardbeginDate") && !string.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["cardbeginDate"].ToObject<DateTime?>();
                if (temp.HasValue) begin = temp.Value;
                resultList.Add(new SqlParameter("@cardbeginDate", begin));
            }

            if (conditions.ContainsKey("cardendDate") && !string.IsNullOrEmpty(conditions["cardendDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["cardendDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {

                    var timeBegin = temp.Value;
                    // Same cutoff rule as endDate: time for today or later, otherwise 23:59:00 of
                    // that day.
                    if (DateTime.Compare(timeBegin, DateTime.Now.Date) >= 0 && time.HasValue)
                    {

                        end = time.Value;
                    }
                    else
                    {
                        end = temp.Value.AddHours(23).AddMinutes(59);
                    }

                    resultList.Add(new SqlParameter("@cardendDate", end));
                }
            }
            return resultList;
        }
    }

    /// <summary>
    /// One grouped report row, with properties named after the query's column aliases. The grouped
    /// query outputs only branch_no, branch_name and amount columns, so card_type, card_id, card_no
    /// and cardstatus have no matching column. Amounts are nullable decimals.
    /// </summary>
    public class RptVipRebateSumDTO : BaseReportDTO
    {
     	private string card_type_value;
        private string card_id_value;
        private string card_no_value;
        private string cardstatus_value;
        private string branch_no_value;
        private string branch_name_value;
        private decimal? consum_amt_value;
        private decimal? cons_amt_value;
        private decimal? residual_amt1_value;
        private decimal? pay_amount_value;
        private decimal? real_amt_value;
        private decimal? remain_amt_value;
        private decimal? return_amt_value;
        public string card_type
        {
            get { return card_type_value; }
            set { card_type_value = value; }
        }
        public string card_id
        {
            get { return card_id_value; }
            set { card_id_value = value; }
        }
        public string card_no
        {
            get { return card_no_value; }
            set { card_no_value = value; }
        }
        public string cardstatus
        {
            get { return cardstatus_value; }
            set { cardstatus_value = value; }
        }
        public string branch_no
        {
            get { return branch_no_value; }
            set { branch_no_value = value; }
        }
        public string branch_name
        {
            get { return branch_name_value; }
            set { branch_name_value = value; }
        }
        public decimal? consum_amt
        {
            get { return consum_amt_value; }
            set { consum_amt_value = value; }
        }
        public decimal? cons_amt
        {
            get { return cons_amt_value; }
            set { cons_amt_value = value; }
        }
        public decimal? residual_amt1
        {
            get { return residual_amt1_value; }
            set { residual_amt1_value = value; }
        }
        public decimal? pay_amount
        {
            get { return pay_amount_value; }
            set { pay_amount_value = value; }
        }
        public decimal? real_amt
        {
            get { return real_amt_value; }
            set { real_amt_value = value; }
        }
        public decimal? remain_amt
        {
            get { return remain_amt_value; }
            set { remain_amt_value = value; }
        }
        public decimal? return_amt
        {
            get { return return_amt_value; }
            set { return_amt_value = value; }
        }
    }
}
