/*
 * Builds purchase-order sheet entities (t_pm_sheet_master, t_pm_sheet_detail) from PO DTOs and
 * overrides the save, approve and stop hooks of PurchaseBusinessAppService. Before a new or
 * updated sheet is saved, each detail's subtotal is reconciled with valid_price × real_qty. Each
 * master builder stamps trans_no "PO" and the status fields for its own action: not approved on
 * create and update, approved on approve, stopped on stop. The Deal... methods copy values from
 * the entity and the operator back into the DTO that is returned. Two price lookups read a branch
 * or supplier key from a query dictionary and delegate to inherited price methods.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        private IPOSetting _poSetSrv = new POSetting();
        /// <summary>
        /// Used by CreateNewMaster to issue the sheet number for each new purchase order.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private ISysSettingService _sysSrv = new SysSettingService();
        private IOperGrantService _grantSrv = new OperGrantService();
        private ICache _cache = new Cache();
        private bool isJiaMengPurchase;
        private string _curOperId;
        private string _curBranchNo;
        
        /// <summary>
        /// 采购单审核单据验证器
        /// </summary>
        protected virtual IPOValidator Validator
        {
            get
            {
                // The "as" cast yields null instead of throwing if SheetValidator is not an
                // IPOValidator; the constructor below supplies a POValidator.
                return this.SheetValidator as IPOValidator;
            }
        }

        /// <summary>
        /// The POValidator passed here becomes SheetValidator in the base class, which is the
        /// object the Validator property casts and returns.
        /// </summary>
        public POAppService()
            : base(new POValidator())
        {
        }

        /// <summary>
        /// 新增前处理
        /// 1、计算小计
        /// 2、获取单号
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            // Every detail is reconciled before the base hook runs; an empty list simply skips to
            // the base call.
            foreach (t_pm_sheet_detail dtl in details)
            {
                // With AutoCalcPrice off, the subtotal is replaced by the unrounded product; a
                // missing price or quantity counts as zero through GetValueOrDefault.
                if (this.AutoCalcPrice == false)
                {
                    dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                }
                //判断小计重新计算
                if (dtl.valid_price.GetValueOrDefault() > decimal.Zero)
                {
                    // Signed gap between the subtotal as it stands and the exact price × quantity
                    // product; only its absolute size is compared.
                    decimal maxVal = dtl.sub_amt.GetValueOrDefault() - dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                    // Tolerance grows with quantity, e.g. qty 100 allows a gap of 0.005. A
                    // negative quantity makes the tolerance negative, so any such line is always
                    // recomputed and rounded.
                    decimal maxDis = dtl.real_qty.GetValueOrDefault() * (decimal)(0.00005);
                    //0.00005
                    if (Math.Abs(maxVal) > maxDis)
                    {
                        // When the stored subtotal is more than 0.00005 per unit away from price ×
                        // qty, it is replaced by price × qty rounded to 4 places.
                        // Example: price 2.5, qty 3, sub_amt 7.6 gives a gap of 0.1 against a
                        // tolerance of 0.00015, so sub_amt becomes 7.5.
                        dtl.sub_amt = decimal.Round(dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Called last, so the base hook receives details whose sub_amt values have already
            // been adjusted.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 更新前处理
        /// 1、计算小计
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are swapped for empty ones so the loops below do not
            // throw and the base hook receives non-null lists; deletedDetails is passed on
            // unchanged.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            // Applies the same subtotal rule as BeforeNewSave to the full detail list, then to the
            // added list and the updated list. A detail present in several lists is recalculated
            // again and ends with the same value.
            foreach (t_pm_sheet_detail item in details)
            {
                t_pm_sheet_detail dtl = item;
                if (this.AutoCalcPrice == false)
                {
                    dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                }
                //判断小计重新计算
                if (dtl.valid_price.GetValueOrDefault() > decimal.Zero)
                {
                    decimal maxVal = dtl.sub_amt.GetValueOrDefault() - dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                    decimal maxDis = dtl.real_qty.GetValueOrDefault() * (decimal)(0.00005);
                    //0.00005
                    if (Math.Abs(maxVal) > maxDis)
                    {
                        // Rounds to 4 decimals with AwayFromZero, e.g. price 1.23456 × qty 1 gives
                        // 1.2346 once the gap exceeds the tolerance.
                        dtl.sub_amt = decimal.Round(dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (t_pm_sheet_detail item in addedDetails)
            {
                t_pm_sheet_detail dtl = item;
                if (this.AutoCalcPrice == false)
                {
                    dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                }

                //判断小计重新计算
                if (dtl.valid_price.GetValueOrDefault() > decimal.Zero)
                {
                    decimal maxVal = dtl.sub_amt.GetValueOrDefault() - dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                    decimal maxDis = dtl.real_qty.GetValueOrDefault() * (decimal)(0.00005);
                    //0.00005
                    if (Math.Abs(maxVal) > maxDis)
                    {
                        dtl.sub_amt = decimal.Round(dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (t_pm_sheet_detail item in updatedDetails)
            {
                t_pm_sheet_detail dtl = item;
                if (this.AutoCalcPrice == false)
                {
                    dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                }

                //判断小计重新计算
                if (dtl.valid_price.GetValueOrDefault() > decimal.Zero)
                {
                    decimal maxVal = dtl.sub_amt.GetValueOrDefault() - dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
                    decimal maxDis = dtl.real_qty.GetValueOrDefault() * (decimal)(0.00005);
                    //0.00005
                    if (Math.Abs(maxVal) > maxDis)
                    {
                        dtl.sub_amt = decimal.Round(dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Base hook runs after all three lists have been reconciled.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }
        
        /// <summary>
        /// 返回新增采购单对象
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateNewMaster(POMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no master at all rather than an exception.
            if (dto == null)
                return null;
            // The sheet number is generated from prefix "PO" and the caller's branchNo, while
            // branch_no itself comes from the DTO; branch_flag also records the caller's branch.
            t_pm_sheet_master result = new t_pm_sheet_master()
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("PO",branchNo),//采购单号方法
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,//未审核
                order_status = OrderStatus.Not,
                db_no = "+",
                trans_no = "PO",
                audit_status = "0"
            };
            return result;
        }

        /// <summary>
        /// 返回修改采购单对象
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateUpdateMaster(POMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster, the DTO is read without a null check. Any update resets
            // approve_flag to NotApproved and stamps modified_date from the local clock.
            t_pm_sheet_master result = new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,//未审核
                trans_no = "PO"
            };
            return result;
        }

        /// <summary>
        /// 填充添加返回对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override void DealNewReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet_no, amount, print count and time_stamp from the entity
            // into the DTO, so the caller sees values produced by the new-save path rather than
            // the ones it sent.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 填充修改返回对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override void DealUpdateReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id comes from the entity, but modify_name is taken from the operName
            // argument, not from the entity.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建详情对象
        /// </summary>
        /// <param name="dtlDTO"></param>
        /// <returns></returns>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, PODetailDTO dto)
        {
            // The sheet number comes from the sheetNo argument, not the DTO; dto.price is stored
            // as valid_price, and order_qty and come_num always start at zero.
            t_pm_sheet_detail result = new t_pm_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sale_price = dto.sale_price,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.price,
                produce_date = dto.produce_date,
                item_barcode = dto.item_barcode,
                order_qty = 0,
                come_num = 0,
                package_ratio = dto.package_ratio
            };
            return result;
        }

        /// <summary>
        /// 采购单审核返回对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateApproveMaster(POMasterDTO dto, string operId, string branchNo)
        {
            // The approving operator is recorded as confirm_man and the approval time as work_date
            // from the local clock; approve_flag is set to Approved.
            if (dto == null)
                return null;
            t_pm_sheet_master result = new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                trans_no = "PO",
            };
            return result;
        }


        /// <summary>
        /// 作废采购单返回对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateStopMaster(POMasterDTO dto, string operId, string branchNo)
        {
            // Stopping only sets order_status to Stop plus the modifier fields; approve_flag is
            // left unset on this object.
            if (dto == null)
                return null;
            t_pm_sheet_master result = new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop,//审核前作废
            };
            return result;
        }

        /// <summary>
        /// 采购单作废处理返回对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id is taken from the operId argument here, whereas the update path reads it
            // from the entity.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        override protected POMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            POMasterDTO sheetMstRtn = new POMasterDTO();
            return sheetMstRtn;
        }
        #region 商品价格

        /// <summary>
        /// 获取进价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The "supplyNo" key must be present, since the dictionary indexer throws
            // KeyNotFoundException otherwise, and its value must be a string or null for the
            // dynamic cast to succeed at runtime.
            string supplyNo = (string)(dynamic)queryParams["supplyNo"];
            // Prices are resolved by the inherited GetValidPrice for this branch, supplier and
            // item list.
            List<PriceDTO> prices = base.GetValidPrice(branchNo,supplyNo, itemNos);
            return prices;
        }

        /// <summary>
        /// 获取物流供货价，按照物流门店供货价配置
        /// </summary>
        /// <param name="toBranchNo">物流门店</param>
        /// <param name="fromBranchNo">订货门店</param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Same key rule as above: "loginBranchNo" must exist and hold a string or null.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            // Calls the four-argument overload, passing the item list first followed by the
            // supplying branch, the ordering branch and the login branch.
            List<PriceDTO> prices = this.GetSchemePrice(itemNos,
                toBranchNo, fromBranchNo, loginBranchNo);
            return prices;
        }
        #endregion
    }
}
