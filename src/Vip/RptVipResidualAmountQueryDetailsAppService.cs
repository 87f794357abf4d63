/*
 * Builds and runs a paged report of VIP cards with their residual amounts. Query asks
 * GetBranchSqlString, GetSqlString and GetParams for the pieces of the SQL. It wraps the card
 * select in CTEs that number rows by the chosen sort and keep one page, then runs it with the
 * matching parameters inside a read-uncommitted transaction. GetSqlString and GetParams must add
 * each condition under the same test, so that every @name in the SQL has a parameter. Which rows
 * an operator sees depends on the operator, the branch and the area login, through the grant list
 * and the VIP settings service held in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.DalFactory;
using System.Data;
using System.Data.Entity.Core.Objects;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipResidualAmountQueryDetailsAppService : BaseReportVipDecryAppService<RptVipResidualAmountQueryDetailsDTO>
    {
        #region Private Filed

        /// <summary>
        /// Answers which card types an area-managed operator may see. It is created once in the
        /// constructor and only read in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet = null;

        #endregion Private Filed

        #region Constructor

        public RptVipResidualAmountQueryDetailsAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #endregion Constructor

        #region Public Methods

        public override List<RptVipResidualAmountQueryDetailsDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The branch SQL goes ahead of the CTE in the same batch. When it is non-empty, the
            // batch ends by truncating and dropping the #branch temp table, so this SQL and the
            // cleanup text at the end of the format must stay paired.
            string branchSql = GetBranchSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sqlstr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> param = GetParams(conditions, time);

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;

            // The grid filter goes through GridFilter.Checked and is applied inside ret, before
            // paging.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            int skip = (beginPosition != null && endPosition != null) ? (int)beginPosition : -1;
            int take = (beginPosition != null && endPosition != null) ? (int)endPosition - (int)beginPosition + 1 : -1;

            string orderby = defaultSort;

            // A caller sort is used only when every character is a letter, digit or underscore,
            // because it is pasted into ORDER BY as text. Anything else, or an empty sort, leaves
            // the default.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) orderby = sort;

            // Filtering happens inside ret, so row numbers count only matching rows. The page
            // bounds are inclusive and 1-based: begin 21 and end 40 returns rows 21 through 40,
            // twenty rows. A missing bound drops only that side. ASC or DESC is added only for a
            // caller sort, since the default already carries its direction. ARITHABORT is on for
            // the batch and off at its end.
            string sql = string.Format(@"set ARITHABORT ON; {6} WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; {7} set ARITHABORT OFF "
                , sqlstr, orderby, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter), beginPosition != null ? string.Format(" AND rn >= {0}", (int)beginPosition) : "", endPosition != null ? string.Format(" AND rn <= {0}", (int)endPosition) : "", branchSql, string.IsNullOrEmpty(branchSql) ? "" : "TRUNCATE TABLE #branch;DROP TABLE #branch;");
            UseHisDb(conditions, currentOperId);

            // Read-uncommitted lets the report read rows that other transactions have not
            // committed, without waiting on their locks.
            using (var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var result = Repository.Database.SqlQuery<RptVipResidualAmountQueryDetailsDTO>(sql, param.ToArray());
                    // SqlQuery is deferred, so ToList is what actually runs the SQL. It must
                    // happen before Commit, while the transaction is still open.
                    var data = result.ToList();
                    trans.Commit();
                    return data;
                }

                catch (Exception ex)
                {
                    // Rolls back and rethrows, so callers see the failure and get no partial list.
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        private List<RptVipResidualAmountQueryDetailsDTO> BatchAmountDecrypt(List<RptVipResidualAmountQueryDetailsDTO> data)
        {
            int batchNo = 40;
            int batchSize = 30;
            var amts = data.Select(d => d.residual_amt.ToString()).ToList();
            int count = amts.Count();
            if (count == 0) return data;
            List<string> newResult = new List<string>();
            if (count <= batchNo)
            {
                newResult = LockOper.BatchAmountDecrypt(string.Join("'\n'", amts.ToArray())).ToList();
            }
            else
            {
                int batchs = (count + batchSize - 1) / batchSize;
                for (int i = 0; i < batchs; i++)
                {
                    var getAmts = amts.Skip(batchSize * i).Take(batchSize).ToArray();
                    newResult.AddRange(LockOper.BatchAmountDecrypt(string.Join("'\n'", getAmts.ToArray())));
                }
            }
            for (int i = 0; i < newResult.Count(); i++)
            {
                data[i].residual_amt = decimal.Parse(newResult[i]);
            }
            return data;
        }
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Returns the card select with an optional WHERE built from the conditions and the
        /// caller's permissions. The filter values themselves travel as parameters from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // card_status codes 0 to 4 become display labels. Any other code has no WHEN branch
            // and comes back as NULL.
            string str = @"
                                SELECT a.card_id,a.card_no,b.type_name as card_type,a.vip_name,c.branch_name,
                                CASE a.card_status WHEN '0' THEN '正常' WHEN '1' THEN '无效' WHEN '2' THEN '挂失' WHEN '3' THEN '作废' WHEN '4' THEN '黑名单' END AS card_status,
                                dbo.fn_vip_amount_decode(residual_amt) AS residual_amt
                                FROM dbo.t_rm_vip_info a
                                LEFT JOIN dbo.t_rm_vip_type b ON a.card_type=b.type_id
                                LEFT JOIN t_bd_branch_info c ON a.branch_no = c.branch_no
                                {0} ";

            StringBuilder sqlWhere = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed text is non-empty, the
            // same test GetParams uses. Values that are only whitespace are ignored.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.vip_start_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.vip_start_date <= @endDate ");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.branch_no = @vipbranch_no ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // LIKE gives a prefix match because GetParams appends % to the card number, so
                // card_no 88 matches 880 and 8812.
                sqlWhere.Append(" AND a.card_no like @card_no ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_type = @card_type ");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_status = @card_status ");
            }

            //权限 
            string sqlBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

            // Operator 1001 gets no permission clause and sees every card. So does a 0000 branch
            // that is not an area login, since neither branch below matches it.
            if (currentOperId != "1001")
            {
                string strIsVipManageByAreaActive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // When the settings service returns a card type list, visibility goes by card
                    // type instead of branch. An area login without that list and with no granted
                    // branches gets 1=2, an empty result.
                    if (!string.IsNullOrEmpty(strIsVipManageByAreaActive))
                    {
                        sqlWhere.Append(" and a.card_type in (" + strIsVipManageByAreaActive + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(sqlBranch))
                            sqlWhere.Append(" AND a.branch_no IN(" + sqlBranch + ")");
                        else
                            sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strIsVipManageByAreaActive))
                    {
                        sqlWhere.Append(" and a.card_type in (" + strIsVipManageByAreaActive + ") ");
                    }
                    else
                    {
                        // Trade type 1 reaches branches whose branch_header equals the grant
                        // string, plus trade-type-1 branches with that number. This path needs
                        // IsVipOnly in the conditions.
                        if (currentBranchTradeType == "1")
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //0不区分1区分
                                sqlWhere.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + sqlBranch + " or (trade_type = '1' and branch_no =" + sqlBranch + ") ) )");
                            }
                            else
                            {
                                sqlWhere.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + sqlBranch + " or (trade_type = '1' and branch_no =" + sqlBranch + ") )");
                            }
                        }
                        else
                        {
                            // Without trade type 1, IsVipOnly 0 limits the report to cards from
                            // branches not marked VIP-only. Any other value limits it to VIP-only
                            // branches within the grant.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                //0不区分1区分
                                sqlWhere.Append(" AND c.isviponly='0'");
                            }
                            else//1专属
                            {
                                sqlWhere.Append(" AND c.isviponly='1'");
                                sqlWhere.Append(" AND a.branch_no IN(" + sqlBranch + ")");
                            }
                        }
                    }
                }
            }

            // 1=1 lets every clause start with AND. With no clauses, the WHERE is left out
            // entirely.
            string sqlFilter = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string sqlResult = string.Format(str, sqlFilter);
            return sqlResult;
        }

        /// <summary>
        /// Sums the residual_amt output column under the same alias the detail rows use.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" SUM(residual_amt) AS residual_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            #region Where

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                #region 开始日期
                DateTime beginTime = new DateTime(1900, 01, 01, 00, 00, 00);
                // A begin date that converts to null falls back to the fixed early default, which
                // in effect removes the lower limit.
                if (dtBeginDate != null)
                    beginTime = (DateTime)dtBeginDate;

                param.Add(new SqlParameter("@beginDate", beginTime));
                #endregion
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                #region 结束日期
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 01, 01, 00, 00, 00);
                // An end date of today or later uses the supplied time when there is one, cutting
                // off at that moment. An earlier date, or no time, runs to 23:59:59 of that day. A
                // null conversion keeps the far-future default.
                if (dtEndTime != null)
                    if (((DateTime)dtEndTime).CompareTo(DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = (DateTime)dtEndTime;
                        endTime = endTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                param.Add(new SqlParameter("@endDate", endTime));
                #endregion
            }

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim()));
            }
            #endregion

            return param;
        }

        /// <summary>
        /// Used when sort is empty or rejected. The largest balances come first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "residual_amt desc";
        }

        #endregion Protected Methods
    }
}
