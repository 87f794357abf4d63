/*
 * Customises the approval flow of a sheet service that handles master and detail records. Two
 * methods map a sort key to a detail field: one builds an expression tree over the
 * t_wm_sheet_detail entity, and the other builds a delegate over MMDetailDTO. Each falls back to
 * the base class result when the key is not one it knows. During approval, CreateApproveMaster
 * builds a master entity from the DTO and GetMasterApproveProperties names the columns of that
 * entity that the approval writes. Afterwards DealApproveReturnMasterDTO copies the resulting
 * values back onto the DTO.
 */
using System;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm {
    /// <summary>
    /// 要货单应用服务
    /// </summary>
    public partial class MMAppService  {
        /// <summary>
        /// 创建 明细OrderBy表达式
        /// </summary>
        /// <param name="order">明确order属性域</param>
        /// <returns>明细OrderBy的Expression表达式</returns>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order) {
            // The base result is computed first and kept whenever no case below matches, so
            // unknown keys still get the inherited ordering. String switch matching is exact and
            // case-sensitive, so "Sale_Price" falls through to the base result. A null order also
            // matches no case and falls through.
            Expression<Func<t_wm_sheet_detail, object>> result = base.CreateDetailOrderByExpression(order);
            // Each numeric or date property is boxed to object to fit the shared selector type.
            // Because this is an Expression rather than a Func, a query provider can inspect and
            // translate it.
            switch (order) {
                case "orgi_price":
                    result = e => e.orgi_price;
                    break;
                case "valid_price":
                    result = e => e.valid_price;
                    break;
                case "order_qty":
                    result = e => e.order_qty;
                    break;
                case "large_qty":
                    result = e => e.large_qty;
                    break;
                case "tax":
                    result = e => e.tax;
                    break;
                case "cost_price":
                    result = e => e.cost_price;
                    break;
                case "send_qty":
                    result = e => e.send_qty;
                    break;
                case "sale_price":
                    result = e => e.sale_price;
                    break;
                case "num1":
                    result = e => e.num1;
                    break;
                case "come_num":
                    result = e => e.come_num;
                    break;
                case "produce_date":
                    result = e => e.produce_date;
                    break;
                case "valid_date":
                    result = e => e.valid_date;
                    break; 
            }
            return result;
        }

        /// <summary>
        /// 创建 明细OrderBy的Lambda表达式
        /// </summary>
        /// <param name="order">明确order属性域</param>
        /// <returns>明细OrderBy的Lambda表达式</returns>
        protected override Func<MMDetailDTO, object> CreateDetailDTOOrderBy(string order) {
            // This variant returns a compiled Func that runs as ordinary code over MMDetailDTO
            // objects. That is why it can sort on fields that are not in the entity switch above,
            // such as sale_amt, item_clsname or place_name.
            Func<MMDetailDTO, object> result = base.CreateDetailDTOOrderBy(order);
            // A key that appears in only one of the two switches sorts by this field in one path
            // and by the base selector in the other. For example, "tax" is handled only by the
            // entity version and "sale_amt" only by the DTO version.
            switch (order) {
                case "sale_price":
                    result = e => e.sale_price;
                    break;
                case "valid_price":
                    result = e => e.valid_price;
                    break;
                case "sale_amt":
                    result = e => e.sale_amt;
                    break;
                case "send_qty":
                    result = e => e.send_qty;
                    break;
                case "send_amt":
                    result = e => e.send_amt;
                    break;
                case "stock_type":
                    result = e => e.stock_type;
                    break;
                case "item_barcode":
                    result = e => e.item_barcode;
                    break;
                case "num1":
                    result = e => e.num1;
                    break;
                case "total_qty":
                    result = e => e.total_qty;
                    break;
                case "orgi_price":
                    result = e => e.orgi_price;
                    break;
                case "orgi_amt":
                    result = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    result = e => e.item_clsno;
                    break;
                case "item_clsname":
                    result = e => e.item_clsname;
                    break;
                case "item_brand":
                    result = e => e.item_brand;
                    break;
                case "item_brandname":
                    result = e => e.item_brandname;
                    break;
                case "main_supcust":
                    result = e => e.main_supcust;
                    break;
                case "product_area":
                    result = e => e.product_area;
                    break;
                case "produce_date":
                    result = e => e.produce_date;
                    break;
                case "valid_date":
                    result = e => e.valid_date;
                    break;
                case "stock_qty":
                    result = e => e.stock_qty;
                    break;
                case "base_price":
                    result = e => e.base_price;
                    break;
                case "valid_days":
                    result = e => e.valid_days;
                    break;
                case "place_no":
                    result = e => e.place_no;
                    break;
                case "place_name":
                    result = e => e.place_name;
                    break;
                case "package_ratio":
                    result = e => e.package_ratio;
                    break;
            }
            // The result is the base delegate unless one of the cases above replaced it.
            return result;
        }


        /// <summary>
        /// 创建审核主单实体
        /// </summary>
        /// <param name="dto">主单DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">业务机构</param>
        /// <returns>审核主单实体</returns>
        protected override t_wm_sheet_master CreateApproveMaster(MMMasterDTO dto, string operId, string branchNo) {
            // A null DTO yields a null entity instead of an exception, so callers must handle a
            // null result.
            if (dto == null)
                return null;
            // Only the properties set here are populated; everything else keeps its default value.
            // work_date is the local time at the moment the entity is built, not a value taken
            // from the DTO. The other column carries deliveryAreaId.
            return new t_wm_sheet_master() {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                valid_date = dto.valid_date,

                pay_date = dto.pay_date,
                order_man = dto.order_man,
                voucher_no = dto.voucher_no,

                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,

                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                other = dto.deliveryAreaId
            };
        }

        /// <summary>
        /// 处理审核返回主单DTO
        /// </summary>
        /// <param name="mstDTO">主单DTO</param>
        /// <param name="master">审核过的主单实体</param>
        /// <param name="operId">业务员Id</param>
        /// <param name="operName">业务员名称</param>
        /// <param name="branchNo">业务机构</param>
        /// <param name="branchName">业务机构名称</param>
        protected override void DealApproveReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName) {
            // Both arguments are dereferenced without a null check, so callers must pass non-null
            // values. work_date and time_stamp are read from the approved entity so the returned
            // DTO matches what was written.
            mstDTO.work_date = master.work_date;
            // The confirmer comes from the operator arguments rather than from master.confirm_man,
            // which CreateApproveMaster also set from operId.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;

            // isApproved is set unconditionally, so this should only be called after the approval
            // has taken effect.
            mstDTO.isApproved = true;
            // The sheet amount is read from the master entity and is not recomputed here.
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// 获取主单审核字段
        /// </summary>
        /// <returns>主单属性域</returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties() {
            // Lists the three fields CreateApproveMaster derives from the operator, the clock and
            // the approve flag, plus the other column set there from deliveryAreaId. A new
            // approval field has to be added here as well.
            return new List<Expression<Func<t_wm_sheet_master, object>>> { 
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date,
                e => e.other
            };
        }
    }
}
