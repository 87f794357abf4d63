/*
 * Produces a per-branch summary of member stored-value records, summing t_rm_vip_savelist amounts
 * in four groups of oper_des values plus a combined figure. GetSqlString fills four placeholders
 * in a fixed query with condition text taken from the request and from the operator's grants.
 * GetParams supplies values for the @names that text uses, so both methods must test the same keys
 * in the same way. For any operator other than "1001", GetGrantBranch and the VipSettingService
 * created in the constructor decide which branches and card types are visible.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipAmountInOutAppService : BaseReportAppService<RptVipAmountInOutDTO>
    {
        /// <summary>
        /// Set once in the constructor and read only in GetSqlString, to fetch the card-type grant
        /// string.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipAmountInOutAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each derived table b1 to b4 sums records for one oper_des group, keyed by the first
            // four characters of the record's branch_no so it joins onto four-character outer
            // branches. b2 adds consum_amt when db_flag is above zero and subtracts it otherwise.
            // {0} and {2} repeat inside every derived table, while {3} lands in the outer where.
            // saveCE is b1 - b2 + b4 + b3: 1000, 300, 50 and 20 give 770. Any literal braces added
            // here must be doubled for String.Format.
            string sql = @"
SELECT  a.branch_no ,
        a.branch_name ,
        CASE a.trade_type
          WHEN '0' THEN '总部'
		  WHEN '1' THEN '加盟总部/加盟商'
          WHEN '2' THEN '配送中心'
          WHEN '3' THEN '自营店'
          WHEN '8' THEN '加盟店'
          ELSE ''
        END AS tradeTypeName ,
        ISNULL(b1.real_amt, 0) AS saveCZJE ,
        ISNULL(b2.consum_amt, 0) AS saveCZFKJE ,
        ISNULL(b3.consum_amt, 0) AS saveJFZCZJE ,
        ISNULL(b4.consum_amt, 0) AS saveYXZS ,
          ISNULL(b1.real_amt, 0) - ISNULL(b2.consum_amt, 0) + ISNULL(b4.consum_amt, 0)
          + ISNULL(b3.consum_amt, 0)  AS saveCE
FROM    t_bd_branch_info a
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    ISNULL(SUM(a.real_amt), 0) AS real_amt
                          FROM      t_rm_vip_savelist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id 
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('储值卡充值', '储值卡反冲', '储值卡金额返还') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4)
                        ) b1 ON a.branch_no = b1.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    SUM(CASE when db_flag>0 THEN  ISNULL(a.consum_amt, 0)  ELSE -ISNULL(a.consum_amt, 0) END) AS consum_amt
                          FROM      t_rm_vip_savelist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1)  AND a.oper_des in ('储值卡消费','储值卡金额返还') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4)
                        ) b2 ON a.branch_no = b2.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    ISNULL(SUM(a.consum_amt), 0) AS consum_amt
                          FROM      t_rm_vip_savelist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id 
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('积分转储值') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4)
                        ) b3 ON a.branch_no = b3.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    ISNULL(SUM(a.consum_amt), 0) AS consum_amt
                          FROM      t_rm_vip_savelist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('营销赠送') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4)
                        ) b4 ON a.branch_no = b4.branch_no
                        where (1=1) AND LEN(a.branch_no)=4 AND a.trade_type in ('1','3','8','0','2') {3}";
            // sb holds date tests, sb_cardInfo holds card and grant tests on aliases b and bd
            // inside the derived tables, and sb_branch holds tests on the outer branch alias a.
            var sb = new StringBuilder();
            var sb_saveList = new StringBuilder();
            var sb_cardInfo = new StringBuilder();
            var sb_branch = new StringBuilder();
            // A blank or missing date adds no test, leaving that side open; GetParams adds
            // @beginDate and @endDate under the same condition.
            if (conditions.ContainsKey("beginDate") && conditions["beginDate"].ToObject<string>().Trim() != String.Empty)
            {
                sb.Append(" AND a.ope_date >= @beginDate ");
                sb_saveList.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && conditions["endDate"].ToObject<string>().Trim() != String.Empty)
            {
                sb.Append(" AND a.ope_date <= @endDate ");
                sb_saveList.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_type") && conditions["card_type"].ToObject<string>().Trim() != String.Empty)
            {
                // Paired with the trailing % that GetParams appends, this is a prefix match: "01"
                // matches "01" and "012".
                sb_cardInfo.Append(" AND b.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && conditions["branch_no"].ToObject<string>().Trim() != String.Empty)
            {
                // The branch_no and trade_type tests apply to the outer branch rows, so they drop
                // whole branches from the result.
                sb_branch.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("trade_type") && conditions["trade_type"].ToObject<string>().Trim() != String.Empty)
            {
                sb_branch.Append(" AND a.trade_type LIKE @trade_type");
            }
            
            // Operator "1001" skips every grant restriction below.
            if (currentOperId != "1001")
            {
                string curBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag set, only cards whose sale_id equals the request's sale_id are
                // summed.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb_cardInfo.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty grant string is placed inside IN (...) as it is, so it must
                    // already be a SQL list.
                    string cardTypeGrant = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For "0000" with area login, card-type grants take precedence. Without them,
                    // cards are limited to the granted branches. An empty list adds 1=2, which
                    // empties every derived table so each amount shows 0 through ISNULL.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!String.IsNullOrEmpty(cardTypeGrant))
                        {
                            sb_cardInfo.Append(" and b.card_type in (" + cardTypeGrant + ") ");
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(curBranchList))
                                sb_cardInfo.Append(" AND left(b.branch_no,4) IN(" + curBranchList + ")");
                            else
                                sb_cardInfo.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!String.IsNullOrEmpty(cardTypeGrant))
                        {
                            sb_cardInfo.Append(" and b.card_type in (" + cardTypeGrant + ") ");
                        }
                        else
                        {
                            // Trade type "1" admits cards whose branch has the granted value as
                            // branch_header, or is that type "1" branch itself. IsVipOnly "0" also
                            // admits cards from any branch with isviponly '0'.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read without a ContainsKey check, so the key must
                                // be present whenever this path runs.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    sb_cardInfo.Append(@" AND ( bd.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchList + " or (trade_type = '1' and branch_no =" + curBranchList + ") ) )");
                                else
                                    sb_cardInfo.Append(@" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchList + " or (trade_type = '1' and branch_no =" + curBranchList + ") )");
                            }
                            else
                            {
                                // For other branches, IsVipOnly "0" admits only cards from
                                // branches with isviponly '0'. Any other value requires isviponly
                                // '1' and a card branch in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    sb_cardInfo.Append(" AND bd.isviponly='0'");
                                else
                                {
                                    sb_cardInfo.Append(" AND bd.isviponly='1'");
                                    sb_cardInfo.Append(" AND b.branch_no IN(" + curBranchList + ")");
                                }
                            }
                        }
                    }
                }

                // Applies to every operator except headquarters without area login. It narrows
                // outer branch rows when the vip_otherbranch_qty setting reads "0" or IsVipOnly is
                // "1".
                if (!(currentBranchNo == "0000" && !isAreaLogin))
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0"
                        || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!String.IsNullOrEmpty(curBranchList))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                sb_branch.Append(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + curBranchList + " or (trade_type = '1' and branch_no =" + curBranchList + ") )");
                            }
                            else
                            {
                                sb_branch.Append(" AND left(a.branch_no,4) IN(" + curBranchList + ")");
                            }
                        }
                        else
                        {
                            // An empty grant list removes every branch row, so the report returns
                            // nothing rather than rows of zeros.
                            sb_branch.Append(" AND 1=2");
                        }
                    }
                }
                // This filter is added on top of any from the block above, and repeated tests are
                // ANDed.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    sb_branch.Append(String.IsNullOrEmpty(curBranchList) ? " AND 1=2" : " AND left(a.branch_no,4) IN(" + curBranchList + ")");
                }
                else
                {
                    // Trade type "1" uses currentBranchNo itself as the header value. Headquarters
                    // without area login and of another trade type adds nothing here.
                    if (currentBranchTradeType == "1"){
                        sb_branch.Append(@" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchNo + " or (trade_type = '1' and branch_no =" + currentBranchNo + ") )");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        sb_branch.Append(" AND left(a.branch_no,4) IN(" + curBranchList + ")");
                    }
                    
                }
                

            }

            // Arguments fill {0} to {3} by position, so their order must match the placeholders in
            // sql.
            string newsql = String.Format(sql, sb, sb_saveList,sb_cardInfo,sb_branch);

            return newsql;
        }

        protected override string GetSumSqlString()
        {
            // Totals cover the four component amounts only; saveCE gets no total.
            return @"SUM(saveCZJE) AS saveCZJE,SUM(saveCZFKJE) AS saveCZFKJE,
                     SUM(saveJFZCZJE) AS saveJFZCZJE,SUM(saveYXZS) AS saveYXZS";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && conditions["beginDate"].ToObject<string>().Trim() != String.Empty)
            {
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);
                // A value that converts to null still adds @beginDate, with 1900-01-01 as the
                // fallback.
                if (tmpDate.HasValue)
                    fromDate = tmpDate.Value;
                listParam.Add(new SqlParameter("@beginDate", fromDate));
            }
            if (conditions.ContainsKey("endDate") && conditions["endDate"].ToObject<string>().Trim() != String.Empty)
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate.HasValue)
                {
                    // An end day of today or later is capped at the passed time when there is one.
                    // An earlier day D becomes D 23:59:59 so the whole day counts.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && conditions["branch_no"].ToObject<string>().Trim() != String.Empty)
            {
                // The trailing % turns the LIKE test into a prefix match; "01" becomes "01%".
                listParam.Add(new SqlParameter("@branch_no"
                    , conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && conditions["trade_type"].ToObject<string>().Trim() != String.Empty)
            {
                listParam.Add(new SqlParameter("@trade_type"
                    , conditions["trade_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && conditions["card_type"].ToObject<string>().Trim() != String.Empty)
            {
                listParam.Add(new SqlParameter("@card_type"
                    , conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An empty string is used when sale_id is absent, so @sale_id exists whenever
                // sale_flag adds the sale_id test.
                listParam.Add(new SqlParameter("@sale_id"
                    , conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            return listParam;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    /// <summary>
    /// Amount properties stay nullable, but the query wraps each amount in ISNULL, so a branch with
    /// no matching records shows 0.
    /// </summary>
    public class RptVipAmountInOutDTO:BaseReportDTO
    {
        public String branch_no
        {
            get;
            set;
        }
        public String branch_name
        {
            get;
            set;
        }
        public String tradeTypeName
        {
            get;
            set;
        }
        public Decimal? saveCZJE
        {
            get;
            set;
        }
        public Decimal? saveCZFKJE
        {
            get;
            set;
        }
        public Decimal? saveJFZCZJE
        {
            get;
            set;
        }
        public Decimal? saveYXZS
        {
            get;
            set;
        }
        public Decimal? saveCE
        {
            get;
            set;
        }
    }
}
