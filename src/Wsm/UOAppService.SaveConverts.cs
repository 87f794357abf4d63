/*
 * Maps inventory item records into sales-order item and detail DTOs, builds a new warehouse sheet
 * master from a sales-order master DTO, and copies saved master values back into the DTO after a
 * create or update. These methods override hooks of the base service. The item converters share
 * the base class's Repository for class and brand name lookups. CreateNewMaster draws its sheet
 * number from _sheetNoSrv. The two Deal methods read only from the master entity and the operator
 * arguments they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService

    {
        /// <summary>
        /// Builds a picking-list item from an inventory record. Class and brand names come from
        /// separate repository lookups and become empty strings when no row matches. valid_price is
        /// base_price times num1, or base_price alone when num1 is null; base 10 and num1 6 give
        /// 60. Null stock_qty and avg_cost become 0. cost_amt always starts at 0.
        /// </summary>
        protected override SOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemCls = this.Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var item_clsname = itemCls == null ? "" : itemCls.item_clsname;
            var itemBrand = this.Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var item_brandname = itemBrand == null ? "" : itemBrand.item_brandname;
            var ret = new SOItemDTO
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
                stock_qty = item.stock_qty ?? 0,
                item_clsno = item.item_clsno,
                item_clsname = item_clsname,
                item_brand = item.item_brand,
                item_brandname = item_brandname,
                cost_price = item.avg_cost??0,
                cost_amt = 0,
                main_supcust = item.main_supcust,
                product_area = item.product_area,
                valid_days = item.valid_days,
                not_sale_days = item.not_sale_days,
                place_no = item.place_no,
                place_name = item.place_name,
                valid_price = item.num1 == null
                                ? item.base_price
                                : item.base_price*item.num1,
                vip_price = item.vip_price
            };
            // The package ratio is read again from t_bd_item_info by item number, not from the
            // input record. The null-conditional leaves it null when no item row exists.
            ret.package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            return ret;
        }

        /// <summary>
        /// Builds a detail line with every quantity and amount set to 0, so the line holds prices
        /// but no ordered amounts yet. num1 defaults to 1 when null. Its valid_price rule matches
        /// Convert2ItemDTO. Unlike that method, package_ratio is taken straight from the input
        /// record.
        /// </summary>
        protected override SODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var itemCls = this.Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            string item_clsname = itemCls == null ? "" : itemCls.item_clsname;
            var itemBrand = this.Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            string item_brandname = itemBrand == null ? "" : itemBrand.item_brandname;
            var ret = new SODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                base_price = item.base_price,
                valid_price = item.num1 == null
                                ? item.base_price
                                : item.base_price*item.num1,
                num1 = item.num1 ?? 1,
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
                item_clsname = item_clsname,
                item_brand = item.item_brand,
                item_brandname = item_brandname,
                cost_price = item.avg_cost ?? 0,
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
                package_ratio = item.package_ratio,
                vip_price = item.vip_price,
                com_price = (item.base_price ?? 0)*(item.purchase_spec ?? 1),
                box_conn_qty = item.box_conn_qty,
                retail_price = item.sale_price ==0? 0 :(item.base_price * item.num1) / item.sale_price
            };
           
            
                return ret;
            
        }

        /// <summary>
        /// Returns a fresh SOMasterDTO whatever master is passed. None of the entity's fields are
        /// copied into it.
        /// </summary>
        protected override SOMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            var soMaster = new SOMasterDTO();

            return soMaster;
        }


        /// <summary>
        /// Returns null for a null DTO. The sheet number and branch_flag come from the branchNo
        /// argument, while branch_no is copied from the DTO, so the two can differ. sale_man is
        /// stored as order_man and cust_no as supcust_no. Every new sheet starts not approved, with
        /// order status Not, db_no "-", trans_no "SO" and SeasonalOrder "1". Each call asks
        /// _sheetNoSrv for a number when the entity is built.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_wm_sheet_master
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
                other1 = dto.other1,
                dis_amt=dto.dis_amt,
                car_id=dto.car_id,
                SeasonalOrder="1"
            };

            return master;
        }

        /// <summary>
        /// Writes the values held on the master entity back into the DTO: sheet number, time stamp,
        /// sheet amount and print count. The operator id and name come from the arguments, not from
        /// the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo,
            string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
           
        }

        /// <summary>
        /// Adds nothing to the base behaviour. err is passed through by ref, so any message the
        /// base sets reaches this method's caller.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
                
        }

        /// <summary>
        /// After an update, modify_id and modify_date come from the master's modified fields, but
        /// modify_name comes from the operName argument. Time stamp and sheet amount are refreshed
        /// from the master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo,
            string branchName)
        {
            mstDTO.modify_id =  master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

    }
}
