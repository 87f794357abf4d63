/*
 * Reads an import file into detail rows or lists its column names. GetImportNo maps the file's
 * first two columns to item number and quantity, passes the work to GetImportData, and reports how
 * many rows there were in all. GetImportColumns loads an Excel or text file into a DataTable and
 * returns its column names.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品盈亏
    /// </summary>
    public partial class YPAppService
    {
        public virtual List<YPDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath,out bool hasHeadCol,out string invailditems)
        {
            List<string> ivalidItem = new List<string>();

            hasHeadCol = false;
            List<ImportColumnMap> excelmap = new List<ImportColumnMap>();
            // Columns are picked by position (C0, C1), and hasHeadCol is passed as false.
            excelmap.Add(new ImportColumnMap { dest = "item_no", source = "C0" });
            excelmap.Add(new ImportColumnMap { dest = "c_qty", source = "C1" });
            List<YPDetailDTO> details = GetImportData(filePath, hasHeadCol, excelmap, stockNo, dicQueryParams, currentOperId, currentBranchNo, out ivalidItem, out invailditems, serverMapPath, out txtFilePath);
            // The total counts both returned rows and rejected ones: 8 details plus 2 entries in
            // ivalidItem give 10.
            total = details.Count + ivalidItem.Count;
            return details;

        }

        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            List<string> temp = new List<string>();
            // A missing file gives an empty list instead of an exception.
            if (!System.IO.File.Exists(filePath)) return temp;
            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            // Any other extension leaves dt null and ends up here, as does a file with no rows.
            // The match is case-sensitive, so ".XLS" is not accepted.
            if (dt == null || dt.Rows.Count <= 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            foreach (DataColumn dc in dt.Columns)
            {
                temp.Add(dc.ColumnName);
            }
            return temp;
        }
    }
    
}
