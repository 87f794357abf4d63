/*
 * Approves promotion sheets, optionally generating DM sheets from them, and stops promotions
 * together with the DM sheets generated from them. ApproveSheets marks the promotion approved with
 * raw SQL inside a transaction, re-reads it, rejects start dates before today, and, when dm_flag
 * is "1", calls AfterApprove to build one DM master plus detail and branch rows linked back
 * through pf_sheetno. StopSheet maps the DTOs to entities, validates them, runs BeforeStop, writes
 * only the stop columns of the promotion master, then lets AfterStop mark every linked DM stopped,
 * all in one transaction. Every step goes through the shared base.Repository, and errors come back
 * through the ref err string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Implement;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService
    {
        /// <summary>
        /// 审核后做DM
        /// </summary>
        /// <param name="master">促销单</param>
        /// <param name="details">补差单价明细表（每个单商品只要做1项的差价）</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="err"></param>
        /// <returns>TRUE:审核成功、FALSE:审核失败</returns>
        protected virtual bool AfterApprove(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId,string branchNo, ref string err)
        {
            // Any exception here becomes a false result with its message in err; ApproveSheets
            // then rolls back its transaction, undoing the approval update as well.
            try
            {
                // An empty or "1" value makes the new DM approved at once (see the check below);
                // any other value leaves it unapproved.
                string pf_cte_dm_approve = _sysSetSrv.GetSystemValByVarId("pf_cte_dm_approve", "", true);
                //根据参数pf_cte_dm_approve判断新生成出来的DM是否需要马上审核处理
                //获取PF的促销单号
                string tSheetNo = master.sheet_no;
                //假如促销单选择了生成DM情况下,生成DM
                if (master.dm_flag == "1")
                {
                    var t = master;
                    if (t != null)
                    {
                        //保存DM单的主档
                        var mt = new t_dm_sheet_master();
                        // The DM number comes from the operator's branchNo, not from the
                        // promotion's own branch list.
                        mt.sheet_no = _sheetNoSrv.GetSheetNo("DM", branchNo);
                        mt.branch_no = branchNo;
                        mt.start_date = t.start_date;
                        mt.end_date = t.end_date;
                        if (mt.end_date.HasValue)
                        {
                            // Adds 23:59:59 to the stored end value; for an end date kept at
                            // midnight this gives the last second of that day, so the final
                            // promotion day is fully covered.
                            mt.end_date = mt.end_date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        mt.memo = t.memo;
                        mt.oper_date = DateTime.Now;
                        mt.oper_man = operId;
                        mt.time_stamp = t.time_stamp;
                        mt.vip_type = "ALL";//会员处理
                        // The setting is compared exactly: "1" or empty gives Approved, while "0",
                        // "2" or " 1" all give NotApproved.
                        if (string.IsNullOrEmpty(pf_cte_dm_approve) || pf_cte_dm_approve.Equals("1"))
                        {
                            mt.approve_flag = ApproveFlag.Approved;
                        }
                        else
                        {
                            mt.approve_flag = ApproveFlag.NotApproved;
                        }
                        mt.confirm_date = DateTime.Now;
                        mt.work_date = DateTime.Now;
                        mt.confirm_man = operId;
                        mt.trans_no = "DM";
                        mt.audit_status = "0";//内部参数
                        mt.oper_id = operId;
                        mt.pf_sheetno = tSheetNo;
                        // The master, its details and its branch rows are added first and then
                        // persisted together by the single Save call after them.
                        base.Repository.Add<t_dm_sheet_master>(mt);

                        //保存DM单的明细
                        var dmlist = new List<t_dm_sheet_detail>();
                        foreach (var detail in details)
                        {
                            var dm = new t_dm_sheet_detail();
                            dm.sheet_no = mt.sheet_no;
                            // Only the item number is trimmed; a null promotion price falls back
                            // to 0 below rather than failing.
                            dm.item_no = detail.item_no.Trim();
                            dm.spec_saleprice = detail.spec_saleprice ?? 0;
                            dm.limit_qty = 0;
                            dm.rate_flag = "0";//内容参数
                            dm.sup_rate = 0;
                            dm.pre_saleqty = 0;
                            dm.old_saleprice = detail.old_saleprice ?? 0;
                            dmlist.Add(dm);
                        }

                        // With no promotion details the DM master and branch rows are still saved,
                        // just without items.
                        if (dmlist.Count > 0)
                        {                            
                            base.Repository.Add<t_dm_sheet_detail>(dmlist);
                        }

                        //保存DM的机构表
                        var dmlist2 = new List<t_dm_sheet_branch>();
                        // Each comma-separated piece becomes one branch row exactly as written, so
                        // "001,002" gives two rows and "001, 002" keeps the leading space on the
                        // second.
                        string[] branchList = t.branch_list.Split(',');
                        foreach (var b in branchList)
                        {
                            t_dm_sheet_branch dm2 = new t_dm_sheet_branch();
                            dm2.sheet_no = mt.sheet_no;
                            dm2.branch_no = b;
                            dmlist2.Add(dm2);
                        }

                        if (dmlist2.Count > 0)
                        {
                            base.Repository.Add<t_dm_sheet_branch>(dmlist2);
                        }

                        base.Repository.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            return true;
        }


        /// <summary>
        /// 停止促销
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="detDTOs"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="err"></param>
        public override PFMasterDTO StopSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            // These checks throw before the try block, so they reach the caller as exceptions
            // instead of being reported through err.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                // Builds a bare master holding only the key fields and the stop flags, not a copy
                // of the stored row.
                var master = CreateStopMaster(mstDTO, operId, branchNo);

                // Null prices in the incoming DTOs are mapped to 0.
                var detail = detDTOs.Select(
                    t =>
                {
                    return new t_pf_sheet_detail
                    {
                        sheet_no = t.sheet_no,
                        item_no = t.item_no,
                        old_saleprice = t.old_saleprice == null ? 0 : t.old_saleprice.Value,
                        spec_saleprice = t.spec_saleprice == null ? 0 : t.spec_saleprice.Value
                    };
                }
                ).ToList();

                var vr = new PFValidator();

                using (var tran = base.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // On a failed validation the method returns null without committing, so
                        // disposing the transaction leaves nothing written.
                        if (!vr.ValidateBeforeStop(master, detail, ref err))
                            return null;

                        // BeforeStop runs inside the transaction before the master update, and
                        // AfterStop runs after Save, so the DM changes commit or roll back
                        // together with the promotion change.
                        BeforeStop(master, detail, operId, branchNo);
                        var masterProperties = GetMasterStopProperties();
                        // Only the columns listed by GetMasterStopProperties are written; other
                        // stored values are not overwritten by the bare master.
                        base.Repository.UpdateProperties<t_pf_sheet_master>(master, masterProperties);
                        base.Repository.Save();
                        AfterStop(master, detail, operId, branchNo);
                        tran.Commit();
                        // The returned DTO is filled only after the commit, using the entity that
                        // was just saved.
                        DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                        return mstDTO;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 创建保存主档
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pf_sheet_master CreateStopMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pf_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            // approve_flag "3" together with OrderStatus.Stop is the pair this stop path writes
            // for the promotion.
            master.approve_flag = "3";
            master.order_status = OrderStatus.Stop;
            return master;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>> GetMasterStopProperties()
        {
            // These selectors name the only columns UpdateProperties writes, which keeps the
            // partially filled master from blanking other fields.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>>();
            properties.Add(t => t.approve_flag);
            properties.Add(t => t.order_status);
            return properties;
        }


        /// <summary>
        /// 停止促销单据之后
        /// </summary>
        /// <param name="master">促销单</param>
        /// <param name="details">补差单价明细表（每个单商品只要做1项的差价）</param>
        /// <param name="operId">操作员Id</param>
        protected virtual void AfterStop(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo)
        {
            //更新DM的状态
            IList<t_dm_sheet_master> t_dm_sheet_masters = base.Repository.t_dm_sheet_master.Where(t => t.pf_sheetno == master.sheet_no).ToList();
            // The column list is built once and reused for each DM found.
            var properties = GetDmSheetStopProperties();

            // Each linked DM is updated and saved on its own; when no DM carries this pf_sheetno
            // nothing changes.
            foreach (var dm in t_dm_sheet_masters)
            {
                //将DM设置成停止状态
                dm.approve_flag = "2";
                dm.stop_date = DateTime.Now;
                dm.stop_man = operId;
                base.Repository.UpdateProperties<t_dm_sheet_master>(dm, properties);
                base.Repository.Save();
            }
        }

        /// <summary>
        /// Virtual; an override changes which DM columns AfterStop writes.
        /// </summary>
        protected virtual List<System.Linq.Expressions.Expression<Func<t_dm_sheet_master, object>>> GetDmSheetStopProperties()
        {
            var properties = new List<System.Linq.Expressions.Expression<Func<t_dm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.stop_date);
            properties.Add(e => e.stop_man);
            return properties;
        }

        /// <summary>
        /// When several rows share the sheet number, only the first row's dm_flag decides; with no
        /// row the flag is null and the result is false.
        /// </summary>
        public bool IsCreateDmSheet(string sheet_no)
        {
            //兼容一张促销支持不同的供应商的情况使用first or default
            var dm_flag = base.Repository.t_pf_sheet_master.Where(t => t.sheet_no == sheet_no).Select(t => t.dm_flag).FirstOrDefault();
            //是否按DM处理：0表示不生成DM，1表示要生成DM
            return dm_flag == "1" ? true : false;
        }

        /// <summary>
        /// 批量审核单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="CurrentOperId"></param>
        /// <param name="CurrentBranchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ApproveSheets(string sheetNo, string CurrentOperId, string CurrentBranchNo, ref string err)
        {
            // The outer catch covers failures outside the inner block, such as BeginTransaction
            // itself throwing.
            try
            {
                using (var tran = base.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //更新审核单据状态
                        StringBuilder strB = new StringBuilder();
                        // Parameterized update that sets the approval flag, stamps both dates with
                        // database server time, and records the operator as both oper_id and
                        // confirm_man on every row with this sheet number.
                        strB.Append("update t_pf_sheet_master ");
                        strB.Append("set approve_flag='1',oper_date=getdate(),work_date=getdate(),oper_id=@oper_id,confirm_man=@oper_id ");
                        strB.Append("where sheet_no = @sheet_no ");
                        SqlParameter[] sqlParams = new SqlParameter[] { new SqlParameter("@sheet_no", sheetNo), new SqlParameter("@oper_id", CurrentOperId) };
                        base.Repository.Database.ExecuteSqlCommand(strB.ToString(), sqlParams);

                        /* 审批后做DM品项调价 */
                        var pfMaster = base.Repository.t_pf_sheet_master.Where(t => t.sheet_no == sheetNo).FirstOrDefault();
                        //判断促销单开始日期需要大于等于当前日期
                        if (pfMaster.start_date < Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd")))
                        {
                            tran.Rollback();
                            err = "单据[" + pfMaster.sheet_no + "]" + "开始日期不能早于当天,批量审核终止!";
                            return false;
                        }

                        // Reads dm_flag again through IsCreateDmSheet; AfterApprove also checks
                        // the flag on pfMaster before building anything.
                        if (this.IsCreateDmSheet(sheetNo))
                        {
                            List<t_pf_sheet_detail> details = base.Repository.t_pf_sheet_detail.Where(t => t.sheet_no == sheetNo).ToList();
                            // AfterApprove has already put its message in err, so only the
                            // rollback is needed here.
                            if (!this.AfterApprove(pfMaster, details, CurrentOperId, CurrentBranchNo, ref err))
                            {
                                tran.Rollback();
                                return false;
                            }
                        }
                        //处理完审核后的DM数据之后,将这个事务自然提交...
                        tran.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        tran.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return false;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return false;
                    }
                }
                // Reached only after the inner block committed; every failure path returns false
                // earlier.
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Joins two strings with a semicolon, so "a" and "b" give "a;b".
        /// </summary>
        private static string JoinWithSemicolon(string x, string y) => x + ";" + y;
        /// <summary>
        /// Returns the shared base repository that the branch lookups below use.
        /// </summary>
        private EvmetorRepository GetRepository() => base.Repository;
        private string GetBranchDisplayName(string x)
        {
            // Prefix match: x = "01" may pick branch "012", taking whichever row comes first; the
            // result shows that branch's name with x itself, as "name[01]", or an empty string
            // when nothing matches.
            var ent = GetRepository().t_bd_branch_info.Where(y => y.branch_no.StartsWith(x)).FirstOrDefault();
            if (ent == null) return string.Empty;
            return string.Format("{0}[{1}]", ent.branch_name, x);
        }
        /// <summary>
        /// Same joining as JoinWithSemicolon: "a" and "b" give "a;b".
        /// </summary>
        private static string ConcatWithSemicolon(string x, string y) => x + ";" + y;
        private string FormatBranchName(string x)
        {
            // Same prefix lookup as GetBranchDisplayName, with the same "name[x]" result or empty
            // string.
            var ent = GetRepository().t_bd_branch_info.Where(y => y.branch_no.StartsWith(x)).FirstOrDefault();
            if (ent == null) return string.Empty;
            return string.Format("{0}[{1}]", ent.branch_name, x);
        }
    }
}
