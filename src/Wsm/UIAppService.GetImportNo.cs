/*
 * Turns an uploaded Excel or text file of item numbers and optional quantities into detail DTOs.
 * Each distinct number is checked against the items queryable for the stock and operator, and
 * numbers that fail are written into an .xls file whose relative path is returned. The partial
 * class also builds a single total row for an order grid, lists approved seasonal sheet numbers
 * with paging, and supplies a fixed SQL filter for scan details. The methods use the class's
 * repository, system settings service and export directory field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Dynamic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using System.IO;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using PriceDTO = EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发管理应用服务，UIAppService用于UI，APIAppService用于服务接口，各自定义不同的操作方法。
    /// </summary>
    public partial class UIAppService
    {
        /// <summary>
        /// Returns one detail per distinct item number found among valid items. total gets the raw
        /// row count, header row included, and hasHeadCol is set when a first-column value equals
        /// item_no.
        /// </summary>
        public override List<RIDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol, out string invailditems)
        {
            List<RIDetailDTO> lstDetails = new List<RIDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            invailditems = string.Empty;
            hasHeadCol = false;

            List<string> lstInvalidItemNos = new List<string>();
            List<int> lstInvalidIndex = new List<int>();

            // A missing file yields an empty list, with the out values left at their defaults,
            // rather than an exception.
            if (!System.IO.File.Exists(filePath)) return lstDetails;

            DataTable dt = null;
            // Any other extension leaves dt null, which the next check turns into an
            // ArgumentException.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            int column = dt.Columns.Count;
            if (column < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            total = dt.Rows.Count;

          // Distinct first-column values drive both the item query and the loop, so duplicate rows
          // produce a single detail.
          var lstItemNo =   dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).Distinct().ToList();
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? (string)dicQueryParams["filterItemNoType"] : "";//过滤款号类型
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? (string)dicQueryParams["requirePlace"] : "";

            // With a requirePlace parameter, items are fetched through the place-aware query
            // instead.
            IQueryable<InnerItemInfo> queryableItems = string.IsNullOrEmpty(requirePlace) ? GetInQueryableItems(stockNo, currentOperId, lstItemNo) : GetInQueryableItemsWithPlaces(stockNo, currentOperId, lstItemNo);

            //重置queryableItems，过滤掉merged和combine的记录
            string item_nos = string.Empty;
            // item_nos collects the numbers that GetValidQueryableItems will drop, and they are
            // passed back through invailditems.
            GetInValidQueryableItems(queryableItems, ref item_nos);
            if (!string.IsNullOrWhiteSpace(item_nos))
            {
                invailditems = item_nos;
            }

            queryableItems = GetValidQueryableItems(queryableItems);

            // Each extra condition from the query parameters is chained with Where, so they
            // combine as AND.
            List<Expression<Func<InnerItemInfo, bool>>> whereImportDataExprs = CreateImportDataWhereExpr(dicQueryParams);
            if (whereImportDataExprs != null && whereImportDataExprs.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expression in whereImportDataExprs)
                {
                    queryableItems = queryableItems.Where(expression);
                }
            }
            // The query runs once here, and lookups in the loop work on this list in memory.
            var lstSource = queryableItems.ToList();

            int index = 0;
            bool isSmooth = sysSetSrv.GetSystemValByVarId("item_batch_date", "0") == "1";  //是否使用先进先出 1
            // Barcode stock is also loaded once, limited to branches whose first four characters
            // equal the current branch number, and reused for every item in the loop.
            var LstStock = Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == currentBranchNo && lstItemNo.Contains(t.item_no)).ToList();
            foreach (string itemNo in lstItemNo)
            {
                // index is the 1-based position in the distinct list, not the file row number, and
                // it is written next to each invalid number.
                index++;

                var item = GetFirstItem(itemNo, lstSource);

                if (item == null)
                {
                    if (itemNo != "item_no")//款号不为item_no，提示该款号不在存在或者未标在该仓库
                    {
                        lstInvalidItemNos.Add(itemNo);
                        lstInvalidIndex.Add(index);
                    }
                    else
                    {
                        hasHeadCol = true;//款号为item_no，说明导入的文件包含表头行，hasHeadCol置为true
                    }

                }
                else
                {


                    // Contains is a substring test on the filter string, so an item whose
                    // combine_sta appears in it is reported as invalid instead of imported.
                    if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                    {
                        //添加到不存在sheet，后续统一添加到excel
                        lstInvalidItemNos.Add(itemNo);
                        lstInvalidIndex.Add(index);
                        continue;
                    }

                    decimal realQty = decimal.Zero;
                    // Quantity is read only when the file has exactly two columns; otherwise it
                    // stays zero. All rows with the same number are summed, so rows A,3 and A,2
                    // give 5, while A,-4 and A,1 give -3, which is clamped to 0 below.
                    if (column == 2)
                    {
                        realQty = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == itemNo).Sum(r => SIConverter.TryDec(r[1]));
                    }

                    RIDetailDTO detailDto = this.Convert2TDetailDTO(item);
                    detailDto.real_qty = realQty < 0 ? 0 : realQty;

                    RefreshImportDetailDTO(detailDto);

                    //启用了先进先出，增加相关字段  
                    if (isSmooth)
                    {
                        var stockByItemNos = LstStock;
                        // Stock rows are sorted by valid_date descending, so the barcode and dates
                        // copied below come from the row with the latest valid date, and only for
                        // details whose stock_type is P.
                        var lstStocks = stockByItemNos.Where(t => t.item_no == itemNo).ToList().OrderByDescending(t => t.valid_date).ToList();

                        if (detailDto.stock_type == "P")
                        {
                            if (lstStocks.Count > 0)
                            {
                                detailDto.item_barcode = lstStocks[0].item_barcode;
                                detailDto.produce_date = lstStocks[0].produce_date;
                                detailDto.valid_date = lstStocks[0].valid_date;
                            }
                        }
                    }

                    lstDetails.Add(detailDto);
                }
            }

            //将无效的sheet生成excel
            if (lstInvalidItemNos.Count() > 0)
            {
                // The timestamp to the second keeps file names distinct between imports made in
                // different seconds.
                string txtFileName = string.Format("InvalidItemNo_{0}.xls", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
                string path = serverMapPath;
                string txtFileFullName = path + "\\" + txtFileName;

                // Callers get a path under the export directory, while the file itself is written
                // under serverMapPath.
                txtFilePath = _exportDirName + "/" + txtFileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNos, lstInvalidIndex, txtFileFullName);
            }
            return lstDetails;
        }


        /// <summary>
        /// 自动生成一条合计记录（作为最后的表格的footer），
        /// 若orders为空，则返回一条空记录
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public List<RIOrderDTO> GetOrderFooterDTO(List<RIOrderDTO> orders)
        {
            // Exactly one record is returned: the total when orders has entries, otherwise a blank
            // one labelled 合计.
            List<RIOrderDTO> lst = new List<RIOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal totalAmt = 0;
                foreach (RIOrderDTO dto in orders)
                {
                    // Null amounts count as zero, so amounts 100, null and 50 total 150.
                    totalAmt += dto.sheet_amt ?? 0;
                }
                RIOrderDTO dtoFooter = new RIOrderDTO();
                dtoFooter.sheet_no = "合计";
                dtoFooter.sheet_amt = totalAmt;
                lst.Add(dtoFooter);
            }

            if (lst.Count == 0)
            {
                // The empty record keeps the footer row present with no amount set.
                RIOrderDTO emptyDto = new RIOrderDTO();
                emptyDto.sheet_no = "合计";
                lst.Add(emptyDto);
            }

            return lst;
        }


        /// <summary>
        /// 重写基类方法，只获取当前销售单据号
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="queryExp"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<EVMETOR.ESHOP5.Entity.t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // Conditions are appended to the list the caller passed, so a list reused across calls
            // keeps growing.
            if (queryExp == null) queryExp = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_wm_sheet_master, bool>>>();
            // A null sheetType disables the trans_no filter instead of matching nothing.
            queryExp.Add(m => sheetType == null || m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");
            queryExp.Add(m => m.order_status == "0" || m.order_status == "1");
            queryExp.Add(m => m.SeasonalOrder == "1");//只查询当季订货会称
            // Results are ordered by sheet_no and paged by pageIndex and pageSize, with total
            // filled through the repository's out parameter.
            var tList = Repository.Query<t_wm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            List<object> lstResult = this.Convert2SheetNoDTO(tList);
            return lstResult;
        }

        /// <summary>
        /// 需要扫描数据重写基类方法，增加where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The parameters are ignored. The fragment begins with AND so it can follow an
            // existing WHERE clause, and it expects a source aliased rs.
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND rs.SeasonalGoods ='1' ");
            return sb.ToString();
        }
    }
}
