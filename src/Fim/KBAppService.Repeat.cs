/*
 * Builds, totals, saves and approves KB sheets by overriding the hooks of BaseBusinessAppService.
 * Master and detail DTOs become t_kb_sheet_master and t_kb_sheet_detail entities. Before a new or
 * updated sheet is saved, the line kb_amt values are summed into the master's sheet_amt, and
 * SaveNew stores the lines before the master. Item lookups turn DistinctInnerItemInfo rows into
 * item or detail DTOs, fill in purchase, wholesale and sale prices, then refresh derived amounts:
 * price_balance is old_price minus new_price, and kb_amt is kb_qty times that balance. Private
 * helpers build payable and inventory flow rows from an approved master, and the footer methods
 * return one total row for grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class KBAppService:BaseBusinessAppService<KBMasterDTO, KBDetailDTO, KBOrderDTO, KBItemDTO,t_kb_sheet_master,t_kb_sheet_detail>
    {

        private IOperGrantService _grantSrv;
        /// <summary>
        /// Settings service; CreateBaseWhereExpr checks its UseMainSupply switch before it adds a
        /// supplier filter.
        /// </summary>
        private IPOSetting _poSetSrv;
        /// <summary>
        /// Issues the sheet number for a new master, under transaction code "KB" and the caller's
        /// branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// KBValidator goes to the base class; the three services are created once per instance and
        /// shared by all calls on it.
        /// </summary>
        public KBAppService() : base(new KBValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _poSetSrv = new POSetting();
        }

        /// <summary>
        /// Returns an empty DTO and copies nothing from the entity.
        /// </summary>
        protected override KBMasterDTO GetMasterDTO(t_kb_sheet_master master)
        {
            return new KBMasterDTO();
        }

        /// <summary>
        /// Always returns exactly one footer row labelled "合计". When there are lines, that row
        /// carries the sum of kb_amt with null amounts counted as 0. For example, 10, null and 5.5
        /// give 15.5. With null or no lines, kb_amt on the row stays unset.
        /// </summary>
        public override List<KBDetailDTO> GetFooterDTO(List<KBDetailDTO> details)
        {
            var footerDtoLst = new List<KBDetailDTO>();
            if (details != null && details.Count>0)
            {
                var amt = 0.00M;
                foreach (var d in details)
                {
                    amt+=d.kb_amt.GetValueOrDefault();
                }
                var dtoCount = new KBDetailDTO { item_no = "合计", kb_amt = amt };
                footerDtoLst.Add(dtoCount);
            }
            // Only reached with null or empty input, so the grid still gets a total row.
            if (footerDtoLst.Count == 0)
            {
                var dtoCount = new KBDetailDTO { item_no = "合计" };
                footerDtoLst.Add(dtoCount);
            }
            return footerDtoLst;
        }

        /// <summary>
        /// The base hook runs first, then sheet_amt is replaced by the sum of the lines, so any
        /// value the client sent is overwritten.
        /// </summary>
        protected override void BeforeNewSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            //明细对象的货款合计赋值给Master
            decimal? amt = 0;
            // details is iterated without a null check, so callers must pass a list, which may be
            // empty; an empty list gives a sheet_amt of 0.
            foreach (var d in details)
            {
                amt = amt + (d.kb_amt ?? 0);
            }
            master.sheet_amt = amt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise the new master always starts not approved, with
        /// audit_status "0", trans_no "KB" and kb_type "0". The branch_flag is the caller's branch,
        /// and the sheet number is freshly issued from _sheetNoSrv. kb_type "0" is the value
        /// AfterApprove later checks before it updates branch prices.
        /// </summary>
        protected override t_kb_sheet_master CreateNewMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var tmp = new t_kb_sheet_master
            {
                voucher_no = dto.voucher_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.supcust_no,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("KB", branchNo),
                trans_no = "KB",
                audit_status = "0",
                branch_flag = branchNo,
                kb_type="0"
            };
            return tmp;
        }

        /// <summary>
        /// Copies the saved master's generated values (sheet number, time stamp, recomputed total,
        /// print count) back to the DTO returned after a new save. The operator fields come from
        /// the call, not the entity.
        /// </summary>
        protected override void DealNewReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num= master.print_num;
        }

        /// <summary>
        /// Same copy-back as after a new save. sheet_amt here holds the total that BeforeUpdateSave
        /// recomputed.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num=master.print_num;
        }

        /// <summary>
        /// dto is used without a null check. The sheet_no comes from the DTO, so the update targets
        /// the existing sheet. approve_flag is reset to not approved, and branch_flag is taken from
        /// the caller's branch, not the DTO.
        /// </summary>
        protected override t_kb_sheet_master CreateUpdateMaster(KBMasterDTO dto, string operId, string branchNo)
        {
        
            var tmp = new t_kb_sheet_master
            {
                voucher_no = dto.voucher_no,
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag=branchNo,
                memo = dto.memo,
                supcust_no = dto.supcust_no,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
                
            };
            return tmp;
        }

        /// <summary>
        /// price_balance is recomputed from the two prices with null read as 0, so a client value
        /// is ignored. For example, old 12 and new null give 12. kb_amt is copied as sent and not
        /// rederived here.
        /// </summary>
        protected override t_kb_sheet_detail CreateDetail(string sheetNo, KBDetailDTO dto)
        {
           
            var tmp = new t_kb_sheet_detail
            {
                    flow_id = dto.flow_id,
                    row_id = dto.row_id,
                    sheet_no = sheetNo,
                    item_no = dto.item_no,
                    kb_amt = dto.kb_amt,
                    kb_qty = dto.kb_qty,
                    new_price = dto.new_price,
                    old_price = dto.old_price,
                    price_balance = (dto.old_price ?? 0) - (dto.new_price ?? 0)
            };
            return tmp;
        }

        /// <summary>
        /// Same total rule as BeforeNewSave, applied to the full detail list after the base update
        /// hook, not to the added or changed subsets.
        /// </summary>
        protected override void BeforeUpdateSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, List<t_kb_sheet_detail> addedDetails, List<t_kb_sheet_detail> deletedDetails, List<t_kb_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            //明细对象的货款合计赋值给Master
            decimal? amt = 0;
            foreach (var d in details)
            {
                amt = amt + (d.kb_amt ?? 0);
            }
            master.sheet_amt = amt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it stamps approval with the approving operator as
        /// confirm_man and the current server time as work_date. kb_type is copied from the DTO,
        /// and it decides later whether branch prices are updated.
        /// </summary>
        protected override t_kb_sheet_master CreateApproveMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var tmp = new t_kb_sheet_master
            {
                sheet_no = dto.sheet_no,
                trans_no = "KB",
                supcust_no = dto.supcust_no,
                voucher_no = dto.voucher_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                kb_type=dto.kb_type
            };
            return tmp;
        }

        /// <summary>
        /// The lines are added and saved first, then the master in a second save. With null or
        /// empty details only the master is stored. Any exception is caught, its message goes to
        /// err and the method returns false.
        /// </summary>
        protected override bool SaveNew(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count>0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Marks the returned DTO as approved and copies the approval time and time stamp. The
        /// confirming operator's id and name come from the call.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName=operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }


        /// <summary>
        /// Rederives the scanned line's amounts in order, because each step feeds the next. sub_amt
        /// is price times real_qty. Null prices become 0. A null or non-positive kb_qty becomes 0,
        /// since a lifted comparison with null is false. Then price_balance = old - new, and kb_amt
        /// = kb_qty × balance. For example, old 10, new 8 and kb_qty 5 give a balance of 2 and
        /// kb_amt 10; kb_qty -3 gives kb_amt 0.
        /// </summary>
        protected override void RefreshScanDetailDTO(KBDetailDTO d)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.old_price = d.old_price ?? 0;
            d.new_price = d.new_price ?? 0;
            d.kb_qty = d.kb_qty > 0 ? d.kb_qty??0 : 0;
            d.price_balance = d.old_price - d.new_price;
            d.kb_amt = (d.kb_qty ?? 0) * (d.price_balance ?? 0);
        }

        /// <summary>
        /// Only fills defaults for the item popup. price_balance is not derived from the prices
        /// here; it stays as given or 0.
        /// </summary>
        protected override void RefreshItemDTO(KBItemDTO d)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.old_price =d.old_price??0;
            d.new_price =d.new_price??0;
            d.price_balance = d.price_balance ?? 0;
        }

        /// <summary>
        /// Replaces nulls with 0 on imported lines and computes sub_amt. Unlike
        /// RefreshScanDetailDTO, it does not recompute price_balance or kb_amt from the prices.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO detDTO)
        {
            detDTO.sub_amt = (detDTO.price ?? 0) * (detDTO.real_qty ?? 0);
            detDTO.old_price = detDTO.old_price ?? 0;
            detDTO.new_price = detDTO.new_price ?? 0;
            detDTO.kb_qty = detDTO.kb_qty ?? 0;
            detDTO.price_balance = detDTO.price_balance ?? 0;
            detDTO.kb_amt = detDTO.kb_amt ?? 0;
        }

        /// <summary>
        /// Only the mapped destinations kb_qty, real_qty and price are read from the row; any other
        /// mapped column is ignored.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "kb_qty":
                        d.kb_qty = importData[map.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                }
            }
            // spec defaults to 1 when null or 0.
            d.large_qty = d.real_qty.GetValueOrDefault()/(d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.price_balance = d.price_balance ?? 0;
            d.kb_amt = d.kb_amt ?? 0;
        
        }

        /// <summary>
        /// A straight field copy for the item popup. purchase_spec and purchase_tax feed spec and
        /// tax, and avg_cost becomes cost_price.
        /// </summary>
        protected override KBItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDTO = new KBItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
            };
            return itemDTO;
        }

        /// <summary>
        /// Starts a detail line with all quantities, amounts and both prices at 0. The prices are
        /// filled in later by CompletePriceInfo and the amounts by a refresh.
        /// </summary>
        protected override KBDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new KBDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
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
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
                combine_sta=item.combine_sta,
                kb_qty=0,
                kb_amt=0,
                old_price=0,
                new_price=0
            };
        }

        /// <summary>
        /// Item entry, scan, select and import all share the same base filters.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// queryParams must contain "supplyNo", or the indexer throws KeyNotFoundException. The
        /// item's price becomes the first valid purchase price, replaced by the wholesale price
        /// when that is present. sale_price comes from the price base with type "2".
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string supNo = (string)queryParams["supplyNo"];
            var priceLst = GetValidPrice(stockNo, supNo, new List<string> { item.item_no });
            // Any exception from the wholesale lookup or the replacement is swallowed, so purchase
            // prices that were not yet replaced stay as fetched.
            try
            {
                var pfPrice = GetValidPriceAfterPF(stockNo, supNo, new List<string> { item.item_no });
                priceLst.ForEach((t) =>
                {
                    var price = pfPrice.FirstOrDefault(p => p.item_no == t.item_no).price;
                    t.price = price.HasValue ? price.Value : t.price;
                });
            }
            catch (Exception)
            {
            }


            //售价
            var sSalePrice = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            // With no valid purchase price, item.price keeps the value it arrived with.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            if (sSalePrice.Any())
            {
                item.sale_price = sSalePrice.First().price;
            }
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Batch version for detail lines. A missing "supplyNo" key means an empty supplier. Each
        /// line's price is its purchase price, overridden by a non-null wholesale price, and
        /// cost_price is the average cost. A line with no match gets the default of the selected
        /// price, because FirstOrDefault is used.
        /// </summary>
        public override void CompletePriceInfo(List<KBDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var supNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
            List<PriceDTO> priceLst = GetValidPrice(stockNo, supNo, itemNos);
            var pfPriceLst = new List<PriceDTON>();
            // Wholesale lookup failures are swallowed, leaving the empty list, so lines fall back
            // to purchase prices.
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, supNo, itemNos);
            }
            catch (Exception)
            {
            }

            //售价
            var sSalePrice = getItemPriceBase(itemNos, stockNo, "2");
            var costPriceList = GetAvgCost(itemNos, stockNo);

            items.ForEach(p =>
                {
                    p.price = priceLst.Where(s => s.item_no == p.item_no).Select(s => s.price).FirstOrDefault();
                    var itemPfPrice = pfPriceLst.Where(s => s.item_no == p.item_no).Select(s => s.price).FirstOrDefault();
                    p.price = itemPfPrice ?? p.price;
                    p.cost_price = costPriceList.Where(s => s.item_no == p.item_no).Select(s => s.price).FirstOrDefault();
                });
        }

        /// <summary>
        /// Single-line version used for scans; "supplyNo" must be present. kb_qty is set to the
        /// branch stock quantity and old_price to the first purchase price. new_price prefers the
        /// wholesale price, then the purchase price, then 0. Wholesale lookup errors are not caught
        /// here.
        /// </summary>
        protected virtual void CompletePriceInfo(KBDetailDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var supNo = (string)queryParams["supplyNo"];
            var priceLst = GetValidPrice(stockNo, supNo, new List<string> { item.item_no });
            var pfPrice = GetValidPriceAfterPF(stockNo, supNo, new List<string> { item.item_no });

            //售价
            var sSalePrice = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            item.kb_qty = base.getBranchStockQty(item.item_no, stockNo);
            if (priceLst.Any())
            {
                item.old_price = priceLst.First().price;
            }
            // For example, with no wholesale price and a purchase price of 9, both old_price and
            // new_price become 9, which makes price_balance 0.
            var newp = pfPrice.Select(p => p.price).FirstOrDefault();
            if (!newp.HasValue)
            {
                if (priceLst.Any())
                    newp = priceLst.First().price;
                else
                    newp = 0;
            }
            item.new_price = newp;
        }

      

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }


        #region 导入引入单据

        /// <summary>
        /// voucherNo must be non-empty. pageIndex may be null or at least 0, and pageSize may be
        /// null or above 0; anything else throws. total receives the full row count from
        /// GetInnerDetails, and the returned list is never null.
        /// </summary>
        public override List<KBDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex",
                    string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize",
                    string.Format(Message.ArgOutOfRange, ">0"));


            var detailDtoLst = new List<KBDetailDTO>();

            var detailsLst = GetInnerDetails(voucherNo, pageIndex, pageSize, out total);
            var innerDtoLst = ConvertVoucher2DetailDTO(detailsLst, branchNo);
            if (innerDtoLst != null && innerDtoLst.Count > 0)
            {
                detailDtoLst.AddRange(innerDtoLst);
            }
            return detailDtoLst;
        }

        #endregion

        #region 导出明细表

        /// <summary>
        /// Fills the caller's DataTable with this sheet's lines for export. A blank sheet number or
        /// a sheet with no lines sets error and returns false. A null sheetNo throws at Trim.
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            List<KBDetailDTO> dt2 = GetDetailNewBySheetNo(sheetNo.Trim());
            if (dt2.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            else
            {
                // Merge adds the DTO columns to dt, and then the known columns are moved to the
                // front in a fixed order, from item_no at 0 to kb_amt at 6.
                dt.Merge(dt2.ToDataTable());
                dt.Columns["item_no"].SetOrdinal(0);
                 if (dt.Columns.Contains("item_name"))
                dt.Columns["item_name"].SetOrdinal(1);
                if (dt.Columns.Contains("old_price"))
                dt.Columns["old_price"].SetOrdinal(2);
               if (dt.Columns.Contains("new_price"))
                dt.Columns["new_price"].SetOrdinal(3);
               if (dt.Columns.Contains("price_balance"))
                dt.Columns["price_balance"].SetOrdinal(4);
               if (dt.Columns.Contains("kb_qty"))
                dt.Columns["kb_qty"].SetOrdinal(5);
               if (dt.Columns.Contains("kb_amt"))
                dt.Columns["kb_amt"].SetOrdinal(6);
                // Checks the merged table itself, so it also fails if the merge added no rows.
                if(dt.Rows.Count==0)
                {
                        error = "没有查询到任何数据！";
                        return false;
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Builds one payable flow row for the approved sheet. should_amt is the negated sheet
        /// total, so a sheet_amt of 10 gives -10, and a null total gives 0. The date is the
        /// approval work_date. Save errors go to err with a false result.
        /// </summary>
        private bool InsertFmFlowAfterApprove(t_kb_sheet_master master, ref string err)
        {
            bool result = false;
            t_fm_recpay_flow flow = new t_fm_recpay_flow() { pay_type =-1, voucher_no = master.sheet_no, trans_no = "KB" , should_amt = -1 * (master.sheet_amt??0), sheet_amt = 0, already_amt = 0, tax_amt=0, sale_way = "A", oper_date = master.work_date, settle_flag = "0", supcust_no = master.supcust_no, pay_way = "A", branch_no = master.branch_no, acc_type = "S", memo = master.memo,check_flag="0",coin_no="RMB",com_flag="0"};
            try
            {
                Repository.Add(flow);
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Builds one inventory flow row per line and saves them all in one call. real_qty and
        /// pre_qnty are kb_qty, price is the negated price_balance and cost_price is new_price. For
        /// example, kb_qty 5 with a balance of 2 gives a price of -2 and a sheet_amt of -10.
        /// </summary>
        private bool InsertImFlowAfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            List<t_im_flow> flows = new List<t_im_flow>();
            t_im_flow flow;
            foreach (var detail in details)
            {
                flow = new t_im_flow();
                flow.voucher_no = master.sheet_no;
                flow.oper_date = master.work_date;
                flow.trans_no = master.trans_no;
                flow.branch_no = master.branch_no;
                flow.db_no = "+";
                flow.oper_id = master.confirm_man;
                flow.oper_date = master.work_date;
                flow.item_no = detail.item_no;


                flow.real_qty = detail.kb_qty;
                flow.price = -detail.price_balance;
                flow.cost_price = detail.new_price;
                // Must follow the real_qty and price assignments, since it multiplies the flow's
                // own fields; a null on either side gives null.
                flow.sheet_amt = flow.real_qty * flow.price;
                flow.pre_qnty = detail.kb_qty;
                flow.com_flag = "0";
                flow.sale_way = master.kb_type;

              
                flows.Add(flow);
            }
            // Any exception is caught and its message put in err, and the method returns false.
            try
            {
                Repository.Add(flows);
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return result;
        }

        #region 订单合计
        /// <summary>
        /// Same single-total-row rule as GetFooterDTO, but summing sheet_amt over sheet summaries
        /// and labelling sheet_no. Empty or null input gives a row with no amount.
        /// </summary>
        public List<KBOrderDTO> GetOrderFooterDTO(List<KBOrderDTO> orders)
        {
            var footerOrderDTOLst = new List<KBOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal amt = 0;
                foreach (var d in orders)
                {
                    amt += d.sheet_amt ?? 0;
                }
                var orderDtoCount = new KBOrderDTO { sheet_no = "合计", sheet_amt = amt };
                footerOrderDTOLst.Add(orderDtoCount);
            }
            if (footerOrderDTOLst.Count == 0)
            {
                var orderDtoCount = new KBOrderDTO { sheet_no = "合计" };
                footerOrderDTOLst.Add(orderDtoCount);
            }
            return footerOrderDTOLst;
        }
        #endregion
    }
}
