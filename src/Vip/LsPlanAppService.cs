/*
 * Converts a plan DTO and its branch, statistics-cert and send-cert lists into entities and writes
 * them through Repository inside one database transaction. Update removes the stored child rows
 * that match the incoming ones by plan_no plus branch_no or cert_code. It then runs the modify
 * hook and validation, re-adds the child rows and finally updates the master row. Approve and Stop
 * each handle a batch of plans in a single transaction, writing only the confirm or stop fields
 * plus approve_flag for each plan. A failed validation rolls back the whole batch and returns
 * false, leaving the message in the error argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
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

        #region 基类方法实现

        /// <summary>
        /// 功能：得到合计数据检索的SQL语句
        /// </summary>
        /// <returns>合计数据检索的SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // No summary-totals SQL is supplied for this report, so null is returned.
            return null;
        }


        /// <summary>
        /// 得到默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders by plan_no, then by plan_name.
            return "plan_no,plan_name";
        }
        #endregion

        #region Ajax controller
        /// <summary>
        /// Copies only plan_no and branch_no from each branch DTO. A null branchs list gives an
        /// empty list, so the result is never null; for example, two branch DTOs for plan P1 yield
        /// two entities with plan_no P1.
        /// </summary>
        private List<t_vip_ls_plan_branch> CreateDtoToEntityBranchs(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_plan_branch> entitys = new List<t_vip_ls_plan_branch>();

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
        /// 更新品种批发
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="dicQueryParams">当页面跳转时对主页面需要保存的查询条件</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Update(VipLsPlanMasterDTO plan, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
        {
            // All four conversions happen before the transaction opens, so the same entity objects
            // are used for the delete, the hook, the validation and the re-add.
            var entity = CreateDtoToEntity(plan);
            var branchs = this.CreateDtoToEntityBranchs(plan);
            var statistics_certs = this.CreateDtoToEntityStatistics(plan);
            var send_certs = this.CreateDtoToEntitySend(plan);
            using (var ts = Repository.Database.BeginTransaction())
            {
                // 删除表体数据
                if (branchs != null && branchs.Count > 0)
                {
                    // Each incoming branch row is matched by plan_no and branch_no and removed.
                    // Single throws if no stored row or more than one row matches, and that
                    // exception leaves the using block without Commit. Stored rows whose keys are
                    // not in the incoming list stay in place.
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

                // Runs after the stored child rows are removed, so validation happens with those
                // rows already deleted inside the open transaction.
                BeforeModify(entity, branchs, statistics_certs, send_certs);

                if (!ValidateBeforeModify(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
                {
                    // Rolling back restores the child rows removed above, and the caller gets
                    // false with whatever the validator wrote into error.
                    ts.Rollback();
                    return false;
                }

                // 保存表体数据
                if (branchs != null && branchs.Count > 0)
                {
                    // Child rows are added back one at a time, each followed by Save, all within
                    // the same transaction.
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


                // The master row is written last, after every child change, and Commit then makes
                // the whole sequence permanent at once.
                Repository.Update(entity);
                Repository.Save();

                ts.Commit();
            }

            return true;
        }



        /// <summary>
        /// Copies plan_no, cert_code and send_num. A null send_certs list yields an empty list.
        /// </summary>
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

        /// <summary>
        /// Copies only plan_no and cert_code. A null statistics_certs list yields an empty list.
        /// </summary>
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
            try
            {
                // If dtos is null, calling ConvertAll on it throws, and the catch below turns that
                // into the error message.
                var entitys = dtos.ConvertAll<t_vip_ls_plan_master>(v => { return CreateDtoToEntity(v); });
                using (var ts = Repository.Database.BeginTransaction())
                {
                    foreach (var entity in entitys)
                    {
                        // Each plan is prepared with the operator and branch, then validated
                        // before anything is written for it.
                        BeforeApprove(entity, currentOperId, currentBranchNo);

                        if (!ValidateBeforeApprove(entity, currentBranchNo, ref error))
                        {
                            // One failing plan rolls back every plan already saved in this batch,
                            // so approval is all or nothing.
                            ts.Rollback();
                            return false;
                        }

                        var updatedProperties = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
                        updatedProperties.Add(e => e.confirm_date);
                        updatedProperties.Add(e => e.confirm_man);
                        updatedProperties.Add(e => e.approve_flag);
                        // Only confirm_date, confirm_man and approve_flag are written, so the
                        // other columns of the stored row keep their values even though the entity
                        // was built from the DTO.
                        Repository.UpdateProperties(entity, updatedProperties);
                        Repository.Save();
                    }
                    ts.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Save or Commit, is reported through error
                // instead of being thrown. The transaction is then disposed without Commit.
                error = ex.Message;
                return false;
            }

            return true;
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

                        // Unlike approval, stop validation does not receive the current branch
                        // number.
                        if (!ValidateBeforeStop(entity, ref error))
                        {
                            ts.Rollback();
                            return false;
                        }

                        var updatedProperties = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
                        updatedProperties.Add(e => e.stop_date);
                        updatedProperties.Add(e => e.stop_man);
                        updatedProperties.Add(e => e.approve_flag);
                        // Only stop_date, stop_man and approve_flag are written for each plan.
                        Repository.UpdateProperties(entity, updatedProperties);
                        Repository.Save();
                    }
                    ts.Commit();
                }
            }
            catch (Exception ex)
            {
                // As in Approve, an exception becomes the error message and a false result.
                error = ex.Message;
                return false;
            }

            return true;
        }


        #endregion
    }
}
