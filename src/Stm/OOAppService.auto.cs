/*
 * Implements the sheet-specific hooks of a document application service whose base class drives
 * saving, approving, listing and importing of sheets stored as a t_im_sheet_master row plus
 * t_im_sheet_detail rows. On save, the base calls CreateNewMaster or CreateApproveMaster and
 * CreateDetail to turn DTOs into entities. BeforeNewSave and BeforeUpdateSave then recompute each
 * line amount before the base code runs. Item lookup, scan, selection and import all use the same
 * stock and sale-flag rule and the same empty expression conditions. Prices are filled by
 * getItemPriceBase with price type "3" for price and "2" for sale_price. GetImportData builds one
 * SQL query from an uploaded sheet, matches rows back to items, and writes an Excel list of
 * identifiers it could not match.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService
    {
#pragma warning disable
        /// <summary>
        /// Settings service created in the constructor. Its only use here is ReasonMust, which
        /// forwards to it.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Stm.Contract.IOOSetting _ooSetSrv;
        /// <summary>
        /// Sheet number service created in the constructor. CreateNewMaster asks it for a number of
        /// type "OO" for the operator's branch each time a new master is built.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv;
#pragma warning restore

        #region Constructor

        /// <summary>
        /// Passes an OOValidator to the base constructor. The Validator property later casts the
        /// base SheetValidator back to IOOValidator, so whatever is passed here must implement that
        /// interface or the property throws InvalidCastException.
        /// </summary>
        public OOAppService()
            : base(new EVMETOR.ESHOP5.Domain.Stm.Implement.OOValidator())
        {
            _ooSetSrv = new EVMETOR.ESHOP5.Domain.Stm.Implement.OOSetting();
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        }

        #endregion //Constructor


        /// <summary>
        /// 验证器
        /// </summary>
        protected virtual EVMETOR.ESHOP5.Domain.Stm.Contract.IOOValidator Validator
        {
            get
            {
                // A reference cast: a validator of another type throws InvalidCastException, while
                // a null SheetValidator yields null.
                return (EVMETOR.ESHOP5.Domain.Stm.Contract.IOOValidator)this.SheetValidator;
            }
        }

        /// <summary>
        /// Overwrites every detail's sub_amt with valid_price × real_qty, counting a null factor as
        /// zero, before the base save runs, so any sub_amt sent by the client is discarded. For
        /// example, price 2.5 and qty 4 give 10, and a null qty gives 0. A null details list makes
        /// the foreach throw NullReferenceException.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var p in details)
            {
                p.sub_amt = (p.valid_price ?? 0M) * (p.real_qty ?? 0M);
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Replaces null added or updated lists with empty ones, and those replacements are what
        /// reach the base, so the base always receives non-null lists for them. sub_amt is
        /// recomputed as valid_price × real_qty on the full details list and on the added and
        /// updated lists. Deleted lines are left alone. A line found in two lists is simply
        /// computed twice with the same result.
        /// </summary>
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            foreach (var p in details)
            {
                p.sub_amt = (p.valid_price ?? 0M) * (p.real_qty ?? 0M);
            }
            foreach (var p in addedDetails)
            {
                p.sub_amt = (p.valid_price ?? 0M) * (p.real_qty ?? 0M);
            }
            foreach (var p in updatedDetails)
            {
                p.sub_amt = (p.valid_price ?? 0M) * (p.real_qty ?? 0M);
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Builds the master for a brand-new sheet and returns null when no DTO is given. Branch,
        /// operator, memo, supplier, date, time stamp, db_no and reason_no come from the DTO,
        /// except oper_id, which comes from the caller. A fresh sheet number is requested each
        /// call. The sheet starts unapproved with order status Not and trans_no "OO".
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(OOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var sheetMst = new t_im_sheet_master();

            sheetMst.branch_no = dto.branch_no;
            sheetMst.order_man = dto.order_man;
            sheetMst.memo = dto.memo;
            sheetMst.supcust_no = dto.sup_no;
            sheetMst.oper_date = dto.oper_date;
            sheetMst.oper_id = operId;
            sheetMst.time_stamp = dto.time_stamp;
            // The number is generated for the caller's branchNo, which is also stored in
            // branch_flag, not for dto.branch_no. The two may differ.
            sheetMst.sheet_no = this._sheetNoSrv.GetSheetNo("OO", branchNo);
            sheetMst.branch_flag = branchNo;
            sheetMst.approve_flag = ApproveFlag.NotApproved;
            sheetMst.order_status = OrderStatus.Not;
            sheetMst.db_no = dto.db_no;
            sheetMst.reason_no = dto.reason_no;
            sheetMst.trans_no = "OO";
            return sheetMst;
        }



        /// <summary>
        /// 处理编辑时的返回Dto信息
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the modifier name and the stored time stamp are copied back. The client needs
            // the new time stamp to send with its next save.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO to an entity tied to sheetNo. dto.price lands in valid_price, the
        /// field the before-save hooks multiply by real_qty. The copied sub_amt is therefore
        /// replaced when the sheet is saved. A null dto throws NullReferenceException on the first
        /// property read.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, OODetailDTO dto)
        {
            var d = new t_im_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.sale_price = dto.sale_price;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sheet_no = sheetNo;
            d.item_barcode = dto.item_barcode;
            d.produce_date = dto.produce_date;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_date = dto.valid_date;
            d.valid_price = dto.price;
            return d;
        }



        /// <summary>
        /// Builds the master used for approval and returns null when no DTO is given. It carries
        /// the identifying and business fields from the DTO, the DTO's time stamp, the caller as
        /// confirm_man, the current time as work_date, and the Approved flag.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(OOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var sheetMst = new t_im_sheet_master();
            //审核部分业务字段值
            sheetMst.sheet_no = dto.sheet_no;
            sheetMst.branch_no = dto.branch_no;
            sheetMst.d_branch_no = dto.d_branch_no;
            sheetMst.voucher_no = dto.voucher_no;
            sheetMst.db_no = dto.db_no;
            sheetMst.supcust_no = dto.sup_no;
            sheetMst.order_man = dto.order_man;
            sheetMst.time_stamp = dto.time_stamp;
            sheetMst.confirm_man = operId;
            // DateTime.Now is the server's local clock, not UTC.
            sheetMst.work_date = DateTime.Now;
            sheetMst.approve_flag = ApproveFlag.Approved;
            return sheetMst;
        }

        //审核返回信息
        protected override void DealApproveReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies work_date and time_stamp from the approved master rather than from the
            // request, so the client sees the values actually stored, and marks the DTO as
            // approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Reads "type" through dynamic and calls ToObject&lt;string&gt;() on it, so the stored
        /// value must expose that method, otherwise a runtime binder exception is thrown. Only type
        /// "0" adds the base branch/area conditions. Any other value, or a missing key (which
        /// becomes ""), returns an empty list and so adds no restriction.
        /// </summary>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var expList = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if (("0").Equals(type))
            {
                expList.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return expList;
        }

        /// <summary>
        /// Ignores the master and returns a blank DTO, so the base fills whatever it needs itself.
        /// </summary>
        protected override OOMasterDTO GetMasterDTO(EVMETOR.ESHOP5.Entity.t_im_sheet_master master)
        {
            return new OOMasterDTO();
        }

        /// <summary>
        /// Loads every detail row of the sheet with one SQL call, sorts the whole list, records the
        /// full count in total, and only then cuts a page. If either pageIndex or pageSize is null,
        /// the complete sorted list is returned. A null or empty sheetNo throws
        /// ArgumentNullException.
        /// </summary>
        public override List<OODetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // Zero is accepted and handled like page 1 by the Math.Max at the Skip.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<OODetailDTO> lst = new List<OODetailDTO>();

            //by sql
            List<OODetailDTO> lstBySql = this.GetDetailBySql(sheetNo);
            if (lstBySql != null && lstBySql.Any())
            {
                lst.AddRange(lstBySql);
            }

            // Sorting is applied to the whole list. total is the full row count, and then the
            // page (from 1) is taken.
            lst = this.OrderByDetailDTOList(lst)(sort)(asc);
            total = lst.Count;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Skip is (pageIndex − 1) × pageSize, floored at zero. For example, pageIndex 3
                // and pageSize 20 skip 40 rows and take 20, while pageIndex 0 or 1 both start at
                // row 0.
                lst = lst.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }

            return lst;
        }

        /// <summary>
        /// Prefixes the base export file name with the fixed sheet title, so exported detail files
        /// carry the sheet kind in their name.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "库存调整单" + fileName;
            return fileName;
        }

        /// <summary>
        /// Builds its name from base.GenerateItemDetailsExportFileName with the same prefix. For
        /// one sheetNo it therefore yields exactly the same name as
        /// GenerateItemDetailsExportFileName above.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "库存调整单" + fileName;
            return fileName;
        }

        /// <summary>
        /// Fills a reference item's price and sale price. The type-"3" price is looked up for the
        /// "branchNo" query parameter, or "" when it is absent. The type-"2" sale price is looked
        /// up for the login branch. Only the first returned entry is used, and an empty result
        /// leaves the existing value untouched. branchNo is dynamic, so the getItemPriceBase call
        /// is bound at run time.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> lstItemPrice = this.getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "3");
            List<PriceDTO> lstItemSalePrice = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            if (lstItemPrice.Any())
            {
                obj.price = lstItemPrice.First().price;
            }
            if (lstItemSalePrice.Any())
            {
                obj.sale_price = lstItemSalePrice.First().price;
            }
        }

        /// <summary>
        /// Sets stock_qty from getBranchStockQty for the "branchNo" query parameter, with "" used
        /// when the key is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Requires a "loginBranchNo" entry holding a string. A missing key throws
        /// KeyNotFoundException, and another type throws InvalidCastException. The values are
        /// passed to the base overload in its own argument order: items, to-branch, from-branch,
        /// stock branch.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string stockNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> lstSchemePrice = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, stockNo);
            return lstSchemePrice;
        }

        /// <summary>
        /// Sums the nullable quantity and amount columns of all lines into a single row labelled as
        /// the total, with nulls counted as zero. For example, real_qty values 3 and null give 3.
        /// Exactly one footer row is returned in every case.
        /// </summary>
        public override List<OODetailDTO> GetFooterDTO(List<OODetailDTO> details)
        {
            List<OODetailDTO> footer = new List<OODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal decLarge, decReal,  sub_amt, sale_total, tax_amt, sale_price, not_tax_amt;
                decLarge = 0;
                decReal = 0;
                sub_amt = 0;
                sale_total = 0;
                tax_amt = 0;
                sale_price = 0;
                not_tax_amt = 0;
                foreach (var p in details)
                {
                    decLarge = decLarge + (p.large_qty ?? 0);
                    decReal = decReal + (p.real_qty ?? 0);
                    sub_amt = sub_amt + (p.sub_amt ?? 0);
                    sale_total = sale_total + (p.sale_total ?? 0);
                    tax_amt = tax_amt + (p.tax_amt ?? 0);
                    sale_price = sale_price + (p.sale_price ?? 0);
                    not_tax_amt = not_tax_amt + (p.not_tax_amt ?? 0);
                }
                OODetailDTO footDTO = new OODetailDTO();
                footDTO.item_no = "合计";
                footDTO.large_qty = decLarge;
                footDTO.real_qty = decReal;
                footDTO.sub_amt = sub_amt;
                footDTO.sale_total = sale_total;
                footDTO.tax_amt = tax_amt;
                footDTO.not_tax_amt = not_tax_amt;
                footer.Add(footDTO);
            }
            // Reached only when details is null or empty. The footer is then just the label with
            // all amounts left unset.
            if (footer.Count == 0)
            {
                OODetailDTO footDTO = new OODetailDTO();
                footDTO.item_no = "合计";
                footer.Add(footDTO);
            }
            return footer;
        }

        #region 载入货号和扫描并 需要重新写where条件

        //原本基类中的where条件，基本是账套类的，需要重写where条件；
        protected override List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // CreateBaseWhereExpr returns an empty list, so item entry adds no expression
            // conditions of its own.
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Both price lookups use stockNo, and the branchNo value read above plays no part. The
        /// sale price is assigned only inside the type-"3" branch using First(). When an item has a
        /// type-"3" price it must also have a type-"2" price, or InvalidOperationException is
        /// thrown.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> lstItemPrice = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            List<PriceDTO> lstItemSalePrice = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (lstItemPrice.Any())
            {
                item.price = lstItemPrice.First().price;
                item.sale_price = lstItemSalePrice.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scanning uses the same empty condition list as item entry.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item selection uses the same empty condition list as item entry.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fetches both price types for all items in two batched calls instead of one call per
        /// item. Every item must have a type-"3" entry, because First() throws
        /// InvalidOperationException otherwise. A missing type-"2" entry just leaves sale_price as
        /// it was. GetImportData calls this on the items its SQL returned.
        /// </summary>
        public override void CompletePriceInfo(List<OODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                var itemNo = p.item_no;
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                var salePrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }
        #endregion


        #region 从Excel或Txt读取明细  需要重新写where条件

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import uses the same empty condition list, so the import SQL built in GetImportData
            // holds all the real filtering.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 根据导入文件构建订货单明细
        /// </summary>
        /// <param name="filePath">Excel或Txt文件物理绝对路径</param>
        /// <param name="hasColumnHeader">Excel是否包含列头</param>
        /// <param name="columnMaps">Excel列列名到我们定义的列名的匹配关系</param>
        /// <returns>订货单明细列表</returns>
        public override List<OODetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
                                string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
                                out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // Reads the file into a DataTable and collects the distinct identifiers from the
            // column mapped to item_no. It then runs one SQL query to load matching items with
            // stock, prices and tax, and fills prices. Each identifier is matched back to an item
            // and merged with its sheet rows into detail DTOs. Identifiers that cannot be used are
            // written to an Excel file whose path is returned in txtFilePath, and excluded
            // categories are reported in invailditems.
            var ret = new List<OODetailDTO>();
            lstInvalidItemNo = new List<string>();
            var lstInvalidRow = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;

            // A missing file is not an error. The method returns an empty list with every out
            // value already set to empty.
            if (!File.Exists(filePath)) return ret;
            DataTable table = null;
            string ext = Path.GetExtension(filePath);
            ext = ext.ToLower();
            // The extension is lower-cased first, so ".XLS" and ".Xlsx" are accepted. Any other
            // extension leaves table null and ends in the "no data" ArgumentException below.
            if (ext == ".xls" || ext == ".xlsx")
            {
                table = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (ext == ".txt")
            {
                table = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (table == null || table.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Without a mapping to item_no nothing can be matched, so an empty list is returned
            // without error. The barcode mapping is optional and is read only for items whose
            // stock_type is "P".
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var barcodeMap = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (mapItemNo == null) return ret;
            var sourceItemNoCol = mapItemNo.source;
            // Duplicates are removed here, so each identifier is looked up once even when it
            // appears in many rows. All rows sharing it are gathered again later.
            var itemNos = table.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();
            //根据自动转换规则，排除商品列表
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            // A non-empty "requirePlace" parameter adds the storage-place and combined-item CTEs
            // and makes place_no and place_name real columns.
            var hasPlace = !string.IsNullOrEmpty(requirePlace);

            #region 只换算非必拆组及库存≤0

            var quantityMap = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            //是否增加订货数量列
            if (quantityMap != null)
            {
                // Adds the mapped quantity column when the file lacks it, so reading that source
                // column on any row finds a column (holding DBNull) instead of throwing.
                if (!table.Columns.Contains(quantityMap.source))
                {
                    table.Columns.Add(quantityMap.source);
                }
            }

            #endregion

            #region where语句

            // The query text and its where clause are built separately and joined only at
            // execution. Starting the clause with "where 1=1" lets every later condition begin
            // with "and".
            var querySql = new StringBuilder();
            var sqlWhere = new StringBuilder(" where 1=1 ");

            //库存
            querySql.AppendLine(";with stockQty as (");
            // Totals stock and averages avg_cost per item across every branch whose number shares
            // its first four characters with @stockNo. For example, branches "0101A" and "0101B"
            // are added together under "0101".
            querySql.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            //以机构仓的省分公司为条件
            querySql.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            querySql.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            querySql.AppendLine(")");
            if (hasPlace)
            {
                // Keeps one storage place per item at branch @stockNo: the first when ordered by
                // item, place status and place number.
                querySql.AppendLine(",imStock as(");
                querySql.AppendLine("select * from (");
                querySql.AppendLine("	SELECT ");
                querySql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                querySql.AppendLine("		AS RowNo,");
                querySql.AppendLine("	item_no = a.item_no,");
                querySql.AppendLine("	place_no = p.place_no,");
                querySql.AppendLine("	place_name = p.place_name,");
                querySql.AppendLine("	branch_no = a.branch_no,");
                querySql.AppendLine("	status = p.status");
                querySql.AppendLine("	from t_im_stock_target a");
                querySql.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                querySql.AppendLine("	)t");
                querySql.AppendLine("where t.RowNo=1");
                querySql.AppendLine(")");


                // Keeps one combination row per item, limited to combinations whose combined item
                // has combine_sta '4' and a stock row at @stockNo.
                querySql.AppendLine(",combItemDis as(select * from (");
                querySql.AppendLine("	SELECT ");
                querySql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                querySql.AppendLine("		AS RowNo,");
                querySql.AppendLine("	item_no = a.item_no,");
                querySql.AppendLine("	comb_item_no = a.comb_item_no,");
                querySql.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");
                querySql.AppendLine("	from t_bd_item_combsplit a");
                querySql.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'" /*捆绑商品*/);
                querySql.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                querySql.AppendLine("	)t");
                querySql.AppendLine("where t.RowNo=1");
                querySql.AppendLine(")");
            }

            // Quantity and amount columns are selected as fixed zeros. The real values come from
            // the imported rows when each detail DTO is refreshed later.
            querySql.AppendLine("select ");

            querySql.AppendLine("item_no = i.item_no,");
            querySql.AppendLine("item_name = i.item_name,");
            querySql.AppendLine("item_subno = i.item_subno,");
            querySql.AppendLine("item_size = i.item_size,");
            querySql.AppendLine("item_price = i.price,");
            querySql.AppendLine("item_sup_flag = i.item_sup_flag,");
            querySql.AppendLine("item_rem = i.item_rem,");
            querySql.AppendLine("item_supcust = i.item_supcust,");
            querySql.AppendLine("item_clsno = i.item_clsno,");
            querySql.AppendLine("item_brand = i.item_brand,");
            querySql.AppendLine("unit_no = i.unit_no,");
            querySql.AppendLine("valid_days = i.valid_days,");
            querySql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            querySql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            querySql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            querySql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            querySql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            querySql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            querySql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            querySql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            querySql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            querySql.AppendLine("main_supcust = i.main_supcust,");
            querySql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            querySql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            querySql.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // With tax display enabled, each tax is computed by dbo.fn_get_item_tax for @stockNo
            // and today's date. Purchase tax is passed '1' and sale tax '0', and tax repeats the
            // purchase value. Otherwise the item's stored rates are used, with null read as zero.
            if (_sysSetSrv.TaxShow())
            {
                querySql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                querySql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                querySql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                querySql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                querySql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                querySql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            querySql.AppendLine("combine_sta = i.combine_sta,");
            querySql.AppendLine("item_stock = i.item_stock,");
            querySql.AppendLine("status = i.status,");
            querySql.AppendLine("try_flag = i.try_flag,");
            querySql.AppendLine("stock_type = i.stock_type,");
            querySql.AppendLine("product_area = i.product_area,");
            querySql.AppendLine("package_ratio = i.package_ratio,");
            querySql.AppendLine("branch_no = ISNULL(p.branch_no,''),");

            querySql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            // A branch price row wins when present. Otherwise the item's own price is used, except
            // that a branch whose trade_type is '8' gets 0 for price, base_price and sale_price.
            // The other price columns fall back to the item value with no such rule.
            querySql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            querySql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            querySql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            querySql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            querySql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            querySql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            querySql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            querySql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            querySql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            querySql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            querySql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            querySql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            querySql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            querySql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            querySql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            querySql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            querySql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");


            // my_stock and cost_price come from the four-character branch group totals, and
            // default to zero when the item has no stock row.
            querySql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            querySql.AppendLine("other_stock=0.00,");
            querySql.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");

            querySql.AppendLine("not_sale_days = i.not_sale_days,");
            if (hasPlace)
            {
                querySql.AppendLine("place_no = iss.place_no, ");
                querySql.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                querySql.AppendLine("place_no = '', ");
                querySql.AppendLine("place_name = '',");
            }
            querySql.AppendLine("box_conn_qty = i.box_conn_qty,");
            querySql.AppendLine("large_qty = 0.00,");
            querySql.AppendLine("real_qty = 0.00,");
            querySql.AppendLine("send_qty = 0.00,");
            querySql.AppendLine("sub_amt = 0.00,");
            querySql.AppendLine("sale_total = 0.00,");
            querySql.AppendLine("tax_amt = 0.00,");
            querySql.AppendLine("memo = ''");

            querySql.AppendLine("from t_bd_item_info i");
            // An inner join on the branch row for @stockNo. If that branch does not exist the
            // query returns no rows, and every identifier in the file ends up in the invalid list.
            querySql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            // @branchNo is bound to the same stockNo value below, so this join uses the same
            // four-character group the stockQty CTE was built for.
            querySql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            querySql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (hasPlace)
            {
                querySql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                querySql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            querySql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            querySql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            querySql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            querySql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            querySql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            querySql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            querySql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            querySql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            querySql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            querySql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            querySql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            #region where隶属于基础信息相关的
            // Builds a quoted, comma-separated list for SQL IN clauses, doubling each single quote
            // inside a value. For example, A'1 becomes 'A''1', and a null value becomes ''.
            var itemWhere = new StringBuilder();
            int k = 0;
            foreach (var item in itemNos)
            {
                var safeItem = (item ?? "").Replace("'", "''");
                if (k == 0)
                {
                    itemWhere.Append(string.Format("'{0}'", safeItem));
                }
                else
                {
                    itemWhere.Append(string.Format(", '{0}' ", safeItem));
                }
                k++;
            }
            // ImportChoose returns true in this class, so the else branch applies only when a
            // subclass overrides it.
            if (this.ImportChoose)
            {
                // A missing "primaryKey" means "0". A non-numeric value makes Convert.ToInt32
                // throw FormatException.
                var primaryKey = dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0";
                //寻找优先使用的货号类型
                var choosed = this.GetImportChooseFlag(Convert.ToInt32(primaryKey));
                // The group starts with the false test "1 = 2" so every chosen match can be added
                // with "or". One match makes the group true for rows matching by item number, sub
                // number or barcode, as the flag selects.
                sqlWhere.Append("and ( 1 = 2 ");
                switch (choosed)
                {
                    case ImportChooseFlag.item_no:
                        sqlWhere.AppendFormat(" or i.item_no in ({0}) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.item_subno:
                        sqlWhere.AppendFormat(" or i.item_subno in ({0}) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.item_no_subno:
                        sqlWhere.AppendFormat(" or i.item_no in ({0}) ", itemWhere.ToString());
                        sqlWhere.AppendFormat(" or i.item_subno in ({0}) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.barcode:
                        sqlWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.barcode_item_no:
                        sqlWhere.AppendFormat(" or i.item_no in ({0}) ", itemWhere.ToString());
                        sqlWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.barcode_item_subno:
                        sqlWhere.AppendFormat(" or i.item_subno in ({0}) ", itemWhere.ToString());
                        sqlWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemWhere.ToString());
                        break;
                    case ImportChooseFlag.barcode_item_subno_no:
                        sqlWhere.AppendFormat(" or i.item_no in ({0}) ", itemWhere.ToString());
                        sqlWhere.AppendFormat(" or i.item_subno in ({0}) ", itemWhere.ToString());
                        sqlWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemWhere.ToString());
                        break;
                    default:
                        sqlWhere.AppendFormat(" or i.item_no in ({0}) ", itemWhere.ToString());
                        break;
                }
                sqlWhere.Append(" ) ");
            }
            else
            {
                sqlWhere.AppendFormat("and (i.item_no in ({0}))", itemWhere.ToString());
            }
            #endregion where隶属于基础信息相关的

            #region WHERE之商品数据权限
            // Applies item data rights only when price data authorization is switched on. Holding
            // any purchase_price right skips every brand and category filter. Without it, each
            // brand right and each category right with entries narrows the rows further.
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                var rights = _grantSrv.GetDataRights(currentOperId);
                if (rights.Count > 0)
                {
                    if (!rights.Exists(e => e.dataRightType == Domain.Admin.Contract.DataRightType.purchase_price))           //不是进货护展,才有商品数据权限
                    {
                        foreach (var r in rights)
                        {
                            if (r.dataRightType == Domain.Admin.Contract.DataRightType.item_brand)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    //在使用一级码控制品牌编码的情况下使用一级权限过滤
                                    var bransOneLevelFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (bransOneLevelFlag == "1")
                                    {
                                        sqlWhere.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", r.typeList));
                                    }
                                    else
                                    {
                                        var itemBand = new List<string>();
                                        foreach (var p in r.typeList)
                                        {
                                            if (string.IsNullOrEmpty(p)) continue;
                                            if (p.Length >= 1 && !itemBand.Contains(p.Substring(0, 1)))
                                            {
                                                itemBand.Add(p.Substring(0, 1));
                                            }
                                            if (p.Length >= 2 && !itemBand.Contains(p.Substring(0, 2)))
                                            {
                                                itemBand.Add(p.Substring(0, 2));
                                            }
                                        }
                                        sqlWhere.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", itemBand));
                                    }
                                }
                            }
                            if (r.dataRightType == Domain.Admin.Contract.DataRightType.item_cls)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    // Category codes use the same one- and two-character prefix
                                    // rule as brands. For example, "0302" adds '0' and '03'.
                                    var itemCls = new List<string>();
                                    foreach (var p in r.typeList)
                                    {
                                        if (string.IsNullOrEmpty(p)) continue;
                                        if (p.Length >= 1 && !itemCls.Contains(p.Substring(0, 1)))
                                        {
                                            itemCls.Add(p.Substring(0, 1));
                                        }
                                        if (p.Length >= 2 && !itemCls.Contains(p.Substring(0, 2)))
                                        {
                                            itemCls.Add(p.Substring(0, 2));
                                        }
                                    }
                                    sqlWhere.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", itemCls));
                                }
                            }
                        }
                    }

                }
                else
                {
                    querySql.Clear();
                }
            }

            #endregion WHERE之价库权限

            #region WHERE之商品订货控制方式

            //排除不存在的商品
            var notExists = string.Empty;
            // A separate query finds the requested item numbers that the final filter will
            // exclude, so the user can be told why. It matches on item_no only, not sub numbers or
            // barcodes.
            var ids = new StringBuilder();
            ids.AppendLine("select");
            ids.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            ids.AppendLine("from t_bd_item_info i");
            ids.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            ids.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNos.Select(x => (x ?? "").Replace("'", "''")))));
            var intemInfoLsts = Repository.QueryReadUncommitted<InnerItemInfo>(ids.ToString(), new SqlParameter[] { });
            if (intemInfoLsts == null || intemInfoLsts.Count() <= 0)
            {
                notExists = string.Empty;
            }
            else
            {
                string itemNo_nexist = string.Empty;
                string item_stock_notallow = string.Empty;
                string item_try_notallow = string.Empty;
                string item_notsal_notallow = string.Empty;
                notExists = string.Empty;
                // Each excluded item is reported in exactly one category, checked in order. The
                // first is "not stock-managed and not combine_sta '1'". Only items that pass it
                // can land in the sale_flag "2" category.
                foreach (var info in intemInfoLsts)
                {
                    //改为库存调整下允许空中，非捆绑商品及不管理库存的且已淘汰的商品允许，试销，停销，其它的允许
                    if (info.item_stock != "1" && info.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(item_stock_notallow))
                        {
                            item_stock_notallow = "<br>不管理库存并且非捆绑商品：";
                        }
                        item_stock_notallow += string.Format("{0},", info.item_no);
                        continue;
                    }
                    else if (info.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(item_notsal_notallow))
                        {
                            item_notsal_notallow = "<br>已淘汰：";
                        }
                        item_notsal_notallow += string.Format("{0},", info.item_no);
                        continue;
                    }
                }
                if (!string.IsNullOrWhiteSpace(itemNo_nexist))
                {
                    itemNo_nexist = itemNo_nexist.Substring(0, itemNo_nexist.Length - 1);
                    notExists = notExists + itemNo_nexist + "。";
                }
                // Each category string ends with a comma after its last item number. The comma is
                // cut and "。" appended, so a category listing A and B ends as "A,B。" after its
                // heading.
                if (!string.IsNullOrWhiteSpace(item_stock_notallow))
                {
                    item_stock_notallow = item_stock_notallow.Substring(0, item_stock_notallow.Length - 1);
                    notExists = notExists + item_stock_notallow + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_try_notallow))
                {
                    item_try_notallow = item_try_notallow.Substring(0, item_try_notallow.Length - 1);
                    notExists = notExists + item_try_notallow + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_notsal_notallow))
                {
                    item_notsal_notallow = item_notsal_notallow.Substring(0, item_notsal_notallow.Length - 1);
                    notExists = notExists + item_notsal_notallow + "。";
                }
            }
            // invailditems stays empty unless at least one category collected an item.
            if (!string.IsNullOrWhiteSpace(notExists))
            {
                invailditems = notExists;
            }

            // Keeps only stock-managed or combine_sta '1' items that are not sale_flag '2', the
            // complement of the exclusion query above. The same rule appears in GetValidItems and
            // GetExtraWhereSQL.
            sqlWhere.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");
            sqlWhere.Append(" AND i.sale_flag != '2' ");
            #endregion WHERE

            #region 取数并排序

            var filterItemNoTypeDesc = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType)) filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);


            List<OODetailDTO> lstItems = new List<OODetailDTO>();

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Both parameters carry stockNo, so the stock aggregation, branch price and place
            // lookups all refer to the same stock branch.
            sqlParams.Add(new SqlParameter("@stockNo", stockNo));
            sqlParams.Add(new SqlParameter("@branchNo", stockNo));
            lstItems = Repository.QueryReadUncommitted<OODetailDTO>(querySql.ToString() + sqlWhere.ToString(), sqlParams.ToArray());

            itemNos = itemNos.Distinct().ToList();

            var lstBarcode = new List<t_bd_item_barcode>();
            // Barcodes are loaded only for choose flags that match by barcode, and only for item
            // numbers the main query returned. GetFirstItem uses them as its last matching step.
            if (this.ImportChoose && lstItems != null && lstItems.Count > 0)
            {
                //寻找优先使用的货号类型
                var primaryKey = dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0";
                var choosed = this.GetImportChooseFlag(Convert.ToInt32(primaryKey));
                switch (choosed)
                {
                    case ImportChooseFlag.barcode:
                    case ImportChooseFlag.barcode_item_no:
                    case ImportChooseFlag.barcode_item_subno:
                    case ImportChooseFlag.barcode_item_subno_no:
                        {
                            var barcode_where = new StringBuilder();
                            int i = 0;
                            foreach (var item in lstItems)
                            {
                                string itemNo = (item.item_no ?? "").Replace("'", "''");
                                if (i == 0)
                                {
                                    barcode_where.Append(string.Format("'{0}'", itemNo));
                                }
                                else
                                {
                                    barcode_where.Append(string.Format(", '{0}' ", itemNo));
                                }
                                i++;
                            }
                            string barcode_sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", barcode_where.ToString());
                            sqlParams = new List<SqlParameter>();
                            lstBarcode = Repository.QueryReadUncommitted<t_bd_item_barcode>(barcode_sql, sqlParams.ToArray());
                        }
                        break;
                    default:
                        break;
                }
            }
            //complete price,cost,saleprice info
            this.CompletePriceInfo(lstItems, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            
            #endregion 取数并排序


            #endregion
            List<OODetailDTO> retItems = new List<OODetailDTO>();
            int lineId = 0;
            foreach (var itemNo in itemNos)
            {
                lineId++; // ExcelHelper.GenerateExcel 方法，水平线也算为一行，因此无条件先递增

                // Matches the trimmed identifier against item_no first, then item_subno, then
                // barcode, so a value that is both an item number and another item's barcode
                // resolves to the item number.
                var item = GetFirstItem(itemNo.Trim(), lstItems, lstBarcode);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRow.Add(lineId);
                    continue;
                }
                // filterItemNoType is a string of combine_sta codes checked with Contains. For
                // example, a filter of "14" rejects items whose combine_sta is "1" or "4", and
                // they are reported with their row number.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRow.Add(lineId);
                    continue;
                }

                //组合商品允许导入：以前是不允许的，从txt导入，正常
                var itemBarcode = string.Empty;
                OODetailDTO r = null;
                // Selects every sheet row whose identifier equals the untrimmed value, so all rows
                // for one identifier are merged into the matched item's lines.
                var rows = table.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                if (rows == null)
                {
                    continue;
                }
                foreach (var row in rows)
                {
                    Predicate<OODetailDTO> match;
                    // Items with stock_type "P" are keyed by item number plus the trimmed barcode
                    // from the row, so different barcodes give separate lines. All other items
                    // merge into one line per item number.
                    if (item.stock_type == "P")
                    {
                        itemBarcode = barcodeMap != null ? SIConverter.TryStr(row[barcodeMap.source]).Trim() : "";
                        match = e => e.item_no == item.item_no && SIConverter.TryStr(e.item_barcode).Trim() == itemBarcode;
                    }
                    else
                    {
                        match = e => e.item_no == item.item_no;
                    }

                    if (retItems.Exists(match))
                    {
                        // An existing line with the same key is reused, so the next matching row
                        // refreshes that same object again instead of adding a new line.
                        r = retItems.Find(match);
                    }
                    else
                    {
                        //清空上一个商品信息
                        r = new OODetailDTO();
                        // A new line starts from the looked-up item's data through Mapper.
                        r = this.Mapper(item, r);
                    }

                    var rowCollection = new List<DataRow>(new[] { row });

                    //根据配置列和取出数据,变换商品信息
                    RefreshImportDetailDTO(r, columnMaps, rowCollection);
                    // Checked again after the refresh so a new line is added once. Lines already
                    // in the list are not added twice.
                    if (!retItems.Exists(match))
                    {
                        retItems.Add(r);
                    }
                }
            }

            retItems.ForEach(r =>
            {
                ret.Add(r);
            });

            //按错误日志要求完成产生操作
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();

            if (lstInvalidItemNo.Count() > 0)
            {
                //生成错误文件
                //1.生成Excel文件
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var exportDirName = serverMapPath;
                var retFilePath = exportDirName + "\\" + fileName;
                txtFilePath = _exportDirName + "/" + fileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRow, retFilePath);
            }
            return ret;
        }

        /// <summary>
        /// 取第一个匹配的商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual OODetailDTO GetFirstItem(string itemNo, List<OODetailDTO> items, List<EVMETOR.ESHOP5.Entity.t_bd_item_barcode> lstBarcode = null)
        {
            // Matching ignores surrounding spaces on both sides. For example, " 6901" matches
            // item_no "6901 ". Items with a null item_no or item_subno are skipped in that step. A
            // null itemNo throws NullReferenceException.
            var first = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (first != null) return first;

            first = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (first != null) return first;

            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                // Collects every barcode row for the identifier, then returns the first item whose
                // number belongs to one of them, in the items list's order.
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    first = items.FirstOrDefault(p =>
                    {
                        return barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim());
                    });
                    if (first != null) return first;
                }
            }
            return null;
        }
        #endregion

        public override bool ImportChoose
        {
            get
            {
                //是否需要货号类型，普通单据均要求
                return true;
            }
        }

        #region 基本信息相关 BaseInfo
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Ignores its parameters and returns an empty list. Every Create*WhereExpr override
            // that delegates here therefore adds no expression conditions.
            var conditions = new List<Expression<Func<InnerItemInfo, bool>>>();
            return conditions;
        }
        #endregion


        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
              // Keeps items that are not sale_flag "2" and are either stock-managed or combine_sta
              // "1". This is the same rule the import SQL applies in its final where clause.
              var lst = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
              return lst;
        }


      

        protected override OOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // spec and tax take the purchase values, cost_price takes avg_cost, and only pro_code1
            // to pro_code6 are copied.
            OOItemDTO itemDTO = new OOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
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
                stock_qty = item.stock_qty,
            };
            return itemDTO;
        }

        protected override OODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // The detail starts with zero quantities and amounts and an empty memo. Prices,
            // purchase spec, purchase tax and avg_cost come from the item.
            OODetailDTO detailDTO = new OODetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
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
                stock_type = item.stock_type,
                product_area = item.product_area,
                valid_days = item.valid_days,

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                box_conn_qty = item.box_conn_qty,
            };
            return detailDTO;
        }


        /// <summary>
        /// 刷新订单数据
        /// </summary>
        protected override void FreshDeatil(OODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Uses the same price × quantity rule as the save hooks, treating nulls as zero, and
            // ignores every flag and amount argument. For example, price 3 and real_qty 5 give a
            // sub_amt of 15.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
        }



        #region 选择商品navigator


        #endregion




        /// <summary>
        /// 获取表格数据搜索时的额外条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {

            // Built for a query that aliases the item table as ii. It keeps stock-managed or
            // combine_sta '1' items that are not sale_flag '2'. It also drops any item that is a
            // component of a combine_sta '4' item.
            string extraSql = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";
            extraSql += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";

            return extraSql;
        }


        /// <summary>
        /// 载入商品界面根据条件载入商品
        /// </summary>
        /// <param name="type">品类：cls,品牌：brand,供应商：supply</param>
        /// <param name="id">参数编码</param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams">需要订货控制方式的下拉过滤过滤参数</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<OOItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            // The SQL comes from a builder chosen by type, one each for "cls", "brand" and
            // "supply". Any other type leaves the SQL text empty.
            var lstItem = new List<OOItemDTO>();
            total = 0;
            string strsql = string.Empty;
            switch (type)
            {
                case "cls":
                    strsql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    strsql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    strsql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? Convert.ToBoolean(SIConverter.TryBool(dicQueryParams["isItemExactMatch"])) : false;
            // A 13-character item number with no Chinese characters is kept as typed for an exact
            // query. Without exact match, 10 or more characters get a trailing % (prefix search).
            // Anything shorter, or containing Chinese, is wrapped in % on both sides. For example,
            // "6901234" becomes "%6901234%". Length is tested on the trimmed value while the
            // untrimmed one is used.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //13位条码按原值精确查询
            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            List<OOItemDTO> lst = null;
            List<SqlParameter> sqlPara = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };
            // Runs the chosen SQL with @branchno set to stockNo and @itemno set to the pattern
            // built above.
            lst = this.Repository.Database.SqlQuery<OOItemDTO>(strsql, sqlPara.ToArray()).ToList();
            lst = this.SortList(lst, dicQueryParams);
            //排除捆绑商品
            lst = lst.FindAll(x => x.combine_sta != "8");
            // The conversion copies only the listed fields and drops combine_sta, so the
            // combine_sta "8" filter has to run first. total counts the rows left after that
            // filter.
            lst = this.Convert2ItemDTO_New(lst);
            if (lst != null && lst.Count > 0)
            {
                total = lst.Count;
                lstItem.AddRange(lst);
            }

            return lstItem;
        }


        private OOItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo, OOItemDTO itemDTO, string discount, bool bFreshItem,
                                                    bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            // Runs in a fixed order: fill prices, then code names, then rebuild the DTO. FreshItem
            // and RefreshItemDTO come last, so they work on the rebuilt object and not on the one
            // passed in.
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);
            itemDTO = Convert2ItemDTO_New(itemDTO);
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);

            return itemDTO;
        }


        private List<OOItemDTO> Convert2ItemDTO_New(List<OOItemDTO> items)
        {

            // Projects each item into a new DTO, so the inputs are not changed. spec and tax come
            // from the purchase values and cost_price from avg_cost. This list version copies
            // build_date but not product_area.
            var itemDTOs = items.Select(item => new OOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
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
                valid_days = item.valid_days,
                price = (item.price),
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty,
                build_date = item.build_date,
            }).ToList();

            return itemDTOs;
        }

        private OOItemDTO Convert2ItemDTO_New(OOItemDTO item)
        {


            // The single-item version copies product_area but not build_date, unlike the list
            // version above.
            OOItemDTO itemDTO = new OOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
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
                price = (item.price),
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty,
            };
            return itemDTO;
        }




        public bool ReasonMust
        {
            get
            {
                // Forwards to the settings service created in the constructor on every read, with
                // no caching.
                return _ooSetSrv.ReasonMust();
            }
        }

    }
}
