/*
 * Manages plan records in two tables: a master row and cert rows that each hold a cert code and a
 * send count. Insert and Modify turn the detail DTO into a master entity and a list of cert rows.
 * They then write both inside one database transaction, after running a validation hook. Status
 * moves from UnValid to Valid through ApproveSheet and to Stopped through StopSheet. The
 * validators stop a Valid or Stopped plan from being modified or deleted. A null argument throws,
 * while any other exception is caught and its message is returned through the ref error parameter
 * with a null or false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
	#region 
	/// <summary>
	/// Generic arguments are the list DTO, the detail DTO and the master entity; Repository and the
	/// Before/After/Validate hooks come from the base class, and the overrides below decide how
	/// both tables are written.
	/// </summary>
	public class PJPlanAppService : BaseInfoAppService<
		PJPlanDTO,
		PJPlanDetailDTO,
		t_vip_pj_plan_master>
	{
		protected ISysSettingService _sysSetSrv;
		private IOperGrantService _operGrant;
		/// <summary>
		/// Supplies plan_no for new plans in CreateNewMaster.
		/// </summary>
		protected ISheetNoService _sheetNoSrv;
		/// <summary>
		/// Each service instance builds its own concrete helper services here rather than receiving
		/// them.
		/// </summary>
		public PJPlanAppService()
		{
			_sysSetSrv = new SysSettingService();
			_operGrant = new OperGrantService();
			_sheetNoSrv = new SheetNoService();
		}
		
		/// <summary>
		/// Returns a blank entity; Insert below does not call it and builds the master through
		/// CreateNewMaster instead.
		/// </summary>
		protected override t_vip_pj_plan_master CreateEntity(PJPlanDetailDTO dto, string operId)
		{
			return new t_vip_pj_plan_master();
		}
		
		/// <summary>
		/// Only the key is filled; Delete copies approve_flag onto it from the stored row so
		/// ValidateBeforeDelete checks the real status.
		/// </summary>
		protected override t_vip_pj_plan_master CreateEntityForDelete(PJPlanDTO dto)
		{
			//主键
			var entity = new t_vip_pj_plan_master(){ plan_no = dto.plan_no };
			return entity;
		}
		
		/// <summary>
		/// Runs inside the transaction after CreateNewMaster, so oper_man and oper_date are stamped
		/// again at save time.
		/// </summary>
		protected override void BeforeInsert(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
		{
			base.BeforeInsert(entity, operId, operName, branchNo, branchName);
			
			//操作相关
			entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
		}
		
		/// <summary>
		/// CreateUpdateMaster leaves oper_man unset, so this is where the modifying operator is
		/// written to the entity.
		/// </summary>
		protected override void BeforeModify(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
		{
			base.BeforeModify(entity, operId, operName, branchNo, branchName);
			
			//操作相关
			entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }
		
		
		/// <summary>
		/// 创建一个排序表达式，默认按PlanNo排序
		/// </summary>
		/// <returns></returns>
		protected override Expression<Func<PJPlanDTO, object>> CreateDefaultOrderByExpression()
		{
			// Used when no other sort order is supplied: rows are ordered by plan number.
			Expression<Func<PJPlanDTO, object>> func_OrderBy = t => t.plan_no;
			
			return func_OrderBy;
		}
		
		
		#region CRUD重写
		
		/// <summary>
        /// 插入单据（用于新增方案）
		/// </summary>
		/// <param name="data">详情数据传输对象</param>
		/// <param name="operId">操作者编号</param>
		/// <param name="operName">操作者名称</param>
		/// <param name="branchNo">分支机构编码</param>
		/// <param name="branchName">分支机构名称</param>
		/// <param name="error">错误信息（由于返回值表明了创建操作是否成功，因此这里用ref而不是return）</param>
		/// <returns>插入成功则返回新值对象，失败则返回null</returns>
		public override PJPlanDetailDTO Insert(PJPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			// Checked outside the try, so a null DTO throws instead of being reported through
			// error.
			if(data == null) throw new ArgumentNullException("data");
			   
			try
			{
				// The plan number is taken from the sheet-number service here, before the
				// transaction, so each cert row can be keyed by it.
				var master = CreateNewMaster(data, operId, branchNo);
                
			    var detailsDTO = data.detail;
			    var details = new List<t_vip_pj_plan_cert>();
				if(detailsDTO != null)
				{
				    //赠券编码、赠送数量
                    details = detailsDTO.Select(t => CreateDetails(t,master.plan_no)).ToList();
				}
				
				// Master and cert rows are saved under one transaction, so a failed validation or
				// save leaves neither table changed.
				using(var tran = Repository.Database.BeginTransaction())
				{
					BeforeInsert(master, operId, operName, branchNo, branchName);
					// Validation runs after BeforeInsert, so it sees the stamped operator and
					// date.
					if(!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return null;
					}
					
					//添加主表记录
					Repository.Add(master);   
				
					// Adding is skipped when the DTO had no detail list or an empty one.
					if (details != null && details.Count() > 0)
					{
						Repository.Add(details);
					}

					// Save comes before AfterInsert and Commit; if either throws, the using block
					// ends without a commit and the catch reports the message.
					Repository.Save();
					AfterInsert(master, operId, operName, branchNo, branchName);
					tran.Commit();
				}
				
				// Writes the generated plan_no, operator and date back into the caller's DTO,
				// which is the object returned.
				DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
				return data;
			}
			catch(Exception e)
			{
				// Any failure, including a null cert_code in a detail item, ends here with a null
				// result.
				error = e.Message;
				return null;
			}
		}
		
		/// <summary>
        /// 更新单据（用于更新方案，用不到DTO里的String oper_man, DateTime oper_date, pj_approve_flag approve_flag,九个多余属性）
		/// </summary>
		/// <param name="data">详情数据传输对象</param>
		/// <param name="operId">操作者编号</param>
		/// <param name="operName">操作者名称</param>
		/// <param name="branchNo">分支机构编码</param>
		/// <param name="branchName">分支机构名称</param>
		/// <param name="error">错误信息（由于返回值表明了更新操作是否成功，因此这里用ref而不是return）</param>
		/// <returns>返回更新后的实体，若更新失败则返回null</returns>
		public override PJPlanDetailDTO Modify(PJPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			if(data == null) throw new ArgumentNullException("data");
			
			try
			{
			    // Builds a new entity from the DTO, not one loaded from the database, and sets its
			    // status to UnValid.
			    var master = CreateUpdateMaster(data);

			    var detailsDTO = data.detail;
			    var details = new List<t_vip_pj_plan_cert>();
			    if (detailsDTO != null)
			    {
			        details = detailsDTO.Select(t => CreateDetails(t, master.plan_no)).ToList();
			    }
                
                // Cert rows are replaced wholesale. For example, with 3 stored rows and 2 in the
                // DTO, all 3 are removed and the 2 are added. A null or empty detail list leaves
                // the plan with no certs.
                var existDetails = Repository.t_vip_pj_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();
				
				using(var tran = Repository.Database.BeginTransaction())
				{
					BeforeModify(master, operId, operName, branchNo, branchName);
					// The check reads the stored row, because the built entity always carries
					// UnValid.
					if(!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return null;
					}
				
					Repository.Update(master);

                    Repository.Remove(existDetails);
                    Repository.Add(details);
					Repository.Save();
					AfterModify(master, operId, operName, branchNo, branchName);
					tran.Commit();
				}
				
				DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
				return data;
			}
			catch(Exception e)
			{
				error = e.Message;
				return null;
			}
		}
		
		
		
		protected override bool ValidateBeforeModify(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			// Queries the database by plan_no. Any stored row with status Valid or Stopped blocks
			// the change. A plan_no with no stored row passes on to the base check.
			if (Repository.t_vip_pj_plan_master.Count(t => t.plan_no == entity.plan_no && (t.approve_flag == pj_approve_flag.Valid || t.approve_flag == pj_approve_flag.Stopped)) > 0)
			{
				message = "已审核或已终止的方案不允许修改！";
				return false;
			}
			return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
		}

		protected override bool ValidateBeforeDelete(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
		     // Only Valid and Stopped plans are refused; any other status returns true without
		     // calling the base validator.
		     if (entity.approve_flag == pj_approve_flag.Valid)
            {
                message = "根据业务规则，方案为已审核状态，不允许删除！";
                return false;
            }
		     if (entity.approve_flag == pj_approve_flag.Stopped)
		     {
                message = "根据业务规则，方案为已终止状态，不允许删除！";
		         return false;
		     }
            return true;
		}

        /// <summary>
        /// 根据单据编号删除单据
        /// </summary>
        /// <param name="data">用传进来的DTO作为参数</param>
        /// <param name="operId">操作者编号</param>
        /// <param name="operName">操作者名称</param>
        /// <param name="branchNo">分支机构编码</param>
        /// <param name="branchName">分支机构名称</param>
        /// <param name="error">错误信息（由于返回值表明了创建操作是否成功，因此这里用ref而不是return）</param>
        /// <returns>删除成功返回true，若删除失败返回false</returns>
        public override bool Delete(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");

            try
            {
                var entity = CreateEntityForDelete(data);
                // Read with AsNoTracking so the context does not also track this copy next to the
                // key-only entity passed to Remove.
                var existing = Repository.t_vip_pj_plan_master.AsNoTracking().FirstOrDefault(t => t.plan_no == data.plan_no);
                if (existing != null) entity.approve_flag = existing.approve_flag;
                // The cert rows are removed in the same Save as the master, so a plan is never
                // left half deleted.
                var detail = Repository.t_vip_pj_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                     {
                         tran.Rollback(); //若执行失败则不改变数据库
                        return false;
                     }

                    Repository.Remove(entity);
                    Repository.Remove(detail);
                    Repository.Save();
                    tran.Commit(); //执行成功则提交事务
                }
                return true;
            }
            catch(Exception e)
            {
                error = e.Message;
                return false;
            }
            
        }

        #endregion

		/// <summary>
		/// 根据单据编号审核单据
		/// </summary>
		/// <param name="data">用传进来的DTO作为参数</param>
		/// <param name="operId">操作者编号</param>
		/// <param name="operName">操作者名称</param>
		/// <param name="branchNo">分支机构编码</param>
		/// <param name="branchName">分支机构名称</param>
		/// <param name="error">错误信息（由于返回值表明了事务是否成功，因此这里用ref而不是return）</param>
		/// <returns>审核成功返回true，若审核失败返回false</returns>
        public bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");

            try
            {
               // Loads the stored master, which CreateApproveMaster then changes in place before
               // Update.
               var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Only an UnValid plan passes, so approving twice, or approving a stopped
                    // plan, fails with a message.
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                     {
                         tran.Rollback(); //若执行失败则不改变数据库
                        return false;
                     }
                    // Sets status Valid and records the confirming operator and time.
                    var newEntity = CreateApproveMaster(entity, operId);
                    Repository.Update(newEntity);
                    Repository.Save();
                    tran.Commit(); //执行成功则提交事务
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        protected bool ValidateBeforeApprove(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
       {
           // Approval is allowed from UnValid only.
           if (entity.approve_flag != pj_approve_flag.UnValid)
           {
               message = "单据状态不符合审核条件，请检查！";
               return false;
           }

           return true;
       }

        /// <summary>
		/// 根据单据编号终止单据
		/// </summary>
		/// <param name="data">用传进来的DTO作为参数</param>
		/// <param name="operId">操作者编号</param>
		/// <param name="operName">操作者名称</param>
		/// <param name="branchNo">分支机构编码</param>
		/// <param name="branchName">分支机构名称</param>
		/// <param name="error">错误信息（由于返回值表明了事务是否成功，因此这里用ref而不是return）</param>
		/// <returns>终止成功返回true，若终止失败返回false</returns>
        public bool StopSheet(PJPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");

            try
            {
                // Same flow as ApproveSheet, but CreateStopMaster sets Stopped and records
                // stop_man and stop_date.
                var entity = Repository.t_vip_pj_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                     {
                         tran.Rollback(); //若执行失败则不改变数据库
                        return false;
                     }
                    var newEntity = CreateStopMaster(entity, operId);
                    Repository.Update(newEntity);
                    Repository.Save();
                    tran.Commit(); //执行成功则提交事务
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        protected bool ValidateBeforeStop(t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
    // Only an already Stopped plan is refused, so both UnValid and Valid plans can be stopped.
    if (entity.approve_flag == pj_approve_flag.Stopped)
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
		    return true;
		}
		
		
		#region 自定义方法

        #region 创建实体（用于新建）

        /// <summary>
        /// Every new plan starts as UnValid, with a plan_no from the sheet-number service for
        /// prefix "PJ" and the caller's branch; a null DTO yields null.
        /// </summary>
        public virtual t_vip_pj_plan_master CreateNewMaster(PJPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_vip_pj_plan_master()
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                chk_acc= dto.chk_acc,
                chk_amt= dto.chk_amt,
                chk_cert= dto.chk_cert,
                plan_memo= dto.plan_memo,
                send_acc= dto.send_acc,
                send_amt= dto.send_amt,
                vip_type= dto.vip_type,
                oper_man= operId,
                approve_flag= pj_approve_flag.UnValid,
                plan_no = _sheetNoSrv.GetSheetNo("PJ",branchNo),
                oper_date= DateTime.Now,
            };
            return master;
        }

        #endregion
        
        #region 返回DTO
        
        /// <summary>
        /// Runs after Commit, so the values copied back are the ones that were saved.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(PJPlanDetailDTO dto, t_vip_pj_plan_master entity, string operId, string operName, string branchNo, string branchName)
		{
			base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
			dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_name = operName;
            dto.oper_date = entity.oper_date;
        }

		#endregion

		#region 创建实体（用于修改）
        
		/// <summary>
		/// Unlike CreateNewMaster, this sets no oper_man and keeps the caller's plan_no; it resets
		/// status to UnValid, and the update is only saved when the stored plan is not Valid or
		/// Stopped.
		/// </summary>
		public virtual t_vip_pj_plan_master CreateUpdateMaster(PJPlanDetailDTO dto)
		{
			if(dto == null) return null;

			var master = new t_vip_pj_plan_master()
			{
                begin_date= dto.begin_date,
                end_date = dto.end_date,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt,
                vip_type= dto.vip_type,
                approve_flag = pj_approve_flag.UnValid,
                oper_date = DateTime.Now,
                plan_no = dto.plan_no,
				
			};
			return master;
		}


        #endregion

		/// <summary>
		/// 创建从表(多表体)
		/// </summary>
		/// <param name="detailDto">字表DTO</param>
		/// <param name="plan_no">主表方案编号</param>
		/// <returns>从表实体</returns>
        public t_vip_pj_plan_cert CreateDetails(PJPlanDetailCodeDTO detailDto, string plan_no)
        {
            // A null item yields null; a null cert_code throws at Trim, and Insert or Modify then
            // reports that through error.
            if (detailDto == null) return null;

            var detail = new t_vip_pj_plan_cert()
            {
                plan_no=plan_no,
                cert_code=detailDto.cert_code.Trim(),
                send_num = detailDto.send_num
            };

            return detail;
        }

	    /// <summary>
	    /// Changes and returns the same instance that was passed in; null in gives null out.
	    /// </summary>
	    public t_vip_pj_plan_master CreateApproveMaster(t_vip_pj_plan_master master, string operId)
	    {
            if (master == null) return null;
	        master.approve_flag = pj_approve_flag.Valid;
	        master.confirm_man = operId;
	        master.confirm_date = DateTime.Now;
	        return master;
	    }

        /// <summary>
        /// Mirrors CreateApproveMaster, with the stop fields instead of the confirm fields.
        /// </summary>
        public t_vip_pj_plan_master CreateStopMaster(t_vip_pj_plan_master master, string operId)
        {
            if (master == null) return null;
            master.approve_flag = pj_approve_flag.Stopped;
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

		#endregion
	}
		
	/// <summary>
	/// One cert line of a plan's detail list; CreateDetails stores only cert_code and send_num from
	/// it, not cert_type or cert_facevalue.
	/// </summary>
	public class PJPlanDetailCodeDTO
	{
	    public string cert_code { get; set; }
	    public string cert_type { get; set; }
        public decimal cert_facevalue { get; set; }
	    public int send_num { get; set; }
	}
	#endregion
}
