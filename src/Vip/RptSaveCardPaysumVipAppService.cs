/*
 * Builds a per-card report for stored-value cards, meaning those whose type has saving_flag '1'.
 * Each row carries the card's details and four amounts summed from t_rm_vip_savelist. GetSqlString
 * assembles the query text. It puts the card and branch-permission filters into the outer WHERE
 * and an optional date range into every amount subquery. GetParams supplies values for the
 * @-placeholders that text uses, testing the same condition keys the same way so placeholders and
 * parameters stay paired. GetSumSqlString and GetDefaultSort give the totals expression and the
 * sort column, and RptSaveCardPaysumVipDTO holds one result row.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Supplies the report's SQL text, parameters, totals expression and sort column through
    /// overrides of BaseReportAppService, typed to RptSaveCardPaysumVipDTO rows.
    /// </summary>
    public class RptSaveCardPaysumVipAppService : BaseReportAppService<RptSaveCardPaysumVipDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the outer card filters and {1} the ope_date range, repeated inside every
            // savelist subquery, so dates limit the amounts but not which cards appear; literal
            // braces added here must be doubled for string.Format. consum_amt is amount times
            // db_flag over type '4' rows with db_flag 1 and type '7' rows with db_flag -1;
            // cons_amt adds rows with the first oper_des literal and subtracts the second;
            // settle_amt is types 4, 6, G, H minus 5 and 7; real_amt sums real_amt of type 4.
            // Example: a 100 type-4 row and a 30 type-7 row give consum_amt 70 and settle_amt 70.
            var TSQL = @"SELECT t_rm_vip_info.card_id,   
                                     t_rm_vip_info.card_no,   
                                      (select type_name from t_rm_vip_type where t_rm_vip_type.type_id = t_rm_vip_info.card_type) as card_type,   
                                     t_rm_vip_info.vip_name,   
                                     (case t_rm_vip_info.card_status when '0' then '正常' when '1' then '无效' when '2' then '挂失' when '3' then '作废' else '黑名单' end) as card_status,   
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
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) {1}  and ( t_rm_vip_savelist.oper_type = '4' or   t_rm_vip_savelist.oper_type = '6' or 
				                            t_rm_vip_savelist.oper_type = 'G' or
           			                            t_rm_vip_savelist.oper_type = 'H') ) - (select isnull(sum(t_rm_vip_savelist.consum_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) {1}  and
				                             ( t_rm_vip_savelist.oper_type = '5'  or t_rm_vip_savelist.oper_type = '7'  )  ) ) as settle_amt,

                                     (select isnull(sum(t_rm_vip_savelist.real_amt),0)
			                             from t_rm_vip_savelist
			                             where ( t_rm_vip_savelist.card_id=t_rm_vip_info.card_id ) and
				                              t_rm_vip_savelist.oper_type = '4' 
                	                           {1} ) as real_amt

                                FROM t_rm_vip_info   
	                            where ( t_rm_vip_info.card_type in (select type_id from t_rm_vip_type where saving_flag='1' ) )
			                           {0}  ";
            // Collects outer WHERE fragments, each starting with AND so they chain after the
            // saving_flag condition.
            StringBuilder whereSql = new StringBuilder();

            // A key counts only if present and non-blank after trimming; GetParams applies the
            // identical test, so @card_id is bound exactly when this fragment is added. With the
            // trailing % that GetParams appends, this LIKE is a prefix match.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_rm_vip_info.card_id like @card_id )");
            }
            // When the value is ALL, GetParams binds '%', which matches every non-null status, so
            // ALL acts as no status filter.
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  ( t_rm_vip_info.card_status like @card_status ) ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND ( t_rm_vip_info.card_type like @card_type ) ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // isnull compares a card with no branch as an empty string instead of NULL.
                whereSql.Append(" AND ( isnull(t_rm_vip_info.branch_no,'')  like @branch_no )");
            }
            // Date fragments go into {1}, inside each amount subquery, not into the outer filter.
            // If a date key is absent its fragment is skipped even though GetParams still binds a
            // default value.
            StringBuilder beginSql = new StringBuilder();
            //期初
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginSql.Append(" AND ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                beginSql.Append(" AND ope_date <= @endDate ");
            }
            #region 数据权限
            // GetGrantBranch's text is inserted as-is into the SQL: compared with = for a specific
            // branch, or used as an IN list under branch 0000 with area login.
            var branchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator id 1001 gets no branch restriction; for other operators, branch 0000
            // without area login also gets none.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchSql))
                    {
                        whereSql.AppendFormat(" AND( isnull(t_rm_vip_info.branch_no,'')={0} )", branchSql);
                    }
                    else
                    {
                        // An empty grant yields the always-false 1=2, so the report returns no
                        // rows instead of every card.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchSql))
                    {
                        whereSql.AppendFormat(" AND (isnull(t_rm_vip_info.branch_no,'') IN ({0}))", branchSql);
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // Argument order matters: whereSql fills {0} at the end of the outer query and
            // beginSql fills every {1}.
            var sql = string.Format(TSQL, whereSql, beginSql);
            return sql;

        }

        /// <summary>
        /// Totals over the four amount columns; the names are the aliases set in GetSqlString, so
        /// renaming one there needs the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt,SUM(cons_amt) AS cons_amt,SUM(settle_amt) AS settle_amt,SUM(real_amt) AS real_amt";
        }

        protected override string GetDefaultSort()
        {
            // Default order is card_id, the first column of the query.
            return "card_id";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string,
            JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match: input 12 matches card ids 12, 120
                // and 1234.
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                if (conditions["card_status"].ToObject<string>().Trim() == "ALL")
                {
                    parms.Add(new SqlParameter("@card_status", "%"));
                }
                else
                {
                    parms.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                
                parms.Add(new SqlParameter ("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Wide defaults so @beginDate and @endDate are always bound; the SQL only references
            // them when the matching key was present.
            var beginDate = new DateTime(1900,1,1,0,0,0);
            var endDate = new DateTime(9999,1,1,0,0,0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that deserialises to null leaves the default start in place.
                if (conditions["beginDate"].ToObject<DateTime?>() != null)
                    beginDate = conditions["beginDate"].ToObject<DateTime?>().Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                if (conditions["endDate"].ToObject<DateTime?>() != null)
                {
                    var tempEnd = (DateTime)conditions["endDate"].ToObject<DateTime?>();
                    // An end day of today or later, when a time is supplied, is replaced by that
                    // time, so the range stops at that moment rather than at the end of the day.
                    if (DateTime.Compare(tempEnd, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = conditions["endDate"].ToObject<DateTime?>().Value;
                        // Otherwise the end is pushed forward 23 hours 59 minutes, so an end day
                        // given at midnight covers that day up to 23:59.
                        endDate = endDate.AddHours(23).AddMinutes(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));
           
            return parms;
        }

    }

    /// <summary>
    /// One report row; property names equal the query's column aliases. card_type, card_status and
    /// oper_id hold display text from the query (type name, status label from the CASE, operator
    /// name from dbo.fn_get_oper_name) rather than codes.
    /// </summary>
    public class RptSaveCardPaysumVipDTO : BaseReportDTO
    {
        private string _card_type;
        private string _card_id;
        private string _card_no;
        private string _card_status;
        private string _branch_no;
        private string _branch_name;
        private string _vip_name;
        private string _vip_tel;
        private string _oper_id;

        /// <summary>
        /// Nullable, but the query wraps each sum in isnull(...,0), so a card with no matching
        /// savelist rows gets 0 rather than null.
        /// </summary>
        private decimal? _consum_amt;
        private decimal? _cons_amt;
        private decimal? _settle_amt;
        private decimal? _real_amt;

        public string card_type
        {
            get { return _card_type; }
            set { _card_type = value; }
        }
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }
        public string card_status
        {
            get { return _card_status; }
            set { _card_status = value; }
        }
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }
        public string vip_tel
        {
            get { return _vip_tel; }
            set { _vip_tel = value; }
        }
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        public decimal? consum_amt
        {
            get { return _consum_amt; }
            set { _consum_amt = value; }
        }
        public decimal? cons_amt
        {
            get { return _cons_amt; }
            set { _cons_amt = value; }
        }
        public decimal? settle_amt
        {
            get { return _settle_amt; }
            set { _settle_amt = value; }
        }
        public decimal? real_amt
        {
            get { return _real_amt; }
            set { _real_amt = value; }
        }
    }
}
