/*
 * Serves one kind of warehouse sheet, tagged "SS", by overriding base-class members of
 * SSAppService. Detail rows are read from an origin table once the sheet is approved and from the
 * live detail table otherwise. Item info is turned into item and detail DTOs, with class and brand
 * names looked up by code. A footer row sums the detail amounts, new masters get a generated sheet
 * number and fixed defaults, and values from the saved master are copied back into the DTO
 * returned to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // GetMaster must return a master for sheetNo, because its approve_flag is read with no
            // null check. Only the flag value "1" switches to the origin table.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                var originDetails= Repository.t_wm_sheet_detail_origin.Where(p => p.sheet_no == sheetNo).ToList();

                // Only the listed fields are copied into the new t_wm_sheet_detail objects. Every
                // other property keeps its type default, so a field added to the origin table is
                // not returned until it is mapped here.
                return  originDetails.Select(d => new t_wm_sheet_detail()
                {

                    flow_id = d.flow_id,
                    sheet_no = d.sheet_no,
                    item_no = d.item_no,
                   
                    orgi_price =  d.orgi_price,
                    valid_price = d.valid_price,
                    order_qty = d.order_qty,
                    real_qty = d.real_qty,
                    large_qty = d.large_qty,
                    sub_amt = d.sub_amt,
                    tax = d.tax,
                    cost_price = d.cost_price,
                    send_qty = d.send_qty,
                    sale_price =  d.sale_price,
                    memo = d.memo,
                    num1 = d.num1,
                    come_num =  d.come_num,
                    memo1 = d.memo1,
                    memo2 = d.memo2,
                    row_id = d.row_id ,
                    item_barcode = d.item_barcode ,
                    produce_date = d.produce_date,
                    valid_date = d.valid_date
                    
                }).ToList();
            }
            else
            {
                // Unapproved sheets, and any flag other than "1", return rows straight from the
                // live detail table.
                return Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            }   
        }

        protected override SSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Class and brand names come from a new EvmetorRepository instance, while
            // package_ratio below uses the shared Repository.
            var _repository = new Infrastructure.Repositories.EvmetorRepository();
            var item_cls = _repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            // A class or brand code with no matching row gives an empty name, never null.
            var item_clsname = item_cls == null ? "" : item_cls.item_clsname;
            var item_brand = _repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var item_brandname = item_brand == null ? "" : item_brand.item_brandname;

            // Several fields are renamed on the way: spec comes from purchase_spec, tax from
            // sale_tax, and cost_price from avg_cost.
            var ret = new SSItemDTO()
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
                item_clsname = item_clsname,
                item_brand = item.item_brand,
                item_brandname = item_brandname,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                valid_days = item.valid_days,
                place_no = item.place_no,
                place_name = item.place_name,
               
                price = item.price,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                vip_price       = item.vip_price
            };
            // Read from the item's row in t_bd_item_info; without one it stays null.
            ret.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == ret.item_no)?.package_ratio;
            // valid_price is base_price when num1 is null, otherwise base_price times num1. For
            // example, base 2.5 with num1 12 gives 30, and a null base_price gives null.
            return ret;
        }

        /// <summary>
        /// Builds an empty detail line for an item. Every quantity and amount starts at 0, num1
        /// defaults to 1, orgi_price takes base_price and memo is empty. package_ratio is taken
        /// from the item itself here, not from t_bd_item_info.
        /// </summary>
        protected override SSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var _repository = new Infrastructure.Repositories.EvmetorRepository();
            var item_cls = _repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var item_clsname = item_cls == null ? "" : item_cls.item_clsname;
            var item_brand = _repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            var item_brandname = item_brand == null ? "" : item_brand.item_brandname;

            // For com_price, a null purchase_spec also counts as not 0 and is treated as 1. Base 3
            // with spec 6 gives 18, spec 0 gives 3, and a null base gives 0.
            var ret = new SSDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                unit_no = item.unit_no,
                item_size = item.item_size,

                large_qty = 0,
                real_qty = 0,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,
                num1 = item.num1 == null ? 1 : item.num1,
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
                item_clsname = item_clsname,
                item_brand = item.item_brand,
                item_brandname = item_brandname,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                vip_price       = item.vip_price,
                com_price =item.purchase_spec != 0?( item.base_price ?? 0)  *( item.purchase_spec    ?? 1): (item.base_price ?? 0)  ,
                box_conn_qty = item.box_conn_qty
            };

            return ret;
        }

        /// <summary>
        /// Returns a blank DTO and reads nothing from master.
        /// </summary>
        protected override SSMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            return new SSMasterDTO();
        }

        /// <summary>
        /// Always returns exactly one row, labelled by the fixed text in item_no. Null or empty
        /// input gives that label with every other field left at its default.
        /// </summary>
        public override List<SSDetailDTO> GetFooterDTO(List<SSDetailDTO> details)
        {
            var footerDetails = new List<SSDetailDTO>();
            if (details != null && details.Count > 0)
            {
                // Each accumulator sums one field, and null values count as 0. For example,
                // real_qty values of 2, null and 5 give 7.
                decimal a = 0, b = 0, c = 0, d = 0, e = 0, f = 0, g = 0, h = 0;
                foreach (var detail in details)
                {
                    a = a + detail.large_qty.GetValueOrDefault(0);
                    b = b + detail.real_qty.GetValueOrDefault(0);
                    c = c + detail.send_qty.GetValueOrDefault(0);
                    d = d + detail.total_qty.GetValueOrDefault(0);
                    e = e + detail.sub_amt.GetValueOrDefault(0);
                    f = f + detail.sale_amt.GetValueOrDefault(0);
                    g = g + detail.tax_amt.GetValueOrDefault(0);
                    h = h + detail.orgi_amt.GetValueOrDefault(0);
                }
                var footerDetail = new SSDetailDTO();
                footerDetail.item_no = "合计";
                footerDetail.large_qty = a;
                footerDetail.real_qty = b;
                footerDetail.send_qty = c;
                footerDetail.total_qty = d;
                footerDetail.sub_amt = e;
                footerDetail.sale_amt = f;
                footerDetail.tax_amt = g;
                footerDetail.orgi_amt = h;
                footerDetails.Add(footerDetail);
            }

            // Reached only when details was null or empty. It still produces a label row, so
            // callers never get an empty footer list.
            if (footerDetails.Count == 0)
            {
                var footerDetail = new SSDetailDTO();
                footerDetail.item_no = "合计";
                footerDetails.Add(footerDetail);
            }

            return footerDetails;
        }

        /// <summary>
        /// A null dto gives null and no sheet number is requested. Otherwise sheet_no is generated
        /// from the "SS" prefix and the branchNo argument.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // branch_no comes from the DTO, while branch_flag is the branchNo argument. order_man
            // is filled from sale_man and supcust_no from cust_no.
            var master = new t_wm_sheet_master()
            {
                
                branch_no = dto.branch_no,
                order_man =  dto.sale_man,
                memo =  dto.memo,
                supcust_no =  dto.cust_no,
                valid_date  =  dto.valid_date,
                oper_date =  dto.oper_date,
                oper_id =  dto.oper_id,
                time_stamp =  dto.time_stamp,
                sheet_no =  _sheetNoSrv.GetSheetNo("SS", branchNo),
                branch_flag =  branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                discount = dto.discount,
                db_no = "-",
                trans_no="SS",
                car_id = dto.car_id,
                SeasonalOrder = "0",
            };
            return master;
        }

        /// <summary>
        /// Copies the generated sheet_no and the master's time_stamp, sheet_amt and print_num into
        /// the DTO returned to the caller. The operator id and name come from the arguments, not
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

        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base behaviour.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// modify_id and modify_date are read from the master, while modify_name is the operName
        /// argument. time_stamp is refreshed from the master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

    }
}
