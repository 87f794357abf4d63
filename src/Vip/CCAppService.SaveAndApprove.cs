/*
 * Builds, lists, deletes and approves the sheets kept in t_rm_tend_vip_conver_master and
 * t_rm_tend_vip_conver_detail, all through the shared Repository context. CreateNewMaster,
 * CreateUpdateMaster and CreateApproveMaster each turn a CCMasterDTO into a fresh master entity
 * with the flags for their stage, and the Deal* methods copy stored values back into the DTO for
 * the caller. GetCCDTOBySelectedCardId and GetCCDTOBySelectedTend read a card's remaining item
 * quantities from t_rm_tend_vip_info. ApproveSheet validates, then writes the approved master
 * inside a database transaction between the BeforeApprove and AfterApprove calls, and AlterPayWay
 * and SetPrintNumber change single fields of a stored sheet.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

#endregion

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CCAppService



    {

        /// <summary>
        /// Expects a master with this exact sheet number to exist; the count treats a null
        /// print_num as 0, so null becomes 1 and 3 becomes 4.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            t_rm_tend_vip_conver_master entity = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            entity.print_num = entity.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }


        /// <summary>
        /// The inner join drops any detail row whose item_no has no match in t_bd_item_info. After
        /// ToList, the sort by row_id runs in memory, and Distinct keeps the first row of each
        /// group that CCDetailsDTOComparer treats as equal, preserving that order.
        /// </summary>
        protected override List<CCDetailDTO> GetDetailDTO(IQueryable<t_rm_tend_vip_conver_detail> details)
        {
            var detailsDTO = details.Join(Repository.t_bd_item_info,
                p => p.item_no, i => i.item_no,
                (p, i) => new CCDetailDTO
                {
                    flow_id = p.flow_id,
                    row_id = p.row_id,
                    item_no = p.item_no,
                    item_name = i.item_name,
                    real_qty = p.real_qty,
                    num1 = p.num1,
                    sale_price = p.sale_price,
                    comments = p.comments,
                    old_qty = p.old_qty,
                    old_amt = p.old_amt,
                    sheet_no = p.sheet_no,
                    begin_date = p.begin_date,
                    end_date = p.end_date
                }).ToList().OrderBy(p => p.row_id).Distinct(new CCDetailsDTOComparer()).ToList();
            return detailsDTO;
        }
        /// <summary>
        /// Always returns exactly one footer row labelled with the total caption; num1 sums every
        /// row's num1 with nulls counted as 0, so 2, null and 3.5 give 5.5.
        /// </summary>
        public override List<CCDetailDTO> GetFooterDTO(List<CCDetailDTO> details)
        {
            var footers = new List<CCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal num1 = 0;
                foreach (CCDetailDTO d in details)
                {
                    num1 += d.num1.GetValueOrDefault(0);
                }
                CCDetailDTO dto = new CCDetailDTO();
                dto.item_no = "合计";
                dto.num1 = num1;
                footers.Add(dto);
            }
            // Reached only when details is null or empty, so the footer row still exists but its
            // num1 stays unset.
            if (footers.Count == 0)
            {
                CCDetailDTO dto = new CCDetailDTO();
                dto.item_no = "合计";
                footers.Add(dto);
            }
            return footers;
        }
        /// <summary>
        /// The sheet number is trimmed first, so a null sheetNo throws before anything is removed.
        /// The result is true when SaveChanges writes at least one row.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            Repository.t_rm_tend_vip_conver_master.Remove(Repository.t_rm_tend_vip_conver_master
                .FirstOrDefault(x => x.sheet_no == sheetNo));
            // All detail rows are loaded before filtering, so the comparison trims the stored
            // sheet_no in memory; this lets padded stored values match the trimmed input.
            var det = Repository.t_rm_tend_vip_conver_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_tend_vip_conver_detail.RemoveRange(det);
            return Repository.SaveChanges() > 0;
        }
        /// <summary>
        /// Returns null for a null DTO. Otherwise it returns an unapproved master whose sheet
        /// number comes from SheetNoService with the "CC" prefix and the branch. card_no is null
        /// when no t_rm_vip_info row has the DTO's card_id.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateNewMaster(CCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_rm_tend_vip_conver_master();
            master.branch_no = branchNo;
            master.comments = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id)?.card_no;
            master.sheet_amt = dto.sheet_amt;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";
            master.card_id = dto.card_id;
            master.time_stamp = dto.time_stamp;
            //业务单号
            master.sheet_no = new SheetNoService().GetSheetNo("CC", branchNo);
            master.trans_no = "CC";
            master.sale_man_id = dto.sale_id;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            master.ori_item_no = dto.ori_item_no;
            master.ori_qty = dto.ori_qty;
            master.sale_price = dto.sale_price;
            return master;
        }

        /// <summary>
        /// Copies the generated sheet number and other stored values back into the DTO so the
        /// caller sees what was saved. The item name lookup assumes ori_item_no exists in
        /// t_bd_item_info.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CCMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
            mstDTO.item_name = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.ori_item_no).item_name;
        }

        /// <summary>
        /// The operator name comes from t_sys_operator for the master's oper_id. When no operator
        /// matches, the empty t_sys_operator created here supplies its default oper_name.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(CCMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            var oper = new t_sys_operator();
            if (Repository.t_sys_operator.Where(a => a.oper_id == master.oper_id).Any())
            {
                oper = Repository.t_sys_operator.Where(a => a.oper_id == master.oper_id).First();
            }

            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = oper.oper_name;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
            mstDTO.item_name = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.ori_item_no).item_name;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this keeps the DTO's sheet_no and oper_id instead of generating
        /// them. It also resets approve_flag to not approved and stamps oper_date with the current
        /// time.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateUpdateMaster(CCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_rm_tend_vip_conver_master();
            master.branch_no = branchNo;
            master.comments = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id)?.card_no;
            master.sheet_amt = dto.sheet_amt;
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.com_flag = "0";
            master.card_id = dto.card_id;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = dto.sheet_no;
            master.trans_no = "CC";
            master.sale_man_id = dto.sale_id;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            master.ori_item_no = dto.ori_item_no;
            master.ori_qty = dto.ori_qty;
            master.sale_price = dto.sale_price;
            return master;
        }


        /// <summary>
        /// Marks the master approved, records operId as confirm_man and stamps work_date with the
        /// current time. Branch values and oper_date come from the DTO rather than the parameters.
        /// Unlike the create and update builders, the card_no lookup has no null guard, so the card
        /// must exist.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateApproveMaster(CCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_rm_tend_vip_conver_master();
            master.sheet_no = dto.sheet_no;
            master.card_id = dto.card_id;
            master.card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id).card_no;
            master.com_flag = "0";
            master.sale_man_id = dto.sale_id;
            master.sheet_amt = dto.sheet_amt;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.pay_way = dto.pay_way;
            master.oper_id = dto.oper_id;
            master.oper_date = dto.oper_date;
            master.comments = dto.memo;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.ori_item_no = dto.ori_item_no;
            master.ori_qty = dto.ori_qty;
            master.sale_price = dto.sale_price;
            return master;
        }


        /// <summary>
        /// Returns an empty list with a message naming the first unapproved sheet (approve_flag
        /// "0") when this card has one, so a new sheet cannot start until that sheet is approved.
        /// Otherwise each quota row gives old_qty = limit_qty − real_qty, or 0 when either is null,
        /// and old_amt = old_qty × sale_price; with limit 10, real 4 and price 2.5, that is 6 and
        /// 15.
        /// </summary>
        public List<CCDetailDTO> GetCCDTOBySelectedCardId(string card_id, string branch_no, string tendId, out string msg)
        {
            msg = string.Empty;
            //-1.验证是否有未审核的礼品兑换单据
            var res = Repository.t_rm_tend_vip_conver_master
                .Where(s => s.card_id == card_id && s.approve_flag == "0")
                .Select(p => p);
            if (res.Any())
            {
                string sheetNo = res.First().sheet_no.Trim();
                msg = "会员[" + card_id.Trim() + "]存在单号为[" + sheetNo.Trim() + "]的未审核单据，请先审核此单据！";
                return new List<CCDetailDTO>();
            }
            //0.选择会员卡所对应的礼品
            var dtos = new List<CCDetailDTO>();
            var COLLECT = from f in Repository.t_rm_tend_vip_info.Where(t => t.card_id == card_id)
                          join p in Repository.t_bd_item_info on f.item_no equals p.item_no
                          select new CCDetailDTO
                          {
                              item_no = f.item_no,
                              item_name = p.item_name,
                              sale_price = p.sale_price,
                              old_amt = ((f.limit_qty - f.real_qty) ?? 0) * p.sale_price,
                              old_qty = (f.limit_qty - f.real_qty) ?? 0,
                              real_qty = 0,
                              num1 = 0,
                              begin_date = f.begin_date,
                              end_date = f.end_date
                          };
            dtos.AddRange(COLLECT.ToList());
            // Removes the first row for tendId. When no row matches, Find gives null and Remove
            // simply returns false.
            if (!string.IsNullOrEmpty(tendId))
            {
                var dto = dtos.Find(e => e.item_no == tendId);
                dtos.Remove(dto);
            }
            return dtos;
        }

        /// <summary>
        /// An empty query matches every item of the card; otherwise item_no must contain it. This
        /// method skips the unapproved-sheet check and leaves real_qty, num1 and the dates unset.
        /// </summary>
        public List<CCDetailDTO> GetCCDTOBySelectedTend(string card_id, string query, out string msg)
        {
            var dtos = new List<CCDetailDTO>();
            var COLLECT = from f in Repository.t_rm_tend_vip_info.Where(t => t.card_id == card_id && (query == "" || t.item_no.Contains(query)))
                          join p in Repository.t_bd_item_info on f.item_no equals p.item_no
                          select new CCDetailDTO
                          {
                              item_no = f.item_no,
                              item_name = p.item_name,
                              sale_price = p.sale_price,
                              old_amt = ((f.limit_qty - f.real_qty) ?? 0) * p.sale_price,
                              old_qty = (f.limit_qty - f.real_qty) ?? 0
                          };
            dtos.AddRange(COLLECT.ToList());
            msg = string.Empty;
            return dtos;
        }

        /// <summary>
        /// Null or empty arguments throw. Every later failure is reported through err with a null
        /// return.
        /// </summary>
        public override CCMasterDTO ApproveSheet(CCMasterDTO mstDTO, List<CCDetailDTO> detDTOs, string operId, string operName,
            string branchNo,
            string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            try
            {
                //明细
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                // Details are built and validated before the transaction opens, so a validation
                // failure touches no data.
                var dets = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                if (!SheetValidator.ValidateBeforeApprove(master, dets, ref err, focus)) return null;
                //开始审核
                using (var dbtransaction = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // When BeforeApprove or AfterApprove returns false, the method exits
                        // without committing, and disposing the transaction undoes the saved
                        // update.
                        if (!BeforeApprove(master, dets, operId, branchNo, ref err)) return null;
                        //master
                        List<Expression<Func<t_rm_tend_vip_conver_master, object>>> properties = GetMasterApproveProperties();
                        // Only the properties listed by GetMasterApproveProperties are written to
                        // the stored master.
                        Repository.UpdateProperties(master, properties);
                        Repository.Save();
                        if (!AfterApprove(master, dets, operId, branchNo, ref err)) return null;

                        dbtransaction.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        dbtransaction.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        dbtransaction.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
                //审核处理界面
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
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

        /// <summary>
        /// Any failure, including a missing sheet, is rolled back and swallowed. The returned
        /// GetMaster result then shows whatever pay way is actually stored, unchanged if the update
        /// failed.
        /// </summary>
        public CCMasterDTO AlterPayWay(string sheetNo, string payWay)
        {
            using (var dbtransaction = Repository.Database.BeginTransaction())
            {
                try
                {
                    t_rm_tend_vip_conver_master master = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(p => p.sheet_no == sheetNo);
                    master.pay_way = payWay;
                    Repository.Update(master);
                    Repository.SaveChanges();
                    dbtransaction.Commit();
                }
                catch (OptimisticConcurrencyException)
                {
                    dbtransaction.Rollback();
                }
                catch (Exception)
                {
                    dbtransaction.Rollback();
                }
            }
            return GetMaster(sheetNo);
        }
    }
}
