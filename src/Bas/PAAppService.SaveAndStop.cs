/*
 * Saves and stops t_pc_price_auto_master sheets together with their detail rows and the
 * t_pc_price_auto_branch rows that list their branches. SaveSheet treats an empty sheet_no as a
 * new sheet and any other value as an update. In both cases it validates first, then runs the hook
 * methods in a fixed order inside one database transaction, and fills the returned DTO only after
 * the commit. Both save paths rebuild the branch rows from the pipe-separated branch_list.
 * StopSheet writes only the approve and status columns, commits, and then runs its after-hooks
 * outside the transaction. Every expected failure comes back as a null result with err set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using Gma.QrCodeNet.Encoding.Net35;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService
    {
        /// <summary>
        /// On success this returns the same mstDTO instance after the Deal…ReturnMasterDTO method
        /// has filled it. The argument checks run before the try, so they throw to the caller
        /// instead of being turned into err.
        /// </summary>
        public virtual PAMasterDTO SaveSheet(PAMasterDTO mstDTO, List<PADetailDTO> detDTOs, List<PADetailDTO> addedDetDTOs, List<PADetailDTO> deletedDetDTOs, List<PADetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                #region 新增
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    // Details take master.sheet_no, so they can only be built after
                    // CreateNewMaster has returned.
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    // Validation runs before the transaction opens, so a rejected sheet reaches no
                    // database write.
                    if (!Validator.ValidateBeforeNewSave(master, details, ref err, focus)) return null;

                    #region 保存
                    var transaction = Repository.Database.BeginTransaction();
                    try
                    {
                        // The steps run in this order: BeforeNewSave, SaveNew, AfterNewSave, then
                        // the branch rows. Each returns false with err set to stop the save, and
                        // the commit is reached only if all of them succeed.
                        BeforeNewSave(master, details, operId, branchNo);
                        if (!SaveNew(master, details, operId, branchNo, ref err)) return null;
                        if (!AfterNewSave(master, details, operId, branchNo, ref err)) return null;
                        // The branch rows are written in the same transaction as the sheet, so
                        // they are committed together with it.
                        if (!DealAfterNewSave(mstDTO, master, details, operId, branchNo, ref err)) return null;
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The exception is rethrown after the rollback and reaches the outer
                        // catch, which turns it into err.
                        transaction.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        if (transaction != null) transaction.Dispose();
                    }
                    #endregion

                    // This runs after the commit and outside the transaction.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                #endregion
                #region 修改
                else
                {
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    var orgDetails = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    // A null change list stays null rather than becoming empty, and is passed that
                    // way to the validator and the hooks.
                    var addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var updateDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).
                                                            ToList() : null;

                    if (!Validator.ValidateBeforeUpdateSave(master, orgDetails, addedDetails, updateDetails, deletedDetails, ref err, focus)) return null;

                    #region 保存
                    var transaction = Repository.Database.BeginTransaction();
                    try
                    {
                        BeforeUpdateSave(master, orgDetails, addedDetails, deletedDetails, updateDetails, operId, branchNo);
                        if (!SaveUpdate(master, orgDetails, addedDetails, deletedDetails, updateDetails, operId, branchNo, ref err)) return null;
                        if (!AfterUpdateSave(master, orgDetails, addedDetails, deletedDetails, updateDetails, operId, branchNo, ref err)) return null;
                        // 价格分部重新维护
                        if (string.IsNullOrEmpty(mstDTO.branch_list))
                        {
                            err = "分店列表不能为空！";
                            return null;
                        }
                        // All existing branch rows for the sheet are removed before the new ones
                        // are added, so an update replaces the whole set. For example, stored
                        // "01|02" and a new list "02|03" leave the rows 02 and 03.
                        var tmpbranchs = Repository.t_pc_price_auto_branch.Where(t => t.sheet_no == master.sheet_no).ToList();
                        Repository.Remove(tmpbranchs);
                        // Split keeps empty and repeated entries, so "01||01" produces three rows:
                        // 01, an empty branch_no, and 01 again.
                        string[] branchSplit = mstDTO.branch_list.Split('|');
                        List<t_pc_price_auto_branch> branchs = new List<t_pc_price_auto_branch>();
                        foreach (string x in branchSplit)
                        {
                            t_pc_price_auto_branch branch = new t_pc_price_auto_branch();
                            branch.sheet_no = master.sheet_no;
                            branch.branch_no = x;
                            branchs.Add(branch);
                        }
                        Repository.Add(branchs);
                        // Save flushes the removals and the additions before the commit, so both
                        // belong to the transaction.
                        Repository.Save();
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        if (transaction != null) transaction.Dispose();
                    }
                    #endregion

                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                #endregion

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        //处理分部赋值
        private bool DealAfterNewSave(PAMasterDTO mstDTO, t_pc_price_auto_master master, List<t_pc_price_auto_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (string.IsNullOrEmpty(mstDTO.branch_list))
                {
                    err = "分店列表不能为空！";
                    return false;
                }
                string[] branchSplit = mstDTO.branch_list.Split('|');
                List<t_pc_price_auto_branch> branchs = new List<t_pc_price_auto_branch>();
                foreach (string x in branchSplit)
                {
                    t_pc_price_auto_branch branch = new t_pc_price_auto_branch();
                    branch.sheet_no = master.sheet_no;
                    branch.branch_no = x;
                    branchs.Add(branch);
                }
                Repository.Add(branchs);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// This uses a newly created PAValidator rather than the Validator property, and it
        /// validates inside the transaction.
        /// </summary>
        public virtual PAMasterDTO StopSheet(PAMasterDTO mstDTO, List<PADetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                var validator = new PAValidator();

                var master = CreateStopMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                var transaction = Repository.Database.BeginTransaction();
                #region 审核
                // Once Commit has succeeded, an exception from AfterStop or
                // DealStopReturnMasterDTO must not trigger a rollback. In that case the method
                // still returns null with err set, although the stop is already stored.
                var committed = false;
                try
                {
                    if (!validator.ValidateBeforeStop(master, details, ref err)) return null;

                    BeforeStop(master, details, operId, branchNo);

                    var properties = GetMasterStopProperties();
                    // Only approve_flag and order_status are written. The master holds nothing
                    // else beyond sheet_no and time_stamp.
                    Repository.UpdateProperties(master, properties);
                    Repository.Save();
                    transaction.Commit();
                    committed = true;

                    AfterStop(master, details, operId, branchNo);

                    DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                    return mstDTO;
                }
                catch (Exception ex)
                {
                    if (!committed)
                        transaction.Rollback();
                    err = ex.Message;
                    return null;
                }
                finally
                {
                    if (transaction != null) transaction.Dispose();
                }
                #endregion
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        #region 审核

        /// <summary>
        /// This builds a partial master containing only the key, time_stamp, approve_flag "2" and
        /// the Stop status. It returns null for a null dto, a case StopSheet already rejects.
        /// </summary>
        protected virtual t_pc_price_auto_master CreateStopMaster(PAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pc_price_auto_master();
            master.sheet_no = dto.sheet_no;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = "2";
            master.order_status = OrderStatus.Stop;

            return master;
        }


        /// <summary>
        /// Any property added here should also be set in CreateStopMaster, because the master being
        /// updated carries only the fields set there.
        /// </summary>
        protected virtual List<System.Linq.Expressions.Expression<Func<t_pc_price_auto_master, object>>> GetMasterStopProperties()
        {
            var properties = new List<System.Linq.Expressions.Expression<Func<t_pc_price_auto_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.order_status);
            return properties;
        }



        /// <summary>
        /// The pair holds branch_name first and branch_no second.
        /// </summary>
        static dy<string, string> GetItembranchInfos(t_bd_branch_info x)
        {
            return new dy<string, string>(x.branch_name, x.branch_no);
        }
        /// <summary>
        /// Joins the two values with ';', so ("a","b") gives "a;b".
        /// </summary>
        static string ConstructStr(string x, string y)
        {
            return x + ";" + y;
        }

        /// <summary>
        /// Exposes the base Repository typed as EvmetorRepository.
        /// </summary>
        EvmetorRepository _evmetorDbContext
        {
            get { return base.Repository; }
        }
        private string GetBranchName(string x)
        {
            // This is a prefix match on branch_no that takes the first hit. An empty x therefore
            // matches any branch.
            var branch = _evmetorDbContext.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));

            if (branch == null)
                return string.Empty;

            // For example, x "01" and a branch named "Main" give "Main[01]". When no branch
            // matches, the result is an empty string.
            return string.Format("{0}[{1}]", branch.branch_name, x);
        
        }
        /// <summary>
        /// Gives the same result as ConstructStr: the two values joined with ';'.
        /// </summary>
        static string CombinationStr(string x, string y)
        {
            return x + ";" + y;
        }
        #endregion
   }
}
