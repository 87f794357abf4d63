/*
 * Serves a stock-check sheet stored in t_im_checkrecord_master and t_im_checkrecord_detail, and
 * builds on the generic sheet service base class with a YPValidator. Saved detail lines are read
 * with raw SQL joined to item info and nine code-name lookups. They are then sorted and paged in
 * memory, and each line's count differences are computed. Two paths resolve user input to items:
 * GetItems handles a typed code for the item pop-up, and GetImportData handles a whole Excel or
 * text file. Both can narrow the items to a place when the open_yp_place setting is on. The import
 * path also applies the operator's brand and class data rights, merges repeated file rows into one
 * detail line per item (or per item and barcode) and writes unmatched codes to an Excel file. The
 * constructor creates the services that every method then shares.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {

        #region 内部变量


        #endregion

        private static bool _isItemExactMatch = false;

        /// <summary>
        /// Folder name joined with the generated file name to form the relative path that
        /// GetImportData returns through txtFilePath.
        /// </summary>
        private static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// Each instance creates its own repository and setting, sheet-number, grant,
        /// system-setting, supplier and branch services; later methods read these fields and do not
        /// create them again.
        /// </summary>
        public YPAppService()
            : base(new EVMETOR.ESHOP5.Domain.Stm.Implement.YPValidator())
        {
            _rep = new EvmetorRepository();
            _ypSetSrv = new YPSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
            _supSrv = new SupplyService();
            _branchSrv = new BranchService();
        }





        /// <summary>
        /// Called after an update. It copies the operator name and the saved master's time_stamp
        /// into the DTO sent back, so the caller holds the stamp of the row just written.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }





        /// <summary>
        /// Returns a new empty DTO; no value from the master entity is copied into it.
        /// </summary>
        protected override YPMasterDTO GetMasterDTO(t_im_checkrecord_master master)
        {
            return new YPMasterDTO();
        }


        /// <summary>
        /// 已确认的分页查询
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<YPDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // A null or empty sheet number fails at once, before any query runs.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            // Zero is accepted as a page index and is read as the first page, the same as 1 (see
            // the Math.Max below).
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            // A null pageSize is allowed and turns off paging; only a given value of zero or less
            // is rejected.
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // Starts from an empty list, so a sheet with no saved lines yields an empty result and
            // a total of 0, not null.
            List<YPDetailDTO> endDetails = new List<YPDetailDTO>();
            List<YPDetailDTO> savedDetails = GetDetailDTOBySql(sheetNo);
            if (savedDetails != null && savedDetails.Any())
            {
                endDetails.AddRange(savedDetails);
            }

            // The base helper is called in three steps: list, then sort key, then direction.
            // Sorting happens before the count and the page cut, so pages follow the requested
            // order.
            endDetails = OrderByDetailDTOList(endDetails)(sort)(asc);

            // total counts every saved line; the page (from 1) is taken after it.
            total = endDetails.Count;
            // Paging runs only when both values are given; otherwise every line is returned.
            // Example: pageIndex 3, pageSize 20 skips (3-1)*20 = 40 lines and takes the next 20.
            // With pageIndex 0 or 1 nothing is skipped.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                endDetails = endDetails.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }

            return endDetails;
        }

        /// <summary>
        /// Loads every detail line of one sheet with its item data, and then fills in the two
        /// difference fields. The SQL result columns are named after the DTO properties so the
        /// repository can map them by name.
        /// </summary>
        protected List<YPDetailDTO> GetDetailDTOBySql(string sheet_no)
        {
            #region 查询sql语句
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("select ");
            strSql.AppendLine("flow_id = p.flow_id,");
            strSql.AppendLine("row_id = p.row_id,");
            strSql.AppendLine("item_no = p.item_no,");
            strSql.AppendLine("item_name = i.item_name,");
            strSql.AppendLine("item_size = i.item_size,");
            strSql.AppendLine("item_subno = i.item_subno,");
            strSql.AppendLine("item_rem = i.item_rem,");

            // ISNULL makes a missing code name come back as an empty string rather than null, for
            // each of the nine property slots.
            strSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            strSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            strSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            strSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            strSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            strSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");

            strSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            strSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            strSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            strSql.AppendLine("unit_no = i.unit_no,");
            strSql.AppendLine("sheet_no = p.sheet_no,");
            strSql.AppendLine("item_barcode = p.item_barcode,");
            strSql.AppendLine("c_qty = p.c_qty,");
            strSql.AppendLine("f_qty = p.f_qty,");
            strSql.AppendLine("m_qty = p.m_qty,");
            strSql.AppendLine("stock_type = i.stock_type");
            // The inner join means a detail line whose item_no has no row in t_bd_item_info is
            // left out of the result.
            strSql.AppendLine("from t_im_checkrecord_detail p");
            strSql.AppendLine("inner join t_bd_item_info i on p.item_no = i.item_no");
            // Each property slot proN is looked up in the base-code table under its own type, S1
            // for slot 1 through S9 for slot 9. The joins are left joins, so a missing code keeps
            // the line.
            strSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            strSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            strSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            strSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            strSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            strSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            strSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            strSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            strSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            // The sheet number goes in as a SQL parameter, not as text inside the query.
            strSql.AppendLine("where p.sheet_no=@sheet_no");
            #endregion

            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@sheet_no", sheet_no));

            // The query runs through the repository's read-uncommitted query method and maps rows
            // into YPDetailDTO.
            List<YPDetailDTO> details = Repository.QueryReadUncommitted<YPDetailDTO>(strSql.ToString(), param.ToArray());

            foreach (YPDetailDTO detail in details)
            {
                //计算差异量
                detail.cf_diversity = detail.c_qty.GetValueOrDefault(0.00m) - detail.f_qty.GetValueOrDefault(0.00m);
                // A null quantity counts as 0. Example: c_qty 10, f_qty 8 and m_qty 7 give
                // cf_diversity 10-8 = 2 and m_diversity 8-7 = 1.
                detail.m_diversity = detail.f_qty.GetValueOrDefault(0.00m) - detail.m_qty.GetValueOrDefault(0.00m);
            }

            return details;
        }


        /// <summary>
        /// 获得入库分店对应的库存
        /// </summary>
        /// <param name="itemNo">商品编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns></returns>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // Passes the call straight to the branch service and returns its nullable stock
            // quantity unchanged.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }




        #region 商品弹出

        /// <summary>
        /// 从数据库中获取匹配的商品集合
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="hasPermission"></param>
        /// <returns></returns>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out YPItemDTO itemDTO, ref string msg)
        {
            // The return value is the number of candidate items. itemDTO is filled only when
            // exactly one item is picked, and in every other case it stays null. A return of 0
            // with msg set means the input was rejected.
            itemDTO = null;
            // Settings come from the query dictionary, and each missing key has a default: no
            // exact match, a page size of 200, an empty item code and no type filter.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // 弹出窗口中显示的记录数量
            int pageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            // 弹出窗口中的“货号”内容，用于过滤
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            // 弹出窗口中的“商品类型”常量列表，用于过滤
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            // The base query for the typed code; the exact-match flag decides how the code is
            // compared.
            var queryable = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            // The shared builder returns an empty list, so with the shown code this loop adds no
            // conditions. Overrides of the calling path can still supply expressions, and these
            // are ANDed onto the query one by one.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> expr = CreateOnItemEnterWhereExpr(queryParams);
            if (expr != null && expr.Count > 0)
            {
                foreach (var item in expr)
                {
                    queryable = queryable.Where(item);
                }
            }
            // The place restriction applies only when the open_yp_place setting is on and a
            // non-empty place_no is passed. The item query is then limited to the item numbers
            // listed for that place.
            if (IsOpenPalceChoose())
            {
                string place ="";
                if (queryParams.ContainsKey("place_no")&&!string.IsNullOrEmpty(Convert.ToString(queryParams["place_no"])))
                {
                    place = Convert.ToString(queryParams["place_no"]);
                    List<string> strItemNo = QueryPalceItemInfoList(place);
                    queryable = WhereItemRange(queryable, strItemNo);
                }
            }
            // At most pageSize rows are read, so later counts never go past that cap.
            List<InnerItemInfo> items = queryable.Take(pageSize).ToList();
            // The type filter runs only when the query returned exactly one row; lists of several
            // candidates are not filtered here.
            if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The filter is a string containment test. Example: with filterItemNoType
                    // "24", items whose combine_sta is "2" or "4" are removed.
                    items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();//过滤条件
                    if (items.Count == 0)
                    {
                        string typeDesc = GetItemNoTypeDesc(filterItemNoType);
                        // The message names the typed code and the readable description of the
                        // filtered types, and the method returns 0 so no item is chosen.
                        msg = ("该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！");
                        return 0;
                    }
                }
            }
            List<InnerItemInfo> integratedItems;
            // A return of 0 from validation ends the lookup, and msg carries the reason. Otherwise
            // the checked item list continues.
            int ret = ValidateItems(items, itemNo, out integratedItems, ref msg);
            if (ret == 0)
                return 0;

            // Rows for the same item that differ only in fields left out of the projection become
            // duplicates, and the comparer then removes them.
            List<DistinctInnerItemInfo> distinctItems = DistinctQueryableItems(integratedItems);
            // When several or no distinct items remain, an exact match on item_no, item_subno or
            // item_rem is tried. Example: input "A1" loosely matching A1 and A10 leaves only A1,
            // so the method returns 1 with A1.
            if (distinctItems.Count != 1)
            {
                List<DistinctInnerItemInfo> exactMatchItems = distinctItems.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (exactMatchItems.Count == 1)
                {
                    itemDTO = this.Convert2ItemDTO(exactMatchItems[0]);
                    return 1;
                }
                // No single exact match: the caller gets the candidate count (0 or more than 1)
                // and no DTO, for example to open a selection list.
                return distinctItems.Count;
            }
            else
            {
                DistinctInnerItemInfo item = distinctItems.First();
                itemDTO = this.Convert2ItemDTO(item);
                return 1;
            }
        }

        /// <summary>
        /// The projection leaves out item_barcode among other fields, so rows that differ only in
        /// those fields can merge under InnerItemInfoComparer. A null sale_price becomes zero.
        /// </summary>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            return items
                .Select(i =>
                        new DistinctInnerItemInfo
                        {
                            item_no = i.item_no,
                            valid_days = i.valid_days,
                            item_name = i.item_name,
                            item_subno = i.item_subno,
                            item_size = i.item_size,
                            item_price = i.item_price,
                            item_rem = i.item_rem,
                            item_supcust = i.item_supcust,
                            item_clsno = i.item_clsno,
                            item_brand = i.item_brand,
                            unit_no = i.unit_no,
                            pro_code1 = i.pro_code1,
                            pro_code2 = i.pro_code2,
                            pro_code3 = i.pro_code3,
                            pro_code4 = i.pro_code4,
                            pro_code5 = i.pro_code5,
                            pro_code6 = i.pro_code6,
                            main_supcust = i.main_supcust,
                            purchase_spec = i.purchase_spec,
                            shipment_spec = i.shipment_spec,
                            purchase_tax = i.purchase_tax,
                            sale_tax = i.sale_tax,
                            combine_sta = i.combine_sta,
                            item_stock = i.item_stock,
                            status = i.status,
                            stock_type = i.stock_type,
                            branch_no = i.branch_no,
                            sale_flag = i.sale_flag,
                            price = i.price,
                            base_price = i.base_price,
                            sale_price = i.sale_price ?? decimal.Zero,
                            vip_price = i.vip_price,
                            scheme_price = i.scheme_price,
                            vip_price2 = i.vip_price2,
                            vip_price3 = i.vip_price3,
                            vip_price4 = i.vip_price4,
                            vip_price5 = i.vip_price5,
                            base_price1 = i.base_price1,
                            base_price2 = i.base_price2,
                            base_price3 = i.base_price3,
                            base_price4 = i.base_price4,
                            base_price5 = i.base_price5,
                            base_price6 = i.base_price6,
                            base_price7 = i.base_price7,
                            base_price8 = i.base_price8,
                            product_area = i.product_area,
                            stock_qty = i.stock_qty,
                            avg_cost = i.avg_cost
                        })
                .Distinct(new InnerItemInfoComparer())
                .ToList();
        }


        /// <summary>
        /// 由导入文件获取导入的数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader">EXCEL首行文件是否为列头</param>
        /// <param name="columnMap"></param>
        /// <returns></returns>
        public virtual List<YPDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
             string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // Every out value is set before the first return, so callers get empty lists and
            // strings even when the method exits early.
            List<YPDetailDTO> ret = new List<YPDetailDTO>();
            lstInvalidItemNo = new List<string>();
            List<int> errorRowList = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file gives back an empty list without an error.
            if (!System.IO.File.Exists(filePath))
                return ret;

            DataTable dt = null;
            // The extension is lowercased so ".XLSX" or ".TXT" also match. Any other extension
            // leaves dt null, which then raises the "no data" exception below.
            string fileExtension = System.IO.Path.GetExtension(filePath);
            fileExtension = fileExtension.ToLower();
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                //以excel格式导入
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                //以txt格式导入
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // The message says the first column holds the item code and the second the quantity,
            // separated by tab, comma or space.
            if (dt.Columns.Count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为货号[必须输入]，次列为数量！");
            }

            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            // Import needs a column mapped to item_no; without one an empty list is returned.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (mapItemNo == null)
                return ret;

            var sourceItemNoCol = mapItemNo.source;
            // Each distinct code from the mapped source column, read as a string. These values
            // drive both the SQL filter and the later per-code matching loop.
            var distinctItemNos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();
            //列名处理
            var mapQty = columnMaps.FirstOrDefault(m => m.dest == "c_qty");
            // Adds the quantity source column when the file lacks it, so the later row[map.source]
            // reads do not fail on a missing column.
            if (mapQty != null)
            {
                if (!dt.Columns.Contains(mapQty.source))
                {
                    dt.Columns.Add(mapQty.source);
                }
            }
            #region 查询
            // The item query fills every quantity and difference with 0.00; real values come later
            // from the file rows in RefreshImportDetailDTO.
            StringBuilder query = new StringBuilder();
            // Starting with "where 1=1" lets each later condition be appended with a leading
            // "and".
            StringBuilder wheresql = new StringBuilder(" where 1=1 ");
            query.AppendLine("select");
            query.AppendLine("item_no = i.item_no,");
            query.AppendLine("item_name = i.item_name,");
            query.AppendLine("item_subno = i.item_subno,");
            query.AppendLine("item_rem = i.item_rem,");
            query.AppendLine("item_size = i.item_size,");
            query.AppendLine("unit_no = i.unit_no,");
            query.AppendLine("combine_sta = i.combine_sta,");
            query.AppendLine("stock_type = i.stock_type,");

            query.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            query.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            query.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            query.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            query.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            query.AppendLine("pro_code6=ISNULL(b6.code_name,''),");

            query.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            query.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            query.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            query.AppendLine("c_qty = 0.00,");
            query.AppendLine("f_qty = 0.00,");
            query.AppendLine("m_qty = 0.00,");
            query.AppendLine("cf_diversity = 0.00,");
            query.AppendLine("m_diversity = 0.00");
            query.AppendLine("from t_bd_item_info i");
            query.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            query.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            query.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            query.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            query.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            query.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            query.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            query.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            query.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            StringBuilder strItems = new StringBuilder();

            // Builds a quoted, comma-separated list of the file codes with single quotes doubled.
            // Example: codes A1 and O'K become 'A1', 'O''K'.
            for (int i = 0; i < distinctItemNos.Count; i++)
            {
                var itemNo = EscapeSqlValue(distinctItemNos[i]);
                if (i == 0)
                {
                    strItems.Append(string.Format("'{0}'", itemNo));
                }
                else
                {
                    strItems.Append(string.Format(", '{0}' ", itemNo));
                }
            }

            // ImportChoose returns true in this class, so the flag-driven matching below is the
            // path taken here.
            if (ImportChoose)
            {

                // primaryKey defaults to "0" when absent; Convert.ToInt32 throws on a non-numeric
                // value.
                int key = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var target = GetImportChooseFlag(key);

                // The group opens with the always-false "1 = 2" so every case can add its
                // conditions with "or".
                wheresql.Append("and ( 1 = 2 ");
                switch (target)
                {
                    case ImportChooseFlag.None:
                        wheresql.AppendFormat(" or i.item_no in ({0}) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo:
                        wheresql.AppendFormat(" or i.item_subno in ({0}) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNoWithItemNo:
                        wheresql.AppendFormat(" or i.item_no in ({0}) ", strItems.ToString());
                        wheresql.AppendFormat(" or i.item_subno in ({0}) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.BarCodeWithItemNo:
                        // Barcode matching uses an EXISTS subquery on t_bd_item_barcode, so an
                        // item is found by any one of its barcodes without adding extra rows to
                        // the result.
                        wheresql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.ItemNoWithBarCode:
                        wheresql.AppendFormat(" or i.item_no in ({0}) ", strItems.ToString());
                        wheresql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.ItemSubnoWithBarCode:
                        wheresql.AppendFormat(" or i.item_subno in ({0}) ", strItems.ToString());
                        wheresql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItems.ToString());
                        break;
                    case ImportChooseFlag.ALL:
                        wheresql.AppendFormat(" or i.item_no in ({0}) ", strItems.ToString());
                        wheresql.AppendFormat(" or i.item_subno in ({0}) ", strItems.ToString());
                        wheresql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItems.ToString());
                        break;
                    default:
                        wheresql.AppendFormat(" or i.item_no in ({0}) ", strItems.ToString());
                        break;
                }
                wheresql.Append(" ) ");
            }
            else
            {
                wheresql.AppendFormat("and (i.item_no in ({0}))", strItems.ToString());
            }
            #endregion


            #region 供应商权限
            //供应商权限的判断
            if (_sysSetSrv.UsePriceDataAuthorization())
            {
                // Runs only when price data authorization is switched on in the system settings.
                var rights = _grantSrv.GetDataRights(currentOperId);
                // An operator with no data rights at all gets "and 1 = 2" (see the else branch),
                // so nothing can be imported.
                if (rights.Count > 0)
                {
                    // Holding any supplier right skips every brand and class filter below.
                    if (!rights.Any(e => e.dataRightType == DataRightType.Supplier))
                    {
                        foreach (DataRight right in rights)
                        {
                            if (right.dataRightType == DataRightType.Brand)
                            {
                                if (right.typeList.Count > 0)
                                {
                                    //判断商品品牌权限
                                    string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    // When the one-level brand setting is "1", item_brand must
                                    // equal one of the granted brands exactly.
                                    if (value == "1")
                                    {
                                        //级别为1
                                        wheresql.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", right.typeList.Select(s => EscapeSqlValue(s))));
                                    }
                                    else
                                    {
                                        // Otherwise each granted brand gives its first one and
                                        // first two characters. Example: "A12" and "B3" give A,
                                        // A1, B and B3, and an item passes when the first one or
                                        // two characters of its brand are in that set.
                                        List<string> lstBrand = new List<string>();
                                        foreach (var item in right.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(item))
                                            {
                                                if (item.Length >= 1 && !lstBrand.Contains(item.Substring(0, 1)))
                                                {
                                                    lstBrand.Add(item.Substring(0, 1));
                                                }

                                                if (item.Length >= 2 && !lstBrand.Contains(item.Substring(0, 2)))
                                                {
                                                    lstBrand.Add(item.Substring(0, 2));
                                                }
                                            }
                                        }
                                        wheresql.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", lstBrand.Select(s => EscapeSqlValue(s))));
                                    }
                                }
                            }
                            // Class rights are turned into prefixes in the same way as brands and
                            // matched against the first one or two characters of item_clsno.
                            if (right.dataRightType == DataRightType.Class)
                            {
                                if (right.typeList.Count > 0)
                                {
                                    //判断商品分类权限
                                    List<string> lstClass = new List<string>();
                                    foreach (var item in right.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(item))
                                        {
                                            if (item.Length >= 1 && !lstClass.Contains(item.Substring(0, 1)))
                                            {
                                                lstClass.Add(item.Substring(0, 1));
                                            }

                                            if (item.Length >= 2 && !lstClass.Contains(item.Substring(0, 2)))
                                            {
                                                lstClass.Add(item.Substring(0, 2));
                                            }
                                        }
                                    }
                                    wheresql.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", lstClass.Select(s => EscapeSqlValue(s))));
                                }
                            }
                        }
                    }
                }
                else
                {
                    wheresql.Append(" and 1 = 2 ");
                }
            }
            #endregion

            #region 过滤无效商品及编码

            // This part only builds a warning text about rejected items. The exclusion itself
            // comes from the conditions appended to the main query further down.
            string invalidItemsMsg = string.Empty;
            StringBuilder maintype = new StringBuilder();

            maintype.AppendLine("select");
            maintype.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            maintype.AppendLine("from t_bd_item_info i");
            // Finds file codes whose item is either neither stock-managed nor of combine status
            // '1' or 'P', or phased out (sale_flag '2').
            maintype.AppendLine("where ((i.item_stock != '1' and i.combine_sta not in ('1','P')) or i.sale_flag = '2')");
            // The check compares the file codes with item_no only, so codes that matched by subno
            // or barcode are not reported here.
            maintype.AppendLine($" and i.item_no in ('{string.Join("','", distinctItemNos.Select(s => EscapeSqlValue(s)))}') ");

            var invalidItems = Repository.QueryReadUncommitted<InnerItemInfo>(maintype.ToString());

            if (invalidItems == null || invalidItems.Count() <= 0)
            {
                invalidItemsMsg = string.Empty;
            }
            else
            {
                string notitem_stock = string.Empty;
                string noCombineSta = string.Empty;
                string noCombineSta2 = string.Empty;
                string saleFlag2 = string.Empty;

                invalidItemsMsg = string.Empty;
                // The first branch wins. An item that is both unmanaged and phased out is listed
                // only under the unmanaged heading.
                foreach (var item in invalidItems)
                {
                    if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                    {
                        if (string.IsNullOrWhiteSpace(noCombineSta))
                        {
                            noCombineSta = "<br>不管理库存并且非捆绑商品：";
                        }
                        // Item codes are HTML-encoded because the message carries <br> markup for
                        // display.
                        noCombineSta += string.Format("{0},", HtmlText(item.item_no));
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleFlag2))
                        {
                            saleFlag2 = "<br>已淘汰：";
                        }
                        saleFlag2 += string.Format("{0},", HtmlText(item.item_no));
                    }
                }
                // Each non-empty group loses its trailing comma and ends with a full stop before
                // it is joined to the message.
                if (!string.IsNullOrWhiteSpace(notitem_stock))
                {
                    notitem_stock = notitem_stock.Substring(0, notitem_stock.Length - 1);
                    invalidItemsMsg += notitem_stock + "。";
                }
                if (!string.IsNullOrWhiteSpace(noCombineSta))
                {
                    noCombineSta = noCombineSta.Substring(0, noCombineSta.Length - 1);
                    invalidItemsMsg += noCombineSta + "。";
                }
                if (!string.IsNullOrWhiteSpace(noCombineSta2))
                {
                    noCombineSta2 = noCombineSta2.Substring(0, noCombineSta2.Length - 1);
                    invalidItemsMsg += noCombineSta2 + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleFlag2))
                {
                    saleFlag2 = saleFlag2.Substring(0, saleFlag2.Length - 1);
                    invalidItemsMsg += saleFlag2 + "。";
                }
            }
            if (!string.IsNullOrWhiteSpace(invalidItemsMsg))
            {
                invailditems = invalidItemsMsg;
            }
            // Phased-out items are removed from the main query, whatever the warning text says.
            wheresql.Append(" AND i.sale_flag!='2' ");

            #endregion

            // The split table is joined only for items with combine_sta '4'. A combined item with
            // several split rows comes back once per split row, and GetFirstItem later takes the
            // first.
            query.AppendLine("left join t_bd_item_combsplit c on i.item_no = c.comb_item_no and i.combine_sta = '4'");
            // An item is kept if it has split rows, is stock-managed, or has combine status '1' or
            // 'P'. This matches the rule used for the warning text.
            wheresql.AppendLine(" AND (c.item_no is not null or i.item_stock = '1' or i.combine_sta = '1' or i.combine_sta = 'P') ");

            // With place selection on and a place given, only the item numbers of that place can
            // be imported, as in GetItems.
            if (IsOpenPalceChoose())
            {
                string place = "";
                if (dicQueryParams.ContainsKey("place_no") && !string.IsNullOrEmpty(Convert.ToString(dicQueryParams["place_no"])))
                {
                    place = Convert.ToString(dicQueryParams["place_no"]);
                    List<string> strItemNo = QueryPalceItemInfoList(place);
                    wheresql.AppendLine($" and i.item_no in ('{string.Join("','", strItemNo.Select(s => EscapeSqlValue(s)))}') ");
                }
            }

            List<YPDetailDTO> details = new List<YPDetailDTO>();
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@stockNo", stockNo));

            // The select list and the WHERE text are joined here; the split join above has to be
            // added to query before this point.
            details = Repository.QueryReadUncommitted<YPDetailDTO>(query.ToString() + wheresql.ToString(), param.ToArray());
            List<EVMETOR.ESHOP5.Entity.t_bd_item_barcode> lstBarcode = new List<EVMETOR.ESHOP5.Entity.t_bd_item_barcode>();
            // Barcode rows are loaded only for flags that match by barcode. GetFirstItem needs
            // them to map a barcode from the file back to an item.
            if (ImportChoose)
            {
                if (details != null && details.Count > 0)
                {
                    int key = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                    var target = GetImportChooseFlag(key);
                    switch (target)
                    {
                        case ImportChooseFlag.BarCodeWithItemNo:
                        case ImportChooseFlag.ItemNoWithBarCode:
                        case ImportChooseFlag.ItemSubnoWithBarCode:
                        case ImportChooseFlag.ALL:
                            // The item numbers found by the main query are quoted and escaped the
                            // same way as the file codes, and all their barcode rows are loaded.
                            StringBuilder strItemNo = new StringBuilder();
                            for (int i = 0; i < details.Count; i++)
                            {
                                var itemNo = EscapeSqlValue(details[i].item_no);
                                if (i == 0)
                                {
                                    strItemNo.Append(string.Format("'{0}'", itemNo));
                                }
                                else
                                {
                                    strItemNo.Append(string.Format(", '{0}' ", itemNo));
                                }
                            }
                            string sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", strItemNo.ToString());
                            param = new List<SqlParameter>();
                            lstBarcode = Repository.QueryReadUncommitted<EVMETOR.ESHOP5.Entity.t_bd_item_barcode>(sql, param.ToArray());
                            break;
                        default:
                            break;
                    }
                }
            }
            distinctItemNos = distinctItemNos.Distinct().ToList();
            List<YPDetailDTO> retDetails = new List<YPDetailDTO>();
            // errorIndex counts positions in the distinct code list starting at 1, not row numbers
            // in the file. It is reported next to each unmatched code.
            int errorIndex = 0;
            foreach (var itemNo in distinctItemNos)
            {
                errorIndex++;
                // Looks for a match by item number, then by subno, then by barcode. No match puts
                // the code on the invalid list and moves on to the next code.
                YPDetailDTO item = GetFirstItem(itemNo.Trim(), details, lstBarcode);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    errorRowList.Add(errorIndex);
                    continue;
                }
                // An item whose combine_sta appears in the type filter string is treated as
                // invalid in the same way as an unmatched code.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    if (filterItemNoType.Contains(item.combine_sta))
                    {
                        //过滤条件
                        lstInvalidItemNo.Add(itemNo);
                        errorRowList.Add(errorIndex);
                        continue;
                    }
                }

                var item_barcode = string.Empty;
                YPDetailDTO d = null;
                Predicate<YPDetailDTO> exists = null;
                // All file rows carrying this code. Their quantities are added one row at a time
                // to a single detail line.
                var rows = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[sourceItemNoCol]) == itemNo);
                if (rows == null)
                    continue;
                foreach (var row in rows)
                {
                    // For stock_type "P" a detail line is keyed by item and barcode; for any other
                    // type it is keyed by item alone. Example: two non-P rows for item X with
                    // quantities 3 and 5 become one line with c_qty 8.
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
                        exists = p => p.item_no == item.item_no && SIConverter.TryStr(p.item_barcode).Trim() == item_barcode;
                    }
                    else
                    {
                        exists = p => p.item_no == item.item_no;
                    }
                    // An existing line with the same key is reused so its quantities build up.
                    // Otherwise a new DTO is mapped from the queried item, which starts all
                    // quantities at zero.
                    if (retDetails.Exists(exists))
                    {
                        d = retDetails.Find(exists);
                    }
                    else
                    {
                        d = new YPDetailDTO();
                        d = base.Mapper(item, d);
                    }

                    List<DataRow> lstRows = new List<DataRow>(new DataRow[] { row });
                    // Applies just this one row, so summing and negative clamping happen row by
                    // row.
                    RefreshImportDetailDTO(d, columnMaps, lstRows);

                    // The existence check runs again after the refresh, so a new line is added
                    // only once.
                    if (!retDetails.Exists(exists))
                    {
                        retDetails.Add(d);
                    }
                }
            }
            retDetails.ForEach(r => ret.Add(r));
            // An invalid code can be added twice, as unmatched and as filtered, so duplicates are
            // dropped before the file is written.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries the current time down to seconds so each import writes a
                // separate file.
                string FileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string serverPath = serverMapPath;
                // The server path uses a backslash, while the path sent back to the caller is
                // relative and uses a forward slash.
                string serverFilePath = serverPath + "\\" + FileName;
                txtFilePath = _exportDirName + "/" + FileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, errorRowList, serverFilePath);
            }
            return ret;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal. A null
            // stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Matches an imported code against the queried items in a fixed order: item_no first, then
        /// item_subno, then barcode. Both sides are trimmed, so " A1 " matches "A1".
        /// </summary>
        protected virtual YPDetailDTO GetFirstItem(string itemNo, List<YPDetailDTO> items, List<EVMETOR.ESHOP5.Entity.t_bd_item_barcode> lstBarcode = null)
        {
            YPDetailDTO item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                // All barcode rows equal to the code are collected; the result is the first
                // queried item whose item_no belongs to one of them.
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

        public override bool ImportChoose
        {
            get
            {
                // Always true, so GetImportData always takes the flag-driven matching path.
                return true;
            }
        }

        /// <summary>
        /// The lookup order here is item_no, item_subno, item_supcust, item_rem, then item_barcode.
        /// Example: a code that equals one item's subno and another item's barcode returns the
        /// subno match.
        /// </summary>
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            InnerItemInfo item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_barcode != null && p.item_barcode.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            return null;
        }

        /// <summary>
        /// [货号商品属性][返回Where过滤生成器集合]
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>>>></returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Uses the shared builder, which returns an empty list, so item entry adds no extra
            // filters by default. The other Create...WhereExpr methods delegate in the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// [弹出选择的商品属性][返回Where过滤生成器集合]
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>>>></returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 通过excel导入商品信息过滤属性
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            // Returns true for any input, so batch input is never blocked at this level; overrides
            // can add checks.
            return true;
        }

        /// <summary>
        /// [公共属性]
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>>>></returns>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // A new empty list is returned on each call, so callers can add to it without
            // affecting later calls.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> retQueryWheres = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return retQueryWheres;
        }
        #endregion


        #region 保存


        #endregion

        #region 系统参数接口


        /// <summary>
        /// 同一商品明细是否允许重复录入判据
        /// </summary>
        public bool RepeatItemAllowed
        {
            get
            {
                // Read from the setting service on each access, so a changed setting takes effect
                // without a new instance.
                return _ypSetSrv.RepeatItemAllowed();
            }
        }

        /// <summary>
        /// 获取有效商品[放入对象]
        /// </summary>
        /// <param name="items">数据库获取的商品</param>
        /// <returns>有效商品List<InnerItemInfo></returns>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // An item counts as valid when it is not phased out and is either stock-managed or has
            // combine status '1'. Status 'P' is not accepted by this filter.
            var retVals = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return retVals;
        }

        /// <summary>
        /// The checks run in order and the first failure sets msg and returns false. The order is:
        /// status not "1", then neither stock-managed nor combine '1'/'P', then phased out.
        /// </summary>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许预盘！", item.item_no);
                return false;
            }
            //其他情况，包含item_stock=0，combine_sta=0/2/3/4的情况
            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }



        protected void RefreshScanDetailDTO(YPDetailDTO d)
        {
        }

        protected void RefreshImportDetailDTO(YPDetailDTO d)
        {
            // Recomputes only the two differences from the current quantities, with null treated
            // as 0.
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }

        protected void RefreshImportDetailDTO(YPDetailDTO d, List<ImportColumnMap> columnMaps, List<System.Data.DataRow> importData)
        {
            // The cr_sheet_realqty setting decides whether a negative counted quantity is kept;
            // when it is off, the value is clamped to 0.
            bool baskQty = IsShowSysSetFunc("cr_sheet_realqty");
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "c_qty":
                        // The row values are added to the line's current c_qty. The clamp runs
                        // after each row, so rows -6 then 10 on one line give 0 and then 10, not
                        // 4.
                        d.c_qty = SIConverter.TryDec(d.c_qty) + importData.Sum(e => SIConverter.TryDec(e[map.source]));
                        //判断是否允许负数
                        if (!baskQty)
                        {
                            d.c_qty = (d.c_qty.GetValueOrDefault(0) < 0) ? 0 : d.c_qty;
                        }
                        break;
                    case "f_qty":
                        d.f_qty = SIConverter.TryDec(d.f_qty) + importData.Sum(e => SIConverter.TryDec(e[map.source]));
                        break;
                    case "m_qty":
                        d.m_qty = SIConverter.TryDec(d.m_qty) + importData.Sum(e => SIConverter.TryDec(e[map.source]));
                        break;
                    case "item_barcode":
                        // The barcode is taken from the first row, and only for stock_type "P";
                        // other types get an empty barcode.
                        d.item_barcode = d.stock_type == "P" ? SIConverter.TryStr(importData.First()[map.source]).Trim() : "";
                        break;
                    default:
                        break;
                }
            }
            // The differences are refreshed after all mapped columns are applied, so they always
            // reflect the summed quantities.
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }


        #endregion

        #region 后台设置
        public bool IsOpenPalceChoose()
        {
            // A new setting service is created on each call, instead of using the shared field, to
            // read the open_yp_place switch.
            ISysSettingService _sysset = new SysSettingService();
            bool ret = false;
            ret = _sysset.ShowSysVarId("open_yp_place");
            return ret;
        }

        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 出单打印

        private static string HtmlText(string value)
        {
            // Encodes HTML special characters so item codes can be placed in the <br>-formatted
            // warning text.
            return System.Net.WebUtility.HtmlEncode(value);
        }

        private string GetSheetPosPrintStatus(string order_status)
        {
            if (string.IsNullOrEmpty(order_status))
            {
                return "";
            }
            else
            {
                string returnValue = "";
                string status = order_status;
                // Each character '1', '2' or '3' adds its count label (初盘, 复盘, 抽查), and any other
                // character is skipped. Example: "13" gives "初盘,抽查" once the trailing comma is
                // trimmed.
                for (int i = 0; i < status.Length; i++)
                {
                    switch (status[i])
                    {
                        case '1': returnValue += "初盘,"; break;
                        case '2': returnValue += "复盘,"; break;
                        case '3': returnValue += "抽查,"; break;
                    }
                }
                return returnValue.TrimEnd(',');
            }
        }
        #endregion

    }
}
