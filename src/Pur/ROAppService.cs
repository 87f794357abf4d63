/*
 * Builds and saves purchase return sheets. The methods are overrides of the generic purchase base
 * class: some map DTOs into t_pm_sheet_master and t_pm_sheet_detail entities, some adjust row
 * amounts before the inherited save step, and some copy values from the saved master back into the
 * DTO sent to the caller. New and updated sheets share one amount rule, a price-times-quantity
 * check with a per-row tolerance. The services the class uses are built directly in its
 * constructor.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;


using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货应用服务类
    /// </summary>
    public partial class ROAppService
        : PurchaseBusinessAppService<
            ROMasterDTO, RODetailDTO, ROOrderDTO,
            ROItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 采购参数服务类
        /// </summary>
        IPOSetting _poSetSrv;
        /// <summary>
        /// 单据服务类
        /// </summary>
        ISheetNoService _sheetNoSrv;
        /// <summary>
        /// 权限服务类
        /// </summary>
        IOperGrantService _grantSrv;
        /// <summary>
        /// 缓存类
        /// </summary>
        ICache _cache;
        /// <summary>
        /// 系统服务类
        /// </summary>
        ISysSettingService _sysSrv;

        bool isJiaMengPurchase;
        string _curOperId;
        string _curBranchNo;

        /// <summary>
        /// Passes a ROValidator to the base class, which stores it as SheetValidator. The Validator
        /// property depends on this, because its cast to IROValidator only works while that stored
        /// object is a ROValidator.
        /// </summary>
        public ROAppService()
            : base(new ROValidator())
        {
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
            _sysSrv = new SysSettingService();
        }

        /// <summary>
        /// 订单验证器
        /// </summary>
        protected virtual IROValidator Validator
        {
            get { return (IROValidator)SheetValidator; }
        }

        /// <summary>
        /// Checks each row's sub_amt against valid_price × real_qty before the sheet is first
        /// saved. When AutoCalcPrice is false, sub_amt is first overwritten with the exact product,
        /// so the client amount is dropped.
        /// </summary>
        protected override void BeforeNewSave( t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo )
        {
            // 退货金额计算优化，与ERP保持一致，和定单类似
            decimal calSubAmt, delta;
            foreach (var d in details)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                // Rows with a zero, negative or missing price skip the check and keep whatever
                // sub_amt they already hold.
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    calSubAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    // The allowed gap grows with quantity. For price 2.5 and qty 4, the product is
                    // 10 and delta is 0.0002. A client amount of 10.0001 is within that gap and is
                    // kept, while 10.5 is replaced by 10.0000. A negative real_qty gives a
                    // negative delta, so any such row with a positive price is always rounded.
                    delta = d.real_qty.GetValueOrDefault() * (decimal)0.00005;
                    if (Math.Abs(calSubAmt) > delta)
                    {
                        // The amount is reset to the four-place rounded product. For example,
                        // price 3.3333 × qty 3 = 9.9999 and a client amount of 10.01 gives 9.9999.
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            // Runs after every row is settled, so the base step gets the adjusted sub_amt values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same amount rule as BeforeNewSave to the full detail list and to the added
        /// and updated rows. Deleted rows are passed to the base unchanged.
        /// </summary>
        protected override void BeforeUpdateSave( t_pm_sheet_master master, List<t_pm_sheet_detail> details,
            List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo )
        {
            // A null added or updated list becomes an empty list so the loops below can run. The
            // base method then gets these empty lists in place of null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            // 退货金额计算优化，与ERP保持一致，和定单类似
            decimal calSubAmt, delta;
            foreach (t_pm_sheet_detail d in details)
            {
                if ( !AutoCalcPrice )
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if ( d.valid_price.GetValueOrDefault() > 0 )
                {
                    calSubAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    delta = d.real_qty.GetValueOrDefault() * (decimal)0.00005;
                    if (Math.Abs(calSubAmt) > delta)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (t_pm_sheet_detail d in addedDetails)
            {
                if (!AutoCalcPrice)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    calSubAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    delta = d.real_qty.GetValueOrDefault() * (decimal)0.00005;
                    if (Math.Abs(calSubAmt) > delta)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (t_pm_sheet_detail d in updatedDetails)
            {
                if ( !AutoCalcPrice )
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                if ( d.valid_price.GetValueOrDefault() > 0 )
                {
                    calSubAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    delta = d.real_qty.GetValueOrDefault() * (decimal)0.00005;
                    if (Math.Abs(calSubAmt) > delta)
                    {
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Returns null when no DTO is given. Otherwise it fills a fresh master for a new return
        /// sheet.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster( ROMasterDTO dto, string operId, string branchNo)
        {
            if ( dto == null )
                return null;
            var master = new t_pm_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;// 加入付款日的修改,付款日数据库中定义为datatime2(0)格式
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            // The sheet number comes from the sheet-number service, using the "RO" prefix and the
            // caller's branch. The DTO's sheet_no is not used here.
            master.sheet_no = this._sheetNoSrv.GetSheetNo( "RO", branchNo );
            // branch_flag records the caller's branch, while branch_no above comes from the DTO,
            // so the two can differ.
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;//单据执行状态，初始 t_pm_sheet_master.order_status = 0
            // New sheets start unapproved, not executed and with audit status "0". Edits only
            // reset approve_flag again in CreateUpdateMaster.
            master.db_no = "+";
            master.trans_no = "RO"; // 设置单据类型
            master.audit_status = "0";
            return master;
        }

        /// <summary>
        /// Builds an entity holding just the fields an edit may change. The sheet is identified by
        /// the DTO's sheet_no. The time_stamp copied from the DTO is the version the client last
        /// read.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.trans_no = "RO"; // 设置单据类型
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;// 加入付款日的修改,付款日数据库中定义为datatime2(0)格式
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.modified_id = operId;
            // DateTime.Now gives local server time.
            master.modified_date = DateTime.Now;
            master.approve_flag = ApproveFlag.NotApproved;      // 修改后的单据审核状态也要置为未审核，比较有必要
            return master;
        }

        /// <summary>
        /// After a new sheet is saved, this copies the generated sheet number, the stored time
        /// stamp, the sheet total and the print count onto the DTO returned to the client.
        /// </summary>
        protected override void DealNewReturnMasterDTO( ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName )
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName; // 操作员姓名
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, this fills the modifier fields. The operator name is taken from the
        /// caller, not from the master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO( ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName )
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            // 更新时，需要返回最新的时间戳，否则客户端不能修改
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO to an entity row for the given sheet. The DTO's price becomes
        /// valid_price, the field the save hooks use in the amount check.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail( string sheetNo, RODetailDTO dto )
        {
            var detail = new t_pm_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sale_price = dto.sale_price;
            detail.send_qty = dto.send_qty;
            detail.sheet_no = sheetNo;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_price = dto.price;
            detail.valid_date = dto.valid_date;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            // Order quantity and arrival count always start at zero on return rows, whatever the
            // DTO holds.
            detail.order_qty = 0;
            detail.come_num = 0;
            detail.package_ratio = dto.package_ratio;
            return detail;
        }



        /// <summary>
        /// Returns a new, empty ROMasterDTO. No field of the given master is copied into it.
        /// </summary>
        protected override ROMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new ROMasterDTO();
        }
    }
}
