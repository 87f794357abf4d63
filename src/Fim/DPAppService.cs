/*
 * Handles DP sheets for a supplier (sup_no) on top of BaseSheetAppService. It lists sheets with
 * readable branch names, builds master and detail entities for the new, update and approve paths,
 * and fills each returned master DTO. Saving sets each detail's coin_no to the master's pay_way
 * and the master's sheet_amt to the detail total before anything is written. An update replaces a
 * sheet's stored detail rows and then writes only the master columns listed in
 * GetMasterUpdateProperties. ReSetDPDTOBySheetNo proposes the supplier's open flow entries that
 * are not yet on the sheet, and the export and raw-SQL helpers work from a sheet's details or from
 * purchase documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Common;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.IO;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// The sheet service for trans_no DP; the protected overrides are the hooks BaseSheetAppService
    /// offers for these master and detail entity types.
    /// </summary>
    public class DPAppService : BaseSheetAppService<DPMasterDTO, DPDetailDTO, DPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Supplies the sheet number given to each new master in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// Hands a new DPValidator to the base constructor and creates the service objects this
        /// class uses.
        /// </summary>
        public DPAppService()
            : base(new DPValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 获取单据列表，用于资金查询
        /// </summary>
        /// <param name="wheres"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<DPOrderDTO> GetOrders(List<Expression<Func<t_fm_recpay_gx_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<DPOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // pageIndex may be null or any value from 0 up, and pageSize may be null or any
            // positive value; anything else throws before a query runs.
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<DPOrderDTO> dtoList = new List<DPOrderDTO>();
            // The repository filters by wheres, sorts on oper_date and pages by pageIndex and
            // pageSize, reporting the row count through total.
            var query = Repository.Query<t_fm_recpay_gx_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
           
            IQueryable<DPOrderDTO> dtoQuery = GetOrderDTO(query);
            // When orderBy is given, the DTO query is re-sorted on top of that, ascending or
            // descending according to asc.
            if (orderBy != null)
            {
                if (asc)
                {
                    dtoQuery = dtoQuery.OrderBy(orderBy);
                }
                else
                {
                    dtoQuery = dtoQuery.OrderByDescending(orderBy);
                }
            }

            // The query runs here; the branch table is then read once so the name lookups below
            // happen in memory.
            List<DPOrderDTO> orderList = dtoQuery.ToList();
            List<t_bd_branch_info> branchList = this.Repository.t_bd_branch_info.ToList();
            foreach (DPOrderDTO order in orderList)
            {
                // Orders whose branch_no is ALL are left unchanged by the loop.
                if (order.branch_no != "ALL")
                {
                    // Codes are matched exactly here, unlike the prefix match in the return-DTO
                    // methods: "0001,0002" with branches A and B gives "A,B", and unknown codes
                    // are skipped without leaving an empty slot.
                    string[] branch_noList = order.branch_no.Split(',');
                    string branch_name = "";
                    foreach (string branch_no in branch_noList)
                    {
                        if (branchList.Find(t => t.branch_no == branch_no) != null)
                        {
                            branch_name = branch_name + branchList.Find(t => t.branch_no == branch_no).branch_name + ",";
                        }
                    }

                    // Removes the comma left after the last name; when no code matched,
                    // branch_name becomes an empty string.
                    branch_name = branch_name.TrimEnd(',');

                    order.branch_name = branch_name;
                }
            }

            if (orderList != null && orderList.Count > 0)
            {
                dtoList.AddRange(orderList);
            }
            return dtoList;
        }

        #region 获取单据主单、明细和尾单的DTO

        /// <summary>
        /// 获取主单DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override DPMasterDTO GetMasterDTO(t_fm_recpay_gx_master master)
        {
            // Returns a blank DTO; no field of master is read.
            DPMasterDTO mstDTO = new DPMasterDTO();
            return mstDTO;
        }

        #endregion

        #region 审核单据

        /// <summary>
        /// 获取审核时需要保存的主单属性列表
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterApproveProperties()
        {
            // The approve path writes only these three columns, which are the ones
            // CreateApproveMaster fills in besides the keys.
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>> { 
                   e => e.approve_flag, 
                   e => e.confirm_man,
                   e => e.work_date
                };
        }

        #endregion

        #region 获取明细表和尾单DTO
        /// <summary>
        /// 封装明细列表到明细DTO列表
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<DPDetailDTO> GetFooterDTO(List<DPDetailDTO> details)
        {
            // Always returns exactly one footer row labelled 合计. With rows, each of the five
            // amount columns is the plain sum, so sheet_amt values of 100 and 40 give 140; with
            // null or no rows, the footer carries only the label.
            List<DPDetailDTO> footerList = new List<DPDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal should_amt_total = 0;
                decimal already_amt_total = 0;
                decimal not_amt_total = 0;
                decimal sheet_amt_total = 0;
                decimal other_amt_total = 0;
                foreach (DPDetailDTO row in details)
                {
                    should_amt_total = should_amt_total + row.should_amt;
                    already_amt_total = already_amt_total + row.already_amt;
                    not_amt_total = not_amt_total + row.not_amt;
                    sheet_amt_total = sheet_amt_total + row.sheet_amt;
                    other_amt_total = other_amt_total + row.other_amt;
                }
                DPDetailDTO footer = new DPDetailDTO();
                footer.voucher_no = "合计";
                footer.should_amt = should_amt_total;
                footer.already_amt = already_amt_total;
                footer.not_amt = not_amt_total;
                footer.sheet_amt = sheet_amt_total;
                footer.other_amt = other_amt_total;

                footerList.Add(footer);
            }

            // The list is empty here only when details was null or empty.
            if (footerList.Count == 0)
            {
                DPDetailDTO footer = new DPDetailDTO();
                footer.voucher_no = "合计";
                footerList.Add(footer);
            }
            return footerList;
        }

        #endregion

        #region 删除单据
        /// <summary>
        /// Trims sheetNo and returns false with a message when no master has exactly that number.
        /// Otherwise it removes the master and every detail row of the sheet, then calls
        /// SaveChanges once; the result is true when at least one row was affected. sheetNo must
        /// not be null.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = this.Repository.t_fm_recpay_gx_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            this.Repository.t_fm_recpay_gx_master.Remove(master);
            // All detail rows are loaded and then filtered in memory after trimming, so stored
            // sheet numbers with padding still match.
            IEnumerable<t_fm_recpay_detail> details = this.Repository.t_fm_recpay_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_fm_recpay_detail.RemoveRange(details);
            return this.Repository.SaveChanges() > 0;
        }

        #endregion

        #region 保存修改后的单据

        /// <summary>
        /// 保存修改后的单据
        /// </summary>
        protected override bool SaveUpdate(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The pre-save step runs first, so coin_no and master.sheet_amt are already set when
            // the rows are written.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            #region 明细表处理：先根据单据编号删除原有的明细表数据，再增加新的明细表数据
            string sheetNo = master.sheet_no;
            // Every stored row of the sheet is removed and all of details are inserted, so
            // after this step the sheet holds exactly details. Each Save commits on its own;
            // the three steps go together only if the caller wraps them in a transaction.
            List<t_fm_recpay_detail> rows = this.Repository.t_fm_recpay_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();

            if (rows != null && rows.Count > 0)
            {
                this.Repository.Remove<t_fm_recpay_detail>(rows);
                this.Repository.Save();
            }

            if (details != null && details.Count > 0)
            {
                this.Repository.Add(details);
                this.Repository.Save();
            }
            #endregion

            #region 主表处理:根据单据编号更新以下字段（根据客户自己的情况需要更改）
            // Only the columns from GetMasterUpdateProperties reach the stored master. Other
            // fields set by CreateUpdateMaster, such as sup_no, branch_no and approve_flag, are
            // not written on this path.
            List<Expression<Func<t_fm_recpay_gx_master, object>>> propertyList = GetMasterUpdateProperties();
            this.Repository.UpdateProperties<t_fm_recpay_gx_master>(master, propertyList);
            this.Repository.Save();
            #endregion

            // err is never assigned in this method; it returns true whenever the three steps
            // finish without throwing.
            return true;
        }

        /// <summary>
        /// 在保存单据之前进行的操作
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="details"></param>
        /// <param name="master"></param>
        protected override void BeforeNewSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            // Runs the base step first. Then each detail takes master.pay_way as its coin_no, and
            // master.sheet_amt becomes the detail total with null amounts counted as 0: 100, null
            // and 25 give 125. details must not be null.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? paySum = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                paySum += detail.sheet_amt ?? 0;
            }
            master.sheet_amt = paySum;
        }

        #endregion

        #region 创建新单据主表实体对象（保存时使用）

        /// <summary>
        /// 根据DTO创建新单据的主表实体对象（保存时使用）
        /// </summary>
        protected override t_fm_recpay_gx_master CreateNewMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            // A null dto yields null.
            if (dto == null) return null;

            t_fm_recpay_gx_master recpay_master = new t_fm_recpay_gx_master();

            recpay_master.memo = dto.memo;
            recpay_master.sup_no = dto.sup_no;
            recpay_master.approve_flag = ApproveFlag.NotApproved;
            recpay_master.oper_date = dto.oper_date;
            recpay_master.oper_id = dto.oper_id;
            // com_flag starts at "0" and approve_flag at NotApproved, so a new sheet is neither
            // reconciled nor approved.
            recpay_master.com_flag = "0";
            recpay_master.time_stamp = dto.time_stamp;

            #region 需要在service中计算赋值的属性
            // The number is requested for sheet type DP and the operator's branchNo, not
            // dto.branch_no; branchNo is also stored in branch_flag and other2, while branch_no is
            // taken from the DTO.
            recpay_master.sheet_no = _sheetNoSrv.GetSheetNo("DP", branchNo);
            recpay_master.trans_no = "DP";
            recpay_master.branch_flag = branchNo;
            recpay_master.other2 = branchNo;
            #endregion

            recpay_master.pay_way = dto.pay_way;
            recpay_master.com_flag = "0";
            // Counters and amount fields start at 0; sheet_amt is replaced by the detail total in
            // BeforeNewSave.
            recpay_master.num1 = 0;
            recpay_master.num2 = 0;
            recpay_master.notax_amt = 0;
            recpay_master.tax_amt = 0;
            recpay_master.withtax_amt = 0;
            recpay_master.get_amt = 0;
            recpay_master.get_amt_sub1 = 0;
            recpay_master.get_amt_sub2 = 0;
            recpay_master.get_amt_sub3 = 0;
            recpay_master.sub_amt = 0;
            recpay_master.sheet_amt = 0;

            // create_date uses the server clock, and create_operid copies dto.oper_id rather than
            // the operId argument.
            recpay_master.create_date = DateTime.Now;
            recpay_master.create_operid = dto.oper_id;
            recpay_master.branch_no = dto.branch_no;

            return recpay_master;
        }

        #endregion

        #region 处理返回的单据主表DTO实体对象（保存后的返回值）
        /// <summary>
        /// 处理保存时返回的单据的主表DTO实体对象
        /// </summary>
        protected override void DealNewReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            #region 重新设置返回的属性值
            // Copies the saved master's number, timestamp, total, print count, pay_way and sup_no,
            // and takes the operator id and name from the caller.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.sup_no;
            // The branch table is loaded once. Find takes the first branch whose code starts with
            // the trimmed DTO value, so 0001 also matches 000101 if that one comes first.
            // dto.branch_no must be non-null.
            List<t_bd_branch_info> branchList = this.Repository.t_bd_branch_info.ToList();
            t_bd_branch_info branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                // For "0001,0002" with branches A and B, this gives "A[0001];B[0002]". An unknown
                // code leaves an empty segment, so "0001,9999" gives "A[0001];", and doubled
                // commas are dropped by RemoveEmptyEntries.
                string[] htList = mstDTO.branch_no.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string htListName = htList
                    .Select(x =>
                    {
                        t_bd_branch_info branchInfo = branchList.Find(t => t.branch_no.StartsWith(x));
                        if (branchInfo == null) return string.Empty;
                        return string.Format("{0}[{1}]", branchInfo.branch_name, x);
                    })
                    .Aggregate((x, y) => x + ";" + y);
                // From here on, branch_no on the returned DTO holds display text rather than
                // codes.
                mstDTO.branch_no = htListName;
            }
            else
            {
                // ALL is replaced by a fixed all-branches label in both branch_no and branch_name.
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
            #endregion
        }
        #endregion

        #region 处理返回的单据主表DTO实体对象（修改保存后的返回值）
        /// <summary>
        /// 处理修改保存后返回的单据的主表DTO实体对象
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            #region 重新设置返回的属性值
            // Does the same rewrite as DealNewReturnMasterDTO, except that pay_way and sup_no are
            // not refreshed from master.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            List<t_bd_branch_info> branchList = this.Repository.t_bd_branch_info.ToList();
            t_bd_branch_info branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                // Each code becomes name[code], joined with semicolons, and an unknown code yields
                // an empty segment.
                string[] htList = mstDTO.branch_no.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string htListName = htList
                    .Select(x =>
                    {
                        t_bd_branch_info branchInfo = branchList.Find(t => t.branch_no.StartsWith(x));
                        if (branchInfo == null) return string.Empty;
                        return string.Format("{0}[{1}]", branchInfo.branch_name, x);
                    })
                    .Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_no = htListName;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
            #endregion
        }

        #endregion

        #region 创建修改后的单据主表实体对象（保存时使用）

        /// <summary>
        /// 创建修改后的单据的主表实体对象
        /// </summary>
        protected override t_fm_recpay_gx_master CreateUpdateMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check on dto here, unlike the new and approve builders.
            // approve_flag is reset to NotApproved on this object, and branch_flag comes from the
            // caller rather than the DTO.
            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.sup_no = dto.sup_no;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }

        #endregion

        #region 创建单据明细的实体对象
        /// <summary>
        /// 创建单据明细的实体对象
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, DPDetailDTO dto)
        {
            // sheet_amt fills both sheet_amt and sheet_amt_native, and the DTO's memo is stored in
            // other1; coin_no is set later from the master in the pre-save step.
            t_fm_recpay_detail detail = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount, //折扣
                sheet_amt = dto.sheet_amt, //付款金额
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };
            return detail;
        }

        #endregion

        #region 获取单据明细（包括尾单）保存时需要update的字段

        /// <summary>
        /// 获取单据明细（包括尾单）保存时需要update的字段
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            // Existing detail rows have only these columns rewritten: both copies of the amount,
            // other_amt, and other1, which holds the memo.
            return new List<Expression<Func<t_fm_recpay_detail, object>>> { 
                   e => e.sheet_amt, 
                   e => e.sheet_amt_native,
                   e => e.other_amt,
                   e => e.other1
                };
        }

        #endregion

        #region 获取单据主表保存时需要update的字段

        /// <summary>
        /// 获取单据主表保存时需要update的字段
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterUpdateProperties()
        {
            // These are the master columns SaveUpdate writes; sheet_amt here carries the total set
            // in BeforeUpdateSave.
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>> { 
                   e => e.branch_flag, 
                   e => e.memo,
                   e => e.other1,
                   e => e.sheet_amt,
                   e => e.pay_way,
                   e => e.oper_id, 
                   e => e.oper_date
                };
        }

        #endregion

        #region 保存单据之前的处理

        /// <summary>
        /// 保存单据之前的处理
        /// </summary>
        /// <param name="master">单据的主表实体类</param>
        /// <param name="details">单据的明细实体类列表</param>
        protected override void BeforeUpdateSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            // Runs the base step first; the added, deleted and updated lists are only passed
            // through, and the total is taken over the full details list.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // As in BeforeNewSave, a null sheet_amt counts as zero, so rows of 100 and null make
            // master.sheet_amt 100.
            decimal? paySum = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                paySum += detail.sheet_amt ?? 0;
            }
            master.sheet_amt = paySum;
        }

        #endregion

        #region 创建审核单据主表实体对象

        /// <summary>
        /// 创建审核单据的主表实体对象
        /// </summary>
        protected override t_fm_recpay_gx_master CreateApproveMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            // A null dto yields null. Only the key, branch, supplier and timestamp come from the
            // DTO; the approver is the calling operator, work_date is the server time and the flag
            // is Approved.
            if (dto == null) return null;

            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.sup_no = dto.sup_no;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        #endregion

        #region 处理返回的审核单据主表DTO实体对象
        /// <summary>
        /// 处理返回的审核单据主表DTO实体对象
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            #region 重新设置返回的属性值
            // Marks the DTO as approved with the approval time from master and the approver from
            // the caller, then rebuilds the branch text with the same prefix lookup and name[code]
            // format used on the save paths.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            List<t_bd_branch_info> branchList = this.Repository.t_bd_branch_info.ToList();
            t_bd_branch_info branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                string[] htList = mstDTO.branch_no.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                string htListName = htList
                    .Select(x =>
                    {
                        t_bd_branch_info branchInfo = branchList.Find(t => t.branch_no.StartsWith(x));
                        if (branchInfo == null) return string.Empty;
                        return string.Format("{0}[{1}]", branchInfo.branch_name, x);
                    })
                    .Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_no = htListName;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
            #endregion
        }

        #endregion

        #region 重新计算资金单之供应商往来账

        /// <summary>
        /// 根据往来账重新设置供应商对账列表
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="supcustNo">供应商编号</param>
        /// <param name="branch_no">授权分店</param>
        /// <param name="branchHeaderNo">头分店</param>
        /// <param name="currentBranch">当前分店</param>
        /// <param name="currentTradeType">当前经营类型</param>
        /// <param name="beginDate">操作起始日期</param>
        /// <param name="endDate">操作终止日期</param>
        /// <param name="msg">提示消息</param>
        /// <returns></returns>
        public List<DPDetailDTO> ReSetDPDTOBySheetNo(string sheetNo, string supcustNo, string branch_no, string branchHeaderNo, string currentBranch, string currentTradeType, out string msg, DateTime? beginDate, DateTime? endDate)
        {
            // Only flow entries with one of these trans_no codes are candidates.
            string[] tranno = "PB,FG,RO,PI,DX,LY,KB,DZ".Split(',');
            msg = string.Empty;

            // A sheet without a number has not been saved yet, so the caller gets an empty list
            // and a prompt in msg.
            if (string.IsNullOrEmpty(sheetNo))
            {
                msg = "请先保存单据！";
                return new List<DPDetailDTO>();
            }

            List<string> branchList = new List<string>();
            // For ALL, the branch list comes from the branch service: trade type 1 uses the
            // current branch and its sub-branches, and any other type uses the head branch, its
            // sub-branches and the literal ALL. A specific branch_no is added as a single entry
            // exactly as given.
            if (branch_no == "ALL")
            {
                BranchAppService branchSrv = new BranchAppService();
                if (currentTradeType == "1")//如果经营类型为直营店
                {
                    branchList = branchSrv.GetSubBranchNoList(currentBranch);
                    branchList.Add(currentBranch);
                }
                else
                {
                    branchList = branchSrv.GetSubBranchNoList(branchHeaderNo);
                    branchList.Add(branchHeaderNo);
                    branchList.Add(branch_no);
                }
            }
            else
            {
                branchList.Add(branch_no);
            }
            #region 过滤往来账的数据 找出剩余

            // A flow qualifies when it belongs to the supplier, its four-character branch prefix
            // is in the list, its type is listed, its oper_date lies between beginDate and endDate
            // inclusive, and its balance is not zero. The balance is should_amt minus already_amt
            // and already_amt2, with nulls as 0: 100 − (30 + 20) = 50 keeps the row, while 100 −
            // (60 + 40) = 0 drops it.
            var queryRecpay = Repository.t_fm_recpay_flow.Where(f => f.supcust_no == supcustNo
                                                                    && (f.should_amt ?? 0) - ((f.already_amt ?? 0) + (f.already_amt2 ?? 0)) != 0
                                                                    && branchList.Contains(f.branch_no.Substring(0, 4))
                                                                    && tranno.Contains(f.trans_no)
                                                                    && (f.oper_date >= beginDate && f.oper_date <= endDate));

            // Only unchecked flows are kept, and any voucher that already appears among this
            // sheet's details is left out, so running this again does not list it twice.
            queryRecpay = queryRecpay.Where(e => e.check_flag == "0"
                                                 && !Repository.t_fm_recpay_detail.Where(s => s.voucher_no == e.voucher_no && s.sheet_no == sheetNo).Any());
            // A left join to branch info on the full branch code supplies branch_name; a flow with
            // no matching branch still produces a row.
            var queryDetail = queryRecpay.GroupJoin(Repository.t_bd_branch_info,
                                                    f => f.branch_no,
                                                    r => r.branch_no,
                                                    (f, tempb) => new { f = f, tempb = tempb })
                                        .SelectMany(p => p.tempb.DefaultIfEmpty(), (p, leftb) => new DPDetailDTO
                                        {
                                            voucher_no = p.f.voucher_no,
                                            chr_selected = string.Empty,
                                            coin_no = string.Empty,
                                            other_amt = p.f.other_amt ?? 0,
                                            other1 = p.f.memo ?? "",
                                            other2 = string.Empty,
                                            other3 = string.Empty,
                                            num1 = 0,
                                            num2 = 0,
                                            branch_no = string.IsNullOrEmpty(p.f.branch_no) ? "" : p.f.branch_no.Substring(0, 4),
                                            branch_name = leftb.branch_name,
                                            should_amt = p.f.should_amt ?? 0,
                                            already_amt = (p.f.already_amt ?? 0) + (p.f.already_amt2 ?? 0),
                                            not_amt = (p.f.should_amt ?? 0) - ((p.f.already_amt ?? 0) + (p.f.already_amt2 ?? 0)),
                                            discount = 1,
                                            sheet_amt = 0,
                                            sheet_amt_native = 0,
                                            acc_date = p.f.acc_date,
                                            tax_amt = p.f.tax_amt ?? 0,
                                            memo = p.f.memo
                                        });
            #endregion
            // The query runs here. Each row comes back with discount 1, zero payment amounts,
            // not_amt holding the open balance, and branch_no cut to its first four characters.
            return queryDetail.ToList();
        }

        #endregion


        #region 导出单据对账单
        /// <summary>
        /// Maps ~/ExportFiles through the current HttpContext, so it needs a live web request. A
        /// missing folder is created and given a Modify allow rule for IIS_IUSRS with
        /// ContainerInherit and InheritOnly, so the rule is passed on to subfolders rather than
        /// applied to the folder itself. It returns the physical path either way.
        /// </summary>
        public string GenerateExportDir()
        {
            string relativeDirStr = "ExportFiles";
            string exportDirStr = System.Web.HttpContext.Current.Server.MapPath("~/" + relativeDirStr);
            if (!Directory.Exists(exportDirStr))
            {
                DirectoryInfo directory = Directory.CreateDirectory(exportDirStr);
                System.Security.AccessControl.DirectorySecurity directorySecurity = new System.Security.AccessControl.DirectorySecurity();

                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directory.SetAccessControl(directorySecurity);
            }
            return exportDirStr;
        }

        /// <summary>
        /// Produces "&lt;sheet&gt;_供应商对账单_yyyy-MM-dd_HHmmss.xls" and leaves out the sheet prefix
        /// when the trimmed sheetNo is empty; sheetNo must not be null, since it is trimmed first.
        /// </summary>
        public string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string exportFileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                exportFileName += sheetNo.Trim() + "_";
            }
            exportFileName += "供应商对账单_";
            exportFileName += DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            return exportFileName;
        }

        /// <summary>
        /// 将商品明细转化为可导出的DataTable
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>是否转化成功</returns>
        public bool Convert2ItemDetailExportDataTable(string sheetNo, System.Data.DataTable dt, ref string error)
        {
            // sheetNo must not be null; a blank one, or a sheet with no details, returns false
            // with a message in error.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<DPDetailDTO> exportItemDetails = GetDetailDTOBySheetNo(sheetNo.Trim());
            if (exportItemDetails.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Merge appends, so rows already in dt are kept and count toward the row check that
            // follows.
            dt.Merge(exportItemDetails.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }


        #endregion

        #region 隐藏功能，取成本，入库成本
        /// <summary>
        /// Runs two scalar queries over PI and RO purchase documents whose flow is neither checked
        /// nor paid; a document with no flow row counts as both. stock_amt gets the summed branch
        /// stock cost_amt and in_amt gets the signed purchase value, both under the same optional
        /// filters on main supplier, date range and branch codes.
        /// </summary>
        private void GetHideFuncAmt(string supcust_no, string branch_no, DateTime? beginDate, DateTime? endDate,
            ref decimal stock_amt, ref decimal in_amt)
        {

            string sqlStock = @"SELECT isnull(SUM( stock.cost_amt ),0) FROM  dbo.t_pm_sheet_master m 
 INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no
 INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no
 INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no
left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no
WHERE  m.trans_no IN ('RO','PI')
		AND (ISNULL(pay.check_flag,'0') ='0') 
		AND ( ISNULL(pay.paid_sheetno,'')='' ) 
  {0} ";
            StringBuilder whereStockStr = new StringBuilder();
            // Each query has its own parameter list, because one SqlParameter object cannot belong
            // to two commands at once.
            List<SqlParameter> stockParams = new List<SqlParameter>();

            // PI quantities count as positive and RO quantities as negative: 10 units received and
            // 2 returned at valid_price 5 give 5×10 − 5×2 = 40.
            string sqlPosted = @"SELECT isnull(SUM( valid_price*(CASE m.trans_no WHEN 'PI' THEN d.real_qty ELSE -d.real_qty END )),0) FROM  dbo.t_pm_sheet_master m
  INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no 
 INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no
 INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no
left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no
WHERE  m.trans_no IN ('RO','PI')
		AND (ISNULL(pay.check_flag,'0') ='0') 
		AND ( ISNULL(pay.paid_sheetno,'')='' )
{0} ";
            StringBuilder wherePosted = new StringBuilder();
            List<SqlParameter> postedParams = new List<SqlParameter>();



            if (!string.IsNullOrEmpty(supcust_no))
            {
                whereStockStr.Append(" and bd.main_supcust = @supcust_no  ");
                wherePosted.Append(" and bd.main_supcust = @supcust_no  ");
                stockParams.Add(new SqlParameter("@supcust_no", supcust_no));
                postedParams.Add(new SqlParameter("@supcust_no", supcust_no));
            }
            if (beginDate.HasValue)
            {
                whereStockStr.Append("AND m.oper_date>= @beginDate  ");
                wherePosted.Append("AND m.oper_date>= @beginDate  ");
                stockParams.Add(new SqlParameter("@beginDate", beginDate.Value));
                postedParams.Add(new SqlParameter("@beginDate", beginDate.Value));

            }
            if (endDate.HasValue)
            {
                whereStockStr.Append(" and m.oper_date<= @endDate  ");
                wherePosted.Append(" and m.oper_date<= @endDate  ");
                stockParams.Add(new SqlParameter("@endDate", endDate.Value));
                postedParams.Add(new SqlParameter("@endDate", endDate.Value));

            }

            StringBuilder branch = new StringBuilder();
            // The branch filter is skipped for a null, empty or ALL value.
            if (!string.IsNullOrEmpty(branch_no))
            {
                if (branch_no.Trim() != "ALL")
                {
                    // Each non-empty code gets its own numbered parameter: "0001,,0002" yields
                    // @branch0 and @branch1, and empty entries from doubled commas are skipped.
                    string[] branchlist = branch_no.Trim().Split(',');

                    int branchIndex = 0;
                    foreach (var item in branchlist)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string paramName = "@branch" + branchIndex++;
                            branch.AppendFormat(" {0} , ", paramName);
                            stockParams.Add(new SqlParameter(paramName, item));
                            postedParams.Add(new SqlParameter(paramName, item));
                        }

                    }
                    // Cuts the comma after the last placeholder, so the list reads IN (@branch0,
                    // @branch1).
                    branch = branch.Remove(branch.ToString().LastIndexOf(','), 1);

                    // Only the first four characters of a document's branch code are compared, so
                    // a document from 000101 passes a filter of 0001.
                    whereStockStr.AppendFormat(" and left(m.branch_no,4) in ({0})  ", branch);
                    wherePosted.AppendFormat(" and left(m.branch_no,4) in ({0})  ", branch);
                }

            }

            // The WHERE fragment is spliced in at {0}, but the values themselves still travel as
            // parameters.
            sqlStock = string.Format(sqlStock, whereStockStr);
            var queryStockAmt = Repository.Database.SqlQuery<decimal>(sqlStock.ToString(), stockParams.ToArray());

            // An empty result sets stock_amt to 0; its incoming value survives only if the query
            // object itself is null.
            if (queryStockAmt != null)
            {
                List<decimal> listamt = queryStockAmt.ToList();
                stock_amt = listamt == null || listamt.Count <= 0 ? 0 : listamt[0].TryDec();
            }

            sqlPosted = string.Format(sqlPosted, wherePosted);
            var queryPostedAmt = Repository.Database.SqlQuery<decimal>(sqlPosted.ToString(), postedParams.ToArray());
            // The same rule applies to in_amt: an empty result sets it to 0.
            if (queryPostedAmt != null)
            {
                List<decimal> listamt = queryPostedAmt.ToList();
                in_amt = listamt == null || listamt.Count <= 0 ? 0 : listamt[0].TryDec();
            }
        }

        #endregion

        /// <summary>
        /// Formats one code as name[code] from the first branch whose code starts with x, querying
        /// the database on each call; an unknown code gives an empty string.
        /// </summary>
        private string GetBranchName(string x)
        {
            var branch = Repository.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));
            if (branch == null) return string.Empty;
            return string.Format("{0}[{1}]", branch.branch_name, x);
        }
    }

}
