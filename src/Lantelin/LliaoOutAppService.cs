/*
 * Builds and serves material-requisition outbound sheets by overriding hooks of a generic
 * business-sheet base class. These hooks cover line amounts before save, the DTO fields returned
 * after create, update and approve, price and stock lookups, a totals footer, POS receipt HTML and
 * item selection. The longest path is file import: GetImportData reads rows into a DataTable and
 * runs one SQL query for the listed values, with price, stock and data-right filters. It then
 * reports values it cannot use, matches each remaining value to a queried item through
 * GetFirstItem and merges file rows into detail lines with RefreshImportDetailDTO. Imported lines
 * get their prices from CompletePriceInfo, which calls getItemPriceBase with type "3" for price
 * and "2" for sale price. Item selection turns the typed number into a LIKE pattern and
 * re-projects the rows through Convert2ItemDTO_New.
 */
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Domain.Admin.Implement;

using EVMETOR.ESHOP5.Domain.Common.Contract;

using EVMETOR.ESHOP5.Domain.Common.Implement;

using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Domain.Lantelin.Contract;

using EVMETOR.ESHOP5.Domain.Lantelin.Implement;


using EVMETOR.ESHOP5.Entity;


using System;

using System.Collections.Generic;

using System.Data;

using System.Data.SqlClient;

using System.IO;

using System.Linq;

using System.Linq.Expressions;

using System.Text;



namespace EVMETOR.ESHOP5.Application.Lantelin

{
    using Common = EVMETOR.ESHOP5.Common;

    /// <summary>

    /// 领料出库单应用服务类

    /// </summary>

    public partial class LliaoOutAppService : BaseBusinessAppService<LliaoOutMasterDTO, LliaoOutDetailDTO, LliaoOutOrderDTO, LliaoOutItemDTO, t_ms_sheet_master, t_ms_sheet_detail>

    {

        private ILliaoOutSetting _LliaoOutSetSrv = new LliaoOutSetting();

        private ISheetNoService _sheetNoSrv = new SheetNoService();

        private IOperGrantService _operGrant = new OperGrantService();









        #region override



        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)

        {

            foreach (t_ms_sheet_detail detail in details)

            {

                // Null price or quantity counts as 0, so a line with valid_price 2.5 and real_qty
                // 4 gets sub_amt 10, and a line with no quantity gets 0.
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();

                // Every detail takes the master's branch, so any branch already set on a line is
                // overwritten.
                detail.branch_no = master.branch_no;

            }



            // The base hook runs after the lines are adjusted, so it sees the recomputed sub_amt
            // and branch values.
            base.BeforeNewSave(master, details, operId, branchNo);

        }












        /// <summary>
        /// Copies values from the master entity onto the DTO returned after creating a sheet;
        /// operator id and name come from the arguments, not from the entity.
        /// </summary>
        protected override void DealNewReturnMasterDTO(LliaoOutMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)

        {

            mstDTO.sheet_no = master.sheet_no;

            mstDTO.oper_id = operId;

            mstDTO.oper_name = operName;

            mstDTO.time_stamp = master.time_stamp;

            mstDTO.sheet_amt = master.sheet_amt;

            mstDTO.print_num = master.print_num;

        }



        /// <summary>
        /// After an update only the modifier name and the entity's time stamp are written back;
        /// other DTO fields keep whatever the caller sent.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(LliaoOutMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)

        {

            mstDTO.modify_name = operName;

            mstDTO.time_stamp = master.time_stamp;

        }















        /// <summary>
        /// After approval the DTO gets the entity's work date and time stamp and the approving
        /// operator's id and name, and is flagged approved.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(LliaoOutMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)

