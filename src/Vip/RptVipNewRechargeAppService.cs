/*
 * Builds the SQL, parameters, totals and default order for a report of members whose card date
 * c.oper_date falls within the last 30 days. It returns one row per card that sums the card's
 * top-up rows (oper_type '4'). GetSqlString puts request filters into the query's {0} slot, and
 * for operators other than "1001" it also adds branch or card-type grant clauses. GetParams
 * supplies values for the @-named placeholders those filters use, testing each condition the same
 * way, so the two methods must be changed together. RptVipNewRechargeDTO holds one result row, and
 * its property names match the query's column aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose overrides of BaseReportAppService each return one piece of the report:
    /// query text, parameters, total columns or sort order.
    /// </summary>
    public class RptVipNewRechargeAppService : BaseReportAppService<RptVipNewRechargeDTO>
    {
        /// <summary>
        /// Read only in GetSqlString's non-salesman grant path, where its result decides whether
        /// access is limited by card type or by branch.
        /// </summary>
        IVipSettingService _sysVipSet;
        /// <summary>
        /// Creates the VipSettingService directly, so each report service instance holds its own
        /// copy.
        /// </summary>
        public RptVipNewRechargeAppService()
        {

            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }


        /// <summary>
        /// Returns finished SQL text. Request values reach the SQL through @ parameters, except
        /// sale_id, while grant values from helper calls are spliced in as text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Grouping by card gives one row per member. ABS(db_flag) keeps each amount positive
            // whatever the sign of db_flag. first_recharge_money reads every top-up row of the
            // card and ignores the date filters. So it can come from a row outside
            // the filtered set that first_recharge_date uses. The join window runs from today
            // minus 30 days at 00:00:00 to today at 23:59:59, which spans 31 calendar days. It
            // follows the server clock, not beginDate or endDate. Filters go into {0} ahead of
            // GROUP BY, so they limit rows before grouping. Literal braces added to this text
            // would break string.Format.
            string strSql = @"
                          SELECT  
								bd.branch_no,
								bd.branch_name,
								c.card_type ,
								type_name = dbo.fn_get_card_type_name(c.card_type) ,
								recharge_money = sum(ABS(a.db_flag) * a.consum_amt) ,--充值金额
								sum(a.real_amt) as real_money,--实收金额
								COUNT(*) AS recharge_count,
								c.card_id ,
								c.card_no ,
								c.vip_name ,
								c.oper_date ,--入会日期
								c.mobile ,
								dbo.fn_get_oper_name(c.oper_id) AS oper_name ,--发卡人

								--首次充值日                            
								min(a.ope_date) As first_recharge_date,
								--首次充值金额
								(select  top 1 ABS(db_flag) *consum_amt from t_rm_vip_savelist where card_id=c.card_id and oper_type='4' order by ope_date asc)
								as first_recharge_money,
                                c.sale_id,
                                (select sale_name from t_rm_saleman where sale_id = c.sale_id) as sale_name

                           FROM    t_rm_vip_savelist a ,
								   t_rm_vip_info c,
								   t_bd_branch_info as bd

                           WHERE 1=1 AND c.card_id = a.card_id
                                     AND bd.branch_no = c.branch_no
                                     AND  oper_type='4'
									--30天内的新会员
									  AND (c.oper_date between DATEADD(dd,-30,CONVERT(varchar(10),GETDATE(),121)+' 00:00:00') 
											and (CONVERT(varchar(10),GETDATE(),121)+' 23:59:59'))
                           {0}
                           GROUP BY c.card_type ,
                                    c.card_id ,
                                    c.card_no ,
                                    c.vip_name ,
                                    c.mobile ,
                                    c.oper_id ,
                                    c.oper_date ,
                                    bd.branch_no,
                                    bd.branch_name,
                                    c.sale_id";
            

            StringBuilder builder = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams applies the same test, so a clause never appears without its parameter. A
            // key whose value is JSON null makes Trim throw.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters on the branch where the top-up was recorded (a.branch_no), not on the
                // card's home branch. With the % that GetParams appends, this is a prefix match,
                // so "01" matches "0103".
                builder.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Prefix match on card_id through the trailing % added in GetParams; the card_no
                // and card_type filters below work the same way.
                builder.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.card_type LIKE @card_type");
            }


            // Operator "1001" skips every grant clause below and gets all rows that match the
            // request filters.
            if (currentOperId != "1001")
            {
                // Fetched once and reused by both grant blocks. An empty result sends several
                // paths to AND 1=2, which returns no rows.
                string branches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // A true sale_flag limits rows to one salesman's cards instead of applying the
                // card-type or branch rules, but the a.branch_no block further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    string saleId = (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : "";
                    // The value is embedded as a literal with each single quote doubled, so O'Neil
                    // becomes O''Neil. A missing sale_id gives c.sale_id = '', which matches only
                    // cards whose sale_id is an empty string.
                    builder.AppendFormat(" and( c.sale_id = '{0}' ) ", saleId.Replace("'", "''"));
                }

                else
                {
                    // A non-empty result is spliced unchanged into IN (...), so it has to be SQL
                    // list text. An empty result means access is decided by branch instead.
                    string cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with an area login, access is by card type, or else by the
                    // first four characters of the card's home branch.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardType))
                            builder.Append(" and c.card_type in (" + cardType + ") ");
                        else
                        {
                            if (!string.IsNullOrEmpty(branches))
                                builder.Append(" AND left(c.branch_no,4) IN(" + branches + ")");
                            else
                                builder.Append(" AND 1=2");
                        }


                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardType))
                            builder.Append(" and c.card_type in (" + cardType + ") ");
                        else
                        {
                            // For trade type "1", the cards allowed are those from branches whose
                            // branch_header equals branches, plus the branch equal to branches
                            // when its trade_type is '1'.
                            if (currentBranchTradeType == "1")
                            {

                                // conditions must contain IsVipOnly here, or the dictionary
                                // indexer throws KeyNotFoundException. A value of "0" also admits
                                // cards from any branch whose isviponly is '0'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    builder.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branches + " or (trade_type = '1' and branch_no =" + branches + ") ) )");
                                }
                                else
                                    builder.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branches + " or (trade_type = '1' and branch_no =" + branches + ") )");
                            }
                            else
                            {
                                // For other trade types, "0" keeps cards from branches with
                                // isviponly '0' without using branches. Any other value requires
                                // isviponly '1' and the card's branch in branches.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    builder.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    builder.Append(" AND bd.isviponly='1'");
                                    builder.Append(" AND c.branch_no IN(" + branches + ")");
                                }
                            }
                        }
                    }
                }



                // Same as currentBranchNo != "0000" || isAreaLogin, so only a non-area login at
                // "0000" skips this block.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // When vip_otherbranch_qty reads "0", short-circuiting means IsVipOnly is
                    // never read. Otherwise IsVipOnly must be present and equal "1" for the clause
                    // to apply.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branches))
                        {
                            // This block limits by where the top-up happened (first four
                            // characters of a.branch_no), while the blocks above limit by the
                            // card's own branch. A row must pass both.
                            bool lisheadflag = IsBranchHeader(currentBranchNo);
                            if (lisheadflag)
                            {
                                builder.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branches + " or (trade_type = '1' and branch_no =" + branches + ") )");
                            }
                            else
                                builder.Append(" AND left(a.branch_no,4) IN(" + branches + ")");
                        }
                        else
                            builder.Append(" AND 1=2");
                    }
                }
            }

            // With no clauses, {0} is replaced by an empty string and only the fixed WHERE
            // conditions remain.
            string whereStr = builder.Length > 0 ? string.Format(" {0}", builder.ToString()) : "";
            // The clause text is passed as a format argument, so any braces inside it are not
            // parsed.
            string finalSql = string.Format(strSql, whereStr);
            return finalSql;
        }
        protected override string GetSumSqlString()
        {
            // Totals only recharge_money, recharge_count and first_recharge_money, so real_money
            // gets no total. first_recharge_money adds each listed card's first top-up once,
            // because there is one row per card.
            return "SUM(recharge_money) AS recharge_money,SUM(recharge_count) AS recharge_count,SUM(first_recharge_money) AS first_recharge_money";
        }
        /// <summary>
        /// Adds a parameter for exactly the filters GetSqlString added, using the same key tests.
        /// time is used only to cap the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback kept when the token converts to null.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                result.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();

                // Stays in place only if endDate converts to null.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An endDate of today or later, when time is supplied, ends at time. Otherwise
                    // 23:59:59 is added: midnight becomes 23:59:59 the same day, and a value
                    // already at 10:00 becomes 09:59:59 the next day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Created from a string value, so it is typed nvarchar. The trailing % completes
                // the prefix LIKE.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Declared varchar with size 20, unlike the branch_no and card_type parameters,
                // whose type comes from the value.
                var param = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                result.Add(param);
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                var param = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                result.Add(param);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }

        protected override string GetDefaultSort()
        {
            // Must name a column of the query's output, and card_id is one of its aliases.
            return "card_id asc";
        }

    }

    /// <summary>
    /// One report row. Nullable numbers and dates let a NULL column value be held as null.
    /// </summary>
    public class RptVipNewRechargeDTO : BaseReportDTO
    {
        private string _type_name;
        public string type_name
        {
            get { return _type_name; }
            set { _type_name = value; }
        }


        private string _card_id;
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        private string _card_no;
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }

        private string _vip_name;
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }

        private decimal? _recharge_money;
        public decimal? recharge_money
        {
            get { return _recharge_money; }
            set { _recharge_money = value; }
        }

        private int? _recharge_count;
        public int? recharge_count
        {
            get { return _recharge_count; }
            set { _recharge_count = value; }
        }

        private decimal? _real_money;
        public decimal? real_money
        {
            get { return _real_money; }
            set { _real_money = value; }
        }

        private DateTime? _oper_date;
        /// <summary>
        /// oper_date alone uses EvmetorDateTimeConverter for JSON; first_recharge_date uses the
        /// default handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        private string _mobile;
        public string mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }

        private string _oper_name;
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        private string _sale_id;
        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }

        private string _sale_name;
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        private string _branch_no;
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }


        /// <summary>
        /// The backing field's name differs from the property's, and only the property name matches
        /// the first_recharge_date alias.
        /// </summary>
        private DateTime? _ffirst_recharge_date;
        public DateTime? first_recharge_date
        {
            get { return _ffirst_recharge_date; }
            set { _ffirst_recharge_date = value; }
        }

        private decimal? _first_recharge_money;
        public decimal? first_recharge_money
        {
            get { return _first_recharge_money; }
            set { _first_recharge_money = value; }
        }
    }
}
