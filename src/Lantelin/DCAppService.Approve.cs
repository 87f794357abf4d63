/*
 * Approves stock-check sheets for this service by overriding the base approval hooks and adding
 * two helpers that act on items with special combine statuses. CreateApproveMaster builds an
 * approved master record from the incoming DTO. BeforeApprove and AfterApprove pass their
 * arguments straight to the base class and return its result. Each helper looks up which detail
 * items carry a given combine_sta, writes a message naming them into err, and runs a stored
 * procedure on the sheet number with trans_no "DC".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.CSharp.RuntimeBinder;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        #region 合并、转换成分、自加工
        /// <summary>
        /// 合并
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_check_master master,
          List<t_im_check_detail> details, ref string err)
        {
            // Duplicate item numbers are harmless, because the list only feeds the Contains test,
            // which becomes an IN list in SQL.
            var itemNos = details.Select(e => e.item_no).ToList();
            IQueryable<string> items = Repository.t_bd_item_info
             .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no))
             .Select(i => i.item_no);
            // The query is deferred until this ToList, so the database is read here, once.
            var notCombItemNos = items.ToList();
            // Only when some detail item is a bundle (combine_sta "1") are the message and the
            // procedure produced. Otherwise the method returns true without touching the database.
            if (notCombItemNos != null && notCombItemNos.Count > 0)
            {
                var itemNoStr = "";
                foreach (var itemNo in notCombItemNos)
                {
                    // For items A01 and B02 this builds "A01,B02,". The Trim below strips the
                    // trailing comma to give "A01,B02".
                    itemNoStr += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(itemNoStr))
                {
                    // err is overwritten rather than appended to. It reports that the listed
                    // bundle items will be converted into component items for counting.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品盘点!",
                        itemNoStr.Trim(','));
                }
                // The sheet number is trimmed to fit the 20-character parameter, the temp sheet
                // number and addsql are left empty, and trans_no is fixed to "DC".
                SqlParameter[] paramrs=new SqlParameter[]{
                      new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
				      new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20),
				      new SqlParameter("@trans_no",SqlDbType.VarChar,2),
				      new SqlParameter("@addsql",SqlDbType.VarChar)
				};
				paramrs[0].Value = master.sheet_no.Trim();
				paramrs[1].Value = string.Empty;
				paramrs[2].Value = "DC";
				paramrs[3].Value = "";

				// Both paths return true, so a procedure failure reaches the caller only as an
				// exception thrown by ExecuteSqlCommand.
				int res = Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", paramrs);
                return true;
            }
            return true;
        }
        /// <summary>
        /// 自加工
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_check_master master,
          List<t_im_check_detail> details, ref string err)
        {
            // Mirrors CombineStaToComponent, but selects auto-processed items (combine_sta "P")
            // and calls a different procedure.
            var itemNos = details.Select(e => e.item_no).ToList();
            IQueryable<string> items = Repository.t_bd_item_info
                .Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no);
            var notCombItemNos = items.ToList();
            if (notCombItemNos != null && notCombItemNos.Count > 0)
            {
                var itemNoStr = "";
                foreach (var itemNo in notCombItemNos)
                {
                    itemNoStr += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(itemNoStr))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品盘点!",
                        itemNoStr.Trim(','));
                }
                SqlParameter[] paramrs = new SqlParameter[]{
                      new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
				      new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20),
				      new SqlParameter("@trans_no",SqlDbType.VarChar,2),
				      new SqlParameter("@addsql",SqlDbType.VarChar)
				};
                paramrs[0].Value = master.sheet_no.Trim();
                paramrs[1].Value = string.Empty;
                paramrs[2].Value = "DC";
                paramrs[3].Value = "";

                // As in the combine helper, the row count is not checked and the method returns
                // true.
                int res = Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", paramrs);
                return true;
            }
            return true;
        }
        #endregion

        #region 审核操作
        /// <summary>
        /// A null DTO yields a null master. branchNo must have at least four characters, or
        /// Substring throws; for example "000101" gives branch_flag "0001". The approver goes into
        /// confirm_man, while oper_id keeps the DTO's creator.
        /// </summary>
        protected override t_im_check_master CreateApproveMaster(DCMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto) return null;
            // The master is stamped Approved with the current local time, and a null check_no is
            // stored as "".
            t_im_check_master master = new t_im_check_master()
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                oper_range = "4",
                voucher_no = dto.voucher_no,
                check_no = dto.check_no ?? "",
                check_cls = dto.check_cls,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = dto.sheet_no,
                branch_flag = branchNo.Substring(0, 4),
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = EVMETOR.ESHOP5.Domain.Core.ApproveFlag.Approved,
            };
            return master;
        }
        /// <summary>
        /// 检查盘点单记录中，实盘数量是否为0
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_check_master master,
            List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception, including one from the base check, is turned into its message in err
            // and a false result, so approval stops.
            try
            {
                var zeroDetail = details.Where(x => (x.real_qty == 0 && x.real_qty != null));
                var lessRowIdqty = zeroDetail.ToList();
                if (lessRowIdqty != null && lessRowIdqty.Count > 0)
                {
                }
                // Whether approval may proceed is decided entirely by the base implementation.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        protected override bool AfterApprove(t_im_check_master master,
            List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            // No extra post-approval work is done here; the base result is returned unchanged.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

    }
}
