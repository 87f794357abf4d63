/*
 * Supplies the AP-specific steps for saving a sheet by overriding base-class hooks. DTOs are
 * mapped into t_im_sheet_master and t_im_sheet_detail entities, and before saving every line's
 * sub_amt is recomputed from price times quantity. After saving, the lines go to component
 * processing, and generated values such as the sheet number are copied back into the caller's DTO.
 * Each override does its own AP work first and then calls the base method, so the base always sees
 * the adjusted data.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  public partial class APAppService
  {

    /// <summary>
    /// Creates the three setting and numbering helpers that CreateNewMaster and the after-save
    /// steps use, and passes a new APValidator to the base constructor.
    /// </summary>
    public APAppService()
      : base(new APValidator())
    {
      this._dySetSrv = new DYSetting();
      this._apSetSrv = new APSetting();
      this._sheetNoSrv = new SheetNoService();
    }

    /// <summary>
    /// The direct cast throws InvalidCastException if SheetValidator holds an object that does not
    /// implement IAPValidator.
    /// </summary>
    protected virtual IAPValidator Validator
    {
      get
      {
        return (IAPValidator) this.SheetValidator;
      }
    }

    protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
    {
      // A null price or quantity counts as zero, so price 2.50 and qty 4 give 10.00, while a null
      // price gives 0. This overwrites any sub_amt copied from the DTO in CreateDetail, and it
      // runs before the base call so the base sees the recomputed amounts.
      foreach (t_im_sheet_detail detail in details)
        detail.sub_amt = new decimal?(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault());
      base.BeforeNewSave(master, details, operId, branchNo);
    }

    protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
    {
      // Null added or updated lists become empty lists so the loops below cannot throw, and these
      // replacement lists are what the base receives. deletedDetails is passed on unchanged and is
      // not recomputed.
      if (addedDetails == null)
        addedDetails = new List<t_im_sheet_detail>();
      if (updatedDetails == null)
        updatedDetails = new List<t_im_sheet_detail>();
      foreach (t_im_sheet_detail detail in details)
        detail.sub_amt = new decimal?(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault());
      foreach (t_im_sheet_detail detail in addedDetails)
        detail.sub_amt = new decimal?(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault());
      foreach (t_im_sheet_detail detail in updatedDetails)
        detail.sub_amt = new decimal?(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault());
      base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
    }

    protected override t_im_sheet_master CreateNewMaster(APMasterDTO dto, string operId, string branchNo)
    {
      if (dto == null)
        return null;
      t_im_sheet_master tImSheetMaster = new t_im_sheet_master();
      tImSheetMaster.branch_no = dto.branch_no;
      tImSheetMaster.order_man = dto.order_man;
      tImSheetMaster.memo = dto.memo;
      tImSheetMaster.supcust_no = dto.sup_no;
      // The setting decides whether d_branch_no is cut to 6 or 4 characters, so "12345678" becomes
      // "123456" or "1234". A null value, or one shorter than the cut, throws.
      if (this._dySetSrv.NeedGoodOpenBranch())
        tImSheetMaster.d_branch_no = dto.d_branch_no.Substring(0, 6);
      else
        tImSheetMaster.d_branch_no = dto.d_branch_no.Substring(0, 4);
      tImSheetMaster.oper_date = dto.oper_date;
      tImSheetMaster.oper_id = dto.oper_id;
      tImSheetMaster.time_stamp = dto.time_stamp;
      // A null flag from the DTO is stored as "0".
      tImSheetMaster.other_appr_flag = dto.other_appr_flag ?? "0";
      tImSheetMaster.other_appr_date = dto.other_appr_date;
      tImSheetMaster.area_appr_flag = dto.area_appr_flag;
      tImSheetMaster.area_appr_date = dto.area_appr_date;
      // The sheet number is always generated from "AP" and the caller's branchNo, never taken from
      // the DTO.
      tImSheetMaster.sheet_no = this._sheetNoSrv.GetSheetNo("AP", branchNo);
      tImSheetMaster.branch_flag = branchNo;
      tImSheetMaster.approve_flag = ApproveFlag.NotApproved;
      tImSheetMaster.order_status = OrderStatus.Not;
      tImSheetMaster.db_no = "-";
      tImSheetMaster.trans_no = "AP";
      return tImSheetMaster;
    }

    /// <summary>
    /// Unlike CreateNewMaster, there is no null check and d_branch_no is copied whole. Fields not
    /// set here keep their default values on the new object.
    /// </summary>
    protected override t_im_sheet_master CreateUpdateMaster(APMasterDTO dto, string operId, string branchNo)
    {
      return new t_im_sheet_master()
      {
        sheet_no = dto.sheet_no,
        branch_no = dto.branch_no,
        d_branch_no = dto.d_branch_no,
        memo = dto.memo,
        supcust_no = dto.sup_no,
        order_man = dto.order_man,
        time_stamp = dto.time_stamp,
        trans_no = "AP",
        approve_flag = ApproveFlag.NotApproved
      };
    }

    /// <summary>
    /// Copies the generated sheet number, time stamp, amount and print count back into the DTO, so
    /// the caller receives the values assigned during the save.
    /// </summary>
    protected override void DealNewReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
    {
      mstDTO.sheet_no = master.sheet_no;
      mstDTO.oper_id = operId;
      mstDTO.oper_name = operName;
      mstDTO.time_stamp = master.time_stamp;
      mstDTO.sheet_amt = master.sheet_amt;
      mstDTO.print_num = master.print_num;
    }

    /// <summary>
    /// After an update only the modifier name and time stamp are returned, and the sheet number
    /// already in the DTO is kept.
    /// </summary>
    protected override void DealUpdateReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
    {
      mstDTO.modify_name = operName;
      mstDTO.time_stamp = master.time_stamp;
    }

    /// <summary>
    /// dto.price is stored as valid_price, which feeds the sub_amt calculation in the before-save
    /// hooks.
    /// </summary>
    protected override t_im_sheet_detail CreateDetail(string sheetNo, APDetailDTO dto)
    {
      t_im_sheet_detail tImSheetDetail = new t_im_sheet_detail();
      tImSheetDetail.flow_id = dto.flow_id;
      tImSheetDetail.row_id = dto.row_id;
      tImSheetDetail.item_no = dto.item_no;
      tImSheetDetail.large_qty = dto.large_qty;
      tImSheetDetail.memo = dto.memo;
      tImSheetDetail.real_qty = dto.real_qty;
      tImSheetDetail.sheet_no = sheetNo;
      tImSheetDetail.sub_amt = dto.sub_amt;
      tImSheetDetail.tax = dto.tax;
      tImSheetDetail.valid_price = dto.price;
      tImSheetDetail.sale_price = dto.sale_price;
      return tImSheetDetail;
    }

    /// <summary>
    /// These expressions list the master columns passed to the base for an update.
    /// </summary>
    protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
    {
      return new List<Expression<Func<t_im_sheet_master, object>>>()
      {
        e => e.branch_no,
        e => e.memo,
        e => e.order_man,
        e => e.sheet_amt,
        e => e.supcust_no,
        e => e.pay_date,
        e => e.work_date,
        e => e.sheet_amt,
        e => e.voucher_no,
        e => e.sale_way
      };
    }

    /// <summary>
    /// These expressions list the detail columns passed to the base for an update, including
    /// sheet_no and the recomputed sub_amt.
    /// </summary>
    protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
    {
      return new List<Expression<Func<t_im_sheet_detail, object>>>()
      {
        e => e.item_no,
        e => e.large_qty,
        e => e.memo,
        e => e.order_qty,
        e => e.orgi_price,
        e => e.produce_date,
        e => e.real_qty,
        e => e.sale_price,
        e => e.sheet_no,
        e => e.sub_amt,
        e => e.tax,
        e => e.valid_price
      };
    }

    /// <summary>
    /// If CombineStaToComponent fails, the method returns false with err as that call left it, and
    /// neither auto-processing nor the base step runs. Auto-processing runs only when the system
    /// value Open_Auto_Process equals "1", which defaults to "0".
    /// </summary>
    protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
    {
      if (!this.CombineStaToComponent(master, details.Select<t_im_sheet_detail, EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(e => e).ToList<EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(), ref err))
        return false;
      if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1" && !this.AutoProcessToComponent(master, details.Select<t_im_sheet_detail, EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(e => e).ToList<EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(), ref err))
        return false;
      return base.AfterNewSave(master, details, operId, branchNo, ref err);
    }

    /// <summary>
    /// Works the same way as AfterNewSave but gives both steps only the full details list, not the
    /// separate added, deleted or updated lists.
    /// </summary>
    protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
    {
      if (!this.CombineStaToComponent(master, details.Select<t_im_sheet_detail, EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(e => e).ToList<EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(), ref err))
        return false;
      if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1" && !this.AutoProcessToComponent(master, details.Select<t_im_sheet_detail, EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(e => e).ToList<EVMETOR.ESHOP5.Entity.Interface.ISheetDetail>(), ref err))
        return false;
      return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
    }
  }
}
