using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Importing the lines of a business sheet from an Excel or text file, and exporting them.
    /// Codes of the file that name no usable item are written to an Excel file beside the
    /// upload (serverMapPath), which the client downloads from the export folder.
    /// </summary>
    public abstract partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
    {
        #region 导入

        /// <summary>
        /// 导入明细: the rows of the file (filePath; .xls, .xlsx or .txt, a header row when
        /// hasColumnHeader) become lines: the column mapped to item_no names the item (by code,
        /// own code, article number, remark or barcode, among the valid items of the branch
        /// stockNo, with CreateImportDataWhereExpr; by place when requirePlace is set), the other
        /// mapped columns fill the line (RefreshImportDetailDTO), rows of the same item add up.
        /// Lines are priced for the branch. invailditems lists the stopped and retired items;
        /// lstInvalidItemNo the codes that gave no line, which also go to an Excel file in
        /// serverMapPath whose path under the export folder is txtFilePath. A missing file gives
        /// no lines; an empty one is refused.
        /// </summary>
        public virtual List<TDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo,
            out string invailditems, string serverMapPath, out string txtFilePath)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            string filterItemNoType = QueryValue(dicQueryParams, "filterItemNoType");
            bool byPlace = !string.IsNullOrEmpty(QueryValue(dicQueryParams, "requirePlace"));
            string invalidMsg = string.Empty;
            List<TDetailDTO> lines = ImportLines(filePath, hasColumnHeader, columnMaps, serverMapPath, codes =>
            {
                IQueryable<InnerItemInfo> query = byPlace
                    ? GetInQueryableItemsWithPlaces(stockNo, currentOperId, codes)
                    : GetInQueryableItems(stockNo, currentOperId, codes);
                GetInValidQueryableItems(query, ref invalidMsg);
                query = ApplyWheres(GetValidQueryableItems(query), CreateImportDataWhereExpr(dicQueryParams));
                List<InnerItemInfo> items = query.ToList();
                return code =>
                {
                    InnerItemInfo item = GetFirstItem(code, items);
                    if (item == null || (!string.IsNullOrEmpty(filterItemNoType) && item.combine_sta != null && filterItemNoType.Contains(item.combine_sta)))
                        return null;
                    return Convert2TDetailDTO(item);
                };
            }, out lstInvalidItemNo, out txtFilePath);
            invailditems = invalidMsg;
            CompletePriceInfo(lines.Where(l => !l.price.HasValue).ToList(), stockNo, dicQueryParams, currentOperId, currentBranchNo);
            lines.ForEach(RefreshImportDetailDTO);
            return lines;
        }

        /// <summary>
        /// The import run shared by the sheets: reads the file, asks lookup once for all the
        /// codes of the item_no column (it answers a line for a code, or null), fills each line
        /// from its rows (rows naming the same item, by any of its codes, add up their quantity)
        /// and writes the invalid codes.
        /// </summary>
        protected List<TDetailDTO> ImportLines(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string serverMapPath,
            Func<List<string>, Func<string, TDetailDTO>> lookup, out List<string> lstInvalidItemNo, out string txtFilePath)
        {
            lstInvalidItemNo = new List<string>();
            txtFilePath = string.Empty;
            var lines = new List<TDetailDTO>();
            if (string.IsNullOrEmpty(filePath) || !File.Exists(FileOper.LocalPath(filePath)))
                return lines;
            DataTable table = ReadImportFile(filePath, hasColumnHeader);
            if (table == null || table.Rows.Count == 0 || table.Columns.Count == 0)
                throw new ArgumentException("导入文件没有任何数据！");
            columnMaps = columnMaps ?? new List<ImportColumnMap>();
            ImportColumnMap itemNoMap = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            string itemNoColumn = itemNoMap != null && table.Columns.Contains(itemNoMap.source ?? string.Empty)
                ? itemNoMap.source
                : table.Columns[0].ColumnName;

            List<string> codes = table.AsEnumerable().Select(r => SIConverter.TryStr(r[itemNoColumn]).Trim())
                .Where(c => c.Length > 0).Distinct().ToList();
            Func<string, TDetailDTO> find = lookup(codes);
            var invalidRows = new List<int>();
            var byCode = new Dictionary<string, TDetailDTO>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                string code = SIConverter.TryStr(row[itemNoColumn]).Trim();
                if (code.Length == 0)
                    continue;
                TDetailDTO line;
                if (byCode.TryGetValue(code, out line))
                {
                    decimal? qty = line.real_qty;
                    line.real_qty = null;
                    RefreshImportDetailDTO(line, columnMaps, row);
                    line.real_qty = (qty ?? 0) + (line.real_qty ?? 0);
                    continue;
                }
                line = find(code);
                if (line == null)
                {
                    lstInvalidItemNo.Add(code);
                    invalidRows.Add(i + (hasColumnHeader ? 2 : 1));
                    continue;
                }
                TDetailDTO sameItem = lines.FirstOrDefault(l => l.item_no == line.item_no);
                if (sameItem != null)
                {
                    decimal? qty = sameItem.real_qty;
                    sameItem.real_qty = null;
                    RefreshImportDetailDTO(sameItem, columnMaps, row);
                    sameItem.real_qty = (qty ?? 0) + (sameItem.real_qty ?? 0);
                    byCode[code] = sameItem;
                    continue;
                }
                RefreshImportDetailDTO(line, columnMaps, row);
                byCode[code] = line;
                lines.Add(line);
            }
            if (lstInvalidItemNo.Count > 0 && !string.IsNullOrEmpty(serverMapPath))
            {
                string fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                Directory.CreateDirectory(FileOper.LocalPath(serverMapPath));
                ExcelHelper.GenerateExcel(lstInvalidItemNo, invalidRows, Path.Combine(FileOper.LocalPath(serverMapPath), fileName));
                txtFilePath = _exportDirName + "/" + fileName;
            }
            return lines;
        }

        /// <summary>
        /// 导入商品编码: a file whose first column holds item codes and whose second, when there is
        /// one, holds quantities (rows of the same code add up); a first row reading "item_no" is
        /// a header (hasHeadCol). Otherwise as GetImportData.
        /// </summary>
        public virtual List<TDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol, out string invailditems)
        {
            hasHeadCol = false;
            total = 0;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(FileOper.LocalPath(filePath)))
            {
                DataTable table = ReadImportFile(filePath, false);
                total = table == null ? 0 : table.Rows.Count;
                hasHeadCol = total > 0 && string.Equals(SIConverter.TryStr(table.Rows[0][0]).Trim(), "item_no", StringComparison.OrdinalIgnoreCase);
                if (hasHeadCol)
                    total--;
            }
            var maps = new List<ImportColumnMap>
            {
                new ImportColumnMap { source = hasHeadCol ? "item_no" : "C0", dest = "item_no" },
                new ImportColumnMap { source = hasHeadCol ? "real_qty" : "C1", dest = "real_qty" }
            };
            if (hasHeadCol && !string.IsNullOrEmpty(filePath))
            {
                DataTable header = ReadImportFile(filePath, true);
                maps[1].source = header.Columns.Count > 1 ? header.Columns[1].ColumnName : "real_qty";
            }
            List<string> invalid;
            return GetImportData(filePath, hasHeadCol, maps, stockNo, dicQueryParams, currentOperId, currentBranchNo,
                out invalid, out invailditems, serverMapPath, out txtFilePath);
        }

        /// <summary>The rows of an .xls/.xlsx (first sheet) or .txt file; null for another kind.</summary>
        protected static DataTable ReadImportFile(string filePath, bool hasColumnHeader)
        {
            string extension = (Path.GetExtension(filePath) ?? string.Empty).ToLowerInvariant();
            if (extension == ".xls" || extension == ".xlsx")
                return ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            if (extension == ".txt")
                return TxtHelper.GetDatatable(filePath, hasColumnHeader);
            return null;
        }

        #endregion

        #region 导出

        /// <summary>The export folder of the site (ExportFiles), made when it is missing.</summary>
        public virtual string GenerateExportDir()
        {
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(exportDir))
                Directory.CreateDirectory(exportDir);
            return exportDir;
        }

        /// <summary>明细导出文件名: "&lt;sheet no&gt;_ItemDetails_yyyy-MM-dd_HHmmss.xls".</summary>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            return ExportFileName(sheetNo, "ItemDetails");
        }

        /// <summary>商品编码导出文件名: "&lt;sheet no&gt;_ItemNo_yyyy-MM-dd_HHmmss.xls".</summary>
        public virtual string GenerateItemNoExportFileName(string sheetNo)
        {
            return ExportFileName(sheetNo, "ItemNo");
        }

        private static string ExportFileName(string sheetNo, string kind)
        {
            string name = string.IsNullOrWhiteSpace(sheetNo) ? string.Empty : sheetNo.Trim() + "_";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name + kind + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
        }

        /// <summary>
        /// 明细导出: the lines of the sheet (item_no, item_name, unit_no, real_qty, price, sub_amt,
        /// memo) merged into dt. False with the reason in error when the sheet number is blank
        /// or the sheet has no lines.
        /// </summary>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            List<TDetailDTO> lines = ExportedLines(sheetNo, ref error);
            if (lines == null)
                return false;
            dt.Merge(lines.Select(l => new ExportedDetailLine
            {
                item_no = l.item_no,
                item_name = l.item_name,
                unit_no = l.unit_no,
                real_qty = l.real_qty,
                price = l.price,
                sub_amt = l.sub_amt,
                memo = l.memo
            }).ToDataTable());
            return true;
        }

        /// <summary>
        /// 商品编码导出: item_no and real_qty of each line, the layout GetImportNo reads back.
        /// False with the reason in error when the sheet number is blank or the sheet has no lines.
        /// </summary>
        public virtual bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            List<TDetailDTO> lines = ExportedLines(sheetNo, ref error);
            if (lines == null)
                return false;
            dt.Merge(lines.Select(l => new ExportItemNoDTO { item_no = l.item_no, real_qty = l.real_qty }).ToDataTable());
            return true;
        }

        private List<TDetailDTO> ExportedLines(string sheetNo, ref string error)
        {
            if (string.IsNullOrWhiteSpace(sheetNo))
            {
                error = "导出单据编号获取失败！";
                return null;
            }
            List<TDetailDTO> lines = GetDetailDTOBySheetNo(sheetNo.Trim());
            if (lines == null || lines.Count == 0)
            {
                error = "没有查询到任何数据！";
                return null;
            }
            FillItemDescriptions(lines);
            return lines;
        }

        private sealed class ExportedDetailLine
        {
            public string item_no { get; set; }
            public string item_name { get; set; }
            public string unit_no { get; set; }
            public decimal? real_qty { get; set; }
            public decimal? price { get; set; }
            public decimal? sub_amt { get; set; }
            public string memo { get; set; }
        }

        #endregion
    }
}
