/*
 * Builds the detail lines for a stock-count import from an Excel or text file. The file is read
 * into a DataTable. The distinct codes from the mapped key column then narrow a queryable of items
 * for the stock number, and validity checks and optional filters trim that query further before it
 * runs once. Each distinct code is resolved to an item, with batch rows loaded when barcodes take
 * part, and every matching sheet row becomes a DCDetailDTO. Duplicates, rejected codes and
 * per-line notes all go to lstInvalidItemNo, which is written to an .xls file whose relative path
 * comes back through txtFilePath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Stm;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using System.Transactions;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        /// <summary>
        /// 导入盘点初始化 
        /// </summary>
        
        public virtual List<DCDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo, string serverMapPath, out List<InvalidItemDTO> lstInvalidItemNo, out string invailditems, out string txtFilePath)
        {
            // All three out parameters are set before any early return, so callers get an empty
            // list and empty strings when the file is missing or no key column is mapped.
            List<DCDetailDTO> lstItems = new List<DCDetailDTO>();
            lstInvalidItemNo = new List<InvalidItemDTO>();
            invailditems = string.Empty; txtFilePath = string.Empty;
            // A missing file is not treated as an error: the empty list is returned without a
            // message.
            if (!File.Exists(filePath))
            {
                return lstItems;
            }
            DataTable dt = null;
            var extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            // The extension check ignores case because of the lowering above. Any extension other
            // than .xls, .xlsx or .txt leaves dt null and ends in the exception below.
            if (extension == ".xls" || extension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (extension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            //遍历数据行，取商品编码列值添加到columnMaps
            string primaryKey = "item_no";
            // The key column defaults to "item_no". dicQueryParams can name another destination
            // field, and mapItemNo is then looked up by that name.
            if (dicQueryParams.ContainsKey("primaryKey") && dicQueryParams["primaryKey"] != null)
            {
                primaryKey = SIConverter.TryStr(dicQueryParams["primaryKey"]);
            }
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == primaryKey);
            var mapQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            ImportColumnMap mapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            // Without a mapping for the key column nothing can be matched, so the empty list is
            // returned before any further reading.
            if (mapItemNo == null)
            {
                return lstItems;
            }

            string sourceItemNoCol = mapItemNo.source;
            // Codes are read as strings and de-duplicated, so "A1" on three rows yields one entry.
            // The lookups, the main loop and the reported row numbers below all use this distinct
            // list.
            List<string> lstItemNoToBeImported = dt.AsEnumerable()
                .Select(m => SIConverter.TryStr(m[sourceItemNoCol]))
                .Distinct().ToList();


            //过滤不导入的商品FilterOutsItemType，条码商品
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "";
            //6.9	盘点--》盘点处理添加商品类型过滤功能
            List<Expression<Func<InnerItemInfo, bool>>> whereQuery = CreateImportDataWhereExpr(dicQueryParams);
            // A non-empty checkNo is appended as "stockNo|checkNo". This combined value is what
            // GetAllQueryableItemsForImport and CompletePriceInfo receive.
            string itemStockNo = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "";
            if (!string.IsNullOrEmpty(itemStockNo))
            {
                stockNo = $"{stockNo}|{itemStockNo}";//要根据number来过滤盘点的商品
            }
            // These three flags choose which item fields the imported codes are matched against. A
            // missing key counts as false.
            bool importItemId = dicQueryParams.ContainsKey("importItemId") ? Convert.ToBoolean(dicQueryParams["importItemId"]) : false;
            bool importSubId = dicQueryParams.ContainsKey("importSubId") ? Convert.ToBoolean(dicQueryParams["importSubId"]) : false;
            bool importBarcodeId = dicQueryParams.ContainsKey("importBarcodeId") ? Convert.ToBoolean(dicQueryParams["importBarcodeId"]) : false;

            //1、首先判断导入件中是否存在重复的单号，如果有那么进行单据数量合并（判断批次），用商品编码做一个存储，判是否重复
            if (!DCRepeatItemAllowed)
            {
                // When repeated items are not allowed, this pass only reports duplicates. dtRepeat
                // is the same table as dt, and nothing is removed or merged here.
                DataTable dtRepeat = dt;
                List<RepeatItemDTO> lstRepeatItem = new List<RepeatItemDTO>();

                for (int i = 0; i < dtRepeat.Rows.Count; i++)
                {
                    DataRow drRepeat = dt.Rows[i];

                    // Idx is the 1-based sheet row. With a header the first data row (i = 0) is
                    // row 2; without one it is row 1.
                    int Idx = 0;
                    if (hasColumnHeader)
                    {
                        Idx = i + 2;
                    }
                    else
                    {
                        Idx = i + 1;
                    }
                    string strItemNO = SIConverter.TryStr(drRepeat[mapItemNo.source]);

                    decimal decqty = 0.00M;
                    if (mapQty != null)
                    {
                        decqty = SIConverter.TryDec(drRepeat[mapQty.source]);
                    }

                    string strItemBarCode = string.Empty;
                    //物流条码
                    if(mapBarcode != null)
                    {
                        strItemBarCode = SIConverter.TryStr(drRepeat[mapBarcode.source]).Trim();
                    }

                    // Rows count as repeats only when both the code and the trimmed batch barcode
                    // match, so one code with two different batches is not a repeat. With no
                    // barcode mapping the barcode stays empty and the code alone decides.
                    if (lstRepeatItem.Exists(r => r.item_no == strItemNO && r.item_barcode == strItemBarCode))
                    {
                        //商品已经存在
                        var repeatitem = lstRepeatItem.Find(r => r.item_no == strItemNO && r.item_barcode == strItemBarCode);
                        // The first occurrence keeps its row in idx, and each later one adds to
                        // cnt and sumQty and appends its row to idxs. Example with a header: code
                        // X on data rows 0 and 2 gives idx 2, cnt 2, and row 4 in idxs.
                        repeatitem.cnt += 1;
                        repeatitem.sumQty += decqty;
                        repeatitem.idxs = repeatitem.idxs + "," + Convert.ToString(Idx);
                        // TrimStart drops the leading comma left when idxs had no value before the
                        // first append.
                        repeatitem.idxs = repeatitem.idxs.TrimStart(','); //去掉开始的逗号
                    }
                    else
                    {
                        lstRepeatItem.Add(new RepeatItemDTO { idx = Idx, item_no = strItemNO, cnt = 1, sumQty = decqty,item_barcode = strItemBarCode });
                    }
                }
                //检查是哪些单号是重复
                if (lstRepeatItem.Exists(r => r.cnt > 1))
                {
                    // Each repeated key yields one entry, attached to its first row. Its message
                    // gives the count, the later rows, the batch if any, and the total quantity.
                    // These entries do not stop the import.
                    List<RepeatItemDTO> lstRepeatCounts = lstRepeatItem.FindAll(r => r.cnt > 1);
                    foreach (var item in lstRepeatCounts)
                    {
                        var repeatItem = item;
                        string strbarcode = string.IsNullOrWhiteSpace(repeatItem.item_barcode) ? "" : ",重复批次:" + repeatItem.item_barcode;
                        var errmsg = string.Format("编码存在重复情况,重复次数:{0},重复行:{1}{2},总计数量:{3}", repeatItem.cnt, repeatItem.idxs, strbarcode, repeatItem.sumQty);
                        if (hasColumnHeader)
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(repeatItem.item_no, repeatItem.idx, errmsg));
                        }
                        else
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(repeatItem.item_no, repeatItem.idx, errmsg));
                        }
                    }
                }
            }

            //从表中提取关于单号的所有数据
            IQueryable<InnerItemInfo> queryableData = GetAllQueryableItemsForImport(stockNo, currentOperId);
            // DoNothing remains when no flag is set. The switch below then takes its default and
            // matches on item_no, the same as WithItemId.
            var importChooseFlag = ImportChooseFlag.DoNothing;
            List<t_bd_item_barcode> lstItemBarcode = new List<t_bd_item_barcode>(); 
            if (lstItemNoToBeImported !=null && lstItemNoToBeImported.Count > 0)
            {
                // The branches are tested from the widest combination down, so with all three
                // flags set only With3Choice3Item applies. The order matters because each later
                // test is satisfied by the flags of an earlier one.
                if (importItemId && importSubId && importBarcodeId)
                {
                    //2.5. 商品编码+副码+条码 
                    importChooseFlag = ImportChooseFlag.With3Choice3Item;
                }
                else if (importItemId && importSubId)
                {
                    //2.4. 商品编码+副码
                    importChooseFlag = ImportChooseFlag.With2Choice2Item;
                }
                else if (importItemId && importBarcodeId)
                {
                    //商品编码+条码
                    importChooseFlag = ImportChooseFlag.With2Choice2Barcode;
                }
                else if (importSubId && importBarcodeId)
                {
                    //副码+条码
                    importChooseFlag = ImportChooseFlag.With2Choice2SubBarcode;
                }
                else if (importItemId)
                {
                    //2.1 选择导入列商品编码
                    importChooseFlag = ImportChooseFlag.WithItemId;
                }
                else if (importSubId)
                {
                    //2.2. 选择导入列商品副码 
                    importChooseFlag = ImportChooseFlag.WithItemSubId;
                }
                else if (importBarcodeId)
                {
                    //2.3. 选择导入列条形码
                    importChooseFlag = ImportChooseFlag.WithItemBarcode;
                }

                Trace.WriteLine($"Type={GetType().FullName}");
                Trace.WriteLine($"ImportChooseFlag:{importChooseFlag}");

                //需要过滤不在result集合里面的记录
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.WithItemId:
                        // Each case only adds a Where to the deferred query, and nothing runs
                        // against the database until ToList below. Combined modes accept an item
                        // if any chosen field matches; e.g. code "123" selects an item whose
                        // item_no or item_subno is "123".
                        queryableData = queryableData.Where(i => lstItemNoToBeImported.Contains(i.item_no));
                        break;
                    case ImportChooseFlag.WithItemSubId:
                        queryableData = queryableData.Where(i => lstItemNoToBeImported.Contains(i.item_subno));
                        break;
                    case ImportChooseFlag.With2Choice2Item:
                        queryableData = queryableData.Where(
                            i => lstItemNoToBeImported.Contains(i.item_no)
                            || lstItemNoToBeImported.Contains(i.item_subno));
                        break;
                    case ImportChooseFlag.WithItemBarcode:
                        // Barcode matching is a correlated subquery. An item qualifies when some
                        // t_bd_item_barcode row for its item_no has one of the imported codes as
                        // item_barcode.
                        queryableData = queryableData.Where(i =>
                            Repository.t_bd_item_barcode.Any(r => lstItemNoToBeImported.Contains(r.item_barcode) && i.item_no == r.item_no)
                            );
                        break;
                    case ImportChooseFlag.With2Choice2Barcode:
                        queryableData = queryableData.Where(i =>
                            lstItemNoToBeImported.Contains(i.item_no)
                            || Repository.t_bd_item_barcode.Any(r => lstItemNoToBeImported.Contains(r.item_barcode) && i.item_no == r.item_no)
                            );
                        break;
                    case ImportChooseFlag.With2Choice2SubBarcode:
                        queryableData = queryableData.Where(i =>
                            lstItemNoToBeImported.Contains(i.item_subno)
                            || Repository.t_bd_item_barcode.Any(r => lstItemNoToBeImported.Contains(r.item_barcode) && i.item_no == r.item_no)
                            );
                        break;
                    case ImportChooseFlag.With3Choice3Item:
                        queryableData = queryableData.Where(i =>
                            lstItemNoToBeImported.Contains(i.item_no)
                            || lstItemNoToBeImported.Contains(i.item_subno)
                            || Repository.t_bd_item_barcode.Any(r => lstItemNoToBeImported.Contains(r.item_barcode) && i.item_no == r.item_no)
                            );
                        break;
                    default:
                        queryableData = queryableData.Where(i => lstItemNoToBeImported.Contains(i.item_no));
                        break;
                }
            }

            //1、首先查出所有的已有的明细数据和其他相关数据；然后进行有效性判断
            //2、转换为TDetailDTO数据集合；为以后导入中有重复项做准备
            //3、对每行小于或者大于表英文列名进行判断，如果相多则丢弃，没有则补

            string strInvalidInfo = string.Empty;
            // Invalid-item text is collected before the query is narrowed to valid items, so
            // invailditems can describe items that GetValidQueryableItems then removes.
            GetInValidQueryableItems(queryableData, ref strInvalidInfo);
            if (!string.IsNullOrWhiteSpace(strInvalidInfo))
            {
                invailditems = strInvalidInfo;
            }

            queryableData = GetValidQueryableItems(queryableData);
            //加入编码过滤条件（eg只导入散装商品等）
            if (whereQuery != null && whereQuery.Count > 0)
            {
                // Each expression from CreateImportDataWhereExpr is chained as another Where, so
                // an item stays only if all of them hold.
                foreach (var expr in whereQuery)
                {
                    queryableData = queryableData.Where(expr);
                }
            }

            // The composed query runs here, and lstQueryItem is the only item data used from this
            // point on.
            var lstQueryItem = queryableData.ToList();
            if (lstQueryItem != null && lstQueryItem.Count > 0)
            {
                //根据条码导入的情况下才查询副表
                switch (importChooseFlag)
                {
                    // Batch rows are loaded only in modes that involve barcodes. In the other
                    // modes lstItemBarcode stays empty when it is passed to GetFirstItem.
                    case ImportChooseFlag.WithItemBarcode:
                    case ImportChooseFlag.With2Choice2Barcode:
                    case ImportChooseFlag.With2Choice2SubBarcode:
                    case ImportChooseFlag.With3Choice3Item:
                        StringBuilder strtemp = new StringBuilder();
                        for (int i = 0; i < lstQueryItem.Count; i++)
                        {
                            var queryinfo = lstQueryItem[i];
                            // Item numbers are inlined into the SQL text with single quotes
                            // doubled, e.g. O'B becomes 'O''B', and a null item_no becomes ''.
                            // Only the first value has no leading comma, so the list reads 'A',
                            // 'B'.
                            string strqueryitemno = (queryinfo.item_no ?? string.Empty).Replace("'", "''");
                            if (i == 0)
                            {
                                strtemp.Append(string.Format("'{0}'", strqueryitemno));
                            }
                            else
                            {
                                strtemp.Append(string.Format(", '{0}' ", strqueryitemno));
                            }
                        }
                        string sqlitembarcode = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", strtemp.ToString());
                        List<SqlParameter> lstparameter = new List<SqlParameter>();
                        // The parameter array is empty because every value is already in the SQL
                        // text. One query returns the batch rows for all loaded items.
                        lstItemBarcode = Repository.QueryReadUncommitted<t_bd_item_barcode>(sqlitembarcode, lstparameter.ToArray());
                        break;
                }
            }

            //讲副表数据处理成明细数据
            StringBuilder strBuild = new StringBuilder();
            // cnt counts P-type lines whose batch barcode is blank. It feeds the summary message
            // after the loop.
            int cnt = 0; //物流码为空的计数
            foreach (var itemNo in lstItemNoToBeImported)
            {
                //1 根据商品编号表取出对应的商品信息
                var item = GetFirstItem(itemNo, lstQueryItem, lstItemBarcode);
                // GetFirstItem resolves the code against the loaded items and batch rows. A null
                // result means no item left after all filters matched it.
                if (item == null)
                {
                    if (hasColumnHeader)
                    {
                        // The reported row is the code's position in the distinct list plus 2 with
                        // a header or plus 1 without. For example, the third distinct code gives 4
                        // with a header; this equals the sheet row only while no earlier code
                        // repeats.
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 2, "商品不存在或已淘汰"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 1, "商品不存在或已淘汰"));
                    }
                    continue;
                }
                // Items whose combine_sta occurs in filterItemNoType are skipped with a message.
                // An empty filter skips nothing.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 2, $"过滤的商品类型：[{filterItemNoType}](组合,拆分,自动转货等)"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 1, $"过滤的商品类型：[{filterItemNoType}](组合,拆分,自动转货等)"));
                    }
                    continue;
                }

                // Convert2TDetailDTO builds one template per item. Each sheet row below gets its
                // own copy through Mapper, so lines do not share an object.
                var dto = Convert2TDetailDTO(item);
                //根据商品编信息判断DataTable里是否存在相应的行
                var rows = dt.AsEnumerable().Where(delegate (DataRow row) { return SIConverter.TryStr(row[mapItemNo.source]) == itemNo; });
                if (rows == null)
                {
                    if (hasColumnHeader)
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 2, "导入数据中不存在对应商品"));
                    }
                    else
                    {
                        lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 1, "导入数据中不存在对应商品"));
                    }
                    continue;
                }
                // A code can appear on several sheet rows, and each is handled separately. The
                // duplicate check further down decides which copies reach lstItems.
                foreach (DataRow row in rows)
                {
                    //3、行判断是否存在重复的数据
                    //如果存在：那么累计数量
                    //如果不存在：那么相应根据excel中的列值更新数据
                    var detailDTO = new DCDetailDTO();
                    detailDTO = Mapper<DCDetailDTO, DCDetailDTO>(dto, detailDTO); ;


                    // For P-type items, rows is narrowed to sheet rows with the same code and the
                    // same trimmed batch as the current row, and that batch becomes item_barcode.
                    // Reassigning rows does not change this foreach, which already holds its
                    // enumerator; the new sequence is what RefreshImportDetailDTO receives.
                    if (detailDTO.stock_type == "P")
                    {
                        if (mapBarcode != null)
                        {
                            rows = dt.AsEnumerable().Where(delegate (DataRow r) { return SIConverter.TryStr(r[mapBarcode.source]).Trim() == SIConverter.TryStr(row[mapBarcode.source]).Trim() && SIConverter.TryStr(r[mapItemNo.source]) == itemNo; });
                            detailDTO.item_barcode = SIConverter.TryStr(row[mapBarcode.source]).Trim();
                        }
                        else
                        {
                            rows = dt.AsEnumerable().Where(delegate (DataRow r) { return SIConverter.TryStr(r[mapItemNo.source]) == itemNo; });
                        }
                    }
                    else
                    {
                        rows = dt.AsEnumerable().Where(delegate (DataRow r) { return SIConverter.TryStr(r[mapItemNo.source]) == itemNo; });
                    }

                    // When repeats are allowed, each row stands alone. Only real_qty and price are
                    // read from it, and the amounts are computed here instead of passing all
                    // matching rows to RefreshImportDetailDTO.
                    if (DCRepeatItemAllowed)
                    {
                        //根据列导入设置为每行逐一赋值
                        foreach (ImportColumnMap map in columnMaps)
                        {
                            switch (map.dest)
                            {
                                case "real_qty":
                                    detailDTO.real_qty = SIConverter.TryDec(row[map.source]);
                                    break;
                                case "price":
                                    detailDTO.price = SIConverter.TryDec(row[map.source]); 
                                    break;
                            }
                        }
                        // Example: real_qty 24 with spec 12 gives large_qty 2. A null spec counts
                        // as 1, and so does a spec of 0.
                        detailDTO.large_qty = (detailDTO.real_qty ?? 0) / ((detailDTO.spec ?? 0) == 0 ? 1 : detailDTO.spec.Value);
                        // sub_amt is price times quantity, e.g. 5 × 24 = 120. tax_amt extracts the
                        // tax already included in sub_amt, e.g. 113 at tax 0.13 gives 113 × 0.13 /
                        // 1.13 = 13.
                        detailDTO.sub_amt = (detailDTO.price ?? 0) * (detailDTO.real_qty ?? 0);
                        detailDTO.tax_amt = (detailDTO.sub_amt ?? 0) * (detailDTO.tax ?? 0) / (1 + (detailDTO.tax ?? 0));
                    }
                    else
                    {
                        // Otherwise RefreshImportDetailDTO fills the line from every row in rows:
                        // all rows with this code, narrowed to this batch for P-type items.
                        RefreshImportDetailDTO(detailDTO, columnMaps, rows);
                    }
                   

                    bool isYwh = false;
                    // A P-type line with a blank batch is counted and reported but never reaches
                    // lstItems. For other types item_barcode is cleared, so the duplicate check
                    // below is keyed on item_no alone.
                    if (detailDTO.stock_type == "P")
                    {
                        isYwh = string.IsNullOrWhiteSpace(detailDTO.item_barcode);
                        if (isYwh)
                        {
                            cnt++;
                            if (hasColumnHeader)
                            {
                                lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 2, "批次为空商品"));
                            }
                            else
                            {
                                lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 1, "批次为空商品"));
                            }
                        }
                    }
                    else
                    {
                        detailDTO.item_barcode = string.Empty;
                    }


                    if (!isYwh)
                    {
                        string strbarcode = string.IsNullOrWhiteSpace(detailDTO.item_barcode) ? "" : ",商品批次:" + detailDTO.item_barcode;
                        var errmsg = $"商品档案:{detailDTO.item_no},商品名称:{detailDTO.item_name}{strbarcode}";

                        // When repeats are not allowed, a later line with the same item_no and
                        // item_barcode is not added; only its message notes the merge, and the
                        // line already in lstItems is kept.
                        if (lstItems.Exists(r => r.item_no == detailDTO.item_no && r.item_barcode == detailDTO.item_barcode) && !DCRepeatItemAllowed)
                        {
                            errmsg += " 商品存在重复，将合并";
                        }
                        else
                        {
                            lstItems.Add(detailDTO);
                        }

                        // Accepted lines also get an entry in lstInvalidItemNo carrying the item
                        // name and batch, so that list holds notes as well as rejections.
                        if (hasColumnHeader)
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 2, errmsg));
                        }
                        else
                        {
                            lstInvalidItemNo.Add(new InvalidItemDTO(itemNo, lstItemNoToBeImported.IndexOf(itemNo) + 1, errmsg));
                        }
                    }

                } //end of for lines with the same item_no
            }//遍历列明细数据

            //最后再添加价格
            CompletePriceInfo(lstItems, stockNo, dicQueryParams, currentOperId, currentBranchNo);

            // Prices were completed above for the whole list once all lines existed, using stockNo
            // with any checkNo suffix. The blank-batch count is then appended to any text from
            // GetInValidQueryableItems, joined by a full stop, or used alone when there was none.
            if (cnt > 0)
            {
                strBuild.AppendFormat("{0}个商品批次为空。", cnt);

                if (string.IsNullOrWhiteSpace(strInvalidInfo))
                {
                    invailditems = strBuild.ToString();
                }
                else
                {
                    invailditems = string.Format("{0}。{1}", invailditems, strBuild.ToString());
                }
            }
            

            string NginxFilePath = "ExportFiles";
            // The error workbook is written whenever lstInvalidItemNo has any entry, which
            // includes the notes for accepted lines. Its name carries the current time to the
            // second.
            if (lstInvalidItemNo.Count() > 0)
            {
               
                //需要做一个错误商品的列表
                string errFilename = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var msefilePath = serverMapPath;
                // The file is saved under serverMapPath with a backslash separator. txtFilePath
                // returns the relative "ExportFiles/" path with a forward slash for the caller.
                var serverPath = msefilePath + "\\" + errFilename;

                txtFilePath = NginxFilePath + "/" + errFilename;

                ExcelHelper.GenerateExcel<InvalidItemDTO>(lstInvalidItemNo, serverPath);
            }
            // lstItems holds only accepted lines. Rejections and notes reach the caller through
            // the out parameters.
            return lstItems;
        }
    }
}
