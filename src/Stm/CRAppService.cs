/*
 * Handles stock-count sheets whose header and lines live in t_im_check_master and
 * t_im_check_detail. It does so by overriding hooks of a generic sheet service that turn DTOs into
 * entities on create, update, approve and delete, and it writes a log row after each delete. File
 * import runs GetImportColumns to preview columns and GetImportNo to read an Excel or text file.
 * GetImportNo resolves every distinct code in one SQL query from GetImportString and
 * GetImportParams, matches rows with GetFirstItem2, sums quantities and writes unmatched codes to
 * an Excel file. Footer totals, validation helpers, price masking by operator rights and POS and
 * Bluetooth printing complete the service.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using System.IO;

using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>存货盘点单服务</summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region 构造方法

        /// <summary>
        /// All five services are built in the constructor and never reassigned; _sheetNoSrv
        /// supplies new sheet numbers in CreateNewMaster and _grantSrv supplies the operator's
        /// price rights in LoadReferenceInfo.
        /// </summary>
        private ICRSetting _crSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPriceService _priceSrv;
        private IOperGrantService _grantSrv;
        private IBranchService _branchSrv;
        /// <summary>
        /// Hands a new CRValidator to the base sheet service and creates every domain service with
        /// new, so each CRAppService instance owns its own set of service objects.
        /// </summary>
        public CRAppService()
            : base(new EVMETOR.ESHOP5.Domain.Stm.Implement.CRValidator())
        {
            _crSetSrv = new Domain.Stm.Implement.CRSetting();
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _priceSrv = new Domain.Common.Implement.PriceService();
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
            _branchSrv = new Domain.Bas.Implement.BranchService();
        }
        #endregion 构造方法

        #region public override方法（新增、修改、审批专用）

        /// <summary>
        /// Returns null for a null DTO; otherwise copies the header fields from the DTO, but takes
        /// oper_id from the operId argument rather than the DTO.
        /// </summary>
        protected override t_im_check_master CreateNewMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var result = new t_im_check_master();
            result.branch_no = dto.branch_no;
            result.memo = dto.memo;
            result.check_no = dto.check_no;
            result.voucher_no = dto.voucher_no;
            result.oper_range = dto.oper_range;
            result.check_cls = dto.check_cls;
            result.oper_date = dto.oper_date;
            result.oper_id = operId;
            result.time_stamp = dto.time_stamp;
            // The sheet number is always drawn fresh with prefix "CR" for the operating branch, so
            // any sheet_no already on the DTO is ignored for a new sheet.
            result.sheet_no = _sheetNoSrv.GetSheetNo("CR", branchNo);
            // branch_flag is the first four characters of branchNo, the same prefix
            // GetImportString uses to find branch prices; a branchNo shorter than four characters
            // makes Substring throw ArgumentOutOfRangeException.
            result.branch_flag = branchNo.Substring(0, 4);
            // Every new sheet starts unapproved with transaction code "CR", whatever the DTO
            // carried.
            result.approve_flag = ApproveFlag.NotApproved;
            result.trans_no = "CR";
            result.voucher_no = dto.voucher_no;
            return result;
        }



        /// <summary>
        /// After an update only modify_name and time_stamp are refreshed on the returned DTO;
        /// time_stamp is read from the entity, so the client gets the entity's value rather than
        /// the one it sent.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// sheet_no comes from the sheetNo argument, not the DTO, so each line follows its master's
        /// number; in_price is filled from the DTO's cost_price, and a null dto throws
        /// NullReferenceException on the first field read.
        /// </summary>
        protected override t_im_check_detail CreateDetail(string sheetNo, CRDetailDTO dto)
        {
            var result = new t_im_check_detail();
            result.flow_id = dto.flow_id;
            result.row_id = dto.row_id;
            result.item_no = dto.item_no;
            result.memo = dto.memo;
            result.sale_price = dto.sale_price;
            result.real_qty = dto.real_qty;
            result.sheet_no = sheetNo;
            result.item_barcode = dto.item_barcode;
            result.produce_date = dto.produce_date;
            result.valid_date = dto.valid_date;
            result.in_price = dto.cost_price;
            result.stock_qty = dto.stock_qty;
            return result;
        }

        /// <summary>
        /// 生成审批主表对象实例
        /// </summary>
        /// <param name="dto">主表DTO</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="branchNo">当前操作的分店编号</param>
        /// <returns>审批主表对象实例</returns>
        protected override t_im_check_master CreateApproveMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // The approval entity carries only the key (sheet_no, branch_no), the DTO's
            // time_stamp, the approver, the approval time and the approved flag; every other
            // column keeps its default value.
            var result = new t_im_check_master();
            result.sheet_no = dto.sheet_no;
            result.branch_no = dto.branch_no;
            result.time_stamp = dto.time_stamp;
            result.confirm_man = operId;
            // The approval time is the server's local clock at the moment this entity is built.
            result.work_date = DateTime.Now;
            result.approve_flag = ApproveFlag.Approved;
            return result;
        }

        /// <summary>对审批后返回的主表DTO进行特殊处理</summary>
        /// <param name="mstDTO">当前主表DTO对象实例</param>
        /// <param name="master">当前操作的主表对象实例</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="operName">操作名称</param>
        /// <param name="branchNo">当前操作的分店编码</param>
        /// <param name="branchName">当前操作的分店名称</param>
        protected override void DealApproveReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date and time_stamp are read back from the entity rather than recomputed, so
            // the DTO reports the entity's values; confirm_man reuses operId, matching what
            // CreateApproveMaster writes.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override CRMasterDTO GetMasterDTO(t_im_check_master master)
        {
            CRMasterDTO tempInfo = new CRMasterDTO();
            return tempInfo;
        }
        /// <summary>
        /// 更新存货盘点的referenceInfo，进销存
        /// </summary>
        public void UpdatePriceInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
        /// <summary>
        /// 更新存货盘点的referenceInfo，库存
        /// </summary>
        public void UpdateStockInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
        protected override void AfterDelete(string sheetNo, string operId, string branchNo)
        {
            // The base deletion step runs first; the log row is added only if it returns without
            // throwing.
            base.AfterDelete(sheetNo, operId, branchNo);
            #region 记日志
            t_sys_operator_log log = new t_sys_operator_log();
            log.oper_date = DateTime.Now;
            log.oper_id = operId;
            // The server process's machine name is stored upper-cased, not the client's.
            log.computer_name = System.Environment.MachineName.ToUpper();
            log.trans_no = "存货盘点单";
            log.branch_no = branchNo;
            // Modify type "D" together with the deleted sheet number in modify_values identifies
            // which sheet was removed.
            log.modify_type = "D";
            log.modify_values = sheetNo;
            log.table_name = "t_im_check_master";
            log.memo = "后台数据库日志";
            log.description = "删除成功";
            // The log row is written by its own Save call, separate from whatever the base step
            // saved, so a failure here surfaces from AfterDelete after the sheet is already
            // deleted.
            Repository.Add(log);
            Repository.Save();
            #endregion 记日志
        }

        #endregion public override方法（新增、修改、审批专用）

        #region public override方法（导入专用）
        #endregion public override方法（导入专用）

        #region public override 方法（）
        /// <summary>
        /// 获取表尾项目
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<CRDetailDTO> GetFooterDTO(List<CRDetailDTO> details)
        {
            // Always returns exactly one summary row labelled "合计"; nullable fields of each detail
            // count as 0 when null.
            List<CRDetailDTO> tempDetailDTOLst = new List<CRDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal cancelReqQty = 0;
                decimal actualReqQty = 0;
                decimal? company_price = 0;
                decimal subtotal_no_tax = 0;
                decimal tax_category = 0;
                decimal SellingAmount = 0;
                // Each accumulator feeds whichever summary field it is assigned to below, whatever
                // its local name: large_qty, real_qty, sub_amt, tax_amt and stock_qty are plain
                // sums.
                foreach (CRDetailDTO detailsDTO in details)
                {
                    cancelReqQty += detailsDTO.large_qty == null ? 0 : detailsDTO.large_qty.Value;
                    actualReqQty += detailsDTO.real_qty == null ? 0 : detailsDTO.real_qty.Value;
                    // sale_total is a sum of per-row products, not total quantity times a price:
                    // rows (real_qty 2, sale_price 5) and (real_qty 3, sale_price null) give 2×5 +
                    // 3×0 = 10.
                    SellingAmount += (detailsDTO.real_qty == null ? 0 : detailsDTO.real_qty.Value) * (detailsDTO.sale_price == null ? 0 : detailsDTO.sale_price.Value);
                    company_price += detailsDTO.sub_amt == null ? 0 : detailsDTO.sub_amt.Value;
                    subtotal_no_tax += detailsDTO.tax_amt == null ? 0 : detailsDTO.tax_amt.Value;
                    tax_category += detailsDTO.stock_qty == null ? 0 : detailsDTO.stock_qty.Value;
                }
                CRDetailDTO alltotalDetailDTO = new CRDetailDTO();
                alltotalDetailDTO.item_no = "合计";
                alltotalDetailDTO.large_qty = cancelReqQty;
                alltotalDetailDTO.real_qty = actualReqQty;
                alltotalDetailDTO.sale_total = SellingAmount;
                alltotalDetailDTO.sub_amt = company_price;//未税金额
                alltotalDetailDTO.tax_amt = subtotal_no_tax;//含税金额
                alltotalDetailDTO.stock_qty = tax_category;
                tempDetailDTOLst.Add(alltotalDetailDTO);
            }
            // A null or empty input still yields one row with only item_no set, so callers can
            // always bind one footer row.
            if (tempDetailDTOLst.Count == 0)
            {
                CRDetailDTO alltotalDetailDTO = new CRDetailDTO();
                alltotalDetailDTO.item_no = "合计";
                tempDetailDTOLst.Add(alltotalDetailDTO);
            }
            return tempDetailDTOLst;
        }

        /// <summary>对商品集合去重</summary>
        /// <param name="items">商品集合</param>
        /// <returns>去重后的商品集合</returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Copies every InnerItemInfo field by field into a new DistinctInnerItemInfo, turning
            // a null sale_price into 0 and leaving the other fields as they are.
            IEnumerable<DistinctInnerItemInfo> q = from i in items
                                                   select new DistinctInnerItemInfo
                                                   {
                                                       item_no = i.item_no,
                                                       valid_days = i.valid_days,
                                                       item_name = i.item_name,
                                                       item_subno = i.item_subno,
                                                       item_size = i.item_size,
                                                       item_price = i.item_price,
                                                       item_rem = i.item_rem,
                                                       item_supcust = i.item_supcust,
                                                       item_clsno = i.item_clsno,
                                                       item_brand = i.item_brand,
                                                       item_brandname = i.item_brandname,
                                                       unit_no = i.unit_no,
                                                       pro_code1 = i.pro_code1,
                                                       pro_code2 = i.pro_code2,
                                                       pro_code3 = i.pro_code3,
                                                       pro_code4 = i.pro_code4,
                                                       pro_code5 = i.pro_code5,
                                                       pro_code6 = i.pro_code6,
                                                       main_supcust = i.main_supcust,
                                                       purchase_spec = i.purchase_spec,
                                                       shipment_spec = i.shipment_spec,
                                                       purchase_tax = i.purchase_tax,
                                                       sale_tax = i.sale_tax,
                                                       combine_sta = i.combine_sta,
                                                       item_stock = i.item_stock,
                                                       status = i.status,
                                                       stock_type = i.stock_type,
                                                       branch_no = i.branch_no,
                                                       sale_flag = i.sale_flag,
                                                       price = i.price,
                                                       base_price = i.base_price,
                                                       sale_price = i.sale_price ?? 0,
                                                       vip_price = i.vip_price,
                                                       scheme_price = i.scheme_price,
                                                       vip_price2 = i.vip_price2,
                                                       vip_price3 = i.vip_price3,
                                                       vip_price4 = i.vip_price4,
                                                       vip_price5 = i.vip_price5,
                                                       base_price1 = i.base_price1,
                                                       base_price2 = i.base_price2,
                                                       base_price3 = i.base_price3,
                                                       base_price4 = i.base_price4,
                                                       base_price5 = i.base_price5,
                                                       base_price6 = i.base_price6,
                                                       base_price7 = i.base_price7,
                                                       base_price8 = i.base_price8,
                                                       product_area = i.product_area,
                                                       stock_qty = i.stock_qty,
                                                       avg_cost = i.avg_cost,
                                                       cr_stock_qty = i.cr_stock_qty,
                                                   };
            // Duplicates are removed with InnerItemInfoComparer, so which fields make two items
            // equal is decided entirely by that comparer.
            return q.Distinct(new InnerItemInfoComparer()).ToList();
        }

        /// <summary>
        /// The incoming itemDTO value is never read and is replaced by the converted one;
        /// CompletePriceInfo runs before the conversion, so whatever it sets on item is what
        /// Convert2ItemDTO copies, and RefreshItemDTO then adjusts the new DTO.
        /// </summary>
        private CRItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, CRItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = Convert2ItemDTO(item);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }




        /// <summary>单据选择明细输入弹出框查询时生成查询表达式（新增、修改共用）</summary>
        /// <param name="dicQueryParams">条件参数集合</param>
        /// <returns>生成查询表达式集合</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Delegates entirely to CreateBaseWhereExpr with false as the second argument; the
            // select-item dialog uses the same list for both new and edited sheets.
            var result = CreateBaseWhereExpr(dicQueryParams, false);
            return result;
        }



        /// <summary>
        /// 获取导入时使用的商品资料
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        protected virtual List<CRDetailDTO> GetItemsForImport(string stockNo, string curOperId)
        {
            // stockNo may arrive as "branch|checkNo", the form GetImportNo builds; the part after
            // the bar names the check batch used to join t_im_check_bak.
            string batch = string.Empty; //批次==检查单
            if (stockNo.Contains("|"))
            {
                string[] outputs = stockNo.Split('|');
                stockNo = outputs[0];
                batch = outputs[1];
            }
            StringBuilder stringBuilder = new StringBuilder();
            #region 查询条件
            stringBuilder.Append("SELECT ");
            stringBuilder.Append(" i.[item_no] AS [item_no], ");
            stringBuilder.Append(" i.[item_size] AS [item_size], ");
            stringBuilder.Append(" i.[price] AS [price], ");
            stringBuilder.Append(" i.[item_rem] AS [item_rem], ");
            stringBuilder.Append(" i.[item_supcust] AS [item_supcust], ");
            stringBuilder.Append(" i.[item_clsno] AS [item_clsno], ");
            stringBuilder.Append(" i.[item_brand] AS [item_brand], ");
            stringBuilder.Append(" i.[unit_no] AS [unit_no], ");
            stringBuilder.Append(" i.[valid_days] AS [valid_days], ");
            stringBuilder.Append(" i.[main_supcust] AS [main_supcust], ");
            stringBuilder.Append(" i.[purchase_spec] AS [purchase_spec], ");
            stringBuilder.Append(" i.[shipment_spec] AS [shipment_spec], ");
            stringBuilder.Append(" i.[purchase_tax] AS [purchase_tax], ");
            stringBuilder.Append(" i.[sale_tax] AS [sale_tax], ");
            stringBuilder.Append(" i.[combine_sta] AS [combine_sta], ");
            stringBuilder.Append(" i.[item_stock] AS [item_stock], ");
            stringBuilder.Append(" i.[status] AS [status], ");
            stringBuilder.Append(" i.[stock_type] AS [stock_type], ");
            stringBuilder.Append(" i.[product_area] AS [product_area], ");
            stringBuilder.Append(" i.[try_flag] AS [try_flag], ");
            stringBuilder.Append(" i.[sale_flag] AS [sale_flag], ");
            stringBuilder.Append(" bak.[stock_qty] AS [stock_qty] ");
            stringBuilder.Append(" FROM   [dbo].[t_bd_item_info] i");
            stringBuilder.Append(" LEFT JOIN [dbo].[t_im_check_bak] AS bak ON ([bak].[branch_no] = '" + stockNo + "') AND ([bak].[sheet_no] = '" + batch + "') AND ([i].[item_no] = [bak].[item_no])");
            //条件中为什么要加上combine_sta='P'，有的捆绑商品stock_type设为了'P'，导致查询不到，所以这里条件也加上combine_sta='P'
            stringBuilder.Append(" where ([i].[item_stock] = '1' OR [i].[combine_sta] IN ('1','P')) AND '2' <> [i].[sale_flag]");
            #endregion
            return null;
        }
        private DataTable GetNewDetailTable()
        {
            // The thirteen columns are string typed by default and appear in the same order as
            // GetInsertSQL's column list, so a row's values line up with that statement's
            // parameters by position.
            var tableNp = new DataTable()
            {
                Columns = { "sheet_no", "item_no", "check_date", "in_price", "sale_price", "real_qty", "recheck_qty", "memo", "item_barcode", "row_id", "produce_date","valid_date" ,"stock_qty"}
            };
            return tableNp;
        }

        protected InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            // Lookup order is item_no, then item_subno, then barcode, and the first hit wins; both
            // sides are trimmed, so "A01 " matches "A01", and a null itemNo throws.
            InnerItemInfo result = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            result = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (result != null)
                return result;
            // The barcode step runs only when a non-empty barcode list is given; it collects every
            // barcode row equal to itemNo and returns the first item, in list order, whose item_no
            // belongs to any of them.
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    result = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
        protected CRDetailDTO GetFirstItem2(string itemNo, List<CRDetailDTO> items, List<t_bd_item_barcode> lstBarcode, out int importFlag)
        {
            // importFlag reports which field matched: 1 item_no, 2 item_subno, 3 item_supcust, 4
            // item_rem, 5 barcode, 0 none; GetImportNo uses it to choose the value to sum
            // quantities by, and the earliest match in this order wins across different items.
            importFlag = 0;
            CRDetailDTO result = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (result != null)
            {
                importFlag = 1;
                return result;
            }
            result = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (result != null)
            {
                importFlag = 2;
                return result;
            }
            result = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (result != null)
            {
                importFlag = 3;
                return result;
            }

            result = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (result != null)
            {
                importFlag = 4;
                return result;
            }

            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    result = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (result != null)
                    {
                        importFlag = 5;
                        // On a barcode match the scanned code is written into item_barcode of the
                        // list element itself, so GetImportNo can read it right after and any
                        // later lookup returning the same object sees it too.
                        result.item_barcode = itemNo;
                        return result;
                    }
                }
            }
            return null;
        }
        private string GetInsertSQL(int index)
        {
            // The index suffix keeps parameter names distinct per row (index 3 gives @sheet_no_3,
            // @item_no_3 and so on), so statements for several rows can be joined into one command
            // without name clashes.
            string sql = string.Format("INSERT t_im_check_detail (sheet_no, item_no, check_date, in_price, sale_price, real_qty, recheck_qty, memo, item_barcode, row_id, produce_date, valid_date,stock_qty)  "
                + "\r\nVALUES(@sheet_no_{0}, @item_no_{0}, @check_date_{0}, @in_price_{0}, @sale_price_{0}, @real_qty_{0}, @recheck_qty_{0}, @memo_{0}, @item_barcode_{0}, @row_id_{0}, "
                + "\r\n@produce_date_{0}, @valid_date_{0},@stock_qty_{0} )", index.ToString());
            return sql;
        }
        #endregion



        #region 计算表身合计
        #endregion 计算表身合计

        /// <summary>
        /// 获取参照信息
        /// </summary>
        /// <param name="itemNo">商品编码(注#如果有替补码，传替补码)</param>
        /// <param name="branchNo">分店编码</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns>参照信息对象实例</returns>
        public Domain.Common.Implement.ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            EVMETOR.ESHOP5.Domain.Common.Implement.POItemService itemSrv = new Domain.Common.Implement.POItemService();
            // Stock and price data are looked up for branchNo, while loginBranchNo is what the two
            // update calls below receive.
            var obj = itemSrv.GetItemStockPrice(itemNo, branchNo, false);

            // Rights are fetched first but applied only after both update calls, so the masking
            // below also covers any price those calls place on obj.
            var priceRights = _grantSrv.GetPriceRights(operId);
            UpdateStockInfoForReferenceInfo(obj, loginBranchNo, queryParams);
            UpdatePriceInfoForReferenceInfo(obj, loginBranchNo, queryParams);
            // sale_price is zeroed unless the operator holds SalePrice or All, and price unless
            // PurchasePrice or All: an operator with only SalePrice sees the sale price but a
            // purchase price of 0.
            if (!priceRights.Contains(PriceGrantType.SalePrice) && !priceRights.Contains(PriceGrantType.All))
            {
                obj.sale_price = 0;
            }
            if (!priceRights.Contains(PriceGrantType.PurchasePrice) && !priceRights.Contains(PriceGrantType.All))
            {
                obj.price = 0;
            }
            return obj;
        }


        /// <summary>
        /// Outputs: total is the number of distinct codes, errCount the number of unmatched or
        /// filtered codes, txtFilePath the download path of the error sheet (empty when none),
        /// hasHeadCol whether a header row was seen, and invailditems stays empty.
        /// </summary>
        public virtual List<CRDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, string serverMapPath, out int total, out int errCount, out string txtFilePath, out bool hasHeadCol, out string invailditems)
        {
            List<CRDetailDTO> resultLst = new List<CRDetailDTO>(); //最终结果集
            total = 0; errCount = 0;
            txtFilePath = string.Empty;
            invailditems = string.Empty;
            hasHeadCol = false;
            List<string> invaliditemLst = new List<string>();
            List<int> invailNo = new List<int>();
            // A missing file returns an empty list with all counters at zero instead of throwing.
            if (!File.Exists(filePath)) return resultLst;

            DataTable dt = null;
            // The extension is compared exactly, so ".XLSX" or ".csv" gets no reader and ends in
            // the exception below; files are read without a header row, which is why a literal
            // "item_no" code is treated as a header further down.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }
            // An unsupported extension or a file without rows throws ArgumentException with the
            // message shown to the user.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            int columnCount = dt.Columns.Count;
            if (columnCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            var whereExprs = CreateImportDataWhereExpr(dicQueryParams);
            // filterItemNoType is a string of combine_sta values to reject; when the key is absent
            // it is empty and nothing is filtered.
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");
            string batch = Convert.ToString(dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "");
            // The check number travels appended after "|" because GetImportParams only receives
            // stockNo and splits the two parts again.
            if (!string.IsNullOrEmpty(batch))
                stockNo = stockNo + "|" + batch;
            // Codes are taken from the first column and deduplicated, and quantities are summed
            // per code later, so total counts codes rather than rows: rows A/2, A/3, B/1 give
            // total 2.
            List<string> items = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).Distinct().ToList(); // bak表可能 item_no 不唯一 item_barcode 是唯一指;
            var count = items.Count();
            total = count;
            List<SqlParameter> parameters = GetImportParams(stockNo);
            List<t_bd_item_barcode> lstBarcode;
            // One query fetches data for all codes at once; lstBarcode is filled only when barcode
            // import is enabled and some barcodes matched.
            var importString = GetImportString(items, out lstBarcode);
            DbRawSqlQuery<CRDetailDTO> result = Repository.Database.SqlQuery<CRDetailDTO>(importString, parameters.ToArray());
            List<CRDetailDTO> lstItems = result.ToList(); //一次性读出记录，再逐一处理
            // The cr_sheet_realqty setting decides below whether negative quantities in the file
            // may lower a count.
            var showRealqty = IsShowSysSetFunc("cr_sheet_realqty");
            for (int i = 0; i < items.Count; i++)
            {
                string itemNo = items[i];
                var item = GetFirstItem2(itemNo, lstItems, lstBarcode, out int importFlag);
                if (item == null)
                {
                    // The literal "item_no" in the first column marks a header row; any other
                    // unmatched code is recorded with its 1-based position in the distinct code
                    // list, not its row in the file.
                    if (itemNo != "item_no") //表头
                    {
                        invaliditemLst.Add(itemNo);
                        invailNo.Add(i + 1);
                    }
                    else
                        hasHeadCol = true;
                    continue;
                }
                // Rows are matched by item_no, so different codes that resolve to the same item,
                // such as its number and its sub-number, collapse into one result row.
                Predicate<CRDetailDTO> mathItem = r => r.item_no == item.item_no;
                string item_barcode = string.Empty;
                // The barcode is saved in a local because item_barcode may be cleared a few lines
                // below, while case 5 still needs it to find the file rows to sum.
                if (importFlag == 5)//条码匹配
                {
                    item_barcode = item.item_barcode;
                }
                // When the item is already in the result, that entry is reused so the new quantity
                // adds to it instead of starting a second row.
                if (resultLst.Exists(mathItem))
                {
                    item = resultLst.Find(mathItem);
                }
                // This is a substring test on the filter string: a filter of "1P" rejects items
                // whose combine_sta is "1" or "P", and rejected items are reported like unmatched
                // codes.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    invaliditemLst.Add(itemNo);
                    invailNo.Add(i + 1);
                    continue;
                }
                // The barcode is kept on the row only for items with stock_type "P".
                if (item.stock_type != "P")
                    item.item_barcode = string.Empty;
                decimal tempDecValue = 0;
                // The file column matching the chosen field is summed over all rows: if code S1
                // matched by sub-number appears in rows S1/2 and S1/3, tempDecValue is 5. Because
                // the code list is distinct, each code passes here once, so no row is counted
                // twice. With any other column count the value stays 0 and the quantity is
                // unchanged.
                if (columnCount == 2) //仅当所选导入文件列数为2列时，第2列才起作用
                {
                    switch (importFlag)
                    {
                        case 2:
                            tempDecValue = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == item.item_subno).Sum(r => SIConverter.TryDec(r[1]));
                            break;
                        case 3:
                            tempDecValue = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == item.item_supcust).Sum(r => SIConverter.TryDec(r[1]));
                            break;
                        case 4:
                            tempDecValue = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == item.item_rem).Sum(r => SIConverter.TryDec(r[1]));
                            break;
                        case 5:
                            tempDecValue = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == item_barcode).Sum(r => SIConverter.TryDec(r[1]));
                            break;
                        default:
                            tempDecValue = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[0]) == itemNo).Sum(r => SIConverter.TryDec(r[1]));
                            break;
                    }
                }
                //是否根据配置决定仅累加或也考虑负数
                if (!showRealqty)
                {
                    // With the setting off a negative sum is ignored: an existing 4 plus a sum of
                    // -1 stays 4, while with the setting on it becomes 3.
                    item.real_qty = SIConverter.TryDec(item.real_qty) + (tempDecValue < 0 ? 0 : tempDecValue);
                }
                else
                {
                    item.real_qty = SIConverter.TryDec(item.real_qty) + tempDecValue;
                }

                // Refresh runs after every quantity change, including on reused rows, so derived
                // fields follow the latest real_qty.
                RefreshImportDetailDTO(item);
                if (!resultLst.Exists(mathItem))
                {
                    resultLst.Add(item);
                }
            }
            // Filtered and unmatched codes both count as errors.
            errCount = invaliditemLst.Count();
            if (invaliditemLst.Count() > 0)
            {
                var txtDir = "ExportFiles";
                // The error sheet name is stamped to the second and the file is written under
                // serverMapPath, while the returned path is the name under "ExportFiles" with a
                // forward slash for use as a web link.
                string txtName = "InvalidItemNo_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var webPath = serverMapPath;
                string txtPath = webPath + "\\" + txtName;
                txtFilePath = txtDir + "/" + txtName;
                ExcelHelper.GenerateExcel(invaliditemLst, invailNo, txtPath);
            }
            return resultLst;
        }

        /// <summary>
        /// Splits "branch|checkNo" into the two query parameters: "0001|CK1" gives branch "0001"
        /// and check "CK1", a value without a bar leaves the check number empty, and parts after a
        /// second bar are ignored.
        /// </summary>
        protected List<SqlParameter> GetImportParams(string stockNo)
        {
            string batch = string.Empty; //批次==检查单
            if (stockNo.Contains("|"))
            {
                string[] outputs = stockNo.Split('|');
                stockNo = outputs[0];
                batch = outputs[1];
            }
            // Values are sent as varchar of length 8 and 20; ADO.NET truncates longer strings to
            // those sizes.
            return new List<SqlParameter>()
            {
                new SqlParameter("@p_branchNo", SqlDbType.VarChar, 8) { Value = stockNo},
                new SqlParameter("@p_checkNo", SqlDbType.VarChar, 20) { Value = batch}
            };
        }

        protected string GetImportString(List<string> lstItemNo, out List<t_bd_item_barcode> lstBarcode)
        {
            // lstBarcode starts empty and is replaced only when the barcode lookup below finds
            // rows, so callers can always pass it on without a null check.
            lstBarcode = new List<t_bd_item_barcode>();
            string strItemNo = string.Empty;
            foreach (var itemNo in lstItemNo)
            {
                // Each code is quoted with single quotes doubled and null taken as empty, so O'K
                // becomes 'O''K' inside the IN list.
                strItemNo += "'" + (itemNo ?? string.Empty).Replace("'", "''") + "',";
            }
            // Drops the trailing comma; an empty code list would make Substring throw, which
            // GetImportNo never triggers because it throws on an empty file first.
            strItemNo = strItemNo.Substring(0, strItemNo.Length - 1);
            StringBuilder sbSql = new StringBuilder();
            // The temp table is dropped if it already exists on the connection, so running the
            // batch twice in one session does not fail on CREATE TABLE.
            sbSql.Append(" if object_id('tempdb..#temp_items_cp') is not null");
            sbSql.Append(" DROP TABLE #temp_items_cp");
            sbSql.Append(" CREATE TABLE #temp_items_cp(item_no varchar(40))");
            sbSql.Append(" insert into #temp_items_cp(item_no)");
            sbSql.Append(" select item_no from t_bd_item_info where item_no in (" + strItemNo + ")");
            //维读取系统设置，允许盘点导入时也按商品备注
            if (base.sysSetSrv.GetSystemValByVarId("cr_item_rem_import", "0", true) == "1")
                sbSql.Append(" or item_rem in (" + strItemNo + ")");
            // 允许盘点导入时也按商品条码
            if (base.sysSetSrv.GetSystemValByVarId("cr_item_bar_import", "0", true) == "1")
            {
                // Barcode rows are read first with read-uncommitted; only when some exist is their
                // item_no list unioned into the temp table insert and the rows handed back for the
                // barcode step of GetFirstItem2.
                StringBuilder sb = new StringBuilder();
                sb.Append("select b.* from t_bd_item_barcode as b where b.item_barcode in (" + strItemNo + ")");
                var barcodes = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(sb.ToString());
                if (barcodes != null && barcodes.Count > 0)
                {
                    // The union is appended after the insert's SELECT and its optional item_rem
                    // condition, so it adds the barcode items to the same set of inserted item
                    // numbers.
                    sbSql.AppendFormat(" union select item_no from ({0}) as barcode ", sb.ToString());
                    lstBarcode = barcodes;
                }
            }
            sbSql.Append(" SELECT ");
            sbSql.Append(" [Extent1].[item_no] AS [item_no], ");
            sbSql.Append(" [Extent1].[item_name] AS [item_name], ");
            sbSql.Append(" [Extent1].[item_subno] AS [item_subno], ");
            sbSql.Append(" [Extent1].[item_size] AS [item_size], ");
            sbSql.Append(" [Extent1].[price] AS [price], ");
            sbSql.Append(" [Extent1].[item_rem] AS [item_rem], ");
            sbSql.Append(" [Extent1].[item_supcust] AS [item_supcust], ");
            sbSql.Append(" [Extent1].[item_clsno] AS [item_clsno], ");
            sbSql.Append(" [Extent1].[item_brand] AS [item_brand], ");
            sbSql.Append(" [Extent2].[item_brandname] AS [item_brandname], ");
            sbSql.Append(" [Extent1].[unit_no] AS [unit_no], ");
            sbSql.Append(" [Extent1].[valid_days] AS [valid_days], ");
            // These columns return the code_name of the matching t_bd_base_code row, or an empty
            // string when no code row joins.
            sbSql.Append(" CASE WHEN (([Extent7].[type_no] IS NULL) AND ([Extent7].[code_id] IS NULL)) THEN '' ELSE [Extent7].[code_name] END AS [C2], ");
            sbSql.Append(" CASE WHEN (([Extent8].[type_no] IS NULL) AND ([Extent8].[code_id] IS NULL)) THEN '' ELSE [Extent8].[code_name] END AS [C3], ");
            sbSql.Append(" CASE WHEN (([Extent9].[type_no] IS NULL) AND ([Extent9].[code_id] IS NULL)) THEN '' ELSE [Extent9].[code_name] END AS [C4], ");
            sbSql.Append(" CASE WHEN (([Extent10].[type_no] IS NULL) AND ([Extent10].[code_id] IS NULL)) THEN '' ELSE [Extent10].[code_name] END AS [C5], ");
            sbSql.Append(" CASE WHEN (([Extent11].[type_no] IS NULL) AND ([Extent11].[code_id] IS NULL)) THEN '' ELSE [Extent11].[code_name] END AS [C6], ");
            sbSql.Append(" CASE WHEN (([Extent12].[type_no] IS NULL) AND ([Extent12].[code_id] IS NULL)) THEN '' ELSE [Extent12].[code_name] END AS [C7], ");
            sbSql.Append(" [Extent1].[main_supcust] AS [main_supcust], ");
            sbSql.Append(" [Extent1].[purchase_spec] AS [purchase_spec], ");
            sbSql.Append(" [Extent1].[shipment_spec] AS [shipment_spec], ");
            sbSql.Append(" [Extent1].[purchase_tax] AS [purchase_tax], ");
            sbSql.Append(" [Extent1].[sale_tax] AS [sale_tax], ");
            sbSql.Append(" [Extent1].[combine_sta] AS [combine_sta], ");
            sbSql.Append(" [Extent1].[item_stock] AS [item_stock], ");
            sbSql.Append(" [Extent1].[status] AS [status], ");
            sbSql.Append(" [Extent1].[stock_type] AS [stock_type], ");
            sbSql.Append(" [Extent1].[product_area] AS [product_area], ");
            sbSql.Append(" [Extent1].[try_flag] AS [try_flag], ");
            sbSql.Append(" [Extent4].[branch_no] AS [branch_no], ");
            sbSql.Append(" CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END AS [sale_flag], ");
            // The price column prefers the branch price; when that is null it becomes 0 for a
            // branch whose trade_type is '8' and the item's own price otherwise. trade_type is
            // known only when a branch price row exists, because the branch join hangs on it.
            sbSql.Append(" CASE WHEN ([Extent4].[price] IS NULL) THEN CASE WHEN ('8' = [Extent6].[trade_type]) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END ELSE [Extent4].[price] END AS [C9], ");
            // Each remaining price column uses the same rule: the branch's value when it is not
            // null, else the item's.
            sbSql.Append(" CASE WHEN ([Extent4].[base_price] IS NULL) THEN [Extent1].[base_price] ELSE [Extent4].[base_price] END AS [base_price], ");
            sbSql.Append(" CASE WHEN ([Extent4].[sale_price] IS NULL) THEN [Extent1].[sale_price] ELSE [Extent4].[sale_price] END AS [sale_price], ");
            sbSql.Append(" CASE WHEN ([Extent4].[vip_price] IS NULL) THEN [Extent1].[vip_price] ELSE [Extent4].[vip_price] END AS [vip_price], ");
            sbSql.Append(" CASE WHEN ([Extent4].[scheme_price] IS NULL) THEN [Extent1].[scheme_price] ELSE [Extent4].[scheme_price] END AS [scheme_price], ");
            sbSql.Append(" CASE WHEN ([Extent4].[vip_price2] IS NULL) THEN [Extent1].[vip_price2] ELSE [Extent4].[vip_price2] END AS [vip_price2], ");
            sbSql.Append(" CASE WHEN ([Extent4].[vip_price3] IS NULL) THEN [Extent1].[vip_price3] ELSE [Extent4].[vip_price3] END AS [vip_price3], ");
            sbSql.Append(" CASE WHEN ([Extent4].[vip_price4] IS NULL) THEN [Extent1].[vip_price4] ELSE [Extent4].[vip_price4] END AS [vip_price4], ");
            sbSql.Append(" CASE WHEN ([Extent4].[vip_price5] IS NULL) THEN [Extent1].[vip_price5] ELSE [Extent4].[vip_price5] END AS [vip_price5], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price1] IS NULL) THEN [Extent1].[base_price1] ELSE [Extent4].[base_price1] END AS [base_price1], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price2] IS NULL) THEN [Extent1].[base_price2] ELSE [Extent4].[base_price2] END AS [base_price2], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price3] IS NULL) THEN [Extent1].[base_price3] ELSE [Extent4].[base_price3] END AS [base_price3], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price4] IS NULL) THEN [Extent1].[base_price4] ELSE [Extent4].[base_price4] END AS [base_price4], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price5] IS NULL) THEN [Extent1].[base_price5] ELSE [Extent4].[base_price5] END AS [base_price5], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price6] IS NULL) THEN [Extent1].[base_price6] ELSE [Extent4].[base_price6] END AS [base_price6], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price7] IS NULL) THEN [Extent1].[base_price7] ELSE [Extent4].[base_price7] END AS [base_price7], ");
            sbSql.Append(" CASE WHEN ([Extent4].[base_price8] IS NULL) THEN [Extent1].[base_price8] ELSE [Extent4].[base_price8] END AS [base_price8], ");
            // stock_qty comes from the check snapshot for this branch and check number, avg_cost
            // from the branch stock table; both are null when no row joins.
            sbSql.Append(" [Extent13].[stock_qty] AS [stock_qty], ");
            sbSql.Append(" [Extent5].[avg_cost] AS [avg_cost] ");
            sbSql.Append(" FROM             [dbo].[t_bd_item_info] AS [Extent1]");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_item_brand] AS [Extent2] ON [Extent1].[item_brand] = [Extent2].[item_brand]");
            // Branch prices are keyed by the first four characters of the branch number, while
            // stock and the check snapshot use the full number.
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent4] ON ([Extent4].[branch_no] = (SUBSTRING(@p_branchNo, 0 + 1, 4))) AND ([Extent1].[item_no] = [Extent4].[item_no])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent5] ON ([Extent5].[branch_no] = @p_branchNo) AND ([Extent1].[item_no] = [Extent5].[item_no])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_branch_info] AS [Extent6] ON [Extent4].[branch_no] = [Extent6].[branch_no]");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent7] ON ('S1' = [Extent7].[type_no]) AND ([Extent1].[pro_code1] = [Extent7].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent8] ON ('S2' = [Extent8].[type_no]) AND ([Extent1].[pro_code2] = [Extent8].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent9] ON ('S3' = [Extent9].[type_no]) AND ([Extent1].[pro_code3] = [Extent9].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent10] ON ('S2' = [Extent10].[type_no]) AND ([Extent1].[pro_code2] = [Extent10].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent11] ON ('S5' = [Extent11].[type_no]) AND ([Extent1].[pro_code5] = [Extent11].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent12] ON ('S6' = [Extent12].[type_no]) AND ([Extent1].[pro_code6] = [Extent12].[code_id])");
            sbSql.Append(" LEFT OUTER JOIN [dbo].[t_im_check_bak] AS [Extent13] ON ([Extent13].[branch_no] = @p_branchNo) AND ([Extent13].[sheet_no] = @p_checkNo) AND ([Extent1].[item_no] = [Extent13].[item_no])");
            sbSql.Append(" WHERE");
            // Results are limited to the codes in the temp table and to items that are
            // stock-managed or bundled ('1' or 'P'); an effective sale_flag of '2' (branch value,
            // else item value) is excluded, while a null effective sale_flag passes.
            sbSql.Append(" Extent1.item_no in (select item_no from #temp_items_cp) and");
            //条件中为什么要加上combine_sta='P'，有的捆绑商品stock_type设为了'P'，导致查询不到，所以这里条件也加上combine_sta='P'
            sbSql.Append("  ([Extent1].[item_stock] = '1' OR [Extent1].[combine_sta] IN ('1','P')) AND ( NOT (('2' = (CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END)) AND (CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END IS NOT NULL)))");
            return sbSql.ToString();
        }

        /// <summary>
        /// Unlike GetImportNo, the header flag comes from the caller, so the names are the file's
        /// headers when it is true and whatever the reader generates otherwise; a missing file
        /// returns an empty list and an empty file or unknown extension throws ArgumentException.
        /// </summary>
        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            List<string> columns = new List<string>();//最终结果集
            if (!File.Exists(filePath)) return columns;

            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            foreach (DataColumn dc in dt.Columns)
            {
                columns.Add(dc.ColumnName);
            }
            return columns;
        }


        #region 拼接打印信息

        /// <summary>
        /// The HTML is stored in printDto.content rather than returned; width, font size and title
        /// from printDto are inserted as given, while text from the sheet is HTML-encoded.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, CRMasterDTO master, List<CRDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            //单据信息
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A missing approval time prints as an empty value.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totalRealQty = 0;
            //表身数据
            foreach (var detail in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                // Each quantity is rounded to two places with Math.Round's default to-even rule,
                // and a null real_qty becomes 0 through Convert.ToDecimal(object).
                sb.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds the rounded values: 1.234 and 2.345 print as 1.23 and 2.34 and
                // total 3.57.
                totalRealQty = totalRealQty + Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            //表尾数据
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalRealQty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        #endregion 拼接打印信息

        #region 生成蓝牙打印数据
        /// <summary>
        /// 生成蓝牙打印数据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(CRMasterDTO master, List<CRDetailDTO> details)
        {
            // Builds the receipt as a byte list through BluetoothPrintHelper in order: title,
            // header lines, one two-line entry per detail, total, memo and signature lines.
            List<Byte> bytes = new List<Byte>();
            BluetoothPrintHelper print = new BluetoothPrintHelper();
            #region 打印单据头，单号，盘点单主要信息
            //打印标题
            bytes.AddRange(print.GetText("存货盘点单\n"));
            //打印单据信息
            StringBuilder sbContent = new StringBuilder();
            sbContent.Append(print.DashLine);
            sbContent.Append("No:" + master.sheet_no + "\n");
            sbContent.Append("调出:" + master.branch_name + "\n");
            sbContent.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sbContent.Append("审核人:" + master.confirm_manName + "\n");
            sbContent.Append("制单人:" + master.oper_name + "\n");

            //是否打印公司名称
            var isPrintCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (isPrintCorName)
            {
                //选择打印公司名称
                var cust = Repository.t_sys_customer.ToList();
                // Only the first t_sys_customer row supplies the company name; an empty table
                // prints an empty name.
                string corName = cust.Count > 0 ? cust[0].name : "";
                sbContent.Append("公司名称:" + corName + "\n");
            }

            sbContent.Append(print.DashLine);
            bytes.AddRange(print.GetText(sbContent.ToString()));
            #endregion 打印单据头，单号，盘点单主要信息
            #region 打印表身货号，品名，数量

            //打印列标题
            string leftStr = "货号/品名";
            string rightStr = "数量\n";
            bytes.AddRange(print.GetTwoColumn(leftStr, rightStr));

            decimal totalRealQty = 0;
            foreach (var detail in details)
            {

                bytes.AddRange(print.GetText(detail.item_no + "/" + detail.item_name + "\n"));
                StringBuilder sbRight = new StringBuilder();
                // Each line prints its quantity with two decimals, while the total below adds
                // values rounded with Math.Round as in the POS layout.
                sbRight.Append(Convert.ToDecimal(detail.real_qty).ToString("0.00"));
                bytes.AddRange(print.GetTwoColumn(string.Empty, sbRight.ToString() + "\n"));
                totalRealQty = totalRealQty + Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }

            bytes.AddRange(print.GetText(print.DashLine));

            //合计部分
            bytes.AddRange(print.GetTwoColumn("合计:", totalRealQty.ToString() + "\n"));

            #endregion 打印表身货号，品名，数量
            #region 打印表身尾部，备注、取货人确认、收货人确认

            bytes.AddRange(print.GetText("备注:" + master.memo + "\n"));
            bytes.AddRange(print.GetText("取货人签名:" + "\n\n\n\n"));
            bytes.AddRange(print.GetText("收货人签名:" + "\n\n\n\n"));
            #endregion 打印表身尾部，备注、取货人确认、收货人确认
            //拼接所有的数据做为一个数据流
            var content = Encoding.UTF8.GetString(bytes.ToArray());
            // The result is the helper's bytes decoded as UTF-8, so what GetText and GetTwoColumn
            // return has to be UTF-8 text to come through unchanged.
            return content;
        }
        #endregion 生成蓝牙打印数据


        #region GetImportNo2
        /// <summary>验证导入的数据是否满足条件</summary>
        /// <param name="items">导入的明细数据集</param>
        /// <param name="itemNo">当前导入的货号</param>
        /// <param name="validItems">验证过的数据</param>
        /// <param name="msg">验证后提示的消息</param>
        /// <returns></returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Returns the number of usable candidates, or 0 with msg set on failure; msg is left
            // untouched when the result is positive.
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // Only a single candidate gets the specific messages, and status is checked only in
            // this case; with several candidates just the filter below applies.
            if (queryItems.Count == 1)
            {
                var item = queryItems.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许盘点！", itemNo);
                    return 0;
                }
                //无库存管理的商品同时非捆绑的商品，不允许保存，提示 “商品xxx的商品不管理库存且非捆绑商品，禁止发生盘点业务”
                //存货盘点允许无库存管理同时是捆绑的商品
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // Keeps candidates that are not retired and are stock-managed or bundled ('1' or 'P'):
            // of two candidates where one has sale_flag "2", the method returns 1.
            validItems = queryItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P"))
                .ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        #endregion GetImportNo2
        #region GetValidItems
        /// <summary>验证导入的数据是否满足条件</summary>
        /// <param name="items">导入的明细数据集</param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items whose sale_flag is not "2" and that have item_stock "1" or combine_sta
            // "1"; a null list throws ArgumentNullException from Where.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))
                .ToList();
            return validItems;
        }
        #endregion GetValidItems
        #region CheckItemIsValid
        /// <summary>验证导入的商品是否满足条件</summary>
        /// <param name="item">导入的明细数据集</param>
        /// <returns></returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in order status, stock or bundle, sale_flag, and the first failure sets
            // msg: an item with status "0" and sale_flag "2" reports only the "不允许盘点" message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许盘点！", item.item_no);
                return false;
            }
            //无库存管理的商品同时非捆绑的商品，不允许保存，提示 “商品xxx的商品不管理库存且非捆绑商品，禁止发生盘点业务”
            //存货盘点允许无库存管理同时是捆绑的商品
            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion CheckItemIsValid

        #region 私有方法

        /// <summary>
        /// 查询时获取查询条件字段对应的查询排序表达式
        /// </summary>
        /// <param name="order">查询条件字段</param>
        /// <returns></returns>
        protected override System.Func<CRDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Starts from the base class's ordering and replaces it only for the keys listed; any
            // other key, or null, keeps the base result, and matching is case-sensitive.
            var orderByProperty = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_no":
                    orderByProperty = e => e.item_no;
                    break;
                case "item_subno":
                    orderByProperty = e => e.item_subno;
                    break;
                case "item_name":
                    orderByProperty = e => e.item_name;
                    break;
                case "unit_no":
                    orderByProperty = e => e.unit_no;
                    break;
                case "item_size":
                    orderByProperty = e => e.item_size;
                    break;
                case "item_brandname":
                    orderByProperty = e => e.item_brandname;
                    break;
                case "real_qty":
                    orderByProperty = e => e.real_qty;
                    break;
                case "sale_price":
                    orderByProperty = e => e.sale_price;
                    break;
                case "sale_total":
                    orderByProperty = e => e.sale_total;
                    break;
                case "memo":
                    orderByProperty = e => e.memo;
                    break;
            }
            return orderByProperty;
        }

        protected CRItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // spec and tax are taken from the purchase fields and cost_price from avg_cost; both
            // stock figures are carried over separately.
            var tempInfo = new CRItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                item_brandname = item.item_brandname,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,//表身库存数 
                cr_stock_qty = item.cr_stock_qty//表头库存数
            };
            return tempInfo;
        }

        protected CRDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new detail line starts with real_qty 0 and an empty memo, and its stock_qty is
            // filled from cr_stock_qty rather than from the item's stock_qty.
            var tempInfo = new CRDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_brandname = item.item_brandname,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                sale_price = item.sale_price,
                valid_days = item.valid_days,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                stock_type = item.stock_type,
                memo = "",
                stock_qty = item.cr_stock_qty,
                cr_stock_qty=item.cr_stock_qty
            };
            return tempInfo;
        }



        #endregion 私有方法
        #region 新增查询批次
        /// <summary>
        /// 加载批次，查询BarCode表数据
        /// </summary>
        /// <param name="stockNo">当前单据分店编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作的操作员</param>
        /// <param name="curStockNo">当前操作员操作的分店</param>
        /// <param name="itemDTO">商品DTO</param>
        /// <returns>查询找到的数量</returns>
        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo, out ItemBarcodeDTO itemDTO, ref string msg)
        {
            // Returns 0 with msg set when nothing is found, 1 with itemDTO set to the single
            // match, or the match count with itemDTO left null when several batches match.
            itemDTO = null;
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            var queryable = GetLikeQueryableBarcodes(stockNo, queryParams, curOperId, curStockNo);
            var list = queryable.ToList();
            int count = list.Count();
            if (count == 0)
            {
                msg = "没有找到该批次信息!";
                return 0;
            }
            if (count == 1)
            {
                var item = list.First();
                itemDTO = item;
                return 1;
            }
            return list.Count;
        }


        #endregion 新增查询批次
    }
}
