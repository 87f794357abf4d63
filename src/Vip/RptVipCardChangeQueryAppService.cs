/*
 * Builds the SQL text and parameters for a report of VIP card operation records with oper_type
 * 'F', joined to member, card-type and branch details. GetSqlString assembles the WHERE clause
 * from optional filters and, for operators other than "1001", permission clauses. GetParams must
 * create a parameter for every @name that GetSqlString emits, so both test each condition key the
 * same way: the key is present and its trimmed value is non-empty. Results default to newest
 * operation date first, and GetSumSqlString gives totals for the four numeric member columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service typed to RptVipCardChangeQueryDTO; the column aliases in the select line up
    /// with that DTO's property names, so keep both in step when renaming.
    /// </summary>
    public class RptVipCardChangeQueryAppService : BaseReportAppService<RptVipCardChangeQueryDTO>
    {
        #region Contruct
        /// <summary>
        /// Supplies the card-type list that restricts non-"1001" operators when sale_flag is not
        /// set.
        /// </summary>
        private IVipSettingService _sysVipSet = null;
        public RptVipCardChangeQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #endregion

        #region AppService
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the whole WHERE clause. CONVERT with style 121 into VARCHAR(10) keeps
            // only the yyyy-mm-dd part, so oper_date is text that still sorts in date order. Card
            // type and branch are outer joins, so records with an unknown type or branch still
            // appear with NULL names. The inner join to t_rm_vip_info drops operations whose card
            // has no member row.
            string sqlFormat = @"
SELECT  a.card_id ,
        a.card_no ,
        c.[type_name] ,
        a.oper_des ,
        a.new_cardno ,
        b.vip_name ,
        CONVERT(VARCHAR(10), a.ope_date, 121) AS oper_date ,
        d.branch_name,
        b.consum_amt,b.consum_count,b.dec_num,b.acc_num
FROM    t_rm_vip_operlist a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
        LEFT OUTER JOIN t_rm_vip_type c ON a.card_type = c.[type_id]
        LEFT OUTER JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
{0}";

            System.Text.StringBuilder sbWhere = new System.Text.StringBuilder();
            // GetParams uses the identical presence-and-non-blank test, so a clause never
            // references a parameter that was not created.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.ope_date <= @endDate ");
            }
            // These LIKE filters act as prefix matches because GetParams appends % to the trimmed
            // value. For example, card_id "88" matches "8801" but not "1880".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("new_cardno") && !string.IsNullOrEmpty(conditions["new_cardno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.new_cardno LIKE @new_cardno");
            }

            // Appended unconditionally, so sbWhere is never empty, and every clause here and below
            // starts with AND.
            sbWhere.Append(" AND a.oper_type ='F' ");
            //权限控制
            if (currentOperId != "1001")
            {
                // The granted branch text is inserted verbatim into IN lists and subqueries, so it
                // has to be valid SQL in those spots. When it is empty, the later branches add AND
                // 1=2, which returns no rows.
                string opBranchStrList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag set, rows are limited to members whose sale_id equals @sale_id,
                // and the card-type and branch-type clauses in the else are skipped. The
                // vip_otherbranch_qty block after them still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    //获取会员卡类型业务逻辑权限
                    string typeangrents = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Three cases are handled: branch "0000" with area login, any other branch,
                    // and branch "0000" without area login, which gets no clause from this block.
                    // In both handled cases, a non-empty card-type list from
                    // IsVipManageByAreaActive takes precedence over the branch rules and is
                    // spliced into IN as text.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(typeangrents))
                        {
                            sbWhere.Append(" and b.card_type in (" + typeangrents + ") ");
                        }
                        else
                        {
                            // For area login without card types, rows are kept when the first four
                            // characters of the joined branch's number are in the granted list.
                            // Rows with no matching branch row drop out, because left of NULL is
                            // NULL.
                            if (!string.IsNullOrEmpty(opBranchStrList))
                                sbWhere.Append(" AND left(d.branch_no,4) IN(" + opBranchStrList + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(typeangrents))
                        {
                            sbWhere.Append(" and b.card_type in (" + typeangrents + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")//总部
                            {
                                // IsVipOnly is indexed without a ContainsKey check, so on this
                                // path a missing key throws KeyNotFoundException. Only the value
                                // "0" takes this branch; any other value takes the else.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//只有当日志时才增加其它门店的权限限制
                                {
                                    // With "0", rows from branches flagged isviponly='0' are
                                    // visible. Also visible are rows whose four-character branch
                                    // prefix is a branch with branch_header equal to the granted
                                    // text, or a trade-type '1' branch equal to it. The else keeps
                                    // only that second set.
                                    sbWhere.Append(" AND ( d.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + opBranchStrList + " or (trade_type = '1' and branch_no =" + opBranchStrList + ") ) )");
                                }
                                else
                                {
                                    sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + opBranchStrList + " or (trade_type = '1' and branch_no =" + opBranchStrList + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, "0" keeps only isviponly='0' branches.
                                // Any other value requires isviponly='1' and a branch number in
                                // the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbWhere.Append(" AND d.isviponly='0'");
                                }
                                else
                                {
                                    sbWhere.Append(" AND d.isviponly='1'");
                                    sbWhere.Append(" AND a.branch_no IN(" + opBranchStrList + ")");
                                }
                            }
                        }

                    }
                }
                // Runs after the block above regardless of sale_flag, and its clause is ANDed with
                // any added there. It applies when the vip_otherbranch_qty setting is "0" (also
                // the default passed in) or IsVipOnly is "1". Because || short-circuits, IsVipOnly
                // is read only when the setting is not "0".
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0",true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(opBranchStrList))
                        {
                            if (currentBranchTradeType == "1")//总部
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "+ opBranchStrList + " or (trade_type = '1' and branch_no =" + opBranchStrList + ") )");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(a.branch_no,4) IN(" + opBranchStrList + ")");
                            }
                                
                        }
                        else
                        {
                            // An empty grant list makes the whole WHERE false, so the report is
                            // empty.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Since the oper_type clause is always appended, this always produces WHERE 1=1
            // followed by the AND clauses; the 1=1 gives the first AND something to attach to.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
                                                                                                           
            string sql = string.Format(sqlFormat, strWhere);
            return sql;
        }
        /// <summary>
        /// Sums the four numeric member columns under the same names the main select uses for them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(consum_amt) AS consum_amt,SUM(consum_count) AS consum_count,
                    SUM(dec_num) AS dec_num,SUM(acc_num) AS acc_num";
        }
        /// <summary>
        /// Builds the parameters for the WHERE clause using the same key tests as GetSqlString.
        /// time is an optional cutoff used only for end dates of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bDate != null)
                    dtBeginDate = Convert.ToDateTime(bDate);
                paramList.Add(new SqlParameter { ParameterName = "@beginDate", Value = dtBeginDate });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //时间处理
                DateTime? eDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (eDate != null)
                {
                    DateTime tmp;
                    // End dates of today or later are replaced by the supplied time when one is
                    // given. Earlier end dates, or any end date when time is null, are pushed to
                    // 23:59:59 so the <= comparison covers that whole day. For example, an end
                    // date at 00:00:00 becomes 23:59:59 the same day.
                    if (DateTime.Compare(Convert.ToDateTime(eDate), DateTime.Now.Date) >= 0 && time != null)
                    {
                        dtEndDate = (DateTime)time;
                    }
                    else
                    {
                        tmp = Convert.ToDateTime(eDate);
                        tmp = tmp.AddHours(23);
                        tmp = tmp.AddMinutes(59);
                        dtEndDate = tmp.AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter { ParameterName = "@endDate", Value = dtEndDate });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@branch_no", Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@oper_type", Value = conditions["oper_type"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@card_no", Value = conditions["card_no"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@card_id", Value = conditions["card_id"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@card_type", Value = conditions["card_type"].ToObject<string>().Trim() + "%" });
            }
            if (conditions.ContainsKey("new_cardno") && !string.IsNullOrEmpty(conditions["new_cardno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter { ParameterName = "@new_cardno", Value = conditions["new_cardno"].ToObject<string>().Trim() + "%" });
            }
            // Uses the same sale_flag test as GetSqlString. A missing sale_id key or a null token
            // becomes an empty string, which matches only members whose sale_id is empty.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                paramList.Add(new SqlParameter { ParameterName = "@sale_id", Value = saleId ?? "" });
            }
            return paramList;
        }

        /// <summary>
        /// Sorts on the text alias oper_date. Its yyyy-mm-dd form makes text order equal date
        /// order, so the newest day comes first, with no set order within a day.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
        #endregion
    }
}
