/*
 * Provides the inter-store transfer request service on top of a generic sheet base class,
 * supplying the store-specific pieces that the base calls. It reads branch numbers out of loose
 * query dictionaries to look up prices and stock for item reference lookups. It filters and checks
 * which items may be added, and maps chosen items into header and detail DTOs with zeroed
 * quantities. It sums detail rows into a single footer row. It renders the sheet as an HTML
 * receipt or as a Bluetooth printer byte stream.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Text;
using Expressions = System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// 店间调拨（发出）业务服务
    /// </summary>
    public partial class APAppService : BaseBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// APSettingService，收货单参数Contract对象
        /// </summary>
        private IAPSetting _apSetSrv;
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// apply: DYSettingService，店间参数Contract对象
        /// <para />
        /// desc: DYSettingService，店间直调单参数Contract对象
        /// </summary>
        private IDYSetting _dySetSrv;













        /// <summary>
        /// Marks the returned DTO as stopped, records who did it, and copies the entity's
        /// time_stamp so the client's next save carries the current concurrency value.
        /// </summary>
        protected override void DealStopReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }


        /// <summary>
        /// Copies both approval groups (other_appr_* and area_appr_*) from the saved entity back to
        /// the DTO, along with time_stamp, so the client sees the post-approval state.
        /// </summary>
        private void DealAgreeReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName)
        {
            mstDTO.other_appr_flag = master.other_appr_flag;
            mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.other_appr_man = master.other_appr_man;
            mstDTO.area_appr_flag = master.area_appr_flag;
            mstDTO.area_appr_date = master.area_appr_date;
            mstDTO.area_appr_man = master.area_appr_man;
            mstDTO.time_stamp = master.time_stamp;
        }

        private bool AfterAgree(t_im_sheet_master master, string operId, APMasterDTO mstDTO, ref string error)
        {
            return true;
        }

        /// <summary>
        /// Builds selector expressions for the three area-approval columns (flag, man, date),
        /// grouped so they can be handled as one set.
        /// </summary>
        protected List<Expressions.Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeAreaApproveProperties()
        {
            return new List<Expressions.Expression<Func<t_im_sheet_master, object>>>
            {
                e=>e.area_appr_flag,
                    e=>e.area_appr_man,
                e=>e.area_appr_date
            };
        }

        /// <summary>
        /// Builds the same kind of selector set as the area version, but for the other_appr_*
        /// columns.
        /// </summary>
        protected List<Expressions.Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeHQApproveProperties()
        {
            return new List<Expressions.Expression<Func<t_im_sheet_master, object>>>
            {
                    e=>e.other_appr_flag,
                    e=>e.other_appr_man,
                e=>e.other_appr_date
            };
        }


        /// <summary>
        /// 生成导出的明细Excel文件名称
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Prefixes the base-generated name, so the exported file name starts with the
            // transfer-request title.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "店间直调申请" + fileName;
            return fileName;
        }

        /// <summary>
        /// 生成导出的货号Excel文件名称
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Builds the name the same way as the item-details export, with the same title prefix.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "店间直调申请" + fileName;
            return fileName;
        }

        #region 导入商品 ImportChoose/ImportByUDC

        /// <summary>
        /// 是否启用导入商品
        /// </summary>
        /// <returns></returns>
        public override bool ImportChoose { get { return true; } }

        #endregion

        #region 价格、库存

        /// <summary>
        /// 更新参照中的价格信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo">当前登录分店</param>
        /// <param name="queryParams"></param>
        public override void UpdatePriceInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys become empty strings, since Convert.ToString("") is "". Downstream
            // lookups then run with an empty branch number rather than throwing.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            // Priced for the single referenced item between the ordering branch (branchNo) and the
            // shipping branch (dBranchNo).
            var priceLst = GetSchemePrice(new List<string>() { obj.item_no }, branchNo, dBranchNo, loginBranchNo);

            //默认当前登录店的价格
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                // Falls back to the login branch passed inside the query parameters when the
                // caller supplied none.
                loginBranchNo = Convert.ToString(queryParams.ContainsKey("CurrentLoginBranchNo") ? queryParams["CurrentLoginBranchNo"] : "");
            }

            //含税价
            var validPriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "0");

            // Each price is applied only when a lookup returned something, so an empty result
            // leaves the existing value on obj untouched. Where several rows come back, only the
            // first is used.
            if (validPriceLst.Any())
            {
                obj.price = validPriceLst.First().price;
            }

            if (priceLst.Any())
            {
                obj.sale_price = priceLst.First().price;
            }
        }

        /// <summary>
        /// 更新参照中的库存信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo">当前登录分店</param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Both branch numbers default to empty strings when absent from the query parameters.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");

            //订货分店库存
            obj.other_stock = this.getBranchStockQty(obj.item_no, branchNo);
            //出货分店库存
            obj.stock_qty = this.getBranchStockQty(obj.item_no, dBranchNo);
        }
        #endregion

        /// <summary>
        /// Area filters from the base class are applied only when the "type" parameter is "0". For
        /// any other value, or when the key is missing, the empty list is returned and no area
        /// condition is added.
        /// </summary>
        public override List<Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expressions.Expression<Func<t_bd_branch_area, bool>>> whereArr = new List<Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            // The value is read through dynamic dispatch, so it must expose a ToObject<string>()
            // method at run time; otherwise the runtime binder throws.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                whereArr.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return whereArr;
        }

        /// <summary>
        /// 获取直调业务的价格信息
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Unlike the other lookups here, loginBranchNo is read by direct indexing, so a
            // missing key throws KeyNotFoundException instead of defaulting to empty.
            var loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            var result = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return result;
        }

        /// <summary>
        /// Produces exactly one footer row in every case. With details, the row holds the sums;
        /// with null or empty input, it is a bare "合计" row with no totals.
        /// </summary>
        public override List<APDetailDTO> GetFooterDTO(List<APDetailDTO> details)
        {
            List<APDetailDTO> ret = new List<APDetailDTO>();

            if (details != null && details.Count > 0)
            {
                // Null amounts count as zero. For example, two rows with real_qty 3 and null give
                // a real_qty total of 3.
                decimal sumlargeqty = 0, sumrealqty = 0, sumamt = 0, sumsaleamt = 0, sumtaxamt = 0;

                foreach (var t in details)
                {
                    sumlargeqty += t.large_qty ?? 0;
                    sumrealqty += t.real_qty ?? 0;
                    sumamt += t.sub_amt ?? 0;
                    sumsaleamt += t.sale_total ?? 0;
                    sumtaxamt += t.tax_amt ?? 0;
                }
                APDetailDTO sumDet = new APDetailDTO();
                sumDet.item_no = "合计";
                sumDet.large_qty = sumlargeqty;
                sumDet.real_qty = sumrealqty;
                sumDet.sub_amt = sumamt;
                sumDet.sale_total = sumsaleamt;
                sumDet.tax_amt = sumtaxamt;
                ret.Add(sumDet);
            }

            //设置默认footer值(如“合计”)，以便其他系统可获取footer
            if (ret.Count == 0)
            {
                // A footer row is still emitted so that consumers expecting a footer always find
                // one.
                APDetailDTO sumDet = new APDetailDTO();
                sumDet.item_no = "合计";
                ret.Add(sumDet);
            }

            return ret;
        }

        #region 选择商品补充

        /// <summary>
        /// 构造上架的条件表达式集合
        /// </summary>
        /// <param name="dicQueryParams">上传的查询参数集合</param>
        /// <returns></returns>
        protected override List<Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Reuses the shared condition builder, which adds no conditions, so item entry is not
            // filtered here.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充行对象的进销价信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo">库位编码</param>
        /// <param name="queryParams">参照传入参数</param>
        /// <param name="curOperId">当前操作人</param>
        /// <param name="curBranchNo">当前分店</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Both branch numbers fall back to empty strings when the keys are absent.
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            // The transfer price between the two branches fills price, and the type "2" price at
            // the stock location fills sale_price.
            var priceLst = GetSchemePrice(new List<string>() { item.item_no }, branchNo, dBranchNo, curBranchNo);

            //销售价
            var validPriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            // Each field is overwritten only when its lookup found a row; otherwise the item keeps
            // its prior value.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }

            if (validPriceLst.Any())
            {
                item.sale_price = validPriceLst.First().price;
            }
        }
        #endregion

        #region 扫描货号

        /// <summary>
        /// 构造扫描货号的条件表达式集合
        /// </summary>
        /// <param name="dicQueryParams">上传的查询参数集合</param>
        /// <returns></returns>
        protected override List<Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scanning applies no extra conditions, because the shared builder returns an empty
            // list.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        #region 选择商品(货号)

        /// <summary>
        /// 构造选择货号的条件表达式集合
        /// </summary>
        /// <param name="dicQueryParams">上传的查询参数集合</param>
        /// <returns></returns>
        protected override List<Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item selection likewise adds no conditions of its own.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充多个行对象的进销价信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo">库位编码</param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId">当前操作人</param>
        /// <param name="curBranchNo">当前分店</param>
        public override void CompletePriceInfo(List<APDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Prices are fetched once for all items in a batch, then matched back per item by
            // item_no.
            var itemNos = items.Select(p => p.item_no).ToList();
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // Branch numbers are passed to GetSchemePrice in the order dBranchNo then branchNo.
            var priceLst = GetSchemePrice(itemNos, dBranchNo, branchNo, curBranchNo);
            //特价
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            // First(predicate) throws InvalidOperationException if either lookup has no row for an
            // item_no, so every item must have both prices. Duplicate rows resolve to the first
            // match.
            items.ForEach(p =>
            {
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }


        #endregion

        #region 采购入库单商品自动分单
        /// <summary>
        /// 构造导入数据条件表达式集合
        /// </summary>
        /// <param name="dicQueryParams">上传的查询参数集合</param>
        /// <returns></returns>
        protected override List<Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Imported data is not filtered here either, for the same reason as above.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 私有方法返回基础条件,分布式应用需要重新考虑此方法如何实现
        /// </summary>
        /// <param name="dicQueryParams">上传的查询参数集合</param>
        /// <returns></returns>
        private List<Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // An empty list means callers add no extra where-conditions from this class.
            var where = new List<Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return where;
        }


        /// <summary>
        /// 获取有效的货号
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            //淘汰的商品没法添加
            //部门商品在配置了仓储负责人的情况下才需要管理库存
            //停购的商品也没法添加
            var obj = items.Where(e => e.sale_flag != "2"
                 && e.sale_flag != "3" //停购的商品也没法添加
                 && (e.item_stock == "1" || e.combine_sta == "1"));
            // An item is kept only if it is neither retired (sale_flag "2") nor stopped (sale_flag
            // "3"), and it either manages stock or is a combined item. For example, sale_flag "1"
            // with item_stock "0" and combine_sta "1" passes, while sale_flag "3" fails whatever
            // the other flags are.
            return obj.ToList();
        }

        /// <summary>
        /// 判断货号是否可以添加，如果不能添加，则赋值msg并返回false
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //没选上的商品肯定是不能添加的
            if (item.status != "1")
            {
                // Checks run in a fixed order and stop at the first failure, so an item failing
                // several rules reports only the status message.
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            //当没有员工分配管理商品仓储时
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                // Rejected unless at least one of item_stock or combine_sta is "1".
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            // Stopped items are caught before retired ones, so each gets its own message.
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            // Reached only when status is "1", the stock/combine rule holds, and sale_flag is
            // neither "3" nor "2".
            return true;
        }

        #endregion

        #region 根据货号补充商品信息

        /// <summary>
        /// 转换选择的商品为主表的DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override APItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Purchase-side fields feed spec and tax, and avg_cost feeds cost_price; stock_qty and
            // box_conn_qty are carried through.
            var dto = new APItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                unit_no = item.unit_no,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                product_area = item.product_area,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty,
            };

            return dto;
        }

        /// <summary>
        /// 转换选择的商品为明细的DTO对象
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override APDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // New detail rows start with zero quantities and amounts and an empty memo, so footer
            // sums over unfilled rows are zero rather than null.
            var d = new APDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem, //item.item_rem：备注，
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                product_area = item.product_area,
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

            return d;
        }


        #endregion

        /// <summary>
        /// 生成小票打印的HTML实体内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, APMasterDTO master,
            List<APDetailDTO> details)
        {
            var sb = new StringBuilder();
            // Widths, font size and title height come straight from printDto and are inserted
            // without encoding, so they must be valid CSS values.
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize +
                      ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">店间直调申请单</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            // Text fields are HTML-encoded before insertion. The Trim calls require sheet_no,
            // branch names and item fields to be non-null.
            sb.Append("<tr><td  colspan=\"2\">No：" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">要货分店：" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发货分店：" + System.Net.WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // An absent work_date prints as an empty string; otherwise it uses the default
            // DateTime formatting of the running culture.
            sb.Append("<tr><td  colspan=\"2\">审核时间：" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // The total sums each quantity after rounding to two places. Math.Round defaults to
            // banker's rounding, so 1.005 contributes 1.00 and 1.015 contributes 1.02.
            decimal amt = 0;
            foreach (var d in details)
            {
                // Each detail takes two rows: the item number spanning both columns, then the name
                // with its rounded quantity on the right.
                sb.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                sb.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(d.item_name.Trim()) +
                          "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2) + "</td></tr>");
                amt = amt + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            // The non-breaking space adds trailing padding after the right-aligned total.
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + amt + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            // The finished markup is stored on printDto rather than returned.
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 生成蓝牙打印内容(编码UTF8)
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override string CreateBluetoothPrintContent(APMasterDTO master, List<APDetailDTO> details)
        {
            // Output is collected as printer bytes from the helper and decoded as UTF-8 only at
            // the end.
            List<byte> result = new List<byte>();
            Common.BluetoothPrintHelper btp = new Common.BluetoothPrintHelper();
            // The title is encoded on its own before the header block, which is built as one
            // string and encoded once.
            result.AddRange(btp.GetText("店间直调申请单\n"));
            StringBuilder sb = new StringBuilder();
            sb.Append(btp.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("要货分店:" + master.branch_name.Trim() + "\n");
            sb.Append("发货分店:" + master.d_branch_name.Trim() + "\n");
            sb.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            // The company line is printed only when the system setting is "1"; the lookup defaults
            // to "0".
            var isOpenCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (isOpenCorName)
            {
                var cur_customer = Repository.t_sys_customer.ToList();
                // Uses the name from the first customer record, or an empty name when the table
                // has no rows.
                var cor_name = cur_customer.Count > 0 ? cur_customer[0].name : "";
                sb.Append("公司名称:" + cor_name + "\n");
            }
            sb.Append(btp.DashLine);
            result.AddRange(btp.GetText(sb.ToString()));
            decimal amt = 0;
            // Column headings and each quantity go through GetTwoColumn, which lays out a left and
            // a right value on one line.
            result.AddRange(btp.GetTwoColumn("货号/品名", "数量\n"));
            foreach (var d in details)
            {
                result.AddRange(btp.GetText(d.item_no + "/" + d.item_name + "\n"));
                // Each item's quantity is printed with two decimal places, while the running total
                // adds the Math.Round value.
                result.AddRange(btp.GetTwoColumn("", Convert.ToDecimal(d.real_qty).ToString("0.00") + "\n"));
                amt = amt + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            result.AddRange(btp.GetText(btp.DashLine));
            result.AddRange(btp.GetTwoColumn("合计:", amt.ToString() + "\n"));
            result.AddRange(btp.GetText("备注:" + master.memo + "\n"));
            // The trailing blank lines leave room to sign on the printed slip.
            result.AddRange(btp.GetText("取货人签名:" + "\n" + "\n" + "\n" + "\n"));
            result.AddRange(btp.GetText("收货人签名:" + "\n" + "\n" + "\n" + "\n"));
            // The combined bytes are decoded as UTF-8 into the returned string.
            string printStr = System.Text.Encoding.UTF8.GetString(result.ToArray());
            return printStr;
        }
    }
}
