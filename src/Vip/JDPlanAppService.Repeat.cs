/*
 * Manages plan master records on top of BaseInfoAppService: overridden hooks supply entity
 * construction, default ordering by plan_no, validation and audit stamping, while public factory
 * methods build masters for creation, update, approval and stopping, and cert rows tied to a plan
 * number. approve_flag carries the lifecycle: new and updated masters get "0", approval sets "1"
 * and stopping sets "2", and the validators gate deletion, approval and stopping on that value.
 * New plan numbers are requested from the sheet number service with "JD" and the caller's branch
 * number.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 类名：JDPlanAppService
    /// 描述：节点方案档案应用服务
    /// </summary>
    public class JDPlanAppService : BaseInfoAppService<JDPlanDTO, JDPlanDetailDTO, t_vip_jd_plan_master>
    {
        /// <summary>
        /// Sheet number service that CreateNewMaster calls for a fresh plan_no; the constructor
        /// assigns a SheetNoService.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;
        #region 构造方法
        public JDPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region protected virtual方法
        /// <summary>
        /// 根据表单DTO创建t_vip_jd_plan_master实体
        /// </summary>
        /// <returns></returns>
        protected override t_vip_jd_plan_master CreateEntity(JDPlanDetailDTO dto, string operId)
        {
            // Returns a master with no fields set; neither dto nor operId is read here, and
            // populated masters are built by CreateNewMaster and CreateUpdateMaster.
            return new t_vip_jd_plan_master
            {

            };
        }
        /// <summary>
        /// 根据列表DTO创建t_vip_jd_plan_master实体
        /// </summary>
        /// <returns></returns>
        protected override t_vip_jd_plan_master CreateEntityForDelete(JDPlanDTO dto)
        {
            // Only the key is needed to identify the row to delete, so plan_no is the sole field
            // copied.
            return new t_vip_jd_plan_master
            {
                plan_no = dto.plan_no
            };
        }
        /// <summary>
        /// 创建默认排序表达式
        /// 默认为按方案编码排序
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<JDPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<JDPlanDTO, object>> func = (t => t.plan_no);
            return func;
        }
        /// <summary>
        /// 删除前验证
        /// 如果需要做删除前的验证，可以在子类重写该方法
        /// 验证不通过应返回FALSE,并在message中指明错误信息
        /// 如果应用子类的验证则先调用基类验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ValidateBeforeDelete(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only the approved state "1" blocks deletion, so a new "0" or stopped "2" plan can be
            // deleted; an approved plan has to be stopped first.
            if (entity.approve_flag == "1")
            {
                message = "已审核的方案不允许删除，如要删除请先终止方案！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 审核前验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool ValidateBeforeApprove(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Approval is allowed only from the new state "0"; both "1" and "2" are rejected, so a
            // plan is approved at most once and never after it has been stopped.
            if (entity.approve_flag != "0")
            {
                message = "已审核或已终止的方案不允许审核！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 终止前验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool ValidateBeforeStop(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Stopping is refused only for "2", so both new and approved plans can be stopped,
            // while a second stop is rejected with a message.
            if (entity.approve_flag == "2")
            {
                message = "已终止的方案不允许终止！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 新增前准备
        /// 为需要新增的DBENTITY准备一些数据，比如获取GUID｜主键SEQ｜返回时间戳等
        /// 可以在子类重写该方法
        /// </summary>
        /// <param name="entity"></param>
        protected override void BeforeInsert(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base preparation runs first, so these operator and time stamps take precedence
            // over any value the base call assigns to them.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }
        #endregion

        /// <summary>
        /// 创建新的方案主表对象
        /// </summary>
        /// <param name="dto">UI数据转化后的数据</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">部门</param>
        /// <returns></returns>
        public virtual t_vip_jd_plan_master CreateNewMaster(JDPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            // approve_flag starts at "0" so the plan can later be approved; plan_no is requested
            // with "JD" and the branchNo argument, not dto.branch_no, which only becomes the
            // plan's stored branch.
            return new t_vip_jd_plan_master
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                vip_type = dto.vip_type,
                branch_no = dto.branch_no,
                approve_flag = "0",
                plan_no = _sheetNoSrv.GetSheetNo("JD", branchNo)
            };
        }

        protected override void DealReturnDTOAfterInsert(JDPlanDetailDTO dto, t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            // Copies the generated plan number and audit fields back into the DTO so the caller
            // sees the new plan_no; oper_date comes from the entity, matching what BeforeInsert
            // stamped.
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// 修改前准备
        /// 为需要修改的DBENTITY准备一些数据，比如返回时间戳等
        /// 可以在子类重写该方法
        /// </summary>
        /// <param name="entity"></param>
        protected override void BeforeModify(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }
        /// <summary>
        /// 根据表单DTO创建t_vip_jd_plan_master实体
        /// </summary>
        /// <returns></returns>
        public virtual t_vip_jd_plan_master CreateUpdateMaster(JDPlanDetailDTO dto)
        {
            if (dto == null) return null;

            // Keeps the incoming plan_no so the update targets the existing row, and resets
            // approve_flag to "0"; no sheet number is drawn here.
            return new t_vip_jd_plan_master
            {
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                vip_type = dto.vip_type,
                branch_no = dto.branch_no,
                approve_flag = "0",
                plan_no = dto.plan_no
            };
        }
        public t_vip_jd_plan_master CreateApproveMaster(t_vip_jd_plan_master master, string operId)
        {
            if (master == null) return null;
            // Mutates and returns the same instance it was given, setting state "1" with approver
            // and time; a null master gives null.
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }
        public t_vip_jd_plan_master CreateStopMaster(t_vip_jd_plan_master master, string operId)
        {
            if (master == null) return null;
            // Like approval, this changes the passed instance in place, moving it to state "2" and
            // recording who stopped it and when.
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }
        public t_vip_jd_plan_cert CreateDetailsForCert(JDPlanDetailForCert detailDto, string plan_no)
        {
            if (detailDto == null)
                return null;
            // The plan_no comes from the caller, not from the detail DTO; only cert_code and
            // send_num are kept, and the other detail fields are dropped.
            return new t_vip_jd_plan_cert
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
        }
    }
}
