/*
 * Builds a report of per-sale commission results and lets callers transfer those results to stored
 * value or discard them. The report joins each result row with its branch, member, payment flow
 * and member type, and sums deduct_amt per sale. GetSqlString returns that query with a run of AND
 * clauses placed at its {0} marker. GetParams supplies the @-values for those clauses, keyed on
 * the same condition names, so a filter added to one method needs its partner in the other.
 * batchStored hands a pipe-joined list of flow numbers to a stored procedure. batchStop marks
 * unsettled rows as status "2" through the repository.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Linq.Expressions;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service typed to the detail DTO; it supplies the query, sum columns, default sort and
    /// parameters.
    /// </summary>
    public class RptVipFenxiaoTichengQueryExtTichengDetailAppService:BaseReportAppService<RptVipFenxiaoTichengQueryExtTichengDetailDTO>
    {
        /// <summary>
        /// Member-setting service, consulted only to get the card-type list that limits which
        /// members a non-head operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Builds its own VipSettingService rather than receiving one, so every instance has a
        /// working setting service from construction on.
        /// </summary>
        public RptVipFenxiaoTichengQueryExtTichengDetailAppService()
        {           
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Template with a single {0} marker that sits after the fixed WHERE conditions and
            // before GROUP BY, so each appended filter must begin with AND. The CASE turns
            // Fa_status and the row's age in days into a label. If FXConsumeAfterDay is 7 and a
            // row has a null status, it is labelled transferable at 10 days old and waiting at 3
            // days old. Status '1' is labelled transferred, '2' is labelled discarded, and any
            // other status gets an empty label. CONVERT style 120 cut to 10 characters gives a
            // yyyy-mm-dd consumption date.
            string sqlStr = @"
           select res.branch_no,bran.branch_name,vip.card_id,vip.card_no, vip.referrer_id,dbo.fn_get_vip_name(vip.referrer_id) referrer_name,
           vip.vip_name,tp.type_name as card_type,res.flow_no,CONVERT(nvarchar(10),pay.oper_date,120) as consumption_Date,pay.sale_amount as consumption_amt,
           isnull(SUM(res.deduct_amt),0) as deduct_amt,
          case when DATEDIFF (day,res.oper_date,GETDATE())>=CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')
          else 0 end ) and isnull(res.Fa_status,'0')='0'
          then '可转储值' when  DATEDIFF (day,res.oper_date,GETDATE())<CONVERT(int,(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')) and isnull(res.Fa_status,'0') ='0' then '等待'
          when res.Fa_status='1' then '已转储值' when res.Fa_status='2' then '已废弃' else '' end as fa_status,
          res.fa_date,res.fa_flow_no as save_flowno from t_vip_fa_plan_result res inner join t_bd_branch_info bran
         on res.branch_no=bran.branch_no inner join t_rm_vip_info vip on res.card_id=vip.card_id
         inner join t_rm_payflow pay on res.flow_no=pay.flow_no 
         inner join t_rm_vip_type tp on vip.card_type=tp.type_id
         where pay.sell_way='A' AND pay.flow_id=1 {0}
        group by res.branch_no,bran.branch_name,vip.card_id,vip.card_no,
        vip.vip_name,tp.type_name,res.flow_no,pay.oper_date,pay.sale_amount ,
        res.Fa_status,res.fa_date,res.fa_flow_no,res.oper_date,vip.referrer_id ";

            // Collects the AND clauses; if it stays empty, the template's fixed WHERE conditions
            // apply alone.
            StringBuilder filterStrBuilder = new StringBuilder();

            #region 设置查询条件

            // Each filter is added only when the key exists and its trimmed text is non-empty,
            // which is the same test GetParams uses, so every placeholder here gets a value there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND res.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND res.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE placeholders get their wildcards from GetParams. For example, a branch_no
                // of "01" becomes "01%", a prefix match.
                filterStrBuilder.Append(" AND res.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND vip.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND  vip.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND vip.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND res.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("saveno") && !string.IsNullOrEmpty(conditions["saveno"].ToObject<string>().Trim()))
            {
                filterStrBuilder.Append(" AND res.fa_flow_no LIKE @saveno");
            }
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                // Status "3" is not stored in Fa_status; it picks unsettled rows old enough to be
                // transferable, matching the CASE label in the template.
                if (conditions["status"].ToObject<string>().Trim() == "3")
                {
                    filterStrBuilder.Append(" AND isnull(res.Fa_status,'0')='0' ");
                    filterStrBuilder.Append(" AND DATEDIFF (day,res.oper_date,GETDATE())>=CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')else 0 end ) ");
                }
                else if (conditions["status"].ToObject<string>().Trim() == "0")
                {
                    // Status "0" picks unsettled rows still inside the waiting period, the
                    // opposite of the "3" age test.
                    filterStrBuilder.Append(" AND isnull(res.Fa_status,'0')='0' ");
                    filterStrBuilder.Append(" AND DATEDIFF (day,res.oper_date,GETDATE())<CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')else 0 end ) ");
                }
                else
                {
                    // Any other status is matched exactly against Fa_status, and the value "ALL"
                    // makes the OR true for every row.
                    filterStrBuilder.Append(" AND (res.Fa_status=@status or @status='ALL') ");
                }
            }

            // Operator "1001" skips every scope clause below and sees all branches.
            if (currentOperId != "1001") // 不是总部账号登陆显示该账号下的单据信息
            {
                // The grant string is spliced straight into SQL below, in IN lists and as an
                // equality operand, so it must already be valid SQL text.
                string grantBranchSqlStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //会员是按区域控制时，先进到该方法
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //厂商账号，如果会员不是销售员，则不能看其下属的会员数据
                    filterStrBuilder.AppendFormat(" and( vip.sale_id = '{0}' ) ", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString().Replace("'", "''") : "");
                }
                else
                {
                    // A non-empty result is spliced into an IN list, so it is treated as
                    // ready-made SQL list text.
                    string cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // With branch "0000" and an area login, visibility comes from the card-type
                    // list, or else from the first four characters of the member's branch.
                    if (currentBranchNo == "0000" && isAreaLogin) //区域总部账号登陆
                    {
                        //2014-09-02 添加区域账号对会员档案工号系列维护
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            filterStrBuilder.Append(" and vip.card_type in (" + cardType + ") ");
                        }
                        else
                        {

                            // An empty grant adds "1=2", which matches no row, so the report comes
                            // back empty instead of unrestricted.
                            if (!string.IsNullOrEmpty(grantBranchSqlStr))
                                filterStrBuilder.Append(" AND left(vip.branch_no,4) IN(" + grantBranchSqlStr + ")");
                            else
                                filterStrBuilder.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000") // 不是总部账号登陆显示该账号下的单据信息
                    {
                        //2014-09-02 添加区域账号对会员档案工号系列维护
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            filterStrBuilder.Append(" and vip.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            // From here on conditions["IsVipOnly"] is read without a key check, so
                            // callers must always send it or the indexer throws.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly "0" widens visibility to members of any branch with
                                // isviponly '0', plus the operator's own branch group.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    filterStrBuilder.Append(" AND ( left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where isviponly='0') or left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") ) )");
                                }
                                else
                                {
                                    filterStrBuilder.Append(" AND left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0") // 不是会员专柜  将主柜号和非会员专柜会员以及会员专柜的会员筛选出来
                                {
                                    filterStrBuilder.Append(" AND left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where isviponly='0')");
                                }
                                else // 会员专柜  将会员专柜的会员筛选出来
                                {
                                    // Both clauses must hold: the member's four-character branch
                                    // has isviponly '1' and the full member branch is in the grant
                                    // list.
                                    filterStrBuilder.Append(" AND left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where isviponly='1')");
                                    filterStrBuilder.Append(" AND vip.branch_no IN(" + grantBranchSqlStr + ")");
                                }
                            }
                        }
                    }
                }
                // A second layer that limits the result rows' own branch, applied on top of the
                // member filters above.
                if (currentBranchNo != "0000" || isAreaLogin)
                {
                    // The || short-circuits, so IsVipOnly is only read when the system value is
                    // not "0".
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" ||//查询时‘只显示该账号下录入的数据’参数打开，只显示该账号录入的数据,或者会员专柜可以查询非会员专柜
                        conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchSqlStr))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Trade type "1" widens the branch set to branches whose header is
                                // the grant value, plus that branch itself when it has trade type
                                // '1'.
                                filterStrBuilder.Append(" AND left(res.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") )");
                            }
                            else
                            {

                                filterStrBuilder.Append(" AND left(res.branch_no,4) IN(" + grantBranchSqlStr + ")");
                            }
                        }
                        else
                        {
                            // As above, no grant means no rows.
                            filterStrBuilder.Append(" AND 1=2");
                        }
                    }
                }
            }

            #endregion

            string filterStr = filterStrBuilder.ToString();
            // Places the joined clauses at the {0} marker; the sums and sort from the other
            // overrides refer to this query's column aliases.
            string sql = string.Format(sqlStr, filterStr);

            return sql;
        }

        /// <summary>
        /// Totals over the query's consumption_amt and deduct_amt aliases, so those alias names in
        /// the template must stay in step with it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consumption_amt) AS consumption_amt, SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by member card id unless another order is asked for.
            return "card_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlPara = new List<SqlParameter>();
            #region

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that JSON cannot read as a date still fails here, but a null token
                // leaves the fixed early floor in place.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    beginTime = date.Value;

                sqlPara.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // When the end day is today or later and a reference time is given, that time
                    // is the upper bound instead of the end of the day.
                    if (date.Value.Date >= DateTime.Now.Date && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Any other end day is pushed to 23:59:59 on that day, so rows from the
                        // whole day pass the <= test.
                        endTime = date.Value;
                        endTime = endTime.AddHours(23);
                        endTime = endTime.AddMinutes(59);
                        endTime = endTime.AddSeconds(59);
                    }
                }
                sqlPara.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // plan_no and saveno are wrapped on both sides, giving a contains match; the other
                // LIKE keys only get a trailing % for a prefix match.
                sqlPara.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                // Passed even for "0" and "3", where the SQL has no @status placeholder and the
                // parameter goes unread.
                sqlPara.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("saveno") && !string.IsNullOrEmpty(conditions["saveno"].ToObject<string>().Trim()))
            {
                sqlPara.Add(new SqlParameter("@saveno", "%" + conditions["saveno"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return sqlPara;
        }



        /// <summary>
        /// Returns true unless the procedure reports "0" or anything throws; messing always carries
        /// the procedure's message or the exception text.
        /// </summary>
        public bool batchStored(List<string> flow_nos, string operid,out string messing)
        {
            bool result = true;
            messing = "";
            try
            {
                 // Flow numbers are joined with "|", so ["A1","B2"] becomes "A1|B2". The procedure
                 // and fn_split_STR both split on that character.
                 string datastr = string.Join("|", flow_nos.ToArray());
                 SqlParameter[] pars = {
                new SqlParameter("@datastr",SqlDbType.NVarChar),
                new SqlParameter("@operid",SqlDbType.NVarChar),
                new SqlParameter("@retval",SqlDbType.NVarChar,50),
                new SqlParameter("@retmessing",SqlDbType.NVarChar,100)
             
                 };
                pars[0].Value = datastr;
                pars[1].Value = operid;
                pars[2].Direction = ParameterDirection.Output;
                pars[3].Direction = ParameterDirection.Output;

               
                // This query is not run here; it is the filter handed to the conversion calls and
                // picks the referrer card ids of the unsettled rows in the batch.
                string strSql = @"select referer_id as card_id from fn_split_STR('{0}', '|') T INNER JOIN
                    t_vip_fa_plan_result re on T.col = re.flow_no
                    where ISNULL(Fa_status, '0') = '0'
                    group by T.col, re.referer_id, branch_no";
                // Single quotes are doubled because the list is formatted into the SQL text, not
                // bound as a parameter.
                strSql = string.Format(strSql, datastr.Replace("'", "''"));
                // The paired call in the finally block runs even when the procedure throws, so the
                // second conversion always follows the first.
                EncryptionConvertBll.CovertNewToOldByFilter(strSql);

                try
                {
                    Repository.Database.ExecuteSqlCommand("exec pr_vip_fa_plan_Dumpvalue @datastr,@operid,@retval out,@retmessing out", pars);
                }
                finally
                {
                    EncryptionConvertBll.CovertOldToNewByFilter(strSql);
                }

                // Only a returned "0" counts as failure; any other value leaves result true.
                if (pars[2].Value.ToString() == "0")
                {
                    result = false;
                }
                messing = pars[3].Value.ToString();
            }
            catch (Exception e)
            {
                result = false;
                messing = e.Message;
            }

            return result;


        }


        /// <summary>
        /// Discards unsettled rows and reports success, adding a note when some flow numbers were
        /// already transferred or discarded.
        /// </summary>
        public bool batchStop(List<string> flow_nos, string operid,out string messing)
        {
            bool result = true;
            messing = "";
            string resMessing = "";
            try
            {
                //先检验是否存在不可废弃的
                chekbatchStop(flow_nos,out resMessing);

                // A stored null counts as unsettled, the same as "0", matching the isnull(...,'0')
                // used in the report SQL.
                var list = Repository.t_vip_fa_plan_result.Where(res=>(flow_nos.Contains(res.flow_no))&&(res.Fa_status.Equals("0")||res.Fa_status==null)).ToList();
                List<t_vip_fa_plan_result> recharges = new List<t_vip_fa_plan_result>();
                // Taken once so that every row discarded in this batch gets the same fa_date.
                DateTime date = DateTime.Now;              
                foreach (var p in list)
                {
                    p.fa_date = date;
                    p.Fa_status = "2";    
                    recharges.Add(p);

                }
                // The success message is set before saving; if Update or Save throws, the catch
                // replaces it with the exception text and returns false.
                messing = "废弃成功";
                if (!string.IsNullOrEmpty(resMessing))
                {
                    messing = "废弃成功但存在" + resMessing;
                }
                Repository.Update(recharges);
                Repository.Save();

            }
            catch (Exception e)
            {
                result = false;
                messing = e.Message;
            }

            return result;


        }

        /// <summary>
        /// 废弃前数据验证
        /// </summary>
        /// <param name="flow_nos"></param>
        /// <param name="messing"></param>
        /// <returns></returns>
        public bool chekbatchStop(List<string> flow_nos, out string messing)
        {
            bool result = true;
            messing = "";          
                // Finds the requested flow numbers already transferred ("1") or discarded ("2").
                // For example, two such rows give the message listing "A1,B2".
                var list = Repository.t_vip_fa_plan_result.Where(res => (flow_nos.Contains(res.flow_no)) && (res.Fa_status.Equals("1") || res.Fa_status.Equals("2"))).ToList();
            if (list.Count > 0)
            {
                messing ="存在不可废弃的单号:"+ string.Join(",", list.Select(p => p.flow_no));
                result = false;
                
            }
            return result;


        }

    }
}
