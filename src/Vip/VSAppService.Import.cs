/*
 * Reads an uploaded Excel or text file into a DataTable and checks its item codes against the
 * items available for a stock and operator. GetImportColumns only lists the file's column names,
 * so a caller can build column maps. GetImportData takes those maps and finds the column mapped to
 * item_no. It queries matching items, with or without places, adds filters from the query
 * parameters and loads the result into memory once. Stopped or eliminated items are summarized in
 * a message, and codes with no match or a rejected combine_sta are written to an Excel file whose
 * relative path comes back through an out parameter.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    #region using

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure;
    using EVMETOR.ESHOP5.PublicComponent;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Data.Entity;
    using System.Drawing.Imaging;
    using System.Net.Http;
    using Newtonsoft.Json;

    #endregion

    public partial class VSAppService
    {

        /// <summary>
        /// 获取要导入的表格字段
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<string> GetImportColumns(string filePath, String fileExtension, bool hasColumnHeader)
        {
            // A missing file gives an empty list rather than an exception. A file that exists but
            // has an unsupported extension leaves dt null and ends in the ArgumentException below.
            List<string> ret = new List<string>();
            if (!File.Exists(filePath))
                return ret;
            DataTable dt = null;
            // The extension is compared exactly as passed, with no lowercasing, so ".XLS" matches
            // neither branch here. GetImportData lowercases its own extension.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }
            // Only the headers are read here, and the row data is discarded.
            foreach (DataColumn column in dt.Columns)
            {
                ret.Add(column.ColumnName);
            }
            return ret;
        }

        /// <summary>
        /// 获取要导入的数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader"></param>
        /// <param name="columnMaps"></param>
        /// <param name="stockNo"></param>
        /// <param name="lstInvalidItemNo"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public virtual List<VSDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // The out parameters are set first, so every early return leaves them non-null.
            List<VSDetailDTO> ret = new List<VSDetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            if (!File.Exists(filePath))
                return ret;
            var errorRowsIndex = new List<int>();
            DataTable dt = null;
            string fileExtension = System.IO.Path.GetExtension(filePath);
            // Lowercasing lets ".XLSX" or ".TXT" match the branches below.
            fileExtension = fileExtension.ToLower();
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Without a map whose dest is "item_no" there is nothing to key on, so the method
            // returns before any item query.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");

            if (mapItemNo == null)
                return ret;

            // This source column name is used both to read the codes and to match file rows later.
            // Field<string> throws if the column holds non-string values.
            var sourceItemNoCol = mapItemNo.source;

            //获取导入文件的itemNo列
            var lstItemNos = dt.AsEnumerable().Select(r => r.Field<string>(sourceItemNoCol)).ToList();

            //AA-停售商品不可盘点,BB-淘汰商品不可盘点,AA,BB-停售和淘汰商品不可盘点,""-停售和淘汰商品可盘点
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";

            // An empty requirePlace selects the plain item query, and any non-empty value switches
            // to the query with places.
            string requirePlace =""; //不设置库位
            if (dicQueryParams.ContainsKey("requirePlace"))
                requirePlace =Convert.ToString(dicQueryParams["requirePlace"]);

            IQueryable<InnerItemInfo> items;
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = this.GetInQueryableItems(stockNo, currentOperId, lstItemNos);
            }
            else
            {
                items = this.GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstItemNos);
            }
            string strInValiedItems=string.Empty;
            // This runs before the CreateBaseWhereExpr filters are added, so stopped or eliminated
            // items are reported even if those filters would later drop them.
            GetInValidQueryableItems(items,ref strInValiedItems);
            if (!string.IsNullOrWhiteSpace(strInValiedItems))
            {
                invailditems = strInValiedItems;
            }
            

            //品牌、系列、年份、品类、属性、材质、材料属性、产地、皮质、
            //分组、经理控货标志、店长控货标志、店员控货标志、基本价、物料类型、物料性质、是否预设标志
            //库位、供应商、型体
            List<Expression<Func<InnerItemInfo, bool>>> exprs = this.CreateBaseWhereExpr(dicQueryParams);
            // Each expression is applied with its own Where, so the conditions combine as AND.
            if (exprs != null && exprs.Count>0)
            {
                foreach (var expr in exprs)
                {
                    items = items.Where(expr);                     
                }
                
            }

            var stockItemNoTypeDesc = string.Empty;
            if(!string.IsNullOrEmpty(filterItemNoType)){
                stockItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
            }
                       

            // Executes the query once, and every per-code lookup below runs in memory against this
            // list.
            var it = items.ToList();

           

            //导入中的商品代码去重 
            lstItemNos = lstItemNos.Distinct().ToList();

            // index is the 1-based position of a code in the de-duplicated list, not its row
            // number in the file. For example, codes A, A, B reduce to A, B, and B gets index 2.
            var index = 0;
            foreach (var itemNo in lstItemNos)
            {
                Func<DataRow, bool> whereExpr = null;            

                index++;

                // A null result marks the code as unknown. The code and its index are added
                // together so both lists stay paired for the export.
                var firstOrDefault = GetFirstItem(itemNo, it);
                if (firstOrDefault == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    errorRowsIndex.Add(index);
                }
                else
                {
                    
                    // Codes filtered out by combine_sta also count as invalid, and continue skips
                    // the row lookup for them.
                    if(!string.IsNullOrEmpty(filterItemNoType))
                    {
                        // String.Contains does a substring test, so a filter of "AA,BB" rejects
                        // items whose combine_sta is "AA" or "BB". An empty or null combine_sta
                        // is not rejected here.
                        if(!string.IsNullOrEmpty(firstOrDefault.combine_sta) && filterItemNoType.Contains(firstOrDefault.combine_sta))
                        {
                            lstInvalidItemNo.Add(itemNo);
                            errorRowsIndex.Add(index);
                            continue;
                        }
                    }

                    // whereExpr is reset on each iteration, so the lambda always captures the
                    // current itemNo. Every file row carrying that code is matched, including
                    // duplicates.
                    if (whereExpr == null)
                        whereExpr = r => r.Field<string>(sourceItemNoCol) == itemNo;
                    var rows = dt.AsEnumerable().Where(whereExpr);
                    if (rows == null)
                    {
                        continue;
                    }
                    rows.ToList().ForEach(r => {


                        // A cell that is not numeric, or a null cell, yields 0.
                        double num;
                        double.TryParse(r.Field<string>(mapItemNo.source), out num);

                       
                    });
                }
            }
            #region lstInvalidItemNo -》导出
            // A file is written only when at least one code was rejected, and otherwise
            // txtFilePath stays empty.
            if (lstInvalidItemNo.Count() > 0)
            {
                //生成文件到服务器，再返回一个文件名到前台下载。
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls"; ;

                //错误行数据:errorRowsIndex
                //错误列名:lstInvalidItemNo

                string dirPath = serverMapPath;
                // The file goes under serverMapPath, while the caller receives an
                // ExportFiles-relative path for download. The timestamp in the name is accurate to
                // the second.
                string filePathTxt = dirPath + "\\" + fileName;

                txtFilePath = "ExportFiles/" + fileName;

                // The two lists are passed in parallel, so the nth code belongs with the nth
                // index.
                ExcelHelper.GenerateExcel(lstInvalidItemNo, errorRowsIndex, filePathTxt);
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// 获取库区条件
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="storeNo"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            IQueryable<InnerItemInfo> items;
            {
                // A null or empty lstItemNo leaves the full item set unfiltered.
                items = GetAllQueryableItems(stockNo, curOperId);

                if (lstItemNo != null && lstItemNo.Count > 0)
                {

                    // A file code matches if it equals any of five code fields, so a barcode or
                    // supplier code in the file still finds the item. One item can be matched by
                    // several different file codes.
                    items = items.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno) || lstItemNo.Contains(i.item_supcust) ||
                        lstItemNo.Contains(i.item_rem) || lstItemNo.Contains(i.item_barcode));
                }
            }

            return items;
        }

        protected IQueryable<InnerItemInfo> GetInQueryableItemsWithPlaces(string stockNo, string curOperId, List<string> lstItemNo)
        {
            IQueryable<InnerItemInfo> items;
            {
                // Matching works the same as in GetInQueryableItems, but the base query comes from
                // GetAllQueryableItemsWithPlaces.
                items = GetAllQueryableItemsWithPlaces(stockNo, curOperId);

                if (lstItemNo != null && lstItemNo.Count > 0)
                {

                    items = items.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno) || lstItemNo.Contains(i.item_supcust) ||
                        lstItemNo.Contains(i.item_rem) || lstItemNo.Contains(i.item_barcode));
                }
            }

            return items;
        }

        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {

            var itemsValid = items;

            // msg is cleared even though it is a ref parameter, so the caller's earlier value is
            // lost. The method always returns true, and its real result is msg.
            msg = string.Empty;
            //取得找到的停售或淘汰的货品
            List<InnerItemInfo> foundItems = itemsValid
                .Where(t => (t.sale_flag == "1") || (t.sale_flag == "2")).ToList();

            // Suppose A and B have sale_flag "1" and C has "2". The message becomes
            // "<br>已停售：A,B。<br>已淘汰：C。", and any other sale_flag value never reaches this list.
            if (foundItems.Count > 0)
            {
                string msgStop = string.Empty;
                string msgEliminate = string.Empty;

                foreach (InnerItemInfo foundItem in foundItems)
                {
                    if (foundItem.sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(msgStop))
                        {
                            msgStop = "<br>已停售：";
                        }
                        msgStop = msgStop + String.Format("{0},", foundItem.item_no);
                    }
                    else if (foundItem.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msgEliminate))
                        {
                            msgEliminate = "<br>已淘汰：";
                        }
                        msgEliminate = msgEliminate + String.Format("{0},", foundItem.item_no);

                    }
                }

                if (!string.IsNullOrWhiteSpace(msgStop))
                {
                    // Drops the trailing comma left by the last appended code.
                    msgStop = msgStop.Substring(0, msgStop.Length - 1);

                    msg += msgStop + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgEliminate))
                {
                    msgEliminate = msgEliminate.Substring(0, msgEliminate.Length - 1);


                    msg += msgEliminate + "。";
                }

            }

            return true;
        }




    }
}
