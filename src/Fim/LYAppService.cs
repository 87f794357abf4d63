/*
 * Application service for LY sheets, which are a master row in t_fm_recpay_ly_master with detail
 * rows in t_fm_recpay_ly_detail, built on the generic BaseSheetAppService. It overrides the base
 * hooks for create, update, approve and delete. Those hooks build entities from DTOs, recompute
 * the master sheet_amt from detail sale amounts, name the columns that updates and approvals may
 * write, and turn the returned master DTO's branch code list into display labels. It also counts
 * prints, totals detail rows for the grid footer, merges print-column layouts from several
 * sources, and supports Excel export. All data access goes through the base class's Repository.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using System.IO;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Col;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.ComponentModel.Design;


namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// LY服务类
    /// </summary>
    public class LYAppService : BaseSheetAppService<LYMasterDTO, LYDetailDTO, LYOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {

        /// <summary>
        /// Issues new sheet numbers; only CreateNewMaster uses it.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Consulted by LoadPrintGridColumns to decide whether grid-column filtering applies.
        /// </summary>
        private ILYSetting _lySetSrv;

        /// <summary>  
        /// 缺省构造函数
        /// </summary>  
        public LYAppService()
            : base(new LYValidator())
        {
            // Each service instance builds its own helper services rather than receiving them from
            // a caller.
            _sheetNoSrv = new SheetNoService();
            _lySetSrv = new LYSetting();
        }

       


     
       /// <summary>
       /// 设置打印次数
       /// </summary>
       /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            // The sheet number must match exactly, because no trimming is done here.
            t_fm_recpay_ly_master master = Repository.t_fm_recpay_ly_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null count is treated as 0, so the first print stores 1 and each later call adds
            // one more. The change is saved at once.
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// 获取下界面DTO(主表信息)
        /// </summary>
        /// <returns></returns>
        protected override LYMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            var mst = new LYMasterDTO();
            return mst;
        }



        /// <summary>
        /// 按分店汇总细单每一种商品
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        private List<LYDetailDTO> getSummaryDetailGroups(List<LYDetailDTO> lst)
        {
            var v = lst.GroupBy(a=> new {a.branch_name,a.item_no}).Select(p => new LYDetailDTO
            {
                flow_id = p.Select(c => c.flow_id).FirstOrDefault(),
                row_id = p.Select(c => c.row_id).FirstOrDefault(),
                sheet_no = p.Select(c => c.sheet_no).FirstOrDefault(),
                item_no = p.Key.item_no,
                item_name = p.Select(c => c.item_name).FirstOrDefault(),
                item_subno = p.Select(c => c.item_subno).FirstOrDefault(),
                sale_qty = p.Sum(c => c.sale_qty),
                sale_amount = p.Sum(c => c.sale_amount),
                branch_no = p.Select(c => c.branch_no).FirstOrDefault(),
                branch_name = p.Key.branch_name,
                sup_ly_amount = p.Sum(c => c.sup_ly_amount),
                sup_ly_rate = p.Sum(c => c.sale_amount) == 0 ? 0 : (p.Sum(c => c.sup_ly_amount) / p.Sum(c => c.sale_amount)),
                tax = p.Average(c => c.tax),
                tax_amount= p.Sum(c=>c.tax_amount)
            }).OrderBy(p => p.flow_id).ToList();
            return v;
        }


        /// <summary>
        /// 获取审批DTO可更改对象属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            // These are the three fields that CreateApproveMaster fills in.
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date,
            };
        }

        /// <summary>
        /// 获取细单显示底部DTO
        /// </summary>
        /// <returns></returns>
        public override List<LYDetailDTO> GetFooterDTO(List<LYDetailDTO> details)
        {

            //统计界面中所有细单的销售数量、销售金额的合计值
            var footList = new List<LYDetailDTO>();
            // For a null or empty list this block is skipped, and the check below adds a blank
            // total row instead, so exactly one footer row is always returned.
            if (details != null && details.Count > 0)
            {
                decimal qty = 0;
                decimal amount = 0;
                decimal sup_ly_amount = 0;
                decimal tax_amount = 0;
                foreach (var item in details)
                {
                    // Nulls count as 0. For example, sale_qty values of 2 and null with
                    // sale_amount values of 10 and 5 give a footer of qty 2 and amount 15.
                    qty += item.sale_qty.GetValueOrDefault(0);
                    amount += item.sale_amount.GetValueOrDefault(0);
                    sup_ly_amount += item.sup_ly_amount.GetValueOrDefault(0);
                    tax_amount += item.tax_amount.GetValueOrDefault(0);
                }
                var dto = new LYDetailDTO { item_no = "合计", sale_qty = qty, sale_amount = amount ,sup_ly_amount = sup_ly_amount, tax_amount = tax_amount };
                footList.Add(dto);
            }
            // This is true only when no details were passed in. The footer then carries just the
            // total label, with every sum left null.
            if (footList.Count == 0)
            {
                var dto = new LYDetailDTO { item_no = "合计" };
                footList.Add(dto);
            }
            return footList;
        }

        /// <summary>
        /// 删除供应商联营销售汇总单可添加业务逻辑
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The trimmed number is used for both the master match and the detail match.
            sheetNo = sheetNo.Trim();
            //删除主单
            var masters = this.Repository.t_fm_recpay_ly_master;
            // The master is matched exactly against the trimmed number.
            masters.Remove(masters.FirstOrDefault(x => x.sheet_no == sheetNo));

            //删除细单
            var entities = this.Repository.t_fm_recpay_ly_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            // All detail rows are loaded into memory first, and the comparison trims the stored
            // sheet_no, so stored values padded with spaces still match.
            this.Repository.t_fm_recpay_ly_detail.RemoveRange(entities);

            // Master and detail removals are committed in one SaveChanges. The method reports true
            // when any row was affected.
            return this.Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// 在保存单据头之前可加业务逻辑
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            // The sum starts at 0 and null amounts add 0, so an empty detail list gives 0 and not
            // null. For example, amounts of 10.5, null and 4.5 give 15.0.
            decimal? sheetAmt = 0;
            foreach (var item in details)
            {
                sheetAmt += item.sale_amount ?? 0;
            }
            // This replaces the sheet_amt that CreateNewMaster copied from the DTO, so the stored
            // total always matches the saved details.
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// 根据界面传入的DTO创建一个联营送货销售单主表的实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override t_fm_recpay_ly_master CreateNewMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null) return null;

            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.memo = dto.memo;
            master.sup_no = dto.sup_no;
            master.approve_flag = ApproveFlag.NotApproved; // 审核状态
            master.oper_date = dto.oper_date; // 单据日期
            master.oper_id = dto.oper_id; // 操作员号
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp; // 时间戳
            // The number comes from the sheet-number service, keyed by the "LY" sheet type and the
            // caller's branch. DealNewReturnMasterDTO hands it back to the client.
            master.sheet_no = _sheetNoSrv.GetSheetNo("LY", branchNo); // 单据编号
            master.trans_no = ("LY"); // 单据类型
            master.branch_flag = branchNo; // 分店标记
            master.other2 = branchNo; // 产生分店
            master.com_flag = "0"; // 是否完成标记
            master.num1 = dto.num1;
            master.num2 = dto.num2;
            master.notax_amt = dto.notax_amt;
            master.tax_amt = dto.tax_amt;
            master.withtax_amt = dto.withtax_amt;
            master.get_amt = dto.get_amt;
            // The three get_amt_sub fields always start at zero on a new sheet, and a null sub_amt
            // from the DTO is stored as 0.
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            master.sub_amt = dto.sub_amt ?? 0;
            master.sheet_amt = dto.sheet_amt;
            master.branch_no = dto.branch_no;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;
            master.sum_amount = dto.sum_amount;
            
            // create_date uses the server clock, while oper_date keeps the date the client sent.
            master.create_date = System.DateTime.Now;
            master.create_operid = dto.oper_id;
            return master;
        }

        /// <summary>
        /// 新增时处理返回结果，可添加业务逻辑
        /// </summary>
        /// <param name="master"></param>
        protected override void DealNewReturnMasterDTO(LYMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // The DTO is refreshed from the saved master, so the client receives the generated
            // sheet_no and the final sheet_amt.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;

            // The whole branch table is loaded once, and both lookups below reuse it in memory.
            var branchList = Repository.t_bd_branch_info.ToList();
            // This runs before branch_no is rewritten below, because it needs the raw code text.
            // It takes the first branch whose code begins with the whole trimmed branch_no, which
            // normally means a single branch code.
            var branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }

            // Only the trimmed value is compared, so " ALL " also counts as all branches.
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                // Empty entries are dropped, so "01,,02" yields two codes. At least one code must
                // remain, because the unseeded Aggregate below needs at least one element.
                var strs = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                var branchNos = strs.Select(x =>
                {
                    // Each code maps to the first branch whose code starts with it, formatted as
                    // name[code]. An unknown code becomes an empty piece, so the joined text can
                    // contain a bare ";".
                    var branch_one = branchList.Find(t => t.branch_no.StartsWith(x));
                    if (branch_one == null) return string.Empty;
                    return string.Format("{0}[{1}]", branch_one.branch_name, x);
                }).Aggregate((x, y) => x + ";" + y);
                // For example, "01,02" becomes "StoreA[01];StoreB[02]", replacing the comma list
                // with a display label.
                mstDTO.branch_no = branchNos;
            }
            else
            {
                // The all-branches case uses fixed labels and skips the lookup, overwriting any
                // name found above.
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }

        /// <summary>
        /// 修改时处理返回结果，可添加业务逻辑
        /// </summary>
        /// <param name="master"></param>
        protected override void DealUpdateReturnMasterDTO(LYMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // The logic matches DealNewReturnMasterDTO, except that sup_no is not copied back.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            var branchList = Repository.t_bd_branch_info.ToList();
            var branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }

            if (mstDTO.branch_no.Trim() != "ALL")
            {
                var strs = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                var branchNos = strs.Select(x =>
                {
                    var branch_one = branchList.Find(t => t.branch_no.StartsWith(x));
                    if (branch_one == null) return string.Empty;
                    return string.Format("{0}[{1}]", branch_one.branch_name, x);
                }).Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_no = branchNos;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }

        /// <summary>
        /// 根据界面传入的DTO创建一个联营送货销售单主表的实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override t_fm_recpay_ly_master CreateUpdateMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            // This builds a new, unattached master that carries only these fields. sup_no,
            // time_stamp, approve_flag and branch_no are set here but are not in the
            // GetMasterUpdateProperties list.
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.sheet_no = dto.sheet_no;
            // branch_flag comes from the calling branch, not from the DTO.
            master.branch_flag = branchNo;
            master.sup_no = dto.sup_no;
            master.oper_date = dto.oper_date; // 单据日期
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.get_amt = dto.get_amt;
            master.sheet_amt = dto.sheet_amt;
            master.notax_amt = dto.notax_amt;
            master.sub_amt = dto.sub_amt;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            return master;
        }

        /// <summary>
        /// 根据界面传入的单据编号、DTO创建一个供应商联营细单实体
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_detail CreateDetail(string sheetNo, LYDetailDTO dto)
        {   
           
            // sheet_no comes from the parameter rather than the DTO, so every detail is tied to
            // the sheet being saved. num1 and num2 always start at 0, and tax_amount is not
            // copied.
            t_fm_recpay_ly_detail t = new t_fm_recpay_ly_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,

                oper_date = dto.oper_date,
                item_no = dto.item_no,
                branch_no = dto.branch_no,
                sale_qty = dto.sale_qty,
                sale_amount = dto.sale_amount,
                ac_amount = dto.ac_amount,
                sup_ly_rate = dto.sup_ly_rate,
                sup_ly_amount = dto.sup_ly_amount,
                tax = dto.tax,
                num1=0,
                num2=0,     
            };
            

            return t;
        }

        /// <summary>
        /// 获取细单可更改对象属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_detail, object>>> GetDetailUpdateProperties()
        {
            // Updating a detail writes the quantities and amounts the master total is summed from.
            return new List<Expression<Func<t_fm_recpay_ly_detail, object>>>()
            {
                e=>e.sale_qty,
                e=>e.sale_amount,
                e=>e.ac_amount,
                e=>e.sup_ly_rate,
                e=>e.sup_ly_amount,
                e=>e.tax
            };
        }

        /// <summary>
        /// 获取主单可更改对象属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterUpdateProperties()
        {
            // sheet_amt is in this list, so the total that BeforeUpdateSave recomputes is among
            // the fields written.
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>()
            {
                 e=>e.branch_flag,
                 e=>e.sheet_amt,
                 e=>e.get_amt, 
                 e=>e.sub_amt, 
                 e=>e.notax_amt, 
                 e=>e.oper_id, 
                 e=>e.oper_date,
                 e=>e.memo,
                  
            };
        }

        /// <summary>
        /// 修改是保存单据头之前的操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details, List<t_fm_recpay_ly_detail> addedDetails, List<t_fm_recpay_ly_detail> deletedDetails, List<t_fm_recpay_ly_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // This is the same summing as BeforeNewSave, applied over the full detail list passed
            // in for the update.
            decimal? sheetAmt = 0;
            foreach (var item in details)
            {
                sheetAmt += item.sale_amount ?? 0;
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// 根据界面传入的DTO创建一个联营销售主表的实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override t_fm_recpay_ly_master CreateApproveMaster(LYMasterDTO dto, string operId, string branchNo)
        {
            // Only key fields and the approval fields are set, and approve_flag is marked
            // Approved.
            if (dto == null) return null;

            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp; // 时间戳
            master.confirm_man = operId; // 操作员号
            master.branch_no = dto.branch_no;
            // work_date is the server time at approval, and DealApproveReturnMasterDTO passes it
            // back to the client.
            master.work_date = System.DateTime.Now; // 单据日期
            master.approve_flag = ApproveFlag.Approved; // 审核状态

            return master;
        }

        /// <summary>
        /// 审批时处理返回结果，可添加业务逻辑
        /// </summary>
        /// <param name="master"></param>
        protected override void DealApproveReturnMasterDTO(LYMasterDTO mstDTO,t_fm_recpay_ly_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // This fills the approval fields first, then applies the same branch-label rewriting
            // used after create and update.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            var branchList = Repository.t_bd_branch_info.ToList();
            var branch = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branch != null)
            {
                mstDTO.branch_name = branch.branch_name;
            }

            if (mstDTO.branch_no.Trim() != "ALL")
            {
                var strs = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                var branchNos = strs.Select(x =>
                {
                    var branch_one = branchList.Find(t => t.branch_no.StartsWith(x));
                    if (branch_one == null) return string.Empty;
                    return string.Format("{0}[{1}]", branch_one.branch_name, x);
                }).Aggregate((x, y) => x + ";" + y);
                mstDTO.branch_no = branchNos;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }

        #region 打印单据列设置

        /// <summary>
        /// 加载用户自定义打印设置
        /// </summary>
        /// <param name="page_id">打印的页面标识</param>
        /// <param name="temp_no">模板号</param>
        /// <returns></returns>
        /// <remarks>
        /// </remarks>
        public IList<PrintGridColumnDTO> LoadPrintGridColumns(string page_id, decimal temp_no, string menuId, string newIndex, string oldIndex, string operId)
        {

            //从码表中加载表头信息
            List<PrintGridColumnDTO> cols = PrintDefaultTemplates.CloneDefaultColumns(page_id);

            //从保存的打印格式中加载表头信息
            List<PrintGridColumnDTO> dbcols = this.LoadPrintGridColumns(temp_no, page_id);

            //额外处理明细中需要设置的列，OrderNo为空的字段为明细额外需要处理的列
            DealItemAdditionalProps(page_id, temp_no, cols);

            //修改成以码表为基础来改变保存的模板的列信息
            foreach (var c in dbcols)
            {
                // A saved column is matched to its default column by field name. Saved columns
                // that no longer exist in the defaults are ignored.
                var col = cols.FirstOrDefault(e => e.field == c.field);
                if (col == null) continue;

                //以码表为基础，打印状态以数据库为准
                col.temp_no = c.temp_no;
                // The default column supplies the set of fields, while the saved template supplies
                // visibility, title, width and order.
                col.hidden = c.hidden;
                col.title = c.title;
                col.width = c.width;
                col.orderIndex = c.orderIndex;
            }

            // A menu id brings in older per-operator settings, which are applied after the saved
            // template and therefore take precedence over it.
            if (!string.IsNullOrEmpty(menuId))
            {
                var oldColsSetting = this.LoadOldSettingCols(menuId, operId);
                foreach (var col in oldColsSetting)
                {
                    var c = cols.FirstOrDefault(e => e.field == col.field);
                    if (c == null) continue;

                    c.title = col.title;
                    c.hidden = col.hidden;
                    c.width = col.width;

                    newIndex += col.field + ":" + c.orderIndex + "-";
                    oldIndex += col.field + ":" + col.orderIndex + "-";
                    // A positive stored index is shifted down by one, so a stored 3 becomes 2. A
                    // value of 0 or less is kept as it is.
                    c.orderIndex = col.orderIndex > 0 ? (col.orderIndex - 1)/*OrderBy属性为列号-1*/ : col.orderIndex;
                }
                // Columns are re-sorted only on this path. Otherwise they keep the order of the
                // defaults.
                cols = cols.OrderBy(e => e.orderIndex).ToList();
            }
            // In bill summary mode, the list is further cut down to the columns the LY grid spec
            // allows.
            if (_lySetSrv.BillSummaryMode())
                 DealGridColumnSpec("LYGrid", "LY", cols);
            return cols;
        }

        /// <summary>
        /// Columns are copied into setting rows that carry only the field name, so the spec can
        /// work on them without touching the print columns.
        /// </summary>
        private void DealGridColumnSpec(string gridFlag, string sheetType, List<PrintGridColumnDTO> cols)
        {
            var list = new List<t_sys_grid_column_setting>();
            foreach (var item in cols)
            {
                var pg = item;
                list.Add(new t_sys_grid_column_setting { field = pg.field });
            }
            // When the factory returns no spec for this grid and sheet type, the columns are left
            // unchanged.
            var gridColSpec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);

            if (gridColSpec == null) return;
            gridColSpec.Spec(list);

            var fields = list.Select(i => i.field).ToList();
            // Any column whose field is no longer among the settings after Spec ran is dropped.
            var rm = cols.Where(i => !fields.Contains(i.field)).ToList();
            // Removal walks a separate list, because removing items from cols while enumerating it
            // would throw.
            foreach (var item in rm)
            {
                var pg = item;
                cols.Remove(pg);
            }
        }


        #endregion

        #region 扩展详细页面导出功能
        /// <summary>
        /// 导出商品详细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        /// <param name="lst"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, System.Data.DataTable dt, List<LYDetailDTO> lst
            , ref string error)
        {
            // sheetNo must not be null, since it is trimmed before the emptiness check.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
             
           // This only confirms that the stored sheet has detail rows. The exported rows come from
           // lst.
           var details= GetDetailBySheetNo(sheetNo.Trim());
           if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // The caller's list is converted to a table and merged into dt, so dt may already hold
            // rows before this call.
            dt.Merge(lst.ToDataTable());
              

            // The export fails when dt ends up empty, and error tells the caller why.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }


        /// <summary>
        /// 单据档导出
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<t_fm_recpay_ly_detail> GetDetailBySheetNo(string sheetNo)
        {
            // This is an exact match with no trimming, so callers pass an already trimmed number.
            return Repository.t_fm_recpay_ly_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// This is the folder name under the web root that GenerateExportDir maps to.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        /// <summary>
        /// 生成商品明细对应的导出文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // A blank sheet number gives a name with no prefix. sheetNo itself must not be null.
            var strName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                strName = strName + sheetNo.Trim() + "_";
            }
            // For example, " LY001 " becomes "LY001_ItemDetails_yyyy-MM-dd_HHmmss.xls", with the
            // current time filled in, so repeated exports differ by the second.
            strName = strName + "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") +
                      ".xls";
            return strName;
        }

        public virtual string GenerateExportDir()
        {
            // This needs a live HTTP request context to map the site-relative path.
            var dir = System.Web.HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            // The access rule is set up only when the folder is first created. An existing folder
            // is returned as it is.
            if (!Directory.Exists(dir))
            {
                DirectoryInfo dirinfo = Directory.CreateDirectory(dir);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                // Modify rights for IIS_IUSRS are marked ContainerInherit with InheritOnly, so
                // they propagate to subfolders created under this one.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify,
                                                                    InheritanceFlags.ContainerInherit,
                                                                    PropagationFlags.InheritOnly,
                                                                    AccessControlType.Allow));
                dirinfo.SetAccessControl(dirSecurity);
            }
            return dir;
        }
        #endregion
        /// <summary>
        /// 动态转换类型
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual List<LYDetailDTO> Convert2DTO(List<LYDetailDTO> dto)
        {
            try
            {

                // Each value goes through Convert.ToDecimal, which turns a null into 0. Rounded
                // fields therefore come back as 0 instead of null.
                dto.ForEach(t =>
                {
                    // The rate keeps four decimals and the other fields keep two, with midpoints
                    // rounded away from zero. For example, 0.12345 becomes 0.1235 and 2.345
                    // becomes 2.35.
                    t.sup_ly_rate = Math.Round(Convert.ToDecimal(t.sup_ly_rate), 4, MidpointRounding.AwayFromZero);
                    t.sup_ly_amount = Math.Round(Convert.ToDecimal(t.sup_ly_amount), 2, MidpointRounding.AwayFromZero);
                    t.sale_qty = Math.Round(Convert.ToDecimal(t.sale_qty), 2, MidpointRounding.AwayFromZero);
                    
                    t.tax_amount = Math.Round(Convert.ToDecimal(t.tax_amount), 2, MidpointRounding.AwayFromZero);
                    t.sale_amount = Math.Round(Convert.ToDecimal(t.sale_amount), 2, MidpointRounding.AwayFromZero);

                }
                   );
            }
            catch (Exception)
            {
            }
            // The same list instance is returned, with its items changed in place.
            return dto;
        }

    }
}
