/*
 * Builds pick-count (PC) detail rows from an uploaded Excel or text file. The file's item codes
 * are matched against the item archive, and invalid or filtered codes are reported in a separate
 * spreadsheet. GetImportData reads the file into a DataTable and collects the distinct codes from
 * the item_no column. It narrows a queryable of items by the import-choose mode, validity and the
 * caller's filter expressions, then resolves each code to one item. Each matching file row is
 * merged into a detail keyed by item, or by item and barcode for stock type "P". Missing prices
 * and stock quantities are filled from average cost and branch stock.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Text;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PCAppService
    {
        /// <summary>
        /// 获取导入的数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader"></param>
        /// <param name="columnMaps"></param>
        /// <param name="stockNo"></param>
        /// <returns></returns>
        public virtual List<PCDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<InvalidItemDTO> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // All out parameters are set before any early return, so callers always get a non-null
            // invalid list and empty strings on the early paths.
            List<PCDetailDTO> ret = new List<PCDetailDTO>();
            lstInvalidItemNo = new List<InvalidItemDTO>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file yields an empty list rather than an exception.
            if (!System.IO.File.Exists(filePath))
                return ret;

            // Any extension other than .xls, .xlsx or .txt leaves the table null, which leads to
            // the exception below.
            DataTable excelTable = null;
            string extName = System.IO.Path.GetExtension(filePath);
            extName = extName.ToLower();
            if (extName == ".xls" || extName == ".xlsx")
            {
                excelTable = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (extName == ".txt")
            {
                excelTable = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (excelTable == null || excelTable.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            // 只对商品编码、商品子编码 以及商品条码去除重复
            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            // The barcode mapping is optional; without it, "P" stock rows are keyed with an empty
            // barcode.
            ImportColumnMap mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            // Without an item_no column mapping nothing can be matched, so an empty list is
            // returned.
            if (mapItemNo == null)
                return ret;
            StringBuilder barcode_str = new StringBuilder();

            string sourceItemNoCol = mapItemNo.source;
            // Codes are trimmed before Distinct, so " A1" and "A1" count as one code; the distinct
            // list drives the main loop and the reported row numbers.
            var sourceItemNos = excelTable.AsEnumerable().Select(r => SIConverter.TryStr(r[sourceItemNoCol]).Trim());
            var lstItemNo = sourceItemNos.Distinct().ToList();
            // 过滤方式
            string filterItemNoType = (string)(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            //  where条件
            var lstFilterEpr = CreateImportDataWhereExpr(dicQueryParams);

            // 查找商品档案
            string stockNoStmPC = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "";
            // The check number is appended to the stock number with a "|" separator, e.g. "S01"
            // and "C9" give "S01|C9"; this combined value also feeds the average-cost lookup
            // later.
            if (!string.IsNullOrEmpty(stockNoStmPC))
                stockNo += "|" + stockNoStmPC;
            var queryItems = this.GetAllQueryableItems(stockNo, currentOperId);
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // When ImportChoose is off, the query is not narrowed by the file's codes at this
                // step.
                if (ImportChoose)
                {
                    // A missing primaryKey defaults to 0, and its value selects how file codes are
                    // matched; a non-numeric value makes Convert.ToInt32 throw.
                    int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                    var importChooseFlag = GetImportChooseFlag(primaryKey);
                    switch (importChooseFlag)
                    {
                        case ImportChooseFlag.商品编码:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_no));
                            break;
                        case ImportChooseFlag.商品子编码:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_subno));
                            break;
                        case ImportChooseFlag.编码就条码:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno));
                            break;
                        case ImportChooseFlag.条码优先:
                            // The barcode-based modes keep items whose item_no has a barcode row
                            // matching any file code, evaluated as a correlated subquery.
                            queryItems = queryItems.Where(i => this.Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no));
                            break;
                        case ImportChooseFlag.编码优先:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_no) || this.Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no));
                            break;
                        case ImportChooseFlag.编码就子编码:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_subno) || this.Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no));
                            break;
                        case ImportChooseFlag.条码就编码:
                            queryItems = queryItems.Where(i => (lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno)) || this.Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no));
                            break;
                        default:
                            queryItems = queryItems.Where(i => lstItemNo.Contains(i.item_no));
                            break;
                    }
                }
            }

            string invaildItems = string.Empty;
            // GetInValidQueryableItems reports invalid items through the ref string; it is copied
            // to the out parameter only when it has visible text.
            GetInValidQueryableItems(queryItems, ref invaildItems);
            if (!string.IsNullOrWhiteSpace(invaildItems))
            {
                invailditems = invaildItems;
            }

            // Filtering to valid items happens before the caller's filters, and every filter
            // expression is applied in turn, so all conditions must hold.
            queryItems = GetValidQueryableItems(queryItems);

            // 查询商品
            if (lstFilterEpr != null && lstFilterEpr.Count > 0)
            {
                foreach (var whereExpr in lstFilterEpr)
                {
                    queryItems = queryItems.Where(whereExpr);
                }
            }
            // The query runs here; everything after works on in-memory lists.
            List<InnerItemInfo> lstItemInfos = queryItems.ToList();
            // 查询商品对应的条码
            List<t_bd_item_barcode> lstBarcode = new List<t_bd_item_barcode>();
            // Barcode rows are loaded only for the four modes that can match a file code by
            // barcode, so GetFirstItem gets an empty barcode list otherwise.
            if (ImportChoose && lstItemInfos != null && lstItemInfos.Count > 0)
            {
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var importChooseFlag = GetImportChooseFlag(primaryKey);
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.条码优先:
                    case ImportChooseFlag.编码优先:
                    case ImportChooseFlag.编码就子编码:
                    case ImportChooseFlag.条码就编码:
                        for (int i = 0; i < lstItemInfos.Count; i++)
                        {
                            // Single quotes are doubled so each code stays one SQL literal, e.g.
                            // codes A1 and B'2 build "'A1', 'B''2' ".
                            string item_no = (lstItemInfos[i].item_no ?? string.Empty).Replace("'", "''");
                            if (i == 0)
                            {
                                barcode_str.Append(string.Format("'{0}'", item_no));
                            }
                            else
                            {
                                barcode_str.Append(string.Format(", '{0}' ", item_no));
                            }
                        }
                        string barcode_sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", barcode_str.ToString());
                        var p = new List<System.Data.SqlClient.SqlParameter>();
                        lstBarcode = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(barcode_sql, p.ToArray()); //需要查询已经淘汰的商品条形码与商品子编码条形码
                        break;
                    default:
                        break;
                }
            }

            if (lstItemInfos == null)
                return null;

            List<PCDetailDTO> retExcludeEmptyStockQty = new List<PCDetailDTO>();
            // Each distinct code becomes at most one resolved item; unresolved or filtered codes
            // are recorded and skipped.
            foreach (string itemNo in lstItemNo)
            {
                var findItem = GetFirstItem(itemNo, lstItemInfos, lstBarcode);
                if (findItem == null)
                {
                    if (hasColumnHeader)
                    {
                        // The reported row is the code's index in the distinct list plus 2 with a
                        // header row, e.g. the third distinct code gives 4; without a header it is
                        // plus 1.
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, "商品不存在或已淘汰"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, "商品不存在或已淘汰"));
                    }
                    continue;
                }
                else if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(findItem.combine_sta))
                {
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, string.Format("过滤的商品类型：[{0}](组合,拆分,自动转货等)", filterItemNoType)));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, string.Format("过滤的商品类型：[{0}](组合,拆分,自动转货等)", filterItemNoType)));
                    }
                    continue;
                }

                string item_barcode = string.Empty;
                PCDetailDTO detDto = Convert2TDetailDTO(findItem);

                Predicate<PCDetailDTO> findFunc = r => r.item_no == itemNo;
                
                PCDetailDTO item = null;
                // A file row belongs to the resolved item when its cell equals the code, the
                // item's subcode, or its barcode ignoring case, so several rows can fold into one
                // detail.
                var rows = excelTable.AsEnumerable().Where(r =>
                {
                    string value = SIConverter.TryStr(r[sourceItemNoCol]).Trim();
                    return value == itemNo || value == findItem.item_subno || value.Equals(findItem.item_barcode, StringComparison.OrdinalIgnoreCase);
                });
                if (rows == null)
                    continue;
                foreach (DataRow row in rows)
                {
                    // Stock type "P" keeps a separate detail per item and barcode taken from the
                    // row; other types keep one detail per item.
                    if (detDto.stock_type == "P")
                    {
                        if (mapItemBarcode != null)
                        {
                            item_barcode = SIConverter.TryStr(row[mapItemBarcode.source]).Trim();
                        }
                        else
                        {
                            item_barcode = "";
                        }
                        findFunc = r => r.item_no == findItem.item_no && r.item_barcode == item_barcode;
                    }
                    else
                    {
                        findFunc = r => r.item_no == findItem.item_no;
                    }
                    
                    // An existing detail is updated in place, so later rows for the same key
                    // overwrite or accumulate into it through RefreshImportDetailDTO.
                    if (retExcludeEmptyStockQty.Exists(findFunc))
                    {
                        item = retExcludeEmptyStockQty.Find(findFunc);
                    }
                    else
                    {
                        item = new PCDetailDTO();
                        // A new detail is a mapped copy of detDto, so details never share the
                        // template object.
                        item = this.Mapper<PCDetailDTO, PCDetailDTO>(detDto, item);
                    }
                    // The row's mapped column values are written onto the detail before the
                    // defaults below are checked.
                    RefreshImportDetailDTO(item, columnMaps, row);

                    // A null or zero price falls back to the item's average cost for the (possibly
                    // check-suffixed) stock number.
                    if (item.old_price == null || item.old_price == 0)
                    {
                        var cost = GetAvgCost(new List<string>() { item.item_no }, stockNo);
                        item.old_price = cost.First().price;
                    }

                    // A zero stock quantity is replaced by the sum over branch-stock rows whose
                    // dept_id equals the current branch, e.g. 5 and 3 give 8; no matching row
                    // gives 0.
                    if (item.stock_qty == 0)
                    {
                        List<BranchStock> lstStock = GetItemStock(item.item_no);
                        decimal? sumStockQty = 0;
                        if (lstStock.Count > 0)
                        {
                            foreach (BranchStock branchStock in lstStock.Where(s => s.dept_id == currentBranchNo))
                            {
                                sumStockQty = sumStockQty + branchStock.stock_qty;
                            }
                        }
                        item.stock_qty = sumStockQty;
                    }

                    // Only new details are added; an updated existing one is already in the list.
                    if (!retExcludeEmptyStockQty.Exists(findFunc))
                    {
                        retExcludeEmptyStockQty.Add(item);
                    }
                }
            }
            retExcludeEmptyStockQty.ForEach(detail => ret.Add(detail));
           
            String content = "ExportFiles";
            // Invalid codes are written to a timestamped .xls under serverMapPath, and the out
            // path returned is relative under ExportFiles with a forward slash.
            if (lstInvalidItemNo.Count() > 0)
            {
                string name = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string subFolder = serverMapPath;
                string destFilePath = subFolder + "\\" + name;
                txtFilePath = content + @"/" + name;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, destFilePath);
            }
            return ret;
        }
    }
}
