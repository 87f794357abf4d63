/*
 * Fills the approval result on a 档期 master DTO and reads a sheet's detail lines. After approval,
 * the DTO takes the confirm date and time stamp from the stored master and the operator as
 * confirmer. Branch and VIP type codes are replaced with readable name[code] lists looked up in
 * the database. Detail lines are joined with item data and returned as DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Xml.Serialization;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 档期管理
    /// </summary>
    public partial class DMAppService

    {

        #region 2.protected   

        protected override void DealApproveReturnMasterDTO(DMMasterDTO mstDTO, t_dm_sheet_master master, String operId, String operName, String branchNo, String branchName)
        {
            // work_date also takes the master's confirm date, so both dates show the stored
            // approval day.
            mstDTO.confirm_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.isApproved = true;
            mstDTO.approve_flag = "1";
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.work_date = master.confirm_date;
            // Inner join, so sheet branches with no branch_info row are left out; each kept branch
            // becomes a trimmed name[no] entry, joined by ';', e.g. "Store A[001];Store B[002]".
            var sheetBranch = Repository.t_dm_sheet_branch
                                        .Join(Repository.t_bd_branch_info, b => b.branch_no, bi => bi.branch_no, (b, bi) => new { b, bi })
                                        .Where(s => s.b.sheet_no == master.sheet_no);
            var branch_nos = sheetBranch.Select(s => s.bi.branch_name.Trim() + "[" + s.bi.branch_no.Trim() + "]");
            mstDTO.branch_no = string.Join(";", branch_nos.ToList());


            // A case-insensitive "all" means no VIP restriction and becomes a fixed display label.
            if (mstDTO.vip_type.ToLower() == "all")
            {
                mstDTO.vip_type = "ALL[不做限制]";
            }
            else
            {
                // Otherwise vip_type is a comma list of type ids; ids with no t_rm_vip_type row
                // are dropped, e.g. "01,02" becomes "A[01];B[02]".
                var types = mstDTO.vip_type.Split(',');
                var viptype = Repository.t_rm_vip_type.Where(v => types.Contains(v.type_id))
                                                .Select(v => v.type_name.Trim() + "[" + v.type_id.Trim() + "]");
                mstDTO.vip_type = string.Join(";", viptype.ToList());
            }
        }


        #endregion

        public List<DMDetailDTO> GetDetailsBySheetNo(string sheetNo)
        {
            // Inner join, so lines whose item is missing from item info are not returned;
            // old_price comes from the sheet, while in_price is the item's current price.
            var details = Repository.t_dm_sheet_detail
                .Join(Repository.t_bd_item_info,
                s => s.item_no, i => i.item_no,
                (s, i) => new { s, i })
                .Where(e => e.s.sheet_no == sheetNo)
                .Select(a => new DMDetailDTO
                {
                    item_no = a.s.item_no,
                    item_subno = a.i.item_subno,
                    item_name = a.i.item_name,
                    unit_no = a.i.unit_no,
                    item_size = a.i.item_size,
                    old_price = a.s.old_saleprice,
                    in_price = a.i.price,
                    spec_saleprice = a.s.spec_saleprice,
                    limit_qty = a.s.limit_qty,
                    rate_flag = a.s.rate_flag,
                    sup_rate = a.s.sup_rate,
                    pre_saleqty = a.s.pre_saleqty,
                });
            // Returns an empty list when the sheet has no matching lines.
            return details.ToList();
        }
    }
}
