/*
 * Serves charge sheets kept as a t_fm_charge_master row with t_fm_charge_detail rows, plugging
 * into the BaseSheetAppService pipeline through overrides. The Create* methods map DTOs onto new
 * entities, the Before*Save hooks recompute sheet_amt from the detail lines, the property lists
 * name the columns the base class handles for update or approval, and the Deal*Return methods copy
 * saved values back into the caller's DTO. Other public methods work directly on the shared
 * Repository: the print counter, deletion of a sheet with its lines, detail lookup with payment
 * names, approval by raw SQL inside a transaction, and footer total rows for grids.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FGAppSerivce : BaseSheetAppService<FGMasterDTO, FGDetailDTO, FGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// Sheet number generator, created once per service instance in the constructor and used by
        /// CreateNewMaster for every new sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The FGValidator instance is handed to the base class, which owns validation for the save
        /// flows.
        /// </summary>
        public FGAppSerivce()
            : base(new FGValidator())
        {
            this._sheetNoSrv = new SheetNoService();
        }

        public void SetPrintNumber(string sheetNo)
        {
            // Looks up the master by exact sheet_no, with no trimming, unlike DeleteSheet.
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null counter counts as 0, so the first print stores 1 and a stored 3 becomes 4.
            // The change is saved at once, apart from any other pending work.
            master.print_num = (master.print_num == null ? 0 : master.print_num.Value) + 1;
            Repository.SaveChanges();
         
        }

        /// <summary>
        /// Fixed to true for this sheet type; the base class decides what the flag affects.
        /// </summary>
        public override bool SheetPrtHideDetail
        {
            get
            {
                return true;
            }
        }

        protected override FGMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new FGMasterDTO();
        }

        /// <summary>
        /// Columns the base class gets for an approval; they match the three fields that
        /// CreateApproveMaster sets beyond the keys.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_charge_master, object>>>
            {
                e => e.approve_flag ,
                e => e.confirm_man ,
                e => e.work_date
            };
        }

        /// <summary>
        /// Builds the single footer row: charge_no holds the label and sub_amt holds the sum, with
        /// null amounts counted as 0. For lines of 10, null and 5.5 the footer shows 15.5.
        /// </summary>
        public override List<FGDetailDTO> GetFooterDTO(List<FGDetailDTO> details)
        {
            List<FGDetailDTO> lst = new List<FGDetailDTO>();

            if (null != details && details.Count > 0)
            {
                decimal total = 0;
                foreach (FGDetailDTO item in details)
                {
                    total = total + item.sub_amt.GetValueOrDefault(0);
                }
                FGDetailDTO total_dto = new FGDetailDTO();
                total_dto.charge_no = "合计";
                total_dto.sub_amt = total;
                lst.Add(total_dto);
            }

            // Reached only when details is null or empty; the footer then carries the label with a
            // null sub_amt, so the grid always gets exactly one row.
            if (lst.Count == 0)
            {
                FGDetailDTO total_dto = new FGDetailDTO();
                total_dto.charge_no = "合计";
                lst.Add(total_dto);
            }

            return lst;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The trimmed number is used both for the master lookup and for matching detail rows.
            sheetNo = sheetNo.Trim();
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            this.Repository.t_fm_charge_master.Remove(master);
            // Details are compared after trimming the stored sheet_no, so rows whose key has
            // trailing spaces are still removed with their master.
            var details = Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_fm_charge_detail.RemoveRange(details);
            // Master and lines are removed in one SaveChanges call. The result is true when at
            // least one row was affected.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            // The base hook runs first; sheet_amt is then overwritten with the sum of detail
            // sub_amt. An empty list yields 0, not null, because the running total starts at 0 and
            // each addition is non-null.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? totalAmt = 0;
            foreach (var detail in details)
            {
                totalAmt += detail.sub_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = totalAmt;

        }

        /// <summary>
        /// A null DTO yields a null master. Otherwise the entity starts not approved, with
        /// is_internal and com_flag at "0", and a sheet number drawn from _sheetNoSrv for the
        /// operator's branch. The create_* fields copy the operator date and id.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            t_fm_charge_master master = new t_fm_charge_master
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                pay_date = dto.pay_date,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("FG", branchNo),
                trans_no = "FG",
                branch_flag = branchNo,
                create_date = dto.oper_date,
                create_branch = branchNo,
                create_operid = dto.oper_id
            };
            return master;
        }

        /// <summary>
        /// Copies the generated sheet_no and the recomputed sheet_amt back, so the caller sees the
        /// values actually stored rather than what it sent.
        /// </summary>
        protected override void DealNewReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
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
        /// Same as the new-sheet copy except that sup_no is left as the caller sent it.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        #region Update

        /// <summary>
        /// approve_flag is reset to NotApproved, and GetMasterUpdateProperties lists that column,
        /// so saving an edit leaves the sheet unapproved.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_fm_charge_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_date = dto.pay_date,
                inout_flag = dto.inout_flag,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
            return master;
        }

        /// <summary>
        /// flow_id and row_id come from the DTO and identify the line; the base class compares them
        /// to sort lines into added, deleted and updated.
        /// </summary>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, FGDetailDTO dto)
        {
            var detail = new t_fm_charge_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark = dto.remark
            };
            return detail;
        }
        /// <summary>
        /// For an existing line only the amount and remark are listed, so a changed charge_no on an
        /// existing line is not among the updated columns.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_charge_detail, object>>>
            {
                e=>e.sub_amt ,
                e=>e.remark
            };
        }
        /// <summary>
        /// Columns listed for a master update. trans_no, create_*, print_num, confirm_man and
        /// work_date are absent, so their stored values stay as they were.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_fm_charge_master, object>>> properties = new List<Expression<Func<t_fm_charge_master, object>>>();
            properties.Add(
                e => e.branch_no
                );
            properties.Add(
            e => e.branch_flag
            );
            properties.Add(
            e => e.memo
            );
            properties.Add(
            e => e.sheet_amt
            );
            properties.Add(
            e => e.supcust_no
            );
            properties.Add(
            e => e.pay_date
            );
            properties.Add(
            e => e.oper_id
            );
            properties.Add(
            e => e.oper_date
            );
            properties.Add(
            e => e.approve_flag
            );
            return properties;
        }
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            // Runs the base hook, then recomputes the total over the full detail list passed in,
            // not only the added or updated lines.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? totalAmt = 0;
            foreach (var detail in details)
            {
                totalAmt += detail.sub_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = totalAmt;
        }
        #endregion

        #region Approve

        /// <summary>
        /// Marks the sheet approved with the caller as confirm_man and the server's local current
        /// time as work_date. A null DTO returns null.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            t_fm_charge_master master = new t_fm_charge_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,// approve operid
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }

        protected override void DealApproveReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        #region order
        public List<FGDetailDTO> GetDetailBySheetNo(string sheetNo)
        {
            // Left join of each line to payment info on charge_no = pay_way. When there is no
            // match, charge_name falls back to charge_no. If several payment rows share a pay_way,
            // the line appears once per match.
            IQueryable<FGDetailDTO> list = (from c in this.Repository.t_fm_charge_detail
                                            .Where(e => e.sheet_no == sheetNo)
                                            join pt in this.Repository.t_bd_payment_info on c.charge_no equals pt.pay_way into g
                                            from payemnt in g.DefaultIfEmpty()
                                            select new FGDetailDTO()
                                            {
                                                sheet_no = c.sheet_no,
                                                charge_no = c.charge_no,
                                                sub_amt = c.sub_amt,
                                                remark = c.remark,
                                                charge_name = payemnt == null ? c.charge_no : payemnt.pay_name
                                            });

            return list.ToList();
        }

        /// <summary>
        /// Every outcome is reported through the return value and err; exceptions do not escape.
        /// The outer catch covers failures to open or dispose the transaction.
        /// </summary>
        public bool ApproveSheets(string sheetNo, string CurrentOperId, string CurrentBranchNo, ref string err)
        {
            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        StringBuilder sbSql = new StringBuilder();
                        // Sets the approval fields straight in the database with parameterised
                        // SQL, using the database server's clock rather than DateTime.Now.
                        sbSql.Append("update t_fm_charge_master ");
                        sbSql.Append("set approve_flag='1',work_date=getdate(),confirm_man=@oper_id ");
                        sbSql.Append("where sheet_no = @sheet_no ");
                        SqlParameter[] parms = new SqlParameter[]
                              {
                                  new SqlParameter("@sheet_no",sheetNo) ,   
                                  new SqlParameter("@oper_id",CurrentOperId) 
                              };
                        this.Repository.Database.ExecuteSqlCommand(sbSql.ToString(), parms);

                        // The pay-date check runs after the update inside the same transaction, so
                        // a rejected sheet is rolled back. If no master exists, reading pay_date
                        // throws and the general catch rolls back with the exception text.
                        var master = this.Repository.t_fm_charge_master.Where(t => t.sheet_no == sheetNo).FirstOrDefault();
                        // The right side is today at midnight, so any pay_date on an earlier day
                        // fails while any time today passes. A null pay_date makes the comparison
                        // false, so the sheet is approved.
                        if (master.pay_date < Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd")))
                        {
                            trans.Rollback();
                            err = string.Format("单据[{0}]付款日期不能早于当天,批量审核终止!", master.sheet_no);
                            return false;

                        }

                        trans.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        trans.Rollback();
                        // Concurrency conflicts are mapped to a message asking the user to reopen
                        // the sheet.
                        err = "此单据已被其它用户修改，请重新打开！";
                        return false;
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        err = e.Message;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Same footer pattern as GetFooterDTO, but over order rows: the label goes in sheet_no and
        /// sheet_amt holds the sum, with nulls counted as 0. Null or empty input yields one
        /// labelled row with a null amount.
        /// </summary>
        public List<FGOrderDTO> GetOrderFooterDTO(List<FGOrderDTO> orders)
        {
            List<FGOrderDTO> lst = new List<FGOrderDTO>();

            if (null != orders && orders.Count > 0)
            {
                decimal total = 0;
                foreach (FGOrderDTO item in orders)
                {
                    total = total + item.sheet_amt.GetValueOrDefault(0);
                }
                FGOrderDTO total_dto = new FGOrderDTO();
                total_dto.sheet_no = "合计";
                total_dto.sheet_amt = total;
                lst.Add(total_dto);
            }

            if (lst.Count == 0)
            {
                FGOrderDTO total_dto = new FGOrderDTO();
                total_dto.sheet_no = "合计";
                lst.Add(total_dto);
            }

            return lst;
        }

        #endregion
    }
}