        {

            mstDTO.work_date = master.work_date;

            mstDTO.confirm_man = operId;

            mstDTO.confirm_manName = operName;

            mstDTO.time_stamp = master.time_stamp;

            mstDTO.isApproved = true;

        }



        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)

        {

            List<Expression<Func<t_bd_branch_area, bool>>> whereExps = new List<Expression<Func<t_bd_branch_area, bool>>>();

            // Reads "type" through a dynamic ToObject<string>() call, so the stored value must
            // expose that method; a missing key gives an empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";



            // Only type "0" receives the base class's area conditions; any other value, or no key
            // at all, returns an empty list.
            if ("0".Equals(type))

            {

                whereExps.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));

            }



            return whereExps;

        }



        protected override LliaoOutMasterDTO GetMasterDTO(t_ms_sheet_master master)

        {

            // Returns a blank DTO; the master entity argument is not read here.
            return new LliaoOutMasterDTO();

        }



        public override List<LliaoOutDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)

        {

            if (String.IsNullOrEmpty(sheetNo))

                throw new ArgumentNullException("sheetNo");



            // pageIndex 0 passes this check and is treated like page 1 by the paging step below.
            if (pageIndex != null && pageIndex < 0)

                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Common.Message.ArgOutOfRange, ">=0"));



            if (pageSize != null && pageSize <= 0)

                throw new ArgumentOutOfRangeException("pageSize", String.Format(Common.Message.ArgOutOfRange, ">0"));



            List<LliaoOutDetailDTO> result = new List<LliaoOutDetailDTO>();



            // Rows come from GetDetailBySql; a null or empty result leaves the list empty rather
            // than failing.
            var detailDTOList = GetDetailBySql(sheetNo);

            if (detailDTOList != null && detailDTOList.Any())

            {

                result.AddRange(detailDTOList);

            }



            // OrderByDetailDTOList returns a function that takes the sort field, which returns a
            // function that takes the direction.
            result = OrderByDetailDTOList(result).Invoke(sort).Invoke(asc);



            // total counts every row before paging, so a caller can size a pager from it.
            total = result.Count;

            // Paging applies only when both values are given, and pages are 1-based: pageIndex 3
            // with pageSize 20 skips 40 rows and takes 20, while pageIndex 0 and 1 both give the
            // first page.
            if (pageIndex != null && pageSize != null)

                result = result.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();

            return result;

        }



        /// <summary>

        /// 生成明细导出文件名

        /// </summary>

        public override string GenerateItemDetailsExportFileName(string sheetNo)

        {

            // Prefixes the base name with the sheet label, so a base result X becomes 领料出库单X.
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);

            fileName = "领料出库单" + fileName;

            return fileName;

        }



        public override string GenerateItemNoExportFileName(string sheetNo)

        {

            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);

            fileName = "领料出库单" + fileName;

            return fileName;

        }



        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)

        {

            // A missing branchNo key becomes an empty string, which is passed to the price lookup
            // as the branch.
            var branchNo = (queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");



            // The sale price is looked up at the login branch with type "2", while the price below
            // uses the branch from queryParams with type "3".
            var salePriceList = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");



            var list = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");



            // Only the first returned row is used; an empty result leaves the existing value on
            // obj untouched.
            if (list.Any())

            {

                obj.price = list.First().price;

            }



            if (salePriceList.Any())

            {

                obj.sale_price = salePriceList.First().price;

            }

        }



        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)

        {

            // Stock is read for the branch in queryParams, not the login branch; a missing key
            // passes an empty branch number.
            var branchNo = (queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");



            //当前门店才有库存

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);

        }



        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)

        {

            // Precondition: queryParams must hold "loginBranchNo" as a string. A missing key
            // throws KeyNotFoundException and a non-string value throws InvalidCastException.
            string loginBranchNo = (string)queryParams["loginBranchNo"];



            // The base overload takes the item list first, then the destination, source and login
            // branches.
            List<PriceDTO> priceDTOList = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);



            return priceDTOList;

        }



        /// <summary>

        /// 统计脚

        /// </summary>

        public override List<LliaoOutDetailDTO> GetFooterDTO(List<LliaoOutDetailDTO> details)

        {

            // Always returns exactly one row labelled 合计. It carries the summed columns when
            // details exist, and is otherwise empty when details is null or empty.
            List<LliaoOutDetailDTO> result = new List<LliaoOutDetailDTO>();

            if (details != null && details.Count > 0)

            {

                decimal large_qty = 0, real_qty = 0, valid_price = 0, sub_amt = 0, tax_amt = 0, data_margin = 0;



                foreach (var detail in details)

                {

                    // Null values count as 0, so real_qty values of 3, null and 2.5 sum to 5.5.
                    // Only large_qty, real_qty, sub_amt and tax_amt are summed onto the footer.
                    large_qty += detail.large_qty.GetValueOrDefault();

                    real_qty += detail.real_qty.GetValueOrDefault();

                    sub_amt += detail.sub_amt.GetValueOrDefault();

                    tax_amt += detail.tax_amt.GetValueOrDefault();

                }



                var dto = new LliaoOutDetailDTO();

                dto.item_no = "合计";

                dto.large_qty = large_qty;

                dto.real_qty = real_qty;

                dto.sub_amt = sub_amt;

                dto.tax_amt = tax_amt;

                result.Add(dto);

            }



            // Reached only when details was null or empty, because the branch above always adds a
            // row otherwise.
            if (result.Count == 0)

            {

                var dto = new LliaoOutDetailDTO();

                dto.item_no = "合计";

                result.Add(dto);

            }



            return result;

        }



        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)

        {

            // CreateBaseWhereExpr returns an empty list, so item entry adds no conditions of its
            // own; the scan, select and import hooks below behave the same way.
            return CreateBaseWhereExpr(dicQueryParams);

        }



        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)

        {

            // Both prices below are looked up at stockNo, not at this branch.
            var branchNo = (queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");



            var itemNos = new List<string>() { item.item_no };

            var priceList = getItemPriceBase(itemNos, stockNo, "3");

            var salePriceList = getItemPriceBase(itemNos, stockNo, "2");



            // Price and sale price are assigned only when a type-"3" price row exists; otherwise
            // the item keeps its current prices.
            if (priceList.Any())

            {

                item.price = priceList.First().price;

                item.sale_price = salePriceList.First().price;

            }

        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)

        {

            return CreateBaseWhereExpr(dicQueryParams);

        }



        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)

        {

            return CreateBaseWhereExpr(dicQueryParams);

        }



        public override void CompletePriceInfo(List<LliaoOutDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)

        {

            // Batch version: one lookup per price type covers all lines, and each line is then
            // matched by item_no.
            var items2 = items.Select(p => p.item_no).ToList();



            var branchNo = (queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");



            var priceLst = getItemPriceBase(items2, stockNo, "3");

            var salePriceLst = getItemPriceBase(items2, stockNo, "2");



            items.ForEach(p =>

            {

                var item_no = p.item_no;

                // Every line must have a type-"3" row, because First throws
                // InvalidOperationException when none matches. price and valid_price both take
                // that row's price and overwrite any value already on the line.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;

                p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;



                // A missing sale-price row leaves sale_price unchanged instead of failing.
                var curSalePriceTmp = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);

                if (curSalePriceTmp != null)

                {

                    p.sale_price = curSalePriceTmp.price;

                }



            });

        }



        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)

        {

            return CreateBaseWhereExpr(dicQueryParams);

        }



        /// <summary>
        /// Turns an uploaded .xls, .xlsx or .txt file into detail lines. It returns an empty list
        /// when the file is missing or no column maps to item_no. It throws ArgumentException when
        /// the file yields no rows or has any other extension. lstInvalidItemNo lists file values
        /// that matched no usable item, invailditems carries an HTML message naming items that were
        /// excluded, and txtFilePath is the relative path of an exported list of invalid values,
        /// left empty when every value matched.
        /// </summary>
        public override List<LliaoOutDetailDTO> GetImportData(string filePath

            , bool hasColumnHeader

            , List<ImportColumnMap> columnMaps

            , string stockNo

            , Dictionary<string, object> dicQueryParams

            , string currentOperId

            , string currentBranchNo

            , out List<string> lstInvalidItemNo

            , out string invailditems

            , string serverMapPath

            , out string txtFilePath)

        {

            // 1-based positions, within the distinct value list, of the values that failed; these
            // are exported alongside lstInvalidItemNo.
            List<int> lstInvalid = new List<int>();



            List<LliaoOutDetailDTO> ret = new List<LliaoOutDetailDTO>();



            lstInvalidItemNo = new List<string>();



            // C# requires out parameters to be assigned before any return, including the early
            // returns below.
            invailditems = String.Empty;

            txtFilePath = String.Empty;



            if (!File.Exists(filePath))

                return ret;



            DataTable dt = null;



            string fileExtension = Path.GetExtension(filePath);

            // ToLower makes the extension check case-insensitive, so FILE.XLSX is read as Excel.
            fileExtension = fileExtension.ToLower();



            if (fileExtension == ".xls" || fileExtension == ".xlsx")

            {

                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);

            }

            else if (fileExtension == ".txt")

            {

                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);

            }



            // An unsupported extension leaves dt null and also ends here with the no-data error.
            if (dt == null || dt.Rows.Count == 0)

            {

                throw new ArgumentException("导入文件没有任何数据！");

            }



            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");

            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");



            // Without an item_no mapping nothing can be matched, so an empty list comes back with
            // no error.
            if (mapItemNo == null)

                return ret;



            string sourceItemNoCol = mapItemNo.source;



            // Distinct values from the mapped column; the matching loop walks them in this order
            // and numbers them from 1.
            List<string> itemNoList = dt.AsEnumerable()

                .Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();



            // A string of combine_sta codes to exclude, tested with Contains, so "24" excludes
            // items coded "2" or "4".
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";



            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : ""; //是否必须指定商品查询类型



            var mapRealQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");

            if (mapRealQty != null)

            {

                // Adding the quantity column when the file lacks it keeps RefreshImportDetailDTO
                // from indexing an unknown column, which the DataRow indexer rejects with
                // ArgumentException.
                if (!dt.Columns.Contains(mapRealQty.source))

                {

                    dt.Columns.Add(mapRealQty.source);

                }

            }



            // A non-empty requirePlace switches on the imStock and combItemDis CTEs and the place
            // columns taken from imStock.
            bool bImportChoose = !string.IsNullOrEmpty(requirePlace);



            StringBuilder sbSql = new StringBuilder();

            StringBuilder sbWhere = new StringBuilder(" where 1=1 ");



            // The leading semicolon ends any earlier statement so WITH starts a new one. stockQty
            // groups stock by the first four characters of branch_no, so branches 0001A and 0001B
            // add into 0001, and avg_cost is averaged across them.
            sbSql.AppendLine(";with stockQty as (");

            sbSql.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");

            sbSql.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");

            sbSql.AppendLine("group by LEFT(s.branch_no,4),s.item_no");

            sbSql.AppendLine(")");



            if (bImportChoose)//导入商品时指定查询条件

            {

                // imStock keeps one place per item at @stockNo: the row with the lowest status,
                // then the lowest place_no, through ROW_NUMBER() = 1.
                sbSql.AppendLine(",imStock as(");



                sbSql.AppendLine("select * from (");

                sbSql.AppendLine("	SELECT ");

                sbSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");

                sbSql.AppendLine("		AS RowNo,");

                sbSql.AppendLine("	item_no = a.item_no,");

                sbSql.AppendLine("	place_no = p.place_no,");

                sbSql.AppendLine("	place_name = p.place_name,");

                sbSql.AppendLine("	branch_no = a.branch_no,");

                sbSql.AppendLine("	status = p.status");

                sbSql.AppendLine("	from t_im_stock_target a");

                sbSql.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");

                sbSql.AppendLine("	)t");

                sbSql.AppendLine("where t.RowNo=1");

                sbSql.AppendLine(")");



                // combItemDis keeps one combsplit row per item, limited to comb items whose
                // combine_sta is '4', with their stock at @stockNo.
                sbSql.AppendLine(",combItemDis as(select * from (");

                sbSql.AppendLine("	SELECT ");

                sbSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");

                sbSql.AppendLine("		AS RowNo,");

                sbSql.AppendLine("	item_no = a.item_no,");

                sbSql.AppendLine("	comb_item_no = a.comb_item_no,");

                sbSql.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");

                sbSql.AppendLine("	from t_bd_item_combsplit a");

                sbSql.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");

                sbSql.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");

                sbSql.AppendLine("	)t");

                sbSql.AppendLine("where t.RowNo=1");

                sbSql.AppendLine(")");

            }



            sbSql.AppendLine("select ");

            sbSql.AppendLine("item_no = i.item_no,");

            sbSql.AppendLine("item_name = i.item_name,");

            sbSql.AppendLine("item_subno = i.item_subno,");

            sbSql.AppendLine("item_size = i.item_size,");

            sbSql.AppendLine("item_price = i.price,");

            sbSql.AppendLine("item_sup_flag = i.item_sup_flag,");

            sbSql.AppendLine("item_rem = i.item_rem,");

            sbSql.AppendLine("item_supcust = i.item_supcust,");

            sbSql.AppendLine("item_clsno = i.item_clsno,");

            sbSql.AppendLine("item_brand = i.item_brand,");

            sbSql.AppendLine("unit_no = i.unit_no,");

            sbSql.AppendLine("valid_days = i.valid_days,");

            sbSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");

            sbSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");

            sbSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");

            sbSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");

            sbSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");

            sbSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");

            sbSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");

            sbSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");

            sbSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            sbSql.AppendLine("main_supcust = i.main_supcust,");

            sbSql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");

            sbSql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");

            sbSql.AppendLine("spec = isnull(i.purchase_spec,0.00),");

            // With tax display on, rates come from dbo.fn_get_item_tax for today's date; the call
            // passing '1' fills tax and purchase_tax, and the call passing '0' fills sale_tax.
            // Otherwise the item's stored rates are used, defaulting to 0.
            if (_sysSetSrv.TaxShow())

            {

                sbSql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");

                sbSql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");

                sbSql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");

            }

            else

            {

                sbSql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");

                sbSql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");

                sbSql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");

            }

            sbSql.AppendLine("combine_sta = i.combine_sta,");

            sbSql.AppendLine("item_stock = i.item_stock,");

            sbSql.AppendLine("status = i.status,");

            sbSql.AppendLine("try_flag = i.try_flag,");

            sbSql.AppendLine("stock_type = i.stock_type,");

            sbSql.AppendLine("product_area = i.product_area,");

            sbSql.AppendLine("package_ratio = i.package_ratio,");



            // A branch price row wins when present. Without one, price, base_price and sale_price
            // fall back to the item master, except when the stock branch's trade_type is '8',
            // where they become 0.
            sbSql.AppendLine("branch_no = ISNULL(p.branch_no,''),");

            sbSql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");

            sbSql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");

            sbSql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");

            sbSql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");

            sbSql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");

            sbSql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");

            sbSql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");

            sbSql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");

            sbSql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");

            sbSql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");

            sbSql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");

            sbSql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");

            sbSql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");

            sbSql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");

            sbSql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");

            sbSql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");

            sbSql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");

            sbSql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");



            // Stock and cost come from the four-character branch roll-up; an item with no stock
            // row gets 0 for both.
            sbSql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");

            sbSql.AppendLine("other_stock=0.00,");

            sbSql.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");



            sbSql.AppendLine("not_sale_days = i.not_sale_days,");



            if (bImportChoose)

            {

                sbSql.AppendLine("place_no = iss.place_no, ");

                sbSql.AppendLine("place_name = iss.place_name,");

            }

            else

            {

                sbSql.AppendLine("place_no = '', ");

                sbSql.AppendLine("place_name = '',");

            }



            sbSql.AppendLine("box_conn_qty = i.box_conn_qty,");

            // Quantities and amounts start at 0; file values are applied later by
            // RefreshImportDetailDTO.
            sbSql.AppendLine("large_qty = 0.00,");

            sbSql.AppendLine("real_qty = 0.00,");

            sbSql.AppendLine("send_qty = 0.00,");

            sbSql.AppendLine("sub_amt = 0.00,");

            sbSql.AppendLine("sale_total = 0.00,");

            sbSql.AppendLine("tax_amt = 0.00,");

            sbSql.AppendLine("memo = ''");



            sbSql.AppendLine("from t_bd_item_info i");

            sbSql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");

            // @branchNo is bound to stockNo below, so stock is read from the same branch group
            // that prices use.
            sbSql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");

            // Branch prices are keyed by the first four characters of the stock branch.
            sbSql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");

            if (bImportChoose)

            {

                sbSql.AppendLine("left join imStock iss on iss.item_no=i.item_no");

                sbSql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");

            }

            sbSql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");

            sbSql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");

            sbSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");

            sbSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");

            sbSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");

            sbSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");

            sbSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");

            sbSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");

            sbSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");

            sbSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");

            sbSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");



            // Builds a quoted IN list with single quotes doubled, so A1 and O'K give 'A1', 'O''K'.
            // The same text is reused for item, sub-number and barcode matching.
            StringBuilder itemNoLst = new StringBuilder();



            for (int i = 0; i < itemNoList.Count; i++)

            {

                string item = EscapeSqlValue(itemNoList[i]);

                if (i == 0)

                {

                    itemNoLst.Append(String.Format("'{0}'", item));

                }

                else

                {

                    itemNoLst.Append(String.Format(", '{0}' ", item));

                }

            }



            // ImportChoose returns true in this class, so this branch is taken. The flag comes
            // from queryParams["primaryKey"], which is 0 when absent; a non-numeric value makes
            // Convert.ToInt32 throw FormatException.
            if (this.ImportChoose)

            {

                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");

                var curFlag = GetImportChooseFlag(primaryKey);

                // Starting with 1 = 2 lets each case append its alternatives as OR terms. For
                // ItemAndSubItem this yields and ( 1 = 2 or i.item_no in (...) or i.item_subno in
                // (...) ).
                sbWhere.Append("and ( 1 = 2 ");

                switch (curFlag)

                {

                    case ImportChooseFlag.Item:

                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.SubItem:

                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.ItemAndSubItem:

                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", itemNoLst.ToString());

                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.Barcode:

                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.ItemAndBarcode:

                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", itemNoLst.ToString());

                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.SubItemAndBarcode:

                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", itemNoLst.ToString());

                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNoLst.ToString());

                        break;

                    case ImportChooseFlag.All:

                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", itemNoLst.ToString());

                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", itemNoLst.ToString());

                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNoLst.ToString());

                        break;

                    // Flags not listed above match on item number only.
                    default:

                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", itemNoLst.ToString());

                        break;

                }

                sbWhere.Append(" ) ");



            }

            else

            {

                sbWhere.AppendFormat("and (i.item_no in ({0}))", itemNoLst.ToString());

            }



            // With price data authorization on, the operator's data rights narrow the query. Any
            // Supplier right skips both the brand and class filters; otherwise each Brand or Class
            // right with entries adds an AND condition.
            if (sysSetSrv.UsePriceDataAuthorization())

            {

                var operDataRights = _grantSrv.GetDataRights(currentOperId);

                if (operDataRights.Count > 0)

                {

                    var bJudge = !operDataRights.Any(e => e.dataRightType == DataRightType.Supplier);

                    if (bJudge)

                    {

                        foreach (var dataRight in operDataRights)

                        {

                            if (dataRight.dataRightType == DataRightType.Brand)//品牌范围

                            {

                                if (dataRight.typeList.Count > 0)

                                {

                                    // When system value brand_one_level_6bit is "1", brands must
                                    // match the listed codes exactly.
                                    var sStyle = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                                    if (sStyle == "1")

                                    {

                                        sbWhere.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", dataRight.typeList.Select(e => EscapeSqlValue(e))));

                                    }

                                    else

                                    {

                                        // Otherwise each code contributes its first one and two
                                        // characters, so 0102 and 0305 give 0, 01 and 03. An item
                                        // passes when the first one or two characters of its brand
                                        // are in that set.
                                        List<string> catTypePre = new List<string>();

                                        foreach (var type in dataRight.typeList)

                                        {

                                            if (!string.IsNullOrEmpty(type))

                                            {

                                                if (type.Length >= 1 && !catTypePre.Contains(type.Substring(0, 1)))

                                                {

                                                    catTypePre.Add(type.Substring(0, 1));

                                                }

                                                if (type.Length >= 2 && !catTypePre.Contains(type.Substring(0, 2)))

                                                {

                                                    catTypePre.Add(type.Substring(0, 2));

                                                }

                                            }

                                        }

                                        sbWhere.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", catTypePre.Select(e => EscapeSqlValue(e))));

                                    }



                                }

                            }

                            if (dataRight.dataRightType == DataRightType.Class)//分类范围

                            {

                                if (dataRight.typeList.Count > 0)

                                {

                                    // Class rights use the same one- and two-character prefixes,
                                    // tested against item_clsno.
                                    List<string> catTypePre = new List<string>();

                                    foreach (var type in dataRight.typeList)

                                    {

                                        if (!string.IsNullOrEmpty(type))

                                        {

                                            if (type.Length >= 1 && !catTypePre.Contains(type.Substring(0, 1)))

                                            {

                                                catTypePre.Add(type.Substring(0, 1));

                                            }

                                            if (type.Length >= 2 && !catTypePre.Contains(type.Substring(0, 2)))

                                            {

                                                catTypePre.Add(type.Substring(0, 2));

                                            }

                                        }

                                    }

                                    sbWhere.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", catTypePre.Select(e => EscapeSqlValue(e))));

                                }

                            }

                        }

                    }

                }

                else

                {

                    //当前操作员无权限，全部禁止导入

                    sbSql.Clear();

                }

            }



            // A separate query finds listed items that the main query will exclude, so the user
            // can be told why they were dropped.
            string errorString = string.Empty;



            StringBuilder sb = new StringBuilder();



            sb.AppendLine("select");

            sb.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");

            sb.AppendLine("from t_bd_item_info i");

            sb.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");

            // The raw file values are used as item numbers here, so values that are sub-numbers or
            // barcodes are not checked by this query.
            sb.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNoList.Select(e => EscapeSqlValue(e)))));



            var exitsItemsInfo = Repository.QueryReadUncommitted<InnerItemInfo>(sb.ToString());



            // When no listed item is excluded, the message stays empty.
            if (exitsItemsInfo == null || exitsItemsInfo.Count() <= 0)

            {

                errorString = string.Empty;

            }

            else

            {

                string unManagerStockItems = string.Empty;//不管理库存并且非捆绑商品

                string deleteItems = string.Empty;        //已删除

                string invalidStatus = string.Empty;      //禁止业务

                string outSaleData = string.Empty;        //已淘汰

                errorString = string.Empty;



                // An item that fails both tests is listed only under the stock heading, because
                // the checks are else-if.
                foreach (var item in exitsItemsInfo)

                {

                    if (item.item_stock != "1" && item.combine_sta != "1")

                    {

                        if (string.IsNullOrWhiteSpace(unManagerStockItems))

                        {

                            unManagerStockItems = "<br>不管理库存并且非捆绑商品：";

                        }



                        unManagerStockItems += String.Format("{0},", item.item_no);

                    }

                    else if (item.sale_flag == "2")

                    {

                        if (string.IsNullOrWhiteSpace(outSaleData))

                        {

                            outSaleData = "<br>已淘汰：";

                        }



                        outSaleData += String.Format("{0},", item.item_no);

                    }

                }



                if (!string.IsNullOrWhiteSpace(unManagerStockItems))

                {

                    // Drops the trailing comma, so the heading followed by A,B, ends as the
                    // heading followed by A,B before 。 is appended.
                    unManagerStockItems = unManagerStockItems.Substring(0, unManagerStockItems.Length - 1);

                    errorString = errorString + unManagerStockItems + "。";

                }

                if (!string.IsNullOrWhiteSpace(outSaleData))

                {

                    outSaleData = outSaleData.Substring(0, outSaleData.Length - 1);

                    errorString = errorString + outSaleData + "。";

                }

            }



            if (!string.IsNullOrWhiteSpace(errorString))

            {

                // Set only when there is something to report; otherwise the empty default remains.
                invailditems = errorString;

            }



            //过滤掉下架的

            sbWhere.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");

            // These are the same exclusions the message query tested, so the main query returns
            // only usable items.
            sbWhere.Append(" AND i.sale_flag != '2' ");



            string itemNoTypeDesc = string.Empty;

            if (!string.IsNullOrEmpty(filterItemNoType))

                itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);



            //查找对应商品

            List<LliaoOutDetailDTO> items = new List<LliaoOutDetailDTO>();



            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Both parameters carry stockNo.
            sqlParams.Add(new SqlParameter("@stockNo", stockNo));

            sqlParams.Add(new SqlParameter("@branchNo", stockNo));

            items = Repository.QueryReadUncommitted<LliaoOutDetailDTO>(sbSql.ToString() + sbWhere.ToString(), sqlParams.ToArray());



            itemNoList = itemNoList.Distinct().ToList();



            List<t_bd_item_barcode> lstBarcode = new List<t_bd_item_barcode>();



            // Barcodes are needed only for flags that allow barcode matching. They let
            // GetFirstItem map a file value to an item through one of its barcodes.
            if (this.ImportChoose && items != null && items.Count > 0)

            {

                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");

                var curImportChooseFlag = GetImportChooseFlag(primaryKey);



                if (curImportChooseFlag == ImportChooseFlag.Barcode

                    || curImportChooseFlag == ImportChooseFlag.ItemAndBarcode

                    || curImportChooseFlag == ImportChooseFlag.SubItemAndBarcode

                    || curImportChooseFlag == ImportChooseFlag.All

                    )

                {

                    // The IN list is rebuilt from the item numbers the main query returned, so
                    // barcodes are fetched per matched item rather than per file value.
                    itemNoLst = new StringBuilder();



                    for (int i = 0; i < items.Count; i++)

                    {

                        string item = EscapeSqlValue(items[i].item_no);

                        if (i == 0)

                        {

                            itemNoLst.Append(String.Format("'{0}'", item));

                        }

                        else

                        {

                            itemNoLst.Append(String.Format(", '{0}' ", item));

                        }

                    }



                    string sqlBarcode = String.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", itemNoLst.ToString());



                    sqlParams = new List<SqlParameter>();



                    // The IN list is written into the SQL text, so an empty parameter array is
                    // passed.
                    lstBarcode = Repository.QueryReadUncommitted<t_bd_item_barcode>(sqlBarcode, sqlParams.ToArray());

                }

            }



            //设置价格和进价

            CompletePriceInfo(items, stockNo, dicQueryParams, currentOperId, currentBranchNo);



            List<LliaoOutDetailDTO> newItemList = new List<LliaoOutDetailDTO>();

            // 1-based position of the current value, recorded for the invalid-values export.
            int itemNo = 0;

            foreach (string it in itemNoList)

            {

                itemNo++;



                //匹配货号

                var item = GetFirstItem(it.Trim(), items, lstBarcode);

                // Values matching no returned item are reported as invalid. These include values
                // removed by the stock, elimination or data-right filters.
                if (item == null)

                {

                    lstInvalidItemNo.Add(it);

                    lstInvalid.Add(itemNo);

                    continue;

                }



                //不需要导入该类型

                if (!String.IsNullOrEmpty(filterItemNoType)

                    && filterItemNoType.Contains(item.combine_sta)

                    )

                {

                    // Items whose combine_sta appears in filterItemNoType are reported as invalid
                    // as well.
                    lstInvalidItemNo.Add(it);

                    lstInvalid.Add(itemNo);



                    continue;

                }



                string item_barcode = String.Empty;



                LliaoOutDetailDTO newDetail = null;



                Predicate<LliaoOutDetailDTO> findPredicate = null;



                // Every file row carrying this exact value is applied. This comparison is
                // untrimmed, while GetFirstItem matched on the trimmed value.
                var dataRows = dt.AsEnumerable().Where(e => (SIConverter.TryStr(e[mapItemNo.source]) == it));

                if (dataRows == null)

                {

                    continue;

                }



                foreach (var row in dataRows)

                {

                    // For stock_type "P", each distinct barcode from the file gets its own line;
                    // for other items, all rows collapse into one line.
                    if (item.stock_type == "P")

                    {

                        if (mapItemBarcode != null)

                        {

                            item_barcode = SIConverter.TryStr(row[mapItemBarcode.source]).Trim();

                        }

                        else

                        {

                            item_barcode = "";

                        }



                        findPredicate = (e) => e.item_no == item.item_no

                                                  && (SIConverter.TryStr(e.item_barcode).Trim()) == item_barcode;

                    }

                    else

                    {

                        findPredicate = (e) => e.item_no == item.item_no;

                    }



                    // An existing line is refreshed in place. RefreshImportDetailDTO assigns
                    // rather than adds, so rows with quantities 3 and 5 for the same item leave
                    // the line at 5.
                    if (newItemList.Exists(findPredicate))

                    {

                        newDetail = newItemList.Find(findPredicate);

                    }

                    else

                    {

                        newDetail = new LliaoOutDetailDTO();

                        // A new line starts from the matched query row through Mapper, which
                        // carries the prices set by CompletePriceInfo.
                        newDetail = this.Mapper(item, newDetail);

                    }



                    var dataRowLst = new List<DataRow>(new DataRow[] { row });

                    RefreshImportDetailDTO(newDetail, columnMaps, dataRowLst);



                    if (!newItemList.Exists(findPredicate))

                    {

                        newItemList.Add(newDetail);

                    }

                }

            }



            newItemList.ForEach(r => { ret.Add(r); });



            // Duplicate values are removed before export; one position was recorded per distinct
            // value.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();

            if (lstInvalidItemNo.Count() > 0)

            {

                //导出excel

                string fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

                // The file is written under serverMapPath, while the caller receives a path built
                // from _exportDirName and the same file name.
                string dirPath = serverMapPath;

                string fullPath = dirPath + "\\" + fileName;

                txtFilePath = _exportDirName + "/" + fileName;



                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalid, fullPath);

            }



            return ret;

        }



        private static string EscapeSqlValue(string value)

        {

            // Doubles single quotes for use inside a quoted SQL literal, so O'K becomes O''K. A
            // null value passes through, and a quoted format then renders it as ''.
            return value == null ? value : value.Replace("'", "''");

        }



        /// <summary>

        /// 获取第一个匹配的商品

        /// </summary>

        /// <param name="itemNo"></param>

        /// <param name="items"></param>

        /// <param name="lstBarcode"></param>

        /// <returns></returns>

        protected virtual LliaoOutDetailDTO GetFirstItem(string itemNo, List<LliaoOutDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)

        {

            // Match order is item number, then sub-number, then barcode, each compared after Trim.
            // A value equal to one item's sub-number and another item's barcode returns the
            // sub-number item. itemNo must not be null.
            var item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());

            if (item != null)

                return item;



            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());

            if (item != null)

                return item;



            if (lstBarcode != null && lstBarcode.Count > 0)

            {

                List<t_bd_item_barcode> barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());

                if (barcodes != null && barcodes.Count > 0)

                {

                    // Returns the first queried item that owns any barcode equal to the value.
                    item = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));

                    if (item != null) return item;

                }

            }



            return null;

        }



        /// <summary>
        /// Switches on the flag-driven matching in GetImportData.
        /// </summary>
        public override bool ImportChoose { get { return true; } }



        /// <summary>

        /// 创建导入、扫描、选商品的where语句

        /// </summary>

        /// <param name="dicQueryParams">查询参数</param>

        /// <returns></returns>

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)

        {

            // No conditions are added, so the entry, scan, select and import hooks impose no item
            // filter of their own; dicQueryParams is not read.
            List<Expression<Func<InnerItemInfo, bool>>> whereExps = new List<Expression<Func<InnerItemInfo, bool>>>();



            return whereExps;

        }



        /// <summary>
        /// Builds the receipt HTML into printDto.content: a header with sheet number, approval time
        /// and people, a two-row block per detail, the quantity total, the memo and signature
        /// lines. Sheet number, names, item text and memo are HTML-encoded; the title and the style
        /// values from printDto are inserted as given. sheet_no, item_no and item_name must not be
        /// null, because Trim is called on them.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, LliaoOutMasterDTO master, List<LliaoOutDetailDTO> details)

        {

            StringBuilder sb = new StringBuilder();



            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");



            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">");

            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");



            decimal totalQt = 0;



            foreach (var o in details)

            {

                sb.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(o.item_no.Trim()) + "/</td></tr>");

                // Quantities are rounded to two places with Math.Round's default midpoint-to-even
                // rule, so 1.245 becomes 1.24 and 1.235 also becomes 1.24. A null real_qty
                // converts to 0.
                sb.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(o.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(o.real_qty), 2).ToString().Trim() + "</td></tr>");

                // The total adds the rounded values, so it agrees with the printed lines.
                totalQt += Math.Round(Convert.ToDecimal(o.real_qty), 2);

            }



            sb.Append("</table>");

            sb.Append("</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalQt.ToString() + "&nbsp;</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");

            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");



            sb.Append("</table>");



            printDto.content = sb.ToString();

        }






        #endregion



        #region 导入相关函数



        /// <summary>

        /// 判断商品是否合法

        /// </summary>

        /// <param name="item">商品数据</param>

        /// <param name="msg">错误信息</param>

        /// <returns></returns>

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)

        {

            // Checks run in order and the first failure sets msg. The order is status other than
            // "1", then items neither stock-managed nor combo, then sale_flag "2".
            if (item.status != "1")

            {

                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);

                return false;

            }

            else if (item.item_stock != "1" && item.combine_sta != "1")

            {

                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);

                return false;

            }

            else if (item.sale_flag == "2")

            {

                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);

                return false;

            }



            return true;

        }



        /// <summary>

        /// 将中台商品转为单据商品

        /// </summary>

        protected override LliaoOutItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)

        {

            // Purchase spec and purchase tax become spec and tax, price seeds both price and
            // valid_price, and avg_cost becomes cost_price. Only pro_code1 to pro_code6 are
            // carried.
            var dto = new LliaoOutItemDTO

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



            return dto;

        }



        /// <summary>

        /// 将中台商品转为单据明细商品

        /// </summary>

        protected override LliaoOutDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)

        {

            // Uses the same field mapping as Convert2ItemDTO, but for a detail line, with
            // quantities and amounts set to 0 and an empty memo.
            var detail = new LliaoOutDetailDTO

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

                large_qty = 0.00m,

                real_qty = 0.00m,

                sale_price = item.sale_price,

                price = item.price,

                valid_price = item.price,

                cost_price = item.avg_cost,

                sub_amt = 0.00m,

                tax_amt = 0.00m,

                memo = ""

            };



            return detail;

        }



        /// <summary>

        /// 更新DetailDTO (扫描，选商品)

        /// </summary>

        /// <param name="d"></param>






        /// <summary>

        /// 刷新商品行金额

        /// </summary>

        /// <param name="d"></param>

        /// <param name="bFreshItem"></param>

        /// <param name="decFreshAmt"></param>

        /// <param name="bFreshWgt"></param>




        /// <summary>

        /// 更新detailDTO

        /// </summary>

        /// <param name="d"></param>




        /// <summary>

        /// 更新detailDTO

        /// </summary>

        /// <param name="d"></param>

        protected override void RefreshImportDetailDTO(LliaoOutDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)

        {

            // Applies one file row through the column maps: quantity, price into valid_price, and
            // barcode. Date columns and unknown destinations are ignored. Each map's source column
            // must exist in the row, or the DataRow indexer throws ArgumentException.
            foreach (var map in columnMaps)

            {

                switch (map.dest)

                {

                    case "real_qty":

                        d.real_qty = SIConverter.TryDec(importData[map.source]);

                        // A negative or null quantity becomes 0, so -2 is stored as 0.
                        if (d.real_qty.GetValueOrDefault() < 0 || !d.real_qty.HasValue)

                        {

                            d.real_qty = 0;



                        }

                        break;



                    case "price":

                        // The file price goes to valid_price, while price keeps the looked-up
                        // value.
                        d.valid_price = SIConverter.TryDec(importData[map.source]);

                        break;



                    case "item_barcode":

                        d.item_barcode = SIConverter.TryStr(importData[map.source]);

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



        protected void RefreshImportDetailDTO(LliaoOutDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)

        {
            // Rows are applied in list order, so later rows overwrite earlier values.
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }





        /// <summary>
        /// Builds an item DTO from inner item info in this order: prices for stockNo,
        /// classification names, an optional discount stored in num1, conversion, then FreshItem
        /// and RefreshItemDTO. The incoming itemDTO value is replaced. discount must parse as a
        /// decimal under the current culture, or Convert.ToDecimal throws FormatException.
        /// </summary>
        private LliaoOutItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, LliaoOutItemDTO itemDTO,

string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)

        {

            //获取售价和进价

            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);



            //获取商品分类信息

            CompleteProCodeName(item);



            if (!String.IsNullOrEmpty(discount))

            {

                item.num1 = Convert.ToDecimal(discount);

            }



            itemDTO = Convert2ItemDTO(item);



            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);



            RefreshItemDTO(itemDTO);



            return itemDTO;

        }



        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)

        {

            // SQL fragment for item queries that alias the item table as ii. It drops sale_flag
            // '2' items and keeps only stock-managed or combo items.
            string whereString = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";



            // Also drops any item that is a component of a comb item whose combine_sta is '4'.
            whereString += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";



            return whereString;

        }



        public override List<LliaoOutItemDTO> LoadSelectItems(string type,

            string id,

            string stockNo,

            Dictionary<string, object> dicQueryParams,

            string currentOperId,

            string currentBranchNo,

            int? pageIndex,

            int? pageSize,

            out int total)

        {

            // Loads selectable items for a class, brand or supplier id. The SQL comes from the
            // matching builder and receives @branchno and @itemno; the rows are then sorted,
            // stripped of combine_sta "8" and re-projected. total is the full filtered count, and
            // no paging is applied here.
            List<LliaoOutItemDTO> items = new List<LliaoOutItemDTO>();

            total = 0;



            string strSql = string.Empty;

            switch (type)

            {

                case "cls":

                    strSql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);

                    break;

                case "brand":

                    strSql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);

                    break;

                case "supply":

                    strSql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);

                    break;

                default:

                    break;

            }



            // itemNo becomes the @itemno pattern. A 13-character value with no Chinese is kept as
            // typed. Otherwise, unless exact match is requested, a value of 10 or more characters
            // with no Chinese gets a trailing %, so 1234567890 gives 1234567890%; anything else is
            // wrapped, so milk gives %milk% and an empty value gives %%.
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            // A missing exact-match key means false.
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;



            //模糊查询

            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)

            {

                //支持条码查询

            }

            else

            {

                if (!isItemExactMatch)

                {

                    if (!String.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))

                    {

                        itemNo += "%";

                    }

                    else

                    {

                        itemNo = "%" + itemNo + "%";

                    }

                }

            }



            List<LliaoOutItemDTO> dtoList = null;



            List<SqlParameter> sqlParams = new List<SqlParameter>()

            {

                    new SqlParameter("@branchno",stockNo),

                    new SqlParameter("@itemno",itemNo),

            };



            dtoList = this.Repository.Database.SqlQuery<LliaoOutItemDTO>(strSql, sqlParams.ToArray()).ToList();



            dtoList = SortList(dtoList, dicQueryParams);



            // Rows with combine_sta "8" are removed before the count is taken.
            dtoList = dtoList.FindAll(p => p.combine_sta != "8");



            dtoList = Convert2ItemDTO_New(dtoList);



            if (dtoList != null && dtoList.Count > 0)

            {

                total = dtoList.Count;

                items.AddRange(dtoList);

            }



            return items;

        }






        private List<LliaoOutItemDTO> Convert2ItemDTO_New(List<LliaoOutItemDTO> items)

        {

            // Re-projects query rows into new DTOs. spec and tax come from the purchase values,
            // cost_price from avg_cost, and build_date is carried over; product_area is not copied
            // here.
            var query = items.Select(item => new LliaoOutItemDTO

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



            return query.ToList();

        }



        private LliaoOutItemDTO Convert2ItemDTO_New(LliaoOutItemDTO item)

        {

            // Single-row form of the projection above. Unlike the list form, it copies
            // product_area and not build_date.
            var dto =

                new LliaoOutItemDTO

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

                    valid_price = item.valid_price,

                    cost_price = item.avg_cost,

                    combine_sta = item.combine_sta,

                    sale_price = item.sale_price,

                    product_area = item.product_area,

                    valid_days = item.valid_days,

                    stock_qty = item.stock_qty,

                    box_conn_qty = item.box_conn_qty

                };



            return dto;

        }



        /// <summary>

        /// 给单价和供应商价赋值

        /// </summary>

        /// <param name="item"></param>

        /// <param name="stockNo"></param>

        /// <param name="queryParams"></param>




        public override string GetAutoSelectedItem(string itemNoType, List<InnerItemInfo> items)

        {

            string filterItemNoType = itemNoType;

            // Items whose combine_sta is not in itemNoType are set aside, and the codes of the
            // remaining items decide the result. Codes are checked in the order 0, 2, 4, 5, with 0
            // as the default. With filter "24" and items coded 0, 2 and 4, the 0 item is set
            // aside, codes 2 and 4 remain, and "2" is returned.
            var autoConvertItems = items.Where(s => !filterItemNoType.Contains(s.combine_sta)).Select(s => s.item_no).Distinct().ToList();

            var combItems = items.Where(e => !autoConvertItems.Any(i => e.item_no == i)).Select(s => s.combine_sta).Distinct().ToList();



            if (combItems.Contains("0"))

            {

                return "0";

            }



            if (combItems.Contains("2"))

            {

                return "2";

            }



            if (combItems.Contains("4"))

            {

                return "4";

            }



            if (combItems.Contains("5"))

            {

                return "5";

            }



            return "0";

        }

        #endregion

    }

}
