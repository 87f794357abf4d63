/*
 * Builds purchase-detail DTOs from an uploaded Excel or text file whose columns are mapped to
 * detail fields, keeping only the item numbers the item queries accept. The file is read into a
 * DataTable and every item number from the mapped column drives one item query, which is narrowed
 * and run once. The optional barcode and stock lookups are also fetched up front, so the per-item
 * loop works only on in-memory lists. Rows sharing an item number, or an item number and barcode
 * for type "P", merge into one DTO. Rejected item numbers are returned and also written to a
 * timestamped Excel file.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {
        #region 数据处理

        public override List<APDetailDTO> GetImportData(
            string    filePath,
            bool      hasColumnHeader,
            List<ImportColumnMap>         columnMaps,
            string                        stockNo,
            Dictionary<string, object>    dicQueryParams,
            string                        currentOperId,
            string                        currentBranchNo,
            out List<string>              lstInvalidItemNo,
            out string                    invailditems,
            string serverMapPath, out string txtFilePath)
        {
            List<int> intSuccessRow = new List<int>();
            var ret = new List<APDetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file yields an empty list without error; the out values are already set to
            // empty above.
            if (!File.Exists(filePath)) return ret;
            DataTable dt = null;
            // The extension is lowercased, so ".XLSX" is accepted; any other extension leaves dt
            // null and reaches the exception below.
            string oldFilePath = Path.GetExtension(filePath);
            oldFilePath = oldFilePath.ToLower();
            if (oldFilePath == ".xls" || oldFilePath == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (oldFilePath == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

             
            // Without a mapping whose dest is "item_no" nothing can be matched, so an empty list
            // is returned rather than an error.
            if (mapItemNo == null)
            {
                return ret;
            }

            var itemNoSourceCol = mapItemNo.source;
            // This keeps file order and duplicates; duplicates are removed only after the queries
            // have used the full list.
            List<string> lstItemNo = dt.AsEnumerable().Select(m => m[itemNoSourceCol].ToString()).ToList();
            // Missing keys become empty strings, which switch off type filtering and place
            // handling below.
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            ImportChooseFlag importChooseFlag = ImportChooseFlag.None;
            IQueryable<InnerItemInfo> qiti;
            if (this.ImportChoose)
            {
                // An absent "primaryKey" becomes 0; a present value that is not numeric makes
                // Convert.ToInt32 throw.
                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");

                var hasPlace = !string.IsNullOrEmpty(requirePlace);
                importChooseFlag = this.GetImportChooseFlag(primaryKey);
                qiti = GetInQueryableItemsByPlaces(stockNo, currentOperId, hasPlace, importChooseFlag, lstItemNo);
            }
            else
            {
                if (string.IsNullOrEmpty(requirePlace))
                {
                    qiti = GetInQueryableItems(stockNo, currentOperId, lstItemNo);
                }
                else
                {
                    qiti = GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstItemNo);
                }

            }



            string sInvalidItems = string.Empty;
            // The rejected items are reported through sInvalidItems before the query is narrowed
            // to the valid ones.
            GetInValidQueryableItems(qiti, ref sInvalidItems);

            if (!string.IsNullOrWhiteSpace(sInvalidItems))
            {
                invailditems = sInvalidItems;
            }
            qiti = GetValidQueryableItems(qiti);

            //其他where条件从dicQueryParams里取
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> exprWhere = CreateImportDataWhereExpr(dicQueryParams);
            // Each expression adds another Where, so all of them must hold for an item to remain.
            if (exprWhere != null && exprWhere.Count > 0)
            {
                foreach (var item in exprWhere)
                {
                    qiti = qiti.Where(item);
                }
            }
            string desc = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType)) desc = this.GetItemNoTypeDesc(filterItemNoType);
            var app = new DYAppService();
            var lstStock = new List<KTStockModel>();
            //如果需要取库存则从库存表搜索出指定商品的库存
            if (app.CurStockDisplay || app.TargetStockDisplay)
            {
                // Stock is read only when one of the display flags is on; otherwise lstStock stays
                // empty and the stock fields are not set below.
                lstStock = app.QueryStock(currentBranchNo, stockNo, lstItemNo);
            }


            // The query runs here, once, and every later lookup uses this list.
            List<InnerItemInfo> lstInnerItem = qiti.ToList();
            List<t_bd_item_barcode> lstItemBarcode = new List<t_bd_item_barcode>();
            if (ImportChoose)
            {
                // Barcodes are loaded only for the item-property choose flags; for any other flag
                // lstItemBarcode stays empty for GetFirstItem.
                if (
                        importChooseFlag == ImportChooseFlag.ItemProp
                        || importChooseFlag == ImportChooseFlag.ItemPropBatchSeries
                        || importChooseFlag == ImportChooseFlag.ItemPropBatch
                        || importChooseFlag == ImportChooseFlag.ItemPropSeries
                      )
                {
                    if (lstInnerItem != null && lstInnerItem.Count > 0)
                    {
                        var sbItemNo = new StringBuilder();
                        for (int j = 0; j < lstInnerItem.Count; j++)
                        {
                            // Single quotes are doubled because the value is placed inside a SQL
                            // literal; items A1 and B'2 give "'A1', 'B''2' ".
                            string sItemNo = (lstInnerItem[j].item_no ?? string.Empty).Replace("'", "''");
                            if (j == 0)
                            {
                                sbItemNo.Append(string.Format("'{0}'", sItemNo));
                            }
                            else
                            {
                                sbItemNo.Append(string.Format(", '{0}' ", sItemNo));
                            }
                        }
                        //获取条码
                        var sqlparams = string.Format(@" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", sbItemNo.ToString());
                        List<System.Data.SqlClient.SqlParameter> listSqlBarcode = new List<System.Data.SqlClient.SqlParameter>();

                        // The item numbers are part of the SQL text, so the parameter array passed
                        // here is empty.
                        lstItemBarcode = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(sqlparams, listSqlBarcode.ToArray());
                    }
                }
            }

            //去掉重复商品编号
            lstItemNo = lstItemNo.Distinct().ToList();
            var big = new List<APDetailDTO>();
            //遍历商品编号
            int currentRowNum = 0;
            foreach (var itemNo in lstItemNo)
            {
                currentRowNum = currentRowNum + 1;
                // A null result means the item number is not among the queried items or barcodes,
                // so it is listed as invalid.
                var multiItemInfo = GetFirstItem(itemNo, lstInnerItem, lstItemBarcode);
                if (multiItemInfo == null)
                {

                    lstInvalidItemNo.Add(itemNo);
                    intSuccessRow.Add(currentRowNum);

                    continue;
                }
                else if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(multiItemInfo.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    intSuccessRow.Add(currentRowNum);

                    continue;
                }

                string item_barcode = string.Empty;
                APDetailDTO detDTO = null;
                Predicate<APDetailDTO> perd = e => e.item_no == itemNo;
                // A file cell matches only when its value equals itemNo
                // exactly.
                Func<DataRow, bool> fuc = m => m[itemNoSourceCol].ToString() == itemNo;
                EnumerableRowCollection<DataRow> rows = dt.AsEnumerable().Where(fuc);
                if (rows == null || rows.Count() <= 0) continue;
                // The converted item is the template copied for each new key, so the stock_type
                // branch below gives the same result for every row of this item.
                APDetailDTO currdto = this.Convert2TDetailDTO(multiItemInfo);
                foreach (DataRow row in rows)
                {
                    // For type "P" the key includes the barcode read from the mapped column;
                    // otherwise item_barcode stays empty and all rows of the item share one DTO.
                    if (currdto.stock_type == "P")
                    {

                        if (mapItemBarcode != null) item_barcode = SIConverter.TryStr(row[mapItemBarcode.source]).Trim();
                        else item_barcode = "";
                        perd = e => e.item_no == itemNo && e.item_barcode == item_barcode;
                    }
                    else
                    {
                        perd = e => e.item_no == itemNo && e.item_barcode == item_barcode;
                    }
                     
                    // An existing DTO with the same key is reused, so every later matching row
                    // updates the same entry.
                    if (big.Exists(perd))
                    {
                        detDTO = big.Find(perd);
                    }
                    else
                    {
                        detDTO = new APDetailDTO();
                        // A fresh copy is made so each key has its own DTO instead of sharing
                        // currdto.
                        detDTO = Mapper<APDetailDTO, APDetailDTO>(currdto, detDTO);
                    }


                    //-----获取该商品的库存，加到数据传输对象的my_stock上
                    if (app.CurStockDisplay || app.TargetStockDisplay)
                    {
                        if (detDTO.stock_type == "P")
                        {
                            // FirstOrDefault leaves the type's default value when no stock row
                            // matches.
                            detDTO.my_stock = lstStock.Where(c => c.item_no == itemNo
                                            && c.item_barcode == item_barcode
                                            ).Select(c => c.stock_qty).FirstOrDefault();
                        }
                        else
                        {
                            detDTO.my_stock = lstStock.Where(c => c.item_no == itemNo
                                            && c.stock_type == detDTO.stock_type
                                            ).Select(c => c.stock_qty).FirstOrDefault();

                            // The other-branch quantity is taken only for types other than "P",
                            // from the first stock row of the item.
                            detDTO.other_stock = lstStock.Where(c => c.item_no == itemNo).Select(c => c.other_stock_qty).FirstOrDefault();
                        }

                    }

                    RefreshImportDetailDTO(detDTO, columnMaps, row);
                    // The DTO is added only the first time, after its fields have been filled from
                    // the row.
                    if (!big.Exists(perd))
                    {
                        big.Add(detDTO);
                    }
                }

            }
            // num is set from the final qty of each merged DTO before it is returned.
            big.ForEach(m => { m.num = m.qty; ret.Add(m); });
            if (lstInvalidItemNo.Count() > 0)
            {
                // The name carries a timestamp down to the second, so two exports within one
                // second produce the same name.
                string _fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var exportFileDir = serverMapPath;
                string excelPath = exportFileDir + "\\" + _fileName;
                // The returned path joins _exportDirName with the file name using "/", while the
                // file itself is written under serverMapPath.
                txtFilePath = _exportDirName + "/" + _fileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, intSuccessRow, excelPath);
            }
            return ret;
        }


        #endregion
    }
}
