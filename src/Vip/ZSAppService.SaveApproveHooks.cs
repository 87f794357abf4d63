/*
 * Save and approve hooks for the t_rm_vipmmzs master/detail sheet in ZSAppService, plus lookups on
 * fullgift and t_rm_vip_fq data. On new and update save, the detail real_qty values are summed
 * into master.sheet_qty. Before approval, lines whose quantity is zero are removed, and the
 * reduced sheet is validated and saved before the base approval runs. The lookup methods build
 * LINQ queries on this.Repository and turn the rows into DTOs. Some of them return an empty DTO or
 * null instead of throwing.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Vip.Contract;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Bas.Implement;
    using EVMETOR.ESHOP5.Domain.Stm.Contract;
    using EVMETOR.ESHOP5.Domain.Stm.Implement;
    using EVMETOR.ESHOP5.Domain.Pur.Contract;
    using EVMETOR.ESHOP5.Domain.Pur.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;


    public partial class ZSAppService
    {


        //需要重写的方法
        #region 需要重写的方法
        #region 保存
        protected override void BeforeNewSave(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, string operId, string branchNo)
        {
            // The base hook runs before the total is computed. sheet_qty is then the sum of every
            // detail's real_qty. Because the running total is Decimal?, a single null real_qty
            // turns it null for good: quantities 2, null, 3 give null, not 5.
            base.BeforeNewSave(master, details, operId, branchNo);
            Decimal? sheetqty = 0;
            foreach (t_rm_vipmmzs_detail item in details)
            {
                sheetqty = sheetqty + item.real_qty;
            }
            master.sheet_qty = sheetqty;
        }
        protected override void BeforeUpdateSave(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, List<t_rm_vipmmzs_detail> addedDetails, List<t_rm_vipmmzs_detail> deletedDetails, List<t_rm_vipmmzs_detail> updatedDetails, string operId, string branchNo)
        {
            if (addedDetails == null)
            {
                addedDetails = new List<t_rm_vipmmzs_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_rm_vipmmzs_detail>();
            }
            // The total is summed over the full details list, not over the added or updated lists.
            // So sheet_qty always reflects the whole sheet after the edit. Unlike BeforeNewSave,
            // this override does not call the base hook.
            Decimal? sheetqty = 0;
            foreach (t_rm_vipmmzs_detail item in details)
            {
                sheetqty = sheetqty + item.real_qty;
            }
            master.sheet_qty = sheetqty;
        }



        /// <summary>
        /// After an update save, only the modifier name and the new time_stamp are copied back into
        /// the DTO. The time_stamp is taken from the saved master, so the DTO carries the value
        /// produced by that save.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ZSMasterDTO mstDTO, t_rm_vipmmzs_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;

            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// The update property list for the master has four columns. sheet_qty is among them, which
        /// is the value BeforeUpdateSave recomputes.
        /// </summary>
        protected override List<Expression<Func<t_rm_vipmmzs_master, object>>> GetMasterUpdateProperties()
        {
            var properties = new List<Expression<Func<t_rm_vipmmzs_master, object>>>();
            {
                properties.Add(e => e.memo);
                properties.Add(e => e.sheet_qty);
                properties.Add(e => e.plan_no);
                properties.Add(e => e.work_date);
            };
            return properties;
        }
        /// <summary>
        /// The update property list for detail rows has three columns: memo, real_qty and sheet_no.
        /// </summary>
        protected override List<Expression<Func<t_rm_vipmmzs_detail, object>>> GetDetailUpdateProperties()
        {
            var properties = new List<Expression<Func<t_rm_vipmmzs_detail, object>>>();
            {
                properties.Add(e => e.memo);
                properties.Add(e => e.real_qty);
                properties.Add(e => e.sheet_no);
            };
            return properties;
        }
        /// <summary>
        /// This override and AfterUpdateSave only pass through to the base class and add no
        /// behaviour of their own.
        /// </summary>
        protected override bool AfterNewSave(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        protected override bool AfterUpdateSave(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, List<t_rm_vipmmzs_detail> addedDetails, List<t_rm_vipmmzs_detail> deletedDetails, List<t_rm_vipmmzs_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion

        #region 审核
        protected override void DealApproveReturnMasterDTO(ZSMasterDTO mstDTO, t_rm_vipmmzs_master master, string operId, string operName, string branchNo, string branchName)
        {
            //返回前端必须重新赋值的属性
            mstDTO.work_date    = master.work_date;
            // The confirming operator is set from operId and operName, and isApproved is forced to
            // true. The DTO therefore shows the approved state without a reload.
            mstDTO.confirm_man  = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp   = master.time_stamp;
            mstDTO.isApproved   = true;
        }

        /// <summary>
        /// Lines with real_qty exactly 0 are dropped, and the shortened sheet is saved before
        /// approval. A null real_qty does not equal 0, so such a line stays. Example: quantities 3,
        /// 0 and 2 leave two lines, and one line is passed as deleted.
        /// </summary>
        protected override bool BeforeApprove(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //进行界面前体、界面表体与DB数据库表之间的同步
                List<t_rm_vipmmzs_detail> delList = details.Where(x => x.real_qty == 0).ToList();
                if (delList != null && delList.Count > 0)
                {
                    foreach (var item in delList)
                    {
                        details.Remove(item);
                    }
                    // If every line had quantity zero, nothing is left to approve, and the method
                    // fails with an error message.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed lines are passed as the deleted set, both to the validator and
                    // to SaveUpdate. The validator must pass before anything is written.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delList,
                    ref err, null)) return false;
                    if (!base.SaveUpdate(master, details, null, delList, null, operId, branchNo, ref err)) return false;
                }
                // The base approval runs whether or not any line was removed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result, with its message in err, instead of
                // propagating.
                err = ex.Message;
                return false;
            }
        }
        protected override bool AfterApprove(t_rm_vipmmzs_master master, List<t_rm_vipmmzs_detail> details, string operId,
                        string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 反审核

        #endregion

        #region 删除
        #endregion

        #region 单据查询


        #endregion

        #region 扩展方法
        /// <summary>
        /// 获取单号
        /// </summary>
        /// <param name="loginBranchNo">登录门店</param>
        /// <param name="tradeType">交易类型</param>
        /// <param name="query">条件</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">每页的数据条数</param>
        /// <param name="total">总行数</param>
        /// <param name="isArea">大区属性</param>
        /// <param name="areaNo">大区编号</param>
        /// <returns>单号集合</returns>
        public List<object> QuerySheetNoList(string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            // The filters select fullgift sheets with approve_flag "1" and p_approve_flag "0"
            // whose date range contains the current moment.
            var exprs = new List<Expression<Func<t_rm_vipcumalativefullgift_master, bool>>>();
            exprs.Add(m => m.approve_flag == "1");
            exprs.Add(m => m.p_approve_flag == "0");
            exprs.Add(m => m.begin_date <= DateTime.Now && m.end_date >= DateTime.Now);
            //当有查询条件时
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // query is trimmed before both the emptiness test and the Contains match. Padded
                // input therefore matches as a substring of sheet_no.
                exprs.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            //当总部用户登录时,则取出本店开的或是子门店开的
            if (loginBranchNo == "0000")
            {
                // Branch matching uses the first four characters of oper_branch. With isArea set,
                // the allowed branches come from the granted list for "0000", limited by areaNo.
                if (isArea == true)
                {
                    IOperGrantService _service = new OperGrantService();
                    var branchNoList = _service.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                    exprs.Add(m => branchNoList.Contains(m.oper_branch.Substring(0, 4)));
                }
                else
                {
                    // Without area mode, only sheets whose oper_branch starts with "0000" are
                    // returned.
                    exprs.Add(m => m.oper_branch.Substring(0, 4) == loginBranchNo);
                }
            }
            else
            {
                // For tradeType "1", a non-head branch sees sheets from every branch granted to
                // it. Other trade types see only sheets from the branch itself.
                if (tradeType == "1")
                {//配货
                    IOperGrantService _service = new OperGrantService();
                    var branchNoList = _service.GetGrantBranch1(string.Empty, loginBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                    exprs.Add(m => branchNoList.Contains(m.oper_branch.Substring(0, 4)));
                }
                else
                {
                    exprs.Add(m => m.oper_branch.Substring(0, 4) == loginBranchNo);
                }
            }

            // The ordering by oper_date descending is applied to whatever Query returns for the
            // requested page. total is set by that call.
            var query1 = this.Repository.Query<t_rm_vipcumalativefullgift_master, string>(exprs, m => m.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);

            var list = Convert2SheetNoDTO(query1);
            return list;
        }
        public List<object> Convert2SheetNoDTO(IQueryable<t_rm_vipcumalativefullgift_master> masters)
        {

            List<object> dtos = new List<object>();
            // The group join with DefaultIfEmpty keeps a sheet even when oper_man matches no
            // operator, in which case order_manName has no source row. ToList runs the query here.
            dtos = (from m in masters
                    join s in this.Repository.t_sys_operator on m.oper_man equals s.oper_id into left1
                    from s in left1.DefaultIfEmpty()
                    select new FullGiftDTO
                    {
                        sheet_no = m.sheet_no.Trim(),
                        sheet_memo = m.sheet_memo,
                        order_manName = s.oper_name,
                        oper_date = m.oper_date,
                        buy_qty = m.buy_qty,
                        gift_qty = m.gift_qty
                    }).ToList<object>();
            return dtos;
        }

        /// <summary>
        /// A new ZSItemDTO is produced for each input item, so the result has the same count as
        /// items.
        /// </summary>
        private List<ZSItemDTO> Convert2ItemDTO_New(List<ZSItemDTO> items)
        {
            //必须成套使用新建对象，确保新字段的数据还是在，并且不会损坏原有DTO
            var dtos = items.Select(item => new ZSItemDTO
            {

            });
            return dtos.ToList();
        }
        /// <summary>
        /// 得到满赠方案
        /// </summary>

        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public ZSMasterDTO GetvipfullgiftNum(string sheet_no)
        {
            // defaultVMasterDTO is returned both when nothing matches and when the query throws.
            // Callers get an empty DTO rather than null.
            ZSMasterDTO defaultVMasterDTO = new ZSMasterDTO();

            try
            {
                // sheet_no is matched with Contains, so a partial number can match several sheets.
                // Only the first row returned is used, and no ordering is applied.
                var entitys = (from m in this.Repository.t_rm_vipcumalativefullgift_master where m.sheet_no.Contains(sheet_no) select new ZSMasterDTO
                {
                    sheet_no = m.sheet_no,
                    buy_qty = m.buy_qty,
                    gift_qty = m.gift_qty,
                    begin_date = m.begin_date,
                    end_date = m.end_date
                });
                var men = entitys.ToList<ZSMasterDTO>();
                if (men.Count > 0)
                {
                    return men[0];
                }
                else
                {
                    return defaultVMasterDTO;
                }
            }
            catch (Exception e)
            {
                return defaultVMasterDTO;
            }

        }

        /// <summary>
        /// 得到会员发券的非商品卷
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="startdate"></param>
        /// <param name="enddate"></param>
        /// <returns></returns>
        public List<ZSDetailDTO> GetRmVipFqNum(string plan_no, DateTime startdate, DateTime enddate)
        {
            try
            {


                // oper_date is filtered as a half-open range: a row at exactly enddate is
                // excluded, while one at startdate is included. gaway_qty is filled from the row's
                // gift_qty.
                var entitys = (from m in this.Repository.t_rm_vip_fq
                               where (m.plan_no == plan_no
                               && m.oper_date >= (startdate)
                               && m.oper_date < (enddate)
                               )
                               select new ZSDetailDTO
                               {
                                   card_id = m.card_id,
                                   plan_no = m.plan_no,
                                   acc_qty = m.acc_qty,
                                   dec_qty = m.dec_qty,
                                   gaway_qty = m.gift_qty,
                               });
                var mergeUpdate = entitys.ToList();
                if (mergeUpdate.Count > 0)
                {
                    return mergeUpdate;

                }
                else
                {
                    // An empty result and an exception both return null, not an empty list.
                    // Callers must check for null.
                    return null ;
                }
            }
            catch (Exception e)
            {
                return null;
            }

        }
        /// <summary>
        /// The method returns card ids from vips that have a t_rm_vip_fq row for planNo with
        /// gaway_qty above zero. A card with several such rows appears once per row.
        /// </summary>
        public List<string> getVipClaim(List<string> vips,string planNo)
        {
           var fqvipinfo = (from p in this.Repository.t_rm_vip_fq where (p.plan_no == planNo && vips.Contains(p.card_id) && p.gaway_qty > 0)
                           select p.card_id).ToList<string>();
           return fqvipinfo;
        }
       
        #endregion

        #endregion

    }
}
