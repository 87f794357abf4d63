/*
 * Maps sales-plan DTOs to t_vip_saleman_target entities and projects entities back into list and
 * detail DTOs. BatchInsert runs the single-entity insert pipeline for many DTOs inside one
 * database transaction. Insert and modify both pass through the base checks and then Validate.
 * Validate checks the branch, the salesperson, that the salesperson belongs to that branch, and
 * that no other plan with the same key exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class VipSaleManSalePlanAppService : BaseInfoAppService<VipSaleManSalePlanListDTO, VipSaleManSalePlanDTO, t_vip_saleman_target>
	{
		/// <summary>
		/// Copies the DTO fields onto a new entity. modify_date is stamped with the server's local
		/// time and modify_id with operId, so any values on the DTO for these two fields are
		/// ignored.
		/// </summary>
		protected override t_vip_saleman_target CreateEntity(VipSaleManSalePlanDTO dto, string operId)
		{
			t_vip_saleman_target entity = new t_vip_saleman_target
			{
				
				flow_id = dto.flow_id,
				plan_type = dto.plan_type,
				branch_no = dto.branch_no,
				branch_name = dto.branch_name,
				time_type = dto.time_type,
				plan_time = dto.plan_time,
				total_money = dto.total_money,
				total_profit = dto.total_profit,
				sale_id = dto.sale_id,
				sale_name = dto.sale_name,
				project_no = dto.project_no,
				project_name = dto.project_name,
				modify_date = DateTime.Now,
				modify_id = operId,
				memo = dto.memo
			};
			return entity;
		}

		/// <summary>
		/// Returns false without touching the database for a null or empty list. Otherwise, for
		/// each DTO in order, it builds the entity, calls BeforeInsert, validates, adds and saves
		/// it, then calls AfterInsert.
		/// </summary>
		public bool BatchInsert(List<VipSaleManSalePlanDTO> entitys, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			if (null == entitys || 0 >= entitys.Count)
			{
				return false;
			}
			using (var trans = this.Repository.Database.BeginTransaction())
			{
				foreach (var dto in entitys)
				{
					t_vip_saleman_target entity = this.CreateEntity(dto, operId);
					this.BeforeInsert(entity, operId, operName, branchNo, branchName);
					if (!this.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
					{
						// Stops at the first item that fails, leaving its message in error. The
						// rollback also undoes rows already saved for earlier items in the batch.
						trans.Rollback();
						return false;
					}
					this.Repository.Add(entity);
					// Saving inside the loop lets the duplicate query in Validate see rows written
					// earlier in this transaction. Two otherwise identical DTOs with different
					// flow_id values therefore fail on the second one.
					this.Repository.Save();
					this.AfterInsert(entity, operId, operName, branchNo, branchName);
				}
				// Commits only after every item has passed validation and been saved.
				trans.Commit();
				return true;
			}
		}

		/// <summary>
		/// Only the key is filled in, because flow_id alone identifies the row to delete.
		/// </summary>
		protected override t_vip_saleman_target CreateEntityForDelete(VipSaleManSalePlanListDTO dto)
		{
			t_vip_saleman_target entity = new t_vip_saleman_target
			{
				flow_id = dto.flow_id
			};
			return entity;
		}
		
		protected override IQueryable<VipSaleManSalePlanListDTO> CreateBaseEntityDTO(IQueryable<t_vip_saleman_target> entities)  
		{
			// The projection stays an IQueryable, so later filters and paging compose into one
			// database query.
			var result = from e in entities select new VipSaleManSalePlanListDTO
			{
				
				flow_id = e.flow_id,
				plan_type = e.plan_type,
				branch_no = e.branch_no,
				branch_name = e.branch_name,
				time_type = e.time_type,
				plan_time = e.plan_time,
				total_money = e.total_money,
				total_profit = e.total_profit,
				sale_id = e.sale_id,
				sale_name = e.sale_name,
				project_no = e.project_no,
				project_name = e.project_name,
				modify_date = e.modify_date,
				modify_id = e.modify_id,
				memo = e.memo
				
			};
			return result;
		}

		protected override IQueryable<VipSaleManSalePlanDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_saleman_target> entities)  
		{
			var result = from e in entities select new VipSaleManSalePlanDTO
			{
				
				flow_id = e.flow_id,
				plan_type = e.plan_type,
				branch_no = e.branch_no,
				branch_name = e.branch_name,
				time_type = e.time_type,
				plan_time = e.plan_time,
				total_money = e.total_money,
				total_profit = e.total_profit,
				sale_id = e.sale_id,
				sale_name = e.sale_name,
				project_no = e.project_no,
				project_name = e.project_name,
				modify_date = e.modify_date,
				modify_id = e.modify_id,
				memo = e.memo
				
				
			};
			return result;
		}

		/// <summary>
		/// Orders list results by flow_id alone.
		/// </summary>
		protected override Expression<Func<VipSaleManSalePlanListDTO, object>> CreateDefaultOrderByExpression()  
		{
			return t => new
			{
				t.flow_id
			};
		}

		protected override bool ValidateBeforeInsert(t_vip_saleman_target entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			// Validate runs only when the base checks pass, so its message never overwrites a base
			// failure message.
			bool result = base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
			if (result)
				result = this.Validate(entity, ref message);
			return result;
		}
	
		protected override bool ValidateBeforeModify(t_vip_saleman_target entity, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			bool result = base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
			if (result)
				result = this.Validate(entity, ref message);
			return result;
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure sets message and returns false.
		/// </summary>
		private bool Validate(t_vip_saleman_target entity, ref string message)
		{
			//分店验证
			if (string.IsNullOrEmpty(entity.branch_no))
			{
				message = string.Format("请选择分店");
				return false;
			}
			// The branch match ignores case and surrounding spaces on both sides.
			var branchInfo = this.Repository.t_bd_branch_info.AsNoTracking().Where(x => x.branch_no.ToUpper().Trim() == entity.branch_no.ToUpper().Trim())
				.FirstOrDefault();
			if (null == branchInfo)
			{
				message = string.Format("分店[{0}]不存在", entity.branch_no);
				return false;
			}
			
			//营销员验证
			if (string.IsNullOrEmpty(entity.sale_id))
			{
				message = string.Format("请选择营销员");
				return false;
			}
			var sale = this.Repository.t_rm_saleman.AsNoTracking().Where(x => x.sale_id.ToUpper().Trim() == entity.sale_id.ToUpper().Trim())
				.FirstOrDefault();
			if (null == sale)
			{
				message = string.Format("营销员[{0}]不存在", entity.sale_id);
				return false;
			}
			// A salesperson whose branch_no is "ALL", in any case, passes for any branch. An empty
			// branch_no always fails. Otherwise the trimmed values must match ignoring case: sale
			// "b01" against plan "B01 " passes, while "B02" against "B01" fails.
			if (string.IsNullOrEmpty(sale.branch_no) || (!"ALL".Equals(sale.branch_no.ToUpper()) && !entity.branch_no.Trim().Equals(sale.branch_no.Trim(), StringComparison.CurrentCultureIgnoreCase)))
			{
				message = string.Format("营销员[{0}]不属于分店[{1}]", entity.sale_id, entity.branch_no);
				return false;
			}
			//目标编号，同分店下，同营销员下，同时期销售策略验证
			var count = this.Repository.t_vip_saleman_target
				.Where(x => x.flow_id != entity.flow_id && x.time_type == entity.time_type && x.plan_time == entity.plan_time && x.branch_no == entity.branch_no
					&& x.sale_id == entity.sale_id && x.plan_type == entity.plan_type && (x.project_no == null ? "" : x.project_no) == (entity.project_no == null ? "" : entity.project_no)).Count();
			if (count > 0)
			{
				message = string.Format("[{0}]期间分店[{1}]营销员[{2}]销售计划重复", entity.plan_time, entity.branch_no, entity.sale_id);
				return false;
			}
			return true;
		}
	}
}
