/*
 * Application service for one sheet type, built on the shared business-sheet base class. It fills
 * computed line amounts before saves and copies the saved values back into the master DTO returned
 * to the caller. It also supplies item, price and stock lookups and builds the totals footer row.
 * Most members are overrides that the base class calls during its own save, item-entry, scan and
 * import workflows, so that class sets the order of calls. The largest path is file import:
 * GetImportData reads an Excel or text file, queries all distinct codes in one SQL statement,
 * prices the found items, and merges file rows into detail lines through GetFirstItem and
 * RefreshImportDetailDTO. Codes that match nothing are written to an Excel file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 现烤入库
    /// </summary>
    public partial class MIAppService :BaseBusinessAppService<MIMasterDTO, MIDetailDTO, MIOrderDTO, MIItemDTO,t_ms_sheet_master ,t_ms_sheet_detail>
    {
        private IMISetting _MISetSrv;
        #region 构造方法

        /// <summary>
        /// Casts the base class's SheetValidator to IMIValidator on every read; the cast throws
        /// InvalidCastException if the base holds a validator of another type.
        /// </summary>
        protected virtual IMIValidator Validator
        {
            get
            {
                return (IMIValidator)this.SheetValidator;
            }
        }

        #endregion 构造方法

        #region 重载基类

        /// <summary>
        /// Before a new sheet is saved, each detail's sub_amt is recomputed as valid_price times
        /// real_qty, with null read as 0. For example, price 2.5 and qty 4 give 10, and a missing
        /// price gives 0. Each detail also takes the master's branch_no. The base hook runs
        /// afterwards, so it sees the filled values.
        /// </summary>
        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                item.branch_no = master.branch_no;
            }

            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// The update hook receives the full detail list plus the added, deleted and updated lists.
        /// sub_amt is recomputed the same way on details, added rows and updated rows, while
        /// deleted rows are left as they are. Unlike new saves, branch_no is not copied here.
        /// </summary>
        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details,
                                                 List<t_ms_sheet_detail> addedDetails,
                                                 List<t_ms_sheet_detail> deletedDetails,
                                                 List<t_ms_sheet_detail> updatedDetails, string operId,
                                                 string branchNo)
        {
            // Null added or updated lists are replaced with empty ones so the loops below do not
            // throw, and the base hook then receives these empty lists instead of null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_ms_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_ms_sheet_detail>();
            }
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }



        /// <summary>
        /// After a new save, the values the save assigned are copied from the stored master into
        /// the DTO returned to the caller: sheet number, time stamp, sheet amount and print count.
        /// The operator's id and name are set too; the branch arguments are not used.
        /// </summary>
        protected override void DealNewReturnMasterDTO(MIMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, only the modifier's name and the stored master's new time_stamp are
        /// copied back into the returned DTO.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(MIMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }






        /// <summary>
        /// Branch-area filters apply only when queryParams carries "type" equal to "0", and then
        /// the base filters are used unchanged. A missing key or any other value returns an empty
        /// list, so no area filter is added. The value is read through dynamic
        /// ToObject&lt;string&gt;(), so the stored object must expose that method at run time; a
        /// plain string would fail with a binder exception.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> LambdaList = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                LambdaList.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return LambdaList;
        }



        /// <summary>
        /// Prepends a fixed sheet-type prefix to the name the base class builds for the sheet
        /// number.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileNameWithoutExt = base.GenerateItemDetailsExportFileName(sheetNo);
            fileNameWithoutExt = "现烤入库单" + fileNameWithoutExt;
            return fileNameWithoutExt;
        }


        /// <summary>
        /// Builds its name through the base item-details name with the same prefix, so for one
        /// sheet number this export and the item-details export get identical names.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileNameWithoutExt = base.GenerateItemDetailsExportFileName(sheetNo);
            fileNameWithoutExt = "现烤入库单" + fileNameWithoutExt;
            return fileNameWithoutExt;
        }

        /// <summary>
        /// Fills reference prices for one item. price comes from the first type "3" price row for
        /// the branch named in queryParams["branchNo"], and sale_price from the first type "2" row
        /// for the login branch. Either field is left unchanged when its lookup returns no rows.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing branchNo key gives an empty branch number, which is still passed to the
            // lookup.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");

            if (salePriceLst.Any())
            {
                obj.price = salePriceLst.First().price;
            }
            if (priceLst.Any())
            {
                obj.sale_price = priceLst.First().price;
            }
        }

        /// <summary>
        /// Sets stock_qty from getBranchStockQty for the item at the branch taken from queryParams;
        /// a missing key passes an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Reads the login branch from queryParams and forwards to the base scheme-price lookup,
        /// which takes the item numbers first. queryParams must contain "loginBranchNo", or the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceLst;
        }

        /// <summary>
        /// Builds a single footer row whose item_no holds a fixed total label. large_qty, real_qty,
        /// sub_amt and tax_amt are summed with null read as 0, so rows with real_qty 2 and null
        /// show 2. Null or empty input still yields one row carrying only the label, so the caller
        /// always gets exactly one footer row.
        /// </summary>
        public override List<MIDetailDTO> GetFooterDTO(List<MIDetailDTO> details)
        {
            List<MIDetailDTO> ret = new List<MIDetailDTO>() { };
            decimal large_qty_sum, real_qty_sum, sub_amt_sum, tax_amt_sum;

            if (details != null && details.Count > 0)
            {
                large_qty_sum = 0;
                real_qty_sum = 0;

                sub_amt_sum = 0;
                tax_amt_sum = 0;

                foreach (var e in details)
                {
                    large_qty_sum += e.large_qty.GetValueOrDefault(0);
                    real_qty_sum += e.real_qty.GetValueOrDefault(0);

                    sub_amt_sum += e.sub_amt.GetValueOrDefault(0);
                    tax_amt_sum += e.tax_amt.GetValueOrDefault(0);
                }
                MIDetailDTO m = new MIDetailDTO() { item_no = "合计", large_qty = large_qty_sum, real_qty = real_qty_sum, sub_amt = sub_amt_sum, tax_amt = tax_amt_sum };
                ret.Add(m);
            }

            // True only when details was null or empty, because the branch above adds a row in
            // every other case.
            if (ret.Count == 0)
            {
                MIDetailDTO m = new MIDetailDTO() { item_no = "合计" };
                ret.Add(m);
            }

            return ret;
        }

        /// <summary>
        /// Item entry, scanning, item selection and import all return CreateBaseWhereExpr, so a
        /// change to that base filter changes all four paths together.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Single-item price fill: both price lists are read for stockNo, type "3" for price and
        /// type "2" for sale_price. sale_price is set only when the type "3" list has a row, and it
        /// is read with First(). So whenever a type "3" row exists, a type "2" row must exist too,
        /// or an InvalidOperationException is thrown.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var priceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                item.sale_price = salePriceLst.First().price;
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
        /// 通过SQL一次完成价格查询
        /// </summary>
        public override void CompletePriceInfo(List<MIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Bulk version: each lookup runs once for all item numbers against stockNo, then each
            // DTO is matched by item_no. Every item must have a type "3" row, because First()
            // throws when none matches, while a missing type "2" row just leaves sale_price as it
            // was. For example, with items A and B and a type "2" row only for A, both get price
            // and only A gets sale_price.
            var itemNos = items.Select(p => p.item_no).ToList();

            var priceLst = getItemPriceBase(itemNos, stockNo, "3");
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                p.price = priceLst.First(t => t.item_no == p.item_no).price;
                var curItemSalePrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (curItemSalePrice != null)
                {
                    p.sale_price = curItemSalePrice.price;
                }
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Returns an empty list when the file does not exist or no column maps to item_no.
        /// lstInvalidItemNo receives codes that match no queried item, or whose item's combine_sta
        /// appears in the filterItemNoType parameter. invailditems receives an HTML-formatted
        /// message listing items that fail the stock or sale_flag check. txtFilePath is set only
        /// when an invalid-code file is written.
        /// </summary>
        public override List<MIDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            var ret = new List<MIDetailDTO>();
            lstInvalidItemNo = new List<string>();
            List<int> itemNoIndex = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            string sourceItemNoCol, exportName, paramFilterItemNoType;

            if (!File.Exists(filePath))
            {
                return ret;
            }

            DataTable dt = null;

            // The extension is lower-cased, so .XLS or .Txt files are read as well.
            var ext = Path.GetExtension(filePath); //获取文件的扩展名
            ext = ext.ToLower(); //扩展名全部小写
            if (ext == ".xls" || ext == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (ext == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            // Covers both an unsupported extension, where dt stays null, and a file with no rows;
            // either case throws ArgumentException.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            // mapItemBarcode may be null; it is read later only for items whose stock_type is "P".
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            if (mapItemNo == null)
            {
                return ret;
            }

            //获取导入文件中的所有商品代码（去重）
            sourceItemNoCol = mapItemNo.source;

            // Codes are read from the mapped source column with SIConverter.TryStr and
            // de-duplicated exactly, so "A1" and "A1 " count as two codes here; trimming happens
            // only later, inside GetFirstItem.
            var itemNos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();

            // filterItemNoType is later tested with string Contains against each found item's
            // combine_sta, so one string can carry several values: "12" rejects items whose
            // combine_sta is "1" or "2".
            paramFilterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string paramRequirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            // When real_qty is mapped to a source column that the file lacks, an empty column of
            // that name is added. RefreshImportDetailDTO can then index it without an exception,
            // and its DBNull cells go through SIConverter.TryDec.
            var mapRealQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (mapRealQty != null)
            {
                if (!dt.Columns.Contains(mapRealQty.source))
                {
                    dt.Columns.Add(mapRealQty.source);
                }
            }

            // Any non-empty requirePlace turns on the two extra CTEs and joins that supply
            // place_no and place_name; otherwise both columns come back as empty strings.
            bool showStockPlace = !string.IsNullOrEmpty(paramRequirePlace);

            StringBuilder sql = new StringBuilder();
            StringBuilder whereStr = new StringBuilder(" where 1=1 ");

            // The leading semicolon lets the WITH clause start the batch as its own statement.
            // stockQty sums stock and averages avg_cost across every branch sharing the first four
            // characters of @stockNo, so with stockNo "000101" the rows for "000102" are included
            // as well.
            sql.AppendLine(";with stockQty as (");
            sql.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            sql.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            sql.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            sql.AppendLine(")");

            if (showStockPlace)
            {
                // imStock keeps one place per item for the exact @stockNo branch. ROW_NUMBER
                // partitions by item_no and orders by status and then place_no, and RowNo=1 keeps
                // the first row.
                sql.AppendLine(",imStock as(");
                sql.AppendLine("select * from (");
                sql.AppendLine("\tSELECT ");
                sql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                sql.AppendLine("\t\tAS RowNo,");
                sql.AppendLine("\titem_no = a.item_no,");
                sql.AppendLine("\tplace_no = p.place_no,");
                sql.AppendLine("\tplace_name = p.place_name,");
                sql.AppendLine("\tbranch_no = a.branch_no,");
                sql.AppendLine("\tstatus = p.status");
                sql.AppendLine("\tfrom t_im_stock_target a");
                sql.AppendLine("\tinner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                sql.AppendLine("\t)t");
                sql.AppendLine("where t.RowNo=1");
                sql.AppendLine(")");
                // combItemDis keeps one combine-split row per item. Its combined item must have
                // combine_sta '4' and a stock row in the exact @stockNo branch.
                sql.AppendLine(",combItemDis as(select * from (");
                sql.AppendLine("\tSELECT ");
                sql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                sql.AppendLine("\t\tAS RowNo,");
                sql.AppendLine("\titem_no = a.item_no,");
                sql.AppendLine("\tcomb_item_no = a.comb_item_no,");
                sql.AppendLine("\tstock_qty = ISNULL(c.stock_qty,0) ");
                sql.AppendLine("\tfrom t_bd_item_combsplit a");
                sql.AppendLine("\tinner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                sql.AppendLine("\tinner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                sql.AppendLine("\t)t");
                sql.AppendLine("where t.RowNo=1");
                sql.AppendLine(")");
            }

            // Columns are aliased to MIDetailDTO member names. Quantity and amount columns start
            // at 0 and are filled from the file rows later in this method.
            sql.AppendLine("select ");

            sql.AppendLine("item_no = i.item_no,");
            sql.AppendLine("item_name = i.item_name,");
            sql.AppendLine("item_subno = i.item_subno,");
            sql.AppendLine("item_size = i.item_size,");
            sql.AppendLine("item_price = i.price,");
            sql.AppendLine("item_sup_flag = i.item_sup_flag,");
            sql.AppendLine("item_rem = i.item_rem,");
            sql.AppendLine("item_supcust = i.item_supcust,");
            sql.AppendLine("item_clsno = i.item_clsno,");
            sql.AppendLine("item_brand = i.item_brand,");
            sql.AppendLine("unit_no = i.unit_no,");
            sql.AppendLine("valid_days = i.valid_days,");
            sql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sql.AppendLine("main_supcust = i.main_supcust,");
            sql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            sql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            sql.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // With tax display on, the three tax columns come from dbo.fn_get_item_tax for
            // @stockNo and today's date, passing '1' for tax and purchase_tax and '0' for
            // sale_tax. Otherwise they are read straight from the item row, with null as 0.
            if (_sysSetSrv.TaxShow())
            {
                sql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                sql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                sql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                sql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            sql.AppendLine("combine_sta = i.combine_sta,");
            sql.AppendLine("item_stock = i.item_stock,");
            sql.AppendLine("status = i.status,");
            sql.AppendLine("try_flag = i.try_flag,");
            sql.AppendLine("stock_type = i.stock_type,");
            sql.AppendLine("product_area = i.product_area,");
            sql.AppendLine("package_ratio = i.package_ratio,");
            // Branch price rows take precedence over the item's own values. When no branch price
            // exists and the branch's trade_type is '8', price, base_price and sale_price fall
            // back to 0 instead of the item values.
            sql.AppendLine("branch_no = ISNULL(p.branch_no,''),");
            sql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            sql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            sql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            sql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            sql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            sql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            sql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            sql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            sql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            sql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            sql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            sql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            sql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            sql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            sql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            sql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            sql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            sql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // my_stock and cost_price come from the stockQty prefix totals and default to 0 when
            // the item has no stock row.
            sql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sql.AppendLine("other_stock=0.00,");
            sql.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            sql.AppendLine("not_sale_days = i.not_sale_days,");
            if (showStockPlace)
            {
                sql.AppendLine("place_no = iss.place_no, ");
                sql.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                sql.AppendLine("place_no = '', ");
                sql.AppendLine("place_name = '',");
            }
            sql.AppendLine("box_conn_qty = i.box_conn_qty,");
            sql.AppendLine("large_qty = 0.00,");
            sql.AppendLine("real_qty = 0.00,");
            sql.AppendLine("send_qty = 0.00,");
            sql.AppendLine("sub_amt = 0.00,");
            sql.AppendLine("sale_total = 0.00,");
            sql.AppendLine("tax_amt = 0.00,");
            sql.AppendLine("memo = ''");
            sql.AppendLine("from t_bd_item_info i");
            // The inner join to the branch row requires @stockNo to exist in t_bd_branch_info; an
            // unknown stock number makes the query return no items at all.
            sql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            // ss.branch_no holds the 4-character prefix from the stockQty CTE, so it is matched
            // with the same prefix of @branchNo, which is bound to the full stockNo.
            sql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            // Branch prices are looked up by the four-character prefix of @stockNo, the same
            // prefix used for the stock totals.
            sql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (showStockPlace)
            {
                sql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                sql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            sql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            sql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            sql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            // Builds a quoted, comma-separated list of the distinct import codes, with single
            // quotes doubled by EscapeSqlValue; codes A and B give 'A', 'B' . The list is written
            // into the WHERE text instead of being passed as SQL parameters.
            StringBuilder sbItemNos = new StringBuilder();
            for (var i = 0; i < itemNos.Count; i++)
            {
                var itemNo = EscapeSqlValue(itemNos[i]);
                if (i == 0)
                {
                    sbItemNos.Append(string.Format("'{0}'", itemNo));
                }
                else
                {
                    sbItemNos.Append(string.Format(", '{0}' ", itemNo));
                }
            }
            // ImportChoose is always true in this class, so this branch is the one taken. Starting
            // with 1 = 2 lets each case append its conditions with a leading or. The primaryKey
            // parameter, which defaults to 0, chooses which of item_no, item_subno and barcode are
            // matched.
            if (ImportChoose)
            {
                // Convert.ToInt32 throws FormatException when primaryKey is present but is not a
                // whole number.
                var importChooseFlag = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                whereStr.Append("and ( 1 = 2 ");
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.商品编码:
                        whereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品规格:
                        whereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品编码_商品规格:
                        whereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNos.ToString());
                        whereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品条码:
                        // Barcode matching goes through t_bd_item_barcode; an item row is kept
                        // when any of its barcodes is in the imported list.
                        whereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品编码_商品条码:
                        whereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNos.ToString());
                        whereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品规格_商品条码:
                        whereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNos.ToString());
                        whereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;

                    case ImportChooseFlag.商品编码_商品规格_商品条码:
                        whereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNos.ToString());
                        whereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNos.ToString());
                        whereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNos.ToString());
                        break;

                    // An unrecognized flag falls back to matching item_no only.
                    default:
                        whereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNos.ToString());
                        break;
                }
                whereStr.Append(" ) ");
            }
            else
            {
                whereStr.AppendFormat("and (i.item_no in ({0}))", sbItemNos.ToString());
            }

            //根据用户品牌权限、类别权限 过滤数据
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                // Data rights filter the query only when at least one right is returned and none
                // is of the unrestricted type. Each brand or class right then appends its own AND
                // filter, so several rights narrow the result together.
                List<DataRight> dataRights = _grantSrv.GetDataRights(currentOperId);
                if (dataRights.Count > 0)
                {
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.不限制))
                    {
                        foreach (DataRight d in dataRights)
                        {
                            if (d.dataRightType == DataRightType.品牌)
                            {
                                if (d.typeList.Count > 0)
                                {
                                    //判断是否启用了6位编码
                                    string b_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    // With the six-digit brand setting on, an item's brand must
                                    // equal one of the allowed codes exactly.
                                    if (b_6bit == "1")
                                    { //启用了6位编码
                                        whereStr.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", d.typeList.Select(s => EscapeSqlValue(s))));
                                    }
                                    else
                                    { //未启用
                                        // Otherwise each allowed brand contributes its one- and
                                        // two-character prefixes, and an item passes when either
                                        // prefix of its own brand is in that set. For example,
                                        // allowed "A12" yields 'A' and 'A1'. Empty codes are
                                        // skipped.
                                        List<string> b = new List<string>();
                                        foreach (var s in d.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(s))
                                            {
                                                if (s.Length >= 1 && !b.Contains(s.Substring(0, 1))) b.Add(s.Substring(0, 1));
                                                if (s.Length >= 2 && !b.Contains(s.Substring(0, 2))) b.Add(s.Substring(0, 2));
                                            }
                                        }
                                        whereStr.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", b.Select(s => EscapeSqlValue(s))));
                                    }
                                }
                            }
                            if (d.dataRightType == DataRightType.商品类别)
                            {
                                if (d.typeList.Count > 0)
                                {
                                    // Class rights use the same prefix rule on item_clsno. Allowed
                                    // "03" and "041" yield '0', '03' and '04', and an item passes
                                    // when its first one or two characters are among them.
                                    List<string> c = new List<string>();
                                    foreach (var s in d.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            if (s.Length >= 1 && !c.Contains(s.Substring(0, 1))) c.Add(s.Substring(0, 1));
                                            if (s.Length >= 2 && !c.Contains(s.Substring(0, 2))) c.Add(s.Substring(0, 2));
                                        }
                                    }
                                    whereStr.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", c.Select(s => EscapeSqlValue(s))));
                                }
                            }
                        }
                    }
                }
                else
                {
                    sql.Clear();
                }
            }

            string strInvalidItems = string.Empty;
            StringBuilder checkStr = new StringBuilder();

            // A separate check query lists imported codes that either have item_stock other than
            // '1' and combine_sta other than '1', or have sale_flag '2'. These rows are matched by
            // item_no only, whatever the primaryKey choice, and feed only the invailditems
            // message.
            checkStr.AppendLine("select");
            checkStr.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            checkStr.AppendLine("from t_bd_item_info i");
            checkStr.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            checkStr.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNos.Select(s => EscapeSqlValue(s)))));

            var invalidItems = Repository.QueryReadUncommitted<InnerItemInfo>(checkStr.ToString(), new SqlParameter[0]);
            if (invalidItems == null || invalidItems.Count() <= 0)
            {
                strInvalidItems = string.Empty;
            }
            else
            {
                string strDis, strFC, strV, strNS;
                strDis = string.Empty;
                strFC = string.Empty;
                strV = string.Empty;
                strNS = string.Empty;

                strInvalidItems = string.Empty;
                // Each invalid item lands in only one group: the stock test is checked before
                // sale_flag, so an item failing both is listed only in the first group. A group
                // starts with <br> and a fixed label on first use, then gathers item numbers each
                // followed by a comma.
                foreach (var e in invalidItems)
                {
                    if (e.item_stock != "1" && e.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(strV)) strV = "<br>不管理库存并且非捆绑商品：";
                        strV += string.Format("{0},", e.item_no);
                    }
                    else if (e.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(strNS)) strNS = "<br>已淘汰：";
                        strNS += string.Format("{0},", e.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(strDis))
                {
                    strDis = strDis.Substring(0, strDis.Length - 1);
                    strInvalidItems += strDis + "。";
                }
                // The trailing comma is cut and a full-width full stop is appended, so items A and
                // B end the group as A,B followed by that stop.
                if (!string.IsNullOrWhiteSpace(strV))
                {
                    strV = strV.Substring(0, strV.Length - 1);
                    strInvalidItems += strV + "。";
                }
                if (!string.IsNullOrWhiteSpace(strFC))
                {
                    strFC = strFC.Substring(0, strFC.Length - 1);
                    strInvalidItems += strFC + "。";
                }
                if (!string.IsNullOrWhiteSpace(strNS))
                {
                    strNS = strNS.Substring(0, strNS.Length - 1);
                    strInvalidItems += strNS + "。";
                }
            }

            if (!string.IsNullOrWhiteSpace(strInvalidItems))
            {
                invailditems = strInvalidItems;
            }

            // These two conditions are the same rule GetValidItems applies: only items with
            // item_stock '1' or combine_sta '1', and without sale_flag '2', come back from the
            // main query.
            whereStr.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') "); //BODY中特殊增加的条件
            whereStr.Append(" AND i.sale_flag != '2' ");

            var itemNoTypeDesc = string.Empty;
            if (!string.IsNullOrEmpty(paramFilterItemNoType))
                itemNoTypeDesc = GetItemNoTypeDesc(paramFilterItemNoType);
            var queryEntity = new List<MIDetailDTO>();


            var paramList = new List<SqlParameter>();
            // @branchNo carries the same stockNo value as @stockNo; the SQL text refers to both
            // names, so both must be supplied.
            paramList.Add(new SqlParameter("@stockNo", stockNo));
            paramList.Add(new SqlParameter("@branchNo", stockNo));
            // Runs the assembled text, the CTE and select part followed by whereStr, with the two
            // parameters.
            queryEntity = this.Repository.QueryReadUncommitted<MIDetailDTO>(sql.ToString() + whereStr.ToString(), paramList.ToArray());

            //get the select item
            var itemNos2 = itemNos.Distinct().ToList();
            var allBarcodes = new List<t_bd_item_barcode>();
            // Barcodes are loaded only when the chosen match mode includes barcodes and the main
            // query found items. Every barcode of each found item is read, so GetFirstItem can
            // trace an imported barcode back to its item.
            if (ImportChoose && queryEntity != null && queryEntity.Count > 0)
            {
                switch (GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0")))
                {
                    case ImportChooseFlag.商品条码:
                    case ImportChooseFlag.商品编码_商品条码:
                    case ImportChooseFlag.商品规格_商品条码:
                    case ImportChooseFlag.商品编码_商品规格_商品条码:
                        StringBuilder sbItemNos2 = new StringBuilder();
                        for (var i = 0; i < queryEntity.Count; i++)
                        {
                            var itemNo = EscapeSqlValue(queryEntity[i].item_no);
                            if (i == 0)
                            {
                                sbItemNos2.Append(string.Format("'{0}'", itemNo));
                            }
                            else
                            {
                                sbItemNos2.Append(string.Format(", '{0}' ", itemNo));
                            }
                        }
                        string itemBarcode = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", sbItemNos2.ToString());

                        var barcodeParams = new List<SqlParameter>();
                        allBarcodes = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(itemBarcode, barcodeParams.ToArray());
                        break;
                    default:
                        break;
                }
            }

            // Prices are filled on the query results here, before Mapper builds the import lines
            // from them; RefreshImportDetailDTO can later set price again from a mapped file
            // column.
            CompletePriceInfo(queryEntity, stockNo, dicQueryParams, currentOperId, currentBranchNo);

            var discounts = new List<MIDetailDTO>();

            // i1 counts positions in the distinct code list, starting at 1. It is stored beside
            // each invalid code for the Excel writer, so it is the position among distinct codes,
            // not the file row number.
            int i1 = 0;
            foreach (var importItemNo in itemNos2)
            {
                i1++;

                var item = GetFirstItem(importItemNo.Trim(), queryEntity, allBarcodes);

                // A code is invalid when GetFirstItem finds nothing, or when the found item's
                // combine_sta is contained in filterItemNoType.
                if (item == null)
                {
                    lstInvalidItemNo.Add(importItemNo);
                    itemNoIndex.Add(i1);
                }
                else if (!string.IsNullOrEmpty(paramFilterItemNoType) && paramFilterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(importItemNo);
                    itemNoIndex.Add(i1);
                }
                else
                {
                    string item_barcode = string.Empty;
                    MIDetailDTO discount = null;

                    Predicate<MIDetailDTO> match = null;

                    // Every file row holding exactly this code, untrimmed as collected above, is
                    // applied to the item; the lookup in GetFirstItem used the trimmed code.
                    var rows = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == importItemNo);
                    if (rows == null)
                    {
                        continue;
                    }
                    foreach (var row in rows)
                    {
                        //如果是数码商品，则匹配条码
                        if (item.stock_type == "P")
                        {
                            // For stock_type "P" items, lines are keyed by item and barcode, so
                            // each distinct barcode becomes its own detail line. Without a barcode
                            // mapping the barcode is empty, and all rows of the item fall into one
                            // line.
                            if (mapItemBarcode != null)
                            {
                                item_barcode = SIConverter.TryStr(row[mapItemBarcode.source]).Trim();
                            }
                            else
                            {
                                item_barcode = "";
                            }

                            match = e => e.item_no == item.item_no && SIConverter.TryStr(e.item_barcode).Trim() == item_barcode;
                        }
                        else
                        {
                            // All other items merge their rows into one detail line per item_no.
                            match = e => e.item_no == item.item_no;
                        }

                        // An existing line with the same key is reused, so later rows overwrite
                        // the fields they map. For example, real_qty 3 and then 5 for the same
                        // item leaves 5, not 8.
                        if (discounts.Exists(match))
                        {
                            discount = discounts.Find(match);
                        }
                        else
                        {
                            // A new line starts from the priced query row through Mapper, then
                            // takes the file values below.
                            discount = new MIDetailDTO();
                            discount = Mapper<MIDetailDTO, MIDetailDTO>(item, discount);
                        }
                        var rr = new List<DataRow>() { row };

                        RefreshImportDetailDTO(discount, columnMaps, rr);

                        // A line is added only after its file values are applied, and only once
                        // per key.
                        if (!discounts.Exists(match))
                        {
                            discounts.Add(discount);
                        }
                    }
                }
            }

            discounts.ForEach(r => ret.Add(r));

            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The invalid-code file name carries the current local time to the second and is
                // written under serverMapPath with a backslash separator. txtFilePath returns the
                // same name under _exportDirName with a forward slash.
                exportName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string mapPath = serverMapPath;
                string fileName = mapPath + "\\" + exportName;

                txtFilePath = _exportDirName + "/" + exportName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, itemNoIndex, fileName);
            }

            return ret;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; a'b becomes a''b.
        /// Null stays null, and string.Format and string.Join then write it as an empty string
        /// between the quotes.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 通过商品编码/商品规格/商品条码 确定第一条记录
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <param name="lstBarcode"></param>
        /// <returns></returns>
        protected virtual MIDetailDTO GetFirstItem(string itemNo, List<MIDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            //list中商品编码相同的记录已经查出
            var result = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            // The lookup tries item_no, then item_subno, then barcode, all compared after
            // trimming, and the first hit wins. A code equal to one item's number and another
            // item's subno therefore resolves to the first item. Barcode matching needs
            // lstBarcode, which GetImportData fills only in the barcode match modes.
            if (result != null)
            {
                return result;
            }

            //macth item_subno
            result = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (result != null)
            {
                return result;
            }

            //macth item_barcode
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                // Several barcode rows may carry the code; the first query item owning any of them
                // is returned. item_barcode and item_no must not be null here, because Trim is
                // called on them.
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    result = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
        #endregion 重载基类

        #region Set overriden

        /// <summary>
        /// Always true here, which makes GetImportData use the primaryKey-driven match modes.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }

        #endregion Set overriden



        /// <summary>
        /// Keeps items whose sale_flag is not "2" and that have item_stock "1" or combine_sta "1".
        /// For example, item_stock "0" with combine_sta "1" passes, while sale_flag "2" never
        /// passes.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => (e.sale_flag != "2"&& (e.item_stock == "1" || (e.combine_sta == "1")))).ToList();

            return validItems;
        }


        /// <summary>
        /// Maps purchase_spec to spec, purchase_tax to tax and avg_cost to cost_price. pro_code7 to
        /// pro_code9, combine_sta and box_conn_qty are not copied.
        /// </summary>
        protected override MIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            MIItemDTO ii = new MIItemDTO() {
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
                day_clean = item.day_clean,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days=item.valid_days,
                stock_qty = item.stock_qty
            };

            return ii;
        }

        /// <summary>
        /// Builds a fresh detail line with quantities, sub_amt and tax_amt at 0 and memo empty,
        /// using the same purchase-side spec and tax mapping as Convert2ItemDTO.
        /// </summary>
        protected override MIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            MIDetailDTO dd = new MIDetailDTO()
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
                day_clean = item.day_clean,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };

            return dd;
        }

        /// <summary>
        /// Recomputes sub_amt as price times real_qty; the fresh-item and weight flags and
        /// decFreshAmt are ignored. BeforeNewSave and BeforeUpdateSave recompute it from
        /// valid_price when the sheet is saved.
        /// </summary>
        protected override void FreshDeatil(MIDetailDTO d, bool bFreshItem,
                                           decimal? decFreshAmt, bool bFreshWgt)
        {
            
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            
        }

        /// <summary>
        /// Does nothing, so scanned lines keep the values set by the base flow.
        /// </summary>
        protected override void RefreshScanDetailDTO(MIDetailDTO d)
        {

        }

        /// <summary>
        /// Same price-times-real_qty rule as FreshDeatil, applied to item DTOs: price 12 and
        /// real_qty 0.5 give sub_amt 6.
        /// </summary>
        protected override void FreshItem(MIItemDTO d, bool bFreshItem,
                                         decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
           
        }

        /// <summary>
        /// The import hook that takes only the line does nothing; file values are applied by the
        /// overloads that take column maps.
        /// </summary>
        protected override void RefreshImportDetailDTO(MIDetailDTO d)
        {

        }

        /// <summary>
        /// Applies one file row. real_qty is parsed with SIConverter.TryDec and negative values
        /// become 0; price and item_barcode are copied as read. produce_date, valid_date and any
        /// other targets are ignored, and sub_amt is not recalculated here.
        /// </summary>
        protected override void RefreshImportDetailDTO(MIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var m in columnMaps)
            {
                switch (m.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[m.source]);

                        if (d.real_qty < 0)
                            d.real_qty = 0;

                        break;

                    case "price":
                        d.price = SIConverter.TryDec(importData[m.source]);
                        break;

                    case "item_barcode"://商品条码
                        d.item_barcode = SIConverter.TryStr(importData[m.source]);
                        break;
                    case "produce_date":
                        break;
                    case "valid_date":
                        break;

                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Applies the rows in list order, so when several rows are given, the last row's values
        /// win.
        /// </summary>
        protected void RefreshImportDetailDTO(MIDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }

        /// <summary>
        /// 通过选择品牌或类别方式查询商品
        /// </summary>
        private MIItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
                                string curBranchNo, MIItemDTO itemDTO, string discount, bool bFreshItem,
                                bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            // Fills the item's prices and property-code names before the DTO is built from it. A
            // non-empty discount must parse as a decimal; it goes into item.num1 before the DTO is
            // built.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);

            if (!String.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }
            // The DTO is built only after item is completed. FreshItem then sets sub_amt from
            // price and real_qty, and RefreshItemDTO runs last. The itemDTO argument is replaced
            // by the new object rather than filled in.
            itemDTO = Convert2ItemDTO(item);
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);

            return itemDTO;
        }





        /// <summary>
        /// Copies an item DTO into a new one, mapping purchase_spec to spec, purchase_tax to tax
        /// and avg_cost to cost_price. Unlike Convert2ItemDTO, it also copies combine_sta and
        /// box_conn_qty.
        /// </summary>
        private MIItemDTO Convert2ItemDTO_New(MIItemDTO item)
        {
            MIItemDTO ii = new MIItemDTO()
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
                day_clean = item.day_clean,
                cost_price = item.avg_cost,
                combine_sta = item.combine_sta,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days=item.valid_days,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty
            };

            return ii;
        }


    }
}
