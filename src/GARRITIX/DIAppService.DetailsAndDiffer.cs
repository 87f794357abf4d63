/*
 * Handles the detail side of DI sheets: it recomputes import detail rows, queries barcode stock,
 * loads sheet details (paged or sorted), builds a new master and detail from an existing sheet,
 * and saves them. A new sheet is built with CreateNewMasterByDiffer and CreateDetailByDiffer.
 * SaveNewByDiffer then calls BeforeNewSaveByDiffer to fill row amounts and the master total, saves
 * the details first and then the master. All data access goes through the shared Repository.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 其他入库管理
    /// </summary>
    public partial class DIAppService

    {
        /// <summary>
        /// 重新生成导入单据详细DTO（直接赋值给DI单录入或修改的"滞后"ItemDTO
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected void RefreshImportDetailDTO(DIDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            // Each map's dest decides which DTO field is filled from its source column; a dest not
            // listed below is ignored.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // 累加
                        d.real_qty = SIConverter.TryDec(d.real_qty) + importData.Sum(row => SIConverter.TryDec(row[map.source]));
                        if (d.real_qty < 0)
                            d.real_qty = 0;
                        break;
                    case "price":
                        // Price, barcode and dates come from the first row only, and First()
                        // throws when importData is empty.
                        d.price = SIConverter.TryDec(importData.First()[map.source]);
                        break;
                    case "item_barcode":
                        // A barcode is kept only for stock_type "P"; every other stock type gets
                        // an empty string.
                        d.item_barcode = d.stock_type == "P" ? SIConverter.TryStr(importData.First()[map.source]) : "";
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData.First()[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData.First()[map.source]);
                        break;
                    default:
                        break;
                }
            }

            // box_conn_qty "0" forces large_qty to 0; otherwise large_qty is real_qty divided by
            // spec, with a null or zero spec treated as 1, e.g. 24 / 12 = 2.
            if (d.box_conn_qty == "0")
                d.large_qty = 0;
            else
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);

            // sub_amt is treated as tax-inclusive, e.g. sub_amt 113 with tax 0.13 gives tax_amt 13
            // and not_tax_amt 100; null inputs count as 0.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0); // 零售金额
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0)) / (1 + (d.tax ?? 0));
            d.not_tax_amt = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            //平均扣率
            var saleTotal = (d.sale_total ?? 0);
            // The discount rate is the share of retail value not charged, e.g. sale_total 200 and
            // sub_amt 150 give 0.25; a zero sale_total uses divisor 1.
            d.avg_rate = ((saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal));
        }

        /// <summary>
        /// 加载商品库存
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="dicQueryParams">查询条件，键值对</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        public override IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo,
            Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            // A four-character branch number gets "01" appended, e.g. "0001" becomes "000101".
            branchNo = (branchNo != "" && branchNo.Length == 4) ? branchNo + "01" : branchNo;
            // The dBranchNo value is read as a JSON token, and when it is non-empty it replaces
            // branchNo entirely, suffixed or not.
            String logBranchNo = dicQueryParams.ContainsKey("dBranchNo")
                ? ((dynamic)dicQueryParams["dBranchNo"]).ToObject<string>()
                : "";
            if (!String.IsNullOrEmpty(logBranchNo))
            {
                branchNo = logBranchNo;
            }
            var queryQable = from p in Repository.t_im_barcode_stock where p.branch_no == branchNo select p;
            // Each extra filter built from the query parameters is chained with Where, so all of
            // them must hold.
            var wheres = CreateLoadBarcodeStockWhereExpr(dicQueryParams);
            if (wheres != null && wheres.Count > 0)
            {
                foreach (var w in wheres)
                {
                    queryQable = queryQable.Where(w);
                }
            }

            // The total is counted before paging, so it reflects every matching row and not just
            // one page.
            total = queryQable.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Page numbers start at 1, e.g. pageIndex 2 with pageSize 20 skips 20 rows and
                // takes 20, ordered by barcode.
                var bs = queryQable.OrderBy(i => i.item_barcode).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                return bs;
            }
            // Unless both paging values are given, the whole filtered query is returned, ordered
            // by the date columns.
            return queryQable.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
        }

        /// <summary>
        /// 得到调整明细
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // pageIndex 0 passes this check; only negative values are rejected.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            List<DIDetailDTO> results = new List<DIDetailDTO>();
            // GetInnerDetails applies the paging and sets total, and GetDetailDTO maps the rows
            // using branchNo; the result is an empty list rather than null when nothing is found.
            IQueryable<t_im_sheet_detail> innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<DIDetailDTO> detailDTOList = GetDetailDTO(innerDetails, branchNo);
            if (detailDTOList != null && detailDTOList.Any())
            {
                results.AddRange(detailDTOList);
            }
            return results;
        }

        /// <summary>
        /// 得到DI单的详情（排序专用
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="sort">排序字段名</param>
        /// <param name="asc">是否正排序</param>
        /// <param name="total">总数</param>
        public List<DIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            List<DIDetailDTO> results = new List<DIDetailDTO>();
            // All details of the sheet are loaded in one call and then sorted in memory, so total
            // is the count of the full list.
            List<DIDetailDTO> detailDTOList = GetDetailBySql(sheetNo);
            if (detailDTOList != null && detailDTOList.Any())
            {
                results.AddRange(detailDTOList);
            }
            //排序功能
            results = OrderByDetailDTOList(results).Invoke(sort).Invoke(asc);
            total = results.Count;
            return results;
        }

        /// <summary>
        /// 复制DI单信息（仅master）
        /// </summary>
        /// <param name="dto">源SheetMaster</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="tranNo">业务类型</param>
        /// <param name="dbNo">复制单位（+对应正向）</param>
        /// <returns></returns>
        protected t_im_sheet_master CreateNewMasterByDiffer(t_im_sheet_master dto, string operId, string branchNo,
            string tranNo, string dbNo)
        {
            // A null source yields null and creates no sheet number.
            if (dto == null)
                return null;
            var dest = new t_im_sheet_master();
            if (!String.IsNullOrEmpty(dbNo))
            {
                // "+" keeps the source and destination branches as they are; any other non-empty
                // dbNo swaps them, and a null or empty dbNo leaves both unset.
                if (dbNo == "+")
                {
                    dest.branch_no = dto.branch_no;
                    dest.d_branch_no = dto.d_branch_no;
                }
                else
                {
                    dest.branch_no = dto.d_branch_no;
                    dest.d_branch_no = dto.branch_no;
                }
            }
            dest.order_man = dto.order_man;
            dest.memo = dto.memo;
            // The source operation date is kept when present; otherwise the current time is used.
            dest.oper_date = dto.oper_date.HasValue ? dto.oper_date : DateTime.Now;
            dest.oper_id = operId;
            dest.time_stamp = dto.time_stamp;
            dest.voucher_no = dto.voucher_no;
            // A fresh sheet number is drawn for the given transaction type and branch, and
            // branch_flag records the caller's branch.
            dest.sheet_no = _sheetNoSrv.GetSheetNo(tranNo, branchNo);
            dest.branch_flag = branchNo;
            // The copy is created already approved, with the confirming operator being the one
            // doing the copy.
            dest.approve_flag = ApproveFlag.Approved;
            dest.work_date = DateTime.Now;
            dest.confirm_man = operId;
            dest.order_status = OrderStatus.Not;
            dest.db_no = dbNo;
            dest.trans_no = tranNo;
            dest.md_flag = "0"; // 配送门店标志（0 总部 1配送门店）

            return dest;
        }
        /// <summary>
        /// 复制DI单信息（仅detail
        /// </summary>
        /// <param name="sheetNo">区分DI单的单号</param>
        /// <param name="dto">源SheetDtail</param>
        /// <returns></returns>
        protected t_im_sheet_detail CreateDetailByDiffer(string sheetNo, t_im_sheet_detail dto)
        {
            // large_qty is real_qty divided by the item's purchase_spec, e.g. 30 / 6 = 5; when the
            // item is missing or its spec is null, large_qty is 0.
            var qty = dto.real_qty;
            var item_info =
                Repository.t_bd_item_info.Where(t => t.item_no == dto.item_no).Select(t => t.purchase_spec).FirstOrDefault();
            decimal? largeQty;

            if (!item_info.HasValue) largeQty = 0;
            else largeQty = qty / item_info;

            var det = new t_im_sheet_detail();
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;
            det.large_qty = largeQty;
            det.memo = dto.memo;
            // sub_amt is copied here but is recomputed from valid_price in BeforeNewSaveByDiffer
            // before saving.
            det.real_qty = dto.real_qty;
            det.sheet_no = sheetNo;
            det.sub_amt = dto.sub_amt;
            det.tax = dto.tax;
            det.sale_price = dto.sale_price;
            det.valid_price = dto.valid_price;
            det.produce_date = dto.produce_date;
            det.item_barcode = dto.item_barcode;
            det.valid_date = dto.valid_date;
            return det;
        }
        /// <summary>
        /// 保存前计算明细金额及单据总金额
        /// </summary>
        /// <param name="master">主表对象</param>
        /// <param name="details">详细对象</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">分店号</param>
        protected void BeforeNewSaveByDiffer(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            decimal? sum = 0;
            foreach (var detail in details)
            {
                // Nullable arithmetic applies here: a null quantity or valid_price gives a null
                // sub_amt, which in turn makes the running sum and sheet_amt null.
                detail.sub_amt = detail.real_qty * detail.valid_price;
                sum += detail.sub_amt;
            }
            master.sheet_amt = sum;
        }

        protected bool SaveNewByDiffer(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //明细
                if (details != null && details.Count > 0)
                {
                    // Details are saved first, and only when there are any; the master is added
                    // and saved in a separate step afterwards.
                    this.BeforeNewSaveByDiffer(master, details, operId, branchNo);
                    this.Repository.Add(details);
                    this.Repository.Save();
                }
                //主表
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during either save is reported through err with a false result
                // instead of being rethrown.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核之前更新的字段
        /// </summary>
        /// <returns></returns>
        protected List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveFiledProperties()
        {
            // md_flag is the only master field listed for updating before approval.
            return new List<Expression<Func<t_im_sheet_master, object>>> { e => e.md_flag };
        }


        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The fragment is appended to an item query aliased ii, excluding items with status
            // '0' or sale_flag '2'.
            string extraWhere = " and ii.status != '0' and ii.sale_flag != '2'";
            // Also excluded are components of items whose combine_sta is '4'; isnull turns the
            // item number from an unmatched left join into '' so the subquery yields no nulls.
            extraWhere += " and ii.item_no not in (select isnull(c.item_no,'') as item_no from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no where i.combine_sta = '4')";
            return extraWhere;
        }
    }
}
