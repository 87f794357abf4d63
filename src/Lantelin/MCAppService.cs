/*
 * Application service for one kind of sheet, made of a t_ms_sheet_master header and
 * t_ms_sheet_detail lines, built on the shared BaseBusinessAppService pipeline by overriding its
 * hooks. On save, line amounts are recomputed before the base update logic runs. New sheets write
 * their lines through a table-valued stored procedure when one exists, or through the repository
 * when it does not, and then save the header. Item lookups (enter, scan, select, import) add price
 * data from getItemPriceBase, using kind "3" for price and kind "2" for sale price. GetImportData
 * is the largest path: it reads an Excel or text file, matches its codes against item master data
 * with hand-built SQL, merges rows into detail DTOs and writes unmatched codes to an Excel file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.IO;
using System.Net;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService : BaseBusinessAppService<MCMasterDTO, MCDetailDTO, MCOrderDTO, MCItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {
        private IMCSetting _MCSetSrv;
        private IPriceService _priceSrv;




        /// <summary>
        /// Runs before the base update save. It recomputes sub_amt on every line in all three
        /// lists, then passes everything to the base method. The null replacements only change the
        /// local parameters, so the base method receives new empty lists rather than null. details
        /// has no such guard and must not be null.
        /// </summary>
        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails,
            List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            if (addedDetails == null)
            {
                addedDetails = new List<t_ms_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_ms_sheet_detail>();
            }
            //计算明细金额
            foreach (var detail in details)
            {
                t_ms_sheet_detail tmpDetail = detail;
                // A missing price or quantity counts as zero. For example, valid_price 2.5 and
                // real_qty 4 give sub_amt 10, and a null valid_price gives 0.
                tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
            }
            foreach (var detail in addedDetails)
            {
                t_ms_sheet_detail tmpDetail = detail;
                tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
            }
            foreach (var detail in updatedDetails)
            {
                t_ms_sheet_detail tmpDetail = detail;
                tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
            }
            // Base logic runs last, so it always sees the recomputed amounts.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }




        /// <summary>
        /// 对保存成功之后的主单DTO对象做相应处理
        /// </summary>
        /// <param name="mstDTO">传入的主表DTO对象</param>
        /// <param name="master">刚保存完的主表实体对象</param>
        /// <param name="operId">操作员工号（预处理参数）</param>
        /// <param name="operName">操作员姓名（预处理参数）</param>
        /// <param name="branchNo">分店（门店）-机构编码（预处理参数）</param>
        /// <param name="branchName">分店（门店）-机构名称（预处理参数）</param>
        protected override void DealNewReturnMasterDTO(MCMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values produced by the save (sheet number, time stamp, totals, print
            // count) back into the DTO returned to the caller. The operator fields come from the
            // parameters, not from the entity.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 对保存成功之后的主单DTO对象做相应处理
        /// </summary>
        /// <param name="mstDTO">传入的主表DTO对象</param>
        /// <param name="master">刚保存完的主表实体对象</param>
        /// <param name="operId">操作员工号（预处理参数）</param>
        /// <param name="operName">操作员姓名（预处理参数）</param>
        /// <param name="branchNo">分店（门店）-机构编码（预处理参数）</param>
        /// <param name="branchName">分店（门店）-机构名称（预处理参数）</param>
        protected override void DealUpdateReturnMasterDTO(MCMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update, only the modifier name and the new time stamp are refreshed, so the
            // caller can reuse the time stamp on its next save.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// 单据新增保存处理
        /// </summary>
        /// <param name="master">新的单据主表对象</param>
        /// <param name="details">新的单据明细对象列表</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">分店（门店）-机构编码</param>
        /// <param name="err">错误消息</param>
        protected override bool SaveNew(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Lines are written before the header on both paths. When details is null or empty,
            // only the header is added and saved.
            try
            {
                //使用存储过程保存明细
                const string SP_NAME = "pr_insert_ms_sheet_detail";
                // The existence check decides the write path. Without pr_insert_ms_sheet_detail,
                // lines go through Entity Framework. With it, all lines are sent in one call as a
                // structured parameter.
                if (details != null && details.Count > 0)
                {
                    bool exist = this.GetExistProc(SP_NAME);
                    if (!exist)
                    {
                        Repository.Add(details);
                        Repository.Save();
                    }
                    else
                    {
                        // Only 13 of the table's 21 columns are filled here. The others, such as
                        // valid_date, other1–3, num1–3 and item_barcode, are left empty in every
                        // row.
                        DataTable dt = this.GetNewDetailTable();
                        foreach (var detail in details)
                        {
                            DataRow row = dt.NewRow();
                            row["sheet_no"] = detail.sheet_no;
                            row["item_no"] = detail.item_no;
                            row["order_qty"] = detail.order_qty;
                            row["real_qty"] = detail.real_qty;
                            row["large_qty"] = detail.large_qty;
                            row["orgi_price"] = detail.orgi_price;
                            row["valid_price"] = detail.valid_price;
                            row["sub_amt"] = detail.sub_amt;
                            row["sale_price"] = detail.sale_price;
                            row["tax"] = detail.tax;
                            row["memo"] = detail.memo;
                            row["produce_date"] = detail.produce_date;
                            row["row_id"] = detail.row_id;
                            dt.Rows.Add(row);
                        }
                        // The DataTable is passed as a table-valued parameter of the SQL type
                        // im_sheet_detail.
                        SqlParameter[] paras = new SqlParameter[]{
                        new SqlParameter("@detail",SqlDbType.Structured){Value=dt,TypeName="im_sheet_detail"}};
                        // The procedure runs at once, outside the repository's change tracking, so
                        // those lines are already written when the header is added below.
                        this.Repository.Database.ExecuteSqlCommand(SP_NAME + " @detail", paras);
                    }
                }
                // The header is saved only after the lines have been written.
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a false result, with its message returned in err.
                // Nothing is rethrown to the caller.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the empty shape of the structured parameter. Columns added by name only are of
        /// type string, and assigned values are converted to text. Table-valued parameters match
        /// columns by position, so this order must follow the im_sheet_detail type.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            DataTable dt = new DataTable()
            {
                Columns = { 
                   "sheet_no",
                "item_no",
                "order_qty",
                "real_qty",
                "large_qty",
                "orgi_price",
                "valid_price",
                "sub_amt",
                "sale_price",
                "tax",
                "valid_date",
                "other1",
                "other2",
                "other3",
                "num1",
                "num2",
                "num3",
                "memo",
                "produce_date",
                "row_id",
                 "item_barcode"}
            };
            return dt;
        }


        /// <summary>
        /// 对审核成功之后的主单DTO对象做相应处理
        /// </summary>
        /// <param name="mstDTO">传入的主表DTO对象</param>
        /// <param name="master">刚保存完的主表实体对象</param>
        /// <param name="operId">操作员工号（预处理参数）</param>
        /// <param name="operName">操作员姓名（预处理参数）</param>
        /// <param name="branchNo">分店（门店）-机构编码（预处理参数）</param>
        /// <param name="branchName">分店（门店）-机构名称（预处理参数）</param>
        protected override void DealApproveReturnMasterDTO(MCMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // Marks the returned DTO as approved. The approver number and name come from the
            // current operator, and the work date and time stamp come from the approved entity.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 创建查询机构时的机构范围类型的查询列表
        /// </summary>
        /// <param name="isArea">不同于机构的实际只是机构范围类型的配置不同而已</param>
        /// <param name="areaNo">机构范围类型：如果是特殊机构范围类型，参数为ID，否则为编码</param>
        /// <param name="queryParams">附加的查询条件</param>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // The "type" value is read through dynamic and must offer ToObject<string>(), as a
            // JSON token does. A missing key gives "".
            List<Expression<Func<t_bd_branch_area, bool>>> whereExprLst = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only type "0" gets the base branch-area conditions. Any other value, or no value at
            // all, returns an empty list, which adds no filter.
            if ("0".Equals(type))
            {
                whereExprLst.AddRange((base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams)));
            }
            return whereExprLst;
        }

        /// <summary>
        /// 将任意主单类型的对象转换成主单DTO
        /// </summary>
        /// <param name="master">任意主单类型的对象</param>
        /// <returns>主单DTO</returns>
        protected override MCMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            // Returns a new, empty DTO whatever master is passed in. No field of the entity is
            // copied.
            return new MCMasterDTO();
        }


        /// <summary>
        /// 生成商品明细导出文件名
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <returns>文件名</returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Adds the sheet-type label in front of the base file name for this sheet number.
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "现烤入库单" + fileName;
            return fileName;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Builds its name from the item-details export name, so both exports produce the same
            // file name for a sheet number.
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "现烤入库单" + fileName;
            return fileName;
        }
        /// <summary>
        /// 更新商品参考信息中的价格信息<br />
        /// [参考：3.5.1.4.19	参考信息接口规范]
        /// </summary>
        /// <param name="obj">商品参考信息</param>
        /// <param name="loginBranchNo">当前操作员登录的机构(总部/门店)</param>
        /// <param name="queryParams">查询参数集：需要用到的参数保存在字典列表中
        /// （可扩展参数：priceKind：价格类型；未指定参数和传参为NULL作为默认值处理）
        /// </param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The purchase-side price (kind "3") is read for the branchNo from queryParams, or for
            // "" when that key is absent. The sale price (kind "2") is always read for the
            // operator's login branch.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<string> itemNos = new List<string> { obj.item_no };
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, loginBranchNo, "2");
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, branchNo, "3");
            // Each field is set only when its lookup returns something, and the first entry is
            // taken. Fields with no result keep their old value.
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// 更新商品参考信息中的库存信息<br />
        /// [参考：3.5.1.4.19	参考信息接口规范]
        /// </summary>
        /// <param name="obj">商品参考信息</param>
        /// <param name="loginBranchNo">当前操作员登录的机构(总部/门店)</param>
        /// <param name="queryParams">查询参数集：需要用到的参数保存在字典列表中
        /// （可扩展参数：priceKind：价格类型；未指定参数和传参为NULL作为默认值处理）
        /// </param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Stock is read for the branchNo in queryParams, not for the login branch. A missing
            // key gives "".
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The loginBranchNo key must be present, because indexing a dictionary with a missing
            // key throws. The value is cast through dynamic to string.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            // Passes the same arguments to the base overload, with the item list moved to the
            // first position.
            List<PriceDTO> priceDtos = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceDtos;
        }

        /// <summary>
        /// 获取明细的页脚DTO对象列表
        /// </summary>
        /// <param name="details">明细列表</param>
        /// <returns>明细的页脚DTO对象列表</returns>
        public override List<MCDetailDTO> GetFooterDTO(List<MCDetailDTO> details)
        {
            // Always returns exactly one footer row labelled "合计". It holds the sums when there
            // are details, and only the label when details is null or empty.
            List<MCDetailDTO> lstFooter = new List<MCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                // 计数、数量、金额
                decimal qty1 = 0, qty2 = 0, qty3 = 0, qty4 = 0, qty5 = 0, qty6 = 0, qty7 = 0, qty8 = 0;
                // Only large_qty, real_qty, sub_amt and tax_amt are summed, with nulls counted as
                // zero. For example, real_qty values 3, null and 5 give a footer real_qty of 8.
                foreach (MCDetailDTO d in details)
                {
                    // 数量1	
                    qty1 += d.large_qty.GetValueOrDefault();
                    // 数量2（实行数量）
                    qty2 += d.real_qty.GetValueOrDefault();
                    // 金额1（售价）
                    qty4 += d.sub_amt.GetValueOrDefault();
                    // 金额4(进项税)
                    qty7 += d.tax_amt.GetValueOrDefault();
                }
                MCDetailDTO footer = new MCDetailDTO();
                footer.item_no = "合计";
                footer.large_qty = qty1;
                footer.real_qty = qty2;
                footer.sub_amt = qty4;
                footer.tax_amt = qty7;
                lstFooter.Add(footer);
            }
            // This branch runs only when details was null or empty, so the grid still gets a
            // totals row.
            if (lstFooter.Count == 0)
            {
                MCDetailDTO footer = new MCDetailDTO();
                footer.item_no = "合计";
                lstFooter.Add(footer);
            }
            return lstFooter;
        }

        #region OnItemEnter回车商品录入
        /// <summary>
        /// 创建“根据商品编码录入商品信息”时的查询条件
        /// </summary>
        /// <param name="dicQueryParams">调用方提供的附加参数</param>
        /// <returns>LINQ格式的查询条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // CreateBaseWhereExpr returns an empty list, so item entry adds no conditions beyond
            // those of the base class. The scan, select and import hooks below work the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 补充商品的价格信息
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="stockNo">调出店编码</param>
        /// <param name="queryParams">附加参数</param>
        /// <param name="curOperId">当前操作员工号</param>
        /// <param name="curBranchNo">当前机构编码</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Both price kinds are looked up for stockNo alone. queryParams, the operator and the
            // current branch are not used.
            List<string> itemNos = new List<string> { item.item_no };
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            // sale_price is set only when a kind "3" price exists, and it is then taken from the
            // first kind "2" entry.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                item.sale_price = salePriceLst.First().price;
            }
        }

        #endregion

        #region LoadScan扫码录入
        /// <summary>
        /// 创建“载入扫描单的商品”（LoadScan）时的查询条件
        /// </summary>
        /// <param name="dicQueryParams">调用方提供的附加参数</param>
        /// <returns>LINQ格式的查询条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region LoadSelectItems查询商品
        /// <summary>
        /// 创建“选择查询规则条件的商品”（LoadSelectItems）时的查询条件
        /// </summary>
        /// <param name="dicQueryParams">调用方提供的附加参数</param>
        /// <returns>LINQ格式的查询条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 价格
        /// <summary>
        /// 补充商品的价格信息
        /// </summary>
        /// <param name="items">商品</param>
        /// <param name="stockNo">调拨机构（编码）</param>
        /// <param name="queryParams">附加参数</param>
        /// <param name="curOperId">当前操作员工号</param>
        /// <param name="curBranchNo">当前机构编码</param>
        public override void CompletePriceInfo(List<MCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Fetches both price kinds for all items in two calls and then matches them back by
            // item_no, instead of querying once per item.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            List<PriceDTO> priceLst = getItemPriceBase(itemNos, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
                {
                    // Every item must have a kind "3" entry, because First throws when none
                    // matches. A missing sale price only leaves sale_price as it was.
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                    PriceDTO sale = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                    if (sale != null)
                    {
                        p.sale_price = sale.price;
                    }
                });
        }
        #endregion

        #region 导入数据
        /// <summary>
        /// 创建导入中补充商品信息时的查询条件
        /// </summary>
        /// <param name="dicQueryParams">调用方提供的附加参数</param>
        /// <returns>LINQ格式的查询条件</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns no extra conditions. GetImportData below builds its own SQL instead.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 获取导入数据
        /// </summary>
        /// <param name="filePath">导入文件的全路径</param>
        /// <param name="hasColumnHeader">是否有列头</param>
        /// <param name="columnMaps">列映射集合</param>
        /// <param name="stockNo">机构编码</param>
        /// <param name="dicQueryParams">附加条件</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前机构编号</param>
        /// <param name="lstInvalidItemNo">无效的商品编码集</param>
        /// <param name="invailditems">无效商品的提示信息,例如：货号10009已淘汰。</param>
        /// <param name="serverMapPath">服务器映射路径</param>
        /// <param name="txtFilePath">无效的商品单号（txt）</param>
        /// <returns>导入数据集合</returns>
        public override List<MCDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
            string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // Pipeline: read the file into a DataTable, collect its distinct codes, build one SQL
            // query for the matching items, filter it by data rights and item status, fill in
            // prices, then turn the file rows into merged detail DTOs. Codes that match nothing
            // are returned and also written to an Excel file.
            List<MCDetailDTO> ret = new List<MCDetailDTO>();
            lstInvalidItemNo = new List<string>();
            List<int> lstInvalidIdx = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file silently returns an empty list. An existing file with no rows throws
            // instead, see below.
            if (!File.Exists(filePath))
                return ret;
            DataTable dt = null;
            string extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            // The extension is compared in lower case. Any extension other than .xls, .xlsx or
            // .txt leaves dt null, which leads to the exception below.
            if ((extension == ".xls") || (extension == ".xlsx"))
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (extension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            ImportColumnMap mapBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            // Without a column mapped to item_no, nothing can be matched, so an empty result is
            // returned.
            if (mapItemNo == null)
                return ret;
            string sourceItemNoCol = mapItemNo.source;
            //将商品编码去重
            List<string> itemnolist = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList<string>();
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            ImportColumnMap mapRealQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            // Adds the mapped quantity column when the file lacks it, so the lookup by that name
            // in RefreshImportDetailDTO finds a column instead of throwing.
            if (mapRealQty != null)
            {
                if (!dt.Columns.Contains(mapRealQty.source))
                {
                    dt.Columns.Add(mapRealQty.source);
                }
            }
            // 是检查货位
            bool bCheckPlace = !string.IsNullOrEmpty(requirePlace);
            // strStock holds the CTEs and the SELECT, and strWhere holds the filter. They are
            // joined only when the query runs, which lets the data-rights section clear the SELECT
            // on its own.
            StringBuilder strStock = new StringBuilder();
            StringBuilder strWhere = new StringBuilder(" where 1=1 ");
            // stockQty adds up stock across all branches that share the first four characters of
            // the branch code. For example, stockNo "010203" gives the prefix "0102", and the
            // stock of "0102" and "010299" is combined into one row per item.
            strStock.AppendLine(";with stockQty as (");
            strStock.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            strStock.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            strStock.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            strStock.AppendLine(")");
            // Extra CTEs are added only when requirePlace is non-empty. imStock keeps one location
            // per item at @stockNo, ordered by location status and then place_no. combItemDis
            // keeps one combination row per item whose combined item has combine_sta '4' and stock
            // at @stockNo.
            if (bCheckPlace)
            {
                strStock.AppendLine(",imStock as(");
                strStock.AppendLine("select * from (");
                strStock.AppendLine("	SELECT ");
                strStock.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                strStock.AppendLine("		AS RowNo,");
                strStock.AppendLine("	item_no = a.item_no,");
                strStock.AppendLine("	place_no = p.place_no,");
                strStock.AppendLine("	place_name = p.place_name,");
                strStock.AppendLine("	branch_no = a.branch_no,");
                strStock.AppendLine("	status = p.status");
                strStock.AppendLine("	from t_im_stock_target a");
                strStock.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                strStock.AppendLine("	)t");
                strStock.AppendLine("where t.RowNo=1");
                strStock.AppendLine(")");

                strStock.AppendLine(",combItemDis as(select * from (");
                strStock.AppendLine("	SELECT ");
                strStock.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                strStock.AppendLine("		AS RowNo,");
                strStock.AppendLine("	item_no = a.item_no,");
                strStock.AppendLine("	comb_item_no = a.comb_item_no,");
                strStock.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");
                strStock.AppendLine("	from t_bd_item_combsplit a");
                strStock.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                strStock.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                strStock.AppendLine("	)t");
                strStock.AppendLine("where t.RowNo=1");
                strStock.AppendLine(")");
            }

            strStock.AppendLine("select ");
            strStock.AppendLine("item_no = i.item_no,");
            strStock.AppendLine("item_name = i.item_name,");
            strStock.AppendLine("item_subno = i.item_subno,");
            strStock.AppendLine("item_size = i.item_size,");
            strStock.AppendLine("item_price = i.price,");
            strStock.AppendLine("item_sup_flag = i.item_sup_flag,");
            strStock.AppendLine("item_rem = i.item_rem,");
            strStock.AppendLine("item_supcust = i.item_supcust,");
            strStock.AppendLine("item_clsno = i.item_clsno,");
            strStock.AppendLine("item_brand = i.item_brand,");
            strStock.AppendLine("unit_no = i.unit_no,");
            strStock.AppendLine("valid_days = i.valid_days,");
            strStock.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            strStock.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            strStock.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            strStock.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            strStock.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            strStock.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            strStock.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            strStock.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            strStock.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            strStock.AppendLine("main_supcust = i.main_supcust,");
            strStock.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            strStock.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            strStock.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // The tax setting chooses between computing taxes with dbo.fn_get_item_tax for today's
            // date and reading the stored purchase and sale tax columns directly.
            if (_sysSetSrv.TaxShow())
            {
                strStock.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                strStock.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                strStock.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                strStock.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                strStock.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                strStock.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            strStock.AppendLine("combine_sta = i.combine_sta,");
            strStock.AppendLine("item_stock = i.item_stock,");
            strStock.AppendLine("status = i.status,");
            strStock.AppendLine("try_flag = i.try_flag,");
            strStock.AppendLine("stock_type = i.stock_type,");
            strStock.AppendLine("product_area = i.product_area,");
            strStock.AppendLine("package_ratio = i.package_ratio,");
            // Branch-price columns come from t_pc_branch_price for the four-character prefix of
            // @stockNo. Where no branch row exists, the item master value is used instead.
            strStock.AppendLine("branch_no = ISNULL(p.branch_no,''),");
            strStock.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            strStock.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");//如果是割箱店就为零
            strStock.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            strStock.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            strStock.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            strStock.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            strStock.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            strStock.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            strStock.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            strStock.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            strStock.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            strStock.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            strStock.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            strStock.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            strStock.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            strStock.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            strStock.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            strStock.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // Stock and cost come from the aggregated stockQty CTE. Items without stock rows get
            // 0.
            strStock.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            strStock.AppendLine("other_stock=0.00,");
            strStock.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            strStock.AppendLine("not_sale_days = i.not_sale_days,");
            // Location columns come from imStock only when it was built. Otherwise they are empty
            // strings, so the result shape is the same either way.
            if (bCheckPlace)
            {
                strStock.AppendLine("place_no = iss.place_no, ");
                strStock.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                strStock.AppendLine("place_no = '', ");
                strStock.AppendLine("place_name = '',");
            }
            strStock.AppendLine("box_conn_qty = i.box_conn_qty,");
            // Quantity and amount columns start at zero. They are filled from the file rows later,
            // in RefreshImportDetailDTO.
            strStock.AppendLine("large_qty = 0.00,");
            strStock.AppendLine("real_qty = 0.00,");
            strStock.AppendLine("send_qty = 0.00,");
            strStock.AppendLine("sub_amt = 0.00,");
            strStock.AppendLine("sale_total = 0.00,");
            strStock.AppendLine("tax_amt = 0.00,");
            strStock.AppendLine("memo = ''");
            strStock.AppendLine("from t_bd_item_info i");
            strStock.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            // The stock join uses @branchNo, and the price join uses @stockNo. Both parameters are
            // set to stockNo further down.
            strStock.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            strStock.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (bCheckPlace)
            {
                strStock.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                strStock.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            strStock.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            strStock.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            strStock.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            strStock.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            strStock.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            strStock.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            strStock.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            strStock.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            strStock.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            strStock.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            strStock.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            StringBuilder sbItems = new StringBuilder();
            // Builds the SQL IN list from the distinct codes, doubling single quotes. For example,
            // the codes A1 and O'K become 'A1', 'O''K'.
            for (int i1 = 0; i1 < itemnolist.Count; i1++)
            {
                string itemno1 = (itemnolist[i1] ?? "").Replace("'", "''");
                if (i1 == 0)
                {
                    sbItems.Append(string.Format("'{0}'", itemno1));
                }
                else
                {
                    sbItems.Append(string.Format(", '{0}' ", itemno1));
                }
            }

            // In import-choice mode the group starts with the false term "1 = 2", so each chosen
            // lookup can be added as " or ...". For example, Item_No_And_Barcode gives "and ( 1 =
            // 2 or i.item_no in (...) or exists(...barcode...) )".
            if (this.ImportChoose)
            {
                // A primaryKey that is not numeric makes Convert.ToInt32 throw. A missing key
                // counts as 0.
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");

                ImportChooseFlag chooseType = this.GetImportChooseFlag(primaryKey);
                strWhere.Append("and ( 1 = 2 ");
                switch (chooseType)
                {
                    case ImportChooseFlag.Item_No:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Sub_No:
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Item_No_And_Sub_No:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", sbItems.ToString());
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Barcode:
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Item_No_And_Barcode:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", sbItems.ToString());
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Sub_No_And_Barcode:
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItems.ToString());
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItems.ToString());
                        break;
                    case ImportChooseFlag.Item_No_And_Sub_No_And_Barcode:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", sbItems.ToString());
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", sbItems.ToString());
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItems.ToString());
                        break;
                    default:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", sbItems.ToString());
                        break;
                }
                strWhere.Append(" ) ");


            }
            else
            {
                // Without import choice, file values are matched against item_no only.
                strWhere.AppendFormat("and (i.item_no in ({0}))", sbItems.ToString());
            }
            #region 商品的数据权限

            //根据商品信息表的品牌、经营方式的组合数据权限过滤商品信息		

            if (sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights apply only when price data authorization is on. If any right is of type
                // NotExists, no brand or class filter is added.
                List<DataRight> dataRightList = this._grantSrv.GetDataRights(currentOperId);
                if (dataRightList.Count > 0)
                {
                    if (!dataRightList.Any(e => e.dataRightType == DataRightType.NotExists))
                    {
                        foreach (var item in dataRightList)
                        {
                            if (item.dataRightType == DataRightType.Brand)
                            {
                                if (item.typeList.Count > 0)
                                {
                                    // When the brand_one_level_6bit setting is "1", brands must
                                    // match exactly. Otherwise they are matched by their 1- and
                                    // 2-character prefixes, as for classes.
                                    var sluiceControl = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (sluiceControl == "1")
                                    {
                                        strWhere.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", item.typeList));
                                    }
                                    else
                                    {
                                        // Collects each right's first one and first two
                                        // characters, without duplicates. For example, "A12" and
                                        // "B3" give A, A1, B and B3, and the filter becomes
                                        // left(brand,1) or left(brand,2) in ('A','A1','B','B3').
                                        List<string> strCls = new List<string>();
                                        foreach (string str in item.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(str))
                                            {
                                                if (str.Length >= 1 && !strCls.Contains(str.Substring(0, 1)))
                                                {
                                                    strCls.Add(str.Substring(0, 1));
                                                }
                                                if (str.Length >= 2 && !strCls.Contains(str.Substring(0, 2)))
                                                {
                                                    strCls.Add(str.Substring(0, 2));
                                                }
                                            }
                                        }
                                        strWhere.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", strCls));
                                    }
                                }
                            }
                            if (item.dataRightType == DataRightType.Cls)
                            {
                                if (item.typeList.Count > 0)
                                {
                                    List<string> strCls = new List<string>();
                                    foreach (string str in item.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(str))
                                        {
                                            if (str.Length >= 1 && !strCls.Contains(str.Substring(0, 1)))
                                            {
                                                strCls.Add(str.Substring(0, 1));
                                            }
                                            if (str.Length >= 2 && !strCls.Contains(str.Substring(0, 2)))
                                            {
                                                strCls.Add(str.Substring(0, 2));
                                            }
                                        }
                                    }
                                    // The class filter is built the same way, using the prefixes
                                    // of the rights' class codes against item_clsno.
                                    strWhere.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", strCls));
                                }
                            }
                        }
                    }
                }
                else
                {
                    //当具有授权控制的时候，默认是不允许用户查看任何数据		
                    strStock.Clear();
                }
            }
            #endregion

            // A separate query finds the file's codes that are not managed in stock and not
            // combined, or that are marked sale_flag '2'. These are reported to the user and are
            // the same items removed by the filters added below.
            string invalidItemNo = string.Empty;
            StringBuilder strItemInvalid = new StringBuilder();
            strItemInvalid.AppendLine("select");
            strItemInvalid.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            strItemInvalid.AppendLine("from t_bd_item_info i");
            strItemInvalid.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            strItemInvalid.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemnolist.Select(e => (e ?? "").Replace("'", "''")))));
            List<InnerItemInfo> itemInvlidInfo = this.Repository.QueryReadUncommitted<InnerItemInfo>(strItemInvalid.ToString());
            if (itemInvlidInfo == null || itemInvlidInfo.Count() <= 0)
            {
                invalidItemNo = string.Empty;
            }
            else
            {
                string notManagementStockItemNoStr = string.Empty;
                string saleFlagInvalidItemNoStr = string.Empty;
                invalidItemNo = string.Empty;
                foreach (var item1 in itemInvlidInfo)
                {
                    // An item that meets both conditions is listed only in the first group,
                    // because of the else-if.
                    if (item1.item_stock != "1" && item1.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notManagementStockItemNoStr))
                        {
                            notManagementStockItemNoStr = "<br>不管理库存并且非捆绑商品：";
                        }
                        notManagementStockItemNoStr += string.Format("{0},", item1.item_no);
                    }
                    else if (item1.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleFlagInvalidItemNoStr))
                        {
                            saleFlagInvalidItemNoStr = "<br>已淘汰：";
                        }
                        saleFlagInvalidItemNoStr += string.Format("{0},", item1.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(notManagementStockItemNoStr))
                {
                    // Removes the trailing comma. For example, items 1001 and 1002 give
                    // "<br>不管理库存并且非捆绑商品：1001,1002。".
                    notManagementStockItemNoStr = notManagementStockItemNoStr.Substring(0, notManagementStockItemNoStr.Length - 1);
                    invalidItemNo = invalidItemNo + notManagementStockItemNoStr + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleFlagInvalidItemNoStr))
                {
                    saleFlagInvalidItemNoStr = saleFlagInvalidItemNoStr.Substring(0, saleFlagInvalidItemNoStr.Length - 1);
                    invalidItemNo = invalidItemNo + saleFlagInvalidItemNoStr + "。";
                }
            }

            if (!string.IsNullOrWhiteSpace(invalidItemNo))
            {
                // invailditems stays empty unless at least one invalid item was found.
                invailditems = invalidItemNo;
            }
            //仅仅过滤管理库存并且非捆绑商品/非⼲拌类扣⽐商品，进价为0不过滤
            strWhere.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");
            //过滤淘汰商品不显示数据
            strWhere.Append(" AND i.sale_flag != '2' ");
            // Only the status filters above and the SQL query below affect the result. This
            // description is not used again in this method.
            string strInvalid = string.Empty;

            if (!string.IsNullOrEmpty(filterItemNoType))
                strInvalid = GetItemNoTypeDesc(filterItemNoType);

            List<MCDetailDTO> query1 = new List<MCDetailDTO>();
            List<SqlParameter> lstPara = new List<SqlParameter>();
            // Both parameters get stockNo, so stock and prices are read for the same branch
            // prefix.
            lstPara.Add(new SqlParameter("@stockNo", stockNo));
            lstPara.Add(new SqlParameter("@branchNo", stockNo));
            query1 = this.Repository.QueryReadUncommitted<MCDetailDTO>(strStock.ToString() + strWhere.ToString(), lstPara.ToArray());
            // 删除掉在实物商品中重复的需要导入的商品编码。
            itemnolist = itemnolist.Distinct().ToList();
            // Barcodes are loaded only in import-choice mode with a barcode-based choice and at
            // least one matched item. They cover every barcode of the matched items and feed the
            // barcode step of GetFirstItem.
            List<t_bd_item_barcode> lstBarcode = new List<t_bd_item_barcode>();
            if (this.ImportChoose && (query1 != null) && (query1.Count > 0))
            {
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");

                ImportChooseFlag chooseType = this.GetImportChooseFlag(primaryKey);
                switch (chooseType)
                {
                    case ImportChooseFlag.Barcode:
                    case ImportChooseFlag.Item_No_And_Barcode:
                    case ImportChooseFlag.Sub_No_And_Barcode:
                    case ImportChooseFlag.Item_No_And_Sub_No_And_Barcode:
                        sbItems = new StringBuilder();
                        for (int i = 0; i < query1.Count; i++)
                        {
                            string itemno = (query1[i].item_no ?? "").Replace("'", "''");
                            if (i == 0)
                            {
                                sbItems.Append(string.Format("'{0}'", itemno));
                            }
                            else
                            {
                                sbItems.Append(string.Format(", '{0}' ", itemno));
                            }
                        }
                        string strBarcode = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ",
                            sbItems.ToString());
                        lstPara = new List<SqlParameter>();
                        lstBarcode = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(strBarcode, lstPara.ToArray());
                        break;
                }
            }
            // Replaces each matched item's price and sale price with kind "3" and kind "2" values
            // for stockNo. Every matched item needs a kind "3" price, or this call throws.
            CompletePriceInfo(query1, stockNo, dicQueryParams, currentOperId, currentBranchNo);
            List<MCDetailDTO> lstData = new List<MCDetailDTO>();
            int idx = 0;
            // idx is the 1-based position of the code in the distinct list, not the row number in
            // the file. For example, if the third distinct code has no match, 3 is recorded next
            // to it in the invalid-code file.
            foreach (string strItemNo in itemnolist)
            {
                #region 查询符合发生的明细的商品
                MCDetailDTO itemInfo = null;
                idx++;
                string itemNo = strItemNo;
                //包括了扫描商品条码或商品货号的任意一种情况
                itemInfo = GetFirstItem(itemNo.Trim(), query1, lstBarcode);
                // GetFirstItem tries item_no, then item_subno, then barcodes. A code that fails
                // all three goes to the invalid lists.
                if (itemInfo == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidIdx.Add(idx);
                    continue;
                }
                // filterItemNoType is treated as a string of characters. For example, "18"
                // excludes matches whose combine_sta is "1" or "8", and those codes are reported
                // as invalid too.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(itemInfo.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidIdx.Add(idx);
                    continue;
                }
                string item_barcode = string.Empty;
                MCDetailDTO query1Temp = null;
                Predicate<MCDetailDTO> predicateQuery1 = e => e.item_no == itemNo;
                // File rows are selected by an exact, untrimmed match on the code column, while
                // GetFirstItem compares trimmed values.
                IEnumerable<DataRow> querySelected = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);

                if (querySelected == null)
                {
                    continue;
                }
                foreach (DataRow row in querySelected)
                {
                    // Items with stock_type "P" are kept apart by item and file barcode together,
                    // so one item scanned under two barcodes gives two detail lines. Other items
                    // are merged per item.
                    if (itemInfo.stock_type == "P")
                    {
                        if (mapBarcode != null)
                        {
                            item_barcode = SIConverter.TryStr(row[mapBarcode.source]).Trim();
                        }
                        else
                        {
                            item_barcode = "";
                        }
                        // The key uses the matched item's item_no, not the file value. Different
                        // file codes that resolve to the same item, for example a sub number and
                        // its item number, therefore land on one detail line.
                        predicateQuery1 = e => e.item_no == itemInfo.item_no && SIConverter.TryStr(e.item_barcode).Trim() == item_barcode;
                    }
                    else
                    {
                        predicateQuery1 = e => e.item_no == itemInfo.item_no;
                    }

                    if (lstData.Exists(predicateQuery1))
                    {
                        query1Temp = lstData.Find(predicateQuery1);
                        #region 统计显示送货商品列表，扫一次ENTER加1次数量 或商品相同则汇总
                    }
                    else
                    {
                        // Copies the query result into a new DTO, so the shared query1 entry is
                        // not changed when file values are applied to it.
                        query1Temp = new MCDetailDTO();
                        query1Temp = Mapper<MCDetailDTO, MCDetailDTO>(itemInfo, query1Temp);
                    }
                    #endregion
                    List<DataRow> lstRow = new List<DataRow>(new DataRow[] { row });
                    // Assigns the row's mapped values rather than adding them. For example, when
                    // two rows of one item hold 3 and 5, the line ends with real_qty 5.
                    RefreshImportDetailDTO(query1Temp, columnMaps, lstRow);

                    // A line is added only the first time its key is seen. Later rows with the
                    // same key update the line that is already in the list.
                    if (!lstData.Exists(predicateQuery1))
                    {
                        lstData.Add(query1Temp);
                    }
                }

                #endregion
            }
            lstData.ForEach(r => ret.Add(r));
            // Invalid codes already come from a distinct list, so this keeps the list paired
            // one-to-one with lstInvalidIdx.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The timestamped name keeps runs from overwriting each other. The file is written
                // under serverMapPath, and txtFilePath returns the matching .xls path under
                // _exportDirName.
                string usetime = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string path = serverMapPath;
                string f1 = path + "\\" + usetime;
                txtFilePath = _exportDirName + "/" + usetime;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidIdx, f1);
            }
            return ret;

        }


        #endregion 导入数据

        #region private function
        /// <summary>
        /// 装入第一个符合条件的商品
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <param name="items">商品列表</param>
        /// <param name="lstBarcode">商品条码list</param>
        /// <returns>符合条件的商品</returns>
        protected virtual MCDetailDTO GetFirstItem(string itemNo, List<MCDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {

            // Tries three lookups in order, each with trimmed values: item_no, then item_subno,
            // then barcode. The first match wins, so a code that is an item number never reaches
            // the barcode lookup.
            MCDetailDTO itemRet = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (itemRet != null) return itemRet;

            // 次级货号
            itemRet = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (itemRet != null) return itemRet;

            // 是否是商品条码
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                // Collects all barcode rows for this code and returns the first item in items
                // whose item_no is among them, or null if none is.
                var lstBarcodeold = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (lstBarcodeold != null && lstBarcodeold.Count > 0)
                {
                    return items.FirstOrDefault(p => lstBarcodeold.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                }
            }
            return null;
        }


        /// <summary>
        /// 公共方法
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Always returns an empty list, so the four where-expression hooks that use it add no
            // filtering.
            List<Expression<Func<InnerItemInfo, bool>>> whereExprLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExprLst;
        }


        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items that are not marked sale_flag "2" and are either managed in stock or
            // combined. This is the same rule that GetImportData applies in SQL.
            List<InnerItemInfo> ret = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return ret;
        }


        protected override MCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Maps the purchase fields to the generic ones: spec comes from purchase_spec, tax
            // from purchase_tax, and cost_price from avg_cost. Only pro_code1 to pro_code6 are
            // copied.
            var itemDTO = new MCItemDTO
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
            return itemDTO;
        }

        protected override MCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Builds a new detail line with zero quantities and amounts. They are set later by the
            // refresh or import steps.
            var detail = new MCDetailDTO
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
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };
            return detail;
        }

        protected override void FreshDeatil(MCDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // The amount is always price times real quantity, with nulls as zero. For example,
            // 12.5 × 2 gives 25. The flags and the fresh-amount argument are ignored.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
        }

        /// <summary>
        /// Scanned details need no extra work here.
        /// </summary>
        protected override void RefreshScanDetailDTO(MCDetailDTO d)
        {

        }

        protected override void FreshItem(MCItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Uses the same formula as FreshDeatil, applied to item DTOs: sub_amt equals price
            // times real_qty.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
        }

        /// <summary>
        /// Has no effect.
        /// </summary>
        protected override void RefreshImportDetailDTO(MCDetailDTO d)
        {
        }

        /// <summary>
        /// Applies one file row to a detail. Only real_qty, price and item_barcode are read, and
        /// the date columns and any other mapping are ignored.
        /// </summary>
        protected override void RefreshImportDetailDTO(MCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var m in columnMaps)
            {
                switch (m.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[m.source]);
                        // A value that cannot be parsed makes the lifted "< 0" check false, and
                        // HasValue then catches it. For example, "-3" and "abc" both end as 0.
                        if (d.real_qty < 0 || !d.real_qty.HasValue)
                            d.real_qty = 0;
                        break;
                    case "price":
                        // Price is taken as parsed, without the zero clamp that quantity gets.
                        d.price = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[m.source]);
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

        protected void RefreshImportDetailDTO(MCDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            // Applies the rows in order, so for each field the last row wins.
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }

        private MCItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
               MCItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            #region 第二步 补充商品相关的信息
            // Fills in prices and category names on the item first, so the conversion below copies
            // the finished values.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            #region 补商品的品类

            CompleteProCodeName(item);
            #endregion
            #endregion
            #region 第三步 补充Convert2GoodsDTO中没有的商品数据
            //优惠率
            if (!String.IsNullOrEmpty(discount))
            {
                // A non-numeric discount makes Convert.ToDecimal throw. An empty discount leaves
                // num1 unchanged.
                item.num1 = Convert.ToDecimal(discount);
            }
            // The itemDTO parameter is replaced by this conversion, so its incoming value is not
            // used.
            itemDTO = Convert2ItemDTO(item);
            //优惠率 调用FreshItemDTO方法，计算价格相关信息
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            #endregion
            return itemDTO;

        }

        #endregion

        public override List<MCItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<MCItemDTO> result = new List<MCItemDTO>();
            total = 0;
            string sqlTop = String.Empty;
            // The tree node type chooses the SQL builder: "cls", "brand" or "supply". Any other
            // type leaves the SQL text empty.
            switch (type)
            {
                case "cls":
                    sqlTop = this.GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sqlTop = this.GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sqlTop = this.GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            #region 完善查询条件
            string itemNoForLike = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";//系统默认的like代码转换前的模糊查询条件
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;//是否是精确查询
            // A 13-character code without Chinese characters is used as it is, for an exact match,
            // whatever isItemExactMatch says.
            if ((!string.IsNullOrEmpty(itemNoForLike)) && (!itemNoForLike.IsHasChinese()) && itemNoForLike.Trim().Length == 13)
            {
            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNoForLike) && itemNoForLike.Trim().Length >= 10 && !itemNoForLike.IsHasChinese())
                    {
                        // Long codes of 10 or more characters are matched by prefix. For example,
                        // "1234567890" becomes "1234567890%".
                        itemNoForLike = itemNoForLike + "%";
                    }
                    else
                    {
                        // Shorter or Chinese text is matched anywhere. For example, "6901" becomes
                        // "%6901%", and an empty value becomes "%%".
                        itemNoForLike = "%" + itemNoForLike + "%";
                    }
                }
            }
            List<MCItemDTO> lstSql = null;
            // The generated SQL must use @branchno and @itemno, because only these two parameters
            // are supplied.
            List<SqlParameter> lstPara = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo)
                ,new SqlParameter("@itemno",itemNoForLike)
            };
            lstSql = this.Repository.Database.SqlQuery<MCItemDTO>(sqlTop, lstPara.ToArray()).ToList();
            // Sorting, the removal of combine_sta "8" rows and the conversion all happen in memory
            // after the query.
            lstSql = SortList(lstSql, dicQueryParams);   //排序，返回lstSql     
            lstSql = lstSql.FindAll(r => r.combine_sta != "8");
            lstSql = Convert2ItemDTO_New(lstSql);
            #endregion
            if (lstSql != null && lstSql.Count > 0)
            {
                // total is the number of rows left after filtering. The whole list is returned,
                // and pageIndex and pageSize are not applied here.
                total = lstSql.Count;
                result.AddRange(lstSql);
            }
            return result;
        }
        private MCItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
              MCItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            #region 第二步 补充商品相关的信息
            // Same flow as getItemsEx, but it uses the *_new helpers, which work directly on the
            // item DTO, and it has no discount step.
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            #region 补商品的品类
            CompleteProCodeName_new(itemDTO);
            #endregion
            #endregion
            #region 第三步 补充Convert2GoodsDTO中没有的商品数据
            itemDTO = Convert2ItemDTO_New(itemDTO);
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            #endregion
            return itemDTO;

        }




        /// <summary>
        /// 取得仓库调拨单备份的配方
        /// </summary>
        /// <param name="comb_item_no">商品编码</param>
        public List<MCItemDTO> GetBakPeiFang(string comb_item_no)
        {
            string query = string.Empty;
            StringBuilder sql = new StringBuilder();
            // Reads the bill-of-materials lines of one combined item and exposes cost_price as
            // price, Unit_qty as real_qty, and their product as sub_amt. For example, cost 4 × 2.5
            // units gives 10.
            sql.Append(@"                                      
                        SELECT 
                        rtrim(Extent1.[comb_item_no])AS [comb_item_no], 
                        [Extent1].[bom_no] AS [bom_no], 
                        rtrim([Extent1].[item_no]) AS [item_no], 
		                 rtrim([Extent2].item_subno) AS item_subno, 
                        [Extent1].[item_qty] AS [item_qty],
						[Extent1].Unit_qty AS real_qty,
                        [Extent1].[memo] AS [memo], 
                        [Extent2].[item_name] AS [item_name], 
                        [Extent1].[branch_no] AS [branch_no], 
                        [Extent2].[unit_no] AS [unit_no], 
		                 [Extent2].item_size AS item_size, 
                        [Extent1].[loserate] AS [loserate], 
                        [Extent1].[cost_price] AS [cost_price], 
                        Extent1.cost_price AS price,
						Extent1.cost_price * Extent1.Unit_qty AS sub_amt,
                        [Extent1].[Unit_qty] AS [Unit_qty] 
                        FROM  [dbo].[t_bd_item_bom_detail] AS [Extent1]
                        LEFT OUTER JOIN [dbo].[t_bd_item_info] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
                        WHERE [Extent1].[comb_item_no] = @itemno  ");
            query = sql.ToString();
            List<SqlParameter> lstPara = new List<SqlParameter>();
            lstPara.Add(new SqlParameter("@itemno", comb_item_no));
            // The left join keeps BOM lines whose component is missing from t_bd_item_info. Their
            // name, sub number, unit and size then come back null.
            List<MCItemDTO> lstBom = this.Repository.Database.SqlQuery<MCItemDTO>(query, lstPara.ToArray()).ToList();
            return lstBom;
        }
    }
}
