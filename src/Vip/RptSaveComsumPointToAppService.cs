/*
 * Lists stored-value transactions of oper_type 6, one row per matched account entry, each with the
 * acc_num of that entry. GetSqlString joins t_rm_vip_savelist to t_rm_vip_acclist by card and flow
 * number and left-joins card and branch master rows. It then adds filter placeholders and the
 * operator's permission clauses, and GetParams supplies the placeholder values under the same key
 * tests. GetSumSqlString totals acc_num and consum_amt, and GetDefaultSort orders by branch then
 * card. InsertLog writes an export audit row through GetSubString when file logging is enabled.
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
    public class RptSaveComsumPointToAppService : BaseReportAppService<RptSaveComsumPointToDTO>
    {
        /// <summary>
        /// Creates the VipSettingService that GetSqlString queries for grantBranchType; no other
        /// member uses it.
        /// </summary>
        public RptSaveComsumPointToAppService() : base()
        {
            this._sysVipSet = new VipSettingService();
        }

        IVipSettingService _sysVipSet;

        /// <summary>
        /// Built like RptSaveComsumPaySumAppService's query: AND-led fragments joined after WHERE
        /// 1=1 into {0}, with blank or missing keys skipped. IsVipOnly is read without a
        /// ContainsKey test on the permission paths. Card columns come from c and transaction
        /// columns from a.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions
                                            , string currentOperId
                                            , string currentBranchNo
                                            , string currentBranchTradeType
                                            , bool isAreaLogin
                                            , string currentAreaNo)
        {
            #region
            // Rows are not grouped; each savelist row appears once per acclist row sharing its
            // card_id and flow_no, and is dropped when there is none. c and bd are LEFT JOINs on
            // the card and its own branch, so a transaction without a card record keeps null card
            // columns, but any clause on c or bd removes it, because comparisons with NULL are not
            // true.
            string strSql_f = @"
SELECT  a.branch_no ,
        dbo.fn_get_branch_name(a.branch_no) branch_name ,
        c.card_type ,
        a.card_id ,
        a.card_no ,
        c.vip_name ,
        a.flow_no ,
        b.acc_num ,
        a.consum_amt ,
        a.oper_des,
        a.ope_date as oper_date,
dbo.fn_get_branch_name(LEFT(c.branch_no, 4)) AS fakabranch_no 
FROM    t_rm_vip_savelist a
        INNER JOIN t_rm_vip_acclist b ON b.card_id = a.card_id AND a.flow_no = b.flow_no
        LEFT JOIN t_rm_vip_info c ON c.card_id = a.card_id
		left join t_bd_branch_info as bd on bd.branch_no = c.branch_no 
		
{0}";
            #endregion

            #region 拼接where条件
            StringBuilder strWhere = new StringBuilder();
            // The fixed oper_type fragment keeps strWhere non-empty, so the WHERE form is always
            // used.
            strWhere.Append(" AND a.oper_type ='6'");

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty((conditions["beginDate"]).ToObject<string>().Trim())
               )
            {
                // Date bounds apply to the savelist row's ope_date and are inclusive at both ends
                // once GetParams has turned them into times.
                strWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty((conditions["endDate"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id")
               && !string.IsNullOrEmpty((conditions["card_id"]).ToObject<string>().Trim())
              )
            {
                // card_id and card_no match the transaction row a, while card_type, mobile and
                // fakabranch_no match the card record c. All LIKE values here get a trailing % in
                // GetParams, so they are prefix matches.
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
                strWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty((conditions["branch_no"]).ToObject<string>().Trim())
               )
            {
                // branch_no is where the transaction happened; fakabranch_no below is the card's
                // own branch.
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("fakabranch_no")
                && !string.IsNullOrEmpty((conditions["fakabranch_no"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND c.branch_no LIKE @fakabranch_no");
            }
            //添加手机号搜索条件 产品要求只需要等过滤条件
            if (conditions.ContainsKey("mobile")
                && !string.IsNullOrEmpty((conditions["mobile"]).ToObject<string>().Trim())
               )
            {
                strWhere.Append(" AND c.mobile = @mobile");
            }
            //强制加载所属门店编码
            if (conditions.ContainsKey("branch_clsno")
                 && !string.IsNullOrEmpty((conditions["branch_clsno"]).ToObject<string>().Trim())
               )
            {
                // Correlated subquery: the transaction's own branch must have a branch_clsno
                // starting with the given prefix.
                strWhere.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            // Operator 1001 skips every permission clause. For others, grantBranchNo and
            // grantBranchType are pasted into the SQL text, so they must already be valid SQL
            // values or lists.
            if (currentOperId != "1001")
            {
                //获取权限机构
                string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // sale_flag swaps the card-type and issuing-branch rules for a match on c.sale_id;
                // the transaction-branch rule below still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    strWhere.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    string grantBranchType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 with an area login is the area case. Branch 0000 without one
                    // matches neither this branch nor the later block, so no permission clause is
                    // added.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {//地区用户登录
                        if (!string.IsNullOrEmpty(grantBranchType))
                        {
                            strWhere.Append(" and c.card_type in (" + grantBranchType + ") ");
                        }
                        else
                        {
                            //地区和门店登录的授权controller不一样，导致授权门店编码不一样的问题就处理
                            if (!string.IsNullOrEmpty(grantBranchNo))
                                strWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranchNo + ")");
                            else
                                strWhere.Append(" AND 1=2"); //没有权限访问
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {//门店用户登录
                        // A non-empty grantBranchType is used as is inside IN(...) and takes
                        // precedence over the branch rules.
                        if (!string.IsNullOrEmpty(grantBranchType))
                        {
                            strWhere.Append(" and c.card_type in (" + grantBranchType + ") ");
                        }
                        else
                        {
                            // Trade type 1: the card's branch prefix must be the granted branch
                            // with trade_type 1 or a branch headed by it. grantBranchNo follows
                            // '=', so it must be one value here.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is required on this path; 0 also admits cards whose
                                // branch has isviponly 0.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                    strWhere.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                                }
                                else
                                {
                                    //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                    strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                }
                            }
                            else
                            {
                                // bd is the card's branch here, so isviponly is checked on where
                                // the card was issued. IsVipOnly 1 also requires that branch to be
                                // in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //统计全部
                                    strWhere.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {//统计当前机构所属类型
                                    strWhere.Append(" AND bd.isviponly='1'");
                                    strWhere.Append(" AND c.branch_no IN(" + grantBranchNo + ")");
                                }
                            }
                        }
                    }
                }

                //参数“会员是否允许跨门店发生积分交易”为否的时候 ，则只能查询本门店的。
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {


                    // Restricts the transaction branch a.branch_no by its first four characters.
                    // It runs when vip_otherbranch_qty is 0 or IsVipOnly is 1, with IsVipOnly read
                    // only when the setting is not 0. An empty grant list gives 1=2 and no rows.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                //如果是门店代配中心需要加入代配中心，以及其下属分店自己发生的积分且是独立核算的
                                strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranchNo + ")");
                            }
                        }
                        else
                        {
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The template has no GROUP BY, so the assembled WHERE closes the statement.
            string whereString = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string parameterizedSql = string.Format(strSql_f, whereString);
            #endregion


            return parameterizedSql;
        }

        /// <summary>
        /// Totals both amount columns of the listed rows; a row repeated by the acclist join is
        /// counted each time it appears.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(acc_num) AS acc_num,SUM(consum_amt) AS consum_amt";
        }

        /// <summary>
        /// Each key is tested as in GetSqlString, so every placeholder written there receives a
        /// value; time caps an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions
                                                        , DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty((conditions["beginDate"]).ToObject<string>().Trim())
               )
            {
                // A null conversion falls back to a fixed early default; non-date text makes
                // ToObject throw.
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
                    // An end date of today or later uses time when given. An earlier day D becomes
                    // D 23:59:59, e.g. so that all of D's transactions are included.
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
                // VarChar 20: the trimmed input plus %, with characters beyond the 20th cut by the
                // parameter size.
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
                && !string.IsNullOrEmpty((conditions["card_type"]).ToObject<string>().Trim())
               )
            {
                // Unlike RptSaveComsumPaySumAppService, card_type gets a trailing % here, so
                // c.card_type is matched by prefix.
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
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
            //添加手机号搜索条件 产品要求只需要等过滤条件
            if (conditions.ContainsKey("mobile")
                && !string.IsNullOrEmpty((conditions["mobile"]).ToObject<string>().Trim())
               )
            {
                // Sent without a wildcard for the equality clause on c.mobile.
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
                // A missing sale_id key sends an empty string.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParams;
        }

        /// <summary>
        /// Orders the ungrouped rows by transaction branch, then card.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,card_id";
        }

        /// <summary>
        /// 记录会员导出本地操作日志
        /// </summary>
        /// <param name="OperId">操作员</param>
        /// <param name="LoginBranchNo">登录门店编码</param>
        /// <param name="err">返回错误</param>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // open_sysfile_log off means an immediate return with err untouched.
            EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService sysSettingSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
            bool OpenFlieLog = sysSettingSrv.ShowSysVarId("open_sysfile_log");//获取是否开启系统文件日志

            if (!OpenFlieLog)//未开启系统文件日志
            {
                return;
            }
            else
            {
                // Names this report's export in the description; memo stays empty, so
                // modify_values is stored empty.
                string description = string.Format("用户{0}，登录机构{1}在储值查询-积分转储值进行了导出操作", OperId, LoginBranchNo);//手动合拼操作描述
                string memo = "";
                string strtable_name = "t_rm_vip_info";

                StringBuilder stringBuilder = new StringBuilder();
                // Parameters fill the ten listed columns by name. Null operator or branch values
                // become empty text.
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

                // Runs in its own transaction. A failure is written to err as text and rolled back
                // without rethrowing, so callers must read err.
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
