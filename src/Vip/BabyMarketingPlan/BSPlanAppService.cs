using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Doc;
using EVMETOR.ESHOP5.Application.Vip.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core.Extensions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip.BabyMarketingPlan
{
    public class BSPlanAppService : BaseInfoAppService<BSPlanDTO, BSPlanDetailDTO, t_vip_bs_plan_master>
    {
        /// <summary>
        /// 新建子对象实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_vip_bs_plan_master CreateEntity(BSPlanDetailDTO dto, string operId)
        {
            //子对象不需要创建
            return new t_vip_bs_plan_master();
        }

        /// <summary>
        /// 新建一个主对象用于删除
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_vip_bs_plan_master CreateEntityForDelete(BSPlanDTO dto)
        {
            // Only plan_no is filled, because deletion needs just the key.
            t_vip_bs_plan_master entity = new t_vip_bs_plan_master()
            {
                plan_no = dto.plan_no
            };
            return entity;
        }

        /// <summary>
        /// The base step runs first, then the operator and time are overwritten, so these values
        /// win over anything the base sets.
        /// </summary>
        protected override void BeforeInsert(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base step runs before the operator and time are stamped, so these values are the
            // ones saved.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }

        protected override Expression<Func<BSPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists are sorted by plan number unless the caller gives another order.
            Expression<Func<BSPlanDTO, object>> orderByExpression = t => t.plan_no;
            return orderByExpression;
        }

        protected override bool ValidateBeforeDelete(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only approved plans are blocked from deletion. New and stopped plans can be deleted,
            // so an approved plan must be stopped first, as the message tells the user.
            if(entity.approve_flag==approve_flag.已审核)
            {
                message = "已审核的方案不允许删除，如要删除请先终止方案！";
                return false;
            }
            else
                return true;
        }

        protected bool ValidateBeforeApprove(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Approval is allowed only from the new state; an approved or stopped plan cannot be
            // approved again.
            if (entity.approve_flag != approve_flag.新建)
            {
                message = "已审核或已终止的方案不允许审核！";
                return false;
            }
            else
                return true;
        }

        protected bool ValidateBeforeStop(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Stopping is refused only for a plan that is already stopped, so both new and
            // approved plans can be stopped.
            if (entity.approve_flag == approve_flag.已终止)
            {
                message = "已终止的方案不允许终止！";
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// 新建实体--方案主表
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual t_vip_bs_plan_master CreateNewMaster(BSPlanDetailDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity instead of throwing; callers must handle the null.
            if (dto == null)
                return null;
            return new t_vip_bs_plan_master()
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                vip_type = dto.vip_type,
                oper_man = operId,
                approve_flag = approve_flag.新建,
                plan_no = _sheetNoSrv.GetSheetNo("BS",branchNo),
                cal_type = dto.cal_type,
                oper_date = DateTime.Now
            };
        }

        protected override void DealReturnDTOAfterInsert(BSPlanDetailDTO dto, t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            // The plan number exists only after insert, so it is copied back from the entity for
            // the caller to use.
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            // The DTO gets the time stored on the entity rather than a fresh clock read, so both
            // show the same value.
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// 创建修改的实体--方案
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual t_vip_bs_plan_master CreateUpdateMaster(BSPlanDetailDTO dto)
        {
            // Returns null for a null DTO, as CreateNewMaster does.
            if (dto == null)
                return null;
            // The update entity carries plan_no from the DTO as its key and leaves the status,
            // approval and stop fields at their defaults, and oper_man is not set here but in
            // BeforeModify.
            return new t_vip_bs_plan_master()
            {
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                cal_type = dto.cal_type,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                vip_type = dto.vip_type,
                oper_date = DateTime.Now,
                plan_no = dto.plan_no,
            };
        }

        /// <summary>
        /// 新建<审核>实体 -- 审核时更改状态
        /// </summary>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public t_vip_bs_plan_master CreateApproveMaster(t_vip_bs_plan_master master, string operId)
        {
            if (master == null)
                return null;
            // The passed entity is changed in place and returned, not copied; the caller must have
            // checked ValidateBeforeApprove first, since this sets the state unconditionally.
            master.approve_flag = approve_flag.已审核;
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        ///  新建<终止> 实体--终止时更改状态
        /// </summary>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public t_vip_bs_plan_master CreateStopMaster(t_vip_bs_plan_master master, string operId)
        {
            if (master == null)
                return null;
            // Changes the passed entity in place, like CreateApproveMaster; ValidateBeforeStop
            // should run before this call.
            master.approve_flag = approve_flag.已终止;
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 创建【按出生日期】的方案细表对象
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public t_vip_bs_plan_time CreateDetailsForTime(BSPlanDetailForTime detailDto,string plan_no)
        {
            // A null band yields null; the caller must skip it before saving.
            if (detailDto == null)
                return null;
            // time_guid comes from the client and is copied unchanged. Coupon rows from
            // CreateDetailsForCert carry the same value, which is what ties each coupon to its age
            // band, so both lists must use matching guids.
            t_vip_bs_plan_time detail = new t_vip_bs_plan_time
            {
                //由客户端给时间段分配一个标识，保证和证券的对应性
                time_guid = detailDto.time_guid,
                plan_no = plan_no,
                birth_days = detailDto.birth_days
            };
            //如果出生日期起止都不是零说明是范围出生日期而不是固定的 则保存起止日期
            if (detailDto.birth_range_begin != 0 && detailDto.birth_range_end != 0)
            {
                // The range is stored only when both bounds are non-zero, as text "begin,end", for
                // example 30 and 90 give "30,90". If either bound is zero, birth_range stays unset
                // and only birth_days describes the band.
                detail.birth_range = string.Format("{0},{1}", detailDto.birth_range_begin, detailDto.birth_range_end);
            }
            return detail;
        }

        /// <summary>
        /// 创建【证券明细】的方案细表对象
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public t_vip_bs_plan_cert CreateDetailsForCert(BSPlanDetailForCert detailDto,string plan_no)
        {
            // A null coupon row yields null; the caller must skip it before saving.
            if (detailDto == null)
                return null;
            // Only the coupon code, quantity and days-early are kept here; cert_type,
            // cert_facevalue and flow_id on the DTO are not copied into the row.
            t_vip_bs_plan_cert detail = new t_vip_bs_plan_cert
            {
                time_guid = detailDto.time_guid,
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num,
                pre_day=detailDto.pre_day
            };
            return detail;
        }
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;
        /// <summary>
        /// The services are created directly in the constructor, so each instance has its own
        /// copies.
        /// </summary>
        public BSPlanAppService()
            : base()
        {
            _sysSetSrv = new Domain.Admin.Implement.SysSettingService();
            _operGrant = new Domain.Admin.Implement.OperGrantService();
            _sheetNoSrv=new Domain.Common.Implement.SheetNoService();
        }
    }

    /// <summary>
    /// 母婴发券计划详细DTO
    /// </summary>
    public class BSPlanDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 计划编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 计划说明
        /// </summary>
        public string plan_memo { get; set; }

        /// <summary>
        /// 计划有效开始日期
        /// </summary>
        public DateTime begin_date { get; set; }

        /// <summary>
        /// 计划有效截止日期
        /// </summary>
        public DateTime end_date { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type_name { get; set; }

        /// <summary>
        /// 天数计算方式
        /// </summary>
        public cal_type cal_type { get; set; }

        /// <summary>
        /// 是否已审核 [辅助字段]
        /// </summary>
        public bool is_approve { get; set; }

        /// <summary>
        /// 是否已终止 [辅助字段]
        /// </summary>
        public bool is_stop { get; set; }

        /// <summary>
        /// 终止时间
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 终止操作员
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止操作员姓名
        /// </summary>
        public string stop_man_name { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_man_name { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 审核操作员
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核操作员姓名
        /// </summary>
        public string confirm_man_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime oper_date { get; set; }



        /// <summary>
        /// 按出生日期
        /// </summary>
        public List<BSPlanDetailForTime>  DetailsForTime { get; set; }
        /// <summary>
        /// 按证券面值
        /// </summary>
        public List<BSPlanDetailForCert>  DetailsForCert { get; set; }
    }

    /// <summary>
    /// 母婴发券计划明细--按出生时间
    /// </summary>
    public class BSPlanDetailForTime
    {
        /// <summary>
        /// 生成的唯一标识ID
        /// </summary>
        public string time_guid { get; set; }

        /// <summary>
        /// 计划编码
        /// </summary>
        public string plan_no { get; set; }
        
        /// <summary>
        /// 天数
        /// </summary>
        public int birth_days { get; set; }

        /// <summary>
        /// 范围
        /// </summary>
        public string birth_range { get; set; }
        /// <summary>
        /// 出生日期-起
        /// </summary>
        public int birth_range_begin { get; set; }
        /// <summary>
        /// 出生日期-止
        /// </summary>
        public int birth_range_end { get; set; }
    }



    /// <summary>
    /// 母婴发券计划明细--按零售券面值
    /// </summary>
    public class BSPlanDetailForCert
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }

        /// <summary>
        /// 计划编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 指向母婴发券计划细表_按出生日期的字段
        /// </summary>
        public string time_guid { get; set; }

        /// <summary>
        /// 券编码
        /// </summary>
        public string cert_code { get; set; }

        /// <summary>
        /// 证券类型
        /// </summary>
        public string cert_type { get; set; }

        /// <summary>
        /// 证券面值
        /// </summary>
        public decimal cert_facevalue { get; set; }

        /// <summary>
        /// 发卷数量
        /// </summary>
        public int send_num { get; set; }

        /// <summary>
        /// 提前发券天数
        /// </summary>
        public int pre_day { get; set; }

    }

    /// <summary>
    /// 母婴发券计划DTO
    /// </summary>
    public class BSPlanDTO : BaseEntityDTO
    {
        /// <summary>
        /// 计划编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 计划说明
        /// </summary>
        public string plan_memo { get; set; }

        /// <summary>
        /// 计划有效开始日期
        /// </summary>
        public DateTime begin_date { get; set; }

        /// <summary>
        /// 计划有效截止日期
        /// </summary>
        public DateTime end_date { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type_name { get; set; }

        /// <summary>
        /// 天数计算方式
        /// </summary>
        public string cal_type_name { get; set; }

        /// <summary>
        /// 是否已审核 [辅助字段]
        /// </summary>
        public bool is_approve { get; set; }

        /// <summary>
        /// 是否已终止 [辅助字段]
        /// </summary>
        public bool is_stop { get; set; }

        /// <summary>
        /// 终止时间
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 终止操作员
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止操作员姓名
        /// </summary>
        public string stop_man_name { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_man_name { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 审核操作员姓名
        /// </summary>
        public string confirm_man_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime oper_date { get; set; }
    }
}
