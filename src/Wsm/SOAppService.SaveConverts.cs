/*
 * Turns inner item records into sales-order item and detail DTOs, and builds t_wm_sheet_master
 * entities for new and updated SO sheets. Both converters look up class and brand names through a
 * fresh EvmetorRepository and fall back to empty strings when no row matches. CreateNewMaster
 * takes a new sheet number and starts the sheet as not approved and not ordered.
 * CreateUpdateMaster keeps the DTO's sheet number and stamps the modifier and the current time.
 * After saving, the Deal…ReturnMasterDTO methods copy values from the saved master back onto the
 * DTO returned to the caller.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {

        protected override SOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Each call makes its own repository and does two lookups per converted item, plus a
            // third for package_ratio further down.
            var _rep = new EvmetorRepository();

            var cls = _rep.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            // A missing class row gives an empty name rather than null. Brand is handled the same
            // way below.
            var clsname = cls == null ? "" : cls.item_clsname;
            var brand = _rep.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var brname = brand == null ? "" : brand.item_brandname;

            // valid_price is base_price times num1 when num1 has a value, otherwise base_price
            // alone, e.g. base 2.5 and num1 12 give 30. A null stock_qty becomes 0, a missing
            // avg_cost gives cost_price 0, and cost_amt always starts at 0.
            var ret = new SOItemDTO()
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
                stock_qty = item.stock_qty.HasValue ? item.stock_qty : 0,

                item_clsno = item.item_clsno,
                item_clsname = clsname,
                item_brand = item.item_brand,
                item_brandname = brname,

                cost_price = item.avg_cost.HasValue ? item.avg_cost.Value : 0,
                cost_amt = 0,
                main_supcust = item.main_supcust,
                product_area = item.product_area,
                valid_days = item.valid_days,
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                valid_price = item.num1.HasValue ? item.base_price * item.num1 : item.base_price,

                vip_price = item.vip_price,
            };

            // Reads package_ratio from t_bd_item_info by item_no, not from the input item; without a
            // row there it stays null. The detail conversion below takes package_ratio straight
            // from the input instead.
            ret.package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            return ret;
        }

        protected override SODetailDTO Convert2TDetailDTO(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item)
        {
            // Same per-call repository and empty-name fallbacks as the item conversion above.
            var _rep = new EvmetorRepository();

            var cls = _rep.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var clsname = cls == null ? "" : cls.item_clsname;
            var brand = _rep.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var brname = brand == null ? "" : brand.item_brandname;

            // Every quantity and amount field starts at 0 and memo is empty, so only prices and
            // item data come from the input. num1 defaults to 1 when missing. Unlike the item
            // conversion, stock_qty is passed through as is, null included.
            var ret = new SODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,

                large_qty = 0,
                real_qty = 0,
                base_price = item.base_price,
                valid_price = item.num1.HasValue ? item.base_price * item.num1 : item.base_price,
                num1 = item.num1.HasValue ? item.num1.Value : 1,
                sub_amt = 0,
                tax = item.sale_tax,
                tax_amt = 0,
                send_qty = 0,
                total_qty = 0,
                untaxed_income = 0,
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
                item_clsname = clsname,
                item_brand = item.item_brand,
                item_brandname = brname,

                cost_price = item.avg_cost.HasValue ? item.avg_cost.Value : 0,
                cost_amt = 0,
                main_supcust = item.main_supcust,
                send_amt = 0,

                product_area = item.product_area,
                stock_qty = item.stock_qty,
                valid_days = item.valid_days,
                memo = "",
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio= item.package_ratio,

                vip_price = item.vip_price,
                com_price = item.base_price.GetValueOrDefault(0) * item.purchase_spec.GetValueOrDefault(1),

                box_conn_qty=item.box_conn_qty,
                retail_price = (item.sale_price == 0 || item.sale_price == null) ? 0 : (item.num1 == null ? item.base_price : item.base_price * item.num1) / item.sale_price.GetValueOrDefault(0)

            };
            return ret;
        }



        #region 新建

        protected override t_wm_sheet_master CreateNewMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception.
            if (dto == null) return null;
            // sheet_no is drawn from _sheetNoSrv with the "SO" prefix on every call, so build the
            // master once per sheet. branch_no comes from the DTO, but branch_flag comes from the
            // branchNo argument. The DTO's sale_man and cust_no map to order_man and supcust_no.
            var master = new t_wm_sheet_master()
            {
                branch_no = dto.branch_no,
                order_man = dto.sale_man,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("SO", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "SO",
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                pay_way = dto.pay_way,
                other1= dto.other1,
                dis_amt = dto.dis_amt,
                car_id = dto.car_id,
                SeasonalOrder = "0",
                delivery_date = dto.delivery_date
            };

            return master;
        }

        /// <summary>
        /// 处理newmasterDTO
        /// </summary>
        protected override void DealNewReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName,
        string branchNo, string branchName)
        {
            // Runs after the new sheet is saved. It hands back the generated sheet number and the
            // master's timestamp, amount and print count so the caller sees what the save
            // produced.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 保存后的附加操作
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds no behaviour of its own. The result and any message in err come from the base
            // implementation.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        #endregion

        #region 更新

        protected override void DealUpdateReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // The modifier id and date come from the master, but the display name comes from the
            // operName argument.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        protected override t_wm_sheet_master CreateUpdateMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check on dto here, so a null DTO throws a NullReferenceException.
            // Each update resets approve_flag to NotApproved and sets modified_date to local
            // DateTime.Now. oper_id and oper_date are not set on this object.
            var master = new t_wm_sheet_master()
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
                dis_amt = dto.dis_amt,
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                car_id = dto.car_id,
                trans_no = "SO",
                delivery_date = dto.delivery_date

            };
            return master;
        }
        #endregion
    }
}
