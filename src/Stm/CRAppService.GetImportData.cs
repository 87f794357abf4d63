/*
 * Reads an Excel (.xls/.xlsx) or .txt file into a DataTable, matches the distinct values of the
 * key column against the item catalogue, and turns each matching row into a CRDetailDTO while
 * collecting per-row messages into an InvalidItemDTO list. The import flags in dicQueryParams
 * choose which catalogue fields (item_no, item_subno, batch barcode) the imported codes are
 * compared with. Further expressions from CreateImportDataWhereExpr narrow the query before it
 * runs once with ToList. When CRRepeatItemAllowed is false, duplicate code/batch pairs are
 * reported and their rows are handed together to RefreshImportDetailDTO; when it is true, each row
 * becomes its own detail with amounts computed inline. After CompletePriceInfo, any collected
 * messages are written to a timestamped .xls whose relative path is returned through txtFilePath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>
        /// 获取导入的数据
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="hasColumnHeader">是否包含头部</param>
        /// <param name="columnMaps">映射关系集合</param>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="dicQueryParams">查询参数集合</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前操作门店</param>
        /// <param name="lstInvalidItemNo">异常数据</param>
        /// <returns>导入数据</returns>
        public virtual List<CRDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, string serverMapPath, out List<InvalidItemDTO> lstInvalidItemNo, out string invailditems, out string txtFilePath)
        {
            // All three out values start empty, so the early returns below still leave them
            // assigned; a missing file returns an empty list rather than throwing.
            var lstDetail = new List<CRDetailDTO>();
            lstInvalidItemNo = new List<InvalidItemDTO>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            if (!System.IO.File.Exists(filePath))
                return lstDetail;
            DataTable dt = null;
            // Lowercasing makes the extension check case-insensitive; any extension other than
            // .xls, .xlsx or .txt leaves dt null and ends in the ArgumentException below.
            string ext = System.IO.Path.GetExtension(filePath);
            ext = ext.ToLower();
            if (ext == ".xls" || ext == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (ext == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            // An unsupported extension and a file with no rows both end here with an exception,
            // unlike the missing-file case above.
            if (dt == null || dt.Rows.Count == 0)
                throw new ArgumentException("导入文件没有任何数据！");

            // The column treated as the item code defaults to item_no, but a non-null primaryKey
            // entry in dicQueryParams replaces it; the column map whose dest equals it supplies
            // the source column.
            var primaryKey = "item_no";

            if (dicQueryParams.ContainsKey("primaryKey") && dicQueryParams["primaryKey"] != null)
            {
                primaryKey = SIConverter.TryStr(dicQueryParams["primaryKey"]);
            }

            // Only the first map for each destination is used; the quantity and barcode maps are
            // optional, while without a key map nothing can be matched and an empty list is
            // returned.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == primaryKey);
            var mapRealQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            var mapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            if (mapItemNo == null)
                return lstDetail;
            var sourceItemNoCol = mapItemNo.source;//得到导入模板中货号的位置
            // Distinct codes drive both the catalogue filter and the main loop, so a code on
            // several rows is looked up once and its rows are found again later by scanning dt;
            // Field<string> needs the source column to hold strings.
            var lstItemNo = dt.AsEnumerable().Select(r => r.Field<string>(sourceItemNoCol)).Distinct().ToList();
            // invalidFilterContent is later tested with Contains against each item's combine_sta,
            // so it works as a list of excluded combine types; the cast expects the stored value
            // to be a string.
            var invalidFilterContent = (string)(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            var whereexpr = CreateImportDataWhereExpr(dicQueryParams);
            //可能不仅仅是模板指定的库存号的商品，还需要加上盘点单操作门店
            var otherStockNo = Convert.ToString(dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "");
            // A supplied checkNo is appended with a pipe separator, so stock A and checkNo B
            // become "A|B", the value later passed to GetAllQueryableItemsForImport and
            // CompletePriceInfo.
            if (!string.IsNullOrEmpty(otherStockNo))
                stockNo = stockNo + "|" + otherStockNo;
            // Each of the three flags defaults to false when absent; their combination selects the
            // ImportChooseFlag below.
            var importItemId = Convert.ToBoolean(dicQueryParams.ContainsKey("importItemId") ? dicQueryParams["importItemId"] : false);
            var importSubId = Convert.ToBoolean(dicQueryParams.ContainsKey("importSubId") ? dicQueryParams["importSubId"] : false);
            var importBarcodeId = Convert.ToBoolean(dicQueryParams.ContainsKey("importBarcodeId") ? dicQueryParams["importBarcodeId"] : false);

            // Duplicate detection: rows are grouped by code plus trimmed batch, counting how often
            // each pair occurs, summing quantities and recording file row numbers.
            if (!CRRepeatItemAllowed)
            {
                var tableRows = dt.Rows;
                var repeatItems = new List<RepeatItemDTO>();
                
                for (int i = 0; i < tableRows.Count; i++)
                {
                    // idx is the row's number as seen in the file: with a header, data row 0 is
                    // file row 2; without one it is file row 1.
                    var idx = hasColumnHeader ? i + 2 : i + 1;
                    var item_no = SIConverter.TryStr(dt.Rows[i][mapItemNo.source]);
                    var real_qty = 0.00m;
                    if (mapRealQty != null)
                    {
                        real_qty = SIConverter.TryDec(dt.Rows[i][mapRealQty.source]);
                    }

                    var item_barcode = string.Empty;
                    if (mapBarcode != null)
                    {
                        item_barcode = SIConverter.TryStr(dt.Rows[i][mapBarcode.source]).Trim();
                    }

                    // The key pairs code and barcode, so one code with two different batches is
                    // not a duplicate; without a barcode map every row uses an empty barcode.
                    Predicate<RepeatItemDTO> predicate = t => t.item_no == item_no && t.item_barcode == item_barcode;
                    if (repeatItems.Exists(predicate))
                    {
                        var queryItem = repeatItems.Find(predicate);
                        queryItem.cnt += 1;
                        queryItem.sumQty += real_qty;
                        // Example: code X on rows 2 and 5 with quantities 3 and 4 gives cnt 2,
                        // idxs "2,5" and sumQty 7, keeping idx 2 from the first row.
                        queryItem.idxs += "," + Convert.ToString(idx);
                    }
                    else
                        repeatItems.Add(new RepeatItemDTO
                        {
                            idx = idx,
                            item_no = item_no,
                            cnt = 1,
                            sumQty = real_qty,
                            item_barcode = item_barcode
                        });
                }

                // Each repeated group yields one message, attached to the group's first row,
                // giving count, rows, batch and total quantity; the import still goes on and these
                // rows are merged later.
                Predicate<RepeatItemDTO> predicate2 = r => r.cnt > 1;
                if (repeatItems.Exists(predicate2))
                {
                    var repeatdts = repeatItems.FindAll(predicate2);
                    foreach (var rdt in repeatdts)
                    {
                        var repeatdt = rdt;
                        var extInfo = string.IsNullOrWhiteSpace(repeatdt.item_barcode) ? "" : ",重复批次:" + repeatdt.item_barcode;
                        var errorMsg = string.Format("编码存在重复情况,重复次数:{0},重复行:{1}{2},总计数量:{3}", repeatdt.cnt, repeatdt.idxs,
                            extInfo, repeatdt.sumQty);

                        if (hasColumnHeader)
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(repeatdt.item_no, repeatdt.idx, errorMsg));
                        }
                        else
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(repeatdt.item_no, repeatdt.idx, errorMsg));
                        }

                    }
                }
            }

            // query stays an IQueryable until ToList below, so each Where added from here on is
            // composed into one database query.
            IQueryable<InnerItemInfo> query = GetAllQueryableItemsForImport(stockNo, currentOperId);
            var chooseflag = ImportChooseFlag.None;
            var lstItemBarcode = new List<t_bd_item_barcode>();

            // The eight combinations of the three flags map to seven filters; all false gives
            // None, which the switch's default handles the same way as matching on item_no.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                //只存在String类型的导入对应Null时
                if (!importItemId && !importSubId && !importBarcodeId)
                {
                    chooseflag = ImportChooseFlag.None;
                }
                    
                //存在String类型的导入对应商品编码
                else if (importItemId && !importSubId && !importBarcodeId)
                {
                    chooseflag = ImportChooseFlag.Item_No_VS_Item_No;
                }
                    
                //存在String类型的导入对应子码
                else if (!importItemId && importSubId && !importBarcodeId)
                {
                    chooseflag = ImportChooseFlag.Item_No_VS_Item_SubNo;
                }
               
                //存在String类型的导入对应批次
                else if (!importItemId && !importSubId && importBarcodeId)
                {
                    chooseflag = ImportChooseFlag.Item_No_VS_Barcode;

                }
                else
                {
                    //存在String类型的导入对应商品编码，String类型的导入对应子码、批次(子码、批次满足任意一个即可)
                    if (importItemId && importSubId && importBarcodeId)
                    {
                        chooseflag = ImportChooseFlag.Item_No_VS_Item_No_And_Item_SubNo_Or_Barcode;
                    }
                    //存在String类型的导入对应商品编码，String类型的导入对应子码
                    else if (importItemId && importSubId && !importBarcodeId)
                    {
                        chooseflag = ImportChooseFlag.Item_No_VS_Item_No_And_Item_SubNo;
                    }
                    //存在String类型的导入对应商品编码，String类型的导入对应批次，
                    else if (importItemId && !importSubId && importBarcodeId)
                    {
                        chooseflag = ImportChooseFlag.Item_No_VS_Item_No_And_Item_Barcode;
                    }
                    //存在String类型的导入对应子码，String类型的导入对应批次
                    else if (!importItemId && importSubId && importBarcodeId)
                    {
                        chooseflag = ImportChooseFlag.Item_No_VS_Sub_No_And_Item_Barcode;
                    }
                }


                // Writes the runtime service type and the chosen flag to the trace listeners,
                // showing which filter branch ran.
                System.Diagnostics.Trace.WriteLine(string.Format("Type={0}", this.GetType().FullName));
                System.Diagnostics.Trace.WriteLine(string.Format("ImportChooseFlag:{0}", chooseflag));
               
                switch (chooseflag)
                {
                    case ImportChooseFlag.Item_No_VS_Item_No:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_no));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Item_SubNo:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_subno));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Barcode:
                        {
                             // Batch matching goes through t_bd_item_barcode: an item is kept when
                             // any barcode row with a listed barcode points at its item_no.
                             query = query.Where(i => Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Item_No_And_Item_SubNo:
                        {
                            // Combined flags OR their conditions, so an imported code can match an
                            // item by number, by sub-number or by batch barcode.
                            query = query.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Item_No_And_Item_Barcode:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_no) || (Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no)));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Sub_No_And_Item_Barcode:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_subno) || (Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no)));
                        }
                        break;
                    case ImportChooseFlag.Item_No_VS_Item_No_And_Item_SubNo_Or_Barcode:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno) || (Repository.t_bd_item_barcode.Any(r => lstItemNo.Contains(r.item_barcode) && i.item_no == r.item_no)));
                        }
                        break;
                    default:
                        {
                            query = query.Where(i => lstItemNo.Contains(i.item_no));
                        }
                        break;
                }

            }

            var invalidItemsMsg = string.Empty;
            // GetInValidQueryableItems is given the matched query before the validity filter and
            // may fill invalidItemsMsg, which goes out through invailditems;
            // GetValidQueryableItems then replaces query.
            GetInValidQueryableItems(query, ref invalidItemsMsg);
            if (!string.IsNullOrWhiteSpace(invalidItemsMsg))
            {
                invailditems = invalidItemsMsg;
            }
            query = GetValidQueryableItems(query);

            // Extra conditions from dicQueryParams are applied one after another, each ANDed onto
            // the query.
            if (whereexpr != null && whereexpr.Count > 0)
            {
                foreach (var whereItem in whereexpr)
                {
                    query = query.Where(whereItem);
                }
            }

            // The composed query runs here in one round trip; per-code matching below works on
            // this in-memory list.
            var items = query.ToList();
            if (items != null && items.Count > 0)
            {
                // Batch rows are loaded only when a barcode-based flag was chosen; otherwise
                // lstItemBarcode stays empty when passed to GetFirstItem.
                if (chooseflag == ImportChooseFlag.Item_No_VS_Barcode ||
                    chooseflag == ImportChooseFlag.Item_No_VS_Item_No_And_Item_Barcode ||
                    chooseflag == ImportChooseFlag.Item_No_VS_Sub_No_And_Item_Barcode ||
                    chooseflag == ImportChooseFlag.Item_No_VS_Item_No_And_Item_SubNo_Or_Barcode)
                {
                    //用StringBuilder 效率要高一些
                    StringBuilder sb = new StringBuilder();

                     //挨个按照item_no排序查询商品档案中所的批次信息
                    for (int i = 0; i < items.Count; i++)
                    {
                            // Item numbers are put into the SQL text as quoted literals, with
                            // single quotes doubled so a value like O'Neil stays one literal
                            // 'O''Neil'; items A and B give the list 'A', 'B'.
                            var itemNo = (items[i].item_no ?? string.Empty).Replace("'", "''");  //拿到当前item_no的值
                            if (i == 0)
                            {
                                sb.Append(string.Format("'{0}'", itemNo));
                            }
                            else
                            {
                                sb.Append(string.Format(", '{0}' ", itemNo));
                            }
                    }
                    string sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ",
                        sb.ToString());


                    var qryParams = new List<SqlParameter>();
                    // The parameter array is empty because every value is already in the SQL text;
                    // the statement runs through QueryReadUncommitted.
                    lstItemBarcode = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(sql, qryParams.ToArray());
                }
                
            }
            
            var noCount=new StringBuilder();
            var nosfCount=0;
            // Main loop over distinct codes: GetFirstItem resolves each code against the fetched
            // items and batch rows; codes without an item, or whose combine_sta is filtered, are
            // reported and skipped.
            foreach (var itemNo in lstItemNo)
            {
                var item = GetFirstItem(itemNo, items, lstItemBarcode);
                if (item == null)
                {
                    if (hasColumnHeader)
                    {
                        // The reported row is the code's position in the distinct list plus 2 with
                        // a header (plus 1 without), not necessarily its row in the file.
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, "商品不存在或已淘汰"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, "商品不存在或已淘汰"));
                    }
                    continue;
                }
                    
                else if (!string.IsNullOrEmpty(invalidFilterContent) && invalidFilterContent.Contains(item.combine_sta))
                {
                    // Reached when the item's combine_sta occurs in the filterItemNoType text; the
                    // message echoes that filter text.
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2,
                            string.Format("过滤的商品类型：[{0}](组合,拆分,自动转货等)", invalidFilterContent)));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1,
                            string.Format("过滤的商品类型：[{0}](组合,拆分,自动转货等)", invalidFilterContent)));
                    }
                    continue;
                }

                // One template DTO is built per code; each matching file row then starts from a
                // new CRDetailDTO filled by Mapper from this template.
                var dto = Convert2TDetailDTO(item);

                // matchRows is a deferred query over dt, evaluated when the loop below iterates
                // it.
                var matchRows = dt.AsEnumerable().Where(r => r.Field<string>(sourceItemNoCol) == itemNo);

                if (matchRows == null)
                {
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, "导入数据中不存在对应商品"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, "导入数据中不存在对应商品"));
                    }

                    continue;
                }

                foreach (var row in matchRows)
                {
                    var dto1 = new CRDetailDTO();
                    dto1 = Mapper<CRDetailDTO, CRDetailDTO>(dto, dto1);
                    EnumerableRowCollection<DataRow> rowsOfItem;
                    // For batch-managed items (stock_type P) with a barcode column, rowsOfItem
                    // narrows to rows with the same code and trimmed batch as the current row, and
                    // that batch is set on the detail; other items take every row with the code.
                    if (dto1.stock_type == "P")
                    {
                        if (mapBarcode != null)
                        {
                            rowsOfItem = dt.AsEnumerable().Where(r => r.Field<string>(mapItemNo.source) == itemNo && r.Field<string>(mapBarcode.source) == SIConverter.TryStr(row[mapBarcode.source]).Trim());
                            dto1.item_barcode = SIConverter.TryStr(row[mapBarcode.source]).Trim();
                        }
                        else
                        {
                            rowsOfItem = dt.AsEnumerable().Where(r => r.Field<string>(mapItemNo.source) == itemNo);
                        }

                    }
                    else
                    {
                        rowsOfItem = dt.AsEnumerable().Where(r => r.Field<string>(mapItemNo.source) == itemNo);
                    }

                    // When repeats are allowed each row is mapped on its own: real_qty, price,
                    // valid_date and produce_date come from their mapped columns, and the amounts
                    // are derived from them.
                    if (CRRepeatItemAllowed)
                    {
                        foreach (var columnMap in columnMaps)
                        {
                            switch (columnMap.dest)
                            {
                                case "real_qty":
                                    dto1.real_qty = SIConverter.TryDec(row[columnMap.source]);
                                    break;
                                case "price":
                                    dto1.price = SIConverter.TryDec(row[columnMap.source]);
                                    break;
                                case "valid_date":
                                    dto1.valid_date = SIConverter.TryDateTime(row[columnMap.source]);
                                    break;
                                case "produce_date":
                                    dto1.produce_date = SIConverter.TryDateTime(row[columnMap.source]);
                                    break;
                            }
                        }

                        // Example: real_qty 24, spec 12, price 2.5 and tax 0.13 give large_qty 2,
                        // sub_amt 60 and tax_amt 60 × 0.13 / 1.13 ≈ 6.90, treating sub_amt as
                        // tax-inclusive; a missing spec divides by 1 and a missing tax gives zero.
                        dto1.large_qty = ((dto1.real_qty ?? 0) / (dto1.spec ?? 1));
                        dto1.sub_amt = (dto1.price ?? 0) * (dto1.real_qty ?? 0);
                        dto1.tax_amt = ((dto1.sub_amt ?? 0) * (dto1.tax ?? 0))/((dto1.tax ?? 0) + 1);
                    }
                    else
                    {
                        // Otherwise the rows in rowsOfItem are passed with the column maps to
                        // RefreshImportDetailDTO to fill this detail.
                        RefreshImportDetailDTO(dto1, columnMaps, rowsOfItem);
                    }

                    var isbarcodenull = false;
                    // Batch-managed items need a batch: an empty one is counted in nosfCount,
                    // reported and the detail dropped; for other items the barcode is cleared, so
                    // the duplicate check below compares on code alone.
                    if (dto1.stock_type == "P") //按商品批次管理
                    {
                        isbarcodenull = string.IsNullOrWhiteSpace(dto1.item_barcode);
                        if (isbarcodenull)
                        {
                            nosfCount++;
                            if (hasColumnHeader)
                            {
                                lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, "批次为空商品"));
                            }
                            else
                            {
                                lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, "批次为空商品"));
                            }
                        }
                    }
                    else
                    {
                        dto1.item_barcode = string.Empty;
                    }

                    if (!isbarcodenull)
                    {
                        var extInfo = string.IsNullOrWhiteSpace(dto1.item_barcode) ? "" : ",商品批次:" + dto1.item_barcode;
                        var msg = string.Format("商品档案:{0},商品名称:{1}{2}", dto1.item_no, dto1.item_name,
                            extInfo);
                        // Without repeat permission, a second row with the same code and batch is
                        // not added again, since its rows were already handed over together above,
                        // and the message notes the merge. Each kept or merged detail also gets an
                        // informational entry in lstInvalidItemNo, so that list holds successes as
                        // well as errors.
                        if (lstDetail.Exists(m => m.item_no == dto1.item_no && m.item_barcode == dto1.item_barcode) && !CRRepeatItemAllowed)
                        {
                            msg += " 商品存在重复，将合并";
                        }
                        else
                        {
                            lstDetail.Add(dto1);
                        }

                        if (hasColumnHeader)
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 2, msg));
                        }
                        else
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNo.IndexOf(itemNo) + 1, msg));
                        }
                    }

                }


            }

            // CompletePriceInfo runs over the finished list with the combined stock string built
            // from stockNo and checkNo.
            CompletePriceInfo(lstDetail, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            // The empty-batch count is appended to any message from GetInValidQueryableItems, e.g.
            // "msg。3个商品批次为空。"; with no earlier message it stands alone.
            if (nosfCount>0)
            {
                noCount.AppendFormat("{0}个商品批次为空。", nosfCount);
                if (string.IsNullOrWhiteSpace(invailditems))
                {
                    invailditems = noCount.ToString();
                }
                else
                {
                    invailditems = string.Format("{0}。{1}", invailditems, noCount.ToString());
                }
            }

            var shortfileName = "ExportFiles";
            // The file is written whenever the list has any entry, informational ones included;
            // the physical path joins serverMapPath with a backslash, while txtFilePath is the
            // forward-slash form under ExportFiles, e.g.
            // ExportFiles/InvalidItemNo_<timestamp>.xls.
            if (lstInvalidItemNo.Count() > 0)
            {
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var curServerMapPath = serverMapPath;
                var path = curServerMapPath + "\\" + fileName;
                txtFilePath = shortfileName + "/" + fileName;
                ExcelHelper.GenerateExcel<InvalidItemDTO>(lstInvalidItemNo, path);
            }
            // The returned details leave out codes not found, filtered types, empty-batch rows and
            // merged duplicates.
            return lstDetail;
        }
    }
}
