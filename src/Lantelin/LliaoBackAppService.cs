/*
 * Handles LliaoBack sheets. Before a new sheet is saved it prices and stamps the detail lines, and
 * on approval it builds the master record. It also pages and totals detail lines, fills price and
 * stock for looked-up items, and renders a POS receipt as HTML. Most members override hooks of the
 * generic base service, so the base decides when each one runs. The largest path is GetImportData.
 * It reads a spreadsheet or text file and resolves each distinct code to an item with one SQL
 * query, by item number, style number or barcode. It then merges the file rows into detail lines
 * through RefreshImportDetailDTO and writes the rejected codes to an Excel file. LoadSelectItems
 * fetches item lists by class, brand or supplier and copies them into new item DTOs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService : BaseBusinessAppService<LliaoBackMasterDTO, LliaoBackDetailDTO, LliaoBackOrderDTO, LliaoBackItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {
        private ILliaoBackSetting _LliaoBackSetSrv;
        private ISheetNoService _sheetNoSrv;
        
        /// <summary>
        /// Passes a new LliaoBackValidator to the base, so the base's validation uses it for this
        /// sheet type, then creates the setting and sheet-number services held in the two fields.
        /// </summary>
        public LliaoBackAppService()
            : base(new LliaoBackValidator())
        {
            this._LliaoBackSetSrv = new LliaoBackSetting();
            this._sheetNoSrv = new SheetNoService();
        }

        
        /// <summary>
        /// Runs before a new sheet is saved. Each detail's sub_amt becomes valid_price × real_qty,
        /// with null values as 0: for example 12.50 × 4 = 50.00, and a null price gives 0. Each
        /// detail also takes the master's branch_no, so lines always carry their header's branch.
        /// The base save is called only after both are set, so it sees the final amounts.
        /// </summary>
        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)
        {
            details.ForEach(p =>
            {
                p.sub_amt = p.valid_price.GetValueOrDefault() * p.real_qty.GetValueOrDefault();
                p.branch_no = master.branch_no;
            });
            base.BeforeNewSave(master, details, operId, branchNo);
        }
       


        
        /// <summary>
        /// Builds the master record stored when a sheet is approved; a null DTO gives null. Both
        /// d_branch_no and bom_branch_no take dto.bom_branch_no, and trans_no and db_no are fixed
        /// codes. confirm_man is the approving operId and work_date is the server's local time.
        /// approve_flag is set to Approved here rather than copied from the DTO.
        /// </summary>
        protected override t_ms_sheet_master CreateApproveMaster(LliaoBackMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_ms_sheet_master master = new t_ms_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.bom_branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                bom_branch_no = dto.bom_branch_no,
                trans_flag = "",
                trans_no = "RE",
                db_no = "+",
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,

                branch_flag = "",
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }


        /// <summary>
        /// 创建分店，和分区用于输入的过滤器存储对象
        /// </summary>
        /// <param name="isArea">是否使用分区查询</param>
        /// <param name="areaNo">分区编号，不用分区过滤为null</param>
        /// <returns>过滤器存储对象，用于GetBranch查询方法的过滤器参数</returns>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> whereExpression = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            // A missing "type" key counts as empty text. A present value is read with dynamic
            // ToObject<string>(), so at run time it must be an object that offers that method.
            string orderSource = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only "0" copies in the base branch and area filters. Any other value, or no key at
            // all, returns an empty list.
            if ("0".Equals(orderSource))
            {
                whereExpression.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return whereExpression;
        }

        /// <summary>
        /// Returns a new, empty DTO and never reads master.
        /// </summary>
        protected override LliaoBackMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            return new LliaoBackMasterDTO();
        }

        public override List<LliaoBackDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // pageIndex must be at least 0 and pageSize greater than 0 when given. All rows are
            // sorted, total counts them all, and then the page (from 1) is taken.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));

            List<LliaoBackDetailDTO> details = new List<LliaoBackDetailDTO>();

            // Rows come from GetDetailBySql. A null or empty result leaves details empty, so total
            // becomes 0 and an empty list is returned.
            List<LliaoBackDetailDTO> detailList = GetDetailBySql(sheetNo);
            if (detailList != null && detailList.Any())
            {
                details.AddRange(detailList);
            }
            // OrderByDetailDTOList is curried: it takes the list, then the sort field, then the
            // direction. Sorting happens before paging, so each page follows the chosen order.
            details = OrderByDetailDTOList(details)(sort)(asc);
            total = details.Count;
            // Paging needs both values; with either one missing, the whole sorted list is
            // returned. Example: pageIndex 3 and pageSize 20 skip 40 rows and take rows 41 to 60.
            // pageIndex 0 is clamped by Math.Max and gives the same rows as page 1.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                details = details.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return details;
        }
        
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Prefixes the base export name with a fixed Chinese sheet-type label.
            string baseName = base.GenerateItemDetailsExportFileName(sheetNo);
            return "领料退回单" + baseName;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string baseName = base.GenerateItemDetailsExportFileName(sheetNo);
            return "领料退回单" + baseName;
        }

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // stockNo is the "branchNo" query value, or empty text when that key is absent.
            string stockNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            // Price type "2" is looked up at the login branch and goes into sale_price. Type "3"
            // is looked up at the query's branch and goes into price. Only the first entry of each
            // list is used, and a field keeps its old value when its list is empty.
            List<PriceDTO> priceList = getItemPriceBase(itemNos: new List<string> { obj.item_no }, stockNo: loginBranchNo, priceType: "2");
            List<PriceDTO> salePriceList = getItemPriceBase(itemNos: new List<string> { obj.item_no }, stockNo: stockNo, priceType: "3");
            if (salePriceList.Any())
            {
                obj.price = salePriceList.First().price;
            }
            if (priceList.Any())
            {
                obj.sale_price = priceList.First().price;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Stock is read for the branch in the "branchNo" query value, not for the login
            // branch; a missing key passes empty text to getBranchStockQty.
            string stockNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, stockNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must hold "loginBranchNo", since the dictionary indexer throws
            // KeyNotFoundException otherwise. The value passes through dynamic before the string
            // cast, so the cast is resolved at run time.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            // Only reorders the arguments for the base overload, which takes the item list first.
            List<PriceDTO> retLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return retLst;
        }

        public override List<LliaoBackDetailDTO> GetFooterDTO(List<LliaoBackDetailDTO> details)
        {
            // Always returns exactly one footer row carrying the total label, for null, empty and
            // non-empty input alike. Only large_qty, real_qty, sub_amt and tax_amt are summed,
            // with nulls as 0; for example, lines with real_qty 3 and null sum to 3.
            List<LliaoBackDetailDTO> ldto = new List<LliaoBackDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeqty = 0;
                decimal qty = 0;
                decimal amt = 0;
                decimal sal = 0;
                decimal sub = 0;
                decimal vali = 0;
                decimal tax = 0;
                decimal disc = 0;
                foreach (var p in details)
                {
                    largeqty = largeqty + p.large_qty.GetValueOrDefault(0);
                    qty = qty + p.real_qty.GetValueOrDefault(0);
                    amt = amt + p.sub_amt.GetValueOrDefault(0);
                    tax = tax + p.tax_amt.GetValueOrDefault(0);
                }
                LliaoBackDetailDTO d = new LliaoBackDetailDTO();
                d.item_no = "合计";
                d.large_qty = largeqty;
                d.real_qty = qty;
                d.sub_amt = amt;
                d.tax_amt = tax;
                ldto.Add(d);
            }
            // Reached only when details was null or empty. The footer then still shows its label,
            // but every sum is left at its default rather than set to 0.
            if (ldto.Count == 0)
            {
                LliaoBackDetailDTO d = new LliaoBackDetailDTO();
                d.item_no = "合计";
                ldto.Add(d);
            }
            return ldto;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, scan, selection and import lookups all take their conditions from
            // CreateBaseWhereExpr, which returns a new empty list. None of these overrides
            // contributes a condition of its own.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retLst = CreateBaseWhereExpr(dicQueryParams);
            return retLst;
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string loginBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            // Type "3" feeds price and type "2" feeds sale_price, both looked up at stockNo.
            // sale_price is set only inside the type-3 check. There, salePriceList.First() needs
            // at least one type-2 entry, because First throws InvalidOperationException on an
            // empty list.
            List<PriceDTO> priceList = getItemPriceBase(itemNos: new List<string> { item.item_no }, stockNo: stockNo, priceType: "3");
            List<PriceDTO> salePriceList = getItemPriceBase(itemNos: new List<string> { item.item_no }, stockNo: stockNo, priceType: "2");
            if (priceList.Any())
            {
                item.price = priceList.First().price;
                item.sale_price = salePriceList.First().price;
            }
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same empty list as CreateOnItemEnterWhereExpr.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retLst = CreateBaseWhereExpr(dicQueryParams);
            return retLst;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same empty list as CreateOnItemEnterWhereExpr.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retLst = CreateBaseWhereExpr(dicQueryParams);
            return retLst;
        }

        public override void CompletePriceInfo(List<LliaoBackDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Prices for all items are fetched in two calls, one per price type, rather than once
            // per item.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string loginBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            List<PriceDTO> priceList = getItemPriceBase(itemNos: itemNos, stockNo: stockNo, priceType: "3");
            List<PriceDTO> salePriceList = getItemPriceBase(itemNos: itemNos, stockNo: stockNo, priceType: "2");
            // Each item must have a type-3 entry in priceList, because First with a predicate
            // throws InvalidOperationException when none matches; price and valid_price both take
            // that value. sale_price changes only when a type-2 entry matches; otherwise it keeps
            // its previous value.
            items.ForEach(p =>
            {
                string itemNo = p.item_no;
                p.price = priceList.First(s => s.item_no == p.item_no).price;
                p.valid_price = priceList.First(s => s.item_no == p.item_no).price;

                EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO sale = salePriceList.FirstOrDefault(c => c.item_no == p.item_no);
                if (sale != null)
                {
                    p.sale_price = sale.price;
                }
            });
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Same empty list as CreateOnItemEnterWhereExpr.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retLst = CreateBaseWhereExpr(dicQueryParams);
            return retLst;
        }

        public override List<LliaoBackDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // The outputs are set first, so every early return leaves them defined:
            // lstInvalidItemNo empty, and invailditems and txtFilePath as empty text.
            List<LliaoBackDetailDTO> ret = new List<LliaoBackDetailDTO>();
            lstInvalidItemNo = new List<string>();
            List<int> lstInvalidRowId = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;

            // A missing file returns the empty list rather than throwing.
            if (!System.IO.File.Exists(filePath))
                return ret;
            DataTable dt = null;
            // The extension is compared in lower case, so ".XLSX" is read like ".xlsx". Any other
            // extension leaves dt null and ends in the ArgumentException below, as does a file
            // with no rows.
            string ex = System.IO.Path.GetExtension(filePath);
            ex = ex.ToLower();
            if (ex == ".xls" || ex == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (ex == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            // Without an item_no mapping nothing can be matched, so an empty list is returned. The
            // barcode mapping is optional and is read only for stock_type "P" items.
            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            ImportColumnMap mapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (mapItemNo == null)
                return ret;
            string sourceItemNoCol = mapItemNo.source;
            // The distinct codes from the mapped column drive both the SQL filter and the matching
            // loop. Repeated codes in the file are handled later by walking every row that carries
            // the code.
            var itemNos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();//把所有不同货号查询出来

            // Both options are optional query values and fall back to empty text.
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            ImportColumnMap realqtyMap = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            
            if (realqtyMap != null)
            {
                // Adding a missing real_qty source column lets RefreshImportDetailDTO index that
                // column on every row; indexing a DataRow by an absent column name throws
                // ArgumentException.
                if (!dt.Columns.Contains(realqtyMap.source))
                {
                    dt.Columns.Add(realqtyMap.source);
                }
            }

            // Any non-empty requirePlace turns on the storage-place CTEs, joins and columns.
            // Otherwise place_no and place_name are selected as empty text.
            bool returnPlace = !string.IsNullOrEmpty(requirePlace);

            #region 构造主sql

            // where starts with "1=1" so every later condition can begin with "and".
            StringBuilder query = new StringBuilder();
            StringBuilder where = new StringBuilder(" where 1=1 ");

            // The stockQty CTE sums stock across every branch that shares the first four
            // characters of @stockNo, so sub-branches are rolled up under their parent code. Its
            // branch_no column holds that four-character prefix, and the main select joins it with
            // ss.branch_no = LEFT(@branchNo,4). Both parameters get the same stockNo value further down.
            query.AppendLine(";with stockQty as (");//创建临时表
            // avg_cost is a plain average over the grouped rows, not weighted by quantity: costs
            // 10 and 14 give 12 whatever the stock in each branch.
            query.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            query.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");//注意这里将branch_no截取4位去找
            query.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            query.AppendLine(")");

            if (returnPlace)
            {
                query.AppendLine(",imStock as(");//创建临时表
                query.AppendLine("select * from (");
                query.AppendLine("	SELECT ");
                // Keeps one place per item (RowNo = 1), ordered by p.status and then place_no.
                // Only targets at the exact @stockNo branch count, not at its four-character
                // prefix.
                query.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                query.AppendLine("		AS RowNo,");
                query.AppendLine("	item_no = a.item_no,");
                query.AppendLine("	place_no = p.place_no,");
                query.AppendLine("	place_name = p.place_name,");
                query.AppendLine("	branch_no = a.branch_no,");
                query.AppendLine("	status = p.status");
                query.AppendLine("	from t_im_stock_target a");
                query.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                query.AppendLine("	)t");
                query.AppendLine("where t.RowNo=1");
                query.AppendLine(")");

                query.AppendLine(",combItemDis as(select * from (");//创建临时表
                query.AppendLine("	SELECT ");
                // Keeps one combination row per component item. Rows are taken only where the
                // combined item has combine_sta '4' and has stock at @stockNo. Items are ordered
                // only by item_no, so when several rows exist the query does not fix which one
                // survives.
                query.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                query.AppendLine("		AS RowNo,");
                query.AppendLine("	item_no = a.item_no,");
                query.AppendLine("	comb_item_no = a.comb_item_no,");
                query.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");
                query.AppendLine("	from t_bd_item_combsplit a");
                query.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                query.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                query.AppendLine("	)t");
                query.AppendLine("where t.RowNo=1");
                query.AppendLine(")");
            }

            query.AppendLine("select ");
            query.AppendLine("item_no = i.item_no,");
            query.AppendLine("item_name = i.item_name,");
            query.AppendLine("item_subno = i.item_subno,");
            query.AppendLine("item_size = i.item_size,");
            query.AppendLine("item_price = i.price,");
            query.AppendLine("item_sup_flag = i.item_sup_flag,");
            query.AppendLine("item_rem = i.item_rem,");
            query.AppendLine("item_supcust = i.item_supcust,");
            query.AppendLine("item_clsno = i.item_clsno,");
            query.AppendLine("item_brand = i.item_brand,");
            query.AppendLine("unit_no = i.unit_no,");
            query.AppendLine("valid_days = i.valid_days,");
            query.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            query.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            query.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            query.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            query.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            query.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            query.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            query.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            query.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            query.AppendLine("main_supcust = i.main_supcust,");
            query.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            query.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            query.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // With tax display on, all three tax columns come from dbo.fn_get_item_tax for today's
            // date at @stockNo. The flag is '1' for tax and purchase_tax and '0' for sale_tax.
            // Otherwise the item's own rates are used, with nulls as 0.
            if (_sysSetSrv.TaxShow())
            {
                query.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                query.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                query.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                query.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                query.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                query.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            query.AppendLine("combine_sta = i.combine_sta,");
            query.AppendLine("item_stock = i.item_stock,");
            query.AppendLine("status = i.status,");
            query.AppendLine("try_flag = i.try_flag,");
            query.AppendLine("stock_type = i.stock_type,");
            query.AppendLine("product_area = i.product_area,");
            query.AppendLine("package_ratio = i.package_ratio,");
            // Alias p is the branch price row at the four-character prefix of @stockNo. When it is
            // missing, price, base_price and sale_price are 0 for a branch whose trade_type is
            // '8', and the item's own value otherwise. Example: no branch row, trade_type '8' and
            // an item price of 5 give price 0.
            query.AppendLine("branch_no = ISNULL(p.branch_no,''),");
            query.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            query.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            query.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            query.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            query.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            query.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            query.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            query.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            query.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            query.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            query.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            query.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            query.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            query.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            query.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            query.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            query.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            query.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // my_stock and cost_price come from the prefix-level stock CTE, and are 0 when the
            // item has no stock rows.
            query.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            query.AppendLine("other_stock=0.00,");
            query.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            query.AppendLine("not_sale_days = i.not_sale_days,");
            if (returnPlace)
            {
                query.AppendLine("place_no = iss.place_no, ");
                query.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                query.AppendLine("place_no = '', ");
                query.AppendLine("place_name = '',");
            }
            query.AppendLine("box_conn_qty = i.box_conn_qty,");
            // Quantities and amounts start at 0; they are filled later by the file rows and by
            // CompletePriceInfo.
            query.AppendLine("large_qty = 0.00,");
            query.AppendLine("real_qty = 0.00,");
            query.AppendLine("send_qty = 0.00,");
            query.AppendLine("sub_amt = 0.00,");
            query.AppendLine("sale_total = 0.00,");
            query.AppendLine("tax_amt = 0.00,");
            query.AppendLine("memo = ''");

            query.AppendLine("from t_bd_item_info i");
            // Because of this inner join on the branch row for @stockNo, an unknown stockNo
            // returns no items at all, so every imported code is reported as invalid.
            query.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            query.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            query.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (returnPlace)
            {
                query.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                query.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            query.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            query.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            query.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            query.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            query.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            query.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            query.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            query.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            query.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            query.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            query.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            #endregion

            StringBuilder tmp = new StringBuilder();
            // Builds a quoted, comma-separated IN list from the distinct codes, doubling quotes
            // through EscapeSql; for example, A1 and O'B give 'A1', 'O''B' .
            for (int i = 0; i < itemNos.Count; i++)
            {
                string s = EscapeSql(itemNos[i]);
                if (i == 0)
                {
                    tmp.Append(string.Format(@"'{0}'", s));
                }
                else
                {
                    tmp.Append(string.Format(@", '{0}' ", s));
                }
            }
            if (this.ImportChoose)
            {
                // The match mode comes from the "primaryKey" query value, 0 when absent, and is
                // mapped through GetImportChooseFlag. Convert.ToInt32 throws FormatException on
                // non-numeric text.
                dynamic obj = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                // The group opens with "1 = 2" so each case can add its alternatives as " or …",
                // and unknown flags fall back to matching item_no. Barcode modes test
                // t_bd_item_barcode through exists, so an item with several matching barcodes
                // still appears once.
                ImportChooseFlag importChooseFlag = (ImportChooseFlag)GetImportChooseFlag(obj);
                where.Append("and ( 1 = 2 ");
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.货号:
                        where.AppendFormat(" or i.item_no in ({0}) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.款号:
                        where.AppendFormat(" or i.item_subno in ({0}) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.货号及款号:
                        where.AppendFormat(" or i.item_no in ({0}) ", tmp.ToString());
                        where.AppendFormat(" or i.item_subno in ({0}) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.条码:
                        where.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.货号及条码:
                        where.AppendFormat(" or i.item_no in ({0}) ", tmp.ToString());
                        where.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.款号及条码:
                        where.AppendFormat(" or i.item_subno in ({0}) ", tmp.ToString());
                        where.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", tmp.ToString());
                        break;
                    case ImportChooseFlag.货号款号及条码:
                        where.AppendFormat(" or i.item_no in ({0}) ", tmp.ToString());
                        where.AppendFormat(" or i.item_subno in ({0}) ", tmp.ToString());
                        where.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", tmp.ToString());
                        break;
                    default:
                        where.AppendFormat(" or i.item_no in ({0}) ", tmp.ToString());
                        break;
                }
                where.Append(" ) ");
            }
            else
            {
                where.AppendFormat("and (i.item_no in ({0}))", tmp.ToString());
            }

            // Data-right filters apply only when price data authorization is on. A grant of type
            // All lifts every restriction. Otherwise each Brand or Category grant with a non-empty
            // list adds its own AND condition, so several grants narrow the result together.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                var grants = _grantSrv.GetDataRights(currentOperId);
                if (grants.Count > 0)
                {
                    if (!grants.Any(e => e.dataRightType == DataRightType.All))
                    {
                        foreach (var g in grants)
                        {
                            if (g.dataRightType == DataRightType.Brand)
                            {
                                if (g.typeList.Count > 0)
                                {
                                    var sysValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                    // When the system value "brand_one_level_6bit" is "1", an
                                    // item's brand must equal a granted code. Any other value, "0"
                                    // by default, switches to prefix matching.
                                    if (sysValue == "1")
                                    {
                                        where.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", g.typeList.Select(x => EscapeSql(x))));
                                    }
                                    else
                                    {
                                        // Collects the distinct first character and first two
                                        // characters of each granted brand. For example, grants
                                        // ABC and AD give A, AB and AD, and an item brand AZ9 then
                                        // passes through its first character A.
                                        List<string> types = new List<string>();
                                        foreach (var t in g.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(t))
                                            {
                                                if (t.Length >= 1 && !types.Contains(t.Substring(0, 1)))
                                                {
                                                    types.Add(t.Substring(0, 1));
                                                }
                                                if (t.Length >= 2 && !types.Contains(t.Substring(0, 2)))
                                                {
                                                    types.Add(t.Substring(0, 2));
                                                }
                                            }
                                        }
                                        where.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", types.Select(x => EscapeSql(x))));
                                    }
                                }
                            }

                            if (g.dataRightType == DataRightType.Category)
                            {
                                if (g.typeList.Count > 0)
                                {
                                    // Same one- and two-character prefix rule as for brands,
                                    // applied to item_clsno. For example, a granted class 0103
                                    // yields 0 and 01, so any class starting with 0 passes.
                                    List<string> types = new List<string>();
                                    foreach (var t in g.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(t))
                                        {
                                            if (t.Length >= 1 && !types.Contains(t.Substring(0, 1)))
                                            {
                                                types.Add(t.Substring(0, 1));
                                            }
                                            if (t.Length >= 2 && !types.Contains(t.Substring(0, 2)))
                                            {
                                                types.Add(t.Substring(0, 2));
                                            }
                                        }
                                    }
                                    where.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", types.Select(x => EscapeSql(x))));
                                }
                            }
                        }
                    }
                }
                else
                {
                    query.Clear();
                }
            }

            #region 判断是否有捆绑商品

            // Separately finds the requested codes that are rejected by rule, to report why they
            // are dropped. Only item_no is compared here, so codes matched by style number or
            // barcode never appear in this message.
            string invalidItemNo = string.Empty;
            StringBuilder queryStatusNotOk = new StringBuilder();
            queryStatusNotOk.AppendLine("select");
            queryStatusNotOk.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            queryStatusNotOk.AppendLine("from t_bd_item_info i");
            queryStatusNotOk.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            queryStatusNotOk.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNos.Select(x => EscapeSql(x)))));

            // Runs as a separate read-uncommitted query before the main one; a null or empty
            // result leaves the message empty.
            List<InnerItemInfo> statusNotOkItems = Repository.QueryReadUncommitted<InnerItemInfo>(queryStatusNotOk.ToString());
            if (statusNotOkItems == null || statusNotOkItems.Count() <= 0)
            {
                invalidItemNo = string.Empty;
            }
            else
            {
                string unManageItems = string.Empty;
                string nonActiveItems = string.Empty;
                string neverSaleItems = string.Empty;
                string eliminatedItems = string.Empty;
                invalidItemNo = string.Empty;
                foreach (var item in statusNotOkItems)
                {
                    // An item that lacks stock management, is not a bundle and also has sale_flag
                    // '2' is listed only under the first heading, because of the else-if.
                    if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(unManageItems)) unManageItems = "<br>不管理库存并且非捆绑商品：";
                        unManageItems += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(eliminatedItems)) eliminatedItems = "<br>已淘汰：";
                        eliminatedItems += string.Format("{0},", item.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(nonActiveItems))
                {
                    nonActiveItems = nonActiveItems.Substring(0, nonActiveItems.Length - 1);
                    invalidItemNo = invalidItemNo + nonActiveItems + "。";
                }

                // Each non-empty group loses its trailing comma and gains a full stop. For
                // example, items A1 and B2 become the heading followed by A1,B2 and the stop.
                // Groups are joined in this fixed order.
                if (!string.IsNullOrWhiteSpace(unManageItems))
                {
                    unManageItems = unManageItems.Substring(0, unManageItems.Length - 1);
                    invalidItemNo = invalidItemNo + unManageItems + "。";
                }

                if (!string.IsNullOrWhiteSpace(neverSaleItems))
                {
                    neverSaleItems = neverSaleItems.Substring(0, neverSaleItems.Length - 1);
                    invalidItemNo = invalidItemNo + neverSaleItems + "。";
                }

                if (!string.IsNullOrWhiteSpace(eliminatedItems))
                {
                    eliminatedItems = eliminatedItems.Substring(0, eliminatedItems.Length - 1);
                    invalidItemNo = invalidItemNo + eliminatedItems + "。";
                }
            }
            // invailditems changes only when some message text was built, so otherwise it stays
            // empty.
            if (!string.IsNullOrWhiteSpace(invalidItemNo))
            {
                invailditems = invalidItemNo;
            }
            #endregion

            where.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");
            where.Append(" AND i.sale_flag != '2' ");
            string requirePlaceDesc = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType)) requirePlaceDesc = GetItemNoTypeDesc(filterItemNoType);

            // The main query runs with the stock and sale conditions appended above. They exclude
            // the same items the message lists, so those codes find no match in the loop below and
            // are recorded as invalid too.
            List<LliaoBackDetailDTO> items = new List<LliaoBackDetailDTO>();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@stockNo", stockNo));
            sqlParams.Add(new SqlParameter("@branchNo", stockNo));
            items = Repository.QueryReadUncommitted<LliaoBackDetailDTO>(query.ToString() + where.ToString(), sqlParams.ToArray());

            itemNos = itemNos.Distinct().ToList();//将导入的商品数量去重

            List<t_bd_item_barcode> barcodes = new List<t_bd_item_barcode>();
            // Barcode rows are fetched only for match modes that include barcodes, and only when
            // some item was found. They are selected by the found items' numbers, so GetFirstItem
            // can map an imported barcode back to its item.
            if (this.ImportChoose && items != null && items.Count > 0)
            {
                dynamic obj = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                ImportChooseFlag importChooseFlag = (ImportChooseFlag)GetImportChooseFlag(obj);
                bool err = (importChooseFlag == ImportChooseFlag.条码 || importChooseFlag == ImportChooseFlag.货号及条码 || importChooseFlag == ImportChooseFlag.款号及条码 || importChooseFlag == ImportChooseFlag.货号款号及条码);
                if (err)
                {
                    tmp = new StringBuilder();
                    for (int i = 0; i < items.Count; i++)
                    {
                        string s = EscapeSql(items[i].item_no);
                        if (i == 0)
                        {
                            tmp.Append(string.Format(@"'{0}'", s));
                        }
                        else
                        {
                            tmp.Append(string.Format(@", '{0}' ", s));
                        }
                    }
                    string queryBarCode = string.Format(@" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", tmp.ToString());
                    sqlParams = new List<SqlParameter>();
                    barcodes = Repository.QueryReadUncommitted<t_bd_item_barcode>(queryBarCode, sqlParams.ToArray());
                }
            }
            // Sets price and valid_price to each item's type-3 price before matching, so imported
            // lines start from that price unless the file maps a price column.
            CompletePriceInfo(items, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            List<LliaoBackDetailDTO> retLst = new List<LliaoBackDetailDTO>();
            // index is the 1-based position of the code in the distinct list, not the file row,
            // and is the value stored in the invalid-row list.
            int index = 0;
            foreach (var itemNo in itemNos)
            {
                index++;
                // The code is trimmed for matching, but the untrimmed code is what gets reported
                // as invalid and what the row filter below compares with.
                LliaoBackDetailDTO item = GetFirstItem(itemNo.Trim(), items, barcodes);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowId.Add(index);
                    continue;
                }
                string item_barcode = string.Empty;
                
                // Items whose combine_sta appears anywhere in filterItemNoType are rejected; this
                // is a substring test on that text.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowId.Add(index);
                    continue;
                }

                item_barcode = string.Empty;
                LliaoBackDetailDTO d = null;
                // Every file row carrying this code is merged into lines. The filter compares the
                // converted cell text with the untrimmed code.
                System.Data.EnumerableRowCollection<DataRow> ds = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                if (ds == null)
                    continue;
                foreach (var row in ds)
                {
                    Predicate<LliaoBackDetailDTO> match;
                    // Items of stock type "P" get one line per item and barcode, with the barcode
                    // taken from the mapped column (empty when none is mapped); other items share
                    // a single line per item.
                    if (item.stock_type == "P")
                    {
                        if (mapBarcode != null)
                        {
                            item_barcode = SIConverter.TryStr(row[mapBarcode.source]).Trim();
                        }
                        else
                        {
                            item_barcode = "";
                        }
                        match = e => e.item_no == item.item_no && SIConverter.TryStr(e.item_barcode).Trim() == item_barcode;
                    }
                    else
                    {
                        match = e => e.item_no == item.item_no;
                    }
                    // An existing line is reused, so repeated rows overwrite rather than add:
                    // quantities 3 and then 5 for the same line leave real_qty at 5. A new line
                    // starts from the matched item through Mapper.
                    d = retLst.Find(match);
                    if (d == null)
                    {
                        d = new LliaoBackDetailDTO();
                        d = Mapper(item, d);
                    }

                    List<DataRow> rows = new List<DataRow>(new[] { row }); ;
                    this.RefreshImportDetailDTO(d, columnMaps, rows);
                    // The Exists check stops a reused line from being added a second time.
                    if (!retLst.Exists(match))
                    {
                        retLst.Add(d);
                    }

                }
            }


            // Copies the lines into the returned list in first-seen order.
            retLst.ForEach(r => ret.Add(r));
            // Invalid codes are de-duplicated before the report is written; row ids are kept as
            // collected.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The report is written under serverMapPath with a name timestamped to the second.
                // txtFilePath returns the same file name under _exportDirName, joined with a
                // forward slash.
                string fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string dir = serverMapPath;
                string path = dir + "\\" + fileName;
                txtFilePath = _exportDirName + "/" + fileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRowId, path);
            }

            return ret;
        }

        /// <summary>
        /// Resolves a code in three steps, each returning the first hit in items order. It tries
        /// the exact trimmed item_no, then the trimmed item_subno, then barcodes. The barcode step
        /// collects the barcode rows equal to the code and returns the first item whose item_no is
        /// among them. Null item_no or item_subno values are skipped in the first two steps, and
        /// null is returned when nothing matches.
        /// </summary>
        protected virtual LliaoBackDetailDTO GetFirstItem(string itemNo, List<LliaoBackDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            LliaoBackDetailDTO item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    item = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (item != null)
                        return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'B
        /// becomes O''B; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns true, so GetImportData takes its match-mode path with the "primaryKey" flag.
        /// </summary>
        public override bool ImportChoose
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a new empty list on each call and never reads dicQueryParams.
        /// </summary>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retLst = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return retLst;
        }

        /// <summary>
        /// Renders the receipt as an HTML table into printDto.content. Sheet number, names, item
        /// text and memo are HTML-encoded. Width, font size, title height and title from printDto
        /// are inserted as given.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, LliaoBackMasterDTO master, List<LliaoBackDetailDTO> details)
        {
            StringBuilder content = new StringBuilder();
            content.Append(@"<table border=""0""  class=""posprint""   style=""width:" + printDto.tbWidth + @";font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            content.Append(@"<tr style=""height:" + printDto.titleHeight + @";""><td align=""center""  colspan=""2"">" + printDto.title + "</td></tr>");
            content.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">" + ("No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim())) + "</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">" + ("审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "")) + "</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">" + ("审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName)) + "</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">" + ("制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name)) + "</td></tr>");
            content.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">");
            content.Append(@"<table border=""0""  style=""width:97%;font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            content.Append(@"<tr><td style=""width:70%"">货号/品名</td><td  style=""width:30%"" align=""right"">数量</td></tr>");
            // Each quantity is rounded to two places with Math.Round's default to-even rule, both
            // for display and before it is added. The total therefore equals the sum of the shown
            // figures: 2.345 and 1.111 show 2.34 and 1.11 and total 3.45. A null real_qty counts
            // as 0.
            decimal totalQty = 0;
            foreach (var d in details)
            {
                // Each item takes two rows: the item number alone, then the name with the
                // quantity. The Trim calls need item_no and item_name to be non-null.
                content.Append(@"<tr><td colspan=""2"">" + System.Net.WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                content.Append(@"<tr><td>" + System.Net.WebUtility.HtmlEncode(d.item_name.Trim()) + @"</td><td align=""right"">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + @"</td></tr>");
                totalQty += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            content.Append("</table>");
            content.Append("</td></tr>");
            content.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            content.Append(@"<tr><td>合计:</td><td align=""right"">" + totalQty.ToString() + @"&nbsp;</td></tr>");
            content.Append(@"<tr><td  colspan=""2"">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            content.Append(@"<tr style=""height:50px""><td  colspan=""2"">取货人签名：</td></tr>");
            content.Append(@"<tr style=""height:50px""><td  colspan=""2"">收货人签名：</td></tr>");
            content.Append("</table>");
            printDto.content = content.ToString();
        }



        /// <summary>
        /// spec and tax come from the purchase values, cost_price from avg_cost, and valid_price
        /// starts equal to price. Only pro_code1 to pro_code6 are copied.
        /// </summary>
        protected override LliaoBackItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            LliaoBackItemDTO itemDTO = new LliaoBackItemDTO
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
                valid_price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };

            return itemDTO;
        }

        /// <summary>
        /// Same field mapping as Convert2ItemDTO, but for a detail line. Quantities and amounts
        /// start at 0 and memo is empty, so sub_amt is not derived from the price here.
        /// </summary>
        protected override LliaoBackDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            LliaoBackDetailDTO detailDTO = new LliaoBackDetailDTO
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
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                valid_price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };
            return detailDTO;
        }


        /// <summary>
        /// Ignores the fresh-item flags and amount. sub_amt is always valid_price × real_qty with
        /// nulls as 0, e.g. 2.5 × 4 = 10.
        /// </summary>
        protected override void FreshItem(LliaoBackItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }


        /// <summary>
        /// Applies one file row to a line according to each mapping's destination. real_qty is
        /// replaced, with null or negative values turned into 0. A price column sets both
        /// valid_price and price, and item_barcode is copied as text. produce_date, valid_date and
        /// any other destination are ignored.
        /// </summary>
        protected override void RefreshImportDetailDTO(LliaoBackDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        // For a null real_qty the lifted < comparison is false, so the == null
                        // test is what turns it into 0.
                        if (d.real_qty < 0 || d.real_qty == null) d.real_qty = 0;
                        break;
                    case "price":
                        d.valid_price = SIConverter.TryDec(importData[map.source]);
                        d.price = d.valid_price;
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    case "produce_date":
                        break;
                    case "valid_date":
                        break;
                }
            }
        }

        /// <summary>
        /// Applies rows in order, so for a field mapped in several rows the last row wins; a null
        /// list does nothing.
        /// </summary>
        protected void RefreshImportDetailDTO(LliaoBackDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            if (importData == null)
                return;
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }


        /// <summary>
        /// Returns text that starts with "and", meant to be appended to an existing WHERE on alias
        /// ii. It keeps items that are not eliminated and that manage stock or are bundles. It
        /// drops any item listed as a component of a combination item whose combine_sta is '4'.
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string extraWhere = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";
            extraWhere = extraWhere + "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";
            return extraWhere;
        }

        public override List<LliaoBackItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<LliaoBackItemDTO> linqItemDTOs = new List<LliaoBackItemDTO>();
            total = 0;
            string querySql = string.Empty;
            // type picks the SQL builder for class, brand or supplier; any other value leaves
            // querySql as empty text.
            switch (type)
            {
                case "cls":
                    querySql = this.GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    querySql = this.GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    querySql = this.GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // A 13-character code with no Chinese characters is passed unchanged, so it is matched
            // as given.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == "2001120060001".Length)
            {
                //处理当扫出来是13位码的时候，就是货号13位码模式不能转换为10位码模式的问题
            }
            else
            {
                // Unless an exact match is requested, codes of 10 or more characters without
                // Chinese become prefix patterns and all others become contains patterns.
                // Examples: 2001120060 becomes 2001120060%, abc becomes %abc%, and an empty code
                // gives %%.
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            List<LliaoBackItemDTO> items = null;
            // Both parameters are supplied whatever builder was chosen, with stockNo as @branchno
            // and the pattern as @itemno.
            List<SqlParameter> sqlParams = new List<SqlParameter>{
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo)
                    };

            items = this.Repository.Database.SqlQuery<LliaoBackItemDTO>(querySql, sqlParams.ToArray()).ToList();
            // Sorting by the query options happens before items with combine_sta "8" are removed
            // and before copying, so the chosen order carries through.
            items = SortList(items, dicQueryParams);

            items = items.FindAll(p => p.combine_sta != "8");

            // total is the count after the combine_sta filter and the copy, and is 0 when nothing
            // is left.
            items = Convert2ItemDTO_New(items);
            if (items != null && items.Count > 0)
            {
                total = items.Count;
                linqItemDTOs.AddRange(items);
            }
            return linqItemDTOs;
        }

        /// <summary>
        /// Fills one item in order: prices, then pro-code names, then conversion through
        /// Convert2ItemDTO_New. FreshItem and RefreshItemDTO then run on the converted object,
        /// which is what is returned.
        /// </summary>
        private LliaoBackItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, LliaoBackItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            this.CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName_new(itemDTO);
            itemDTO = this.Convert2ItemDTO_New(itemDTO);
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        /// <summary>
        /// Builds new objects rather than changing the inputs. spec and tax come from purchase_spec
        /// and purchase_tax, cost_price from avg_cost, and valid_price is carried over as is. Only
        /// pro_code1 to pro_code6 are copied.
        /// </summary>
        private List<LliaoBackItemDTO> Convert2ItemDTO_New(List<LliaoBackItemDTO> items)
        {
            IEnumerable<LliaoBackItemDTO> result = items.Select(item => new LliaoBackItemDTO()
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
                valid_days = item.valid_days,
                price = item.price,
                valid_price = item.valid_price,
                cost_price = item.avg_cost,
                combine_sta = item.combine_sta,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty,
                build_date = item.build_date
            });
            return result.ToList();
        }


        /// <summary>
        /// Same pricing rule as the single-item CompletePriceInfo override. Type "3" sets price and
        /// valid_price, and type "2" sets sale_price, all looked up at stockNo. Nothing changes
        /// when there is no type-3 entry, and a type-3 entry without a type-2 entry makes First
        /// throw InvalidOperationException.
        /// </summary>
        private void CompletePriceInfo_new(LliaoBackItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string loginBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            List<PriceDTO> priceList = getItemPriceBase(itemNos: new List<string> { item.item_no }, stockNo: stockNo, priceType: "3");
            List<PriceDTO> salePriceList = getItemPriceBase(itemNos: new List<string> { item.item_no }, stockNo: stockNo, priceType: "2");
            if (priceList.Any())
            {
                item.price = priceList.First().price;
                item.valid_price = priceList.First().price;
                item.sale_price = salePriceList.First().price;
            }
        }
    }
}
