/*
 * Produces the net stored-value spending report, one row per card. GetSqlString fills a grouped
 * SELECT over card master, stored-value transaction and branch rows. It adds filter placeholders
 * and permission clauses for the logged-in operator to the WHERE clause. GetParams supplies the
 * placeholder values from the same condition keys, while GetSumSqlString and GetDefaultSort give
 * the total expression and the default order over the query's column aliases. NoPrintExport reads
 * a system setting, and InsertLog writes an export audit row when file logging is on, trimming its
 * memo through GetSubString.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// [储值查询-付款情况]
    /// </summary>
    public class RptSaveComsumPaySumAppService : BaseReportAppService<RptSaveComsumPaySumDTO>
    {
        /// <summary>
        /// Creates the VipSettingService that GetSqlString asks for the card types an operator may
        /// see; no other member uses it.
        /// </summary>
        public RptSaveComsumPaySumAppService() : base()
        {
            this._sysVipSet = new VipSettingService();
        }

        IVipSettingService _sysVipSet;

        /// <summary>
        /// Returns SQL text with @-placeholders, not values. Every fragment starts with AND and is
        /// collected in strWhere, then joined after WHERE 1=1 into the {0} slot of the template.
        /// Filter keys that are missing or blank after trimming add nothing. The permission part
        /// reads IsVipOnly through the dictionary indexer without a ContainsKey test, so callers
        /// reaching those paths must supply it or a KeyNotFoundException is thrown.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions
                                            , string currentOperId
                                            , string currentBranchNo
                                            , string currentBranchTradeType
                                            , bool isAreaLogin
                                            , string currentAreaNo)
        {
            #region
            // cons_amt nets each card's rows: a 储值卡消费 row adds its consum_amt, any other row
            // subtracts it, and ISNULL counts a null amount as 0. Since the WHERE keeps only
            // consumption and refund rows, consumptions of 100 and 40 plus a refund of 30 give
            // 110. Grouping on the card columns and a.branch_no yields one row per card record,
            // and fakabranch_no is the name looked up for the first four characters of the card's
            // own branch.
            string strSql_f = @"
 SELECT  a.card_id ,
        a.card_no ,
        a.vip_name ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        SUM(CASE b.oper_des
              WHEN '储值卡消费' THEN ISNULL(b.consum_amt, 0)
              ELSE -1 * ISNULL(b.consum_amt, 0)
            END) AS cons_amt,
     dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no 
FROM    t_rm_vip_info a ,
        t_rm_vip_savelist b,
		t_bd_branch_info bd 
{0}
GROUP BY a.card_id ,
        a.card_no ,
        a.card_type ,
        a.vip_name,
        a.branch_no

";
            #endregion

            #region 拼接where条件
            StringBuilder strWhere = new StringBuilder();


            // These fragments are the join conditions for the comma-separated FROM list; without
            // the first two, every card row would pair with every transaction and branch row. They
            // also make bd the card's issuing branch, not the branch of the transaction.
            strWhere.Append(" AND a.card_id = b.card_id");
            strWhere.Append(" AND a.branch_no = bd.branch_no");
            strWhere.Append(" AND ( b.oper_des = '储值卡消费' OR b.oper_des = '储值卡金额返还')");


            // Date bounds apply to the transaction's ope_date; GetParams turns them into a begin
            // time and an end-of-day time, so both ends are inclusive.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty((conditions["beginDate"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty((conditions["endDate"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id")
               && !string.IsNullOrEmpty((conditions["card_id"]).ToObject<string>().Trim())
              )
            {
                // card_id, card_no, card_type, oper_id, branch_no and fakabranch_no use LIKE;
                // GetParams appends % to all of them except card_type, so those act as prefix
                // matches, e.g. card_no 88 matches 8801.
                strWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty((conditions["card_no"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type")
                && !string.IsNullOrEmpty((conditions["card_type"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id")
                && !string.IsNullOrEmpty((conditions["oper_id"]).ToObject<string>().Trim())
                )
            {
                strWhere.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty((conditions["branch_no"]).ToObject<string>().Trim())
                )
            {
                // branch_no filters the branch where transaction b happened, while fakabranch_no
                // below filters the card's own branch a.
                strWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no")
                && !string.IsNullOrEmpty((conditions["fakabranch_no"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            //添加手机号搜索条件 产品要求只需要等过滤条件
            if (conditions.ContainsKey("mobile")
                && !string.IsNullOrEmpty((conditions["mobile"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND a.mobile = @mobile");
            }
            //强制加载所属门店编码
            if (conditions.ContainsKey("branch_clsno")
                 && !string.IsNullOrEmpty((conditions["branch_clsno"]).ToObject<string>().Trim())
               )
            {
                // Correlated subquery: a transaction stays only if its own branch has a
                // branch_clsno starting with the given prefix, so this works as an existence test
                // on that one branch.
                strWhere.Append(" AND b.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=b.branch_no and branch_clsno like @branch_clsno)");
            }
            // Operator 1001 gets none of the permission clauses below. For everyone else,
            // grantBranchNo and grantBranchType are spliced into the SQL text as returned, so they
            // must already be valid SQL values or comma lists.
            if (currentOperId != "1001")
            {
                //获取权限机构
                string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, the card-type and issuing-branch rules are replaced by a
                // match on the card's sale_id; the transaction-branch rule further down still
                // applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhere.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty grantBranchType takes precedence over the branch rules for both
                    // area and store logins, limiting cards to the listed types.
                    string grantBranchType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 with an area login is the area case. Branch 0000 without an area
                    // login enters neither branch here nor the later transaction-branch block, so
                    // it gets no permission clause at all.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {//地区用户登录
                        // Area case without a type list: cards are kept by the first four
                        // characters of their issuing branch. An empty grant list adds 1=2, which
                        // returns no rows.
                        if (!string.IsNullOrEmpty(grantBranchType))
                        {
                            strWhere.Append(" and a.card_type in (" + grantBranchType + ") ");
                        }
                        else
                        {
                            //地区和门店登录的授权controller不一样，导致授权门店编码不一样的问题就处理
                            if (!string.IsNullOrEmpty(grantBranchNo))
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranchNo + ")");
                            else
                                strWhere.Append(" AND 1=2"); //没有权限访问
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {//门店用户登录
                        if (!string.IsNullOrEmpty(grantBranchType))
                        {
                            strWhere.Append(" and a.card_type in (" + grantBranchType + ") ");
                        }
                        else
                        {
                            // Trade type 1: a card counts when its issuing-branch prefix is either
                            // the granted branch itself with trade_type 1 or any branch whose
                            // branch_header is that branch. grantBranchNo follows '=' in these
                            // subqueries, so here it must be a single value, not a list.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly 0 widens the set with cards from any branch whose
                                // isviponly is 0; any other value keeps only the branch subquery.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                    strWhere.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                                }
                                else
                                {
                                    //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                    strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                }
                            }
                            else
                            {
                                // Other store types: IsVipOnly 0 keeps cards issued by any branch
                                // with isviponly 0. Otherwise a card must come from a granted
                                // branch that itself has isviponly 1, compared on the full branch
                                // number.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //统计全部
                                    strWhere.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {//统计当前机构所属类型
                                    strWhere.Append(" AND bd.isviponly='1'");
                                    strWhere.Append(" AND a.branch_no IN(" + grantBranchNo + ")");
                                }
                            }
                        }
                    }
                }

                //参数“会员是否允许跨门店发生积分交易”为否的时候 ，则只能查询本门店的。
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {


                    // This rule limits where the transaction happened, not where the card was
                    // issued. It runs when vip_otherbranch_qty is 0 or IsVipOnly is 1; because ||
                    // short-circuits, IsVipOnly is only read when the setting is not 0. An empty
                    // grant list again ends in 1=2.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                strWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranchNo + ")");
                            }
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // WHERE 1=1 gives the AND-led fragments a head. The join fragments are always present,
            // so the WHERE form is the one placed in {0}.
            string whereString = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string parameterizedSql = string.Format(strSql_f, whereString);
            #endregion


            return parameterizedSql;
        }

        /// <summary>
        /// An aggregate over the cons_amt alias of the report query, returned as a select-list
        /// fragment rather than a whole statement.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(cons_amt) AS cons_amt";
        }

        /// <summary>
        /// Tests each key the way GetSqlString does, so every placeholder written there gets a
        /// value here. time, when given, caps an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions
                                                        , DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty((conditions["beginDate"]).ToObject<string>().Trim())
               )
            {
                // A begin date that converts to null falls back to a fixed early default, while
                // text that is not a date makes ToObject throw.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    _beginDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty((conditions["endDate"]).ToObject<string>().Trim())
               )
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later uses the supplied time, so rows count up to
                    // that moment. An earlier day D becomes D 23:59:59 so the whole day is
                    // included, and without time today's date also becomes 23:59:59.
                    if (endDate.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", _endDate));
            }

            if (conditions.ContainsKey("card_id")
               && !string.IsNullOrEmpty((conditions["card_id"]).ToObject<string>().Trim())
              )
            {
                // Sent as VarChar 20: the trimmed input plus %, e.g. 8801 becomes 8801%;
                // characters past the 20th are cut by the parameter size.
                SqlParameter sqlParam = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                sqlParam.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                sqlParams.Add(sqlParam);
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty((conditions["card_no"]).ToObject<string>().Trim())
               )
            {
                SqlParameter sqlParam = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                sqlParam.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                sqlParams.Add(sqlParam);
            }
            if (conditions.ContainsKey("card_type")
                && !string.IsNullOrEmpty((conditions["card_type"]).ToObject<string>().Trim() + "%")
               )
            {
                // The emptiness test runs on the text with % already added, so any present
                // card_type key adds this parameter. The value is sent trimmed and without %.
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty((conditions["branch_no"]).ToObject<string>().Trim())
               )
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no")
                && !string.IsNullOrEmpty((conditions["fakabranch_no"]).ToObject<string>().Trim())
               )
            {
                sqlParams.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id")
                && !string.IsNullOrEmpty((conditions["oper_id"]).ToObject<string>().Trim())
               )
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            //添加手机号搜索条件 产品要求只需要等过滤条件
            if (conditions.ContainsKey("mobile")
                && !string.IsNullOrEmpty((conditions["mobile"]).ToObject<string>().Trim())
               )
            {
                SqlParameter sqlParam = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                sqlParam.Value = conditions["mobile"].ToObject<string>().Trim();
                sqlParams.Add(sqlParam);
            }
            //强制加入所属门店编码搜索条件
            if (conditions.ContainsKey("branch_clsno")
                 && !string.IsNullOrEmpty((conditions["branch_clsno"]).ToObject<string>().Trim())
               )
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is sent as text; when the key is missing, an empty string is sent, which
                // matches only cards whose sale_id is empty.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParams;
        }

        /// <summary>
        /// Largest net spend first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "cons_amt desc";
        }

        /// <summary>
        /// 导出XML是否不打印
        /// </summary>
        public string NoPrintExport
        {
            // Reads no_print_export through _sysSetSrv on every access, with 0 as the fallback,
            // and returns the raw setting text.
            get
            {
                return this._sysSetSrv.GetSystemValByVarId("no_print_export", "0", true);
            }
        }

        /// <summary>
        /// 记录会员导出本地操作日志
        /// </summary>
        /// <param name="OperId">操作员</param>
        /// <param name="LoginBranchNo">登录门店编码</param>
        /// <param name="err">返回错误</param>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // Logging is gated by open_sysfile_log, read through a newly created
            // SysSettingService; when it is off the method returns at once and err is left as
            // passed in.
            EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService sysSettingSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
            bool OpenFlieLog = sysSettingSrv.ShowSysVarId("open_sysfile_log");//获取是否开启系统文件日志

            if (!OpenFlieLog)//未开启系统文件日志
            {
                return;
            }
            else
            {
                // memo stays empty, so GetSubString returns it unchanged and modify_values is
                // stored as empty text; description carries the operator and login branch.
                string description = string.Format("用户{0}，登录机构{1}在储值查询-付款情况进行了导出操作", OperId, LoginBranchNo);//手动合拼操作描述
                string memo = "";
                string strtable_name = "t_rm_vip_info";

                StringBuilder stringBuilder = new StringBuilder();
                // All ten listed columns are filled from named parameters. A null OperId or
                // LoginBranchNo is stored as empty text, and computer_name is the host name in
                // upper case.
                stringBuilder.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
                stringBuilder.AppendFormat(") values (");
                stringBuilder.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
                stringBuilder.AppendFormat(") ");

                SqlParameter[] logParams = new SqlParameter[]
                {
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", OperId ?? ""),
                    new SqlParameter("@computer_name", System.Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "储值查询-导出"),
                    new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                    new SqlParameter("@description", description.ToString()),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(memo.ToString(), 30)),
                    new SqlParameter("@table_name", strtable_name)
                };

                // The insert runs in its own transaction on Repository.Database. Any exception is
                // written into err as text and the transaction is rolled back; nothing is
                // rethrown, so callers must check err to see a failure.
                DbContextTransaction tran = Repository.Database.BeginTransaction();
                try
                {
                    Repository.Database.ExecuteSqlCommand(stringBuilder.ToString(), logParams);
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    tran.Rollback();
                }
            }
        }

        /// <summary> 
        /// 获得指定长度字符串长度,汉字表示为两个英文字符长度
        /// </summary>
        /// <param name="str">输入字符串</param> 
        /// <param name="length">限定长度</param>
        /// <returns></returns> 
        private string GetSubString(string str, int length)
        {
            string text = str;
            int chLength = 0;  //输入字符的长度  
            int len = 0; //确保不将文字截半   
            for (int i = 0; i < text.Length; i++)
            {
                if (Regex.IsMatch(text.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {//汉字长度为2   
                    chLength += 2;
                }
                else
                {//英文长度为1   
                    chLength += 1;
                }
                //限定条件的字符长度  
                if (chLength <= length)
                {// 没有超过限定字符长度   
                    len++;
                }
                if (chLength > length)
                {//截取操作  
                    return text.Substring(0, len) + "..";
                }
            }
            return text;
        }
    }
}
