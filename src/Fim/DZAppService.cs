/*
 * Maps DZ sheets between their DTOs and the t_fm_recpay_ly_master and t_fm_recpay_dz_detail
 * entities by overriding the hooks of BaseSheetAppService. Separate builders produce the master
 * entity for a new save, an update and an approval, and another builds each detail row. Property
 * lists restrict which columns approval and detail updates write, and the DealXxxReturnMasterDTO
 * hooks copy values set during the save back into the DTO. CreateNewMaster is the only place that
 * asks the sheet-number service for a number, and DealNewReturnMasterDTO then returns that number
 * from the master. GetFooterDTO builds a single totals row for a list of details.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Application.Common;
using System.Data.OleDb;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class DZAppService : BaseSheetAppService<DZMasterDTO, DZDetailDTO, DZOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_dz_detail>
    {
        /// <summary>
        /// Used both as the key passed to the sheet-number service and as the trans_no stored on
        /// every new master.
        /// </summary>
        const string SHEET_FLAG = "DZ";

        private BranchAppService _branchSrv;
        /// <summary>
        /// Queried once per CreateNewMaster call with SHEET_FLAG and the current user's branch
        /// number.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands a DZValidator to the base class and creates its own service instances, so each
        /// DZAppService holds its own pair.
        /// </summary>
        public DZAppService()
            : base(new DZValidator())
        {
            _branchSrv = new BranchAppService();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 获取单据主表DTO
        /// </summary>
        /// <param name="master">单据主表</param>
        /// <returns></returns>
        protected override DZMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            // GetMasters takes a list of sheet numbers, so the single number is wrapped in a
            // one-element list and only the first match is used.
            List<string> sheetNos = new List<string>();
            sheetNos.Add(master.sheet_no);

            List<DZMasterDTO> masters = this.GetMasters(sheetNos);
            // When no master matches, an empty DZMasterDTO is returned instead of null, so callers
            // always get an object, possibly with every field unset.
            if (masters.Count > 0)
            {
                return masters[0];
            }
            else
            {
                return new DZMasterDTO();
            }
        }
        /// <summary>
        /// 获取单据审核相关属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            // Approval writes only these three columns, and they match the values
            // CreateApproveMaster sets: approve_flag, confirm_man and work_date.
            List<Expression<Func<t_fm_recpay_ly_master, object>>> properties = new List<Expression<Func<t_fm_recpay_ly_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }
        /// <summary>
        /// Returns a list with exactly one row, labeled through item_no, holding the column sums of
        /// the given details.
        /// </summary>
        public override List<DZDetailDTO> GetFooterDTO(List<DZDetailDTO> details)
        {
            List<DZDetailDTO> footerDTO = new List<DZDetailDTO>();
            // The label row is created before the empty check, so even a null or empty input
            // yields one row.
            footerDTO.Add(new DZDetailDTO { item_no = "合计" });

            // On empty input the quantity and amount fields of the row are never assigned and stay
            // null rather than 0.
            if (details == null || details.Count == 0)
            {
                return footerDTO;
            }

            // Accumulators start at 0 and skip null items, because adding a null decimal? would
            // turn the whole sum null; for values 2, null and 3 the total is 5.
            decimal? sale_qty = 0;
            decimal? dx_qty = 0;
            decimal? al_qty = 0;
            decimal? should_qty = 0;
            decimal? cur_qty = 0;
            decimal? out_qty = 0;
            decimal? out_amt = 0;
            decimal? settle_amt = 0;
            decimal? purchase_amt = 0;

            foreach (var item in details)
            {
                if (item.sale_qty != null)
                    sale_qty = sale_qty + item.sale_qty;

                if (item.dx_qty != null)
                    dx_qty = dx_qty + item.dx_qty;

                if (item.al_qty != null)
                    al_qty = al_qty + item.al_qty;

                if (item.should_qty != null)
                    should_qty = should_qty + item.should_qty;

                if (item.cur_qty != null)
                    cur_qty = cur_qty + item.cur_qty;

                if (item.out_qty != null)
                    out_qty = out_qty + item.out_qty;

                if (item.out_amt != null)
                    out_amt = out_amt + item.out_amt;

                if (item.settle_amt != null)
                    settle_amt = settle_amt + item.settle_amt;

                if (item.purchase_amt != null)
                    purchase_amt = purchase_amt + item.purchase_amt;
            }

            // Only these nine fields are filled; other fields such as settle_price or purchase_tax
            // stay null on the footer row.
            footerDTO[0].sale_qty = sale_qty;
            footerDTO[0].dx_qty = dx_qty;
            footerDTO[0].al_qty = al_qty;
            footerDTO[0].should_qty = should_qty;
            footerDTO[0].cur_qty = cur_qty;
            footerDTO[0].out_qty = out_qty;
            footerDTO[0].out_amt = out_amt;
            footerDTO[0].settle_amt = settle_amt;
            footerDTO[0].purchase_amt = purchase_amt;

            return footerDTO;
        }

        //重写
        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo)
        {

            // Adds no DZ-specific step before a new save and only passes the arguments on to the
            // base class.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 创建新增单据主表
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateNewMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of throwing.
            if (dto == null) return null;

            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.memo = dto.memo;//备注
            master.sup_no = dto.sup_no;//供应商编号
            // Every new sheet starts out not approved.
            master.approve_flag = ApproveFlag.NotApproved;//审批标志
            master.oper_date = dto.oper_date;//经办日期
            master.oper_id = dto.oper_id;//经办人
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            // The number comes from the sheet-number service, keyed by SHEET_FLAG and the current
            // user's branch, and never from the DTO.
            master.sheet_no = _sheetNoSrv.GetSheetNo(SHEET_FLAG, branchNo);
            master.trans_no = SHEET_FLAG;
            // branch_flag and other2 take the current user's branch, while branch_no below comes
            // from the DTO.
            master.branch_flag = branchNo;
            master.other2 = branchNo;
            master.num1 = dto.num1;
            master.num2 = dto.num2;
            master.notax_amt = dto.notax_amt;
            master.tax_amt = dto.tax_amt;
            master.withtax_amt = dto.withtax_amt;
            master.get_amt = dto.get_amt;
            // The three sub-amounts always start at zero, and a null sub_amt falls back to 0, so
            // null becomes 0 while 12.5 stays 12.5.
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            master.sub_amt = dto.sub_amt ?? 0;
            master.sheet_amt = dto.sheet_amt;
            master.branch_no = dto.branch_no;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;
            master.sum_amount = dto.sum_amount;
            // The creation time is the server clock, and the creator is copied from dto.oper_id,
            // not from the operId parameter.
            master.create_date = DateTime.Now;
            master.create_operid = dto.oper_id;

            return master;
        }

        /// <summary>
        /// 处理新增保存后DTO数据信息
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="master">单据新增主单</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="operName">操作人，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <param name="branchName">单位名称，当前用户</param>
        protected override void DealNewReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet number and the stored time stamp back, so the caller sees
            // values that were assigned during the save. The operator fields come from the current
            // user.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;
        }
        /// <summary>
        /// 处理修改保存信息信息
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="master">单据更新主单</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="operName">操作人，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <param name="branchName">单位名称，当前用户</param>
        protected override void DealUpdateReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Does the same as the new-save case, except that sup_no is not copied back.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 创建更新主单（只需要创建必要更新的字段）
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateUpdateMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster there is no null check here, so dto must not be null.
            // approve_flag is set to NotApproved, which means an edit returns the sheet to the
            // unapproved state. sub_amt is copied as given, so null stays null.
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.approve_flag = ApproveFlag.NotApproved;
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.sup_no = dto.sup_no;
            master.get_amt = dto.get_amt;
            master.sheet_amt = dto.sheet_amt;
            master.notax_amt = dto.notax_amt;
            master.tax_amt = dto.tax_amt;
            master.withtax_amt = dto.withtax_amt;
            master.sub_amt = dto.sub_amt;
            master.sum_amount = dto.sum_amount;
            master.num1 = dto.num1;
            master.num2 = dto.num2;
            master.memo = dto.memo;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            return master;
        }
        /// <summary>
        /// 创建单据明细业务对象
        /// </summary>
        /// <param name="sheetNo">对应的单据</param>
        /// <param name="dto">单据明细DTO</param>
        /// <returns></returns>
        protected override t_fm_recpay_dz_detail CreateDetail(string sheetNo, DZDetailDTO dto)
        {
            // Maps the DTO's out_ and in_ prefixed fields onto the entity's unprefixed columns;
            // settle_price becomes in_price and purchase_tax becomes tax. sale_qty, should_qty,
            // settle_amt and purchase_amt are not stored on the detail.
            t_fm_recpay_dz_detail detail = new t_fm_recpay_dz_detail();
            detail.row_id = dto.row_id;
            detail.flow_id = dto.flow_id;
            detail.sheet_no = sheetNo;
            detail.branch_no = dto.branch_no;
            detail.item_no = dto.item_no;
            
            detail.flow_no = dto.out_flow_no;
            detail.trans_no = dto.out_trans_no;
            detail.voucher_no = dto.out_voucher_no;
            detail.oper_date = dto.out_oper_date;
            detail.out_qty = dto.out_qty;
            detail.out_price = dto.out_price;
            detail.out_amt = dto.out_amt;
            detail.batch_no = dto.in_batch_no;
            detail.in_oper_date = dto.in_oper_date;
            detail.in_trans_no = dto.in_trans_no;
            detail.in_price = dto.settle_price;
            detail.tax = dto.purchase_tax;
            detail.acc_date = dto.in_acc_date;
            detail.dx_qty = dto.dx_qty;
            detail.al_qty = dto.al_qty;
            detail.cur_qty = dto.cur_qty;

            return detail;
        }
        /// <summary>
        /// 获取单据明细更新属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_dz_detail, object>>> GetDetailUpdateProperties()
        {
            // When a sheet is updated, only cur_qty is written to existing detail rows, so edits
            // to other detail fields do not reach them through this list.
            List<Expression<Func<t_fm_recpay_dz_detail, object>>> properties = new List<Expression<Func<t_fm_recpay_dz_detail, object>>>();

            properties.Add(e => e.cur_qty);

            return properties;
        }

        //重写
        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, List<t_fm_recpay_dz_detail> addedDetails, List<t_fm_recpay_dz_detail> deletedDetails, List<t_fm_recpay_dz_detail> updatedDetails, string operId, string branchNo)
        {
            // Adds no DZ-specific step before an update save and only passes the arguments on to
            // the base class.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        //*****************************************************************审核**************************************************************

        /// <summary>
        /// 创建审核需要保存的table，多表需重写该方法
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateApproveMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master. The approver is the current user, and the approval
            // time is the server clock.
            if (dto == null) return null;

            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;

            master.confirm_man = operId;
            master.branch_no = dto.branch_no;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// 处理审批通过预处理后，保存后返回给DTO的信息
        /// </summary>
        /// <param name="mstDTO">返回主表的DTO</param>
        /// <param name="master">审批用的主表</param>
        /// <param name="operId">操作人id，当前用户</param>
        /// <param name="operName">操作人，当前用户</param>
        /// <param name="branchNo">单位编号，当前用户</param>
        /// <param name="branchName">单位名称，当前用户</param>
        protected override void DealApproveReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is read from the master so the DTO shows the stored timestamp, and
            // isApproved marks the returned DTO as approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }

    public class DZBreakpointDTO
    {
        public decimal? flow_id { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? write_off_number { get; set; }
    }
}
