/*
 * Maps ZS sheet DTOs onto t_rm_vipmmzs master and detail entities for the base sheet service's
 * create, update and approve steps, and turns detail rows into a totals footer. New masters get a
 * sheet number from the sheet-number service and start not approved. Updates set approval back to
 * not approved, and approval stamps the approver and the current time. GetQtyNum checks, card by
 * card, that summed detail quantities do not drive a card's acc_qty below zero.
 * ZSDetailsDTOComparer matches detail rows by flow_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Prm.Contract;
using EVMETOR.ESHOP5.Domain.Prm.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class ZSAppService : BaseSheetAppService<ZSMasterDTO, ZSDetailDTO, ZSOrderDTO, t_rm_vipmmzs_master, t_rm_vipmmzs_detail>
    {
        /// <summary>
        /// Hands the base class a ZSValidator, which the Validator property later casts back to
        /// IZSValidator.
        /// </summary>
        public ZSAppService()
            : base(new ZSValidator())
        {
            _ooSetSrv = new OOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        private IOOSetting _ooSetSrv;
        private ISheetNoService _sheetNoSrv;

        #region Validator
        /// <summary>
        /// This cast works only while the base's SheetValidator is the IZSValidator given in the
        /// constructor; a subclass that passes another validator type makes it throw
        /// InvalidCastException.
        /// </summary>
        protected virtual IZSValidator Validator
        {
            get { return (IZSValidator)SheetValidator; }
        }
        #endregion

        #region Save



        /// <summary>
        /// Builds the entity for a new sheet: operator and branch come from the caller, not the
        /// DTO, and the sheet number is asked of the sheet-number service with the "ZS" prefix and
        /// the branch. A null DTO yields null.
        /// </summary>
        protected override t_rm_vipmmzs_master CreateNewMaster(ZSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var ds = new t_rm_vipmmzs_master()
            {
                memo = dto.memo,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp= dto.time_stamp,
                plan_no = dto.plan_no,
                sheet_no= _sheetNoSrv.GetSheetNo("ZS", branchNo),
                branch_flag=branchNo,
                approve_flag=ApproveFlag.NotApproved,
                trans_no="ZS",
            };
            return ds;
        }

        /// <summary>
        /// Carries only the editable fields plus sheet_no and time_stamp; since approve_flag is set
        /// to NotApproved, any saved edit leaves the sheet unapproved.
        /// </summary>
        protected override t_rm_vipmmzs_master CreateUpdateMaster(ZSMasterDTO dto, string operId, string branchNo)
        {
            var ds = new t_rm_vipmmzs_master()
            {
                sheet_no = dto.sheet_no,
                plan_no=dto.plan_no,
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
            return ds;
        }

        /// <summary>
        /// Copies values assigned while saving, such as the generated sheet_no and the time_stamp,
        /// back into the DTO, so the caller sees what was stored rather than what it sent.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ZSMasterDTO mstDTO, t_rm_vipmmzs_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;
        }


        /// <summary>
        /// Takes sheet_no from the parameter, not the DTO, so each detail is tied to the master's
        /// number, which for a new sheet exists only once CreateNewMaster has run.
        /// </summary>
        protected override t_rm_vipmmzs_detail CreateDetail(string sheetNo, ZSDetailDTO dto)
        {
            var ds = new t_rm_vipmmzs_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                card_id= dto.card_id,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no= sheetNo,
            };
            return ds;
        }
        #endregion

        #region Approve
        /// <summary>
        /// Fills only the keys and the approval fields; work_date is read from the server's local
        /// clock at the moment of the call.
        /// </summary>
        protected override t_rm_vipmmzs_master CreateApproveMaster(ZSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var ds = new t_rm_vipmmzs_master
            {
                sheet_no = dto.sheet_no,
                plan_no = dto.plan_no,
                time_stamp=dto.time_stamp,
                confirm_man = operId,//审核人
                work_date = DateTime.Now,//审核时间
                approve_flag = ApproveFlag.Approved
            };
            return ds;
        }

        /// <summary>
        /// Names the three columns that approval sets, matching the fields CreateApproveMaster
        /// fills besides the keys; a field added there but not here would not appear in this list.
        /// </summary>
        protected override List<Expression<Func<t_rm_vipmmzs_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_rm_vipmmzs_master, object>>> list = new List<Expression<Func<t_rm_vipmmzs_master, object>>>() 
            { 
                e=>e.approve_flag, 
                e=> e.confirm_man,e=>e.work_date
            };
            return list;
        }
        #endregion

        #region 明细表

        protected override ZSMasterDTO GetMasterDTO(t_rm_vipmmzs_master master)
        {
            return new ZSMasterDTO();
        }

        /// <summary>
        /// Returns a one-row footer labelled "合计". When there are rows, real_qty is their sum with
        /// null counted as zero: 5, null and 3 give 8. When details is null or empty, the footer
        /// has the label and a null real_qty.
        /// </summary>
        public override List<ZSDetailDTO> GetFooterDTO(List<ZSDetailDTO> details)
        {
            List<ZSDetailDTO> result = new List<ZSDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sum_real_qty = 0;

                foreach (var det in details)
                {
                    sum_real_qty += det.real_qty.GetValueOrDefault(0);
                }

                ZSDetailDTO footer = new ZSDetailDTO();
                footer.card_id = "合计";
                footer.real_qty = sum_real_qty;

                result.Add(footer);
            }
            if (result.Count == 0)
            {
                ZSDetailDTO footer = new ZSDetailDTO();
                footer.card_id = "合计";
                result.Add(footer);
            }
            return result;
        }

        #endregion

        #region Query

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var conds = new List<Expression<Func<InnerItemInfo, bool>>>();
          
            return conds;
        }

        private ZSItemDTO Convert2ItemDTO_New(ZSItemDTO item)
        {
            ZSItemDTO result = new ZSItemDTO
            {
                
            };

            return result;
        }

        #endregion
        #region 兑换体积分核对明细
        /// <summary>
        /// Groups detDTOs by card_id, sums real_qty per card, then looks for vipfqinfo rows with
        /// the same card_id. If a group's sum is zero or negative and adding that row's acc_qty
        /// gives less than zero, the result is false and both loops stop. Example: rows of -30 and
        /// 10 for one card sum to -20; with acc_qty 15 the total is -5, so false. Positive sums are
        /// not checked against acc_qty.
        /// </summary>
        public bool GetQtyNum(List<ZSDetailDTO> detDTOs,List<ZSDetailDTO> vipfqinfo)
        {
            bool ds = true;
            var query = from x in detDTOs group x by x.card_id into grop select new kse<string, decimal?> (grop.Key, grop.Sum(t => t.real_qty));
            foreach (var item in query)
            {
                foreach(var det in vipfqinfo)
                {
                    if (item.Expense == det.card_id)
                    {
                        if (item.ExpenseAmount<=0 && item.ExpenseAmount!=null)
                        {
                            if (item.ExpenseAmount + det.acc_qty.Value < 0 && item.ExpenseAmount + det.acc_qty.Value != null)
                            {
                                ds = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (!ds)
                        {
                            if (item.ExpenseAmount < 0 && item.ExpenseAmount != null)
                            {
                                ds = false;
                                break;
                            }
                        }
                    }
                }
                if(!ds)
                {
                    break;
                }
            }
            return ds;
        }
        #endregion
    }
    /// <summary>
    /// Treats two detail rows as equal when flow_id matches and ignores every other field, so
    /// Distinct, Except or a HashSet using this comparer keeps one row per flow_id.
    /// </summary>
    public class ZSDetailsDTOComparer : IEqualityComparer<ZSDetailDTO>
    {
        public bool Equals(ZSDetailDTO x, ZSDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// The hash comes from flow_id, so equal-flow_id items always share a hash.
        /// </summary>
        public int GetHashCode(ZSDetailDTO obj)
        {
            return obj.flow_id.GetHashCode();
        }
    }
}
