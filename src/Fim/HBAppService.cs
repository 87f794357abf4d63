/*
 * Creates, updates, approves, deletes and displays charge sheets whose numbers come from the
 * sheet-number service with the "HB" prefix, stored as a t_fm_charge_master row plus
 * t_fm_charge_detail rows. It does this by overriding hooks of BaseSheetAppService: DTOs become
 * entities, sheet_amt is set to the sum of the detail amounts before each save, and details are
 * shown with a payment name taken from t_bd_payment_info. Approval is allowed only after the
 * stored procedure pr_get_sheet_status reports no blocking status, and a delete also releases any
 * rebate flows that point at the sheet. The branch queries build filtered, left-joined lookups
 * over t_bd_branch_info, and every method works through the shared Repository from the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class HBAppService : BaseSheetAppService<HBMasterDTO, HBDetailDTO, HBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// Makes new sheet numbers for CreateNewMaster; it is created once in the constructor and
        /// reused for every new sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands an HBValidator to the base class; the fields of this class do not depend on it.
        /// </summary>
        public HBAppService() : base(new HBValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Adds one to the sheet's print counter and saves at once, so each call is its own
        /// database write; a stored count of 2 becomes 3.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var m = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null counter is set straight to 1, because lifted nullable arithmetic would turn
            // null + 1 into null and the counter would never start.
            m.print_num = (m.print_num == null ? 1 : m.print_num + 1);
            Repository.SaveChanges();
        }

        /// <summary>
        /// Resets every t_fm_rebate_flow row linked to the deleted sheet through ys_sheet_no back
        /// to status '0' and clears the link, so those flows can be used again; the ?? gives the
        /// parameter an empty string instead of null.
        /// </summary>
        protected override void AfterDelete(string sheetNo, string operId, string branchNo)
        {
            Repository.Database.ExecuteSqlCommand("update t_fm_rebate_flow set flow_status = '0',ys_sheet_no = '' where ys_sheet_no = @sheet_no", new SqlParameter("@sheet_no", sheetNo ?? ""));
        }

        protected override HBMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            var dto = new HBMasterDTO();

            return dto;
        }

        /// <summary>
        /// Builds the display rows by left-joining each detail to t_bd_payment_info on charge_no =
        /// pay_way, which is the LINQ GroupJoin + SelectMany(DefaultIfEmpty) form of a left outer
        /// join; a detail with no matching payment row is still returned, with charge_name null.
        /// </summary>
        protected override List<HBDetailDTO> GetDetailDTO(IQueryable<t_fm_charge_detail> details)
        {
            var ii = details.GroupJoin(Repository.t_bd_payment_info,
                                p => p.charge_no,
                                a => a.pay_way,
                                (p, tempa) => new { p, tempa }).SelectMany(
                                h => h.tempa.DefaultIfEmpty(),
                                (p1, leftOper) => new HBDetailDTO
                                {
                                    flow_id = p1.p.flow_id,
                                    row_id = p1.p.row_id,
                                    sheet_no = p1.p.sheet_no,
                                    sub_amt = p1.p.sub_amt,
                                    charge_no = p1.p.charge_no,
                                    remark = p1.p.remark,
                                    charge_name = leftOper.pay_name

                                });
            // The whole join is one IQueryable and runs in the database only here. If several
            // payment rows share one pay_way, the matching detail appears once per row.
            return ii.ToList();
        }

        /// <summary>
        /// 审核单据
        /// </summary>
        public override HBMasterDTO ApproveSheet(HBMasterDTO mstDTO, List<HBDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // Works from the stored master entity found by sheet number; the DTO is used only for
            // its sheet_no. An empty detail list is passed because BeforeApprove reads only the
            // master.
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
            var details = new List<t_fm_charge_detail>();
            // When the approval status blocks the sheet, err has already been filled in by
            // BeforeApprove and the caller gets null instead of a DTO.
            if (!BeforeApprove(master, details, operId, branchNo, ref err))
            {
                return null;
            }

            // Sets the approver, the time and approve_flag "1" directly on the loaded entity, then
            // saves and returns the DTO that GetMaster builds for the same sheet number.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = "1";

            Repository.SaveChanges();
            return GetMaster(master.sheet_no);
        }

        /// <summary>
        /// Calls pr_get_sheet_status with a two-character sheet id cut from the start of the sheet
        /// number (a number starting "HB" gives "HB") and the full number, then checks each row the
        /// procedure returns. An err of "-1" or an audit_status of "2", "3" or "4" stops approval
        /// with a message. Statuses "0" and "1", or any other value, let the loop go on. An empty
        /// result set returns true.
        /// </summary>
        protected override bool BeforeApprove(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo, ref string err)
        {
            // The parameter lengths, 2 and 20 characters, set the sizes sent to the procedure.
            SqlParameter[] sqlParam = { new SqlParameter("@sheet_id", SqlDbType.VarChar, 2), new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) };

            sqlParam[0].Value = master.sheet_no.Substring(0, 2);
            sqlParam[1].Value = master.sheet_no;
            var tabResult = Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", sqlParam).ToList();
            string err_flag = "";
            string approve_flag = "";
            string audit_status = "";
            // The method returns at the first blocking row, so rows after it are never looked at.
            foreach (var res in tabResult)
            {
                err_flag = res.err.ToString();
                approve_flag = res.approve_flag.ToString();
                audit_status = res.audit_status.ToString();
                if (err_flag == "-1")
                {
                    err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                    return false;
                }
                else
                {
                    if (audit_status == "0") { } //不需要审批，继续执行后面的判断
                    else if (audit_status == "1") { continue; }
                    else if (audit_status == "2")
                    {
                        err = "审批不通过，不能进行审核！";
                        return false;
                    }
                    else if (audit_status == "3")
                    {
                        err = "审批还没完成，不能进行审核！";
                        return false;
                    }
                    else if (audit_status == "4")
                    {
                        err = "审批还没完成，不能进行审核！";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns exactly one total row, labelled in charge_no. Its sub_amt is the sum of
        /// all detail amounts, with null counted as 0: amounts 10, null and 5.5 give 15.5.
        /// </summary>
        public override List<HBDetailDTO> GetFooterDTO(List<HBDetailDTO> details)
        {
            var footers = new List<HBDetailDTO>();
            //加一个统计行
            if (details != null && details.Count > 0)
            {
                decimal amt = 0;
                foreach (var d in details)
                {
                    amt += (d.sub_amt ?? 0);
                }
                var dto = new HBDetailDTO { charge_no = "合计", sub_amt = amt };
                footers.Add(dto);
            }
            // Reached only when details is null or empty; the footer row then keeps the label but
            // leaves sub_amt unset, instead of showing 0.
            if (footers.Count == 0)
            {
                var dto = new HBDetailDTO { charge_no = "合计" };
                footers.Add(dto);
            }
            return footers;
        }

        /// <summary>
        /// Trims the sheet number, fails with a message if no master exists, then removes the
        /// master and its details in a single SaveChanges.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            var m = Repository.t_fm_charge_master.Remove(master);
            // ToList loads every detail row before filtering, and Where compares trimmed sheet
            // numbers in memory, so stored numbers padded with spaces still match.
            var ds = Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_charge_detail.RemoveRange(ds);

            // SaveChanges returns the number of rows it affected; only a positive count runs
            // AfterDelete, which sends its rebate reset as a separate command after this save.
            int i = Repository.SaveChanges();
            if (i > 0)
            {
                AfterDelete(sheetNo, operId, branchNo);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// After the base hook has run, sets the master total to the sum of the detail amounts:
        /// amounts 100, null and 20 store 120, and an empty list stores 0.
        /// </summary>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            // The sum starts at 0 rather than null, and each addend uses ?? 0, so the total can
            // never become null.
            decimal? sum = 0;
            foreach (var d in details)
            {
                sum += (d.sub_amt ?? 0);
            }

            master.sheet_amt = sum;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds a new unapproved master: the branch
        /// fields come from the branchNo argument, while the creator and creation date come from
        /// the DTO's oper_id and oper_date, not from the operId argument. sheet_amt is left unset
        /// here; BeforeNewSave fills it from the details.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_charge_master();

            master.branch_no = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;//合作客商编号
            master.inout_flag = dto.inout_flag;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.pay_date = dto.pay_date;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;

            // Each call asks the service for a fresh number, so building a master uses up one
            // number even if the save fails later.
            master.sheet_no = _sheetNoSrv.GetSheetNo("HB", branchNo);
            master.trans_no = "HB";
            master.branch_flag = branchNo;
            master.create_date = dto.oper_date;
            master.create_branch = branchNo;
            master.create_operid = dto.oper_id;

            return master;
        }

        /// <summary>
        /// Sends the generated sheet number and the computed total back to the caller. The operator
        /// fields come from the arguments, not from the entity.
        /// </summary>
        protected override void DealNewReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;
        }

        /// <summary>
        /// Does the same as the new-sheet version but leaves sup_no out, so after an update the DTO
        /// keeps the supplier number the caller sent.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a detached master keyed by the DTO's sheet_no. Of the fields set here,
        /// GetMasterUpdateProperties lists all but sheet_no, inout_flag, time_stamp and
        /// approve_flag; sheet_amt is listed there but is filled in by BeforeUpdateSave.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_fm_charge_master();
            
            master.sheet_no = dto.sheet_no;
            master.branch_no = branchNo;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        /// <summary>
        /// Takes the sheet number from the argument, not from the DTO, so each detail follows its
        /// master's number, including a newly generated one. charge_name is display-only and is not
        /// stored.
        /// </summary>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, HBDetailDTO dto)
        {
            return new t_fm_charge_detail
                {
                    flow_id = dto.flow_id, 
                     row_id = dto.row_id, 
                    sheet_no = sheetNo,
                    sub_amt = dto.sub_amt, 
                    charge_no = dto.charge_no, 
                    remark = dto.remark
                };
        }

        /// <summary>
        /// Lists only sub_amt and remark as detail columns to update; charge_no and row_id are not
        /// in the list.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_charge_detail, object>>>()
                {
                    e => e.sub_amt,
                     e => e.remark

                };
        }

        /// <summary>
        /// Master columns to update; sheet_amt is included so the total recalculated in
        /// BeforeUpdateSave is part of the update.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            var list = new List<Expression<Func<t_fm_charge_master, object>>>();

            list.Add(e => e.branch_no);
            list.Add(e => e.branch_flag);
            list.Add(e => e.memo);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.pay_date);
            list.Add(e => e.oper_id);
            list.Add(e => e.oper_date);

            return list;
        }

        /// <summary>
        /// Totals the full detail list, not just the added or updated rows, so deleted lines are
        /// left out only if they are no longer in details; lines of 30 and 45 give sheet_amt 75.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, 
            List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails,
            string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            decimal? sum = 0;
            foreach (var d in details)
            {
                sum += (d.sub_amt ?? 0);
            }
            master.sheet_amt = sum;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds a master marked Approved and stamped
        /// with operId and the current time; ApproveSheet in this class stamps the loaded entity
        /// itself instead of using this method.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_fm_charge_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// Marks the returned DTO as approved and fills in the confirmer's id and name from the
        /// arguments rather than from the entity.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Builds one IQueryable over open branches (IsClose not "1") and narrows it step by step:
        /// text search, class prefix, then either area scope or login-branch scope, then trade-type
        /// include and exclude lists. It left-joins each branch to its apply branch, counts the
        /// rows and pages them. query and clsNo must be non-null because both are trimmed.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes,
            string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // total starts at 1 and is set to the matching row count before paging.
            total = 1;
            IQueryable<t_bd_branch_info> branchIQ = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Contains becomes a LIKE search on both the branch number and the branch name.
                branchIQ = branchIQ.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            //品类过滤
            if (!string.IsNullOrEmpty(clsNo.Trim()))
            {
                // This is a prefix match: clsNo "01" keeps classes "01" and "0102".
                branchIQ = branchIQ.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose first areaNo.Length class characters equal areaNo, which is
                // again a prefix match: areaNo "03" matches "0301".
                branchIQ = branchIQ.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Loads into memory the numbers of all trade_type "1" branches, and Contains turns
                // that list into an IN test on the first four characters of branch_no.
                // chainStoreType "0" keeps branches whose header is "0000" or whose prefix is such
                // a branch; "1" keeps header-"0000" branches that are neither trade_type "1" nor
                // under one; any other value adds no filter.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "0":
                        branchIQ = branchIQ.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "1":
                        branchIQ = branchIQ.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //登录机构如果不是总部，则只能查本销售公司及其下属的门店
                if (loginBranchNo.Trim() != "0000")
                {
                    //加盟店/特许店 只能查看到本身的 加盟链接
                    if (loginTradeType == "1")
                    {
                        // A login of trade type "1" sees only branches whose branch_header is its
                        // own number.
                        branchIQ = branchIQ.Where(e => e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        // Other non-"0000" logins see branches whose first four characters match:
                        // login "0102" sees "0102" and "010201".
                        branchIQ = branchIQ.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else if (currentOperId != "1001")
                {
                    var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "0":
                            branchIQ = branchIQ.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "1":
                            branchIQ = branchIQ.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
            }

            // A pipe-separated include list: "1|3" keeps only trade types 1 and 3.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                branchIQ = branchIQ.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Keeps rows whose trimmed number matches a branch whose trade type is not in the
                // pipe-separated exclude list, so "6|8" drops trade types 6 and 8.
                branchIQ = from q1 in branchIQ
                           join r in Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type))
                           on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }

            // Candidate apply branches are rows with a non-empty number; a branch with no match
            // still appears, with null apply fields.
            var res = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            var order = from t in branchIQ
                        join b in res on t.apply_branch_no equals b.branch_no into left1
                        from l1 in left1.DefaultIfEmpty()
                        select new BranchDTO
                        {
                            id = t.branch_no,
                            name = t.branch_name,
                            man = t.branch_man,
                            tel = t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        };
            // Counted before paging, so total is the full number of matches, not the size of the
            // page.
            total = order.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex starts at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // OrderBy by id gives Skip a fixed order; without paging the rows come back
                // unordered.
                order = order.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return order.ToList();
        }

        /// <summary>
        /// Works like QueryBranches but requires the branch number to contain id, matches the area
        /// class exactly, and has no paging or total. id must be non-null, and an id that is empty
        /// after trimming returns null rather than an empty list.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo,
            bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;

            IQueryable<t_bd_branch_info> branchIQ = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Exact equality here, where QueryBranches matches on a prefix: areaNo "03" does
                // not match class "0301".
                branchIQ = branchIQ.Where(e => e.branch_clsno == areaNo.Trim());

                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "0":
                        branchIQ = branchIQ.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "1":
                        branchIQ = branchIQ.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //登录机构如果不是总部，则只能查本销售公司及其下属的门店
                if (branchNo.Trim() != "0000")
                {
                    //加盟店/特许店 只能查看到本身的 加盟链接
                    if (loginTradeType == "1")
                    {
                        // Same login scope as QueryBranches, but it uses the branchNo argument as
                        // the login branch.
                        branchIQ = branchIQ.Where(e => e.branch_header == branchNo.Trim());
                    }
                    else
                    {
                        branchIQ = branchIQ.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else if (currentOperId != "1001")
                {
                    var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "0":
                            branchIQ = branchIQ.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "1":
                            branchIQ = branchIQ.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                branchIQ = branchIQ.Where(s => arr.Contains(s.trade_type));
            }

            // Drops any branch whose trade type is in the pipe-separated exclude list.
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                branchIQ = branchIQ.Where(s => !arr.Contains(s.trade_type));
            }

            // The "5" test is a substring test, so both "5|1" and "15" trigger it. The self-join
            // then removes trade types "8" and "6" and orders the rows by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                var merge = from b in branchIQ
                            join b1 in Repository.t_bd_branch_info on b.branch_no equals b1.branch_no
                            where b1.trade_type != "8" && b1.trade_type != "6"
                            orderby b.branch_no
                            select b;

                branchIQ = merge;
            }
            var res = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // Same apply-branch left join as QueryBranches; a branch with no apply branch has null
            // apply fields.
            var order = from p in branchIQ
                        join b in res on p.apply_branch_no equals b.branch_no into left1
                        from l1 in left1.DefaultIfEmpty()
                        select new BranchDTO
                        {
                            id = p.branch_no,
                            name = p.branch_name,
                            man = p.branch_man,
                            tel = p.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        };
            return order.ToList();
        }

        /// <summary>
        /// Looks up payment rows with pay_flag "4" whose pay_way contains the trimmed charge_no
        /// ("01" also matches "101"), or all such rows when charge_no is blank, and returns the
        /// first pay_name. There is no ordering, so "first" follows the database order, and
        /// indexing an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public string QueryYSName(string charge_no)
        {
            var merge = from b in this.Repository.t_bd_payment_info
                        where b.pay_flag == "4"
                        select b;
            if (!string.IsNullOrEmpty(charge_no.Trim()) && !string.IsNullOrWhiteSpace(charge_no.Trim()))
            {
                merge = merge.Where(e => e.pay_way.Contains(charge_no.Trim()));
            }
            var all = merge.Select(t=>t.pay_name);
            return all.ToList()[0].ToString() ;
        }
    }
}
