/*
 * Handles ZO purchase sheets. It maps master and detail DTOs to t_zm_sheet_master and
 * t_zm_sheet_detail rows for the generic PurchaseBusinessAppService save pipeline, and corrects
 * each line amount before a new or updated save is persisted. Item pickers and reference panels
 * get their purchase prices, sale prices, costs, stock and last-purchase figures from base-class
 * lookups and one direct query on approved ZO sheets. The class also builds the paged detail SQL
 * and the import parameters the base class runs, item-selection lists with a one-shot cache,
 * sorted voucher lists for DY and ZO, a one-row totals footer and an HTML receipt. Helper services
 * are created once per instance in the constructor and shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Data.SqlClient;
using System.Data;
using ExcelHelper = EVMETOR.ESHOP5.Common.ExcelHelper;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService : PurchaseBusinessAppService<ZOMasterDTO, ZODetailDTO, ZOOrderDTO, ZOItemDTO, t_zm_sheet_master, t_zm_sheet_detail>
    {
        /// <summary>
        /// Collaborators built in the constructor, so each instance owns its own set; _sheetNoSrv
        /// supplies the sheet number in CreateNewMaster.
        /// </summary>
        private IPOSetting _poSetSrv;
        private IDOSetting _doSetSrv;
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSrv;
        private IOperGrantService _grantSrv;

        /// <summary>
        /// Per-instance cache that LoadSelectItems reads item lists from; a hit is removed as soon
        /// as it is read, so one stored list serves a single request.
        /// </summary>
        private ICache _cache;

        private bool isJiaMengPurchase;
        private string _curOperId;
        private string _curBranchNo;

        /// <summary>
        /// The base receives a ZOValidator, which is why the Validator property can cast
        /// SheetValidator back to IZOValidator; the helper services are then ready before any save
        /// or lookup runs.
        /// </summary>
        public ZOAppService()
            : base(new ZOValidator())
        {
            _doSetSrv = new DOSetting();
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }

        /// <summary>
        /// Typed view of the base SheetValidator. The cast holds because the constructor supplies a
        /// ZOValidator; a subclass that swaps the validator must keep it an IZOValidator, or this
        /// getter throws InvalidCastException.
        /// </summary>
        protected virtual IZOValidator Validator
        {
            get { return (IZOValidator)SheetValidator; }
        }

        /// <summary>
        /// Runs before the base save of a new sheet and brings each line's sub_amt back in line
        /// with valid_price × real_qty; the base hook is called after the loop, so it sees the
        /// corrected amounts.
        /// </summary>
        protected override void BeforeNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var item in details)
            {
                // With AutoCalcPrice off, the amount is overwritten with the exact product, so the
                // tolerance check below finds a difference of 0 and changes nothing; the check
                // only alters lines when AutoCalcPrice is on and sub_amt came from the client.
                if (!AutoCalcPrice)
                    item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                // Lines whose price is zero, negative or missing keep their sub_amt as sent, even
                // when it disagrees with price × quantity.
                if (item.valid_price.GetValueOrDefault() > 0)
                {
                    var price = item.sub_amt.GetValueOrDefault() - item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                    // The allowed drift grows with quantity at 0.00005 per unit, e.g. 0.005 for
                    // 100 units or 0.0005 for 10 units; for a quantity of 0 any nonzero difference
                    // is past the limit.
                    var max = item.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(price) > max)
                    {
                        // Past the limit, the amount becomes price × qty rounded to 4 places (half
                        // away from zero). With price 1.2345, qty 100 and sub_amt
                        // 123.46, the difference 0.01 exceeds 0.005, so sub_amt becomes 123.45.
                        item.sub_amt = Math.Round(item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                        
                }
            }
            // Called last so base validation and persistence work on the adjusted line amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same amount rule as BeforeNewSave, in turn, to the full detail list, the
        /// added lines and the updated lines. Deleted lines are passed to the base untouched.
        /// </summary>
        protected override void BeforeUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists, so the loops below need no null
            // checks and the base hook always receives non-null lists for these two.
            if (addedDetails == null)
            {
                addedDetails = new List<t_zm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_zm_sheet_detail>();
            }
            // A line object that appears in more than one list is processed more than once; a
            // second pass gives the same sub_amt, because the exact or rounded product it set is
            // reproduced.
            foreach (var d in details)
            {
                var detail = d;
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (detail.valid_price.GetValueOrDefault() > 0)
                {
                    var price = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    var max = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(price) > max)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Added lines follow the same rule, so a line inserted during editing is held to the
            // same tolerance as one saved when the sheet was created.
            foreach (var a in addedDetails)
            {
                var detail = a;
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                if (detail.valid_price.GetValueOrDefault() > 0)
                {
                    var price = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    var max = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(price) > max)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Updated lines get the same correction, so an edited price or quantity cannot leave a
            // stale amount.
            foreach (var u in updatedDetails)
            {
                var detail = u;
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();

                if (detail.valid_price.GetValueOrDefault() > 0)
                {
                    var price = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    var max = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(price) > max)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }


            // Receives the possibly replaced lists, so added and updated lines are never null for
            // the base implementation.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Builds the row for a new sheet; a null DTO yields null. The sheet number comes from the
        /// sheet-number service for the "ZO" prefix and the login branch (the branchNo argument),
        /// and branch_flag also records that login branch, while branch_no is the branch chosen on
        /// the sheet. The operator is both oper_id and order_man, and the approval and order status
        /// start at their initial values.
        /// </summary>
        protected override t_zm_sheet_master CreateNewMaster(ZOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_zm_sheet_master master = new t_zm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = operId,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sp_flag = "3",
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("ZO", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "+",
                trans_no = "ZO"
            };
            return master;
        }
        
        /// <summary>
        /// Builds the row used to update an existing sheet, keyed by dto.sheet_no. Unlike
        /// CreateNewMaster, it takes order_man from the DTO, stamps modified_id and modified_date,
        /// and leaves oper_id, sp_flag, db_no and order_status unset. approve_flag is reset to not
        /// approved on every edit, and time_stamp is carried over exactly as the client sent it.
        /// </summary>
        protected override t_zm_sheet_master CreateUpdateMaster(ZOMasterDTO dto, string operId, string branchNo)
        {
            t_zm_sheet_master master = new t_zm_sheet_master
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
                approve_flag = ApproveFlag.NotApproved,
                trans_no = "ZO",
                voucher_no = dto.voucher_no
            };
            return master;
        }

        /// <summary>
        /// Copies the values produced while saving (the generated sheet_no, sheet_amt, print_num
        /// and time_stamp) back into the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ZOMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.voucher_no = master.voucher_no;
        }

        /// <summary>
        /// After an update only the modification fields, time_stamp and voucher_no are refreshed;
        /// modify_name is the operator name passed in, not a value read from the row.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ZOMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.voucher_no = master.voucher_no;
        }

        /// <summary>
        /// Maps one detail DTO to a row of the given sheet. The DTO's price becomes valid_price,
        /// which the save hooks then use to check sub_amt.
        /// </summary>
        protected override t_zm_sheet_detail CreateDetail(string sheetNo, ZODetailDTO dto)
        {
            t_zm_sheet_detail detail = new t_zm_sheet_detail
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
                orgi_price = dto.orgi_price,
                valid_date = dto.valid_date
            };
            return detail;
        }





        protected override ZOMasterDTO GetMasterDTO(t_zm_sheet_master master)
        {
            return new ZOMasterDTO();
        }

        /// <summary>
        /// Reads the supplier from queryParams["supplyNo"]. The key must exist and its value must
        /// be a string, otherwise the indexer or the cast throws. Prices come from the base
        /// GetValidPrice for the branch and supplier.
        /// </summary>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string supplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> priceLst = GetValidPrice(branchNo, supplyNo, itemNos);
            return priceLst;
        }

        /// <summary>
        /// Pulls loginBranchNo from queryParams (key required, string value) and forwards to the
        /// overload that takes the item list first, with the target and source branches.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo,string fromBranchNo,Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> priceLst = GetSchemePrice(itemNos,toBranchNo,fromBranchNo,loginBranchNo);
            return priceLst;
        }

        /// <summary>
        /// Fills the reference panel for one item: the purchase price for the branch and supplier,
        /// the sale price (type "2") for the login branch, then the quantity, price and date of the
        /// latest approved ZO line at that branch. Missing branchNo or supplyNo keys become empty
        /// strings instead of errors.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            var supcustNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            List<PriceDTO> priceLst = GetValidPrice(branchNo, supcustNo, new List<string> { obj.item_no });

            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
  

            // Only the first price row is taken; an empty result leaves obj.price and
            // obj.sale_price as they were.
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }

            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
            
            // Takes the newest approved ZO sheet at the branch that contains the item, ordered by
            // work_date descending. Because the filter tests b.item_no, only masters with a
            // matching detail line can qualify.
            string sql = @"select top 1 b.real_qty,b.valid_price,a.work_date  from t_zm_sheet_master a  with(nolock) 
						left join t_zm_sheet_detail b with(nolock)  on  a.sheet_no=b.sheet_no

						where b.item_no=@itemNo and a.approve_flag='1'  and trans_no='ZO'  and a.branch_no = @branchNo 

						order by a.work_date desc ";
            // Null item or branch numbers are sent as empty strings.
            var lastInRes = Repository.Database.SqlQuery<RefInfoDto>(sql,
                new SqlParameter("@itemNo", obj.item_no ?? ""),
                new SqlParameter("@branchNo", branchNo ?? "")).ToList();
            // With no earlier approved purchase, last_qty, last_valid_price and last_date keep
            // whatever obj already held.
            if (lastInRes.Count > 0)
            {
                var lastIn = lastInRes.FirstOrDefault();
                obj.last_qty = lastIn.real_qty;
                obj.last_valid_price = lastIn.valid_price;
                obj.last_date = lastIn.work_date; 
            }

        }

        /// <summary>
        /// Stock quantity for the item at the branch given in queryParams; a missing key queries
        /// with an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Sets uncollected to 0 for every item; the branch, item and query parameters do not
        /// change the result.
        /// </summary>
        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo,
        string itemNo, Dictionary<string, object> queryParams)
        {
            var cur = DateTime.Now.Date;
            obj.uncollected = 0;
        }

        /// <summary>
        /// Unlike the other reference fillers, this one expects each value to be a Json.NET JToken,
        /// and a plain string would fail the cast. The supplier key is spelled "SupcustNo" with a
        /// capital S, and history is requested for sheet type "PI".
        /// </summary>
        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string itemNo = ((JToken)queryParams["itemNo"]).ToObject<string>();
            string branchNo = ((JToken)queryParams["branchNo"]).ToObject<string>();
            string supcustNo = ((JToken)queryParams["SupcustNo"]).ToObject<string>();

            obj.HistoryPrice = GetHistoryPrice(itemNo, "PI", supcustNo, branchNo);
        }

        /// <summary>
        /// Puts a fixed Chinese label in front of the name generated by the base class.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "直配订单" + fileName;
            return fileName;
        }

        /// <summary>
        /// Same fixed label prefix for the item-number export file.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "直配订单" + fileName;
            return fileName;
        }

        /// <summary>
        /// Builds the grid's totals row, summing each numeric column with nulls counted as 0 and
        /// putting a fixed Chinese label in item_no. Exactly one row is returned in every case; for
        /// null or empty input that row carries only the label, and its totals keep the DTO
        /// defaults.
        /// </summary>
        public override List<ZODetailDTO> GetFooterDTO(List<ZODetailDTO> details)
        {
            var dtos = new List<ZODetailDTO>();
            if (details != null && details.Count > 0)
            {
                var large_qty = 0.00M;
                var real_qty = 0.00M;
                var send_qty = 0.00M;
                var sub_amt = 0.00M;
                var sale_total = 0.00M;
                var tax_amt = 0.00M;
                var sale_amt = 0.00M;
                var in_amt = 0.00M;

                // For example, real_qty values 3, null and 2.5 add up to 5.5 because null
                // contributes 0.
                foreach (var singleDetail in details)
                {
                    large_qty += singleDetail.large_qty.GetValueOrDefault(0);
                    real_qty += singleDetail.real_qty.GetValueOrDefault(0);
                    send_qty += singleDetail.send_qty.GetValueOrDefault(0);
                    sub_amt += singleDetail.sub_amt.GetValueOrDefault(0);
                    sale_total += singleDetail.sale_total.GetValueOrDefault(0);
                    tax_amt += singleDetail.tax_amt.GetValueOrDefault(0);
                    sale_amt += singleDetail.sale_amt.GetValueOrDefault(0);
                    in_amt += singleDetail.in_amt.GetValueOrDefault(0);
                }

                var dto = new ZODetailDTO();
                dto.item_no = "合计";
                dto.large_qty = large_qty;
                dto.real_qty = real_qty;
                dto.send_qty = send_qty;
                dto.sub_amt = sub_amt;
                dto.sale_total = sale_total;
                dto.tax_amt = tax_amt;
                dto.sale_amt = sale_amt;
                dto.in_amt = in_amt;
                dtos.Add(dto);
            }

            if (dtos.Count == 0)
            {
                var dto = new ZODetailDTO();
                dto.item_no = "合计";
                dtos.Add(dto);
            }

            return dtos;
        }

        #region  SelectGoods
        /// <summary>
        /// The on-enter, scan, select and import lookups in this class all delegate to
        /// CreateBaseWhereExpr, so item filtering is the same on every entry path.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills price and sale_price for one picked item, and returns early when the item, its
        /// number or the operator id is empty. The base purchase price is set first and then
        /// replaced by the GetValidPriceAfterPF price when that call returns a value for the item.
        /// Any exception from that call is swallowed, which leaves the first price in place.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo,
           Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;

            var supplyNo = Convert.ToString( queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : ""); ;
            var itemNos = new List<string>() { item.item_no };
            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var tranListPriceInfo = new List<PriceDTON>();
           
    
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            // The catch leaves tranListPriceInfo as the empty list created above, so the override
            // step below is skipped.
            try
            {
                tranListPriceInfo = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }catch(Exception){
            }

            salePriceLst = getItemPriceBase (itemNos,stockNo,"2");

            // First with a predicate throws InvalidOperationException when the lookup returns rows
            // but none for this item, so every non-empty lookup result must contain the requested
            // item.
            if (priceLst != null && priceLst.Count > 0)
            {
                 item.price = priceLst.First(s => s.item_no == item.item_no).price;
            }
            if(tranListPriceInfo != null && tranListPriceInfo.Count > 0)
            {
                decimal? price = tranListPriceInfo.First(s => s.item_no == item.item_no).price;

                // A null override price keeps the purchase price found by GetValidPrice.
                if (price.HasValue) item.price = price;
                
            }
            if (salePriceLst != null && salePriceLst.Count > 0)
            {
                item.sale_price = salePriceLst.First(s => s.item_no == item.item_no).price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        /// <summary>
        /// Batch version for grid rows. It makes one lookup each for purchase prices, sale prices
        /// (type "2") and average costs, all keyed by stockNo, then matches rows by item_no. It
        /// does not apply the GetValidPriceAfterPF override. Null or empty input, or an empty
        /// operator id, returns without changes.
        /// </summary>
        public override void CompletePriceInfo(List<ZODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
                return;

            var itemNos = items.Select(p => p.item_no).ToList();

            var supplyNo = Convert.ToString( queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : ""); ;

            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var costPriceList = new List<PriceDTO>();
            var tranListPriceInfo = new List<PriceDTON>();

            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            costPriceList = GetAvgCost(itemNos, stockNo);
         
            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                // item_price mirrors price after the lookup, including when the lookup was empty
                // and the row kept its existing price.
                p.item_price = p.price;

                if (salePriceLst != null && salePriceLst.Count > 0)
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;

                // A non-empty lookup that lacks a row's item makes First throw, exactly as for
                // prices above.
                if (costPriceList != null && costPriceList.Count > 0)
                    p.cost_price=costPriceList.First(s => s.item_no == p.item_no).price;

            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #region Check Grant

        #endregion

        #region POSetting







        #endregion

        #region 【验证商品可用性】




        #endregion


        /// <summary>
        /// Dispatches on sheetType: "DY" and "ZO" each run their own query, and only the ZO path
        /// receives allstatus. Any other value returns an empty list with total 0.
        /// </summary>
        public List<DOVoucherNoDTO> QuerySheetNoList(string sheetType, string loginBranchNo,string tradeType,string query, string orderBy, bool asc, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null,bool allstatus=false)
        {
            total = 0;
            var dtos = new List<DOVoucherNoDTO>();
            switch (sheetType)
            {
                case "DY":
                    return QuerySheetNoListForDY(tradeType,loginBranchNo, isArea, areaNo, query, orderBy, asc, pageIndex, pageSize, out total, null);
                case "ZO":
                    return QuerySheetNoListForZO(tradeType, loginBranchNo, isArea, areaNo, query, orderBy, asc, pageIndex, pageSize, out total,null,allstatus);
            }
            return dtos;
        }

        /// <summary>
        /// Adds an ordering to a query that has not run yet. A null, empty or unrecognised sort key
        /// returns the query unchanged, and asc false (the default) sorts descending.
        /// </summary>
        public  IQueryable<DOVoucherNoDTO> SortSheetNoListDY(IQueryable<DOVoucherNoDTO> dtos, string sort = null, bool asc = false)
        {
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        dtos = asc ? dtos.OrderBy(e => e.sheet_no) : dtos.OrderByDescending(e => e.sheet_no);
                        break;
                    case "order_status":
                        dtos = asc ? dtos.OrderBy(e => e.order_status) : dtos.OrderByDescending(e => e.order_status);
                        break;
                    case "branch_name":
                        dtos = asc ? dtos.OrderBy(e => e.branch_name) : dtos.OrderByDescending(e => e.branch_name);
                        break;                 
                    // d_branch_name is accepted only in this DY variant.
                    case "d_branch_name":
                        dtos = asc ? dtos.OrderBy(e => e.d_branch_name) : dtos.OrderByDescending(e => e.d_branch_name);
                        break;
                    case "Used_VoucherText":
                        dtos = asc ? dtos.OrderBy(e => e.Used_VoucherText) : dtos.OrderByDescending(e => e.Used_VoucherText);
                        break;    
                    case "memo":
                        dtos = asc ? dtos.OrderBy(e => e.memo) : dtos.OrderByDescending(e => e.memo);
                        break;
                    case "Used_Voucher":
                        dtos = asc ? dtos.OrderBy(e => e.Used_Voucher) : dtos.OrderByDescending(e => e.Used_Voucher);
                        break;
                    case "oper_date":
                        dtos = asc ? dtos.OrderBy(e => e.Used_Voucher) : dtos.OrderByDescending(e => e.Used_Voucher);
                        break;
                    case "work_date":
                        dtos = asc ? dtos.OrderBy(e => e.work_date) : dtos.OrderByDescending(e => e.work_date);
                        break;
                    case "supply_name":
                        dtos = asc ? dtos.OrderBy(e => e.supply_name) : dtos.OrderByDescending(e => e.supply_name);
                        break;
                }
            }
            return dtos;
        }

        /// <summary>
        /// Same key-to-column mapping as SortSheetNoListDY without d_branch_name, so that key
        /// leaves a ZO list in its original order.
        /// </summary>
        public IQueryable<DOVoucherNoDTO> SortSheetNoListZO(IQueryable<DOVoucherNoDTO> dtos, string sort = null, bool asc = false)
        {
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        dtos = asc ? dtos.OrderBy(e => e.sheet_no) : dtos.OrderByDescending(e => e.sheet_no);
                        break;
                    case "order_status":
                        dtos = asc ? dtos.OrderBy(e => e.order_status) : dtos.OrderByDescending(e => e.order_status);
                        break;
                    case "branch_name":
                        dtos = asc ? dtos.OrderBy(e => e.branch_name) : dtos.OrderByDescending(e => e.branch_name);
                        break;                  
                    case "Used_VoucherText":
                        dtos = asc ? dtos.OrderBy(e => e.Used_VoucherText) : dtos.OrderByDescending(e => e.Used_VoucherText);
                        break;
                    case "memo":
                        dtos = asc ? dtos.OrderBy(e => e.memo) : dtos.OrderByDescending(e => e.memo);
                        break;
                    case "Used_Voucher":
                        dtos = asc ? dtos.OrderBy(e => e.Used_Voucher) : dtos.OrderByDescending(e => e.Used_Voucher);
                        break;
                    case "oper_date":
                        dtos = asc ? dtos.OrderBy(e => e.Used_Voucher) : dtos.OrderByDescending(e => e.Used_Voucher);
                        break;
                    case "work_date":
                        dtos = asc ? dtos.OrderBy(e => e.work_date) : dtos.OrderByDescending(e => e.work_date);
                        break;
                    case "supply_name":
                        dtos = asc ? dtos.OrderBy(e => e.supply_name) : dtos.OrderByDescending(e => e.supply_name);
                        break;
                }
            }
            return dtos;
        }

        /// <summary>
        /// Validates before any query: voucherNo must be non-empty, and pageIndex must be at least
        /// 0 and pageSize above 0 when they are given; null values are passed through. total is set
        /// by the inner query.
        /// </summary>
        public List<ZODetailDTO> ImportVoucherOrderDetailsForDY(string voucherNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            //查询订货单 全部订货明细
            var dos = new List<ZODetailDTO>();

            // Fetch then convert; a null or empty conversion result gives an empty list, never
            // null.
            var eleOrder = GetInnerDetailsVoucherForDY(voucherNo, pageIndex, pageSize, out total);

            var dtos = ConvertVoucher2DetailDTOForDY(eleOrder);
            //加入订货列表
            if (dtos != null && dtos.Any())
            {
                dos.AddRange(dtos);
            }

            return dos;
        }

        /// <summary>
        /// Same validation and empty-result handling as the DY import. The three branch numbers are
        /// forwarded only to the conversion step, not to the query.
        /// </summary>
        public List<ZODetailDTO> ImportVoucherOrderDetailsForZO(string voucherNo,string curBranchNo, string inBranchNo, string outBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            //查询订货单 全部订货明细
            var dos = new List<ZODetailDTO>();

            var eleOrder = GetInnerDetailsVoucherForZO(voucherNo, pageIndex, pageSize, out total);

            var dtos = ConvertVoucher2DetailDTOForZO(eleOrder, voucherNo, curBranchNo, inBranchNo, outBranchNo);

            //加入订货列表
            if (dtos != null && dtos.Any())
            {
                dos.AddRange(dtos);
            }

            return dos;
        }
        #region 打印
        /// <summary>
        /// Builds a narrow HTML receipt into printDto.content: header rows from the master, a
        /// nested table of lines, then totals and memo. Text fields are HTML-encoded, but sheet_no,
        /// sup_name and branch_name are trimmed first, so they must be non-null. valid_date and
        /// work_date print with the default ToString format.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, ZOMasterDTO master, List<ZODetailDTO> details)
        {
            var sb = new StringBuilder();

            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">直配订单</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No：" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">供应商：" + System.Net.WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">分店仓库：" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">交货期限：" + master.valid_date.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间：" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + (master.confirm_manName == null ? "" : System.Net.WebUtility.HtmlEncode(master.confirm_manName.Trim())) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");

            //明细
            sb.Append("<tr><td  colspan=\"2\">");
            // Both totals start at 0 here because the helper only adds to them through its ref
            // parameters.
            decimal totalQty = 0;//合计数量
            decimal totalAmt = 0;//合计金额
            // The helper writes the line table inside this cell and returns the sums shown in the
            // two totals rows below.
            renderPosPrintQtyAndAmt(printDto, master, details, sb, ref totalQty, ref totalAmt);
            sb.Append("</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  >合计数量：</td><td align=\"right\">" + totalQty.ToString() + "</td></tr>");
            sb.Append("<tr><td  >合计金额：</td><td align=\"right\">" + totalAmt.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");

            printDto.content = sb.ToString();
        }

        /// <summary>
        /// For each line it writes one row with item number and name, then a row with real_qty
        /// (plus send_qty in parentheses when above 0) and sub_amt; item_no and item_name are
        /// trimmed, so they must be non-null. Values are rounded to 2 places with the default
        /// to-even rounding before they are shown and added, so totals match the printed figures.
        /// Example: real_qty 3.456, send_qty 1 and sub_amt 10.005 print 3.46, 1 and 10.00, adding
        /// 4.46 to totalQty and 10.00 to totalAmt.
        /// </summary>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, ZOMasterDTO master, List<ZODetailDTO> details, StringBuilder sb, ref decimal totalQty, ref decimal totalAmt)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            decimal dclrealqty;
            int tmpout;
            decimal dclsubamt;
            decimal dclsendqty;
            foreach (var d in details)
            {
                dclrealqty = d.real_qty ?? 0;
                tmpout = 0;
                dclsubamt = d.sub_amt ?? 0;
                dclsendqty = d.send_qty ?? 0;

                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", System.Net.WebUtility.HtmlEncode(d.item_no.Trim()), System.Net.WebUtility.HtmlEncode(d.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(dclrealqty), 2).ToString().Trim());
                if (dclsendqty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(dclsendqty), 2).ToString().Trim());
                    // The gift quantity counts toward totalQty but adds nothing to totalAmt.
                    totalQty = totalQty + Math.Round(Convert.ToDecimal(dclsendqty), 2);
                }
                sb.Append("</td>");
                sb.AppendFormat(
                    @"                  <td align=""right"">{0}</td></tr>",
                    Math.Round(Convert.ToDecimal(dclsubamt), 2).ToString().Trim());
                totalQty = totalQty + Math.Round(Convert.ToDecimal(dclrealqty), 2);
                totalAmt = totalAmt + Math.Round(Convert.ToDecimal(dclsubamt), 2);

            }
            sb.Append("</table>");
        }
        #endregion

        #region 重载方法
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder place_sql = new StringBuilder();
            
            // With a branch, each line gets the lowest-numbered active location (status '0') among
            // that item's stock targets at @p_branch_no. Without one, the tg CTE yields the same
            // columns with empty values, so the rest of the query is unchanged.
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                place_sql.Append(@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									dt.flow_id, tg.item_no, min(tg.place_no) as place_no   
								from dt 
								inner join t_im_stock_target as tg on tg.branch_no = dt.branch_no and tg.item_no = dt.item_no 
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where 1=1 and place.branch_no = @p_branch_no and place.[status] = '0'
								group by tg.item_no,dt.flow_id  
							) as a on a.place_no = place.place_no and place.branch_no = @p_branch_no 
						");
            }
            else
            {
                place_sql.Append(@"select 
									dt.flow_id, dt.item_no, '' as place_no ,'' as place_name   
							from dt 
						");
            }
            // Page bounds: pageIndex 3 with pageSize 20 gives @start_id 41 and @end_id 60, and a
            // pageIndex of 0 or less counts as page 1. tax_amt is sub_amt·tax/(1+tax) and
            // untaxed_income is sub_amt/(1+tax), so sub_amt 113 with tax 0.13 gives 13 and 100.
            // avg_rate is (sale_total − sub_amt)/sale_total and is set to 0 when sale_total is 0.
            // Each sort id is matched back to its line through flow_id.
            sb.Append(@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize  
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize 
					;with dt as
					(
						select 
							mt.branch_no,
							flow_id, dt.sheet_no, item_no, row_id, 
							 large_qty, real_qty, send_qty, 
							orgi_price, valid_price, sub_amt, tax, sale_price,  dt.memo, 
							produce_date, item_barcode, dt.valid_date 
						from t_zm_sheet_detail as dt 
						inner join t_zm_sheet_master as mt on mt.sheet_no = dt.sheet_no 
						where mt.trans_no = 'ZO' and mt.sheet_no = @sheet_no 
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size, 
						item.item_clsno, item.item_brand, cls.item_clsname, brand.item_brandname, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9   
						,main_supcust AS supcust_no,sup_name
						from dt 
						inner join t_bd_item_info as item on dt.item_no = item.item_no 
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
						LEFT JOIN t_bd_supcust_info AS sup ON sup.supcust_no=item.main_supcust
					),
					lic as (
						select ib.item_brand,lt.[type_name], item.flow_id 
						from item 
						inner join t_bd_item_brand as ib on ib.item_brand = item.item_brand 
						inner join t_bd_licence_type as lt on ib.licence_type = lt.type_no
					),
					tg as (
						" + place_sql.ToString() + @"
					),
					st as (
						select dt.flow_id, stock_qty as stock_qty, avg_cost, st.item_no 
						from dt 
						inner join t_im_branch_stock as st on st.branch_no = dt.branch_no and st.item_no = dt.item_no 
					),
					[result] as ( 
						select 		
							item_no = dt.item_no, row_id, dt.flow_id,  
							item_subno,item_rem,item_supcust,sheet_no,
							item_englishname=isnull(item_englishname,''),
							item_name=isnull(item_name,''),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),
							item_clsname=isnull(item_clsname,''),
							item_brandname=isnull(item_brandname,''),
							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),
							price=isnull(dt.valid_price,0.00),
							memo=isnull(memo,''),item_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(st.avg_cost,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(product_area,''),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							--licence = isnull(dt.licence,''),
							produce_date=isnull(dt.produce_date,'1900-01-01'),valid_date=isnull(dt.valid_date,'1900-01-01'),
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'),licenceType=isnull(lic.[type_name],''),
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'') ,
							supcust_no=isnull(item.supcust_no,'') ,
							sup_name=isnull(item.sup_name,'') 
						from dt 
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id 
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id 
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id 
						left join lic on lic.item_brand = item.item_brand and lic.flow_id = item.flow_id 
					),
					sort as (
						select row_number() over( " + orderBy + @" ) as id,rs.flow_id  
						from result as rs 
					) 
					select 
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id, 
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsname,item_brandname,
					spec = purchase_spec,item_rem,item_supcust,purchase_spec=purchase_spec,
					large_qty,real_qty,package_ratio,send_qty,
					tax,price,memo,sub_amt,sale_price,item_price,
					sale_total,tax_amt,place_no,place_name,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,
					combine_sta,box_conn_qty,licenceType,
					produce_date,valid_date,item_barcode,stock_type,valid_days,
					po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
					send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9,supcust_no,sup_name  
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id 
					where 1=1 order by id asc  
					");

            return sb.ToString();
        }

        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            string supplyNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string ttype = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string curAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            var paramLst = new List<SqlParameter>()
        {
            new SqlParameter("@p_tradeType",SqlDbType.VarChar,1){Value = ttype},
            new SqlParameter("@p_currentBranchNo",SqlDbType.VarChar,8){Value = currentBranchNo},
            new SqlParameter("@p_branchHeader",SqlDbType.VarChar,4){Value = branchHeader},
            new SqlParameter("@p_branch_no",SqlDbType.VarChar,8){Value = supplyNo},
            new SqlParameter("@p_date",SqlDbType.VarChar,10){Value =  DateTime.Today.ToString("yyyy-MM-dd")},
            new SqlParameter("@p_oper_id",SqlDbType.VarChar,4){Value = currentOperId},


        };
            return paramLst;
        }

        private static bool _isItemExactMatch = false;

        /// <summary>
        /// Loads the item picker list for a class, brand or supplier id; any other type leaves the
        /// SQL text empty. The item filter is wrapped in % wildcards unless isItemExactMatch is
        /// true, so "123" becomes "%123%". The whole result is returned, and total is its count.
        /// </summary>
        public override List<ZOItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var items = new List<ZOItemDTO>();
            total = 0;
            var sql = string.Empty;
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            var name = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            var isItemExactMatch = Convert.ToBoolean(dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);

            if (!isItemExactMatch)
                name = "%" + name + "%";

            List<ZOItemDTO> itemNames = null;
            // The cache key combines the filter text (after wildcarding), id and type, e.g.
            // ZO_%123%_01_cls_ItemListCache. A cached list is used once and then removed, so the
            // next identical request goes to the database.
            if (_cache.Get(  "ZO_" + name + "_" + id + "_" + type + "_ItemListCache")!=null)
            {
                itemNames = _cache.Get("ZO_"+ name + "_" + id+ "_"+ type + "_ItemListCache") as List<ZOItemDTO>;
            }

            if (itemNames == null)
            {
                var orderBy = "item_no";
                var order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    orderBy = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                    order = dicQueryParams["order"] != null ? ((JToken)dicQueryParams["order"]).ToObject<string>() : "";
                }

                // Only @branchno (the stock branch) and @itemno (the filter text) are bound, so
                // the SQL from each type-specific builder must use exactly these parameter names.
                var para = new List<SqlParameter>
                {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", name)
                };

                itemNames = Repository.Database.SqlQuery<ZOItemDTO>(sql, para.ToArray()).ToList();
            }else
            {
                _cache.Remove("ZO_" + name + "_" + id + "_" + type + "_ItemListCache");
            }


            #region 新增字段赋值

            // Cached and freshly queried lists both go through conversion and sorting, so callers
            // get the same shape either way.
            itemNames = Convert2ItemDTO_New(itemNames);
            #endregion

            itemNames = SortList(itemNames, dicQueryParams);
            if (itemNames != null && itemNames.Any())
            {
                total = itemNames.Count;
                items.AddRange(itemNames);
            }

            return items;
        }

        /// <summary>
        /// Sorts in memory. When a "sort" key is present, an "order" entry must also be present and
        /// hold a JToken; "asc" sorts ascending and any other value sorts descending, and an
        /// unrecognised field falls back to item_no. Without a "sort" key the list is ordered by
        /// item_no ascending.
        /// </summary>
        protected override List<ZOItemDTO> SortList(List<ZOItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            var order_asc = false;
            Func<ZOItemDTO, object> order_by = null;
            if (dicQueryParams.ContainsKey("sort"))
            {
                var order_by_field = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                var order = dicQueryParams["order"] != null ? ((JToken)dicQueryParams["order"]).ToObject<string>() : "";
                order_asc = (order == "asc") ? true : false;

                if (!string.IsNullOrEmpty(order_by_field))
                {
                    switch (order_by_field)
                    {
                        case "item_no":
                            order_by = e => e.item_no;
                            break;
                        case "item_subno":
                            order_by = e => e.item_subno;
                            break;
                        case "item_name":
                            order_by = e => e.item_name;
                            break;
                        case "unit_no":
                            order_by = e => e.unit_no;
                            break;
                        case "item_size":
                            order_by = e => e.item_size;
                            break;
                        case "item_rem":
                            order_by = e => e.item_rem;
                            break;
                        case "price":
                            order_by = e => e.price;
                            break;
                        case "sale_price":
                            order_by = e => e.sale_price;
                            break;
                        case "stock_qty":
                            order_by = e => e.stock_qty;
                            break;
                        default:
                            order_by = e => e.item_no;
                            break;
                    }
                }

                if (order_asc)
                {
                    items = items.OrderBy(order_by).ToList();
                }
                else
                {
                    items = items.OrderByDescending(order_by).ToList();
                }
            }
            else
            {
                order_by = e => e.item_no;
                items = items.OrderBy(order_by).ToList();
            }
            return items;
        }

        /// <summary>
        /// Prepares one item for display: optional custom attribute names, conversion to a new DTO,
        /// then fresh-item handling. A failure in the attribute lookup is appended to msg as
        /// "previous;label:error" and is not thrown. For items that are both fresh and weighed,
        /// real_qty is set from decFreshQty before FreshItem runs, so FreshItem sees that quantity,
        /// and RefreshItemDTO runs last on the result.
        /// </summary>
        private void GetItemsEx(ref ZOItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, ZOItemDTO item)
        {
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName_new(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            itemDTO = Convert2ItemDTO_new(item);

            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);

        }
        #endregion

        /// <summary>
        /// Row shape for the last-purchase query in UpdatePriceInfoForReferenceInfo. Property names
        /// match the selected columns so SqlQuery can map them by name, and nullable types accept
        /// missing values from the left join.
        /// </summary>
        public class RefInfoDto
        {
            public decimal? real_qty { get; set; }

            public decimal? valid_price { get; set; }

            public DateTime? work_date { get; set; }
        }
    }
}
