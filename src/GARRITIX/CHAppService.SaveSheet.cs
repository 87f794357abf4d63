/*
 * Turns item records into sheet detail DTOs and sheet DTOs into t_im_sheet_master and
 * t_im_sheet_detail entities, for sheets whose trans_no is "CH". It does this by overriding hooks
 * of its base class. Item rows become detail DTOs whose quantities and amounts start at zero, with
 * cost, tax and spec taken from the item's average cost and purchase fields. GetFooterDTO adds up
 * the detail quantities and amounts into one totals row. The master hooks build a new or updated
 * master entity from the DTO plus the operator and branch. The Deal…ReturnMasterDTO hooks then
 * copy values from the saved master back into the DTO returned to the caller.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 养护出库单AppService实现
    /// </summary>
    public partial class CHAppService

    {
        /// <summary>
        /// 转换为明细DTO列表
        /// </summary>
        /// <param name="items">商品DTO</param>
        /// <returns>明细DTO列表</returns>
        protected override List<CHDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Because items is an IQueryable, this only builds the projection; it runs when ToList
            // is called below. Quantities, amounts and tax amount start at 0 and memo at an empty
            // string, so the user fills them in. spec and tax come from the purchase fields and
            // cost_price from avg_cost. Unlike the single-item overload, this projection does not
            // copy stock_type or product_area.
            var detailDTOs = from item in items
                             select new CHDetailDTO
                             {
                                 item_no = item.item_no,
                                 item_name = item.item_name,
                                 item_subno = item.item_subno,
                                 item_supcust = item.item_supcust,
                                 item_rem = item.item_rem,
                                 item_size = item.item_size,
                                 valid_days = item.valid_days,
                                 spec = item.purchase_spec,
                                 tax = item.purchase_tax,
                                 unit_no = item.unit_no,
                                 item_price = item.item_price,
                                 pro_code1 = item.pro_code1,
                                 pro_code2 = item.pro_code2,
                                 pro_code3 = item.pro_code3,
                                 pro_code4 = item.pro_code4,
                                 pro_code5 = item.pro_code5,
                                 pro_code6 = item.pro_code6,
                                 large_qty = 0,
                                 real_qty = 0,
                                 sale_price = item.sale_price,
                                 price = item.price,
                                 cost_price = item.avg_cost,
                                 sub_amt = 0,
                                 sale_total = 0,
                                 tax_amt = 0,
                                 memo = "",
                                 place_no = item.place_no,
                                 place_name = item.place_name,
                                 box_conn_qty = item.box_conn_qty
                             };
            // Running the query here gives one detail DTO per item row, or an empty list when no
            // rows match.
            return detailDTOs.ToList();
        }
        /// <summary>
        /// 转换为明细DTO
        /// </summary>
        /// <param name="item">商品DTO</param>
        /// <returns>明细DTO</returns>
        protected override CHDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Uses the same field mapping as the queryable overload, and also copies stock_type
            // and product_area from the item.
            CHDetailDTO detailDTO = new CHDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                valid_days = item.valid_days,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no=item.place_no,
                place_name=item.place_name,
                box_conn_qty=item.box_conn_qty
            };
            return detailDTO;
        }
        /// <summary>
        /// 转换为主表DTO
        /// </summary>
        /// <param name="master">主表实体</param>
        /// <returns>主表DTO</returns>
        protected override CHMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_im_sheet_master master)
        {
            // Returns a new CHMasterDTO with its default values; this body reads no fields from
            // master.
            CHMasterDTO mstDTO = new CHMasterDTO();
            return mstDTO;
        }
        /// <summary>
        /// 获取组装的尾表
        /// </summary>
        /// <param name="details">商品明细DTO</param>
        /// <returns>组装的尾表</returns>
        public override List<CHDetailDTO> GetFooterDTO(List<CHDetailDTO> details)
        {
            List<CHDetailDTO> listFooter = new List<CHDetailDTO>();
            // When there are details, each total starts at zero and adds every row's value, with
            // null counted as 0. For example, large_qty values of 2 and null and real_qty values
            // of 24 and 6 give a footer with large_qty 2 and real_qty 30.
            if (details != null && details.Count > 0)
            {
                decimal qty1 = 0;
                decimal qty2 = 0;
                decimal qty3 = 0;
                decimal qty4 = 0;
                decimal qty5 = 0;
                foreach (CHDetailDTO detail in details)
                {
                    qty1 += detail.large_qty.GetValueOrDefault(0);
                    qty2 += detail.real_qty.GetValueOrDefault(0);
                    qty3 += detail.sub_amt.GetValueOrDefault(0);
                    qty4 += detail.sale_total.GetValueOrDefault(0);
                    qty5 += detail.tax_amt.GetValueOrDefault(0);
                }
                // The footer row is marked by the label in item_no, not by a separate flag, and
                // only the five summed fields are set.
                CHDetailDTO footer = new CHDetailDTO();
                footer.item_no = "合计";
                footer.large_qty = qty1;
                footer.real_qty = qty2;
                footer.sub_amt = qty3;
                footer.sale_total = qty4;
                footer.tax_amt = qty5;
                listFooter.Add(footer);
            }
            // This branch is reached only when details is null or empty. It still adds a labelled
            // row, so the method always returns exactly one footer row, with the summed fields
            // left at their defaults.
            if (listFooter.Count == 0)
            {
                CHDetailDTO footer = new CHDetailDTO();
                footer.item_no = "合计";
                listFooter.Add(footer);
            }
            return listFooter;
        }

        /// <summary>
        /// 创建新的主表
        /// </summary>
        /// <param name="dto">主表DTO</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店编码</param>
        /// <returns>主表实体</returns>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateNewMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null master, and no sheet number is requested from
            // _sheetNoSrv.
            if (dto == null)
                return null;
            // Each call asks the number service for a new "CH" number for branchNo. branch_flag
            // comes from branchNo and oper_id from operId, while branch_no comes from the DTO. The sheet starts
            // not approved, with db_no "A".
            EVMETOR.ESHOP5.Entity.t_im_sheet_master master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                //调用CoreFrm的单号获取接口，利用单据类型和门店号获取单号
                sheet_no = _sheetNoSrv.GetSheetNo("CH", branchNo),
                branch_flag = branchNo,
                approve_flag = ESHOP5.Domain.Core.ApproveFlag.NotApproved,
                order_status = ESHOP5.Domain.Core.OrderStatus.Not,
                db_no = "A",
                trans_no = "CH"
            };
            return master;
        }
        /// <summary>
        /// 处理返回新建后的主表DTO
        /// </summary>
        /// <param name="mstDTO">主表DTO</param>
        /// <param name="master">主表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="operName">操作人名称</param>
        /// <param name="branchNo">门店编码</param>
        /// <param name="branchName">门店名称</param>
        protected override void DealNewReturnMasterDTO(CHMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the sheet number generated during creation back to the caller, along with the
            // master's time stamp, amount and print count. Without this, the client would not know
            // which number the new sheet was given.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// 处理返回修改后的主表DTO
        /// </summary>
        /// <param name="mstDTO">主表DTO</param>
        /// <param name="master">主表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="operName">操作人名称</param>
        /// <param name="branchNo">门店编码</param>
        /// <param name="branchName">门店名称</param>
        protected override void DealUpdateReturnMasterDTO(CHMasterDTO mstDTO, EVMETOR.ESHOP5.Entity.t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier name and the time stamp are refreshed, because the
            // sheet number already exists. The time stamp is the master's value, not the one the
            // DTO was sent with.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// 创建更新的主表
        /// </summary>
        /// <param name="dto">主表DTO</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店编码</param>
        /// <returns>更新的主表</returns>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_master CreateUpdateMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            // dto is read without a null check, so it must not be null here. The existing sheet_no
            // is taken from the DTO instead of requesting a new one. Approval and order status are
            // set back to not approved and Not on every update, and db_no and trans_no are set to
            // the same values as on creation. branch_flag and oper_date are not set by this
            // method.
            EVMETOR.ESHOP5.Entity.t_im_sheet_master master = new EVMETOR.ESHOP5.Entity.t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ESHOP5.Domain.Core.ApproveFlag.NotApproved,
                order_status = ESHOP5.Domain.Core.OrderStatus.Not,
                oper_id = operId,
                db_no = "A",
                trans_no = "CH"
            };
            return master;
        }
        /// <summary>
        /// 创建明细
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="dto">明细DTO</param>
        /// <returns>明细</returns>
        protected override EVMETOR.ESHOP5.Entity.t_im_sheet_detail CreateDetail(string sheetNo, CHDetailDTO dto)
        {
            // sheet_no comes from the sheetNo parameter, not from the DTO, so every detail saved
            // in one call carries the same sheet number. valid_price is filled from the DTO's
            // price. cost_price, sale_total and tax_amt from the DTO are not copied onto the
            // entity.
            EVMETOR.ESHOP5.Entity.t_im_sheet_detail detail = new EVMETOR.ESHOP5.Entity.t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price
            };
            return detail;
        }
    }
}
