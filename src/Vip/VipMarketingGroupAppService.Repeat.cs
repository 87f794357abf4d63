/*
 * Runs four actions on a VIP marketing group through the stored procedure
 * pr_vip_marketing_group_vip_fetch, and copies group DTOs into master and detail entities. The
 * actions are told apart by a @flag value from "1" to "4". Each action first overwrites the
 * request's is_vip_manage_by_area from system settings, then builds the same named-argument
 * command and runs it in a read-uncommitted transaction; on failure it rolls back and rethrows.
 * Recalculate and SendSMS read the rows the procedure returns: the first stores their count
 * through UpdateVipCount, the second sends them one SMS batch. Detail rows take their group_no
 * from the master's flow_id.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipMarketingGroupAppService : BaseInfoAppService<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {
        #region members
        /// <summary>
        /// Every action below reads the vip_manage_by_area setting through this service before it
        /// calls the procedure.
        /// </summary>
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;

        
        #endregion

        #region ctor
        /// <summary>
        /// Creates the concrete setting, grant and sheet-number services directly, so a caller
        /// cannot supply other instances.
        /// </summary>
        public VipMarketingGroupAppService()
        {

            _sysSetSrv = new Domain.Admin.Implement.SysSettingService();
            _operGrant = new Domain.Admin.Implement.OperGrantService();
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
        }
        #endregion

        #region Action
        public bool Recalculate(VipMarketingGroupVipsFetchRequest request)
        {
            bool ok = false;
            // Overwrites any value the caller set. The system setting decides this flag, and the
            // new value stays on the caller's request object afterwards.
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);
            // Each argument is bound by name (@group_no=@group_no), so the order of cmdParms need
            // not match this text. Every name appended here still needs a matching SqlParameter
            // below.
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.Append(" execute pr_vip_marketing_group_vip_fetch ");
            cmdText.Append("  @group_no=@group_no");
            cmdText.Append(" ,@login_branch_no=@login_branch_no");
            cmdText.Append(" ,@is_area_login=@is_area_login");
            cmdText.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            cmdText.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            cmdText.Append(" ,@is_vip_only=@is_vip_only");
            cmdText.Append(" ,@sale_flag=@sale_flag");
            cmdText.Append(" ,@sale_id=@sale_id");
            cmdText.Append(" ,@oper_id=@oper_id");
            cmdText.Append(" ,@flag=@flag");

            List<System.Data.SqlClient.SqlParameter> cmdParms = new List<System.Data.SqlClient.SqlParameter>();
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));//用于区分导购的筛选条件有哪些门店
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            // Flag "1" is what tells this call apart from the other actions, which send "2", "3"
            // and "4" to the same procedure.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@flag", "1"));

            List<VipMarketingGroupVipsFetchResponse> result = new List<VipMarketingGroupVipsFetchResponse>();

            // ReadUncommitted lets the procedure see rows that other transactions have not yet
            // committed. The commit comes only after every row has been read.
            using (DbContextTransaction trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var list = Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(cmdText.ToString(), cmdParms.ToArray<object>());

                    // SqlQuery is lazy. ToList makes the procedure run here, inside the
                    // transaction, rather than later when the rows are first enumerated.
                    result = list.ToList();

                    trans.Commit();
                    ok = true;
                }
                catch (Exception ex)
                {
                    ok = false;
                    // Rolling back before the rethrow undoes the failed work before the caller
                    // sees the exception.
                    trans.Rollback();
                    throw ex;
                }
            }

            // This runs after the transaction has been disposed, so the count write is not part of
            // it. When the procedure returns zero rows, the stored count becomes 0.
            UpdateVipCount(request, result);
            return ok;
        }
        /// <summary>
        /// 贴标签
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool PasteLabel(VipMarketingGroupPasteLabelRequest request)
        {
            bool ok = false;
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.Append(" execute pr_vip_marketing_group_vip_fetch ");
            cmdText.Append("  @group_no=@group_no");
            cmdText.Append(" ,@login_branch_no=@login_branch_no");
            cmdText.Append(" ,@is_area_login=@is_area_login");
            cmdText.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            cmdText.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            cmdText.Append(" ,@is_vip_only=@is_vip_only");
            cmdText.Append(" ,@sale_flag=@sale_flag");
            cmdText.Append(" ,@sale_id=@sale_id");
            cmdText.Append(" ,@oper_id=@oper_id");
            cmdText.Append(" ,@flag=@flag");
            cmdText.Append(" ,@tag_ids=@tag_ids");


            List<System.Data.SqlClient.SqlParameter> cmdParms = new List<System.Data.SqlClient.SqlParameter>();
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));//用于区分导购的筛选条件有哪些门店
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            // Flag "2" marks the labelling call. It is the only action here that also sends
            // @tag_ids.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@flag", "2"));
            // Tag ids are joined with commas, so labels with tag_id 5 and 9 give "5,9". An empty
            // labels list sends an empty string. A null list throws in Select before any database
            // work.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@tag_ids",string.Join(",",request.labels.Select(x => x.tag_id))));

            List<VipMarketingGroupVipsFetchResponse> result = new List<VipMarketingGroupVipsFetchResponse>();

            using (DbContextTransaction trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {

                try
                {
                    // ExecuteSqlCommand ignores any rows the procedure might return. Only success
                    // or an exception matters here.
                    Repository.Database.ExecuteSqlCommand(cmdText.ToString(), cmdParms.ToArray<object>());

                    trans.Commit();
                    ok = true;

                }
                catch (Exception ex)
                {
                    ok = false;
                    trans.Rollback();
                    throw ex;
                }
            }

            // Getting here means the command and its commit both succeeded, so the value is true.
            return ok;
        }
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="request"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SendSMS(VipMarketingGroupSendSMSRequest request, out string msg)
        {
            bool ok = false;
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);

            //生成发送短信的客户列表 (一般需要从数据库中查询，海量数据)
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.Append(" execute pr_vip_marketing_group_vip_fetch ");
            cmdText.Append("  @group_no=@group_no");
            cmdText.Append(" ,@login_branch_no=@login_branch_no");
            cmdText.Append(" ,@is_area_login=@is_area_login");
            cmdText.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            cmdText.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            cmdText.Append(" ,@is_vip_only=@is_vip_only");
            cmdText.Append(" ,@sale_flag=@sale_flag");
            cmdText.Append(" ,@sale_id=@sale_id");
            cmdText.Append(" ,@oper_id=@oper_id");
            cmdText.Append(" ,@flag=@flag");


            List<System.Data.SqlClient.SqlParameter> cmdParms = new List<System.Data.SqlClient.SqlParameter>();
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));//用于区分导购的筛选条件有哪些门店
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            // Flag "3" asks the procedure for the SMS recipients. Their rows are read back as in
            // Recalculate but are not counted.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@flag", "3"));

            List<VipMarketingGroupVipsFetchResponse> result = new List<VipMarketingGroupVipsFetchResponse>();

            using (DbContextTransaction trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var list = Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(cmdText.ToString(), cmdParms.ToArray<object>());

                    result = list.ToList();

                    // The commit comes before any message is sent, so SMS sending is outside the
                    // transaction and a failed send cannot undo the query.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    ok = false;
                    trans.Rollback();
                    throw ex;
                }
            }
            // msg receives the SMS service's error text. It is null when the procedure returned no
            // rows, because SendMessageForVips then returns early.
            msg = SendMessageForVips(request, result);

            // Success depends only on msg. Null (no recipients) or empty (no error reported) gives
            // true; any error text gives false.
            ok = string.IsNullOrEmpty(msg);
            return ok;
        }

        /// <summary>
        /// Builds one SMSInfo carrying the request's title, content, loan and operator, plus one
        /// SMSVipInfo per fetched row, and sends the whole batch in a single Send call. For a null
        /// or empty list it returns null without creating the SMS service. Otherwise it returns
        /// whatever error text Send writes to its out parameter.
        /// </summary>
        private string SendMessageForVips(VipMarketingGroupSendSMSRequest request, List<VipMarketingGroupVipsFetchResponse> response)
        {
            if (response == null || response.Count == 0)
                return null;
            string errMessage = string.Empty;
            ISMS smsAppService = new EVMETOR.ESHOP5.Application.SMSAppService();
            SMSInfo info = new SMSInfo()
            {
                Title = request.title
                , Content = request.content
                , Loan = request.loan
                , OperId = request.oper_id
                , Vips = new List<SMSVipInfo>()
            };
            // Each row becomes exactly one recipient. Duplicate or empty mobiles from the
            // procedure are passed on unchanged.
            response.ForEach(x =>
            {
                info.Vips.Add(new SMSVipInfo {
                    Mobile = x.mobile
                    , CardId = x.card_id
                    , VipName = x.vip_name
                });
            });
            smsAppService.Send(info, out errMessage);
            return errMessage;

        }

        /// <summary>
        /// 指派导购
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool AllocationSaleman(VipMarketingGroupAllocationSalemanRequest request)
        {
            bool ok = false;
            request.is_vip_manage_by_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.Append(" execute pr_vip_marketing_group_vip_fetch ");
            cmdText.Append("  @group_no=@group_no");
            cmdText.Append(" ,@login_branch_no=@login_branch_no");
            cmdText.Append(" ,@is_area_login=@is_area_login");
            cmdText.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            cmdText.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            cmdText.Append(" ,@is_vip_only=@is_vip_only");
            cmdText.Append(" ,@sale_flag=@sale_flag");
            cmdText.Append(" ,@sale_id=@sale_id");
            cmdText.Append(" ,@oper_id=@oper_id");
            cmdText.Append(" ,@flag=@flag");
            cmdText.Append(" ,@new_sale_id=@new_sale_id");


            List<System.Data.SqlClient.SqlParameter> cmdParms = new List<System.Data.SqlClient.SqlParameter>();
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));//用于区分导购的筛选条件有哪些门店
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            // Flag "4" is the only call that carries @new_sale_id.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@flag", "4"));
            // Because the single id is wrapped in an array, Join returns it unchanged: "S01" stays
            // "S01". A null id becomes an empty string.
            cmdParms.Add(new System.Data.SqlClient.SqlParameter("@new_sale_id",string.Join(",",new string[]{ request .new_sale_id})));

            List<VipMarketingGroupVipsFetchResponse> result = new List<VipMarketingGroupVipsFetchResponse>();

            using (DbContextTransaction trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // No rows are read back. The method returns true only after this command and
                    // its commit both succeed.
                    Repository.Database.ExecuteSqlCommand(cmdText.ToString(), cmdParms.ToArray<object>());

                    trans.Commit();
                    ok = true;
                }
                catch (Exception ex)
                {
                    ok = false;
                    trans.Rollback();
                    throw ex;
                }
            }

            return ok;
        }

        #endregion

        /// <summary>
        /// Stamps the operator and the current time on a new master. Insert calls this after
        /// CreateNewMaster, which already set the same fields, so these are the values saved.
        /// </summary>
        protected override void BeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }
        /// <summary>
        /// Modify calls this after CreateUpdateMaster, so these stamps replace the modify_id and
        /// modify_date copied from the DTO.
        /// </summary>
        protected override void BeforeModify(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }


        /// <summary>
        /// Tells the base class that its default ordering is not ascending.
        /// </summary>
        protected override bool IsAscOrderBy()
        {
            return false;
        }

        #region CreateNewMasterDto
        /// <summary>
        /// Returns null when the DTO or its master is missing. flow_id is left unset here; Insert
        /// reads it back from the master after saving it.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateNewMaster(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null || dto.master == null)
                return null;
            return new t_vip_marketing_group_master()
            {
                group_name = dto.master.group_name
                ,
                english_name = dto.master.english_name
                ,
                group_type = dto.master.group_type
                ,
                brief_desc = dto.master.brief_desc
                ,modify_id = operId//修改人
                ,modify_date = DateTime.Now//修改时间
            };

        }
        #endregion
        #region CreateNewDetailDtos
        /// <summary>
        /// Builds one detail row per filter DTO, copying item_no into filter_no. group_no comes
        /// from dto.master.flow_id, so that field must already hold the saved master's id, as
        /// Insert sets before calling this. A null dto.details throws at the foreach.
        /// </summary>
        public virtual List<t_vip_marketing_group_detail> CreateNewDetails(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            List<t_vip_marketing_group_detail> details = new List<t_vip_marketing_group_detail>();
            foreach (VipMarketingGroupFiltersDTO detailDto in dto.details)
            {
                t_vip_marketing_group_detail detail = new t_vip_marketing_group_detail();
                detail.group_no = dto.master.flow_id;//关联表id
                detail.filter_no = detailDto.item_no;
                detail.value_text_from = detailDto.value_text_from;
                detail.value_text_to = detailDto.value_text_to;
                detail.value_amt_from = detailDto.value_amt_from;
                detail.value_amt_to = detailDto.value_amt_to;
                detail.value_num_from = detailDto.value_num_from;
                detail.value_num_to = detailDto.value_num_to;
                detail.value_list = detailDto.value_list;
                detail.type = detailDto.type;
                details.Add(detail);

            }
            return details;
        }

        #endregion
        #region CreateUpdateMasterDto
        /// <summary>
        /// Only dto is checked for null; a null dto.master throws. Modify date and operator are
        /// copied from the DTO, not stamped here.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateUpdateMaster(VipMarketingGroupDetailDTO dto)
        {
            if (dto == null)
                return null;
            return new t_vip_marketing_group_master()
            {
                flow_id = dto.master.flow_id,
                group_type = dto.master.group_type,
                group_name = dto.master.group_name,
                english_name = dto.master.english_name,
                brief_desc = dto.master.brief_desc,
                modify_date = dto.master.modify_date,
                modify_id = dto.master.modify_id
            };

        }
        #endregion
        #region CreateDetailDtos
        /// <summary>
        /// Unlike CreateNewDetails, this takes the group key from the master passed in rather than
        /// from the DTO, so master must not be null. Modify uses it to rebuild every detail row
        /// from the request.
        /// </summary>
        public virtual t_vip_marketing_group_detail CreateDetails(VipMarketingGroupFiltersDTO detailDto, t_vip_marketing_group_master master)
        {
            if (detailDto == null)
                return null;

            t_vip_marketing_group_detail detail = new t_vip_marketing_group_detail()
            {
                group_no = master.flow_id,
                filter_no = detailDto.item_no,
                value_text_from = detailDto.value_text_from,
                value_text_to = detailDto.value_text_to,
                value_num_from = detailDto.value_num_from,
                value_num_to = detailDto.value_num_to,
                value_amt_from = detailDto.value_amt_from,
                value_amt_to = detailDto.value_amt_to,
                value_list = detailDto.value_list,
                type = detailDto.type,
            };
            return detail;

        }

        #endregion


        #region CreateEntity
        /// <summary>
        /// Ignores dto and operId and returns an empty master. The Insert override builds its
        /// masters with CreateNewMaster instead.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntity(VipMarketingGroupDetailDTO dto, string operId)
        {
            t_vip_marketing_group_master entity = new t_vip_marketing_group_master();
           return entity;

        }
        #endregion

        #region CreateEntityForDelete
        /// <summary>
        /// Only flow_id is filled in. Delete uses that key to find the detail and VIP rows, and
        /// passes this key-only entity to Repository.Remove.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntityForDelete(VipMarketingGroupDTO dto)
        {
            return new t_vip_marketing_group_master()
            {
                flow_id = dto.flow_id
            };
        }
        #endregion

    }
}
