/*
 * Handles the approval side of automatic price-change sheets: it turns detail DTOs into entities
 * with text labels mapped to codes, approves a sheet in a database transaction, copies detail
 * prices into per-branch price rows and item records, counts prints and looks up items.
 * ApproveSheet runs BeforeApprove before it marks the stored master as approved. UpdatePrice only
 * changes entities tracked by the shared Repository context, so its writes reach the database when
 * that context is next saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService

    {

        /// <summary>
        /// 根据管辖范围查询操作员
        /// </summary>
        public string[] GetOperIdByArea(string area)
        {
            // Several operator rows can share an oper_id, so Distinct keeps each id once; an area
            // with no operators yields an empty array, not null.
            return Repository.t_sys_operator
                .Where(x => x.area_no == area)
                .Select(x => x.oper_id).Distinct().ToArray();
        }

        protected override List<Expression<Func<t_pc_price_auto_master, object>>> GetMasterUpdateProperties()
        {
            // Names the master columns given to the base update logic; approval fields such as
            // confirm_man and approve_flag are not in this list.
            List<Expression<Func<t_pc_price_auto_master, object>>> properties = new List<Expression<Func<t_pc_price_auto_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.work_date);
            properties.Add(e => e.branch_clsno);
            properties.Add(e => e.start_date);
            properties.Add(e => e.end_date);
            return properties;
        }
        protected override List<Expression<Func<t_pc_price_auto_detail, object>>> GetDetailUpdateProperties()
        {
            // Names the detail columns given to the base update logic; item_no and flow_id are not
            // in this list.
            List<Expression<Func<t_pc_price_auto_detail, object>>> properties = new List<Expression<Func<t_pc_price_auto_detail, object>>>();
            properties.Add(e => e.row_id);
            properties.Add(e => e.memo);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.oper_type);
            properties.Add(e => e.oper_code);
            properties.Add(e => e.price_type);
            properties.Add(e => e.baseprice_type);
            properties.Add(e => e.compute_sign);
            properties.Add(e => e.compute_val);
            properties.Add(e => e.lastnum_type);
            properties.Add(e => e.dec_num);
            return properties;
        }
        protected override t_pc_price_auto_detail CreateDetail(string sheetNo, PADetailDTO dto)
        {
            // Label fields are matched exactly, and any label not listed falls back to the first
            // code, for example an unknown price label gives "0" and an unknown operation label
            // gives "I". compute_sign becomes "+" when it is null or only whitespace; otherwise
            // the untrimmed value is kept.
            t_pc_price_auto_detail detail = new t_pc_price_auto_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                price_type = dto.price_type == "零售价" ? "0" : (dto.price_type == "进价" ? "1":(dto.price_type=="配送价"?"2":"0")),
                oper_type = dto.oper_type == "商品" ? "I" : (dto.oper_type == "品牌" ? "B" : (dto.oper_type == "类别" ? "C" : "I")),
                oper_code = dto.oper_code,
                dec_num = dto.dec_num.TryInt(),
                baseprice_type = dto.baseprice_type == "进价" ? "1" : "1",
                compute_sign = dto.compute_sign == null ? "+" : (string.IsNullOrEmpty(dto.compute_sign.Trim()) ? "+" : dto.compute_sign),
                compute_val = dto.compute_val,
                lastnum_type = dto.lastnum_type == "四舍五入" ? "0" : (dto.lastnum_type == "0689就近规则" ? "1" : (dto.lastnum_type == "固定为8" ? "2" : (dto.lastnum_type == "固定为9" ? "3" : "0"))),
                memo = dto.memo
            };
            return detail;
        }
        /// <summary>
        /// 审核
        /// </summary>
        public override PAMasterDTO ApproveSheet(PAMasterDTO mstDTO, List<PADetailDTO> detDTOs, string operId,
            string operName, string branchNo, string branchName, ref string err,FocusHelper focus=null)
        {
            // The stamp on the master and the commit share one transaction, so a failure before
            // Commit leaves the sheet unapproved.
            using (var trans = Repository.Database.BeginTransaction())
            {
                var committed = false;
                try
                {
                    var master = CreateApproveMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(r => CreateApproveDetail(r)).ToList();
                    // Returning here leaves the using block without Commit, so disposing the
                    // transaction discards the uncommitted work.
                    if (!BeforeApprove(master, details, operId, branchNo, ref err))
                        return null;

                    // The stored row is loaded again by sheet number, so the approval stamp goes
                    // on the tracked entity and not on the object built from the DTO.
                    var dbMasters = Repository.t_pc_price_auto_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
                    dbMasters.confirm_man = operId;
                    dbMasters.work_date = DateTime.Now;
                    dbMasters.confirm_date = DateTime.Now;
                    dbMasters.approve_flag = "1";
                    
                    Repository.SaveChanges();
                    trans.Commit();
                    // Marks the commit as done, so an exception thrown later by
                    // DealApproveReturnMasterDTO does not trigger a rollback of a transaction that
                    // has already been committed.
                    committed = true;
                    DealApproveReturnMasterDTO(mstDTO, dbMasters, operId, operName, branchNo, branchName);
                    return mstDTO;
                }
                catch (OptimisticConcurrencyException)
                {
                    trans.Rollback();
                    // Raised when the row changed after it was loaded; the user is told to reopen
                    // the sheet instead of overwriting that change.
                    err = "此单据已被其它用户修改，请重新打开！";
                    return null;
                }
                catch (Exception ex)
                {
                    if (!committed)
                        trans.Rollback();
                    err = ex.Message;
                    return null;
                }
            }
        }
        /// <summary>
        /// 变价审核通过后
        /// </summary>
        public void UpdatePrice(string[] branch_list, string sheet_no)
        {
            // For each detail line, every listed branch gets a price row for the item, created
            // when none exists, and the item record itself is updated as well. Two branches and
            // three lines give six branch-price writes plus three item writes.
            var ds = GetDetailDTO(Repository.t_pc_price_auto_detail.Where(x => x.sheet_no == sheet_no));
            foreach (var detailDto in ds)
            {
                foreach (var branch_no in branch_list)
                {
                    var sd = Repository.t_pc_branch_price.FirstOrDefault(x => x.branch_no == branch_no && x.item_no == detailDto.item_no);
                    if (sd == null)
                    {
                        // A new row carries only its key values until Mapper copies the detail's
                        // fields onto it.
                        sd = new t_pc_branch_price { branch_no = branch_no, item_no = detailDto.item_no };
                        Repository.t_pc_branch_price.Add(sd);
                    }
                    Mapper(detailDto, sd);
                }
                var ii = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == detailDto.item_no);
                Mapper(detailDto, ii);
            }
        }

        /// <summary>
        /// 设置打印次数
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var sp = Repository.t_pc_price_auto_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null count is treated as zero, so the first print stores 1.
            sp.print_num = sp.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }
        public ReferenceInfoDTO GetItemByNo(string item_no)
        {
            var t = Repository.t_bd_item_info.Where(x => x.item_no == item_no).FirstOrDefault();
            // An item that is not found gives an empty DTO rather than null, so callers do not
            // need a null check.
            var info = new ReferenceInfoDTO();
            if(t != null)
            {
                Mapper(t, info);
            }
            return info;
        }
    }
}
