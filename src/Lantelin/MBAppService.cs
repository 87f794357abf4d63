/*
 * Implements the business logic for one kind of stock-in sheet on top of a generic base class,
 * which drives saving, approving, item lookup, import and printing through overridable hooks. On
 * save, each detail's sub_amt is recomputed as valid_price times real_qty before the base save
 * runs. After saving or approving, selected master fields are copied back into the DTO returned to
 * the caller. Item windows, scans and imports only accept items that manage stock or are
 * combination items and are not discontinued, and the price lookups fill in their cost and sale
 * prices. GetImportData reads an Excel or text file, resolves each code to an item by number,
 * sub-number or barcode, and merges file rows into detail DTOs. It writes codes that match no item
 * to a spreadsheet, and CreatePosPrintContent renders an HTML receipt of item quantities with
 * their rounded total.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 【现烤入库单】业务逻辑层,限现烤支店
    /// </summary>
    public partial class MBAppService : BaseBusinessAppService<MBMasterDTO, MBDetailDTO, MBOrderDTO, MBItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {

        #region A、属性
        /// <summary>
        /// 参数表业务接口
        /// </summary>
        private IMBSetting _MBSetSrv = new MBSetting();

        /// <summary>
        /// Like the setting service above, this sheet-number service is created once for each
        /// MBAppService instance and kept for its lifetime.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        #endregion

        #region B、构造函数
        /// <summary>
        /// 创建MBAppService，【现烤入库单】业务逻辑层
        /// </summary>
        public MBAppService()
            : base(new MBValidator())
        {
        }
        #endregion

        #region C、方法

        #region 保存单据管理
        /// <summary>
        /// 保存前置业务处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)
        {
            // Runs once for every new detail before the base class persists the sheet, so the
            // stored line amounts and branch always reflect the rows being saved.
            foreach (t_ms_sheet_detail item in details)
            {
                // A null price or quantity counts as zero; for example valid_price 2.5 and
                // real_qty 4 give sub_amt 10, while a missing real_qty gives 0.
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                // Every detail takes the master's branch, whatever branch_no the DTO carried in.
                item.branch_no = master.branch_no;
            }
            // The base save is called last, so it sees the recomputed amounts and the copied
            // branch.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 保存前置业务处理（修改时使用）
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // The edit screen may send null for the added or updated lists; they are replaced with
            // empty lists so the loops below do not throw.
            if (addedDetails == null)
            {
                addedDetails = new List<t_ms_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_ms_sheet_detail>();
            }

            // The full detail list and the added and updated lists are each recomputed, because
            // the base class may persist from any of them; deleted rows are left untouched.
            foreach (t_ms_sheet_detail item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            foreach (t_ms_sheet_detail item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            // Uses the same formula as a new save: valid_price times real_qty, with nulls counted
            // as zero.
            foreach (t_ms_sheet_detail item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            // The base method receives the replaced lists, so it gets empty lists instead of null
            // for added and updated rows.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 处理保存单据时返回的单据主表DTO属性
        /// </summary>
        protected override void DealNewReturnMasterDTO(MBMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values that exist only after the save (generated sheet number, time
            // stamp, total amount, print count) into the DTO the client gets back, together with
            // the operator passed in.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 修改状态下保存后处理单据主表DTO的方法
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(MBMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an edit, only the modifier name and the new time stamp are sent back; the
            // client needs the fresh time stamp for its next save.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 新建详细表对象
        /// </summary>
        /// <returns></returns>
        protected override t_ms_sheet_detail CreateDetail(string sheetNo, MBDetailDTO dto)
        {
            // The detail's valid_price comes from the DTO's price field; produce_date falls back
            // to the current time when the DTO has none. Fields such as order_qty are not set
            // here.
            t_ms_sheet_detail detail = new t_ms_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                produce_date = dto.produce_date.HasValue ? dto.produce_date.Value : DateTime.Now,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                branch_no = dto.branch_no,
                bom_no = dto.bom_no,
                valid_price = dto.price,
            };
            return detail;
        }

        /// <summary>
        /// Builds an empty table whose columns follow the detail fields in the order listed; each
        /// column is added by name only, so every column holds strings.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            var table = new DataTable
            {
                Columns = {
                            "sheet_no",//单据编号
                            "item_no",//商品编号
                            "order_qty",
                            "real_qty",//数量
                            "large_qty",//大单位数量
                            "orgi_price",
                            "valid_price",//成本价
                            "sub_amt",//成本金额
                            "sale_price",//售价
                            "tax",//税金
                            "valid_date",//效期
                            "other1",
                            "other2",
                            "other3",
                            "num1",
                            "num2",
                            "num3",
                            "memo",
                            "produce_date",
                            "row_id",
                            "item_barcode"
                        }
            };
            return table;
        }

        #endregion 保存单据管理

        #region 审核单据管理

        /// <summary>
        /// 处理审核单据时返回的单据主表DTO属性
        /// </summary>
        protected override void DealApproveReturnMasterDTO(MBMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the approval results into the returned DTO and sets isApproved, so the client
            // can switch the sheet to its approved state without reloading it.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion 审核单据管理

        #region 支店转换

        /// <summary>
        /// 为默认子组织选择界面组装查询条件
        /// </summary>
        /// <param name="isArea">选择的组织是否是地区</param>
        /// <param name="areaNo">地区编码</param>
        /// <returns>查询条件表达式</returns>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Starts with no conditions; unless the type test below passes, the caller gets an
            // empty list and no branch-area filter is applied.
            var expressionList = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            // When the key is present, its value is read dynamically and converted with
            // ToObject<string>(); when it is absent the type is treated as an empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            var tradeType = Convert.ToString(type);
            // Only type "0" adds the base class's area conditions; any other value, including a
            // missing one, leaves the list empty.
            if ("0".Equals(tradeType))
            {
                expressionList.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return expressionList;
        }

        #endregion 支店转换

        #region 查看功能
        /// <summary>
        /// 把【现烤入库单】的t_ms_sheet_master转换为MBMasterDTO
        /// </summary>
        protected override MBMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            // Returns a new DTO with default values; no field of the master is copied into it.
            MBMasterDTO mstDTO = new MBMasterDTO();
            return mstDTO;
        }

        #endregion

        #region 公用
        /// <summary>
        /// 生成单据明细的导出文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>文件名</returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Prefixes the base file name with the sheet title, so an export of sheet X is named
            // with 现烤入库单 followed by whatever the base builds for X.
            var filename = base.GenerateItemDetailsExportFileName(sheetNo);
            filename = "现烤入库单" + filename;
            return filename;
        }

        /// <summary>
        /// 生成按货号合计信息的导出文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>文件名</returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Takes its name from the base item-details name generator, with the same prefix
            // added.
            var filename = base.GenerateItemDetailsExportFileName(sheetNo);
            filename = "现烤入库单" + filename;
            return filename;
        }

        /// <summary>
        /// 补充引用商品信息的价格、库存等方法（需团队中的每一个人根据业务要求对方法进行重写）
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing branchNo key becomes an empty string, which is then passed to the
            // cost-price lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // The sale price is looked up with type "2" for the login branch, while the price
            // below uses type "3" for the branch chosen on the screen.
            var salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            var priceLst = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");
            // Each value is overwritten only when its lookup returned at least one row; otherwise
            // the reference object keeps the price it already had.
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
        /// 补充引用商品信息的价格、库存等方法（需团队中的每一个人根据业务要求对方法进行重写）
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Stock is read for the branch named in the query parameters, not the login branch; an
            // absent key gives an empty branch number.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 获取方案价格信息
        /// </summary>
        /// <param name="toBranchNo">支店编号</param>
        /// <param name="fromBranchNo">调拨支店编号</param>
        /// <param name="itemNos">商品编号列表</param>
        /// <returns>方案价格信息</returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The loginBranchNo entry is required, because the indexer throws KeyNotFoundException
            // when it is missing; its value is passed to the base lookup as the last argument.
            var tradeType = (string)(dynamic)queryParams["loginBranchNo"];
            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, tradeType);
            return priceLst;
        }

        /// <summary>
        /// 获取单据表头部 GridViewDTO（补充汇总值）
        /// </summary>
        public override List<MBDetailDTO> GetFooterDTO(List<MBDetailDTO> details)
        {
            // Always returns exactly one footer row whose item_no is the literal 合计, so the grid's
            // summary line exists even for an empty sheet.
            var list = new List<MBDetailDTO>();
            // With null or empty details the block is skipped and the fallback below adds a footer
            // with no totals.
            if (details != null && details.Count > 0)
            {
                var totalLarge = 0.00m;
                var totalReal = 0.00m;
                var totalCost = 0.00m;
                var totalSale = 0.00m;
                var totalBox = 0.00m;
                var totalLess = 0.00m;
                var totalBalance = 0.00m;
                var totalRemain = 0.00m;

                // Only large_qty, real_qty, sub_amt and tax_amt are summed, with null values
                // counted as zero; for example real_qty values 2, null and 3.5 give 5.5.
                foreach (var e in details)
                {
                    totalLarge = totalLarge + e.large_qty.GetValueOrDefault(0.00m);
                    totalReal = totalReal + e.real_qty.GetValueOrDefault(0.00m);
                    totalCost = totalCost + e.sub_amt.GetValueOrDefault(0.00m);
                    totalSale = totalSale + e.tax_amt.GetValueOrDefault(0.00m);
                }
                // The footer is a normal detail DTO, so the grid can place its totals in the same
                // columns as the item rows.
                var footer = new MBDetailDTO();
                footer.item_no = "合计";
                footer.large_qty = totalLarge;
                footer.real_qty = totalReal;
                footer.sub_amt = totalCost;
                footer.tax_amt = totalSale;
                list.Add(footer);
            }

            // Reached with an empty list only when details was null or empty.
            if (list.Count == 0)
            {
                var addFooter = new MBDetailDTO();
                addFooter.item_no = "合计";
                list.Add(addFooter);
            }

            return list;
        }
        #endregion

        #region 商品窗口三大方法

        /// <summary>
        /// 获取商品窗口查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // All three item-window queries share the base condition list built further down.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 组织商品价格信息
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Type "3" supplies the cost price and type "2" the sale price, both for stockNo, one
            // item at a time.
            var priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            // The sale price is applied only when a cost price was found; an item with only a
            // sale-price row keeps both of its existing prices.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                var salePrice = salePriceLst.FirstOrDefault();
                if (salePrice != null)
                {
                    item.sale_price = salePrice.price;
                }
            }
        }

        /// <summary>
        /// 获取扫描商品查询条件表达式
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 获取选择商品查询条件表达式
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 组织明细商品价格信息
        /// </summary>
        public override void CompletePriceInfo(List<MBDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Both price lists are fetched once for the whole batch and then matched to each DTO
            // by item_no, instead of querying once for each item.
            var itemNos = items.Select(p => p.item_no).ToList();
            var priceLst = getItemPriceBase(itemNos, stockNo, "3");
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                // Every item in the batch must have a type "3" price row; First throws
                // InvalidOperationException when none matches. A missing sale price only leaves
                // sale_price as it was.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                var salePrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }

        /// <summary>
        /// 获取导入商品查询条件表达式
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 是否按导入选择方式匹配商品
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                // Always true here, so GetImportData builds its match condition from the import
                // choose flag rather than matching on item_no alone.
                return true;
            }
        }

        /// <summary>
        /// 基础查询条件表达式
        /// </summary>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns an empty list, so the item-window, scan, select and import queries get no
            // extra expression conditions from this class; their filtering comes from
            // GetExtraWhereSQL and the base class.
            var expressionList = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return expressionList;
        }

        /// <summary>
        /// 判断商品是否符合要求，不符合要求的返回false
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in a fixed order and stop at the first failure, so an item that is
            // both inactive and discontinued reports only the status message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
            // An item passes this rule if it manages stock (item_stock "1") or is a combination
            // item (combine_sta "1"); only when both flags differ from "1" is it rejected.
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }
            // sale_flag "2" is rejected even for stock-managed items; the same flags are filtered
            // in GetExtraWhereSQL and in the import conditions.
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 把查询出来的InnerItemInfo属性赋值到MBItemDTO
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override MBItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Maps purchase_spec to spec, purchase_tax to tax and avg_cost to cost_price; price
            // and sale_price carry whatever CompletePriceInfo set on the item.
            var dto = new MBItemDTO()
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
        /// 把查询出来的Item转换为Detail
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override MBDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // New detail rows start with zero quantities and amounts and an empty memo, so
            // FreshDeatil and the footer totals work on numbers instead of nulls.
            var dto = new MBDetailDTO()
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
                memo = "",
            };
            return dto;
        }

        /// <summary>
        /// 保存查询出的item到Detail
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem">是否修改完商品后刷新其他信息</param>
        /// <param name="decFreshAmt">待刷新的金额</param>
        /// <param name="bFreshWgt">true刷新数量，false刷新金额</param>
        protected override void FreshDeatil(MBDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // All three refresh arguments are ignored; the line amount is always price times
            // real_qty with nulls as zero, so 3.2 at quantity 5 gives 16.
            d.sub_amt = d.price.GetValueOrDefault(0.00m) * d.real_qty.GetValueOrDefault(0.00m);
        }
        /// <summary>
        /// 刷新扫描的商品
        /// </summary>
        /// <param name="d">扫描的商品单据对象</param>
        protected override void RefreshScanDetailDTO(MBDetailDTO d)
        {
        }

        /// <summary>
        /// 保存查询出的item到Detail
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem">是否修改完商品后刷新其他信息</param>
        /// <param name="decFreshAmt">待刷新的金额</param>
        /// <param name="bFreshWgt">true刷新数量，false刷新金额</param>
        protected override void FreshItem(MBItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Same formula as FreshDeatil, applied to the item-window DTO.
            d.sub_amt = d.price.GetValueOrDefault(0.00m) * d.real_qty.GetValueOrDefault(0.00m);
        }
        /// <summary>
        /// 刷新Excel追加商品的值
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshImportDetailDTO(MBDetailDTO d)
        {
        }
        protected override void RefreshImportDetailDTO(MBDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Each mapping copies one file column onto the DTO; destinations not listed here, and
            // the two date columns, are left unchanged.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    // Quantities that cannot be parsed, or are negative, are stored as 0; for
                    // example -2 or "abc" both become 0.
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        if (d.real_qty == null || d.real_qty < 0)
                            d.real_qty = 0;
                        break;
                    case "price":
                        // The price is taken as parsed, so an unparsable cell sets price to null
                        // rather than keeping the old value.
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    // Mapped date columns are accepted without being read.
                    case "produce_date":
                        break;
                    case "valid_date":
                        break;
                    default:
                        break;
                }
            }
        }

        protected void RefreshImportDetailDTO(MBDetailDTO d, List<ImportColumnMap> columnMaps, List<DataRow> importData)
        {
            // Applies the rows in order to the same DTO, so a later row overwrites fields set by
            // an earlier one; rows with quantities 3 and then 5 leave real_qty at 5 rather than 8.
            importData.ForEach(row => this.RefreshImportDetailDTO(d, columnMaps, row));
        }

        /// <summary>
        /// 根据输入框录入的数据查找数据库并转换为dto
        /// </summary>
        /// <param name="stockNo">机构No</param>
        /// <param name="queryParams">条件</param>
        /// <param name="curOperId">当前人id</param>
        /// <param name="curBranchNo">当前人BranchNo</param>
        /// <param name="itemDTO">内部商品DTO</param>
        /// <param name="discount">数量</param>
        /// <param name="bFreshItem">是否修改完商品后刷新其他信息</param>
        /// <param name="bFreshWgt">白秤刷新数量，否则刷新金额</param>
        /// <param name="decFreshAmt">待刷新的金额</param>
        /// <returns>内部商品DTO</returns>
        private MBItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
        MBItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            #region 更新数据并返回

            //组织价格查询
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);

            // 组织商品分类
            CompleteProCodeName(item);

            //折扣刷数量
            if (!string.IsNullOrEmpty(discount))
            {
                // The discount value is written to the item before the DTO is built from it. A
                // value that is not numeric throws.
                item.num1 = Convert.ToDecimal(discount);
            }

            // item dto
            itemDTO = Convert2ItemDTO(item);
            // The order matters: prices and category names go onto the raw item first, then the
            // item is converted to a DTO, then the line amount is computed from that DTO's price
            // and quantity, and RefreshItemDTO runs last on the finished DTO.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //补充商品信息
            RefreshItemDTO(itemDTO);

            return itemDTO;
            #endregion
        }

        /// <summary>
        /// 获取额外的检索语句
        /// </summary>
        /// <param name="dicQueryParams">从界面传过来的查询参数</param>
        /// <returns>SQL</returns>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The fragment begins with "and" and uses the alias ii, so it can only be appended to
            // a query that already has a WHERE clause and names the item table ii.
            var sql = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";
            // Also removes any item that appears as a component in the split table of an item
            // whose combine_sta is "4".
            sql += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";
            return sql;
        }



        /// <summary>
        /// Builds fresh DTOs from existing ones, moving purchase_spec into spec, purchase_tax into
        /// tax and avg_cost into cost_price; this list version also copies build_date but not
        /// product_area.
        /// </summary>
        private List<MBItemDTO> Convert2ItemDTO_New(List<MBItemDTO> items)
        {
            var lst = items.Select(item => new MBItemDTO()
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

            return lst.ToList();
        }

        /// <summary>
        /// Single-item counterpart of the list version; it copies product_area but not build_date.
        /// </summary>
        private MBItemDTO Convert2ItemDTO_New(MBItemDTO item)
        {
            var dto = new MBItemDTO()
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

        #region 检索时候排序
        #endregion

        #region 打印

        /// <summary>
        /// 生成小票打印
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public override void CreatePosPrintContent(PosPrintDTO printDto, MBMasterDTO master, List<MBDetailDTO> details)
        {
            // The receipt is one HTML table whose width and font size come from printDto; the
            // result is returned through printDto.content rather than a return value.
            var content = new StringBuilder();

            //table头
            content.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            //标题
            content.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            //分割线
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            //单据号
            content.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            // The approval time is printed with the default ToString format, or left blank when
            // work_date is null; the text values around it are HTML-encoded.
            content.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            //分割线
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // Item lines go in a nested table at 97% width so the code/name column and the
            // quantity column can be sized separately.
            content.Append("<tr><td  colspan=\"2\">");
            content.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            // The total sums the rounded quantities, so it always matches the printed lines.
            decimal total = 0;

            //内容
            foreach (var model in details)
            {
                // Each item takes two rows: the item number followed by a slash on its own row,
                // then the name with the quantity right-aligned.
                content.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(model.item_no.Trim()) + "/</td></tr>");
                // A null real_qty becomes 0 through Convert.ToDecimal; quantities are rounded to
                // two places with banker's rounding, so 2.345 prints as 2.34.
                content.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(model.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(model.real_qty), 2).ToString().Trim() + "</td></tr>");

                // For example, lines of 1.234 and 2.345 print as 1.23 and 2.34, and the total
                // shows 3.57.
                total += Math.Round(Convert.ToDecimal(model.real_qty), 2);
            }
            content.Append("</table>");
            content.Append("</td></tr>");


            //分割线
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            //合计
            content.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");

            //备注
            content.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            //打印模块2-签名
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            // Both signature rows are 50px tall to leave room for a handwritten signature on the
            // printout.
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");

            //结束
            content.Append("</table>");

            // The built HTML replaces any content already held by printDto.
            printDto.content = content.ToString();
        }


        #endregion

        #region 导入

        /// <summary>
        /// 根据导入条件返回商品行数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hasColumnHeader"></param>
        /// <param name="columnMaps"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="lstInvalidItemNo"></param>
        /// <param name="serverMapPath"></param>
        /// <returns></returns>
        public override List<MBDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
                string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // The out parameters are set first, so every early return still leaves them as empty
            // lists and strings.
            var ret = new List<MBDetailDTO>();
            lstInvalidItemNo = new List<string>();
            var errorRows = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // A missing file returns no rows and no error, unlike an empty file, which throws
            // below.
            if (!File.Exists(filePath))
                return ret;

            DataTable dtInputFile = null;
            // The extension is compared in lower case, so .XLSX and .Txt are read as well; any
            // other extension leaves the table null and ends in the empty-file exception.
            var fileExt = Path.GetExtension(filePath);
            fileExt = fileExt.ToLower();
            if (fileExt == ".xls" || fileExt == ".xlsx")
            {
                dtInputFile = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (fileExt == ".txt")
            {
                dtInputFile = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            // The same exception covers an unsupported extension, a file that could not be read
            // into a table, and a file with no rows.
            if (dtInputFile == null || dtInputFile.Rows.Count == 0)
            {
                throw new System.ArgumentException("导入文件没有任何数据！");
            }
            // The item-number mapping is required, because it gives the code used to resolve each
            // row; without it the method returns an empty list. The barcode mapping is optional
            // and is only used for items whose stock_type is P.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            //Excel中的商品编号
            if (mapItemNo == null) return ret;
            //预处理
            var sourceItemNoCol = mapItemNo.source;
            //源excel导入商品编号
            var itemNos = dtInputFile.AsEnumerable().Select(e => e[sourceItemNoCol].TryStr()).Distinct().ToList();
            // filterItemNoType lists combine_sta values to reject, and a non-empty requirePlace
            // switches on the storage-place and combination CTEs below.
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var itemNo_dirs = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            // If a quantity column is mapped but missing from the file, an empty column is added
            // so that RefreshImportDetailDTO can index it without throwing; every row then gets
            // quantity 0.
            var realQtyColList = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (realQtyColList != null)
            {
                if (!dtInputFile.Columns.Contains(realQtyColList.source))
                {
                    dtInputFile.Columns.Add(realQtyColList.source);
                }
            }

            //根据输入参数，确定商品信息SQL语句
            var notEmptyPlaceNo = !string.IsNullOrEmpty(itemNo_dirs);
            // The item query is built in two parts: strSQL holds the CTEs, select list and joins,
            // and strConditionSql holds the WHERE clause; they are joined only when the query is
            // run.
            StringBuilder strSQL = new StringBuilder();
            //拼接过滤条件
            StringBuilder strConditionSql = new StringBuilder(" where 1=1 ");
            // The leading semicolon ends any previous statement, which a WITH clause requires.
            strSQL.AppendLine(";with stockQty as (");
            // Stock is summed across all branches that share the first four characters of their
            // number; for example rows for branches 0101A and 0101B both add into branch 0101, and
            // avg_cost is averaged over those rows.
            strSQL.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            strSQL.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            strSQL.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            strSQL.AppendLine(")");
            // The place and combination CTEs are only defined when a place filter was given,
            // matching the joins and select columns added under the same condition.
            if (notEmptyPlaceNo)
            {
                strSQL.AppendLine(",imStock as(");
                strSQL.AppendLine("select * from (");
                strSQL.AppendLine("\tSELECT ");
                // Keeps one place per item for the stock branch, picking the lowest status and
                // then the lowest place_no.
                strSQL.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                strSQL.AppendLine("\t\tAS RowNo,");
                strSQL.AppendLine("\titem_no = a.item_no,");
                strSQL.AppendLine("\tplace_no = p.place_no,");
                strSQL.AppendLine("\tplace_name = p.place_name,");
                strSQL.AppendLine("\tbranch_no = a.branch_no,");
                strSQL.AppendLine("\tstatus = p.status");
                strSQL.AppendLine("\tfrom t_im_stock_target a");
                strSQL.AppendLine("\tinner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                strSQL.AppendLine("\t)t");
                strSQL.AppendLine("where t.RowNo=1");
                strSQL.AppendLine(")");
                //捆绑拆分
                strSQL.AppendLine(",combItemDis as(select * from (");
                strSQL.AppendLine("\tSELECT ");
                // Keeps one parent combination row per component item, taking its stock at the
                // exact stock branch, with ISNULL turning missing stock into 0.
                strSQL.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                strSQL.AppendLine("\t\tAS RowNo,");
                strSQL.AppendLine("\titem_no = a.item_no,");
                strSQL.AppendLine("\tcomb_item_no = a.comb_item_no,");
                strSQL.AppendLine("\tstock_qty = ISNULL(c.stock_qty,0) ");
                strSQL.AppendLine("\tfrom t_bd_item_combsplit a");
                strSQL.AppendLine("\tinner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                strSQL.AppendLine("\tinner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                strSQL.AppendLine("\t)t");
                strSQL.AppendLine("where t.RowNo=1");
                strSQL.AppendLine(")");
            }
            // The column aliases match MBDetailDTO properties, so the repository can map the
            // result rows straight onto detail DTOs.
            strSQL.AppendLine("select ");
            strSQL.AppendLine("item_no = i.item_no,");
            strSQL.AppendLine("item_name = i.item_name,");
            strSQL.AppendLine("item_subno = i.item_subno,");
            strSQL.AppendLine("item_size = i.item_size,");
            strSQL.AppendLine("item_price = i.price,");
            strSQL.AppendLine("item_sup_flag = i.item_sup_flag,");
            strSQL.AppendLine("item_rem = i.item_rem,");
            strSQL.AppendLine("item_supcust = i.item_supcust,");
            strSQL.AppendLine("item_clsno = i.item_clsno,");
            strSQL.AppendLine("item_brand = i.item_brand,");
            strSQL.AppendLine("unit_no = i.unit_no,");
            strSQL.AppendLine("valid_days = i.valid_days,");
            strSQL.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            strSQL.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            strSQL.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            strSQL.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            strSQL.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            strSQL.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            strSQL.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            strSQL.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            strSQL.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            strSQL.AppendLine("main_supcust = i.main_supcust,");
            strSQL.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            strSQL.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            strSQL.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            //是否需要根据调价方案获得税金
            if (_sysSetSrv.TaxShow())
            {
                // When tax display is on, taxes come from fn_get_item_tax for today's date and the
                // stock branch, with "1" for purchase tax and "0" for sale tax; otherwise the
                // item's stored taxes are used, with null as 0.
                strSQL.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                strSQL.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                strSQL.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                strSQL.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                strSQL.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                strSQL.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            strSQL.AppendLine("combine_sta = i.combine_sta,");
            strSQL.AppendLine("item_stock = i.item_stock,");
            strSQL.AppendLine("status = i.status,");
            strSQL.AppendLine("try_flag = i.try_flag,");
            strSQL.AppendLine("stock_type = i.stock_type,");
            strSQL.AppendLine("product_area = i.product_area,");
            strSQL.AppendLine("package_ratio = i.package_ratio,");
            // The branch price row overrides the item master; with no branch price, price,
            // base_price and sale_price fall back to the master values, or to 0 when the branch's
            // trade_type is "8".
            strSQL.AppendLine("branch_no = ISNULL(p.branch_no,''),");
            strSQL.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            strSQL.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            strSQL.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            strSQL.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            strSQL.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            strSQL.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            strSQL.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            strSQL.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            strSQL.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            strSQL.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            strSQL.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            strSQL.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            strSQL.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            strSQL.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            strSQL.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            strSQL.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            strSQL.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            strSQL.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // my_stock and cost_price come from the 4-character stock rollup and default to 0 for
            // items with no stock rows.
            strSQL.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            strSQL.AppendLine("other_stock=0.00,");
            strSQL.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            strSQL.AppendLine("not_sale_days = i.not_sale_days,");

            //是否需要获取库位
            if (notEmptyPlaceNo)
            {
                // Place columns are always selected so the row shape stays the same; they are
                // empty strings when no place filter was given.
                strSQL.AppendLine("place_no = iss.place_no, ");
                strSQL.AppendLine("place_name = iss.place_name,");
            }
            else
            {
                strSQL.AppendLine("place_no = '', ");
                strSQL.AppendLine("place_name = '',");
            }

            // Quantities and amounts start at zero, so imported rows only get values from the
            // mapped file columns.
            strSQL.AppendLine("box_conn_qty = i.box_conn_qty,");
            strSQL.AppendLine("large_qty = 0.00,");
            strSQL.AppendLine("real_qty = 0.00,");
            strSQL.AppendLine("send_qty = 0.00,");
            strSQL.AppendLine("sub_amt = 0.00,");
            strSQL.AppendLine("sale_total = 0.00,");
            strSQL.AppendLine("tax_amt = 0.00,");
            strSQL.AppendLine("memo = ''");
            strSQL.AppendLine("from t_bd_item_info i");
            strSQL.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            // The stock CTE is keyed by a 4-character branch prefix and is joined on the same
            // 4-character prefix of @branchNo. Items without stock rows fall back to 0.
            strSQL.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            // Branch prices are looked up by the first four characters of the stock branch, the
            // same prefix the stock rollup uses.
            strSQL.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (notEmptyPlaceNo)
            {
                strSQL.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                strSQL.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }

            // Every category and supplier join is a LEFT JOIN, so an item with a missing code or
            // supplier still appears, with empty pro_code names.
            strSQL.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            strSQL.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            //代码名称
            strSQL.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            strSQL.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            strSQL.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            strSQL.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            strSQL.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            strSQL.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            strSQL.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            strSQL.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            strSQL.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            // Builds a quoted, comma-separated list of the file's codes with each single quote
            // doubled; for example codes A1 and O'K become 'A1', 'O''K' .
            var sql = new StringBuilder();
            for (var j = 0; j < itemNos.Count; j++)
            {
                var code = (itemNos[j] ?? string.Empty).Replace("'", "''");
                if (j == 0)
                {
                    sql.Append(string.Format("'{0}'", code));
                }
                else
                {
                    sql.Append(string.Format(", '{0}' ", code));
                }
            }


            // ImportChoose is true in this class, so the condition is built from the choose flag
            // read from primaryKey.
            if (this.ImportChoose)
            {
                // primaryKey defaults to 0 when absent and must otherwise parse as an integer,
                // since Convert.ToInt32 throws on other text.
                var chooseFlag = this.GetImportChooseFlag(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToInt32(dicQueryParams["primaryKey"].ToString()) : 0);
                // The clause opens with the always-false 1 = 2 so that every case can add its
                // match with a leading or; the result is true for any item matched by one of the
                // chosen keys.
                strConditionSql.Append("and ( 1 = 2 ");
                switch (chooseFlag)
                {
                    case ImportChooseFlag.ItemNo:
                        strConditionSql.AppendFormat(" or i.item_no in ({0}) ", sql.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo:
                        strConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sql.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemSubNo:
                        strConditionSql.AppendFormat(" or i.item_no in ({0}) ", sql.ToString());
                        strConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sql.ToString());
                        break;
                    // Barcode matching goes through the barcode table, so an item is found when
                    // any of its barcodes appears in the code list.
                    case ImportChooseFlag.ItemBarcode:
                        strConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sql.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemBarcode:
                        strConditionSql.AppendFormat(" or i.item_no in ({0}) ", sql.ToString());
                        strConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sql.ToString());
                        break;
                    case ImportChooseFlag.ItemSubNo_ItemBarcode:
                        strConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sql.ToString());
                        strConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sql.ToString());
                        break;
                    case ImportChooseFlag.ItemNo_ItemSubNo_ItemBarcode:
                        strConditionSql.AppendFormat(" or i.item_no in ({0}) ", sql.ToString());
                        strConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sql.ToString());
                        strConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sql.ToString());
                        break;
                    // Any flag not listed matches on item number only.
                    default:
                        strConditionSql.AppendFormat(" or i.item_no in ({0}) ", sql.ToString());
                        break;
                }
                strConditionSql.Append(" ) ");
            }
            else
            {
                // The fallback for a class whose ImportChoose is false: only exact item numbers
                // match.
                strConditionSql.AppendFormat("and (i.item_no in ({0}))", sql.ToString());
            }

            // Data-right filters apply only when price data authorization is on; they are added to
            // the WHERE clause with AND, so each right narrows the result further.
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                var dataRights = _grantSrv.GetDataRights(currentOperId);
                if (dataRights.Count > 0)
                {
                    // An item-level right skips all brand and category filtering here.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.Item))
                    {
                        foreach (var dataRight in dataRights)
                        {
                            //品牌权限
                            if (dataRight.dataRightType == DataRightType.Brand)
                            {
                                if (dataRight.typeList.Count > 0)
                                {
                                    // The brand_one_level_6bit setting, default "0", chooses
                                    // between matching brands exactly and matching by brand
                                    // prefix.
                                    var brand_1v = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (brand_1v == "1")
                                    {
                                        strConditionSql.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", dataRight.typeList));
                                    }
                                    else
                                    {
                                        // Collects the one- and two-character prefixes of each
                                        // granted brand without duplicates; for example A12 and B3
                                        // give A, A1, B and B3, and the same list is checked
                                        // against both prefix lengths.
                                        var pBrandNos = new List<string>();
                                        foreach (var clsno in dataRight.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(clsno))
                                            {
                                                if (clsno.Length >= 1 && !pBrandNos.Contains(clsno.Substring(0, 1)))
                                                {
                                                    pBrandNos.Add(clsno.Substring(0, 1));
                                                }
                                                if (clsno.Length >= 2 && !pBrandNos.Contains(clsno.Substring(0, 2)))
                                                {
                                                    pBrandNos.Add(clsno.Substring(0, 2));
                                                }
                                            }
                                        }
                                        strConditionSql.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", pBrandNos));
                                    }
                                }
                            }
                            //品类权限
                            if (dataRight.dataRightType == DataRightType.Category)
                            {
                                if (dataRight.typeList.Count > 0)
                                {
                                    // Categories are matched the same way as brands in prefix
                                    // mode, on the first one and two characters of item_clsno.
                                    var pClsNos = new List<string>();
                                    foreach (var clsno in dataRight.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(clsno))
                                        {
                                            if (clsno.Length >= 1 && !pClsNos.Contains(clsno.Substring(0, 1)))
                                            {
                                                pClsNos.Add(clsno.Substring(0, 1));
                                            }
                                            if (clsno.Length >= 2 && !pClsNos.Contains(clsno.Substring(0, 2)))
                                            {
                                                pClsNos.Add(clsno.Substring(0, 2));
                                            }
                                        }
                                    }
                                    strConditionSql.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", pClsNos));
                                }
                            }
                        }
                    }
                }
                else
                {
                    strSQL.Clear();
                }
            }

            #region 自动转换商品、已淘汰商品、不管理库存的商品 --start

            // This block only builds a message naming file codes that are excluded for stock or
            // discontinued status; the exclusion itself is the pair of conditions added to the
            // item query afterwards.
            string invalidItemsMessage = string.Empty;
            StringBuilder sbInvalidItemSql = new StringBuilder();
            sbInvalidItemSql.AppendLine("select");

            sbInvalidItemSql.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");

            sbInvalidItemSql.AppendLine("from t_bd_item_info i");
            // Selects exactly the items that the final item-query conditions will exclude: neither
            // stock-managed nor combination, or discontinued.
            sbInvalidItemSql.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            // These codes are matched on item_no only, so a code that names an item by sub-number
            // or barcode never appears in this message.
            sbInvalidItemSql.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNos.Select(e => (e ?? string.Empty).Replace("'", "''")))));
            // The read-uncommitted query does not wait on locks held by other transactions, and it
            // can see rows they have not committed yet.
            var invalidItems = this.Repository.QueryReadUncommitted<InnerItemInfo>(sbInvalidItemSql.ToString());
            if (invalidItems == null || invalidItems.Count() <= 0)
            {
                invalidItemsMessage = string.Empty;
            }
            else
            {
                string msgNoValid = string.Empty;
                string msgInValid = string.Empty;
                string msgLocked = string.Empty;
                string msgDisc = string.Empty;
                invalidItemsMessage = string.Empty;
                foreach (var item in invalidItems)
                {
                    // An item that fails both rules is listed only under the stock rule, because
                    // of the else-if.
                    if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(msgInValid))
                        {
                            msgInValid = "<br>不管理库存并且非捆绑商品：";
                        }
                        msgInValid += string.Format("{0},", item.item_no);
                    }

                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msgDisc))
                        {
                            msgDisc = "<br>已淘汰：";
                        }
                        msgDisc += string.Format("{0},", item.item_no);

                    }
                }
                // Each non-empty group loses its trailing comma and gains a full stop; for example
                // a discontinued group of A and B reads as 已淘汰：A,B。, with its leading <br> for the
                // HTML message.
                if (!string.IsNullOrWhiteSpace(msgNoValid))
                {
                    msgNoValid = msgNoValid.Substring(0, msgNoValid.Length - 1);
                    invalidItemsMessage += msgNoValid + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgInValid))
                {
                    msgInValid = msgInValid.Substring(0, msgInValid.Length - 1);
                    invalidItemsMessage += msgInValid + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgLocked))
                {
                    msgLocked = msgLocked.Substring(0, msgLocked.Length - 1);
                    invalidItemsMessage += msgLocked + "。";
                }
                if (!string.IsNullOrWhiteSpace(msgDisc))
                {
                    msgDisc = msgDisc.Substring(0, msgDisc.Length - 1);
                    invalidItemsMessage += msgDisc + "。";
                }
            }
            // invailditems keeps its empty default unless at least one group was filled.
            if (!string.IsNullOrWhiteSpace(invalidItemsMessage))
            {
                invailditems = invalidItemsMessage;
            }
            // These two conditions drop the items reported above, so their codes also end up in
            // lstInvalidItemNo when no item is found for them.
            strConditionSql.AppendLine(" AND (i.item_stock = '1' or i.combine_sta = '1') ");
            strConditionSql.Append(" AND i.sale_flag != '2' ");

            #endregion 自动转换商品、已淘汰商品、不管理库存的商品 --end

            var filterTypeStr = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType)) filterTypeStr = GetItemNoTypeDesc(filterItemNoType);

            var list = new List<MBDetailDTO>();

            // @branchNo is bound to the same stock number as @stockNo, so the stock rollup and the
            // branch price both use the stock branch.
            var parms = new List<SqlParameter>()
            {
                new SqlParameter("@stockNo", stockNo),
                new SqlParameter("@branchNo", stockNo),
            };
            // The CTE and select part and the condition part are joined only here, after every
            // condition has been added.
            list = this.Repository.QueryReadUncommitted<MBDetailDTO>(strSQL.ToString() + strConditionSql.ToString(), parms.ToArray());
            itemNos = itemNos.Distinct().ToList();
            var barcodes = new List<t_bd_item_barcode>();
            // The barcode rows are only loaded when the flag allows barcode matching and the item
            // query found something; otherwise GetFirstItem gets an empty list and matches by
            // number and sub-number only.
            if (this.ImportChoose && list != null && list.Count > 0)
            {
                var chooseFlag = this.GetImportChooseFlag(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToInt32(dicQueryParams["primaryKey"].ToString()) : 0);

                if (chooseFlag == ImportChooseFlag.ItemBarcode || chooseFlag == ImportChooseFlag.ItemNo_ItemBarcode ||
                    chooseFlag == ImportChooseFlag.ItemSubNo_ItemBarcode || chooseFlag == ImportChooseFlag.ItemNo_ItemSubNo_ItemBarcode)
                {
                    var outItemNo = new StringBuilder();
                    for (var j = 0; j < list.Count; j++)
                    {
                        var code = (list[j].item_no ?? string.Empty).Replace("'", "''");
                        if (j == 0)
                        {
                            outItemNo.Append(string.Format("'{0}'", code));
                        }
                        else
                        {
                            outItemNo.Append(string.Format(", '{0}' ", code));
                        }
                    }
                    // Loads every barcode of the items found, so GetFirstItem can map a file code
                    // back to one of those items.
                    var sqlStr = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", outItemNo.ToString());
                    var paramss = new List<SqlParameter>();
                    barcodes = this.Repository.QueryReadUncommitted<t_bd_item_barcode>(sqlStr, paramss.ToArray());
                }
            }
            // Overwrites the query's price and sale_price with the type "3" and "2" lookups for
            // the stock branch, which requires each found item to have a type "3" price row.
            CompletePriceInfo(list, stockNo, dicQueryParams, currentOperId, currentBranchNo);



            // lstItem holds one detail per item, or per item and barcode for stock_type P, in the
            // order the codes first appear in the file.
            var lstItem = new List<MBDetailDTO>();
            var i = 0;
            foreach (var itemNo in itemNos)
            {
                // i counts distinct codes starting at 1, not file rows, so the error-row numbers
                // written with the invalid codes are positions in the distinct code list.
                i++;
                // The code is trimmed for matching; the file rows below are compared with the
                // untrimmed code.
                var item = GetFirstItem(itemNo.Trim(), list, barcodes);
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    errorRows.Add(i);
                    continue;
                }
                // filterItemNoType is tested as a string with Contains, so a filter of 12 rejects
                // items whose combine_sta is 1, 2 or 12.
                if (!string.IsNullOrEmpty(filterItemNoType) &&
                    filterItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    errorRows.Add(i);
                    continue;
                }
                var item_barcode = string.Empty;

                MBDetailDTO tmpItem = null;
                Predicate<MBDetailDTO> pre;
                // Collects every file row with this code, so several rows for one item can be
                // merged into a single detail.
                var targetRow = dtInputFile.AsEnumerable().Where(e => SIConverter.TryStr(e[mapItemNo.source]) == itemNo);
                if (targetRow == null)
                {
                    continue;
                }
                foreach (var row in targetRow)
                {
                    // Items with stock_type P get one detail for each distinct trimmed barcode
                    // read from the mapped barcode column, or an empty barcode when that column is
                    // not mapped; other items get one detail per item number.
                    if (item.stock_type == "P")
                    {
                        item_barcode = mapItemBarcode != null ? row[mapItemBarcode.source].TryStr().Trim() : "";
                        pre = e => e.item_no == item.item_no && SIConverter.TryStr(e.item_barcode).Trim() == item_barcode;
                    }
                    else
                    {
                        pre = e => e.item_no == item.item_no;
                    }
                    // A row whose key already has a detail updates that detail in place, so its
                    // mapped values replace those of the earlier row instead of adding to them.
                    if (lstItem.Exists(pre))
                        tmpItem = lstItem.Find(pre);
                    else
                    {
                        // A new detail starts as a mapped copy of the query row, so the shared
                        // query result is never changed by the file values.
                        tmpItem = new MBDetailDTO();
                        tmpItem = this.Mapper<MBDetailDTO, MBDetailDTO>(item, tmpItem);
                    }

                    // Each row is applied on its own, through the list overload.
                    var lstRow = new List<DataRow> { row };
                    RefreshImportDetailDTO(tmpItem, columnMaps, lstRow);
                    // The detail is added only the first time its key is seen.
                    if (!lstItem.Exists(pre))
                        lstItem.Add(tmpItem);
                }
            }
            // Copies the merged details to the result in the same order.
            lstItem.ForEach(r =>
            {
                ret.Add(r);
            });

            // Duplicates are removed from the codes, but errorRows keeps all its entries.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();

            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries a timestamp down to the second; it is written under
                // serverMapPath, while txtFilePath gives the same file under the export directory
                // for the client to download.
                var filename = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var path = serverMapPath;
                string filePath_ = path + "\\" + filename;
                txtFilePath = _exportDirName + "/" + filename;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, errorRows, filePath_);
            }
            return ret;
        }


        /// <summary>
        /// 获取第一个入库商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual MBDetailDTO GetFirstItem(string itemNo, List<MBDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            // Matching tries item number first, then sub-number, then barcode, each after
            // trimming; the first item that matches at an earlier level wins even when another
            // item would match at a later one.
            var item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null)
                return item;

            // Barcode matching is used only when barcode rows were passed in, which GetImportData
            // does only for choose flags that include barcodes.
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    // If a barcode is shared by several items, the first of them in the query
                    // result is returned.
                    item = items.FirstOrDefault(p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim()));
                    if (item != null)
                        return item;
                }
            }

            // Null tells the caller the code matched no item, and GetImportData then records it as
            // invalid.
            return null;
        }

        #endregion 导入
        #endregion

    }
}
