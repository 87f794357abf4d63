/*
 * Approves and stops rebate plans and looks up display names for rebate targets. ApproveSheet
 * checks its arguments and builds the master and detail entities. It runs the validator, then
 * inside one database transaction it calls the BeforeApprove hook, sets approve_flag to '1' with
 * raw SQL, saves, calls AfterApprove and commits. Any failure sets err and returns null instead of
 * throwing. StopRebatePlan sets approve_flag to '2' for each given plan number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {
        protected static readonly string _exportDirName = "ExportFiles";
        /// <summary>
        /// 通过编码，获得编码名称   0.商品 1.商品分类 2.品牌
        /// </summary>
        public string GetObjName(string obj_type,string obj_no)
        {
            string objName = string.Empty;
            if (obj_type == "0")
            {
                objName = Repository.t_bd_item_info.Where(t => t.item_no == obj_no).Select(t => t.item_name).FirstOrDefault();
            }
            else if (obj_type == "1")
            {
                objName = Repository.t_bd_item_cls.Where(t => t.item_clsno == obj_no).Select(t => t.item_clsname).FirstOrDefault();
            }
            else if (obj_type == "2")
            {
                objName = Repository.t_bd_item_brand.Where(t => t.item_brand == obj_no).Select(t => t.item_brandname).FirstOrDefault();
            }
            return objName;
        }

        /// <summary>
        /// Always returns true and leaves err untouched, so approval never stops at this hook.
        /// </summary>
        protected override bool BeforeApprove(t_rm_rebate_master master, List<t_rm_rebate_detail> details,
            string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// Returns true when at least one row was updated. For example, three numbers of which two
        /// exist give a count of 2 and return true, while an empty list returns false.
        /// </summary>
        public bool StopRebatePlan(List<string> rebateList, string currOperId)
        {
            int eCount = 0;
            try
            {
                string updateHead = "update t_rm_rebate_master set approve_flag = '2',stop_man = @stop_man,stop_date = getdate() where rebate_no = @rebate_no";

                // Each plan number runs its own UPDATE outside any explicit transaction, so rows
                // already changed stay changed if a later one fails.
                foreach (string rebateOne in rebateList)
                {
                    SqlParameter[] paras ={
                                              new SqlParameter("@stop_man",(object)currOperId ?? string.Empty),
                                              new SqlParameter("@rebate_no",rebateOne)
                                          };
                    eCount += Repository.Database.ExecuteSqlCommand(updateHead, paras);
                }
            }
            catch (Exception)
            {
                // Any exception turns the result into false, even if earlier updates already
                // changed rows.
                eCount = 0;
            }
          
            return eCount > 0;
        }

        #region 单据审核第二步操作
        protected override IQueryable<t_rm_rebate_detail> GetInnerDetails(List<string> sheetNo)
        {
            int eCount = 0;
            List<RebatePlanDetailDTO> dtoCdetail = new List<RebatePlanDetailDTO>();
            List<Expression<Func<t_rm_rebate_detail, bool>>> listInner = new List<Expression<Func<t_rm_rebate_detail, bool>>>();
            // Keeps only details whose rebate_no appears in the given list of sheet numbers.
            listInner.Add(d => sheetNo.Contains(d.rebate_no));

            IQueryable<t_rm_rebate_detail> dests = Repository.Query<t_rm_rebate_detail, string>(listInner, d => d.rebate_no, true, null, null, out eCount);
            return dests;
        }
        #endregion

        protected override t_rm_rebate_master CreateIncPrintNumMaster(RebatePlanMasterDTO dto, string operId, string branchNo)
        {
            // Only the print count, time stamp and rebate number are copied from the DTO.
            return new t_rm_rebate_master()
            {
                print_num = dto.print_num,
                time_stamp = dto.time_stamp,
                rebate_no = dto.rebate_no,
            };
        }

        public override RebatePlanMasterDTO ApproveSheet(RebatePlanMasterDTO mstDTO, List<RebatePlanDetailDTO> detDTOs
            , string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");

            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");

            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");

            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            try
            {
                // 获得相应的数据
                var master = CreateApproveMaster(mstDTO, operId, branchNo);

                // Every detail is tied to the sheet number of the master built above.
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                // 单据的后台业务验证
                if (!_rbVal.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // 审核业务
                        if (!BeforeApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        //修改单据状态为已审核
                        string updateHead = "update t_rm_rebate_master set approve_flag = '1',confirm_man = @confirm_man,confirm_date = getdate() where rebate_no = @rebate_no";
                        SqlParameter[] paras ={
                                                  new SqlParameter("@confirm_man",(object)master.confirm_man ?? string.Empty),
                                                  new SqlParameter("@rebate_no",master.rebate_no)
                                              };
                        Repository.Database.ExecuteSqlCommand(updateHead, paras);

                        // Pending repository changes are saved inside the transaction before
                        // AfterApprove runs, so a later failure rolls them back together with the
                        // status update.
                        Repository.Save();

                        if (!AfterApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        // Commits only once both hooks and the update have succeeded.
                        transaction.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        transaction.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                // 填充返回值
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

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
    }
}
