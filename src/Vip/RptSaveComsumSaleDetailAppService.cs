/*
 * Builds the pieces a BaseReportAppService needs for a report of stored-value card payments joined
 * to member records: the SQL text, its parameters, a totals expression and a default sort.
 * GetSqlString and GetParams test the same condition keys in the same way, so every placeholder
 * written into the WHERE text has a matching SqlParameter. The WHERE text combines fixed payment
 * filters, optional user filters, and restrictions by card type or branch derived from the current
 * operator. InsertLog is independent of the query and writes one export audit row when a system
 * setting enables it.
 */
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumSaleDetailAppService : BaseReportAppService<RptSaveComsumSaleDetailDTO>
    {
        /// <summary>
        /// Supplies the comma-separated card-type list that GetSqlString splices into an IN clause
        /// to limit which members an operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
   
        public RptSaveComsumSaleDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the full query text with the WHERE fragment placed at the {0} placeholder, after
        /// the joins and before GROUP BY, so all filters act on raw payment rows before grouping.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
           string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Within a group, sale_amount is the largest signed sale amount, negated when sell_way
            // is 'B'. pay_amount adds rows with sell_way 'A' and subtracts every other row; for
            // example, rows of 30 (A) and 10 (B) give 20. remain_amt is looked up by voucher
            // number for mall orders paid by stored value, and by flow number otherwise.
            string selectSql = @"
SELECT DISTINCT
        b.com_no ,
        b.flow_no ,
        a.card_id ,
        a.card_no ,
        a.vip_name ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        sale_amount = MAX(CASE b.sell_way WHEN 'B' THEN -b.sale_amount ELSE b.sale_amount END) ,
        pay_amount = SUM(CASE b.sell_way WHEN 'A' THEN b.pay_amount ELSE -b.pay_amount END),
        remain_amt=(CASE WHEN b.memo='微商城微订单' AND b.pay_way='SAV' THEN (SELECT TOP 1 sav.remain_amt FROM t_rm_vip_savelist sav WHERE sav.memo=b.voucher_no AND sav.card_id=a.card_id)
    ELSE (SELECT TOP 1 sav.remain_amt FROM t_rm_vip_savelist sav WHERE sav.flow_no=b.flow_no AND sav.card_id=a.card_id) END),
dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no,
b.oper_date AS oper_date,
b.memo  
FROM    t_rm_payflow b
        LEFT JOIN t_rm_vip_info a ON a.card_id = b.pay_card 
		left join t_bd_branch_info bd on bd.branch_no = a.branch_no {0}
GROUP BY b.com_no ,
        b.flow_no ,
        a.card_id ,
        a.card_no ,
        a.vip_name ,
        b.pay_way,
        b.voucher_no,
        a.card_type,
        a.branch_no,
        b.oper_date,
        b.memo 
";
            // The three fixed filters below are always appended, so this builder is never empty by
            // the time the WHERE clause is assembled.
            StringBuilder strWhere = new StringBuilder();
            // Keeps a payment only if the same card has a savelist row with specsav_flag '0'. That
            // row must match either by flow number, or, for WeChat mall orders, by voucher number
            // stored in the savelist memo together with an order whose pay_type is '1'.
            strWhere.Append(@" AND EXISTS(SELECT 0 FROM t_rm_vip_savelist t0 WHERE t0.flow_no=b.flow_no AND t0.specsav_flag='0' AND t0.card_id=a.card_id
  UNION SELECT 0 FROM t_rm_vip_savelist t0 JOIN wxsf_order_master t1 ON t0.memo=t1.orderno WHERE t0.memo=b.voucher_no AND b.pay_way='SAV' AND t1.pay_type='1' AND t0.card_type='wx' AND  t0.specsav_flag='0' AND t0.card_id=a.card_id  
  )");
            strWhere.Append(" AND b.pay_way = 'SAV'");
            // Restricts the memo to one of two fixed texts: the first five characters equal one
            // literal, or the memo contains the mall-order literal anywhere.
            strWhere.Append(" AND (left(b.memo,5) = '储值卡付款' OR b.memo LIKE '%微商城微订单%')");
            //根据实际需要动态添加查询条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Each optional filter is added only when its key exists and its trimmed value is
                // non-empty. GetParams applies the identical test; if the two ever differ, the
                // query references an undeclared variable.
                strWhere.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends a trailing % to these LIKE values, so they act as prefix
                // matches; mobile further down is an exact match.
                strWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Keeps payments whose own branch belongs to a branch class matching the given
                // prefix, checked through a correlated subquery on the branch table.
                strWhere.Append(" AND b.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=b.branch_no and branch_clsno like @branch_clsno)");
            }
            // Operator "1001" skips every access restriction below and sees all rows that pass the
            // other filters.
            if (currentOperId != "1001")
            {
                // The returned branch list is spliced directly into IN lists and equality
                // comparisons, so it is used as SQL text, not as a parameter.
                string selectBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only members whose sale_id equals the supplied sale_id are
                // shown. Single quotes are doubled, and a missing sale_id compares against an
                // empty string.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhere.AppendFormat(" and( a.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''"));
                }
                else
                {
                    //会员权限控制管理
                    string curCardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, a non-empty card-type list takes
                    // precedence. Otherwise members are limited by the first four characters of
                    // their branch. An empty branch list adds 1=2, which returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {//区域登录
                        if (!string.IsNullOrEmpty(curCardTypes))
                        {
                            strWhere.Append(" and a.card_type in (" + curCardTypes + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(selectBranchStr))
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + selectBranchStr + ")");
                            else
                                strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {//总部系统才会判断区域登录的情况
                        if (!string.IsNullOrEmpty(curCardTypes))
                        {
                            strWhere.Append(" and a.card_type in (" + curCardTypes + ") ");
                        }
                        else
                        {
                            // For trade type "1", members must come from branches headed by, or
                            // equal to, the granted branch. When IsVipOnly is "0", members of
                            // branches with isviponly '0' are allowed too. The IsVipOnly key must
                            // be present, or the dictionary indexer throws.
                            if (currentBranchTradeType == "1")//直营中心
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    strWhere.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + selectBranchStr + " or (trade_type = '1' and branch_no =" + selectBranchStr + ") ) )");
                                }
                                else
                                {
                                    strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + selectBranchStr + " or (trade_type = '1' and branch_no =" + selectBranchStr + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" limits members to branches
                                // flagged isviponly '0'. Any other value requires isviponly '1'
                                // and a member branch in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//总部会员
                                {
                                    strWhere.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    strWhere.Append(" AND bd.isviponly='1'");
                                    strWhere.Append(" AND a.branch_no IN(" + selectBranchStr + ")");
                                }

                            }
                        }                     
                    }

                }
                // This second restriction applies to the payment's branch, not the member's. It
                // runs when the branch is not "0000" or area login is on, and the setting
                // vip_otherbranch_qty is "0" or IsVipOnly is "1". Because of short-circuiting,
                // IsVipOnly is read only when the setting is not "0".
                if (currentBranchNo != "0000" || isAreaLogin)
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (string.IsNullOrEmpty(selectBranchStr))
                        {
                            strWhere.Append(" AND 1=2");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")//直营中心
                            {
                                strWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + selectBranchStr + " or (trade_type = '1' and branch_no =" + selectBranchStr + ") )");
                            }
                            else
                            {
                            strWhere.Append(" AND left(b.branch_no,4) IN(" + selectBranchStr + ")");

                            }

                        }
                    }
                }
            }
            // The 1=1 lets every appended fragment start with AND. Since strWhere is never empty
            // here, the WHERE clause is always produced.
            string whereStr = strWhere.Length > 0 ? string.Format(" WHERE 1=1  {0}", strWhere.ToString()) : "";
            string sqlString = string.Format(selectSql, whereStr);

            return sqlString;
        }


        /// <summary>
        /// 合计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals expression applied by the base class over the grouped rows, summing the
            // per-group signed amounts.
            return "SUM(sale_amount) AS sale_amount,SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// 参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Produces one parameter for each placeholder that GetSqlString wrote, using the same
            // key and non-empty tests.
            List<SqlParameter> listParams = new List<SqlParameter>();
            //根据实际需要动态添加查询条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, a far-past default is used, so the lower bound
                // does not filter.
                DateTime? v = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (v.HasValue)
                    date = v.Value;
                listParams.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? v = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (v.HasValue)
                {
                    // An end date of today or later, with a time supplied, uses that exact time as
                    // the bound. Any other end date is stretched to 23:59:59 of that day, so the
                    // whole day is included. A null conversion keeps the far-future default.
                    if (DateTime.Compare(v.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        date = time.Value;
                    }
                    else
                    {
                        date = v.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParams.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Declared as varchar(20); the appended % counts toward that length.
                var sql = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                sql.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                listParams.Add(sql);
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                var sql = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                sql.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                listParams.Add(sql);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter sql = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                sql.Value = conditions["mobile"].ToObject<string>().Trim();
                listParams.Add(sql);
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return listParams;

        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Newest payments first when the caller gives no sort.
            return "oper_date desc";
        }

        /// <summary>
        /// Writes one audit row for an export, but only if open_sysfile_log is enabled. The insert
        /// runs in its own transaction. On any exception, err receives the exception text and the
        /// transaction is rolled back; on success, err is left unchanged.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            ISysSettingService s = new SysSettingService();
            bool isInsertLog = s.ShowSysVarId("open_sysfile_log");
            if (!isInsertLog)
                return;
                string bz = string.Format("用户{0}，登录机构{1}在储值查询-消费明细进行了导出操作",
                            OperId, LoginBranchNo);

                // Always empty, so modify_values is stored as an empty string.
                string oldValue = "";

                string table = "t_rm_vip_info";

                var stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
                stringBuilder.AppendFormat(@") values (");
                stringBuilder.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
                stringBuilder.AppendFormat(@") ");
                var tran = Repository.Database.BeginTransaction();
                try
                {
                    Repository.Database.ExecuteSqlCommand(stringBuilder.ToString(),
                        new SqlParameter("@oper_date", DateTime.Now),
                        new SqlParameter("@oper_id", OperId ?? ""),
                        new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                        new SqlParameter("@trans_no", "储值查询-导出"),
                        new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                        new SqlParameter("@description", bz),
                        new SqlParameter("@memo", "后台数据库日志"),
                        new SqlParameter("@modify_type", "U"),
                        new SqlParameter("@modify_values", GetSubString(oldValue, 30)),
                        new SqlParameter("@table_name", table));
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    tran.Rollback();
                }
        }

        /// <summary>
        /// Measures width by counting each CJK unified ideograph as 2 and every other character as
        /// 1. Characters are kept while the running total stays within length; at the first
        /// overflow it returns the kept prefix plus "..". For example, length 3 and "ab中d" give
        /// "ab..". str must not be null.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string source = str;
            int len = 0;
            int index = 0;
            for (int i = 0; i < source.Length; i++)
            {
                if (Regex.IsMatch(source.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    //如果为中文计数加2
                    len += 2;
                }
                else
                {
                    //否则加1
                    len++;
                }
                if (len <= length)
                {
                    index++;
                }
                if (len > length)
                {
                    return source.Substring(0, index) + "..";
                }
            }
            return source;
        }

    }


    /// <summary>
    /// One grouped payment row; property names match the SQL column aliases so results map by name,
    /// while com_no and card_type from the query have no property here.
    /// </summary>
    public class RptSaveComsumSaleDetailDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string flow_no { get; set; }
        public decimal? pay_amount { get; set; }
        public decimal? sale_amount { get; set; }
        public string type_name { get; set; }

        public string card_id { get; set; }
        public string fakabranch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? remain_amt { get; set; }
        public string memo { get; set; }
    }
   
}
