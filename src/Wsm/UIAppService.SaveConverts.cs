/*
 * Converts item records into detail and item DTOs, builds totals rows, and creates or updates the
 * master entity for sheets numbered and tagged with "RI". The two conversion methods each open a
 * new EvmetorRepository to look up category and brand names, then copy fields from
 * DistinctInnerItemInfo into the DTO. GetFooterDTO sums the detail rows into a single totals row
 * labelled "合计". CreateNewMaster and CreateUpdateMaster turn an RIMasterDTO into a
 * t_wm_sheet_master. The Deal…ReturnMasterDTO methods copy values from the saved master back into
 * the DTO, and GetMasterUpdateProperties names the master columns returned for an update.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 采购入库单
    /// </summary>
    public partial class UIAppService
    {

        /// <summary>
        /// Builds an item DTO for one item; the category and brand names come from separate
        /// repository queries, and a missing category or brand yields an empty string rather than
        /// null.
        /// </summary>
        protected override RIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            #region 获取相关业务数据

            EvmetorRepository repository = new EvmetorRepository();

            // FirstOrDefault takes the first category with a matching number, so duplicate numbers
            // resolve to whichever row the query returns first.
            t_bd_item_cls cls = repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            string itemClsName = cls == null ? "" : cls.item_clsname;

            t_bd_item_brand brand = repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            string itemBrandName = brand == null ? "" : brand.item_brandname;

            #endregion

            #region 业务数据赋值

            // stock_qty falls back to 0 when null. valid_price is base_price when num1 is null,
            // otherwise base_price times num1, e.g. 2.5 × 12 = 30; a null base_price with a
            // non-null num1 yields null through nullable arithmetic.
            var ret = new RIItemDTO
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
                stock_qty = item.stock_qty.HasValue ? item.stock_qty.Value : 0,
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
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                vip_price = item.vip_price
            };
            // package_ratio is read from t_bd_item_info by item number after the DTO is built, and
            // stays null when no row matches; the detail conversion below takes it from the input
            // item instead.
            ret.package_ratio = repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            #endregion

            return ret;
        }

        /// <summary>
        /// Builds a fresh detail line for an item: every quantity and amount starts at zero and
        /// memo is empty, so totals only appear once the line is edited.
        /// </summary>
        protected override RIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            #region 获取相关业务数据

            EvmetorRepository repository = new EvmetorRepository();

            t_bd_item_cls cls = repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            string itemClsName = cls == null ? "" : cls.item_clsname;

            t_bd_item_brand brand = repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            string itemBrandName = brand == null ? "" : brand.item_brandname;

            #endregion

            #region 业务数据赋值

            // num1 defaults to 1 when null, while valid_price uses the raw num1 as in
            // Convert2ItemDTO. com_price treats a null base_price as 0 and a null purchase_spec as
            // 1, e.g. 4 × 6 = 24, or just 4 when the spec is null; orgi_price keeps the base
            // price.
            var ret = new RIDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,
                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                num1 = item.num1.HasValue ? item.num1.Value : 1,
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
                com_price = item.base_price.GetValueOrDefault(0) * item.purchase_spec.GetValueOrDefault(1),
                box_conn_qty=item.box_conn_qty
            };
            #endregion

            return ret;
        }

        /// <summary>
        /// Returns an empty DTO; no field is read from the given master.
        /// </summary>
        protected override RIMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            return new RIMasterDTO();
        }

        /// <summary>
        /// Always returns a list with exactly one totals row, whose item_no is "合计".
        /// </summary>
        public override List<RIDetailDTO> GetFooterDTO(List<RIDetailDTO> details)
        {
            #region 计算合计

            var ret = new List<RIDetailDTO>();

            if (details != null && details.Count > 0)
            {
                // The accumulators are decimals starting at zero, so the summed values are decimal
                // quantities and amounts.
                var large_qty = (decimal)0;
                var real_qty = (decimal)0;
                var send_qty = (decimal)0;
                var total_qty = (decimal)0;
                var sub_amt = (decimal)0;
                var sale_amt = (decimal)0;
                var tax_amt = (decimal)0;
                var orgi_amt = (decimal)0;
                var send_amt = (decimal)0;
                var not_tax_amt = (decimal)0;

                //数据累计
                foreach (var item in details)
                {
                    // A null field counts as 0, e.g. real_qty values 3, null and 5 sum to 8.
                    large_qty += item.large_qty.GetValueOrDefault(0);
                    real_qty += item.real_qty.GetValueOrDefault(0);
                    send_qty += item.send_qty.GetValueOrDefault(0);
                    total_qty += item.total_qty.GetValueOrDefault(0);
                    sub_amt += item.sub_amt.GetValueOrDefault(0);
                    sale_amt += item.sale_amt.GetValueOrDefault(0);
                    tax_amt += item.tax_amt.GetValueOrDefault(0);
                    orgi_amt += item.orgi_amt.GetValueOrDefault(0);
                    send_amt += item.send_amt.GetValueOrDefault(0);
                    not_tax_amt += item.not_tax_amt.GetValueOrDefault(0);
                }

                var dto = new RIDetailDTO
                {
                    item_no = "合计",
                    large_qty = large_qty,
                    real_qty = real_qty,
                    send_qty = send_qty,
                    total_qty = total_qty,
                    sub_amt = sub_amt,
                    sale_amt = sale_amt,
                    tax_amt = tax_amt,
                    orgi_amt = orgi_amt,
                    send_amt = send_amt,
                    not_tax_amt = not_tax_amt
                };
                ret.Add(dto);
            }

            // The list is only empty here when details was null or had no rows; the row added then
            // carries just the label, with every sum left unset instead of zero.
            if (ret.Count == 0)
            {
                var dto = new RIDetailDTO
                {
                    item_no = "合计"
                };
                ret.Add(dto);
            }

            #endregion

            return ret;
        }

        /// <summary>
        /// Returns null for a null DTO. The DTO's sale_man maps to order_man and cust_no to
        /// supcust_no. The sheet number comes from _sheetNoSrv with the "RI" prefix and the
        /// caller's branch. branch_flag records the caller's branch, while branch_no comes from the
        /// DTO. A new sheet starts not approved with order status Not, db_no "-" and SeasonalOrder
        /// "1".
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var ret = new t_wm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.sale_man,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                oper_date = dto.oper_date,
                oper_id = operId,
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
                SeasonalOrder = "1"
            };
            return ret;
        }

        /// <summary>
        /// Copies the values produced by the save (sheet number, time stamp, sheet amount and print
        /// count) from the master into the DTO, together with the operator's id and name.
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
        /// Adds nothing of its own; the result and any error text come wholly from the base
        /// implementation.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// The modifier id and date are read from the saved master, but the modifier name comes
        /// from the operName argument.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The DTO is dereferenced directly, so it must be non-null. Each update sets modified_date
        /// to the local DateTime.Now and resets approve_flag to NotApproved.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            var ret = new t_wm_sheet_master()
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
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                car_id = dto.car_id,
                trans_no = "RI"
            };
            return ret;
        }

        /// <summary>
        /// sheet_amt is listed even though CreateUpdateMaster does not set it. approve_flag,
        /// time_stamp, sheet_no and trans_no, which CreateUpdateMaster does set, are not listed.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e => e.branch_no,
                e => e.memo,
                e => e.modified_date,
                e => e.modified_id,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.car_id,
                e => e.pay_way,
                e => e.other1,
                e => e.voucher_no
            };
        }
    }
}
