/*
 * Provides the price-change sheet's overrides of base-class hooks for creating, updating and
 * approving a sheet. They build t_pc_price_flow_master and t_pc_price_flow_detail entities from
 * the DTOs, pick the columns an update or approval writes, and fill the master DTO that is
 * returned. A new master gets a generated "PC" sheet number and starts NotApproved. An approve
 * master carries the approver, the work date and the Approved flag. After each step, the DTO's
 * pipe-separated branch list is rewritten as semicolon-joined "code_name" entries looked up in
 * t_bd_branch_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PCAppService
    {
        /// <summary>
        /// Selects seven detail columns. price_type, which CreateDetail sets, is not among them.
        /// </summary>
        protected override List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail, object>>> lst = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail, object>>>();
            lst.Add(e => e.flow_id);
            lst.Add(e => e.row_id);
            lst.Add(e => e.item_no);
            lst.Add(e => e.sheet_no);
            lst.Add(e => e.new_price);
            lst.Add(e => e.old_price);
            lst.Add(e => e.stock_qty);
            return lst;
        }

        /// <summary>
        /// The master argument is not read, so the DTO comes back with all properties at their
        /// defaults.
        /// </summary>
        protected override PCMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master)
        {
            PCMasterDTO mstDTO = new PCMasterDTO();
            return mstDTO;
        }


        /// <summary>
        /// These three columns match the approval fields that CreateApproveMaster fills.
        /// </summary>
        protected override List<Expression<Func<t_pc_price_flow_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_pc_price_flow_master, object>>> lst = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pc_price_flow_master, object>>>();
            lst.Add(e => e.approve_flag);
            lst.Add(e => e.confirm_man);
            lst.Add(e => e.work_date);
            return lst;
        }

        protected override EVMETOR.ESHOP5.Entity.t_pc_price_flow_master CreateNewMaster(PCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master before any sheet number is requested.
            if (dto == null) return null;
            EVMETOR.ESHOP5.Entity.t_pc_price_flow_master storageMaster = new EVMETOR.ESHOP5.Entity.t_pc_price_flow_master();
            // The number is requested with the caller's branchNo, not dto.branchNo.
            storageMaster.sheet_no = _sheetNoSrv.GetSheetNo("PC", branchNo);
            storageMaster.trans_no = "PC";
            // Takes the four characters after the two-character prefix; for example, "PC0001..."
            // gives "0001". A sheet number shorter than six characters would make Substring throw
            // ArgumentOutOfRangeException.
            storageMaster.branch_flag = storageMaster.sheet_no.Substring(2, 4);
            storageMaster.branch_no = dto.branchNo;
            storageMaster.branch_list = dto.branch_list;
            storageMaster.oper_date=DateTime.Now;
            storageMaster.approve_flag = ApproveFlag.NotApproved;
            storageMaster.oper_id = operId;
            storageMaster.memo = dto.memo;
            return storageMaster;
        }

        /// <summary>
        /// Copies the values the saved master now holds back onto the DTO; a null sheet_amt is
        /// reported as 0.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PCMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master
            , string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt ?? 0;
            mstDTO.print_num = master.print_num;
            if (!string.IsNullOrEmpty(mstDTO.branch_list))
            {
                // For example, "001|002" becomes "001_Main;002" when only 001 exists in branch
                // info. Input made only of separators, such as "||", splits to nothing, and
                // Aggregate then throws InvalidOperationException.
                string[] sps = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
              // One query fetches all the listed branches, and matching then happens in memory, so
              // input order and duplicates are kept.
              var branchs = Repository.t_bd_branch_info.Where(e => sps.Contains(e.branch_no)).ToList();
                var branchLists = sps.Select(po =>
                {
                    // Codes with no branch row are kept as the bare code.
                    var branch = branchs.FirstOrDefault(p => p.branch_no == po);
                    if (branch != null)
                        return branch.branch_no + "_" + branch.branch_name;
                    else
                        return po;
                }).Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_list = branchLists;
            }
        }
        /// <summary>
        /// After an update, only the modifier name, time stamp and branch list change on the DTO.
        /// The branch list is converted the same way as after creation.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PCMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master
    , string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            if (!string.IsNullOrEmpty(mstDTO.branch_list))
            {
                string[] sps = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                var branchs = Repository.t_bd_branch_info.Where(e => sps.Contains(e.branch_no)).ToList();
                var branchLists = sps.Select(po =>
                {
                    var branch = branchs.FirstOrDefault(p => p.branch_no == po);
                    if (branch != null)
                        return branch.branch_no + "_" + branch.branch_name;
                    else
                        return po;
                }).Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_list = branchLists;
            }
        }

        protected override EVMETOR.ESHOP5.Entity.t_pc_price_flow_master CreateUpdateMaster(PCMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster, there is no null check here, and the sheet number is taken
            // from the DTO instead of being generated.
            string sheetNo = dto.sheet_no;           
            EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master = new t_pc_price_flow_master();
            master.trans_no = "PC";
            // branch_flag is set from the caller's branchNo here, rather than being cut from the
            // sheet number.
            master.branch_flag = branchNo;
            master.sheet_no = sheetNo;
            master.branch_no = dto.branchNo;
            master.branch_list = dto.branch_list;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            // The DTO's time stamp is copied onto the entity, so the base update receives the
            // value the client last read.
            master.time_stamp = dto.time_stamp ;
            master.memo = dto.memo;
            master.import_flag = dto.import_flag;
            return master;
        }
        /// <summary>
        /// price_type is always set to "1".
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail CreateDetail(string sheetNo, PCDetailDTO dto)
        {
            EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail detail = new t_pc_price_flow_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.old_price = dto.old_price;
            detail.stock_qty = dto.stock_qty;
            detail.sheet_no = sheetNo;
            detail.price_type = "1";
            // A missing DTO price becomes a new price of 0.
            detail.new_price = dto.price.HasValue?dto.price :0;          
            return detail;
        }
        /// <summary>
        /// Sets sheet identity, branch data and time stamp from the DTO, then stamps the approver,
        /// the current time and ApproveFlag.Approved.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_pc_price_flow_master CreateApproveMaster(PCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master = new t_pc_price_flow_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branchNo;
            master.branch_list = dto.branch_list;
            // branch_flag comes from the DTO, as it does not come from a freshly generated number.
            master.branch_flag = dto.branch_flag;
            master.time_stamp = dto.time_stamp ;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.import_flag = dto.import_flag;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// Marks the DTO approved and records the approver's id and name, then rewrites the branch
        /// list the same way as the other return handlers.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PCMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master
            , string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            if (!string.IsNullOrEmpty(mstDTO.branch_list))
            {
                string[] sps = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                var branchs = Repository.t_bd_branch_info.Where(e => sps.Contains(e.branch_no)).ToList();
                var branchLists = sps.Select(po =>
                {
                    var branch = branchs.FirstOrDefault(p => p.branch_no == po);
                    if (branch != null)
                        return branch.branch_no + "_" + branch.branch_name;
                    else
                        return po;
                }).Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_list = branchLists;
            }
        }
    }

}
