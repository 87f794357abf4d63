/*
 * Overrides members of the base sheet service for sheets numbered with the "SS" prefix, working on
 * t_wm_sheet_master and t_wm_sheet_detail rows. Reading a sheet's lines switches to the origin
 * detail table once the master is approved. Item records become either item DTOs or blank detail
 * lines, both carrying class and brand names looked up by code. Detail DTOs are summed into a
 * single footer row. For saves, master entities are built from the DTO with fixed defaults, and
 * afterwards the sheet number, time stamp and audit fields are copied back into the DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        /// <summary>
        /// Returns the lines of one sheet; the table that supplies them depends on the master's
        /// approve_flag, so a GetMaster lookup runs before any detail query.
        /// </summary>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Only the exact string "1" selects the origin table; any other flag value, including
            // null, reads the live detail table.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                // ToList runs the query first, so the projection below builds t_wm_sheet_detail
                // objects in memory. Only the listed fields are copied, and every other property
                // of each new object keeps its default value.
                return this.Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList()
                    .Select(d => new t_wm_sheet_detail
                                                                      {
                                                                          flow_id = d.flow_id,
                                                                          sheet_no = d.sheet_no,
                                                                          item_no = d.item_no,
                                                                          orgi_price = d.orgi_price,
                                                                          valid_price = d.valid_price,
                                                                          order_qty = d.order_qty,
                                                                          real_qty = d.real_qty,
                                                                          large_qty = d.large_qty,
                                                                          sub_amt = d.sub_amt,
                                                                          tax = d.tax,
                                                                          cost_price = d.cost_price,
                                                                          send_qty = d.send_qty,
                                                                          sale_price = d.sale_price,
                                                                          memo = d.memo,
                                                                          num1 = d.num1,
                                                                          come_num = d.come_num,
                                                                          memo1 = d.memo1,
                                                                          memo2 = d.memo2,
                                                                          row_id = d.row_id,
                                                                          item_barcode = d.item_barcode,
                                                                          produce_date = d.produce_date,
                                                                          valid_date = d.valid_date
                                                                      })
                    .ToList();
            }
            else
            {
                // Unapproved sheets return the stored detail rows as loaded, without copying them
                // into new objects.
                return this.Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            }
            
        }



        /// <summary>
        /// Maps one item record to an item DTO. Class and brand names come from their own tables,
        /// and package_ratio comes from the item info table.
        /// </summary>
        protected override SSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Every converted item opens its own EvmetorRepository and runs separate class and
            // brand queries.
            EvmetorRepository db = new EvmetorRepository();

            // FirstOrDefault takes the first class row with a matching code. When no row matches,
            // the name falls back to an empty string rather than null, and the brand lookup below
            // follows the same rule.
            var cls = db.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var clsName = cls == null ? "" : cls.item_clsname;
            var band = db.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var bandName = band == null ? "" : band.item_brandname;

            // valid_price is base_price times num1 when num1 is set, otherwise base_price alone.
            // For example, base_price 2.5 with num1 12 gives 30, while a null base_price gives
            // null through lifted multiplication. spec takes purchase_spec, tax takes sale_tax and
            // cost_price takes avg_cost.
            SSItemDTO ret = new SSItemDTO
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
                                                           stock_qty = item.stock_qty,
                                                           item_clsno = item.item_clsno,
                                                           item_clsname = clsName,
                                                           item_brand = item.item_brand,
                                                           item_brandname = bandName,
                                                           cost_price = item.avg_cost,
                                                           main_supcust = item.main_supcust,
                                                           valid_days = item.valid_days,
                                                           place_no = item.place_no,
                                                           place_name = item.place_name,
                                                           price = item.price,
                                                           valid_price = item.num1 == null ? item.base_price : item.base_price*item.num1,
                                                           vip_price =item.vip_price
                                                       };

            // This reads through this.Repository rather than db; without a t_bd_item_info row for
            // item_no, package_ratio stays null.
            ret.package_ratio = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;

            return ret;
        }



        /// <summary>
        /// Builds an empty order line for an item: every quantity and amount starts at zero, and
        /// prices and descriptive fields are copied from the item record.
        /// </summary>
        protected override SSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A fresh EvmetorRepository serves the class and brand lookups, with the same
            // empty-string fallback for missing names as in Convert2ItemDTO.
            EvmetorRepository db = new EvmetorRepository();

            var cls = db.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var clsName = cls == null ? "" : cls.item_clsname;

            var band = db.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var bandName = band == null ? "" : band.item_brandname;





            SSDetailDTO ret;

             // num1 defaults to 1 when missing, so a null num1 gives valid_price equal to
             // base_price and num1 equal to 1. package_ratio comes straight from the item record,
             // with no t_bd_item_info lookup. com_price multiplies base_price (0 when null) by
             // purchase_spec (1 when null) unless purchase_spec is 0. For example, base_price 3
             // gives 18 with purchase_spec 6, 3 with purchase_spec null, and 3 with purchase_spec
             // 0.
             ret = new  SSDetailDTO
                        {
                            item_no = item.item_no,
                            item_name = item.item_name,
                            item_subno = item.item_subno,
                            unit_no = item.unit_no,
                            item_size = item.item_size,
                            large_qty = 0,
                            real_qty = 0,
                            valid_price = item.num1 == null ? item.base_price : item.base_price*item.num1,
                            num1 = item.num1 == null ? 1m : item.num1,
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
                            item_clsname = clsName,
                            item_brand = item.item_brand,
                            item_brandname = bandName,
                            cost_price = item.avg_cost,
                            main_supcust = item.main_supcust,
                            memo="",
                            place_no = item.place_no,
                      place_name = item.place_name,
                      package_ratio = item.package_ratio,
                      
                            //增加价格跟件装量
                      vip_price = item.vip_price,
                            com_price = item.purchase_spec.GetValueOrDefault(1) != 0?item.base_price.GetValueOrDefault(0)*item.purchase_spec.GetValueOrDefault(1):item.base_price.GetValueOrDefault(0),
                            box_conn_qty = item.box_conn_qty
                        };


            return ret;
        }



        /// <summary>
        /// The result does not depend on master: each call returns a new SSMasterDTO whose
        /// properties all hold their default values.
        /// </summary>
        protected override SSMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            return new SSMasterDTO();
        }


        /// <summary>
        /// Returns a list holding exactly one footer row, marked by the fixed label in item_no.
        /// </summary>
        public override List<SSDetailDTO> GetFooterDTO(List<SSDetailDTO> details)
        {
            List<SSDetailDTO> ret = new List<SSDetailDTO>();

            if (details != null && details.Count > 0)
            {

                // Running totals start at zero and each null field adds nothing. For example,
                // real_qty values 5, null and 2.5 total 7.5.
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal total_qty = 0;
                decimal sub_amt = 0;
                decimal sale_amt = 0;
                decimal tax_amt = 0;
                decimal orgi_amt = 0;

                foreach (SSDetailDTO detail in details)
                {
                    large_qty += detail.large_qty.GetValueOrDefault(0);
                    real_qty += detail.real_qty.GetValueOrDefault(0);
                    send_qty += detail.send_qty.GetValueOrDefault(0);
                    total_qty += detail.total_qty.GetValueOrDefault(0);
                    sub_amt += detail.sub_amt.GetValueOrDefault(0);
                    sale_amt += detail.sale_amt.GetValueOrDefault(0);
                    tax_amt += detail.tax_amt.GetValueOrDefault(0);
                    orgi_amt += detail.orgi_amt.GetValueOrDefault(0);
                }

                // The footer holds only the label and the eight totals; prices and other item
                // fields keep the DTO's defaults.
                var footer = new SSDetailDTO();
                footer.item_no = "合计";
                footer.large_qty = large_qty;
                footer.real_qty = real_qty;
                footer.send_qty = send_qty;
                footer.total_qty = total_qty;
                footer.sub_amt = sub_amt;
                footer.sale_amt = sale_amt;
                footer.tax_amt = tax_amt;
                footer.orgi_amt = orgi_amt;

                ret.Add(footer);
            }

            // ret is empty here only when details was null or had no rows. The footer then carries
            // the label alone, and its totals are not set here.
            if (ret.Count == 0)
            {
                var footer = new SSDetailDTO();
                footer.item_no = "合计";

                ret.Add(footer);
            }


            return ret;
        }

        /// <summary>
        /// Builds an unsaved master for a new sheet from the DTO, the operator id and the caller's
        /// branch.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            // A null dto returns null before any sheet number is requested.
            if (dto == null)
            {
                return null;
            }

            // sheet_no comes from _sheetNoSrv using the "SS" prefix and branchNo, so each call
            // requests a number from that service. branch_no comes from the DTO, while branch_flag
            // records branchNo. order_man comes from sale_man and supcust_no from cust_no.
            // Approval and order status start at NotApproved and Not, and db_no, trans_no and
            // SeasonalOrder take fixed values.
            var newMaster = new t_wm_sheet_master
                                                      {
                                                          branch_no = dto.branch_no,
                                                          order_man = dto.sale_man,
                                                          memo = dto.memo,
                                                          supcust_no = dto.cust_no,
                                                          valid_date = dto.valid_date,

                                                          //复制的内容
                                                          oper_date = dto.oper_date,
                                                          oper_id = operId,
                                                          time_stamp = dto.time_stamp,

                                                          //默认的内容
                                                          sheet_no = _sheetNoSrv.GetSheetNo("SS", branchNo),
                                                          branch_flag = branchNo,
                                                          approve_flag = ApproveFlag.NotApproved,
                                                          order_status = OrderStatus.Not,
                                                          discount = dto.discount,
                                                          db_no = "-",
                                                          trans_no = "SS",
                                                          car_id = dto.car_id,
                                                          SeasonalOrder="1"

                                                      };

            return newMaster;
        }

        /// <summary>
        /// After a new save, copies the saved master's sheet_no, time_stamp, sheet_amt and
        /// print_num back into the returned DTO. oper_id and oper_name come from the arguments, not
        /// from the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Adds no steps of its own and passes every argument to the base implementation. Because
        /// err is passed by ref, any message the base assigns reaches the caller.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// After an update, modify_id and modify_date come from the master's modified_id and
        /// modified_date, modify_name comes from operName, and time_stamp is refreshed from the
        /// master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Builds the master used to update an existing sheet, keyed by dto.sheet_no. Unlike
        /// CreateNewMaster it has no null check, so dto must not be null or the first member read
        /// throws NullReferenceException.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            // modified_date takes the server's local DateTime.Now, and approve_flag goes back to
            // NotApproved. time_stamp is copied from the DTO. oper_id, oper_date, order_status,
            // db_no and SeasonalOrder, which CreateNewMaster sets, are not set here and keep their
            // defaults in this object.
            var newMaster = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                order_man=dto.sale_man,
                discount=dto.discount,
                car_id = dto.car_id,
                trans_no = "SS"
            };
            return newMaster;
        }
    }
}
