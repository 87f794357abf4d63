/*
 * Records the follow-up writes for a DM sheet: after a new save it adds participating-branch rows
 * and, for shop sheets, pending audit-flow rows; on update it applies detail changes and then the
 * listed master fields; after an update it replaces the branch rows. Every step calls
 * Repository.Save at once, so earlier steps stay stored if a later one throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
	public partial class DMAppService
	{
		#region 新增

		/// <summary>
		/// Exceptions are caught here and returned through err with false. A null branchNo, or a
		/// master.branch_no shorter than four characters, ends up there.
		/// </summary>
		protected virtual bool AfterNewSave(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo, ref String err)
		{
			try
			{
				#region 根据运营店/运营电商，生成参与门店信息

				//批发周定价单的“生效门店”插入[t_dm_sheet_branch]表的[branch_no]
				List<t_dm_sheet_branch> branchs = new List<t_dm_sheet_branch>();
				t_dm_sheet_branch branch_no = null;
				// Split always yields at least one element, so an empty branchNo still adds one
				// row with an empty branch_no. A value such as "A01,B02" gives two rows.
				foreach (string strBranch in branchNo.Split(','))
				{
					branch_no = new t_dm_sheet_branch();
					branch_no.sheet_no = master.sheet_no;
					branch_no.branch_no = strBranch;
					branchs.Add(branch_no);
				}

				if (branchs.Count > 0)
				{
					Repository.Add(branchs);
					Repository.Save();
				}
				#endregion

				#region 生成审批记录
				//默认根据门店变价申请单承配的营运范围来确定【门店】部分
				bool bShopSheet = true;//默认是门店商品变价单

				// The branch is looked up by the first four characters of master.branch_no. If no
				// branch matches, the sheet stays a shop sheet.
				var retVal = Repository.t_bd_branch_info.Where(m => m.branch_no == master.branch_no.Substring(0, 4)).Select(m => new { m.branch_header, m.trade_type }).FirstOrDefault();
				if (retVal != null)
				{
					// Any branch_header other than "0000", or a trade_type of "1", skips
					// audit-flow creation.
					if (retVal.branch_header != "0000" || retVal.trade_type == "1")//0000公司店运营商品；1：3c超市运营商品
					{
						bShopSheet = false;
					}
				}

				if (bShopSheet)
				{
					// real_cnt from the first audited project for this trans_no is the number of
					// audit levels to create.
					var max_au_id = Repository.t_au_project_master.Where(m => m.sheet_id == master.trans_no && m.is_audited == "1").Select(m => m.real_cnt).FirstOrDefault();

					if (max_au_id != null)
					{
						List<t_au_sheet_auditflow> modelflow = new List<t_au_sheet_auditflow>();
						// For example, a real_cnt of 3 creates au_id 1, 2 and 3, each unaudited
						// and unpassed. A real_cnt of 0 adds an empty list.
						for (int i = 1; i <= max_au_id; i++)
						{
							t_au_sheet_auditflow sheetflow = new t_au_sheet_auditflow();
							sheetflow.sheet_id = master.trans_no;
							sheetflow.au_id = i;
							sheetflow.sheet_no = master.sheet_no;
							sheetflow.is_audited = "0";
							sheetflow.is_pass = "0";
							sheetflow.creator = master.oper_man;
							sheetflow.create_date = master.oper_date;
							modelflow.Add(sheetflow);
						}

						Repository.Add(modelflow);
						Repository.Save();
					}
				}
				#endregion
				DbSet<t_dm_sheet_master> x = Repository.Set<t_dm_sheet_master>();

				return true;
			}
			catch (Exception ex)
			{
				err = ex.Message;
				return false;
			}
		}

		#endregion

		#region 修改


		/// <summary>
		/// BeforeUpdateSave runs first. Deletions, additions, detail updates and master updates
		/// then follow in that order, each saved separately. This path always returns true and
		/// never sets err.
		/// </summary>
		protected virtual bool SaveUpdate(t_dm_sheet_master master, List<t_dm_sheet_detail> details, List<t_dm_sheet_detail> addedDetails, List<t_dm_sheet_detail> deletedDetails, List<t_dm_sheet_detail> updatedDetails, string operId, string branchNo, ref String err)
		{
			BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

			// 删除的明细
			if (deletedDetails != null && deletedDetails.Count > 0)
			{
				Repository.Remove(deletedDetails);
				Repository.Save();
			}
			// 新增的明细
			if (addedDetails != null && addedDetails.Count > 0)
			{
				Repository.Add(addedDetails);
				Repository.Save();
			}
			// 修改的明细
			if (updatedDetails != null && updatedDetails.Count > 0)
			{
				List<Expression<Func<t_dm_sheet_detail, object>>> detailProperties = GetDetailUpdateProperties();
				// Only the columns from GetDetailUpdateProperties are passed for the updated
				// detail rows.
				Repository.UpdateProperties(updatedDetails, detailProperties);
				Repository.Save();
			}

			// 修改单头属性
			List<Expression<Func<t_dm_sheet_master, object>>> masterProperties = GetMasterUpdateProperties();
			Repository.UpdateProperties(master, masterProperties);
			Repository.Save();

			return true;
		}

		/// <summary>
		/// Lists the five master columns that SaveUpdate passes to UpdateProperties. A field left
		/// out here is not sent on update.
		/// </summary>
		protected override List<Expression<Func<t_dm_sheet_master, object>>> GetMasterUpdateProperties()
		{
			List<Expression<Func<t_dm_sheet_master, object>>> properties = new List<Expression<Func<t_dm_sheet_master, object>>>();
			properties.Add(e => e.memo);
			properties.Add(e => e.vip_type);
			properties.Add(e => e.branch_no);
			properties.Add(e => e.start_date);
			properties.Add(e => e.end_date);
			return properties;
		}

		/// <summary>
		/// Lists the detail columns sent on update. A field left out here is not sent.
		/// </summary>
		protected List<Expression<Func<t_dm_sheet_detail, object>>> GetDetailUpdateProperties()
		{
			List<Expression<Func<t_dm_sheet_detail, object>>> properties = new List<Expression<Func<t_dm_sheet_detail, object>>>();
			properties.Add(e => e.item_no);
			properties.Add(e => e.spec_saleprice);
			properties.Add(e => e.limit_qty);
			properties.Add(e => e.rate_flag);
			properties.Add(e => e.sup_rate);
			properties.Add(e => e.pre_saleqty);
			properties.Add(e => e.old_saleprice);
			return properties;
		}
		#endregion
		/// <summary>
		/// There is no try/catch here, so a null branchNo or a failing save throws to the caller
		/// instead of setting err.
		/// </summary>
		protected virtual bool AfterUpdateSave(t_dm_sheet_master master, List<t_dm_sheet_detail> details, List<t_dm_sheet_detail> addedDetails, List<t_dm_sheet_detail> deletedDetails, List<t_dm_sheet_detail> updatedDetails, string operId, string branchNo, ref String err)
		{
			//新增或修改后，修改批发机构，因为:有可能批发机构不改变，营运店变化时，需要插入到t_dm_sheet_branch表

			#region 根据营运店/电商店，生成参与门店

			//删除原有数据
			List<t_dm_sheet_branch> branchs1 = Repository.t_dm_sheet_branch.Where(t => t.sheet_no == master.sheet_no).ToList();
			// All existing branch rows for the sheet are removed before the rebuild, so the set
			// ends up matching branchNo exactly.
			if (branchs1.Count > 0)
			{
				Repository.Remove(branchs1);
				Repository.Save();
			}

			//插入全部数据
			List<t_dm_sheet_branch> branchs = new List<t_dm_sheet_branch>();
			t_dm_sheet_branch branch_no = null;
			foreach (string strBranch in branchNo.Split(','))
			{
				branch_no = new t_dm_sheet_branch();
				branch_no.sheet_no = master.sheet_no;
				branch_no.branch_no = strBranch;
				branchs.Add(branch_no);
			}

			if (branchs.Count > 0)
			{
				Repository.Add(branchs);
				Repository.Save();
			}


			#endregion
			// Always true, and err is never written.
			return true;
		}
	}
}
