/*
 * Lists, saves, deletes and checks coupon-use marketing plans: a master row in
 * t_vip_ls_plan_master plus three child lists (branches, statistics certs and send certs) that are
 * linked to it by plan_no. For listing, GetSqlString builds the SQL text and GetParams supplies
 * the matching parameters from the same conditions dictionary. Insert and Modify share one flow:
 * convert the DTO, stamp the fields, validate, then write the children and the master inside one
 * transaction. Delete and the approve and stop helpers read the stored approve_flag, where "0" or
 * null means draft, "1" approved and "2" stopped. QueryCouponTypes pages gift-cert types and can
 * apply the same sendability rules that ValidateSendCerts enforces.
 */
#region 1.0 命名空间引用

using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

#endregion 1.0 命名空间引用

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 券使用营销方案
    /// </summary>
    public partial class LsPlanAppService
    {
        #region 2.0 字段成员


        #endregion 2.0 字段成员

        #region 3.0 构造函数

        /// <summary>
        /// default constructor
        /// </summary>
        public LsPlanAppService()
        {
            // BeforeInsert relies on this sheet-number service to generate each new plan_no, so
            // every instance must have one before Insert is called.
            _sheetNoSrv = new SheetNoService();
        }

        #endregion 3.0 构造函数

        #region 5.0 虚方法/抽象方法/钩子方法

        /// 5.1 获取查询字符串
        /// <summary>
        /// 获取查询字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder receives the AND clauses built below, and "where (1=1)" lets
            // each of them start with AND. A stored approve_flag of null or '0' shows as '0' and
            // anything else as '1'; stop_flag is '1' only for '2'. A stopped plan therefore lists
            // with approve_flag '1' and stop_flag '1'.
            string sql = @" select 
								a.plan_no, a.plan_name, a.plan_memo, a.begin_date, a.end_date, 
								a.vip_type, dbo.fn_get_card_type_name(a.vip_type) as vip_type_name,  
								a.usedcert_num, 
								approve_flag = (case when a.approve_flag is null or a.approve_flag = '0' then '0' else '1' end), 
								stop_flag = (case when a.approve_flag = '2' then '1' else '0' end), 
								a.branch_flag,
								a.oper_date, a.oper_man, dbo.fn_get_oper_name(a.oper_man) as oper_man_name, 
								a.confirm_date, a.confirm_man, dbo.fn_get_oper_name(a.confirm_man) as confirm_man_name, 
								a.stop_date, a.stop_man, dbo.fn_get_oper_name(a.stop_man) as stop_man_name   
							from t_vip_ls_plan_master as a 
							where (1=1) 
								{0} ";

            // Each clause added here names a parameter that GetParams adds under the same key
            // test. Adding a placeholder without its parameter, or the other way round, makes the
            // query fail when it runs.
            StringBuilder contiditonBuilder = new StringBuilder();

            // A condition counts only when its key is present and its value is not blank after
            // trimming. GetParams repeats this exact test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                contiditonBuilder.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                contiditonBuilder.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing '%' to the value, so this is a prefix match on
                // plan_no.
                contiditonBuilder.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                // The value gets '%' on both sides, so this is a substring match on plan_name.
                contiditonBuilder.Append(" AND a.plan_name LIKE @plan_name");
            }
            if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
            {
                // No wildcards are added to this value, so LIKE matches the exact operator code
                // unless the input itself contains LIKE wildcards.
                contiditonBuilder.Append(" AND a.oper_man LIKE @oper_man");
            }
            if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
            {
                // A value of "all" becomes '%' in GetParams. It matches every non-null
                // approve_flag, but rows whose flag is NULL are still excluded.
                contiditonBuilder.Append(" AND a.approve_flag LIKE @approve_flag");
            }

            // The branch restriction below is skipped entirely for operator id "1001", so that
            // operator sees every plan.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            if (currentOperId != "1001")
            {
                // For branch "0000" with an area login, plans are limited to the granted branches.
                // They are matched by the first four characters of branch_flag, which BeforeInsert
                // sets to the creating branch. An empty grant list adds no filter, and "0000"
                // without an area login also gets no filter.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is spliced directly into the SQL text, so it must already be
                        // in the form of a valid IN list.
                        contiditonBuilder.Append(" AND left(a.branch_flag,4) IN(" + grantBranch + ")");
                    }
                }
                else
                {
                    // For any other branch, an empty grant list hides everything. A header branch
                    // sees the branches whose branch_header equals grantBranch, plus the branch
                    // with trade_type '1' whose number is grantBranch. That comparison uses '=',
                    // so grantBranch must be a single value in this path.
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            //横向授权门店
                            if (IsBranchHeader(currentBranchNo))
                                contiditonBuilder.Append(" AND left(a.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            else
                                contiditonBuilder.Append(" AND left(a.branch_flag,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            // Adding "AND 1=2" makes the result empty but keeps the query valid.
                            contiditonBuilder.Append(" AND 1=2");
                        }
                    }
                }
            }

            string durationSource = contiditonBuilder.ToString();


            // The conditions are inserted as a format argument, so any braces they contain do not
            // disturb string.Format.
            string querySource = string.Format(sql, durationSource);

            return querySource;
        }


        /// 5.3 获取Sql参数
        /// <summary>
        /// 获取Sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time = null)
        {
            // Parameters are added only under the same key tests that GetSqlString used to add
            // placeholders.
            List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();

            DateTime? tempBeginDate;
            DateTime tempBD;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text parses to null, the bound falls back to midnight of 1900-01-01. That
                // leaves the lower bound in effect but open.
                tempBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                tempBD = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempBeginDate.HasValue) tempBD = tempBeginDate.Value;
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", tempBD));
            }

            DateTime tempED;
            DateTime? tempEndDate;
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempEndDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is 9999-01-01, which leaves the range open at the top.
                tempED = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempEndDate.HasValue)
                {
                    // If the end date is today or later and the caller passed a time, that exact
                    // moment becomes the upper bound. Otherwise the bound is 23:59:59 of the given
                    // day, so a date sent at midnight still includes every row from that day.
                    if (DateTime.Compare(tempEndDate.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
                    {
                        tempED = time.Value;
                    }
                    else
                    {
                        tempED = tempEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", tempED));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing '%' for a prefix match; for example, "LS01"
                // becomes "LS01%".
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                // The char '%' joined with a string gives a string, so "abc" becomes "%abc%".
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@plan_name", '%' + conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
            {
                // The value is bound unchanged, matching the LIKE in GetSqlString as an exact
                // comparison.
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@oper_man", conditions["oper_man"].ToObject<string>().Trim()));
            }
            string approveFlag = "";
            if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
            {
                approveFlag = conditions["approve_flag"].ToObject<string>().Trim();
                // "all" is turned into the LIKE wildcard, so the filter then accepts any non-null
                // flag.
                if (approveFlag == "all")
                {
                    approveFlag = "%";
                }
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@approve_flag", approveFlag));
            }

            return sqlParams;
        }


        /// 5.5 插入处理
        /// <summary>
        /// 插入处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipLsPlanMasterDTO Insert(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            // On success this is replaced by the converted entity, and on validation failure null
            // is returned instead.
            VipLsPlanMasterDTO result = new VipLsPlanMasterDTO();
            try
            {
                // The master and its three child lists are converted from the same DTO.
                // BeforeInsert later iterates all three lists, so the converters must return
                // non-null lists.
                var entity = CreateDtoToEntity(master);

                // 增加营销方案（门店列表，统计，发售明细）的插入
                List<t_vip_ls_plan_branch> branchs = CreateDtoToEntityBranchs(master);
                List<t_vip_ls_statistics_cert> statistics_certs = CreateDtoToEntityStatistics(master);
                List<t_vip_ls_send_cert> send_Certs = CreateDtoToEntitySend(master);

                // Validation runs inside the transaction. A failure rolls back, leaves the message
                // in error and returns null.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert must run before validation, because ValidateEntity rejects an
                    // empty plan_no and BeforeInsert is what generates it. It also copies that
                    // plan_no onto every child row.
                    BeforeInsert(entity, branchs, statistics_certs, send_Certs, currentOperId, currentBranchNo);
                    if (!ValidateBeforeInsert(entity, branchs, statistics_certs, send_Certs, currentBranchNo, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    // 插入门店列表，统计，发售明细
                    if (branchs != null && branchs.Count > 0)
                        branchs.ForEach(v => { Repository.t_vip_ls_plan_branch.Add(v); Repository.Save(); });

                    // Each child row is saved on its own, but all of them stay inside the open
                    // transaction until Commit.
                    if (statistics_certs != null && statistics_certs.Count > 0)
                        statistics_certs.ForEach(v => { Repository.t_vip_ls_statistics_cert.Add(v); Repository.Save(); });

                    if (send_Certs != null && send_Certs.Count > 0)
                        send_Certs.ForEach(v => { Repository.t_vip_ls_send_cert.Add(v); Repository.Save(); });

                    // The master is added after its children. It is committed together with them,
                    // so a failure before Commit keeps none of them.
                    Repository.Add(entity);
                    Repository.Save();
                    trans.Commit();
                }

                // The converted result carries the values BeforeInsert stamped: the generated
                // plan_no, oper_date, oper_man, approve_flag "0" and branch_flag.
                result = ConvertEntityToDto(entity);

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions other than validation failures reach the caller rather than being
                // reported through error. The transaction is then disposed without a commit.
                throw ex;
            }
        }


        /// 5.5.1 dto转entity
        /// <summary>
        /// dto转entity
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public t_vip_ls_plan_master CreateDtoToEntity(VipLsPlanMasterDTO dto)
        {
            var entity = new t_vip_ls_plan_master();
            // Only master columns are copied; the child lists come from their own converters. On
            // insert, BeforeInsert then overwrites the audit and status fields, and on modify only
            // the columns listed in Modify are written.
            entity = new t_vip_ls_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                vip_type = dto.vip_type,
                usedcert_num = dto.usedcert_num,
                approve_flag = dto.approve_flag,
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,
                confirm_date = dto.confirm_date,
                confirm_man = dto.confirm_man,
                stop_date = dto.stop_date,
                stop_man = dto.stop_man,
                branch_flag = dto.branch_flag
            };
            return entity;
        }

        /// 5.5.2 插入前的预处理
        /// <summary>
        /// 插入前的预处理
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        protected void BeforeInsert(t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentOperId, string currentBranchNo)
        {
            // These values replace whatever the DTO supplied. The plan is created as a draft
            // (approve_flag "0"), and its number comes from the sheet-number service with prefix
            // "LS" for the current branch.
            master.oper_date = DateTime.Now;
            master.oper_man = currentOperId;
            master.approve_flag = "0";
            master.plan_no = _sheetNoSrv.GetSheetNo("LS", currentBranchNo);
            master.branch_flag = currentBranchNo;  // 更新branch_flag字段

            // 门店列表，统计，发售明细的方案号
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// 5.5.3 插入前的数据验证
        /// <summary>
        /// 插入前的数据验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected bool ValidateBeforeInsert(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            // Insert adds no checks of its own beyond the ones shared with Modify.
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }

        /// 5.5.4 验证实体是否合格
        /// <summary>
        /// 验证实体是否合格
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateEntity(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {


            // 基本数据空检查
            if (string.IsNullOrEmpty(entity.plan_no))
            {
                // The checks run in a fixed order, and the first failure sets error from the
                // Message.ArgNull format with the field name and returns false.
                error = string.Format(Message.ArgNull, "plan_no");
                return false;
            }

            if (string.IsNullOrEmpty(entity.plan_name))
            {
                error = string.Format(Message.ArgNull, "plan_name");
                return false;
            }

            if (!entity.begin_date.HasValue || !entity.begin_date.HasValue)
            {
                error = string.Format(Message.ArgNull, "begin_date");
                return false;
            }

            if (!entity.end_date.HasValue || !entity.end_date.HasValue)
            {
                error = string.Format(Message.ArgNull, "end_date");
                return false;
            }

            if (string.IsNullOrEmpty(entity.vip_type))
            {
                error = string.Format(Message.ArgNull, "vip_type");
                return false;
            }
            else
            {
                // The value "ALL" skips the lookup. Any other vip_type must match a type_id in
                // t_rm_vip_type.
                if (entity.vip_type != "ALL")
                {
                    var typeQuery = Repository.t_rm_vip_type.Where(v => v.type_id == entity.vip_type);
                    if (!typeQuery.Any())
                    {
                        error = string.Format("会员等级【{0}】无效，请检查输入的数据！", entity.vip_type);
                        return false;
                    }
                }
            }


            // usedcert_num must be present and greater than zero, so 0 is rejected the same way as
            // a missing value.
            if (!entity.usedcert_num.HasValue ||
                entity.usedcert_num <= 0 ||
                !entity.usedcert_num.HasValue)
            {
                error = string.Format(Message.ArgNull, "usedcert_num");
                return false;
            }

            // A plan needs at least one branch row and at least one statistics row.
            if (branchs == null || branchs.Count <= 0)
            {
                error = string.Format(Message.ArgNull, "branchs");
                return false;
            }

            if (statistics_certs == null || statistics_certs.Count <= 0)
            {
                error = string.Format(Message.ArgNull, "statistics_certs");
                return false;
            }

            // The send certs are checked last, against the branch the caller is working in.
            if (!ValidateSendCerts(send_certs, currentBranchNo, ref error))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Insert, Modify and approval all share these checks. An empty or null list is rejected,
        /// and each cert must pass every rule below or the first failure is returned.
        /// </summary>
        private bool ValidateSendCerts(List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            if (send_certs == null || send_certs.Count <= 0)
            {
                error = string.Format(Message.ArgNull, "send_certs");
                return false;
            }

            // 券发售营销方案：赠送券允许包含发券门店设置为[全部]的赠送券或者包含发券门店的赠送券
            foreach (var cert in send_certs)
            {
                // This is a left join from the cert's baseinfo row to its genset row. If no genset
                // row exists, gen_type is null and the cert fails the check that follows. If the
                // cert code has no baseinfo row, Any() is false and that cert passes without
                // checks.
                var queryResultCertSendbranch = from g in Repository.t_rm_giftcert_baseinfo.Where(v=>v.cert_code == cert.cert_code)
                                                join gen in Repository.t_rm_giftcert_genset
                                                on g.cert_code equals gen.cert_code into gen_left
                                                from gen_var in gen_left.DefaultIfEmpty()
                                                select new
                                                {
                                                    g.send_status,
                                                    g.validity_type,
                                                    g.begin_date,
                                                    g.end_date,
                                                    gen_var.gen_type,
                                                    g.limit_sendbranch
                                                };
                if (queryResultCertSendbranch.Any())
                {
                    // If several genset rows match, only the first one is examined.
                    var cert_info = queryResultCertSendbranch.First();
                    // Only gen_type "1" or "3" is accepted; any other value, including null,
                    // rejects the cert.
                    if (cert_info.gen_type != "1" &&
                    cert_info.gen_type != "3")
                    {
                        error = string.Format("赠送券【{0}】前台发放设置不是自动生成券号类型，不能用于赠送！", cert.cert_code);
                        return false;
                    }

                    // send_status must be "0" or the cert is rejected.
                    if (cert_info.send_status != "0")
                    {
                        error = string.Format("赠送券【{0}】已经停止发放，不能用于赠送！", cert.cert_code);
                        return false;
                    }
                    //增加有效期的判断
                    var tempnow = DateTime.Now;
                    // validity_type "1" requires the current time to lie between begin_date and
                    // end_date inclusive. "2" is accepted without any date check, and every other
                    // value is rejected.
                    if ((cert_info.validity_type == "1" && cert_info.begin_date <= DateTime.Now && cert_info.end_date >= DateTime.Now)
                        || cert_info.validity_type == "2")
                    {
                    }
                    else
                    {
                        error = string.Format("赠送券【{0}】已经失效，不能用于赠送！", cert.cert_code);
                        return false;
                    }
                    // limit_sendbranch "0" allows every branch. Any other value requires a
                    // t_rm_giftcert_sendbranch row that pairs this cert with currentBranchNo.
                    if (cert_info.limit_sendbranch != "0")
                    {
                        var queryResultCertBranch = from g in Repository.t_rm_giftcert_sendbranch
                                                    where g.cert_code == cert.cert_code
                                                    && g.branch_no == currentBranchNo
                                                    select g;
                        if (!queryResultCertBranch.Any())
                        {
                            error = string.Format("赠送券【{0}】发券门店不包含【{1}】，不能用于赠送！", cert.cert_code, currentBranchNo);
                            return false;
                        }
                    }

                }
            }


            return true;
        }

        /// 5.6 修改处理
        /// <summary>
        /// 修改处理
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipLsPlanMasterDTO Modify(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, string currentBranchNo, ref string error)
        {
            // This follows the same path as Insert, but it keeps the DTO's plan_no and does not
            // stamp the audit fields.
            VipLsPlanMasterDTO result = new VipLsPlanMasterDTO();

            try
            {
                var entity = CreateDtoToEntity(master);

                // 增加营销方案（门店列表，统计，发售明细）的修改
                List<t_vip_ls_plan_branch> branchs = CreateDtoToEntityBranchs(master);
                List<t_vip_ls_statistics_cert> statistics_certs = CreateDtoToEntityStatistics(master);
                List<t_vip_ls_send_cert> send_certs = CreateDtoToEntitySend(master);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    // BeforeModify only copies plan_no onto the children, so the DTO must carry
                    // the plan_no of an existing plan.
                    BeforeModify(entity, branchs, statistics_certs, send_certs);

                    // Approved or stopped plans are rejected before anything is written, and the
                    // shared entity checks follow.
                    if (!ValidateBeforeModify(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    // 替换门店列表，统计，发售明细
                    var curBranches = Repository.t_vip_ls_plan_branch.Where(v => v.plan_no == entity.plan_no);
                    var curStatisticsCerts = Repository.t_vip_ls_statistics_cert.Where(v => v.plan_no == entity.plan_no);
                    var curSendCerts = Repository.t_vip_ls_send_cert.Where(v => v.plan_no == entity.plan_no);

                    if (curBranches.Any())
                    {
                        var datas = curBranches.ToList();
                        datas.ForEach(v => { Repository.t_vip_ls_plan_branch.Remove(v); Repository.Save(); });
                    }

                    if (curStatisticsCerts.Any())
                    {
                        var datas = curStatisticsCerts.ToList();
                        datas.ForEach(v => { Repository.t_vip_ls_statistics_cert.Remove(v); Repository.Save(); });
                    }

                    if (curSendCerts.Any())
                    {
                        var datas = curSendCerts.ToList();
                        datas.ForEach(v => { Repository.t_vip_ls_send_cert.Remove(v); Repository.Save(); });
                    }

                    if (branchs != null && branchs.Count > 0)
                        branchs.ForEach(v => { Repository.t_vip_ls_plan_branch.Add(v); Repository.Save(); });

                    if (statistics_certs != null && statistics_certs.Count > 0)
                        statistics_certs.ForEach(v => { Repository.t_vip_ls_statistics_cert.Add(v); Repository.Save(); });

                    if (send_certs != null && send_certs.Count > 0)
                        send_certs.ForEach(v => { Repository.t_vip_ls_send_cert.Add(v); Repository.Save(); });

                    // Only these six master columns are written. approve_flag, branch_flag and the
                    // operator, confirm and stop fields keep their stored values.
                    var properties = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
                    properties.Add(e => e.plan_name);
                    properties.Add(e => e.begin_date);
                    properties.Add(e => e.end_date);
                    properties.Add(e => e.vip_type);
                    properties.Add(e => e.usedcert_num);
                    properties.Add(e => e.plan_memo);
                    Repository.UpdateProperties(entity, properties);
                    Repository.Save();

                    trans.Commit();
                }
                // The result is built from the DTO-derived entity. Columns outside the updated
                // list show the DTO's values, not the stored ones.
                result = ConvertEntityToDto(entity);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike BeforeInsert, this stamps no operator, date or status. It only links the children
        /// to the master.
        /// </summary>
        private void BeforeModify(t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs)
        {
            // 门店列表，统计，发售明细的方案号
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// 5.6.2 修改前的数据验证
        /// <summary>
        /// 修改前的数据验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateBeforeModify(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            // The stored row is read without tracking, so the context holds no tracked copy with
            // the same key when the DTO-built entity is updated. If no row is found, the status
            // check is skipped and only the entity checks apply.
            var current = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == entity.plan_no).FirstOrDefault();
            if (current != null && (current.approve_flag == "1" || current.approve_flag == "2"))
            {
                error = string.Format("券使用营销方案【{0}】已被审核或终止，不能修改！", entity.plan_no);
                return false;
            }
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }

        /// 5.7 根据ID查询记录
        /// <summary>
        /// 根据ID查询记录
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipLsPlanMasterDTO QueryById(string plan_no, Dictionary<string, object> dicQueryParams, ref string error)
        {
            // A missing plan returns null with a message in error. Exceptions are caught here and
            // also return null, unlike Insert and Modify.
            VipLsPlanMasterDTO dto = new VipLsPlanMasterDTO();

            try
            {
                t_vip_ls_plan_master entity = new t_vip_ls_plan_master();

                var query = Repository.t_vip_ls_plan_master.Where(v => v.plan_no == plan_no);

                if (query.Any())
                {
                    entity = query.First();
                    dto = ConvertEntityToDto(entity);
                }
                else
                {
                    error = string.Format("券使用营销方案{0}不存在！", plan_no);
                    dto = null;
                }
                return dto;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// 5.8 删除处理
        /// <summary>
        /// 删除处理
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public Boolean Delete(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams, ref string error)
        {
            // An exception, including one from a null dtos list, is turned into false with its
            // message in error.
            try
            {
                // Only the plan_no of each DTO matters here. Validation and child lookups key on
                // it, and the stored approve_flag is read from the database.
                List<t_vip_ls_plan_master> entityList = dtos.ConvertAll(v => CreateDtoToEntity(v));

                // All plans in the batch share one transaction, so one plan failing validation
                // rolls back the deletions already made for earlier plans in the list.
                using (var trans = Repository.Database.BeginTransaction())
                {

                    foreach (var entity in entityList)
                    {
                        if (!ValidateBeforeDelete(entity, ref error))
                        {
                            trans.Rollback();
                            return false;
                        }

                        // 取得对应的门店列表
                        var queryEntity1 = Repository.t_vip_ls_plan_branch.Where(v => v.plan_no == entity.plan_no);
                        // 取得对应的统计
                        var queryEntity2 = Repository.t_vip_ls_statistics_cert.Where(v => v.plan_no == entity.plan_no);
                        // 取得对应的发售券列表
                        var queryEntity3 = Repository.t_vip_ls_send_cert.Where(v => v.plan_no == entity.plan_no);

                        if (queryEntity1.Any())
                        {
                            var datas = queryEntity1.ToList();
                            datas.ForEach(v => { Repository.t_vip_ls_plan_branch.Remove(v); Repository.Save(); });
                        }
                        if (queryEntity2.Any())
                        {
                            var datas = queryEntity2.ToList();
                            datas.ForEach(v => { Repository.t_vip_ls_statistics_cert.Remove(v); Repository.Save(); });
                        }

                        if (queryEntity3.Any())
                        {
                            var datas = queryEntity3.ToList();
                            datas.ForEach(v => { Repository.t_vip_ls_send_cert.Remove(v); Repository.Save(); });
                        }

                        // The master is removed only after its children have been deleted.
                        Repository.Remove(entity);
                        Repository.Save();
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }



        /// 5.8.1 删除前的数据验证
        /// <summary>
        /// 删除前的数据验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected Boolean ValidateBeforeDelete(t_vip_ls_plan_master entity, ref string error)
        {
            // 基本数据空检查
            if (string.IsNullOrEmpty(entity.plan_no))
            {
                // Only a stored draft can be deleted: a flag other than "1" or "2", including null
                // or "0". A plan_no with no stored row is reported as missing.
                error = string.Format(Message.ArgNull, "plan_no");
                return false;
            }


            var query = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == entity.plan_no);
            if (query.Any())
            {
                var master = query.First();
                if (master.approve_flag == "1")
                {
                    error = string.Format("券使用营销方案【{0}】已被审核，不能删除！", entity.plan_no);
                    return false;
                }

                if (master.approve_flag == "2")
                {
                    error = string.Format("券使用营销方案【{0}】已被终止，不能删除！", entity.plan_no);
                    return false;
                }
            }
            else
            {
                error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", entity.plan_no);
                return false;
            }
            return true;
        }


        /// 5.9.1 审核前的预处理
        /// <summary>
        /// 审核前的预处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="currentOperId"></param>
        private void BeforeApprove(t_vip_ls_plan_master master, string currentOperId, string currentBranchNo)
        {
            // This marks the plan approved and records who confirmed it and when. The checks in
            // ValidateBeforeApprove read the stored row, not this entity.
            master.approve_flag = "1";
            master.confirm_date = DateTime.Now;
            master.confirm_man = currentOperId;
        }

        /// 5.9.2 审核前的数据验证
        /// <summary>
        /// 审核前的数据验证
        /// </summary>
        /// <param name="master"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateBeforeApprove(t_vip_ls_plan_master master, string currentBranchNo, ref string error)
        {
            // Approval needs a stored plan that is neither approved nor stopped.
            var query = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == master.plan_no);
            if (query.Any())
            {
                var entity = query.First();
                if (entity.approve_flag == "1")
                {
                    error = string.Format("券使用营销方案【{0}】已被审核，不能再次审核！", master.plan_no);
                    return false;
                }

                if (entity.approve_flag == "2")
                {
                    error = string.Format("券使用营销方案【{0}】已被终止，不能审核！", master.plan_no);
                    return false;
                }
            }
            else
            {
                error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", master.plan_no);
                return false;
            }
            // 取得赠送券列表
            var sendCertList = new List<t_vip_ls_send_cert>();

            // The send certs are reloaded from the database rather than taken from a DTO. A cert
            // that has stopped being issued or has expired since the plan was saved therefore
            // blocks approval, and so does a plan with no stored send certs.
            var queryEntitySend = Repository.t_vip_ls_send_cert.Where(v => v.plan_no == master.plan_no);
            if (queryEntitySend.Any())
            {
                sendCertList = queryEntitySend.ToList();
            }


            if (!ValidateSendCerts(sendCertList, currentBranchNo, ref error))
            {
                return false;
            }
            return true;
        }


        /// 5.10.1 终止前的预处理
        /// <summary>
        /// 终止前的预处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="currentOperId"></param>
        private void BeforeStop(t_vip_ls_plan_master master, string currentOperId, string currentBranchNo)
        {
            // approve_flag "2" is the stopped state. GetSqlString shows it as approve_flag '1'
            // with stop_flag '1', and it blocks any further modify, delete, approve or stop.
            master.approve_flag = "2";
            master.stop_date = DateTime.Now;
            master.stop_man = currentOperId;
        }

        /// 5.10.2 终止前的数据验证
        /// <summary>
        /// 终止前的数据验证
        /// </summary>
        /// <param name="master"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateBeforeStop(t_vip_ls_plan_master master, ref string error)
        {
            // Only a stored, approved plan can be stopped. A null, blank or "0" flag is refused as
            // not yet approved, and "2" as already stopped.
            var query = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == master.plan_no);
            if (query.Any())
            {
                var entity = query.First();
                if (entity.approve_flag == "0" || string.IsNullOrWhiteSpace(entity.approve_flag))
                {
                    error = string.Format("券使用营销方案【{0}】未审核，无需终止！", master.plan_no);
                    return false;
                }

                if (entity.approve_flag == "2")
                {
                    error = string.Format("券使用营销方案【{0}】已被终止，不能再次终止！", master.plan_no);
                    return false;
                }
            }
            else
            {
                error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", master.plan_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns one page of gift-cert types as CouponTypeDTO, with the total reported by
        /// Repository.Query. query must not be null, since it is trimmed before any other test.
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypes(string query
                                             , int? pageIndex
                                             , int? pageSize
                                             , out int total
                                             , string currentAreaNo = ""
                                             , string loginBranchNo = ""
                                             , bool isAreaLogin = false
                                             , bool status_flag = false)
        {
            #region 1.构建Where子句

            // Each expression in this list is passed to Repository.Query together with the paging
            // arguments.
            List<Expression<Func<t_rm_giftcert_baseinfo, bool>>> whereFilters = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

            #region 1.1 由关键字构建

            // A keyword matches against cert_code, memo or a cert type code. A blank keyword adds
            // no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                // The test runs in reverse: the label must contain the keyword, and the first
                // label that does wins. For example, "券" is in all three labels and yields "0". If
                // no label matches, cpType stays "" and the type test then only matches an empty
                // cert_type.
                if ("代金券".Contains(query.Trim())) { cpType = "0"; }
                else
                    if ("领用券".Contains(query.Trim())) { cpType = "1"; }
                else
                    if ("折扣券".Contains(query.Trim())) { cpType = "2"; }

                whereFilters.Add(e => e.cert_code.Contains(query.Trim())
                || e.memo.Contains(query.Trim())
                || e.cert_type.Equals(cpType));
            }

            #endregion 1.1 由关键字构建

            #region 1.3 由状态构建

            // With status_flag set, the list is narrowed to the same rules ValidateSendCerts
            // applies: a date window or validity_type "2", send_status "0", and either no branch
            // limit or a send-branch row for loginBranchNo.
            if (status_flag)
            {
                // The date window is tested against midnight today, not the current time that
                // ValidateSendCerts uses. A cert whose end_date falls earlier today can therefore
                // still pass here.
                var dtNow = DateTime.Parse(DateTime.Now.ToShortDateString() + " 00:00:00");
                //有效期处理
                whereFilters.Add(e => (e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow)
                                        || (e.validity_type == "2")
                                      );

                //发售状态
                whereFilters.Add(e => e.send_status == "0");
                //发售门店
                whereFilters.Add(e => e.limit_sendbranch == "0" ||
                                    Repository.t_rm_giftcert_sendbranch.Where(gb => gb.cert_code == e.cert_code && gb.branch_no == loginBranchNo).Any()
                                    );
            }
            #endregion 1.3 由状态构建

            #endregion

            #region 2.执行查询
            // Paging and total are computed by Repository.Query before this inner join and the
            // gen_type filter. A page can hold fewer rows than pageSize, and total can exceed the
            // rows returned. Certs with no genset row never appear, and with status_flag only
            // gen_type "1" or "3" remain.
            var queryGen = from g in Repository.Query<t_rm_giftcert_baseinfo, string>(whereFilters, e => e.cert_code, true, pageIndex, pageSize, out total)
                           join gen in Repository.t_rm_giftcert_genset
                           on g.cert_code equals gen.cert_code
                           where gen.gen_type == "1" || gen.gen_type == "3" || !status_flag
                           select new CouponTypeDTO()
                           {
                               // id is the cert_code, and FaceValue repeats cert_amt. The trimmed
                               // cert_type "0", "1" or "2" maps to its label, and any other code
                               // gets the unknown-type label.
                               id = g.cert_code,
                               name = ((g.cert_type.Trim() == "0" ? "代金券" : (g.cert_type.Trim() == "1" ? "领用券" : (g.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")))),
                               memo = g.memo,
                               cert_amt = g.cert_amt,
                               FaceValue = g.cert_amt
                           };

            // The query runs against the database only at this point.
            var result = queryGen.ToList();
            return result;
            #endregion 2.执行查询
        }

        #endregion 5.0 虚方法/抽象方法/钩子方法
    }
}
