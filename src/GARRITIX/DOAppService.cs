/*
 * Turns order-sheet DTOs into sheet master and detail entities with trans_no "DO", as hooks of the
 * generic business app service base class, and copies the generated values back into the DTOs it
 * returns. Two settings are read once in the constructor and kept in fields for the life of the
 * instance. The amount-setting flag drives the before-save hooks, which adjust each line's sub_amt
 * before handing the lists on to the base implementation. Sheet numbers come from the sheet-number
 * service only when a new master is created; an update keeps the sheet number the DTO carries.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 订货单
    /// </summary>
    public partial class DOAppService : BaseBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        #region Protected 属性
        /// <summary>
        /// Order settings source; it answers OnlyShowAreaBranch and DoCheck, and each call goes
        /// back to the service rather than to a cached value.
        /// </summary>
        private IDOSetting _doSetSrv;
        private ISheetNoService _sheetNoSrv;
        private CHAppService _chAppSrv;
        private ICache _cache;

        private ISysSettingService _sysSet;
        /// <summary>
        /// True only when the do_details_orderby setting equals "1" at construction time.
        /// </summary>
        private bool isDetailsOrderBy = false;
        //是否允许手工改金额
        private bool DoAutoCalcPrice = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// The DOValidator passed here becomes base.SheetValidator, which the Validator property
        /// casts back.
        /// </summary>
        public DOAppService()
            : base(new EVMETOR.ESHOP5.Domain.GARRITIX.Implement.DOValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
            _chAppSrv = new CHAppService();
            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();
            _sysSet = new SysSettingService();
            // The setting is compared with the exact string "1"; any other value leaves
            // DoAutoCalcPrice false. Both settings are read once here, so later changes are not
            // seen by an existing instance.
            DoAutoCalcPrice = _sysSet.GetSystemValByVarId("do_auto_calc_price", "0", true) == "1" ? true : false;
            isDetailsOrderBy = _sysSet.GetSystemValByVarId("do_details_orderby", "0", true).Equals("1");
        }
        #endregion

        #region 公开实现
        /// <summary>
        /// Hard cast, so the validator held by the base must implement IDOValidator or this getter
        /// throws InvalidCastException.
        /// </summary>
        protected virtual IDOValidator Validator
        {
            get { return (IDOValidator)base.SheetValidator; }
        }
        public bool OnlyShowAreaBranch
        {
            get { return _doSetSrv.OnlyShowAreaBranch(); }
        }
        
        #endregion

        #region Protected 方法
        /// <summary>
        /// When DoAutoCalcPrice is false, sub_amt is overwritten with price × qty. Any line with a
        /// positive price is then held to a tolerance of qty × 0.00005. Example: price 2.5, qty 4,
        /// sub_amt 10.03 gives a difference of 0.03, which exceeds 0.0002, so sub_amt becomes
        /// 10.0000. With sub_amt 10.0001 the difference is 0.0001 and the value is kept. A negative
        /// qty makes the tolerance negative, so such a line is always rounded.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                if (!DoAutoCalcPrice)
                   d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if(d.valid_price.GetValueOrDefault()>0)
                {
                    decimal cha = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal maxcha = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(cha) > maxcha)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
                
            }
            // Runs after the adjustment, so the base sees the corrected amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }
        /// <summary>
        /// Applies the same sub_amt rule as BeforeNewSave to details, addedDetails and
        /// updatedDetails; deletedDetails passes through unchanged. Running the rule twice gives
        /// the same result, so a line that sits in more than one list still ends with the same
        /// amount.
        /// </summary>
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists are replaced with empty ones, so the loops below and the base call always
            // receive non-null added and updated lists.
            if (addedDetails == null)
                addedDetails = new List<t_im_sheet_detail>();
            if (updatedDetails == null)
                updatedDetails = new List<t_im_sheet_detail>();
            if (addedDetails == null)
                addedDetails = new List<t_im_sheet_detail>();
            if (updatedDetails == null)
                updatedDetails = new List<t_im_sheet_detail>();
            foreach (var d in details)
            {
                if (!DoAutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal cha = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal maxcha = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(cha) > maxcha)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }

            }
            // Added lines get the same price × qty check as the full detail list.
            foreach (var d in addedDetails)
            {
                if (!DoAutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal cha = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal maxcha = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(cha) > maxcha)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }

            }
            // Updated lines get the same price × qty check as well.
            foreach (var d in updatedDetails)
            {
                if (!DoAutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal cha = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal maxcha = d.real_qty.GetValueOrDefault() * 0.00005m;
                    if (Math.Abs(cha) > maxcha)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }

            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }
        /// <summary>
        /// Returns null for a null dto. Otherwise it builds a fresh, unapproved master whose
        /// branch_flag is the caller's branchNo, not dto.branch_no.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            else
            {
                var mst = new t_im_sheet_master();
                mst.branch_no = dto.branch_no;
                mst.order_man = dto.order_man;
                mst.memo = dto.memo;
                mst.supcust_no = dto.sup_no;
                mst.d_branch_no = dto.d_branch_no;
                mst.oper_date = dto.oper_date;
                mst.oper_id = operId;
                mst.time_stamp = dto.time_stamp;
                mst.voucher_no = dto.voucher_no;
                // Without an "MD" prefix, md_flag keeps the entity's default value.
                if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD")) mst.md_flag = "1";//明天到货
                // The sheet number is taken from the sheet-number service using the "DO" prefix
                // and the caller's branch; any sheet_no on the dto is ignored here.
                mst.sheet_no = _sheetNoSrv.GetSheetNo("DO", branchNo);
                mst.branch_flag = branchNo;
                mst.approve_flag = ApproveFlag.NotApproved;
                mst.order_status = OrderStatus.Not;
                mst.db_no = "-";
                mst.trans_no = "DO";
                mst.other_appr_man = dto.other_appr_man;
                // check_flag is set only when the DO check setting is on; otherwise it keeps the
                // entity default.
                if (_doSetSrv.DoCheck())
                {
                    mst.check_flag = "0";//复核
                }
                return mst;
            }

        }
        /// <summary>
        /// There is no null check, so a null dto throws here. Each save resets approve_flag and
        /// order_status to their initial values. Only the fields listed are set; oper_id,
        /// oper_date, branch_flag, db_no and check_flag are not.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            var mst = new t_im_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.d_branch_no = dto.d_branch_no;
            mst.voucher_no = dto.voucher_no;
            mst.memo = dto.memo;
            mst.supcust_no = dto.sup_no;
            mst.order_man = dto.order_man;
            mst.time_stamp = dto.time_stamp;
            mst.trans_no = "DO";
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.order_status = OrderStatus.Not;
            mst.other_appr_man = dto.other_appr_man;
            return mst;
        }
        /// <summary>
        /// Copies the values generated during the save (sheet number, time stamp, amount, print
        /// count, package list) back onto the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.package_list = master.package_list;
        }
        /// <summary>
        /// An update returns only the modifier's name, package list and new time stamp; the sheet
        /// number already comes from the dto.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.package_list = master.package_list;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// The sheetNo argument overrides any sheet number on the dto. sub_amt is taken as given
        /// here and may be replaced by the before-save hooks.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, DODetailDTO dto)
        {
            var item = new t_im_sheet_detail();
            item.flow_id = dto.flow_id;
            item.row_id = dto.row_id;
            item.item_no = dto.item_no;
            item.large_qty = dto.large_qty;
            item.sale_price = dto.sale_price;
            item.memo = dto.memo;
            item.real_qty = dto.real_qty;
            item.sheet_no = sheetNo;
            item.item_barcode = dto.item_barcode;
            item.produce_date = dto.produce_date;
            item.sub_amt = dto.sub_amt;
            item.tax = dto.tax;
            item.valid_date = dto.valid_date;
            // A null dto.price becomes 0, and a zero price skips the tolerance check in the save
            // hooks.
            item.valid_price = dto.price ?? 0;
            return item;
        }
        #endregion
    }
}
