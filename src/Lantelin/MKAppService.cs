/*
 * Provides the application service for one sheet type, stored as a t_ms_sheet_master header with
 * t_ms_sheet_detail lines, by overriding members of a generic business base service. Before a save
 * it computes each line's sub_amt. A new sheet's lines are written either through the repository
 * or in one batch through a stored procedure, and then the header is written. Item lookups get
 * their prices from the base getItemPriceBase, once with type "3" and once with type "2". File
 * import reads an Excel or text file and builds one dynamic SQL query, narrowed by the operator's
 * data rights. It reports items whose status blocks them, then rebuilds detail rows in input order
 * and writes unmatched keys to an Excel file.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Lantelin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 配发应用层服务。
    /// </summary>
    public partial class MKAppService : BaseBusinessAppService<MKMasterDTO, MKDetailDTO, MKOrderDTO, MKItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {
        /// <summary>
        /// 参数设置业务对象。
        /// </summary>
        private IMKSetting _MKSetSrv;

        /// <summary>
        /// 单据的编号服务对象。
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 用空构造函数初始化的新的实例。
        /// </summary>
        public MKAppService() : base(new MKValidator())
        {
            // Each service instance builds its own setting and sheet-number service objects. The
            // MKValidator given to the base constructor is the object that Validator later casts
            // back.
            _MKSetSrv = new MKSetting();
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        }

        /// <summary>
        /// 获取或设置数据验证类对象。
        /// </summary>
        protected virtual IMKValidator Validator
        {
            // The cast succeeds because the constructor passes an MKValidator to the base. If
            // base.SheetValidator ever held an object that does not implement IMKValidator, this
            // getter would throw InvalidCastException.
            get { return (IMKValidator)base.SheetValidator; }
        }

        /// <summary>
        /// 保存单据前的预处理。
        /// </summary>
        /// <param name="master">新添加的单据抬头。</param>
        /// <param name="details">新添加的单据细表。</param>
        /// <param name="operId">当前操作员编号。</param>
        /// <param name="branchNo">当前登录机构编号。</param>
        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)
        {
            // Null price or quantity counts as zero, so valid_price 2.5 with real_qty 4 gives
            // sub_amt 10, while a null valid_price gives 0. Copying branch_no from the header
            // makes every new line carry the header's branch. The details list must not be null,
            // or the loop throws.
            foreach (t_ms_sheet_detail detail in details)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                detail.branch_no = master.branch_no;
            }
            // The base pre-save runs last, so it sees the sub_amt and branch_no values already
            // filled in above.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 为修改保存单据前的预处理。
        /// </summary>
        /// <param name="master">修改后的单据抬头。</param>
        /// <param name="details">修改后的单据细表。</param>
        /// <param name="addedDetails">新增的单据细表。</param>
        /// <param name="deletedDetails">删除的单据细表。</param>
        /// <param name="updatedDetails">修改的单据细表。</param>
        /// <param name="operId">当前操作员编号。</param>
        /// <param name="branchNo">当前登录机构编号。</param>
        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are swapped for empty ones, so the loops below cannot
            // throw NullReferenceException. These replacement lists are what gets passed on to the
            // base. deletedDetails is not replaced and goes on exactly as received.
            if (addedDetails == null)
            {
                addedDetails = new List<t_ms_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_ms_sheet_detail>();
            }
            // The same valid_price times real_qty rule as for a new save, with nulls as zero.
            // Unlike the new-save path, branch_no is left as it is here.
            foreach (t_ms_sheet_detail detail in details)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            // Added and updated lines are recomputed separately. If the same object also sits in
            // details, the second computation gives the same value, so repeating it does no harm.
            foreach (t_ms_sheet_detail detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (t_ms_sheet_detail detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }



        /// <summary>
        /// 处理新增操作中返回的抬头实体。
        /// </summary>
        /// <param name="mstDTO">需返回的抬头实体。</param>
        /// <param name="master">新增操作后的数据表实体。</param>
        /// <param name="operId">当前操作员编号。</param>
        /// <param name="operName">当前操作员姓名。</param>
        /// <param name="branchNo">当前机构编号。</param>
        /// <param name="branchName">当前机构名称。</param>
        protected override void DealNewReturnMasterDTO(MKMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The number, timestamp, amount and print count come from the header entity after it
            // has been saved. The operator fields come from the arguments. The branch arguments
            // are not read.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }



        /// <summary>
        /// 保存需要新增的实体类。
        /// </summary>
        /// <param name="master">需要新增的抬头实体。</param>
        /// <param name="details">需要新增的细表实体。</param>
        /// <param name="operId">当前操作员编号。</param>
        /// <param name="branchNo">当前登入机构编号。</param>
        /// <param name="err">保存失败时返回的错误信息。</param>
        /// <returns>保存成功返回true；否则返回false。</returns>
        protected override bool SaveNew(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception in either write path is caught, and only its message is returned
            // through err, with false as the result. Detail lines are always written before the
            // header.
            try
            {
                if (details != null && details.Count > 0)
                {
                    // The stored procedure's presence picks the write path. Without it, the lines
                    // go through the ORM repository; with it, all lines go through one
                    // table-valued call.
                    bool isHasProc = base.GetExistProc("pr_insert_ms_sheet_detail");
                    if (!isHasProc) //如果不存在这个存储过程,用linq保存
                    {
                        // Details are added and saved here as their own Save call, before the
                        // header's Save further down.
                        this.Repository.Add(details);
                        this.Repository.Save();
                    }
                    else //存在，用调用存储过程批量插入实现
                    {
                        // GetNewDetailTable supplies the column layout. Each name used in the
                        // indexer below must exist in that table, or the DataRow indexer throws
                        // and the catch turns it into err.
                        DataTable dtDetail = GetNewDetailTable();
                        foreach (var detail in details)
                        {
                            DataRow dr = dtDetail.NewRow();
                            dr["sheet_no"] = detail.sheet_no;
                            dr["item_no"] = detail.item_no;
                            dr["order_qty"] = detail.order_qty;
                            dr["real_qty"] = detail.real_qty;
                            dr["large_qty"] = detail.large_qty;
                            dr["orgi_price"] = detail.orgi_price;
                            dr["valid_price"] = detail.valid_price;
                            dr["sub_amt"] = detail.sub_amt;
                            dr["sale_price"] = detail.sale_price;
                            dr["tax"] = detail.tax;

                            dtDetail.Rows.Add(dr);
                        }

                        // SqlDbType.Structured sends the DataTable as a table-valued parameter of
                        // the user table type named in TypeName. SQL Server matches the columns of
                        // such a parameter by position, so the DataTable's column order must
                        // follow that type.
                        SqlParameter[] parameters = new SqlParameter[]
                        {
                            new System.Data.SqlClient.SqlParameter("@detail",SqlDbType.Structured)
                            {
                                Value = dtDetail,
                                TypeName = "im_sheet_detail"
                            }
                        };

                        // All detail rows go to the procedure in a single command, so no row is
                        // added through the repository on this path.
                        this.Repository.Database.ExecuteSqlCommand("pr_insert_ms_sheet_detail @detail", parameters);
                    }
                }


                // The header is written on both paths, and only after the detail step has finished
                // without an exception.
                this.Repository.Add(master);
                this.Repository.Save();

                return true;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception object and its stack trace are dropped,
                // and the caller sees just false plus this text.
                err = ex.Message;
                return false;
            }
        }



        /// <summary>
        /// 处理审核操作中返回的抬头实体。
        /// </summary>
        /// <param name="mstDTO">需返回的抬头实体。</param>
        /// <param name="master">审核操作后的数据表实体。</param>
        /// <param name="operId">当前操作员编号。</param>
        /// <param name="operName">当前操作员姓名。</param>
        /// <param name="branchNo">当前机构编号。</param>
        /// <param name="branchName">当前机构名称。</param>
        protected override void DealApproveReturnMasterDTO(MKMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date and time_stamp come from the approved entity, and the confirming operator
            // comes from the arguments. isApproved is forced to true so the returned DTO shows the
            // approved state.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 创建分店查询条件
        /// </summary>
        /// <param name="isArea">是否根据片区编号查询</param>
        /// <param name="areaNo">业务大区编号</param>
        /// <param name="queryParams">查询信息</param>
        /// <returns>表示查询条件的Linq表达式</returns>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // The "type" value is read through dynamic with ToObject<string>(), so it must be an
            // object that has that method, as a JSON token does. A missing key gives "".
            List<Expression<Func<t_bd_branch_area, bool>>> lstWhereExpr = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only when type is "0" are the base's branch-area conditions used. Any other value,
            // or no value, returns an empty list, so this method adds no area filter.
            if ("0".Equals(type))
            {
                //获取查询条件列表
                lstWhereExpr.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
           
            return lstWhereExpr;
        }


        /// <summary>
        /// 根据单据编号获取单据细表。
        /// </summary>
        /// <param name="sheetNo">单据编号。</param>
        /// <param name="pageIndex">页号。</param>
        /// <param name="pageSize">每页的记录条数。</param>
        /// <param name="sort">排序列名。</param>
        /// <param name="asc">排序方向（true表示ASC，false表示DESC）。</param>
        /// <param name="total">满足条件的记录数</param>
        /// <returns>满足条件的单据细表列表</returns>
        public override List<MKDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Arguments are checked before any query: an empty sheet number, a negative page index
            // or a page size of zero or less each throw. A null page index or page size is allowed
            // and turns paging off.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MKDetailDTO> ret = new List<MKDetailDTO>();
            // GetDetailBySql gives every line of the sheet. A null or empty result leaves ret
            // empty, and sorting and paging then work on an empty list.
            List<MKDetailDTO> details = GetDetailBySql(sheetNo);
            if (details != null && details.Any())
            {
                ret.AddRange(details);
            }
            // The helper picks the sort by column name and direction; total counts all details,
            // before the page (from 1) is taken.
            Func<string, Func<bool, List<MKDetailDTO>>> sortFidle = this.OrderByDetailDTOList(ret);
            // The helper is curried: the first call picks the column by name, and the second call
            // applies the direction and returns the sorted list.
            ret = sortFidle(sort)(asc);
            total = ret.Count;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging needs both values. With pageIndex 2 and pageSize 20 it skips 20 and takes
                // 20. Math.Max makes pageIndex 0 act like page 1, so it skips 0. If either value
                // is null, the whole sorted list is returned.
                ret = ret.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return ret;
        }

        #region 打印之后导出excel

        /// <summary>
        /// The base file name gets a fixed Chinese prefix in front of it.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string name = base.GenerateItemDetailsExportFileName(sheetNo);

            name = "现烤退回单" + name;
            return name;
        }
        /// <summary>
        /// This builds its name from the same base detail-export name plus the same prefix, so both
        /// export names come out equal for a given sheet.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string name = base.GenerateItemDetailsExportFileName(sheetNo);

            name = "现烤退回单" + name;
            return name;
        }
        #endregion
        /// <summary>
        /// The branch for the purchase-side price comes from the "branchNo" query parameter, or ""
        /// if that key is missing. The sale price is looked up for the login branch instead. From
        /// each lookup only the first entry is used, and an empty result leaves the DTO field
        /// unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> itemPriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            List<PriceDTO> priceLst = getItemPriceBase(new List<string>() { obj.item_no }, stockNo, "3");

            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (itemPriceLst.Any())
            {
                obj.sale_price = itemPriceLst.First().price;
            }
        }
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            //获取库存信息,变更日期:2016-04-15 变更原因：外站现烤退回查询货号关联信息，显示的本店库存为0
            var stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Stock is read for the branch named in the query parameters, not for the login
            // branch. A missing "branchNo" key passes "" to getBranchStockQty.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, stockNo);
        }

        /// <summary>
        /// 获取方案价
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The scheme number is the "loginBranchNo" query value, cast through dynamic to
            // string. A missing key throws KeyNotFoundException, and a value that is not a string
            // fails the cast at runtime.
            string schemeNo = (string)(dynamic)queryParams["loginBranchNo"];
            List<PriceDTO> itemPriceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, schemeNo);
            return itemPriceLst;
        }

        /// <summary>
        /// Always returns exactly one footer row labelled with a fixed total text. Only large_qty,
        /// real_qty, sub_amt and tax_amt are summed, each with null counted as 0. For example,
        /// real_qty values 3 and null give 3.
        /// </summary>
        public override List<MKDetailDTO> GetFooterDTO(List<MKDetailDTO> details)
        {
            List<MKDetailDTO> listFooter = new List<MKDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal large_qty_sum = 0;
                decimal real_qty_sum = 0;
                decimal send_qty_sum = 0;
                decimal sale_total_sum = 0;
                decimal sub_amt_sum = 0;
                decimal tax_amt_sum = 0;
                decimal iu_qty_sum = 0;
                decimal iu_tax_amt_sum = 0;
                foreach (var item in details)
                {
                    large_qty_sum += item.large_qty.GetValueOrDefault(0);
                    real_qty_sum += item.real_qty.GetValueOrDefault(0);
                    sub_amt_sum += item.sub_amt.GetValueOrDefault(0);
                    tax_amt_sum += item.tax_amt.GetValueOrDefault(0);
                }
                var footItem = new MKDetailDTO();
                footItem.item_no = "合计";
                footItem.large_qty = large_qty_sum;
                footItem.real_qty = real_qty_sum;
                footItem.sub_amt = sub_amt_sum;
                footItem.tax_amt = tax_amt_sum;

                listFooter.Add(footItem);

            }

            // A null or empty detail list still gets a footer row, but with the label only and
            // every total left null.
            if (listFooter.Count == 0)
            {
                var footItem = new MKDetailDTO();
                footItem.item_no = "合计";
                listFooter.Add(footItem);
            }
            return listFooter;
        }



        #region 默认显示
        /// <summary>
        /// CreateBaseWhereExpr returns an empty list, so item entry adds no conditions of its own
        /// here.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Both price lookups use the stockNo argument. sale_price is set only inside the branch
        /// where a type "3" price exists, and then from the first type "2" entry.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            List<PriceDTO> itemPriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                item.sale_price = itemPriceLst.First().price;
            }
        }
        #endregion
        /// <summary>
        /// 选货
        /// </summary>

        #region 扫描光枪显示
        /// <summary>
        /// 扫描光枪显示
        /// </summary>
        /// <param name="dicQueryParams">参数</param>
        /// <returns>where条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scanning shares the empty base condition list, so scanning adds no extra item filter
            // here.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion
        /// <summary>
        /// 货号选择录入
        /// </summary>

        #region 货号录入
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item selection uses the same empty condition list as entry and scanning.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 批量导入
        /// <summary>
        /// Prices for all items are fetched in two lookups rather than one per item. Each item must
        /// have a type "3" entry, because First throws InvalidOperationException when there is no
        /// match. A missing type "2" entry just leaves sale_price as it was.
        /// </summary>
        public override void CompletePriceInfo(List<MKDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                p.price = priceLst.First(s => s.item_no == p.item_no).price;

                var itemPrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (itemPrice != null)
                {
                    p.sale_price = itemPrice.price;
                }
            });
        }

        /// <summary>
        /// Import conditions are also the empty base list, so what limits the import is the SQL
        /// built in GetImportData.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Reads the file and collects its distinct item keys. It reports items whose status blocks
        /// them, queries item and price data for the other keys, and fills in prices. It then
        /// rebuilds one detail per item, or per item and barcode, in file order, and writes
        /// unmatched keys to an Excel file. The out values start empty so every early return leaves
        /// them set.
        /// </summary>
        public override List<MKDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            List<MKDetailDTO> ret = new List<MKDetailDTO>();
            lstInvalidItemNo = new List<string>();
            List<int> invailid = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;

            // A missing file is not an error: the empty list goes back with all out values empty.
            if (!File.Exists(filePath))
            {
                return ret;
            }

            DataTable dtImportData = null;

            string ext = Path.GetExtension(filePath);
            ext = ext.ToLower();
            // The extension is compared in lower case, so ".XLSX" also works. Any other extension
            // leaves dtImportData null, which then throws the "no data" ArgumentException below.
            if (ext == ".xls" || ext == ".xlsx")
            {
                dtImportData = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (ext == ".txt")
            {
                dtImportData = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dtImportData == null || dtImportData.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // The item-number mapping is required; without it the empty list is returned. The
            // barcode mapping may be absent, and later code then uses "" as the barcode.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var mapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (mapItemNo == null)
            {
                return ret;
            }
            var sourceItemNoCol = mapItemNo.source;
            // Keys are the raw cell strings with no trimming, with duplicates removed. Rows are
            // matched back to items later by this same untrimmed string, while GetFirstItem
            // compares trimmed values.
            var itemNos = dtImportData.AsEnumerable().Select(e => e[sourceItemNoCol].TryStr()).Distinct().ToList();

            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            #region 从Excel中取出号码
            ImportColumnMap real_qty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (real_qty != null)
            {
                // Adding an empty quantity column when the mapped source is absent keeps later
                // reads of data[source] from throwing. Every row then holds DBNull in it.
                if (!dtImportData.Columns.Contains(real_qty.source))
                {
                    dtImportData.Columns.Add(real_qty.source);
                }
            }
            #endregion

            // A non-empty "requirePlace" parameter adds two CTEs, a join and real place columns.
            // Otherwise place_no and place_name come back as empty strings.
            bool IsRequirePlace = !string.IsNullOrEmpty(requirePlace);

            StringBuilder sbSql = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder(" where 1=1 ");
            // stockQty adds up stock over every branch whose first four characters match @stockNo.
            // Branches "0001" and "000101" therefore both count under "0001", and avg_cost is
            // averaged over those rows.
            sbSql.AppendLine(";with stockQty as (");
            sbSql.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            sbSql.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            sbSql.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            sbSql.AppendLine(")");
            if (IsRequirePlace)
            {
                // imStock keeps one place per item at @stockNo. ROW_NUMBER orders each item's
                // places by status and then by place_no, and RowNo=1 picks the first.
                sbSql.AppendLine(",imStock as(");
                sbSql.AppendLine("select * from (");
                sbSql.AppendLine("\tSELECT ");
                sbSql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                sbSql.AppendLine("\t\tAS RowNo,");
                sbSql.AppendLine("\titem_no = a.item_no,");
                sbSql.AppendLine("\tplace_no = p.place_no,");
                sbSql.AppendLine("\tplace_name = p.place_name,");
                sbSql.AppendLine("\tbranch_no = a.branch_no,");
                sbSql.AppendLine("\tstatus = p.status");
                sbSql.AppendLine("\tfrom t_im_stock_target a");
                sbSql.AppendLine("\tinner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                sbSql.AppendLine("\t)t");
                sbSql.AppendLine("where t.RowNo=1");
                sbSql.AppendLine(")");

                // combItemDis keeps the first split row per item whose combined item has
                // combine_sta '4' and a stock row at @stockNo.
                sbSql.AppendLine(",combItemDis as(select * from (");
                sbSql.AppendLine("\tSELECT ");
                sbSql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                sbSql.AppendLine("\t\tAS RowNo,");
                sbSql.AppendLine("\titem_no = a.item_no,");
                sbSql.AppendLine("\tcomb_item_no = a.comb_item_no,");
                sbSql.AppendLine("\tstock_qty = ISNULL(c.stock_qty,0) ");
                sbSql.AppendLine("\tfrom t_bd_item_combsplit a");
                sbSql.AppendLine("\tinner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                sbSql.AppendLine("\tinner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                sbSql.AppendLine("\t)t");
                sbSql.AppendLine("where t.RowNo=1");
                sbSql.AppendLine(")");
            }
            // Quantity and amount columns start at 0.00 and memo at ''. The file's values are
            // applied later by RefreshImportDetailDTO.
            sbSql.AppendLine("select ");
            sbSql.AppendLine("item_no = i.item_no,");
            sbSql.AppendLine("item_name = i.item_name,");
            sbSql.AppendLine("item_subno = i.item_subno,");
            sbSql.AppendLine("item_size = i.item_size,");
            sbSql.AppendLine("item_price = i.price,");
            sbSql.AppendLine("item_sup_flag = i.item_sup_flag,");
            sbSql.AppendLine("item_rem = i.item_rem,");
            sbSql.AppendLine("item_supcust = i.item_supcust,");
            sbSql.AppendLine("item_clsno = i.item_clsno,");
            sbSql.AppendLine("item_brand = i.item_brand,");
            sbSql.AppendLine("unit_no = i.unit_no,");
            sbSql.AppendLine("valid_days = i.valid_days,");
            sbSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sbSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sbSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sbSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sbSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sbSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sbSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sbSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sbSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sbSql.AppendLine("main_supcust = i.main_supcust,");
            sbSql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            sbSql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            sbSql.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // With the tax setting on, taxes come from fn_get_item_tax for today's date, with flag
            // '1' for purchase and '0' for sale. Otherwise the item's stored taxes are used, with
            // 0 when they are null. In both cases tax equals purchase_tax.
            if (_sysSetSrv.TaxShow())
            {
                sbSql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sbSql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sbSql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                sbSql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                sbSql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                sbSql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            sbSql.AppendLine("combine_sta = i.combine_sta,");
            sbSql.AppendLine("item_stock = i.item_stock,");
            sbSql.AppendLine("status = i.status,");
            sbSql.AppendLine("try_flag = i.try_flag,");
            sbSql.AppendLine("stock_type = i.stock_type,");
            sbSql.AppendLine("product_area = i.product_area,");
            sbSql.AppendLine("package_ratio = i.package_ratio,");
            //门店级特有信息
            sbSql.AppendLine("branch_no = ISNULL(p.branch_no,''),");
            sbSql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");


            // A branch price row, keyed on the first four characters of @stockNo, wins when it has
            // a value. Without one, branches whose trade_type is '8' get 0 for price, base_price
            // and sale_price, and other branches get the item's own price.
            sbSql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            sbSql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            sbSql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            sbSql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            sbSql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            sbSql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            sbSql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            sbSql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            sbSql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            sbSql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            sbSql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            sbSql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            sbSql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            sbSql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            sbSql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            sbSql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            sbSql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // my_stock and cost_price come from the grouped stockQty CTE and fall back to 0 when
            // the item has no stock row. other_stock is fixed at 0.00.
            sbSql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sbSql.AppendLine("other_stock=0.00,");
            sbSql.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            sbSql.AppendLine("not_sale_days = i.not_sale_days,");
            if (IsRequirePlace)
            {
                sbSql.AppendLine("place_no = iss.place_no, ");
                sbSql.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                sbSql.AppendLine("place_no = '', ");
                sbSql.AppendLine("place_name = '',");
            }
            sbSql.AppendLine("box_conn_qty = i.box_conn_qty,");
            sbSql.AppendLine("large_qty = 0.00,");
            sbSql.AppendLine("real_qty = 0.00,");
            sbSql.AppendLine("send_qty = 0.00,");
            sbSql.AppendLine("sub_amt = 0.00,");
            sbSql.AppendLine("sale_total = 0.00,");
            sbSql.AppendLine("tax_amt = 0.00,");
            sbSql.AppendLine("memo = ''");
            sbSql.AppendLine("from t_bd_item_info i");
            // This is an inner join on @stockNo, so a stockNo missing from t_bd_branch_info makes
            // the whole query return no rows. Every key then ends up as unmatched.
            sbSql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            // stockQty groups by the first four characters of branch_no, so this join matches on
            // the first four characters of @branchNo.
            sbSql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            // The branch price join uses the four-character prefix, like stockQty, so all
            // sub-branches of one prefix share one price row.
            sbSql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (IsRequirePlace)
            {
                sbSql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                sbSql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            sbSql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            sbSql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            // The nine base-code joins turn pro_code1 to pro_code9 into names from the S1 to S9
            // code types. A code with no match gives ''.
            sbSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sbSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sbSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sbSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sbSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sbSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sbSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sbSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sbSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            // The keys become quoted, escaped literals for an IN list. For example, keys A and O'B
            // give 'A', 'O''B'. The file has at least one row here, so the list is never empty.
            StringBuilder sbItemInToSql = new StringBuilder();
            for (int i = 0; i < itemNos.Count; i++)
            {
                var p = itemNos[i];
                if (i == 0)
                {
                    sbItemInToSql.Append(string.Format("'{0}'", EscapeSqlValue(p)));
                }
                else
                {
                    sbItemInToSql.Append(string.Format(", '{0}' ", EscapeSqlValue(p)));
                }
            }

            // ImportChoose is always true in this class, so this branch runs. The "1 = 2" seed is
            // false, so each option can start with " or", and only the options chosen match.
            if (ImportChoose)
            {
                sbWhere.Append("and ( 1 = 2 ");
                // The "primaryKey" parameter picks the matching mode and defaults to "0".
                // Convert.ToInt32 throws FormatException for text that is not numeric. Unknown
                // modes fall back to matching item_no.
                switch (GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0")))
                {
                    case Application.Core.ImportChooseFlag.ItemNo:
                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemSubNo:
                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemNoAndItemSubNo:
                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", sbItemInToSql.ToString());
                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemBarcode:
                        // Barcode modes match an item when any of its rows in t_bd_item_barcode
                        // has one of the keys as its barcode.
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemNoAndItemBarcode:
                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", sbItemInToSql.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemSubNoAndItemBarcode:
                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItemInToSql.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemInToSql.ToString());
                        break;
                    case Application.Core.ImportChooseFlag.ItemNo_ItemSubNo_ItemBarcode:
                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", sbItemInToSql.ToString());
                        sbWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItemInToSql.ToString());
                        sbWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemInToSql.ToString());
                        break;
                    default:
                        sbWhere.AppendFormat(" or i.item_no in ({0}) ", sbItemInToSql.ToString());
                        break;
                }
                sbWhere.Append(" ) ");
            }
            else
            {
                sbWhere.AppendFormat("and (i.item_no in ({0}))", sbItemInToSql.ToString());
            }

            // With price data authorization on, the operator's rights narrow the query. A
            // NotFiltered right skips all filtering. Otherwise each Brand or Category right with
            // entries adds its own AND condition.
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> dataRightList = this._grantSrv.GetDataRights(currentOperId);
                if (dataRightList.Count > 0)
                {
                    if (!dataRightList.Any(e => e.dataRightType == DataRightType.NotFiltered))
                    {
                        foreach (DataRight dr in dataRightList)
                        {
                            if (dr.dataRightType == DataRightType.Brand)
                            {
                                if (dr.typeList.Count > 0)
                                {
                                    // When the brand setting is "1", brands must match exactly.
                                    // Otherwise prefix matching is used: brand "123" yields "1"
                                    // and "12", and the condition is left(brand,1) or
                                    // left(brand,2) in ('1','12').
                                    string brand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (brand6bit == "1")
                                    {
                                        sbWhere.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", dr.typeList.Select(x => EscapeSqlValue(x))));
                                    }
                                    else
                                    {
                                        List<string> typeList = new List<string>();
                                        //增加品牌1和2位的匹配
                                        foreach (string brandNo in dr.typeList)
                                        {
                                            if (!String.IsNullOrEmpty(brandNo))
                                            {
                                                if (brandNo.Length >= 1)
                                                {
                                                    if (!typeList.Contains(brandNo.Substring(0, 1)))
                                                    {
                                                        typeList.Add(brandNo.Substring(0, 1));
                                                    }
                                                }
                                                if (brandNo.Length >= 2)
                                                {
                                                    if (!typeList.Contains(brandNo.Substring(0, 2)))
                                                    {
                                                        typeList.Add(brandNo.Substring(0, 2));
                                                    }
                                                }
                                            }
                                        }
                                        sbWhere.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", typeList.Select(x => EscapeSqlValue(x))));
                                    }
                                }
                            }
                            if (dr.dataRightType == DataRightType.Category)
                            {
                                if (dr.typeList.Count > 0)
                                {
                                    // Category rights always use prefix matching. For example,
                                    // "0305" yields "0" and "03", and an item passes if its class
                                    // number's first one or two characters are in that set.
                                    List<string> typeList = new List<string>();
                                    //增加类别1和2位的匹配
                                    foreach (string clsNo in dr.typeList)
                                    {
                                        if (!String.IsNullOrEmpty(clsNo))
                                        {
                                            if (clsNo.Length >= 1)
                                            {
                                                if (!typeList.Contains(clsNo.Substring(0, 1)))
                                                {
                                                    typeList.Add(clsNo.Substring(0, 1));
                                                }
                                            }
                                            if (clsNo.Length >= 2)
                                            {
                                                if (!typeList.Contains(clsNo.Substring(0, 2)))
                                                {
                                                    typeList.Add(clsNo.Substring(0, 2));
                                                }
                                            }
                                        }
                                    }
                                    sbWhere.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", typeList.Select(x => EscapeSqlValue(x))));
                                }
                            }
                        }
                    }
                }
                else
                    sbSql.Clear();
            }
            //先取出数据表中存在但状态不正确的货号
            #region 先取出数据表中存在但状态不正确的货号
            string invalidMsg = string.Empty;
            // This query finds keys whose item_no exists but whose status blocks them. It matches
            // by item_no only, so keys given as sub-numbers or barcodes are not reported here.
            StringBuilder noExitsItemNoSql = new StringBuilder();
            noExitsItemNoSql.AppendLine("select");
            noExitsItemNoSql.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            noExitsItemNoSql.AppendLine("from t_bd_item_info i");
            noExitsItemNoSql.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            noExitsItemNoSql.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNos.Select(x => EscapeSqlValue(x)))));

            List<InnerItemInfo> invalidItems = this.Repository.QueryReadUncommitted<InnerItemInfo>(noExitsItemNoSql.ToString(), new SqlParameter[0]);
            if (invalidItems == null || invalidItems.Count() <= 0)
            {
                invalidMsg = string.Empty;
            }
            else
            {
                string noItemEx = string.Empty;
                string notManageInvaild = string.Empty;
                string outDateInvaild = string.Empty;
                string tsInvaild = string.Empty;
                invalidMsg = string.Empty;
                // Each blocked item goes into only one group, and the stock and combination test
                // is checked first. An item that fails both tests is listed only in the first
                // group. Each group starts with an HTML <br> and lists item numbers, each followed
                // by a comma.
                foreach (var item in invalidItems)
                {
                    
                    if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notManageInvaild))
                        {
                            notManageInvaild = "<br>不管理库存并且非捆绑商品：";
                        }
                        notManageInvaild += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(tsInvaild))
                        {
                            tsInvaild = "<br>已淘汰：";
                        }
                        tsInvaild += string.Format("{0},", item.item_no);
                    }
                    
                }


                if (!string.IsNullOrWhiteSpace(noItemEx))
                {
                    noItemEx = noItemEx.Substring(0, noItemEx.Length - 1);
                    invalidMsg = invalidMsg + noItemEx + "。";
                }
                
                // The trailing comma is cut and a full stop added, so "A,B," becomes "A,B。". The
                // groups are joined in a fixed order.
                if (!string.IsNullOrWhiteSpace(notManageInvaild))
                {
                    notManageInvaild = notManageInvaild.Substring(0, notManageInvaild.Length - 1);
                    invalidMsg = invalidMsg + notManageInvaild + "。";
                }
                if (!string.IsNullOrWhiteSpace(outDateInvaild))
                {
                    outDateInvaild = outDateInvaild.Substring(0, outDateInvaild.Length - 1);
                    invalidMsg = invalidMsg + outDateInvaild + "。";
                }
                if (!string.IsNullOrWhiteSpace(tsInvaild))
                {
                    tsInvaild = tsInvaild.Substring(0, tsInvaild.Length - 1);
                    invalidMsg = invalidMsg + tsInvaild + "。";
                }
            }
            #endregion

            // invailditems stays empty when no blocked items are found.
            if (!string.IsNullOrWhiteSpace(invalidMsg))
            {
                invailditems = invalidMsg;
            }
            // The main query leaves out the same blocked statuses. Blocked keys therefore find no
            // row, and they are also added to lstInvalidItemNo further down.
            sbWhere.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");
            sbWhere.Append(" AND i.sale_flag != '2' ");
            
            string filterItemNoTypeDesc = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType)) filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
            List<MKDetailDTO> detailLst = new List<MKDetailDTO>();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // @stockNo and @branchNo are both bound to stockNo, so the stock join and the price
            // join use the same branch.
            sqlParams.Add(new SqlParameter("@stockNo", stockNo));
            sqlParams.Add(new SqlParameter("@branchNo", stockNo));
            // The final statement is the CTE and select text followed by the WHERE text built
            // above.
            detailLst = this.Repository.QueryReadUncommitted<MKDetailDTO>(sbSql.ToString() + sbWhere.ToString(), sqlParams.ToArray());

            itemNos = itemNos.Distinct().ToList();

            List<t_bd_item_barcode> barcodeLst = new List<t_bd_item_barcode>();
            // Barcode rows are loaded only for modes that can match by barcode, and only for items
            // the query returned. GetFirstItem uses them to turn a barcode key back into its item.
            if (this.ImportChoose)
            {
                if (detailLst != null && detailLst.Count > 0)
                {
                    ImportChooseFlag type = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                    switch (type)
                    {
                        case ImportChooseFlag.ItemBarcode:
                        case ImportChooseFlag.ItemNoAndItemBarcode:
                        case ImportChooseFlag.ItemSubNoAndItemBarcode:
                        case ImportChooseFlag.ItemNo_ItemSubNo_ItemBarcode:
                            StringBuilder sbItemNoInBarSql = new StringBuilder();
                            for (int i = 0; i < detailLst.Count; i++)
                            {
                                var p = detailLst[i].item_no;
                                if (i == 0)
                                {
                                    sbItemNoInBarSql.Append(string.Format("'{0}'", EscapeSqlValue(p)));
                                }
                                else
                                {
                                    sbItemNoInBarSql.Append(string.Format(", '{0}' ", EscapeSqlValue(p)));
                                }
                            }

                            string sqlBarocde = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", sbItemNoInBarSql.ToString());
                            sqlParams = new List<SqlParameter>();
                            barcodeLst = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(sqlBarocde, sqlParams.ToArray());
                            break;
                    }
                }
            }

            // This replaces the price and sale_price from the SQL query with the results of
            // getItemPriceBase for stockNo.
            CompletePriceInfo(detailLst, stockNo, dicQueryParams, currentOperId, currentBranchNo);

            //构造返回的表格(按输入排序)
            List<MKDetailDTO> tableData = new List<MKDetailDTO>();
            // j is the 1-based position of the key among the distinct keys. It is recorded for
            // each unmatched or filtered key and written out next to it in the Excel file.
            int j = 0;
            foreach (string itemNo in itemNos)
            {
                j++;
                // Lookup order is exact item_no, then sub-number, then barcode, all compared
                // trimmed. A key with no match is recorded as invalid.
                MKDetailDTO item = this.GetFirstItem(itemNo.Trim(), detailLst, barcodeLst);

                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    invailid.Add(j);
                    continue;
                }
                // Any character of filterItemNoType that equals the item's combine_sta excludes
                // it. For example, a filter "48" rejects combine_sta "4" and "8".
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    invailid.Add(j);
                    continue;
                }
                string item_barcode = string.Empty;
                MKDetailDTO detail = null;
                System.Predicate<MKDetailDTO> exitBarcode = null;
                System.Predicate<MKDetailDTO> exitsItem = null;
                System.Predicate<MKDetailDTO> matchExitsItem = e => e.item_no == item.item_no;

                // This picks every file row whose key cell equals this untrimmed key, so repeated
                // keys in the file all feed the same item.
                Func<DataRow, bool>
                    whereExpFunc = (e => e[mapItemNo.source].TryStr() == itemNo);
                var subListAll = dtImportData.AsEnumerable()
                    .Where(whereExpFunc);
                if (subListAll == null) continue;
                foreach (var data in subListAll)
                {
                    //新增时判断,有条码的商品判断条码，没条码的判断货号
                    if (item.stock_type == "P")
                    {
                        if (mapBarcode != null)
                        {
                            item_barcode = data[mapBarcode.source].TryStr().Trim();
                        }
                        else
                        {
                            item_barcode = "";
                        }

                        exitBarcode = (e => e.item_no == item.item_no && e.item_barcode.TryStr().Trim() == item_barcode);
                        matchExitsItem = exitBarcode;
                    }
                    else
                    {
                        exitsItem = (e => e.item_no == item.item_no);
                        matchExitsItem = exitsItem;
                    }
                    // An existing line with the same identity is reused. Otherwise Mapper copies
                    // the queried item into a new DTO, so the shared item object in detailLst is
                    // not changed.
                    if (tableData.Exists(matchExitsItem))
                    {
                        detail = tableData.Find(matchExitsItem);
                    }
                    else
                    {
                        detail = new MKDetailDTO();
                        detail = Mapper<MKDetailDTO, MKDetailDTO>(item, detail);
                    }
                    List<DataRow> dt = new List<DataRow>(new DataRow[] { data });
                    // Mapped values overwrite and do not add up. Rows with quantity 3 and then 5
                    // for the same line leave real_qty at 5.
                    RefreshImportDetailDTO(detail, columnMaps, dt);
                    // Only new lines are appended, so reused lines keep their first place in file
                    // order.
                    if (!tableData.Exists(matchExitsItem))
                    {
                        tableData.Add(detail);
                    }
                }

            }
            tableData.ForEach(p => ret.Add(p));
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries the current time down to seconds. It is written under
                // serverMapPath, while txtFilePath gives the path under _exportDirName for the
                // caller.
                string txtFileName = ("InvalidItemNo_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss")) + ".xls";
                string webRootPath = serverMapPath;
                string tempPath = webRootPath + "\\" + txtFileName;
                txtFilePath = _exportDirName + "/" + txtFileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, invailid, tempPath);
            }

            return ret;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号。
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubling single quotes keeps a value inside its SQL literal, so O'B becomes O''B. A
            // null stays null, which string.Format inserts as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// 获取商品编号，优先获取精确匹配的第一个商品编号，其次获取货号
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <param name="lstBarcode"></param>
        /// <returns></returns>
        protected virtual MKDetailDTO GetFirstItem(string itemNo, List<MKDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            // Both sides are trimmed, and item_no takes priority over sub-number. Barcodes are
            // tried only when a barcode list with entries is given, and null is returned when
            // nothing matches.
            MKDetailDTO itemNew = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (itemNew != null)
                return itemNew;

            itemNew = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (itemNew != null)
                return itemNew;
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    // The first item in list order whose item_no matches any of the matching
                    // barcode rows is returned.
                    itemNew = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (itemNew != null)
                        return itemNew;
                }
            }

            return null;
        }
        /// <summary>
        /// Always true here, which makes GetImportData build the matching-mode condition and load
        /// barcodes for the barcode modes.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region NewWhere条件
        /// <summary>
        /// 创建查询条件
        /// </summary>
        /// <param name="dicQueryParams">查询信息</param>
        /// <returns>表示查询条件的Linq表达式</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Always returns a new empty list, so the entry, scan, select and import condition
            // overrides add no conditions.
            List<Expression<Func<InnerItemInfo, bool>>> lstWhereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return lstWhereExpr;
        }
        #endregion

        #region posPrint


        #endregion

        #region 出现货号时判断 状态

        /// <summary>
        /// The checks run in order: status must be "1", then the item must manage stock or be a
        /// combination, then sale_flag must not be "2". The first failure sets msg and returns
        /// false.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// spec comes from purchase_spec, tax from purchase_tax and cost_price from avg_cost. Only
        /// pro_code1 to pro_code6 are copied.
        /// </summary>
        protected override MKItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            MKItemDTO dto = new MKItemDTO()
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
                stock_qty = item.stock_qty
            };

            return dto;
        }

        /// <summary>
        /// A new line starts with zero quantities and amounts and an empty memo. Its price and cost
        /// come from the item.
        /// </summary>
        protected override MKDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new MKDetailDTO()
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
                large_qty = 0.00m,
                real_qty = 0.00m,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0.00m,
                tax_amt = 0.00m,
                memo = ""
            };
        }

        /// <summary>
        /// sub_amt is price times real_qty with nulls as 0, so price 3 and real_qty 2 give 6. The
        /// flag and amount arguments are not read. The save path instead uses valid_price.
        /// </summary>
        protected override void FreshDeatil(MKDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        protected override void RefreshScanDetailDTO(MKDetailDTO d)
        {
        }

        /// <summary>
        /// The item DTO uses the same price times real_qty rule as the detail line.
        /// </summary>
        protected override void FreshItem(MKItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        protected override void RefreshImportDetailDTO(MKDetailDTO d)
        {

        }
        /// <summary>
        /// Each map writes one field from the row. real_qty becomes 0 when it is null or negative,
        /// so -2 gives 0. price may stay null. Date targets and unknown targets change nothing.
        /// </summary>
        protected override void RefreshImportDetailDTO(MKDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        if (d.real_qty < 0 || d.real_qty == null) d.real_qty = 0;
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        break;
                    case "valid_date":
                        break;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Rows are applied in order, so for each mapped field the last row wins.
        /// </summary>
        protected void RefreshImportDetailDTO(MKDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }

        /// <summary>
        /// type picks the SQL builder: "cls", "brand" or "supply". Any other value leaves sql
        /// empty.
        /// </summary>
        public override List<MKItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<MKItemDTO> ret = new List<MKItemDTO>();
            total = 0;
            string sql = string.Empty;
            switch (type)
            {
                case "cls":
                    sql = this.GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = this.GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = this.GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }

            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // A 13-character key with no Chinese characters is always matched exactly. Otherwise,
            // when exact matching is off, a key of 10 or more characters gets only a trailing %,
            // for example "1234567890%". A shorter one becomes "%milk%". Length is checked after
            // trimming, but the pattern is built from the untrimmed text.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //26000136766，VIP后后又调用UPC,会出现两条货号
                //此处条码只能进行精确匹配
            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {

                        //40010044630这个条码取得10位以上，生成商品条码20010044873
                        //发现补单时后台自带扫描取条码前缀作为货号查询商品，查询时要求不能以%作前导
                        //输入查询参数时直接以10位以上指定，所以把%放后面
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = ("%" + itemNo) + "%";
                    }
                }
            }

            List<MKItemDTO> itemLst = null;
            // The generated SQL is given @branchno as stockNo and @itemno as the pattern or exact
            // key built above.
            List<SqlParameter> paramLst = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };
            itemLst = this.Repository.Database.SqlQuery<MKItemDTO>(sql, paramLst.ToArray()).ToList();


            // Sorting comes first, then combine_sta "8" items are dropped. total is the count
            // after that, and the whole list is returned unpaged.
            itemLst = SortList(itemLst, dicQueryParams);
            //排除捆绑商品
            itemLst = itemLst.FindAll(x => x.combine_sta != "8");
            itemLst = Convert2ItemDTO_New(itemLst);
            if (itemLst != null && itemLst.Count > 0)
            {
                total = itemLst.Count;
                ret.AddRange(itemLst);
            }
            return ret;
        }


        /// <summary>
        /// 转换商品列表
        /// </summary>
        /// <param name="items">商品数据</param>
        /// <returns>转换后的商品数据</returns>
        private List<MKItemDTO> Convert2ItemDTO_New(List<MKItemDTO> items)
        {

            // Each item is copied into a new DTO: purchase_spec becomes spec, purchase_tax becomes
            // tax and avg_cost becomes cost_price. combine_sta, stock_qty, box_conn_qty and
            // build_date are copied through.
            var itemDTOs = items.Select(item => new MKItemDTO()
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
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                combine_sta = item.combine_sta,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty,
                build_date = item.build_date
            });
            return itemDTOs.ToList();

        }
        /// <summary>
        /// The single-item form maps the same way but copies product_area and not build_date.
        /// </summary>
        private MKItemDTO Convert2ItemDTO_New(MKItemDTO item)
        {

            MKItemDTO dto = new MKItemDTO()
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
                combine_sta = item.combine_sta,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty
            };
            return dto;
        }


        #endregion
    }
}
