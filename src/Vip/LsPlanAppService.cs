using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Utility;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 高龄会员凭证批准表应用服务
    /// <para>负责1：将查询（下拉列表也可作为查询处理）需要数据提供给Web层</para>
    /// <para>负责2：提供对Web层必须的业务支持（保护业务服务只能在Application层使用，并只将支持结果提供给Web层）</para>
    /// <para>特别注意：该类有与业务需求有关的相关逻辑代码</para>
    /// </summary>
    public partial class LsPlanAppService : BaseReportAppService<VipLsPlanMasterDTO>
    {
        private ISheetNoService _sheetNoSrv;

        public LsPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }
        #region 基类方法实现
        /// <summary>
        /// 功能：得到用于检索的SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前的操作员</param>
        /// <param name="currentBranchNo">当前的门店</param>
        /// <param name="currentBranchTradeType">当前的门店交易类型</param>
        /// <param name="isAreaLogin">是否是区域登陆</param>
        /// <param name="currentAreaNo">当前登陆的区域编码</param>
        /// <returns>用于检索的SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb_sqlWhere = new StringBuilder();
            // Each condition here must be added under the same test as its parameter in GetParams.
            // A placeholder with no matching parameter fails at execution, and an extra parameter
            // with no placeholder is left unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.plan_name LIKE @plan_name");
            }
            if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.oper_man LIKE @oper_man");
            }
            if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
            {
                sb_sqlWhere.Append(" AND a.approve_flag LIKE @approve_flag");
            }
            // 数据权限设定
            string szGrantBranch = GetGrantBranch(
               currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Operator "1001" skips every store filter and sees plans from all branches.
            if (currentOperId != "1001")
            {
                // Branch "0000" without an area login adds no store condition.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(szGrantBranch))
                    {
                        // 门店编码的长度为4
                        sb_sqlWhere.Append(" AND left(a.branch_flag,4) IN(" + szGrantBranch + ")");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(szGrantBranch))
                    {
                        // When the current branch is a header branch, the filter matches branches
                        // under it plus trade type '1' rows equal to the granted value. For this
                        // to work, szGrantBranch must be a single quoted value here.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb_sqlWhere.Append(" AND left(a.branch_flag,4) IN("
                                + " select branch_no from t_bd_branch_info where branch_header = " + szGrantBranch
                                + " or (trade_type = '1' and branch_no =" + szGrantBranch + ") )");
                        }
                        else
                        {
                            sb_sqlWhere.Append(" AND left(a.branch_flag,4) IN(" + szGrantBranch + ")");
                        }
                    }
                    else
                    {
                        // A store login with no granted branches gets an always-false condition,
                        // which gives an empty result instead of all rows.
                        sb_sqlWhere.Append(" AND 1=2");
                    }
                }
            }
            string sqlWhere = sb_sqlWhere.ToString();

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

            return string.Format(sql, sqlWhere);
        }

        /// <summary>
        /// 功能：得到合计数据检索的SQL语句
        /// </summary>
        /// <returns>合计数据检索的SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // A null value here means this report has no totals query.
            return null;
        }

        /// <summary>
        /// 功能：得到检索条件的参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">服务器的时间点</param>
        /// <returns>检索条件的参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A value that parses to null becomes 1900-01-01, so there is effectively no lower
                // limit.
                DateTime sCheckDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate != null)
                {
                    sCheckDate = beginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", sCheckDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A value that is present but parses to null leaves the upper bound at 9999-01-01,
                // so there is effectively no limit.
                DateTime eCheckDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate != null)
                {
                    // 检索日期为当日的话，检索条件设定为服务器端时间
                    DateTime sCheckDate = endDate.Value;
                    DateTime today = DateTime.Now;
                    // Any end date of today or later is replaced by the server time passed in, so
                    // rows stamped after that moment are excluded. The single & evaluates both
                    // sides, which gives the same result here.
                    if (DateTime.Compare(sCheckDate, today.Date) >= 0
                        & time.HasValue)
                    {
                        eCheckDate = time.Value;
                    }
                    // 查询范围截止至当天最后一秒结束
                    else
                    {
                        // A past end date D at midnight becomes D 23:59:59. Rows in its last
                        // fraction of a second after that are not included.
                        eCheckDate = endDate.Value;
                        eCheckDate = eCheckDate.AddHours(23);
                        eCheckDate = eCheckDate.AddMinutes(59);
                        eCheckDate = eCheckDate.AddSeconds(59);
                    }

                }
                parms.Add(new SqlParameter("@endDate", eCheckDate));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Plan number is matched as a prefix: "AB" becomes "AB%".
                parms.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                // Plan name is matched anywhere in the text: "x" becomes "%x%".
                parms.Add(new SqlParameter("@plan_name", '%' + conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
            {
                // No wildcard is added, so LIKE matches the operator exactly unless the caller's
                // value contains % or _.
                parms.Add(new SqlParameter("@oper_man", conditions["oper_man"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
            {
                string approveFlag = conditions["approve_flag"].ToObject<string>().Trim();
                if (approveFlag == "all")
                {
                    // "all" becomes "%", which matches every non-null flag. Rows with a null flag
                    // are still excluded.
                    approveFlag = "%";
                }
                parms.Add(new SqlParameter("@approve_flag", approveFlag));
            }

            return parms;
        }

        /// <summary>
        /// 得到默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // This is the sort applied when the caller supplies none. The columns come from the
            // select list.
            return "plan_no,plan_name";
        }
        #endregion

        #region Ajax controller
        /// <summary>
        /// 保存会员凭证品种批发
        /// </summary>
        /// <param name="master"></param>
        /// <param name="dicQueryParams">当页面跳转时对主页面需要保存的查询条件</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public VipLsPlanMasterDTO Insert(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            // This value is replaced below. On a validation failure the method returns null, not
            // this object.
            VipLsPlanMasterDTO dtoMaster = new VipLsPlanMasterDTO();

            t_vip_ls_plan_master entity = CreateDtoToEntity(master);
            var branchs = this.CreateDtoToEntityBranchs(master);
            var statistics_certs = this.CreateDtoToEntityStatistics(master);
            var send_certs = this.CreateDtoToEntitySend(master);
            using (var ts = Repository.Database.BeginTransaction())
            {
                BeforeInsert(entity, branchs, statistics_certs, send_certs, currentOperId, currentBranchNo);
                if (!ValidateBeforeInsert(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
                {
                    ts.Rollback();
                    return null;
                }

                if (branchs != null && branchs.Count > 0)
                {
                    // Each row is saved on its own, but only inside the open transaction, so an
                    // error partway through leaves nothing committed.
                    branchs.ForEach(v => { Repository.t_vip_ls_plan_branch.Add(v); Repository.Save(); });
                }

                if (statistics_certs != null && statistics_certs.Count > 0)
                {
                    statistics_certs.ForEach(v => { Repository.t_vip_ls_statistics_cert.Add(v); Repository.Save(); });
                }

                if (send_certs != null && send_certs.Count > 0)
                {
                    send_certs.ForEach(v => { Repository.t_vip_ls_send_cert.Add(v); Repository.Save(); });
                }

                Repository.Add<t_vip_ls_plan_master>(entity);
                Repository.Save();

                ts.Commit();
            }
            // The returned DTO is built from the saved entity, so it carries the generated plan
            // number and operator stamps.
            dtoMaster = ConvertEntityToDto(entity);

            return dtoMaster;
        }
        private List<t_vip_ls_plan_branch> CreateDtoToEntityBranchs(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_plan_branch> entitys = new List<t_vip_ls_plan_branch>();

            // A null list gives an empty list, so the Before* methods can call ForEach without a
            // null check.
            if (master.branchs != null)
            {
                foreach (VipLsPlanBranchDTO dto in master.branchs)
                {
                    t_vip_ls_plan_branch entity = new t_vip_ls_plan_branch
                    {
                        plan_no = dto.plan_no,
                        branch_no = dto.branch_no,
                    };
                    entitys.Add(entity);
                }
            }
            return entitys;
        }
        /// <summary>
        /// 专业对象转实体对象
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public t_vip_ls_plan_master CreateDtoToEntity(VipLsPlanMasterDTO dto)
        {
            t_vip_ls_plan_master entity = new t_vip_ls_plan_master();

            // Only master fields are copied here. The branch and voucher lists are mapped by the
            // separate CreateDtoToEntity* methods.
            entity = new t_vip_ls_plan_master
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
                branch_flag = dto.branch_flag,
            };
            return entity;
        }

        protected void BeforeInsert(t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentOperId, string currentBranchNo)
        {
            master.oper_date = DateTime.Now;
            master.oper_man = currentOperId;
            master.approve_flag = "0";
            // The number is drawn from the sheet-number service with the "LS" prefix and the
            // current branch. It is drawn before validation, so a plan that fails validation still
            // uses up a number if the service advances it.
            master.plan_no = _sheetNoSrv.GetSheetNo("LS", currentBranchNo);
            master.branch_flag = currentBranchNo;
            // The detail rows take the new plan number here, so any plan_no that came in on the
            // detail DTOs is ignored on insert.
            branchs.ForEach(v => v.plan_no = master.plan_no);
            statistics_certs.ForEach(v => v.plan_no = master.plan_no);
            send_certs.ForEach(v => v.plan_no = master.plan_no);
        }
        protected bool ValidateBeforeInsert(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }

        /// <summary>
        /// 更新品种批发
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="dicQueryParams">当页面跳转时对主页面需要保存的查询条件</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Update(VipLsPlanMasterDTO plan, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            var entity = CreateDtoToEntity(plan);
            var branchs = this.CreateDtoToEntityBranchs(plan);
            var statistics_certs = this.CreateDtoToEntityStatistics(plan);
            var send_certs = this.CreateDtoToEntitySend(plan);
            using (var ts = Repository.Database.BeginTransaction())
            {
                // 删除表体数据
                if (branchs != null && branchs.Count > 0)
                {
                    // Each detail row sent with the plan is deleted by its key before being added
                    // back, so every row in the request must already exist exactly once. Single
                    // throws when no row matches or several do, and the exception is not caught
                    // here. Rows stored but left out of the request are not touched.
                    branchs.ForEach(v => { Repository.t_vip_ls_plan_branch.Remove(Repository.t_vip_ls_plan_branch.Single(e => e.plan_no == v.plan_no && e.branch_no == v.branch_no)); Repository.Save(); });
                }
                if (statistics_certs != null && statistics_certs.Count > 0)
                {
                    statistics_certs.ForEach(v => { Repository.t_vip_ls_statistics_cert.Remove(Repository.t_vip_ls_statistics_cert.Single(e => e.plan_no == v.plan_no && e.cert_code == v.cert_code)); Repository.Save(); });
                }

                if (send_certs != null && send_certs.Count > 0)
                {
                    send_certs.ForEach(v => { Repository.t_vip_ls_send_cert.Remove(Repository.t_vip_ls_send_cert.Single(e => e.plan_no == v.plan_no && e.cert_code == v.cert_code)); Repository.Save(); });
                }

                // This runs after the deletes. A failed validation below therefore has to roll
                // back to restore the deleted rows.
                BeforeModify(entity, branchs, statistics_certs, send_certs);

                if (!ValidateBeforeModify(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
                {
                    ts.Rollback();
                    return false;
                }

                // 保存表体数据
                if (branchs != null && branchs.Count > 0)
                {
                    branchs.ForEach(v => { Repository.t_vip_ls_plan_branch.Add(v); Repository.Save(); });
                }

                if (statistics_certs != null && statistics_certs.Count > 0)
                {
                    statistics_certs.ForEach(v => { Repository.t_vip_ls_statistics_cert.Add(v); Repository.Save(); });
                }

                if (send_certs != null && send_certs.Count > 0)
                {
                    send_certs.ForEach(v => { Repository.t_vip_ls_send_cert.Add(v); Repository.Save(); });
                }


                // Repository.Update writes every mapped column from the DTO. The operator,
                // approval and stop fields are not filled in here, so whatever the DTO carries for
                // them is stored.
                Repository.Update(entity);
                Repository.Save();

                ts.Commit();
            }

            return true;
        }

        private void BeforeModify(t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs)
        {
            // The detail rows take the master's plan number here, after the delete step has
            // already matched them by their incoming plan_no.
            branchs.ForEach(v => v.plan_no = master.plan_no);
            statistics_certs.ForEach(v => v.plan_no = master.plan_no);
            send_certs.ForEach(v => v.plan_no = master.plan_no);
        }

        private bool ValidateBeforeModify(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }

        private List<t_vip_ls_send_cert> CreateDtoToEntitySend(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_send_cert> entitys = new List<t_vip_ls_send_cert>();

            if (master.send_certs != null)
            {
                foreach (VipLsSendCertDTO dto in master.send_certs)
                {
                    t_vip_ls_send_cert entity = new t_vip_ls_send_cert
                    {
                        plan_no = dto.plan_no,
                        cert_code = dto.cert_code,
                        send_num = dto.send_num,
                    };
                    entitys.Add(entity);
                }
            }
            return entitys;
        }

        private List<t_vip_ls_statistics_cert> CreateDtoToEntityStatistics(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_statistics_cert> entitys = new List<t_vip_ls_statistics_cert>();

            if (master.statistics_certs != null)
            {
                foreach (VipLsStatisticsCertDTO dto in master.statistics_certs)
                {
                    t_vip_ls_statistics_cert entity = new t_vip_ls_statistics_cert
                    {
                        plan_no = dto.plan_no,
                        cert_code = dto.cert_code,
                    };
                    entitys.Add(entity);
                }
            }
            return entitys;
        }

        /// <summary>
        /// 批准
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="dicQueryParams">当页面跳转时对主页面需要保存的查询条件</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Approve(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            // Database and EF exceptions are turned into the error text with a false result.
            // Insert and Update do not catch them.
            try
            {
                var entitys = dtos.ConvertAll<t_vip_ls_plan_master>(v => { return CreateDtoToEntity(v); });
                using (var ts = Repository.Database.BeginTransaction())
                {
                    foreach (var entity in entitys)
                    {
                        BeforeApprove(entity, currentOperId, currentBranchNo);

                        // One invalid plan rolls back the whole batch, including plans already
                        // updated in this loop.
                        if (!ValidateBeforeApprove(entity, currentBranchNo, ref error))
                        {
                            ts.Rollback();
                            return false;
                        }

                        // Only the confirmation columns and the flag are written, so the other
                        // plan fields in the incoming DTO are never stored by Approve.
                        var updatedProperties = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
                        updatedProperties.Add(e => e.confirm_date);
                        updatedProperties.Add(e => e.confirm_man);
                        updatedProperties.Add(e => e.approve_flag);
                        Repository.UpdateProperties(entity, updatedProperties);
                        Repository.Save();
                    }
                    ts.Commit();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }

        private void BeforeApprove(t_vip_ls_plan_master master, string currentOperId, string currentBranchNo)
        {
            master.approve_flag = "1";
            master.confirm_date = DateTime.Now;
            master.confirm_man = currentOperId;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="dicQueryParams">当页面跳转时对主页面需要保存的查询条件</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Stop(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            try
            {
                var entitys = dtos.ConvertAll<t_vip_ls_plan_master>(v => { return CreateDtoToEntity(v); });
                using (var ts = Repository.Database.BeginTransaction())
                {
                    foreach (var entity in entitys)
                    {
                        BeforeStop(entity, currentOperId, currentBranchNo);

                        if (!ValidateBeforeStop(entity, ref error))
                        {
                            ts.Rollback();
                            return false;
                        }

                        // Only the stop columns and the flag are written. The approval columns
                        // keep their stored values.
                        var updatedProperties = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
                        updatedProperties.Add(e => e.stop_date);
                        updatedProperties.Add(e => e.stop_man);
                        updatedProperties.Add(e => e.approve_flag);
                        Repository.UpdateProperties(entity, updatedProperties);
                        Repository.Save();
                    }
                    ts.Commit();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }

        private void BeforeStop(t_vip_ls_plan_master master, string currentOperId, string currentBranchNo)
        {
            // Flag values used in this class are "0" not approved, "1" approved and "2" stopped.
            // The list query shows "2" as approved plus stop_flag = '1'.
            master.approve_flag = "2";
            master.stop_date = DateTime.Now;
            master.stop_man = currentOperId;
        }

        /// <summary>
        /// 验证数据
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="branchs"></param>
        /// <param name="statistics_certs"></param>
        /// <param name="send_certs"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool ValidateEntity(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
        {
            // Only the master fields are checked here. The branch and voucher lists may be empty.
            if (entity == null)
            {
                error = "修改的对象不能为空。";
                return false;
            }

            #region 验证表头
            if (string.IsNullOrEmpty(entity.plan_name))
            {
                error = "凭证名称为空不，请录入";
                return false;
            }

            // Null dates are caught because ToString() on an empty nullable returns "". The later
            // "== null" test adds nothing once that check has run.
            if (string.IsNullOrEmpty(entity.begin_date.ToString()) || entity.begin_date == null)
            {
                error = "批发日期为空不，请录入";
                return false;
            }

            if (string.IsNullOrEmpty(entity.end_date.ToString()) || entity.end_date == null)
            {
                error = "终止日期为空不，请录入";
                return false;
            }

            // With a nullable date, CompareTo treats null as earlier than any value. Both dates
            // are already known to be non-null at this point.
            if (entity.begin_date.CompareTo(entity.end_date) > 0)
            {
                error = "终止日期不能小于批发日期";
                return false;
            }

            // Only a null count fails this check. Zero and negative counts pass.
            if (string.IsNullOrEmpty(entity.usedcert_num.ToString()))
            {
                error = "凭证总数量为空不，请录入";
                return false;
            }
            #endregion

            return true;
        }
        #endregion
    }
}
