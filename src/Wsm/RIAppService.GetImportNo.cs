/*
 * Imports item numbers from an uploaded Excel or text file and turns them into adjustment-sheet
 * detail rows. It also offers a paged lookup of sheet numbers and a fixed SQL filter for scanned
 * order details. GetImportNo reads the file into a DataTable and takes the distinct first-column
 * values. It queries the matching items for the stock, using the place-aware query when
 * requirePlace is set, and narrows them with the filters built from dicQueryParams. It then builds
 * one DTO per accepted item, with a summed quantity and, when batch dates are on, barcode dates.
 * Rejected numbers are written to an Excel file whose relative path comes back in txtFilePath.
 * QuerySheetNoList adds fixed conditions to the caller's expressions before paging.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Linq;
using System;
using System.Linq.Expressions;
using System.IO;
using System.Data;
using System.Text;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 仓库调整单应用服务实现
    /// </summary>
    public partial class RIAppService
    {
        /// <summary>
        /// 导入款号
        /// </summary>
        /// <param name="filePath">文件上传后服务器端路径</param>
        /// <param name="fileExtension">文件后缀名</param>
        /// <param name="stockNo">指定仓库</param>
        /// <param name="dicQueryParams">请求过滤参数</param>
        /// <returns></returns>
        public override List<RIDetailDTO> GetImportNo(
           string filePath,
           string fileExtension,
           string stockNo,
           Dictionary<string, object> dicQueryParams,
           string currentOperId, string currentBranchNo,
           out int total,
           out string txtFilePath,
           string serverMapPath,
           out bool hasHeadCol,
           out string invailditems)
        {
            // Every out parameter is assigned here, before the early return below, because C#
            // requires it; a missing file therefore yields an empty list with total 0.
            var detailDTOLst = new List<RIDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            invailditems = string.Empty;
            hasHeadCol = false;
            var invalidItemNos = new List<String>();
            var invalidRowNo = new List<int>();
            if (!File.Exists(filePath)) return detailDTOLst;
            DataTable table = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                // Reading is done without a header row, so a header line arrives as an ordinary
                // data row and is recognised later by its "item_no" value.
                table = ExcelHelper.GetDataTable(filePath, false/*无标题*/, null, false);
            }
            else if (fileExtension == ".txt")
            {
                table = TxtHelper.GetDatatable(filePath, false);
            }

            // Any extension other than .xls, .xlsx or .txt leaves table null and ends up in this
            // exception.
            if (table == null || table.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            var cols = table.Columns.Count;
            if (cols < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            // total counts raw file rows, including duplicates and any header row, not the number
            // of DTOs returned.
            total = table.Rows.Count;
            // Distinct first-column values: rows A, A, B give [A, B]. So rowNo below counts
            // positions in this list, not lines in the file.
            var lstItemNo = table.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).Distinct().ToList();
            // A missing key yields an empty string, which disables the corresponding filter.
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? (dynamic)dicQueryParams["filterItemNoType"] : "";
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? (dynamic)dicQueryParams["requirePlace"] : "";
            IQueryable<InnerItemInfo> queryItems;
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryItems = GetInQueryableItems(stockNo, currentOperId, lstItemNo);
            }
            else
            {
                queryItems = GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstItemNo);
            }
            var errorMsg = string.Empty;
            // Invalid items are reported through errorMsg into invailditems, then the query is
            // narrowed to the valid ones.
            GetInValidQueryableItems(queryItems, ref errorMsg);
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                invailditems = errorMsg;
            }
            queryItems = GetValidQueryableItems(queryItems);
            var whereLst = this.CreateImportDataWhereExpr(dicQueryParams);
            if (whereLst != null && whereLst.Count > 0)
            {
                // Each expression is chained with Where, so all of them must hold.
                foreach (var where in whereLst)
                {
                    queryItems = queryItems.Where(where);
                }
            }
            // The query runs once here; all lookups in the loop below are in memory.
            var items = queryItems.ToList(); //获取已经选择的有效款号
            var rowNo = 0;
            // The system setting item_batch_date must equal "1" to fill barcode dates on the
            // details.
            var isBarcodeValidDate = base.sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true);
            var isOpenValidDate = isBarcodeValidDate == "1";
            //获取所有的货号
            var barcodeStocks = this.Repository.t_im_barcode_stock.Where(
                t => t.branch_no.Substring(0, 4) == currentBranchNo && lstItemNo.Contains(t.item_no)).ToList();

            foreach (var itemNo in lstItemNo)
            {
                DistinctInnerItemInfo item;
                rowNo++;

                item = GetFirstItem(itemNo, items);
                if (item == null)
                {
                    // The literal "item_no" is taken as a header cell: it sets hasHeadCol instead
                    // of being reported as invalid.
                    if (itemNo != "item_no")
                    {
                        invalidItemNos.Add(itemNo);
                        invalidRowNo.Add(rowNo);
                    }
                    else
                    {
                        hasHeadCol = true;
                    }
                }
                else
                {
                    // An item whose combine_sta occurs in filterItemNoType is rejected. For
                    // example, a filter of "12" rejects combine_sta "1".
                    if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                    {
                        invalidItemNos.Add(itemNo);
                        invalidRowNo.Add(rowNo);
                        continue;
                    }
                    decimal itemQty = 0;
                    // A quantity is read only when the file has exactly two columns; with one or
                    // three or more it stays 0. Quantities of repeated rows are added: A 3 and A 2
                    // give 5.
                    if (cols == 2)
                    {
                        itemQty = table.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == itemNo).Sum(r => SIConverter.TryDec(r[1]));
                    }

                    var detailDTO = Convert2TDetailDTO(item);
                    //如果数量为负，则为0
                    detailDTO.real_qty = itemQty < 0 ? 0 : itemQty;
                    RefreshImportDetailDTO(detailDTO);
                    if (isOpenValidDate)
                    {
                        var items2 = barcodeStocks;
                        // Sorting newest valid_date first makes the barcode with the latest
                        // validity the one copied onto "P" stock-type details.
                        var barcodeSockItmes = items2.Where(t => t.item_no == itemNo).OrderByDescending(t => t.valid_date).ToList();
                        if (detailDTO.stock_type == "P")
                        {
                            if (barcodeSockItmes.Count > 0)
                            {
                                detailDTO.item_barcode = barcodeSockItmes[0].item_barcode;
                                detailDTO.produce_date = barcodeSockItmes[0].produce_date;
                                detailDTO.valid_date = barcodeSockItmes[0].valid_date;
                            }
                        }
                    }
                    detailDTOLst.Add(detailDTO);
                }
            }

            if (invalidItemNos.Count() > 0)
            {
                // The file name carries a timestamp to the second. It is written under
                // serverMapPath, and the same name under _exportDirName is returned as
                // txtFilePath.
                var t = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var mapPath = serverMapPath;
                mapPath = mapPath + "\\" + t;
                txtFilePath = _exportDirName + "/" + t;
                ExcelHelper.GenerateExcel(invalidItemNos, invalidRowNo, mapPath);
            }
            return detailDTOLst;
        }

        /// <summary>
        /// 订货单单号查询
        /// </summary>
        /// <param name="tradeType">交易类型</param>
        /// <param name="queryExp">查询条件</param>
        /// <param name="pageIndex">当前页码序号</param>
        /// <param name="pageSize">每页数据记录数</param>
        /// <param name="total">默认总记录数</param>
        /// <param name="sheetType">指定只能选择某类型单据，为null时可以所有单据，该参数一般供公用方法使用</param>
        /// <returns>订货单列表</returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // When a list is passed in, the conditions below are added to the caller's own list.
            if (queryExp == null)
                queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();

            // 单据类型
            queryExp.Add(m => sheetType == null || m.trans_no == sheetType);
            // 已审核
            queryExp.Add(m => m.approve_flag == "1");
            // 已入库、ReceiptHistory; 已出库OutofStock
            queryExp.Add(m => m.order_status == "0" || m.order_status == "1");
            // 非季节性商品订单
            queryExp.Add(m => m.SeasonalOrder == "0");
            // Results are ordered by sheet_no and paged by pageIndex and pageSize; total is set by
            // Query.
            var queryList = this.Repository.Query<t_wm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            List<object> sheetNOs = Convert2SheetNoDTO(queryList);
            return sheetNOs;
        }
        /// <summary>
        /// 订单扫描时明细查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams,
            string curOperId,
            string curBranchNo)
        {
            // All parameters are ignored. The returned fragment begins with " AND ", so it must be
            // appended to an existing WHERE clause.
            var queryExp = new StringBuilder();
            queryExp.Append(" AND rs.SeasonalGoods ='0' ");
            return queryExp.ToString();
        }
        
    }
}
