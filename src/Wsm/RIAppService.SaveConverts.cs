/*
 * Converts inner item records into RI item and detail DTOs, and builds t_wm_sheet_master entities
 * for creating and updating RI sheets, as overrides of a base class. New masters get a sheet
 * number from _sheetNoSrv and fixed RI defaults. Update masters reuse the DTO's sheet_no and stamp
 * modified_id and modified_date. After a save, the Deal…ReturnMasterDTO methods copy values from
 * the saved master back onto the DTO. GetMasterUpdateProperties lists the master columns that an
 * update names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService

    {
        /// <summary>
        /// CreateNewMaster calls this without a null check, so it must be set before any new sheet
        /// is created.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        #region convert to sheetDTO

        /// <summary>
        /// Looks up the class name and brand name by code, each through a new EvmetorRepository; a
        /// code with no matching row gives an empty name rather than null.
        /// </summary>
        protected override RIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            string itemClsName = new EvmetorRepository().t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno)
                                 == null
                ? ""
                : new EvmetorRepository().t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno).item_clsname;
            string itemBrandName =
                new EvmetorRepository().t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand) == null
                    ? ""
                    : new EvmetorRepository().t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand).item_brandname;
            // A null stock_qty becomes 0. valid_price is base_price times num1, or base_price
            // alone when num1 is null: base_price 2.5 with num1 4 gives 10, and with num1 null it
            // gives 2.5.
            var ret = new RIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                unit_no = item.unit_no,
                item_size = item.item_size,
                spec = item.purchase_spec,
                base_price = item.base_price,
                tax = item.sale_tax,
                sale_price = item.sale_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                stock_qty = item.stock_qty == null ? 0 : (decimal) item.stock_qty,
                item_clsno = item.item_clsno,
                item_clsname = itemClsName,
                item_brand = item.item_brand,
                item_brandname = itemBrandName,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                product_area = item.product_area,
                valid_days = item.valid_days,
                place_no = item.place_no,
                place_name = item.place_name,
                valid_price = item.num1 == null ? item.base_price : (item.base_price*item.num1),
                vip_price = item.vip_price
            };
            // Read from the t_bd_item_info row for this item_no; without one it stays null. The
            // detail conversion takes package_ratio from the item itself instead.
            ret.package_ratio =
                Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            return ret;
        }

        /// <summary>
        /// Builds a blank detail line for one item: every quantity and amount starts at 0, memo is
        /// empty, and prices come from the item. Class and brand names are resolved the same way as
        /// in Convert2ItemDTO.
        /// </summary>
        protected override RIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            string itemClsName = new EvmetorRepository().t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno)
                                 == null
                ? ""
                : new EvmetorRepository().t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno).item_clsname;
            string itemBrandName =
                new EvmetorRepository().t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand) == null
                    ? ""
                    : new EvmetorRepository().t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand).item_brandname;
            RIDetailDTO retDetailDTO;
            // num1 defaults to 1 when null, while valid_price still uses base_price alone in that
            // case. com_price treats a null base_price as 0 and a null purchase_spec as 1, so
            // base_price 2.5 with spec 12 gives 30, and base_price null gives 0.
            retDetailDTO = new RIDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : (item.base_price*item.num1),
                num1 =  item.num1 ?? 1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
                sale_price = item.sale_price,
                sale_amt = 0,
                orgi_price = item.base_price,
                orgi_amt = 0,
                spec = item.purchase_spec,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                item_clsno = item.item_clsno,
                item_clsname = itemClsName,
                item_brand = item.item_brand,
                item_brandname = itemBrandName,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                send_amt = 0,
                product_area = item.product_area,
                valid_days = item.valid_days,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                com_price = (item.base_price ?? 0) * (item.purchase_spec ?? 1),
                box_conn_qty =  item.box_conn_qty
            };
            return retDetailDTO;
        }

        /// <summary>
        /// Ignores the master argument and returns an empty DTO, so none of the master's fields are
        /// carried over.
        /// </summary>
        protected override RIMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_wm_sheet_master master)
        {
            return new RIMasterDTO();
        }

        #endregion

        #region 保存
        /// <summary>
        /// A null dto returns null before any sheet number is requested.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_wm_sheet_master
     CreateNewMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // branch_no comes from the DTO but sheet_no and branch_flag from the branchNo
            // argument, and oper_id comes from the DTO rather than the operId parameter. Every new
            // RI master starts not approved with order status Not, trans_no "RI", db_no "-" and
            // SeasonalOrder "0".
            t_wm_sheet_master retMaster = new t_wm_sheet_master()
            {
                branch_no = dto.branch_no,
                order_man = dto.sale_man,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("RI", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "RI",
                voucher_no = dto.voucher_no,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                car_id = dto.car_id,
                SeasonalOrder = "0"
            };

            return retMaster;
        }

        /// <summary>
        /// Copies sheet_no, time_stamp, sheet_amt and print_num from the saved master, so the
        /// caller sees the assigned sheet number and total. The operator id and name come from the
        /// arguments, not from the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Adds no RI-specific step. It returns the base result and passes err through unchanged.
        /// </summary>
        protected override bool AfterNewSave(EVMETOR.ESHOP5.Entity.t_wm_sheet_master master, List<EVMETOR.ESHOP5.Entity.t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// modify_name comes from operName, while modify_id, modify_date and time_stamp are read
        /// from the updated master. This gives the DTO the master's current time stamp for a later
        /// edit.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region 修改
        /// <summary>
        /// Unlike CreateNewMaster there is no null check, so a null dto fails on the first property
        /// read. Each edit resets approve_flag to NotApproved and sets modified_date to the local
        /// DateTime.Now. oper_id and oper_date are left unset.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_wm_sheet_master CreateUpdateMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            t_wm_sheet_master retMaster = new t_wm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man=dto.sale_man,
                voucher_no = dto.voucher_no,
                car_id = dto.car_id,
                trans_no = "RI"
            };
            return retMaster;
        }

        /// <summary>
        /// Returns twelve column expressions. approve_flag, trans_no and time_stamp, which
        /// CreateUpdateMaster sets, are not among them. sheet_amt is listed even though
        /// CreateUpdateMaster does not set it.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, dynamic>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_master, dynamic>>> properties = new List<Expression<Func<t_wm_sheet_master, dynamic>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.car_id);
            properties.Add(e => e.pay_way);
            properties.Add(e => e.other1);
            properties.Add(e => e.voucher_no);
            return properties;
        }
        #endregion
    }
}
