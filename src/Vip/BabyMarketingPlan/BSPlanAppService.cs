using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip.BabyMarketingPlan
{
    public partial class BSPlanAppService : BaseInfoAppService<BSPlanDTO, BSPlanDetailDTO, t_vip_bs_plan_master>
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





        private IOperGrantService _operGrant;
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
