/*
 * Carries the KB sheet service: it turns sheet DTOs into t_kb_sheet_master and t_kb_sheet_detail
 * entities, with sheet_amt always rebuilt from line kb_amt before a save or approval, and lines
 * saved before the master. Item entry, scanning and popup search query InnerItemInfo through the
 * base filters (sale_flag, plus the main supplier when enabled), strip fresh-product codes and
 * fill prices. A line's old_price is the purchase price and its new_price the wholesale price,
 * with kb_amt = kb_qty × (old − new). After base approval, AfterApprove writes a payable flow,
 * then per-line inventory flows, and for kb_type "0" it sets branch prices to new_price, stopping
 * at the first failed step. Helpers cover deletion, lookups by sheet number, export to a DataTable
 * and footer totals.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class KBAppService : BaseBusinessAppService<KBMasterDTO, KBDetailDTO, KBOrderDTO, KBItemDTO, t_kb_sheet_master, t_kb_sheet_detail>
    {
        private IOperGrantService _grantSrv ;
		/// <summary>
		/// Its UseMainSupply switch controls the supplier filter in CreateBaseWhereExpr and the
		/// main-supplier check in GetItems.
		/// </summary>
		private IPOSetting _poSetSrv ;
		/// <summary>
		/// Issues the sheet number for a new master, under transaction code "KB" and the caller's
		/// branch.
		/// </summary>
		private ISheetNoService _sheetNoSrv ;

		/// <summary>
		/// The services are created once per instance and shared by every call on it.
		/// </summary>
		public KBAppService() 
			: base(new KBValidator())
		{
			_sheetNoSrv = new SheetNoService() ;
			_grantSrv = new OperGrantService();
			_poSetSrv = new POSetting();
		}
        
        protected override KBMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_kb_sheet_master master)
        {
            KBMasterDTO mst = new KBMasterDTO();
            return mst;
        }

        /// <summary>
        /// Inner-joins the lines to t_bd_item_info on item_no to pick up item_name. A line whose
        /// item_no has no item record is dropped from the result. Only the KB fields are projected.
        /// </summary>
        protected override List<KBDetailDTO> GetDetailDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_kb_sheet_detail> details)
        {
            IQueryable<KBDetailDTO> dtolist = details
				.Join(
					this.Repository.t_bd_item_info,
					p => p.item_no,
					e => e.item_no,
					(p, e) =>
					new KBDetailDTO()
					{
						flow_id = p.flow_id,
						row_id = p.row_id,
						sheet_no = p.sheet_no,
						item_no = p.item_no,
						item_name = e.item_name,
						kb_amt = p.kb_amt,
						kb_qty = p.kb_qty ,
						new_price = p.new_price  ,
						old_price = p.old_price,
						price_balance = p.price_balance
					});

            return dtolist.ToList();
        }       

        
        /// <summary>
        /// Names approve_flag, confirm_man and work_date, the columns CreateApproveMaster sets for
        /// approval. The other fields it fills (kb_type, supplier, voucher) are not in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_kb_sheet_master, object>>> list = new List<Expression<Func<t_kb_sheet_master, object>>>();
            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            return list;
        }


        /// <summary>
        /// Always returns exactly one footer row labelled "合计". With lines, it carries the kb_amt
        /// sum with null amounts counted as 0; for example, 3, null and 4 give 7. With null or
        /// empty input, kb_amt stays unset.
        /// </summary>
        public override List<KBDetailDTO> GetFooterDTO(List<KBDetailDTO> details)
        {
            List<KBDetailDTO> footers = new List<KBDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal tmpAmt = 0;
                foreach (KBDetailDTO d in details)
                {
                    tmpAmt += d.kb_amt.GetValueOrDefault(0);
                }

                KBDetailDTO footer = new KBDetailDTO();
                footer.item_no = "合计";
                footer.kb_amt = tmpAmt;
                footers.Add(footer);

            }

            if (footers.Count == 0)
            {
                KBDetailDTO footer = new KBDetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }
            return footers;

        }

        /// <summary>
        /// Removes a sheet's master and its lines in one SaveChanges. It returns true only if at
        /// least one row was affected, and sets err when no master matches the trimmed number. A
        /// null sheetNo throws at Trim.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {

            sheetNo = sheetNo.Trim();
            var master = Repository.t_kb_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_kb_sheet_master.Remove(master);

            // ToList loads every detail row before filtering, and the filter compares trimmed
            // sheet_no values in memory. Lines stored with trailing spaces still match, which the
            // exact-match master lookup does not allow for.
            var vouchers = Repository.t_kb_sheet_detail.ToList()
                                                          .Where(x => x.sheet_no.Trim() == sheetNo);

            Repository.t_kb_sheet_detail.RemoveRange(vouchers);

            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// The base hook runs first, then sheet_amt is overwritten with the line total; an empty
        /// list gives 0 and a null list throws.
        /// </summary>
        protected override void BeforeNewSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            decimal? tmpAmt = 0;
            foreach (t_kb_sheet_detail d in details)
            {
                tmpAmt += d.kb_amt.GetValueOrDefault(0);
            }

            master.sheet_amt = tmpAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. A new master always starts not approved, with audit_status
        /// "0", trans_no "KB", kb_type "0" and the caller's branch in branch_flag. kb_type "0" is
        /// what makes AfterApprove update branch prices.
        /// </summary>
        protected override t_kb_sheet_master CreateNewMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_kb_sheet_master master = new t_kb_sheet_master();

            master.voucher_no = dto.voucher_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.supcust_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // A fresh number is issued here for every call, so any sheet_no in the DTO is ignored
            // on create.
            master.sheet_no = _sheetNoSrv.GetSheetNo("KB", branchNo);
            master.trans_no = "KB";
            master.audit_status ="0";
            master.branch_flag = branchNo;
            master.kb_type = "0";

            return master;
        }

        /// <summary>
        /// Copies the saved master's sheet number, time stamp, recomputed total and print count
        /// into the DTO returned after a create. The operator id and name come from the call.
        /// </summary>
        protected override void DealNewReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

        }

        /// <summary>
        /// Same copy-back after an update; sheet_amt is the total recomputed in BeforeUpdateSave.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.voucher_no = master.voucher_no;
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// dto must not be null. sheet_no comes from the DTO so the existing sheet is targeted,
        /// approval is reset to not approved, and branch_flag takes the caller's branch. Which of
        /// these columns reach the database is limited by GetMasterUpdateProperties.
        /// </summary>
        protected override t_kb_sheet_master CreateUpdateMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            t_kb_sheet_master master = new t_kb_sheet_master();
            master.voucher_no = dto.voucher_no;
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.supcust_no;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;


            return master;
        }

        protected override t_kb_sheet_detail CreateDetail(string sheetNo, KBDetailDTO dto)
        {
            // price_balance is always rederived as old minus new with null read as 0, for example
            // old 12 and new 9.5 give 2.5. kb_amt is copied unchanged from the DTO.
            return new t_kb_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                kb_amt = dto.kb_amt,
                kb_qty = dto.kb_qty,
                new_price = dto.new_price,
                old_price = dto.old_price,
                price_balance =  (dto.old_price ?? 0 )   - (dto.new_price ?? 0) 
            };
        }

        /// <summary>
        /// Names the detail columns written on update. The list includes price_balance, which
        /// CreateDetail recomputes, and kb_amt as sent.
        /// </summary>
        protected override List<Expression<Func<t_kb_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_kb_sheet_detail, object>>> list = new List<Expression<Func<t_kb_sheet_detail, object>>>();
            list.Add(e => e.item_no);
            list.Add(e => e.kb_qty);
            list.Add(e => e.kb_amt);
            list.Add(e => e.new_price);
            list.Add(e => e.old_price); 
            list.Add(e => e.price_balance); 
            return list;
        }
        /// <summary>
        /// Names the master columns written on update. sheet_amt is listed so the total rebuilt in
        /// BeforeUpdateSave is stored. approve_flag, time_stamp, kb_type and sheet_no are not
        /// listed.
        /// </summary>
        protected override List<Expression<Func<t_kb_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_kb_sheet_master, object>>> list = new List<Expression<Func<t_kb_sheet_master, object>>>();
            list.Add(e => e.voucher_no);
            list.Add(e => e.branch_no);
            list.Add(e => e.branch_flag);
            list.Add(e => e.memo);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.oper_id);
            list.Add(e => e.oper_date);
            return list;

        }

        /// <summary>
        /// The total covers the complete current line list, not just the added or changed lines.
        /// </summary>
        protected override void BeforeUpdateSave(t_kb_sheet_master master, List<t_kb_sheet_detail> details, List<t_kb_sheet_detail> addedDetails, List<t_kb_sheet_detail> deletedDetails, List<t_kb_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // A null kb_amt counts as 0, as on the new-sheet path.
            decimal? tmpAmt = 0;
            foreach(t_kb_sheet_detail d in details)
            {
                tmpAmt += d.kb_amt ?? 0;
            }

            master.sheet_amt = tmpAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it builds the approval master: confirm_man is the
        /// approving operator, work_date is the server's current time, and kb_type comes from the
        /// DTO, which decides the price update in AfterApprove.
        /// </summary>
        protected override t_kb_sheet_master CreateApproveMaster(KBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_kb_sheet_master master = new t_kb_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.trans_no = "KB";
            master.supcust_no = dto.supcust_no;
            master.voucher_no = dto.voucher_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.supcust_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.kb_type = dto.kb_type;

            return master;
        }

        /// <summary>
        /// Lines are added and saved before the master, and with null or empty details only the
        /// master is saved. An exception stops the sequence, puts its message in err and returns
        /// false.
        /// </summary>
        protected override bool SaveNew(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if(details != null && details.Count > 0 )
                {
                    this.Repository.Add(details);
                    this.Repository.Save();
                }
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch(Exception ex)
            {
                err = ex.Message ;
                return false;
            }
        }

        /// <summary>
        /// Marks the returned DTO approved and copies the approval time and time stamp; confirm_man
        /// and its name come from the call.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(KBMasterDTO mstDTO, t_kb_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

		/// <summary>
		/// Recomputes a scanned line; each step feeds the next, so the order matters. sub_amt is
		/// price × real_qty. Null prices become 0. A null or non-positive kb_qty becomes 0, then
		/// price_balance = old − new and kb_amt = kb_qty × price_balance. For example, old 10, new
		/// 8 and kb_qty 5 give kb_amt 10; kb_qty -2 gives 0.
		/// </summary>
		protected override void RefreshScanDetailDTO(KBDetailDTO d)
		{
            d.sub_amt = (d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0));
            d.old_price = d.old_price.GetValueOrDefault(0);
            d.new_price= d.new_price.GetValueOrDefault(0);
            d.kb_qty = d.kb_qty > 0 && d.kb_qty != null ? d.kb_qty.GetValueOrDefault(0) : 0;
            d.price_balance = d.old_price - d.new_price;
            d.kb_amt = d.kb_qty * d.price_balance;
		}

        /// <summary>
        /// Fills the popup item's defaults and sub_amt only; price_balance is not derived from the
        /// prices here.
        /// </summary>
        protected override void RefreshItemDTO(KBItemDTO d)
        {
            d.sub_amt = (d.price.GetValueOrDefault(0)  * d.real_qty.GetValueOrDefault(0));
            d.old_price = d.old_price.GetValueOrDefault(0);
            d.new_price = d.new_price.GetValueOrDefault(0);
            d.price_balance = d.price_balance.GetValueOrDefault(0);
        }

        /// <summary>
        /// Replaces nulls with 0 on an imported line and computes sub_amt. It does not rederive
        /// price_balance or kb_amt from the prices.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO detDTO)
        {
            detDTO.sub_amt = (detDTO.price.GetValueOrDefault(0) * detDTO.real_qty.GetValueOrDefault(0));
            detDTO.old_price = detDTO.old_price.GetValueOrDefault(0);
            detDTO.new_price = detDTO.new_price.GetValueOrDefault(0);
            detDTO.kb_qty = detDTO.kb_qty.GetValueOrDefault(0);
            detDTO.price_balance = detDTO.price_balance.GetValueOrDefault(0);
            detDTO.kb_amt = detDTO.kb_amt.GetValueOrDefault(0);
        }

        /// <summary>
        /// Copies mapped import columns into the line, then derives large_qty and sub_amt and fills
        /// defaults for price_balance and kb_amt.
        /// </summary>
        protected override void RefreshImportDetailDTO(KBDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {

            foreach (ImportColumnMap m in columnMaps)
            {

                // Only the mapped destinations kb_qty, real_qty and price are read from the row;
                // every other mapping falls to default and is ignored.
                switch (m.dest)
                {
                    case "kb_qty":
                        detDTO.kb_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "real_qty":
                        detDTO.real_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "price":
                        detDTO.price = SIConverter.TryDec(importData[m.source]);
                        break;
                    default:
                        break;
                }
            }
            // spec defaults to 1 when null or 0. For
            // example, real_qty 24 with spec 6 gives large_qty 4.
            detDTO.large_qty = detDTO.real_qty.GetValueOrDefault(0) / (detDTO.spec.GetValueOrDefault(0) == 0 ? 1 : detDTO.spec.Value) ;
            // For example, price 2.5 with real_qty 24 gives sub_amt 60.
            detDTO.sub_amt = (detDTO.price.GetValueOrDefault(0) * detDTO.real_qty.GetValueOrDefault(0));
            detDTO.price_balance =detDTO.price_balance.GetValueOrDefault(0) ;
            detDTO.kb_amt = detDTO.kb_amt.GetValueOrDefault(0);
        }

		/// <summary>
		/// Raw detail entities for one sheet, ordered by row_id and not joined to item data.
		/// </summary>
		public override List<t_kb_sheet_detail> GetDetailBySheetNo(string sheetNo)
		{
			return Repository.t_kb_sheet_detail.Where(p => p.sheet_no == sheetNo).OrderBy(t => t.row_id).ToList();
		}

        /// <summary>
        /// Lines of one sheet joined to t_bd_item_info for item_name, with no ordering applied.
        /// Lines without a matching item record are left out, so the export can have fewer rows
        /// than the sheet.
        /// </summary>
        public List<KBDetailDTO> GetDetailNewBySheetNo(string sheetNo)
        {

            return Repository.t_kb_sheet_detail
                .Where(p => p.sheet_no == sheetNo)
                .Join(
                Repository.t_bd_item_info,
                p => p.item_no,
                e => e.item_no,
                (p, e) =>
                new KBDetailDTO()
                {
                    item_no = p.item_no,
                    item_name = e.item_name, 
                    flow_id = p.flow_id,
                    row_id = p.row_id,
                    sheet_no = p.sheet_no,
                    kb_amt = p.kb_amt ,
                    kb_qty = p.kb_qty ,
                    new_price = p.new_price  ,
                    old_price = p.old_price,
                    price_balance = p.price_balance
                }).ToList();

        }

        #region 业务单据选货方式

        #region 商品弹出框

        /// <summary>
        /// Field copy for the item popup: purchase_spec and purchase_tax become spec and tax, and
        /// avg_cost becomes cost_price.
        /// </summary>
        protected override KBItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            KBItemDTO ki = new KBItemDTO()
            {
                item_no = item.item_no ,
                item_name = item.item_name ,
                item_rem = item.item_rem  , 
                item_supcust = item.item_supcust ,
                item_subno = item.item_subno ,
                item_size = item.item_size ,
                item_price =item.item_price ,
                spec = item.purchase_spec  ,
                tax = item.purchase_tax  ,
                unit_no = item.unit_no ,
                pro_code1 = item.pro_code1 ,
                pro_code2 = item.pro_code2 ,
                pro_code3 = item.pro_code3 ,
                pro_code4 = item.pro_code4 ,
                pro_code5 = item.pro_code5 ,
                pro_code6 = item.pro_code6 ,
                stock_type = item.stock_type ,
                price = item.price  ,
                cost_price = item.avg_cost ,
                stock_qty = item.stock_qty ,
                place_no = item.place_no  ,
                place_name = item.place_name
            };
            return ki;
        }
        /// <summary>
        /// The projection runs inside the IQueryable before ToList. Each line starts with zero
        /// quantities, amounts and KB prices until CompletePriceInfo and a refresh fill them.
        /// </summary>
        protected override List<KBDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
             var query = items.Select(item => new KBDetailDTO()
                                                          {
                                                              //BaseBusinessDetailDTO
                                                              item_no = item.item_no , 
                                                              item_name = item.item_name,
                                                              item_subno = item.item_subno,
                                                              item_supcust = item.item_supcust,
                                                              item_rem = item.item_rem,
                                                              item_size = item.item_size,
                                                              spec = item.purchase_spec ,
                                                              tax = item.purchase_tax ,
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
                                                              combine_sta = item.combine_sta,
                                                              kb_qty =0 ,
                                                              kb_amt =0 ,
                                                              old_price = 0 ,
                                                              new_price = 0
                                                          });
            return query.ToList();
		}

        /// <summary>
        /// Single-item form of the same projection, used by GetScanDetail.
        /// </summary>
        protected override KBDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new KBDetailDTO()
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
                combine_sta = item.combine_sta,
                kb_qty = 0,
                kb_amt = 0,
                old_price = 0,
                new_price = 0
            };
        }

        /// <summary>
        /// Item entry, scan, select and import all apply the same base filters.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充处理商品的进价、厂家进价等信息
        /// </summary>
        /// <param name="item">被补充商品</param>
        /// <param name="stockNo">库存仓库</param>
        /// <param name="queryParams">补充参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前机构</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // "supplyNo" must be in queryParams, or the indexer throws KeyNotFoundException.
            string supplyNo = (string)queryParams["supplyNo"];
            var priceLst = GetValidPrice(stockNo, supplyNo, new List<string> { item.item_no });
            List<PriceDTON> pfPrice ;
            // For each purchase price, the wholesale price for the same item replaces it when
            // non-null. Any exception in the lookup or replacement is swallowed, and prices not
            // yet replaced keep their purchase value.
            try
            {
                pfPrice = GetValidPriceAfterPF(stockNo, supplyNo, new List<string> { item.item_no }) ;

                priceLst.ForEach(t =>   t.price = pfPrice.FirstOrDefault(p => p.item_no == t.item_no).price.HasValue ? pfPrice.FirstOrDefault(p => p.item_no == t.item_no).price.Value : t.price);
            }
            catch (Exception)
            {
            }
           
            // sale_price comes from the price base with type "2"; with no entry the item keeps its
            // current sale_price, and likewise item.price keeps its value when there is no
            // purchase price.
            List<PriceDTO> saleLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2") ;
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            if (saleLst.Any())
            {
                item.sale_price = saleLst.First().price;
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
		/// <summary>
		/// Batch price fill for detail lines: old_price is the purchase price, new_price is the
		/// wholesale price or else the purchase price, and kb_qty is the branch stock quantity
		/// floored at 0. For example, purchase 10, wholesale 8 and stock -3 give old 10, new 8 and
		/// kb_qty 0.
		/// </summary>
		public override void CompletePriceInfo(List<KBDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
		{
            List<string> itemNos = items.Select(p => p.item_no).ToList(); 
            // A missing key yields an empty supplier string.
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
			List<PriceDTO> priceLst = this.GetValidPrice(stockNo, supplyNo, itemNos);
			List<PriceDTO> costPriceList;
			costPriceList = GetAvgCost(itemNos, stockNo);
		
			// Wholesale lookup errors are swallowed, leaving this list empty so every line falls
			// back to its purchase price.
			List<PriceDTON> pfPriceLst = new List<PriceDTON>();
			try
			{
				pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
			}
			catch (System.Exception)
			{
			}

			List<PriceDTO> priceLst1;

			priceLst1 = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
			{
				// A fresh PriceDTON stands in when there are no wholesale prices; its price is
				// then compared to null to choose the fallback.
				PriceDTON pfPrice = new PriceDTON();
                decimal stockQty = this.getBranchStockQty(p.item_no, stockNo) ?? 0;
                // Negative branch stock is clamped to 0 before it becomes kb_qty.
                stockQty = stockQty < 0 ? 0 : stockQty;

                // When wholesale prices exist, every line must have one: First throws
                // InvalidOperationException if no entry matches the item.
                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    pfPrice = pfPriceLst.First(s => s.item_no == p.item_no);
                }

				// First also requires a purchase price entry and, below, an average cost entry for
				// every line; a missing entry throws.
				p.price = priceLst.First(s => s.item_no == p.item_no).price;
		        p.item_price = p.price;
                p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                p.kb_qty = stockQty ;
                p.old_price = p.price;
                p.new_price = pfPrice.price == null ? p.price : pfPrice.price; 

			});

		}

		/// <summary>
		/// Returns 1 with detailDTO filled when the scanned code resolves to one valid item,
		/// otherwise 0 with msg set. Fresh-product codes are first reduced to the item number, and
		/// for weighed items count is replaced by the quantity parsed from the code. The line is
		/// then built, priced, given the quantity and refreshed in that order.
		/// </summary>
		public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out KBDetailDTO detailDTO, ref string msg)
		{
			detailDTO = null;

			// Reads the fresh-product code prefix from the system setting pos_plu_freshno.
			String sFreshNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

			string itemNo1 = "";
			bool fresh = false;
			bool bFreshWgt = false;
			decimal decFreshAmt = 0;
			decimal decFreshQty = 0;

			// itemNo is replaced only when FreshItemParse reports a fresh item; otherwise the code
			// is looked up as scanned.
			if (!string.IsNullOrEmpty(sFreshNo) && itemNo.StartsWith(sFreshNo))
			{
				FreshItemParse(sFreshNo, itemNo.Trim(), ref itemNo1, ref fresh, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
				if (fresh)
				{
					itemNo = itemNo1;
				}
			}

			List<string> itemNos = new List<string>() { itemNo } ; 
			string place=(dicQueryParams.ContainsKey("requirePlace") ?Convert.ToString(dicQueryParams["requirePlace"] ): "");

			// A non-empty discount is later parsed with Convert.ToDecimal, which throws
			// FormatException on a non-numeric string.
			dynamic disCount=(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : ""); 

			string discount = disCount ; 

			string filterItemNoType = (dicQueryParams.ContainsKey("filterItemNoType") ?Convert.ToString(dicQueryParams["filterItemNoType"]): "");

			IQueryable<InnerItemInfo> queryItems;

			// A requirePlace value switches to the query that also carries storage places.
			if (string.IsNullOrEmpty(place))
			{
				queryItems = this.GetInQueryableItems(stockNo, curOperId, itemNos);
			}
			else
			{
				queryItems = this.GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
			}

			// Each base filter is added as its own Where, so together they act as a logical AND.
			var exprLst = this.CreateScanWhereExpr(dicQueryParams);
			if (exprLst != null && exprLst.Count > 0)
			{
				foreach (var expr in exprLst)
				{
					queryItems = queryItems.Where(expr);
				}
			}

			List<InnerItemInfo> innerItemLis = queryItems.ToList();

			// The combine_sta filter runs only for a single match. An item whose combine_sta
			// occurs in the filterItemNoType string is rejected with a message naming that type.
			if (innerItemLis.Count() == 1)
			{
				if (!string.IsNullOrEmpty(filterItemNoType))
				{
					innerItemLis = innerItemLis.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
					if (innerItemLis.Count == 0)
					{
						string typeDesc = GetItemNoTypeDesc(filterItemNoType);
						msg = "该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
						return 0;
					}
				}
			}

			List<InnerItemInfo> validItemLis = null;
			// ValidateItems decides whether the candidates are usable; 0 ends the scan with its
			// msg.
			int n = this.ValidateItems(innerItemLis, itemNo, out validItemLis, ref msg);
			if (n == 0)
			{
				return 0;
			}

			InnerItemInfo item = GetFirstItem(itemNo, validItemLis, null);

			// Only weighed fresh items override the scanned quantity; priced fresh items keep
			// count and pass their amount on through FreshDeatil.
			if (fresh && bFreshWgt)
			{
				count = decFreshQty;
			}

			if (item != null)
			{
				 
				if (!string.IsNullOrEmpty(discount))
				{
					item.num1 = Convert.ToDecimal(discount);   
				} 									  
									 
				detailDTO = this.Convert2TDetailDTO(item);

				// Sets old_price, new_price and kb_qty from stock. kb_qty is then overwritten with
				// the scanned count on the next lines, so stock only matters when count is null.
				this.CompletePriceInfo(detailDTO, stockNo, dicQueryParams, curOperId, curBranchNo);
				detailDTO.real_qty = count;
				detailDTO.kb_qty = count;
				this.FreshDeatil(detailDTO, fresh, decFreshAmt, bFreshWgt);

				// Must run last: it derives price_balance and kb_amt from the prices and quantity
				// set above.
				this.RefreshScanDetailDTO(detailDTO);//计算金额             
				return 1;
			}
			else
			{
				msg = "商品【" + itemNo + "】不存在！";
				return 0;
			}
		}

		/// <summary>
		/// Single-line price fill; "supplyNo" must be present. kb_qty becomes the branch stock
		/// quantity, not clamped here. old_price is the first purchase price, and new_price prefers
		/// the wholesale price, then the purchase price, then 0. Wholesale lookup errors propagate.
		/// </summary>
		protected virtual void CompletePriceInfo(KBDetailDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
		{
            string supplyNo = (string)queryParams["supplyNo"];

			var priceLst = GetValidPrice(stockNo, supplyNo, new List<string> { item.item_no });
			List<PriceDTON> pfPrice;
			pfPrice = GetValidPriceAfterPF(stockNo, supplyNo, new List<string> { item.item_no });
		 
			List<PriceDTO> saleLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            item.kb_qty = getBranchStockQty(item.item_no, stockNo);
			if (priceLst.Any())
			{
				item.old_price = priceLst.First().price;
			}
            if(pfPrice.FirstOrDefault().price == null)
            {
                if (priceLst.Any())
                    item.new_price = priceLst.First().price;
                else
                    item.new_price = 0;
            }
            else{
					item.new_price = pfPrice.FirstOrDefault().price;
            }
		}

		protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			return CreateBaseWhereExpr(dicQueryParams);
		}

		/// <summary>
		/// Always excludes items whose sale_flag is "2" or "3". When UseMainSupply is on and a
		/// non-empty supplyNo is given, it also keeps only items whose main_supcust equals that
		/// supplier.
		/// </summary>
		private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			List<Expression<Func<InnerItemInfo, bool>>> list = new List<Expression<Func<InnerItemInfo, bool>>>();
            list.Add(item => item.sale_flag != "2" && item.sale_flag != "3");

            if(_poSetSrv.UseMainSupply())
            {
                if(dicQueryParams.ContainsKey("supplyNo"))
                {
                    string SupplyNo = EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if(!string.IsNullOrEmpty(SupplyNo))
                    {
                        list.Add(p => p.main_supcust.Equals(SupplyNo));
                    }
                }
            }

			return list;
		}

		/// <summary>
		/// Popup or typed item search. It returns 1 with itemDTO filled when one item is chosen, 0
		/// with msg when nothing valid is found, and otherwise the number of distinct candidates so
		/// the caller can show a list. The query is capped at popPageSizeSet rows, 200 by default.
		/// </summary>
		public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out KBItemDTO itemDTO, ref string msg)
		{
      
			itemDTO = null;
			bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
			int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;//默认200
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : ""); 
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : ""); 
			string place = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "");

			String sFreshNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

			string itemNo1 = "";
			bool bFresh = false;
			bool bFreshWgt = false;
			decimal decFreshAmt = 0;
			decimal decFreshQty = 0;

			// Same fresh-code handling as GetScanDetail: a fresh code is reduced to its item
			// number before the like-query.
			if (!string.IsNullOrEmpty(sFreshNo) && itemNo.StartsWith(sFreshNo))
			{
				FreshItemParse(sFreshNo, itemNo.Trim(), ref itemNo1, ref bFresh, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
				if (bFresh)
				{
					itemNo = itemNo1;
				}
			}

			IQueryable<InnerItemInfo> queryItems;

			if (string.IsNullOrEmpty(place))
			{
				queryItems = this.GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
			}
			else
			{
				queryItems = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);
			}

			var exprLst = this.CreateOnItemEnterWhereExpr(queryParams);
			if (exprLst != null && exprLst.Count > 0)
			{
				foreach (var expr in exprLst)
				{
					queryItems = queryItems.Where(expr);
				}
			}

			// Take limits the candidates before any further filtering, so later counts never
			// exceed the page size.
			List<InnerItemInfo> infoLst = queryItems.Take(popPageSizeSet).ToList();

			// The main-supplier and combine_sta checks apply only to a single match. Multiple
			// matches go straight on to validation.
			if (infoLst.Count == 1)
			{
				if(_poSetSrv.UseMainSupply())
                {
                    {
                        // With UseMainSupply on, a missing supplyNo becomes an empty string, and a
                        // single item then fails unless its main_supcust equals that string.
                        string SupplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
                        infoLst = infoLst.Where(p => p.main_supcust == SupplyNo).ToList();
                        if (infoLst.Count == 0)
                        {
                            msg = "该商品【" + itemNo + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
                
				if (!string.IsNullOrEmpty(filterItemNoType))
				{
					infoLst = infoLst.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
					if (infoLst.Count == 0)
					{
						string typeDesc = this.GetItemNoTypeDesc(filterItemNoType);
						msg = "该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
						return 0;
					}
				}
			}

			List<InnerItemInfo> items = null;
			int n = ValidateItems(infoLst, itemNo, out items, ref msg);
			if (n == 0) return 0;

			// Collapses the validated rows into distinct items before the count decides the
			// result.
			var distinctItems = DistinctQueryableItems(items);

			// Several candidates are narrowed to those whose item_no, item_subno or item_rem
			// exactly equals the typed code. For example, typing 123 when 123 and 1234 both match
			// keeps only 123 and returns 1.
			if (distinctItems.Count != 1)
			{
				List<DistinctInnerItemInfo> filteredItems = distinctItems.FindAll(c => 
				                                                                 c.item_no == itemNo
				                                                                 || c.item_subno == itemNo
				                                                                 || c.item_rem == itemNo);

				if (filteredItems.Count == 1)
				{
					itemDTO = getItemsEx(stockNo,queryParams, curOperId, curBranchNo, itemDTO, bFresh, bFreshWgt, decFreshAmt, decFreshQty, filteredItems[0]) ;
					return 1;
				}
				// This count can also be 1 here when no exact match remains, even though itemDTO
				// stays null in that case.
				return distinctItems.Count;
			}
			else
			{
				DistinctInnerItemInfo item = distinctItems.First();
				itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, bFresh, bFreshWgt, decFreshAmt, decFreshQty, item);
				return 1;
			}
		}

		/// <summary>
		/// The order matters: prices are filled on the item first, then the item becomes a DTO. A
		/// weighed fresh item then gets its parsed quantity, FreshItem applies the fresh amount,
		/// and the amounts are refreshed last.
		/// </summary>
		private KBItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, KBItemDTO itemDTO,bool bFreshItem,bool bFreshWgt,decimal decFreshAmt,decimal decFreshQty, DistinctInnerItemInfo item)
		{
			this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
			itemDTO = Convert2ItemDTO(item);
			if(bFreshItem && bFreshWgt)
				itemDTO.real_qty = decFreshQty;
			this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
			this.RefreshItemDTO(itemDTO);
			return itemDTO ; 
		}

		/// <summary>
		/// voucherNo must be non-empty. pageIndex may be null or at least 0, and pageSize may be
		/// null or above 0, or it throws. total is the full matching row count, and the returned
		/// list is never null.
		/// </summary>
		public override List<KBDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo, int? pageIndex, int? pageSize, out int total)
		{
			if (string.IsNullOrEmpty(voucherNo))
				throw new ArgumentNullException("voucherNo");
			if (pageIndex.HasValue && pageIndex.Value < 0)
				throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
			if (pageSize.HasValue && pageSize.Value <= 0)
				throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

			List<KBDetailDTO> dtos = new List<KBDetailDTO>();

			IQueryable<t_pf_sheet_detail> query = GetInnerDetails(voucherNo, pageIndex, pageSize, out total);
			List<KBDetailDTO> dtoLst = ConvertVoucher2DetailDTO(query, branchNo);
			if (dtoLst != null && dtoLst.Count > 0)
			{
				dtos.AddRange(dtoLst);
			}
			return dtos;
		}

		/// <summary>
		/// Reads the t_pf_sheet_detail lines of the given sheet number through Repository.Query,
		/// ordered by row_id and paged by pageIndex and pageSize; total receives the unpaged count.
		/// </summary>
		protected System.Linq.IQueryable<t_pf_sheet_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
		{
			List<System.Linq.Expressions.Expression<System.Func<t_pf_sheet_detail, bool>>> where = new List<Expression<Func<t_pf_sheet_detail, bool>>>();
			where.Add(d => d.sheet_no == sheetNo);
			var query = this.Repository.Query<t_pf_sheet_detail, decimal?>(where, d => d.row_id, true, pageIndex, pageSize, out total);
			return query;
		}

		/// <summary>
		/// Fills the caller's DataTable with the sheet's lines for export. It fails with error set
		/// for a blank number or when no lines match; a null sheetNo throws at Trim.
		/// </summary>
		public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
		{
			if (string.IsNullOrEmpty(sheetNo.Trim()))
			{
				error = "导出单据编号获取失败！";
				return false;
			}

			var detailDTOs = GetDetailNewBySheetNo(sheetNo.Trim());

			if (detailDTOs.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}

			// Merge adds the DTO table's columns and rows to dt; the named columns are then moved
			// to fixed positions 0 to 6.
			dt.Merge(detailDTOs.ToDataTable());

			// item_no is moved without a Contains check, so the merged table must have that
			// column, or the indexer returns null and the call throws.
			dt.Columns["item_no"].SetOrdinal(0);

            if (dt.Columns.Contains("item_name")) dt.Columns["item_name"].SetOrdinal(1);

			if (dt.Columns.Contains("old_price")) dt.Columns["old_price"].SetOrdinal(2);
			if (dt.Columns.Contains("new_price")) dt.Columns["new_price"].SetOrdinal(3);
			if (dt.Columns.Contains("price_balance")) dt.Columns["price_balance"].SetOrdinal(4);
			if (dt.Columns.Contains("kb_qty")) dt.Columns["kb_qty"].SetOrdinal(5);
			if (dt.Columns.Contains("kb_amt")) dt.Columns["kb_amt"].SetOrdinal(6);

			// Checks dt itself after the merge, so it also fails if nothing was actually merged.
			if (dt.Rows.Count == 0)
			{
				error = "没有查询到任何数据！";
				return false;
			}
			else
			{
				return true;
			}
		}



        #endregion

        #region 扩展单据
        protected override bool BeforeApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The total is rebuilt from the lines before base approval, so the payable entry uses
            // the same sum. A null kb_amt counts as 0.
            decimal? tmpAmt = 0;
            foreach (t_kb_sheet_detail d in details)
            {
                tmpAmt += d.kb_amt ?? 0;
            }

            master.sheet_amt = tmpAmt;

            // The base check sees the master with the rebuilt sheet_amt, and its result decides
            // whether approval goes ahead.
            return base.BeforeApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Runs after base approval and stops at the first failure, returning false with err set by
        /// that step. The steps are: the payable flow, then the inventory flows, then, only for
        /// kb_type "0" after trimming, the branch price update. Each step saves on its own.
        /// </summary>
        protected override bool AfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            bool bResult = base.AfterApprove(master, details, operId, branchNo, ref err);
            if (!bResult)
                return bResult;
            bResult = InsertFmFlowAfterApprove(master, ref err);
            if (!bResult)
                return bResult;

            bResult = InsertImFlowAfterApprove(master, details, operId, branchNo, ref err);
            if (!bResult)
                return bResult;

            if (!string.IsNullOrEmpty(master.kb_type) && master.kb_type.Trim() == "0")
            {
                bResult = UpdateInPriceAfterApprove(master, details, operId, branchNo, ref err);//更新价格表进价
            }
           
            return bResult;
        }


        private bool InsertFmFlowAfterApprove(t_kb_sheet_master master, ref string err)
        {
            bool bResult = false;
            // should_amt is the negated sheet total, so a sheet_amt of 10 gives -10 and a null
            // total gives 0. The date is the approval work_date, and the supplier and branch come
            // from the master.
            t_fm_recpay_flow recPayFlow = new t_fm_recpay_flow()
            {
                pay_type = -1,
                voucher_no = master.sheet_no,
                trans_no = "KB",
                should_amt = -1 * (master.sheet_amt ?? 0 ),
                sheet_amt = 0,
                already_amt = 0,
                tax_amt = 0,
                sale_way = "A",
                oper_date = master.work_date,
                settle_flag = "0",
                supcust_no = master.supcust_no,
                pay_way = "A",
                branch_no = master.branch_no,
                acc_type = "S",
                memo = master.memo,
                check_flag = "0",
                coin_no = "RMB",
                com_flag = "0"
            };

            try
            {
                this.Repository.Add(recPayFlow);
                this.Repository.Save();
                bResult = true;

            }
            catch (Exception ex)
            {
                err = ex.Message;
            }

            return bResult;
        }

        /// <summary>
        /// One inventory flow per line, all saved in one call. real_qty and pre_qnty are kb_qty,
        /// price is the negated price_balance and cost_price is new_price. For example, kb_qty 5
        /// with a balance of 2 gives a price of -2 and a sheet_amt of -10. A null quantity or
        /// balance gives a null sheet_amt.
        /// </summary>
        private bool InsertImFlowAfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            bool bResult = false;

            List<t_im_flow> imFlow = new List<t_im_flow>();

            foreach (t_kb_sheet_detail detail in details)
            {
               imFlow.Add(new t_im_flow
                {
                    voucher_no = master.sheet_no,
                    oper_date = master.work_date,
                    trans_no = master.trans_no,
                    branch_no = master.branch_no,
                    db_no = "+",
                    oper_id = master.confirm_man,
                    item_no = detail.item_no,
                    real_qty = detail.kb_qty,
                    price = -detail.price_balance,
                    cost_price = detail.new_price,
                    sheet_amt = detail.kb_qty * -detail.price_balance,
                    pre_qnty = detail.kb_qty,
                    com_flag = "0",
                    sale_way = master.kb_type 
                });
            };

            try
            {
                this.Repository.Add(imFlow);
                this.Repository.Save();
                bResult = true;

            }
            catch (Exception ex)
            {
                err = ex.Message;
            }

            return bResult;
        }


        /// <summary>
        /// 更新机构商品价格
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool UpdateInPriceAfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Sets price to the line's new_price on each t_pc_branch_price row of the master's
            // branch whose item appears in the lines, then saves once. Items with no branch price
            // row get none created.
            bool bResult = false;

            IEnumerable<string> itemNos = details.Select(c => c.item_no);

            // itemNos comes from the lines in memory and is used inside the query as a Contains
            // filter on item_no.
            var items = from i in this.Repository.t_pc_branch_price
                        where i.branch_no == master.branch_no && itemNos.Contains(i.item_no)
                        select i;

            foreach (var item in items)
            {
                // When an item appears on several lines, Find takes the first one, so that line's
                // new_price wins.
                var detail = details.Find(c => c.item_no == item.item_no);

                if (detail != null)
                    item.price = detail.new_price;
            }
            try
            {
                // Changes to the tracked price rows are stored by this Save; an exception sets err
                // and returns false.
                this.Repository.Save();
                bResult = true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return bResult;
        }


        #endregion

        #region 统计部分
        /// <summary>
        /// 获取统计脚记录
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public List<KBOrderDTO> GetOrderFooterDTO(List<KBOrderDTO> orders)
        {
            // Always returns exactly one row labelled "合计" in sheet_no. With orders, sheet_amt is
            // their sum with null read as 0; for example, 100 and null give 100.
            List<KBOrderDTO> footers = new List<KBOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal tmpAmt = 0;
                foreach (KBOrderDTO d in orders)
                {
                    tmpAmt += d.sheet_amt.GetValueOrDefault(0);
                }

                KBOrderDTO footer = new KBOrderDTO();
                footer.sheet_no = "合计";
                footer.sheet_amt = tmpAmt;
                footers.Add(footer);

            }

            // Only reached for null or empty input, so the grid still gets a total row, with no
            // amount.
            if (footers.Count == 0)
            {
                KBOrderDTO footer = new KBOrderDTO();
                footer.sheet_no = "合计";
                footers.Add(footer);
            }
            return footers;
        }

		#endregion
		#endregion
	}
}
