/*
 * Manages member-card sheets stored as a master row in t_rm_tend_vip_conver_master with detail
 * rows in t_rm_tend_vip_conver_detail. It builds entities from DTOs for create, update and
 * approve, maps them back to DTOs, deletes sheets and counts prints. ApproveSheet is the main
 * path: it turns the DTOs into an approved master and details, then validates them. Within one
 * database transaction it writes a payment flow row, deducts a stored-value card balance when
 * pay_way is "sav", marks the master approved and runs pr_vip_tend_info_approve.
 * GetCFDTOBySelectedCardId prepares the starting rows for a new sheet by merging the member's
 * existing item balances with the items configured for the card type.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// A sheet is one master row plus detail rows sharing its sheet_no; approve_flag is NotApproved
    /// after create and update and Approved after CreateApproveMaster.
    /// </summary>
    public class CFAppService : BaseSheetAppService<CFMasterDTO, CFDetailDTO, CFOrderDTO, t_rm_tend_vip_conver_master, t_rm_tend_vip_conver_detail>
    {
        /// <summary>
        /// The CFValidator instance is handed to the base constructor; no other state is set here.
        /// </summary>
        public CFAppService()
            : base(new CFValidator())
        {

        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="sheetNo">单号</param>
        public void SetPrintNumber(string sheetNo)
        {
            // sheet_no is matched exactly, without trimming, so the caller must pass the number as
            // stored.
            var master = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null print_num counts as zero: the first print stores 1, and a sheet printed twice
            // before stores 3.
            master.print_num = (master.print_num ?? 0) + 1;
            this.Repository.SaveChanges();
        }

        #region 实现基类的抽象方法

        /// <summary>
        /// Returns a blank DTO; none of the master's fields are copied.
        /// </summary>
        protected override CFMasterDTO GetMasterDTO(t_rm_tend_vip_conver_master master)
        {
            return new CFMasterDTO();
        }

        protected override List<CFDetailDTO> GetDetailDTO(IQueryable<t_rm_tend_vip_conver_detail> details)
        {
            // The query is composed on the given IQueryable and runs as one database query; the
            // inner join drops any detail whose item_no has no row in t_bd_item_info.
            var data = from p in details
                       join i in Repository.t_bd_item_info
                       on p.item_no equals i.item_no
                       select new CFDetailDTO
                         {
                             // real_qty is exposed as num2 while num1 passes through unchanged;
                             // CreateDetail maps them back the same way, so the two methods must
                             // change together.
                             flow_id = p.flow_id,
                             row_id = p.row_id,
                             item_no = p.item_no,
                             item_name = i.item_name,
                             num2 = p.real_qty,//实充积分
                             num1 = p.num1,
                             sale_price = p.sale_price,
                             comments = p.comments,
                             old_qty = p.old_qty,
                             old_amt = p.old_amt,
                             sheet_no = p.sheet_no,
                             begin_date = p.begin_date,
                             end_date = p.end_date
                         };
            // Sorting runs in memory after ToList, then Distinct keeps the first of each group the
            // CFDetailsDTOComparer treats as equal, so among equal rows the one with the lowest
            // row_id survives.
            var d = data.ToList().OrderBy(p => p.row_id).Distinct(new CFDetailsDTOComparer()).ToList();
            return d;
        }

        /// <summary>
        /// Returns exactly one footer row, labelled 合计 in item_no, whatever the input.
        /// </summary>
        public override List<CFDetailDTO> GetFooterDTO(List<CFDetailDTO> details)
        {
            List<CFDetailDTO> data = new List<CFDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal num1 = 0;
                foreach (var d in details)
                {
                    // Null num1 values count as zero: rows with 2.5, null and 3 give a footer num1
                    // of 5.5.
                    num1 += d.num1.GetValueOrDefault(0);
                }
                CFDetailDTO foot = new CFDetailDTO();
                foot.item_no = "合计";
                foot.num1 = num1;
                data.Add(foot);
            }

            // The list is still empty only when details was null or empty, giving a label-only
            // footer whose num1 stays unset.
            if (data.Count == 0)
            {
                CFDetailDTO foot = new CFDetailDTO();
                foot.item_no = "合计";
                data.Add(foot);
            }
            return data;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The trimmed number is used both for the exact master match and against trimmed
            // detail sheet_no values.
            sheetNo = sheetNo.Trim();
            Repository.t_rm_tend_vip_conver_master.Remove(Repository.t_rm_tend_vip_conver_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // ToList loads every detail row before filtering, so the Trim comparison runs in
            // memory and also matches stored numbers that carry surrounding spaces.
            var details = Repository.t_rm_tend_vip_conver_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_tend_vip_conver_detail.RemoveRange(details);
            // Master and detail removals go out in one SaveChanges; true means at least one row
            // was affected.
            return this.Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// Builds an unsaved master for a new sheet, or returns null for a null DTO.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateNewMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_rm_tend_vip_conver_master();
            master.branch_no = branchNo;
            master.comments = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            // card_no is looked up from t_rm_vip_info by card_id and stays unset when no member
            // matches.
            var vip = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id);
            if (vip != null)
            {
                master.card_no = vip.card_no;
            }
            master.sheet_amt = dto.sheet_amt;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";
            master.card_id = dto.card_id;
            master.time_stamp = dto.time_stamp;
            var sheetSrv = new SheetNoService();
            // The sheet number is assigned here from SheetNoService with "CF" and the branch, not
            // taken from the DTO.
            master.sheet_no = sheetSrv.GetSheetNo("CF",branchNo);
            master.trans_no = "CF";
            master.sale_man_id = dto.sale_id;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            return master;
        }

        /// <summary>
        /// Copies the generated sheet_no and saved values back onto the caller's DTO; oper_name
        /// comes from the operName argument, not from a lookup.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CFMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// Unlike the create variant, the operator name is read from t_sys_operator using the
        /// master's oper_id.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(CFMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            var oper = new t_sys_operator();
            var operData = Repository.t_sys_operator.Where(a => a.oper_id == master.oper_id);
            // When no operator row matches, oper stays a blank t_sys_operator, so oper_name takes
            // that object's default value.
            if (operData.Any())
            {
                oper = operData.First();
            }

            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = oper.oper_name;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num =  master.print_num;
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// Rebuilds the master for an update: sheet_no and oper_id come from the DTO rather than a
        /// new number or the current operator, and approve_flag is reset to NotApproved.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateUpdateMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_rm_tend_vip_conver_master();
            master.branch_no = branchNo;
            master.comments = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            // The member lookup is dereferenced directly, so the DTO's card_id must match a
            // t_rm_vip_info row here.
            master.card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id).card_no;
            master.sheet_amt = dto.sheet_amt;
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.com_flag = "0";
            master.card_id = dto.card_id;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = dto.sheet_no;
            master.trans_no = "CF";
            master.sale_man_id = dto.sale_id;
            master.pay_way = dto.pay_way;
            master.branch_flag = branchNo;
            return master;
        }

        /// <summary>
        /// Maps one DTO row to a detail entity under the given sheet number, the inverse of
        /// GetDetailDTO: num2 is stored as real_qty, and item_name, which only comes from the item
        /// join, is not stored.
        /// </summary>
        protected override t_rm_tend_vip_conver_detail CreateDetail(string sheetNo, CFDetailDTO dto)
        {
            var detail = new t_rm_tend_vip_conver_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                old_qty = dto.old_qty,
                old_amt = dto.old_amt,
                num1 = dto.num1,
                real_qty = dto.num2,
                sale_price = dto.sale_price,
                comments = dto.comments,
                begin_date = dto.begin_date,
                end_date = dto.end_date
            };
            return detail;
        }

        /// <summary>
        /// Builds the approved master: the approving operator goes into confirm_man, work_date gets
        /// the current time, and the original oper_id and oper_date are carried over from the DTO.
        /// </summary>
        protected override t_rm_tend_vip_conver_master CreateApproveMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_rm_tend_vip_conver_master();
            master.sheet_no = dto.sheet_no;
            master.card_id = dto.card_id;
            // As in CreateUpdateMaster, the card_id must exist in t_rm_vip_info.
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

            return master;
        }

        /// <summary>
        /// Fills in only the approval fields; the approver's name comes from operName and
        /// isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(CFMasterDTO mstDTO, t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion
        #region CF

        /// <summary>
        /// Returns the rows a new sheet for this card starts from, or an empty list with msg set
        /// when the card already has a sheet with approve_flag "0".
        /// </summary>
        public List<CFDetailDTO> GetCFDTOBySelectedCardId(string card_id, string branch_no, out string msg)
        {
            msg = string.Empty;
            var s = Repository.t_rm_tend_vip_conver_master.Where(x => x.card_id == card_id && x.approve_flag == "0").Select(p => p);
            if (s.Any())
            {
                // Only the first blocking sheet's number is reported in msg.
                var sheetNo = s.First().sheet_no.Trim();
                msg = "会员[" + card_id.Trim() + "]存在单号为[" + sheetNo.Trim() + "]的未审核单据，请先审核此单据！";
                return new List<CFDetailDTO>();
            }

            List<CFDetailDTO> data = new List<CFDetailDTO>();

            // First source: the member's existing item balances, joined to item names and to the
            // price row for branch_no; the inner join leaves out items with no price row for that
            // branch.
            var vipItemData = from f in Repository.t_rm_tend_vip_info.Where(t=>t.card_id==card_id)
                              join p in Repository.t_bd_item_info on f.item_no equals p.item_no
                              join c in Repository.t_pc_branch_price on new { item_no = f.item_no, branch_no = branch_no } equals new { item_no = c.item_no, branch_no = c.branch_no }
                              select new CFDetailDTO
                              {
                                  // In old_qty and old_amt the ?? applies to the whole difference,
                                  // so a null limit_qty or real_qty gives 0. With limit_qty 10,
                                  // real_qty 4 and sale_price 5, old_qty is 6 and old_amt 30.
                                  item_no = f.item_no,
                                  item_name = p.item_name,
                                  old_amt = (f.limit_qty - f.real_qty ?? 0) * f.sale_price,
                                  sale_price = f.sale_price,
                                  old_qty = f.limit_qty - f.real_qty ?? 0,
                                  num2 = 0,
                                  num1 = 0,
                                  begin_date = f.begin_date,
                                  end_date = f.end_date
                              };
            data.AddRange(vipItemData.ToList());
            // Computed once outside the query, so every rule row gets the same end date two years
            // from now.
            DateTime afterTwoYearsDateTime = System.DateTime.Now.AddYears(2);

            // Second source: items configured for the member's card_type, with no branch price
            // join; each starts with zero quantities and amounts and a window from now to two
            // years ahead.
            var vipRuleItemData = from f in Repository.t_rm_vip_info.Where(t => t.card_id == card_id)
                                  join v in Repository.t_rm_tend_vip_item_info on f.card_type equals v.card_type
                                  join p in Repository.t_bd_item_info on v.item_no equals p.item_no
                                  select new CFDetailDTO
                                  {
                                      item_no = v.item_no,
                                      item_name = p.item_name,
                                      sale_price = v.sale_price,
                                      old_amt = 0,
                                      old_qty = 0,
                                      num2 = 0,
                                      num1 = 0,
                                      begin_date = DateTime.Now,
                                      end_date = afterTwoYearsDateTime
                                  };
            var h = vipRuleItemData.ToList();

            // With no existing balances every rule row is taken as is; otherwise a rule row is
            // added only if its item_no is not yet listed, so balances win. Balances for A and B
            // plus rules for B and C give A and B from balances and C from the rule.
            if (data.Count < 1)
            {
                data.AddRange(h);
            }
            else
            {
                foreach (var item in h)
                {
                    var f = data.Find(e => e.item_no == item.item_no);
                    if (f == null) data.Add(item);
                }
            }

            return data;
        }

        /// <summary>
        /// Returns the updated DTO, or null with err set; null or empty arguments throw instead.
        /// </summary>
        public override CFMasterDTO ApproveSheet(CFMasterDTO mstDTO, List<CFDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            // For pay_way "SPY" the stored master's pay_way is used, which requires a saved sheet
            // under mstDTO.sheet_no.
            if (mstDTO.pay_way == "SPY")
            {
                mstDTO.pay_way = Repository.t_rm_tend_vip_conver_master.Where(p => p.sheet_no == mstDTO.sheet_no).FirstOrDefault().pay_way;
            }

            try//开始写数据
            {
                // Master and details are built and validated before any write, so a validation
                // failure leaves the database untouched.
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                if (!SheetValidator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                //数据库事务开始
                var trans = this.Repository.Database.BeginTransaction();
                // The payment row, balance change, master update and procedure call share this
                // transaction, so an exception in any of them rolls all of them back.
                try
                {
                    // One payment flow row per approval, with sale_amount and pay_amount both
                    // equal to sheet_amt and the sheet number kept in voucher_no; its own number
                    // comes from SheetNoService with "PT".
                    var payflow = new t_rm_payflow
                    {
                        flow_no = new SheetNoService().GetSheetNo("PT", branchNo),//流水号
                        flow_id = 1,
                        card_id = master.card_id,
                        card_no = master.card_no,
                        pay_card = master.card_no,
                        sale_amount = master.sheet_amt,
                        branch_no = branchNo,
                        pay_way = master.pay_way,
                        sell_way = "A",
                        coin_no = "RMB",
                        coin_rate = 1,
                        pay_amount = master.sheet_amt,
                        oper_date = master.work_date,
                        sale_man = master.sale_man_id,
                        oper_id = master.confirm_man,
                        memo = "储值卡项目充值",
                        voucher_no = master.sheet_no
                    };
                    this.Repository.Add(payflow);
                    this.Repository.Save();

                    // Only pay_way "sav", compared trimmed and case-insensitively, touches the
                    // card balance; any other pay way goes straight to BeforeApprove.
                    if (master.pay_way.Trim().ToLower().Equals("sav"))
                    {
                        //储值卡，需要更新会员卡的信息：余额、累计消费金额、累计消费笔数
                        var vipData = Repository.t_rm_vip_info.AsNoTracking().Where(x => x.card_id == master.card_id && x.card_no == master.card_no);
                        // The card is read untracked; the write below goes through a separate stub
                        // entity built from these values.
                        var v = vipData.ToList();
                        // Both no match and more than one match for the card_id and card_no pair
                        // end approval with an error.
                        if (v == null || v.Count != 1)
                        {
                            err = "没有找到对应的会员卡！";
                            return null;
                        }

                        var vip = new t_rm_vip_info();
                        // residual_amt is stored encrypted, so it is decrypted to a decimal here
                        // and the new value is encrypted again before it is stored.
                        decimal residualAmt = EVMETOR.ESHOP5.Common.LockOper.AmountDecrypt(v[0].residual_amt);
                        if (master.sheet_amt < 0)
                        {
                            err = "单据金额不能为负数！";
                            return null;
                        }
                        // A balance of 100 with sheet_amt 30 leaves 70; with sheet_amt 120 the
                        // result is -20 and approval stops.
                        var residualAmtAfter = residualAmt - master.sheet_amt;
                        if (residualAmtAfter < 0)
                        {
                            err = "储值卡余额不足！";
                            return null;
                        }
                        var r = EVMETOR.ESHOP5.Common.LockOper.AmountEncrypt(residualAmtAfter.ToString());

                        // The stub carries the key and the new values: consum_amt grows by
                        // sheet_amt, consum_count by one, and use_num drops by one, each taken
                        // from the untracked read.
                        vip.card_id = master.card_id;
                        vip.residual_amt = r;
                        vip.consum_amt = v[0].consum_amt + master.sheet_amt;
                        vip.consum_count = v[0].consum_count + 1;
                        vip.use_num = v[0].use_num - 1;
                        vip.modify_date = master.oper_date;
                        vip.modify_oper = master.oper_id;
                        vip.vip_date = DateTime.Now;
                        // getVipUpdateProperties names the columns passed along with the stub.
                        this.Repository.UpdateProperties(vip, getVipUpdateProperties());//现在更新真正的列
                        this.Repository.Save();
                    }

                    // BeforeApprove runs after the payment and balance writes but inside the same
                    // transaction; a false result returns null.
                    if (!BeforeApprove(master, details, operId, branchNo, ref err)) return null;

                    // The master is written through the approve column list rather than as a whole
                    // row.
                    var masterProperties = GetMasterApproveProperties();//修改的列
                    this.Repository.UpdateProperties(master, masterProperties);
                    this.Repository.Save();

                    // AfterApprove runs once the master is saved as approved, so its procedure
                    // sees the approved sheet in the same transaction.
                    if (!AfterApprove(master, details, operId, branchNo, ref err)) return null;

                    trans.Commit();
                }
                catch (OptimisticConcurrencyException)
                {
                    // An optimistic concurrency conflict means another save changed the sheet;
                    // everything is rolled back and the caller is told to reopen it.
                    trans.Rollback();
                    err = "此单据已被其它用户修改，请重新打开！";
                    return null;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    err = ex.Message;
                    return null;
                }
                finally
                {
                    // Disposal runs on every path out of the inner try, including the returns that
                    // end before Commit.
                    if (trans != null) trans.Dispose();
                }

                //在事务之外获取值返回给前端
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // Catches failures in the steps before the transaction, such as building the
                // master or validating.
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
        /// After approval the member's item counts (t_rm_tend_vip_info) take the sheet in.
        /// </summary>
        protected override bool AfterApprove(t_rm_tend_vip_conver_master master, List<t_rm_tend_vip_conver_detail> details,
            string operId, string branchNo, ref string err)
        {
            // The sheet number goes in as a SQL parameter; a SQL error raises an exception that
            // ApproveSheet catches, rolls back and reports through err, which is why this returns
            // true.
            Repository.Database.ExecuteSqlCommand("EXEC pr_vip_tend_info_approve @sheet_no", new System.Data.SqlClient.SqlParameter("@sheet_no", master.sheet_no));
            return true;
        }

        /// <summary>
        /// 储值卡，需要更新会员表的信息：余额、累计消费金额、累计消费笔数
        /// </summary>
        /// <returns></returns>
        private List<Expression<Func<t_rm_vip_info, object>>> getVipUpdateProperties()
        {
            // Seven columns, each set by the stored-value branch of ApproveSheet; the key card_id
            // is not among them.
            return new List<Expression<Func<t_rm_vip_info, object>>> 
            { 
                e => e.modify_oper, 
                e => e.modify_date,
                e => e.residual_amt,
                e => e.consum_count,
                e => e.consum_amt,
                e => e.use_num,
                e => e.vip_date 
            };
        }
        /// <summary>
        /// Changes only the pay_way of an existing sheet and returns the master as read back by
        /// GetMaster.
        /// </summary>
        public CFMasterDTO AlterPayWay(string sheetNo, string payWay)
        {
            var trans = this.Repository.Database.BeginTransaction();
            try
            {
                // sheetNo must match a stored master exactly.
                t_rm_tend_vip_conver_master master = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(
               p => p.sheet_no == sheetNo);//update the pay_way
                master.pay_way = payWay;
                this.Repository.Update(master);
                this.Repository.SaveChanges();
                trans.Commit();
            }
            catch (OptimisticConcurrencyException)
            {
                // Both kinds of failure roll back without setting an error; the master read at the
                // end shows whether the new pay_way was stored.
                trans.Rollback();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }

            // Runs after the transaction is disposed, on success and failure alike.
            return GetMaster(sheetNo);
        }
        #endregion
    }
}
