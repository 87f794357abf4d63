/*
 * Serves purchase receipt sheets whose masters carry trans_no "PI". It builds master entities for
 * edits, fills the master DTOs returned after update and approval, sums detail and order rows into
 * one footer row, completes detail prices from several price sources, and renders POS HTML and
 * Bluetooth print text. The F1, F3, F5 and import item lookups all reuse the base where-expression
 * builder. The single-item F3 price path runs the list price completion on a one-element list.
 * Detail grids come from one T-SQL batch built here, and several helpers return where-fragments
 * that callers append to their own SQL.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data.SqlClient;
using System.Transactions;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data;
using Newtonsoft.Json;
using System.Data.OleDb;
using EVMETOR.ESHOP5.AutoMapper;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO,
        t_pm_sheet_master, t_pm_sheet_detail>

    {
        #region 域


        /// <summary>
        /// 单据编码生成服务
        /// </summary>
        private ISheetNoService _sheetNoSrv;




        /// <summary>
        /// 操作员权限服务
        /// </summary>
        private IOperGrantService _grantSrv;

        private ICache _cache;


        private string _curOperId;

        /// <summary>
        /// Set to the caller's branch number at the end of the list form of CompletePriceInfo. That
        /// method's early return for empty input or a missing operator leaves it unchanged.
        /// </summary>
        private string _curBranchNo;
        #endregion

        #region 构造函数


        #endregion
        #region 属性

        /// <summary>
        /// 采购验证器
        /// </summary>
        protected virtual IPIValidator Validator
        {
            // Explicit cast of the base validator, so reading this property throws
            // InvalidCastException when the base SheetValidator does not implement IPIValidator.
            get { return (IPIValidator)base.SheetValidator; }
        }
        #endregion
        #region 公共方法


        /// <summary>
        /// 创建修改的单据主表实体 - 用于修改未审核的单据 - 抽象方法
        /// </summary>
        /// <param name="dto">采购入库主表数据传输对象</param>
        /// <returns>采购入库主表实体</returns>
        protected override t_pm_sheet_master CreateUpdateMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            // Builds a new entity rather than loading the stored row, so only the columns assigned
            // below carry values and every other property keeps its default.
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            master.memo = dto.memo;
            // The DTO's sup_no is stored in supcust_no.
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.order_man = dto.order_man;
            // time_stamp is taken from the DTO unchanged. DealUpdateReturnMasterDTO later copies
            // the saved master's time_stamp back onto the DTO.
            master.time_stamp = dto.time_stamp;
            master.modified_id = operId;
            master.modified_date = DateTime.Now;
            // Every edit resets the sheet to not approved, and branch_flag takes the operator's
            // branchNo argument, not the DTO's branch_no.
            master.approve_flag = ApproveFlag.NotApproved;
            master.branch_flag = branchNo;
            // trans_no is fixed to "PI", the same value GetDetailsSqlString filters its detail
            // query on.
            master.trans_no = "PI";
            return master;
        }


        protected override void DealUpdateReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // Copies the modifier id and date from the saved master. The display name comes from
            // the operName argument, not from a lookup, so it is whatever the caller passed.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            // Refreshing time_stamp means the DTO carries the value stored with this update.
            mstDTO.time_stamp = master.time_stamp;
        }



        protected override void DealApproveReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // work_date comes from the approved master, while confirm_man and its name come from
            // the caller's arguments. isApproved is set to true whenever this runs.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

       /// <summary>  
        /// 根据主表生成dto  
        /// 创建主表传输对象 - 抽象方法  
        /// </summary>  
        protected override PIMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new PIMasterDTO();
        }
        #endregion




        #region 导出模板
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Prefixes the base file name with "采购收货", so a base name X becomes "采购收货X".
            var fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "采购收货" + fileName;
            return fileName;
        }
        #endregion

        /// <summary>
        /// 获取采购主表集合行小计统计列表
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<PIDetailDTO> GetFooterDTO(List<PIDetailDTO> details)
        {
            var list = new List<PIDetailDTO>();
            // Null columns on a row count as zero through the ?? operators below. A null or empty
            // list skips the summing entirely.
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0.00M;
                decimal real_qty = 0.00M;
                decimal send_qty = 0.00M;

                decimal sub_amt = 0.00M;
                decimal sale_total = 0.00M;
                decimal tax_amt = 0.00M;
                decimal send_amt = 0.00M;//进货金额 
                decimal untaxed_income = 0.00M;
                decimal difference_price = 0.00M;//差价 

                foreach (var p in details)
                {
                    large_qty += p.large_qty ?? 0.00M;
                    real_qty += p.real_qty ?? 0.00M;
                    send_qty += p.send_qty ?? 0.00M;
                    sub_amt += p.sub_amt??0.00M;
                    sale_total += p.sale_total ?? 0.00M;
                    tax_amt += p.tax_amt ?? 0.00M;
                    send_amt += p.send_amt ?? 0.00M;
                    untaxed_income += p.untaxed_income ?? 0.00M;
                }
                // difference_price is taken from the two column totals, not summed per row: totals
                // of sale_total 120 and sub_amt 100 give 20.
                difference_price = sale_total - sub_amt;
                var item = new PIDetailDTO();
                // The label in item_no marks this as the footer row; only the summed columns are
                // filled.
                item.item_no = "合计";
                item.large_qty = large_qty;
                item.real_qty = real_qty;
                item.send_qty = send_qty;
                item.sub_amt = sub_amt;
                item.sale_total = sale_total;
                item.tax_amt = tax_amt;
                item.send_amt = send_amt;
                item.difference_price = difference_price;
                item.untaxed_income = untaxed_income;
                list.Add(item);
            }
            // A null or empty detail list still yields one labelled row with every numeric column
            // null, so the footer always has exactly one row.
            if (list.Count == 0)
            {
                var item = new PIDetailDTO();
                item.item_no = "合计";
                list.Add(item);
            }
            return list;
            
        }
        /// <summary> 
        /// 根据快捷键F3传递过来的参数判断，创建进货查询（F3）的相关逻辑 
        /// </summary> 
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The F3 lookup, F1 scan, F5 selection and data import all return CreateBaseWhereExpr.
            // A change there affects all four item searches the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary> 
        /// 完善价格信息（用于快捷键F3查询时） 
        /// </summary> 
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Wraps the single item in a one-element list so the list overload does the price
            // lookups. Only item_no is set, so that overload sees no other fields of the item.
            var details = new List<PIDetailDTO>();
            details.Add(new PIDetailDTO { item_no = item.item_no });
            CompletePriceInfo(details, stockNo, queryParams, curOperId, curBranchNo);
            if (details == null || 1 != details.Count) return;
            var detail = details[0];
            // Each price is copied only when found, so values already on item survive a missing
            // lookup. The detail's cost_price lands in the item's avg_cost.
            if (detail.price.HasValue) item.price = detail.price;
            if (detail.sale_price.HasValue) item.sale_price = detail.sale_price;
            if (detail.cost_price.HasValue) item.avg_cost = detail.cost_price;
        }
        /// <summary> 
        /// 根据快捷键F1传递过来的参数判断，创建扫描枪（F1）的相关逻辑 
        /// </summary> 
        /// <param name="dicQueryParams"></param> 
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary> 
        /// 根据快捷键F5传递过来的参数判断，创建选择商品（F5）的相关逻辑 
        /// </summary> 
        /// <param name="dicQueryParams"></param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary> 
        /// 完善价格信息 
        /// </summary> 
        public override void CompletePriceInfo(List<PIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Returns before any lookup when there are no items or no operator id, leaving prices
            // and _curBranchNo unchanged.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId)) return;
            var itemNos = items.Select(p => p.item_no).ToList();
            // A missing supplyNo key gives an empty supplier number rather than an exception.
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

            var priceLst = new List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO>();
            var salePriceLst = new List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO>();
            var costPriceList = new List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO>();
            var pfPriceLst = new List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTON>();

            // Purchase prices for the stock, supplier and items. The later sale, cost and
            // pur_no_pf-gated lists are matched to rows the same way, by item number.
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            #region 加载批发参数改变采购价格
            // The pur_no_pf system value, default "0", decides whether pfPriceLst is loaded. Any
            // other value leaves that list empty, so pf_price is not touched.
            var pfno = _sysSrv.GetSystemValByVarId("pur_no_pf", "0", true);

            if (pfno == "0") //批发价格生效后 
            {
                try
                {
                    // Any exception from this lookup is swallowed and pfPriceLst stays empty, so a
                    // failure here never stops the other prices from being filled.
                    pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
                }
                catch (Exception) //无批发价格和算法 
                {
                    //Do Nothing. Just ignore this exception 
                }
            }
            #endregion

            // The "2" argument is passed through unchanged to getItemPriceBase; its result fills
            // sale_price.
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            costPriceList = GetAvgCost(itemNos, stockNo);

            // Each non-empty list must hold an entry for every item_no in items, because First
            // throws InvalidOperationException when none matches. An empty or null list leaves
            // that field alone. For example, priceLst holding A and B with items A, B and C throws
            // on C.
            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                if (salePriceLst != null && salePriceLst.Count > 0)
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                if (costPriceList != null && costPriceList.Count > 0)
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var p_val = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    // Unlike the other three fields, pf_price is only overwritten when the matched
                    // price has a value, so a null entry keeps the existing pf_price.
                    if (p_val.HasValue) p.pf_price = p_val;
                }
            });

            // Recorded only after every item was processed; an exception above leaves the previous
            // value in place.
            _curBranchNo = curBranchNo;
        }
        /// <summary> 
        /// 根据数据映射的页面模型传递过来的参数创建相应的where条件，如：导入菜单数据的相关逻辑 
        /// </summary> 
        /// <param name="dicQueryParams">数据映射请求参数字典</param> 
        /// <returns>表达式树</returns> 
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        #region 保存明细时用于完善商品信息的方法
        #endregion

        #region 采购参数接口的实现













        /// <summary>
        /// 1.17     加载分店进货是否由总部建议进价给加盟店负责 
        /// </summary>
        public bool BranchInOutByCenter
        {
            // These parameter properties call _poSetSrv on every read, so each access reflects the
            // current setting rather than a value kept by this service.
            get { return _poSetSrv.BranchInOutByCenter(); }
        }

        /// <summary>
        /// 1.18     加载门店订货打印是否包含数量 
        /// </summary>
        public string PosPrintLeftPad
        {
            get { return _poSetSrv.PosPrintLeftPad(); }
        }

        /// <summary>
        /// 1.19       加载存在多于订货数量商品禁止操作 
        /// </summary>
        public bool OverNotIn
        {
            get { return _poSetSrv.OverNotIn(); }
        }


        /// <summary>
        /// 1.21       加载是否需要冷链检验功能 
        /// </summary>
        public bool ColdChainFunc
        {
            get { return _poSetSrv.ColdChainFunc(); }
        }
        #endregion





        /// <summary>
        /// Nullable quantity, price and date holder nested in this service; none of its members
        /// carry logic.
        /// </summary>
        public class RefInfoDto
        {
            public decimal? real_qty { get; set; }
            public decimal? valid_price { get; set; }
            public DateTime? work_date { get; set; }
        }

        /// <summary>
        /// 获取采购价
        /// </summary>
        /// <param name="branchNo">门店</param>
        /// <param name="queryParams">调用获取采购价方法所需的参数</param>
        /// <param name="itemNos">需要查询的商品编码</param>
        public List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Reads supplyNo with the indexer and a direct cast. A missing key throws
            // KeyNotFoundException and a non-string value throws InvalidCastException, unlike
            // CompletePriceInfo, which defaults to an empty string.
            var supcust_no = (string)queryParams["supplyNo"];
            var list = base.GetValidPrice(branchNo, supcust_no, itemNos);
            return list;
        }
        /// <summary>
        /// 获取调价
        /// </summary>
        /// <param name="toBranchNo">调价区域</param>
        /// <param name="fromBranchNo">调价来源</param>
        /// <param name="queryParams">调用获取调价方法所需的参数</param>
        /// <param name="itemNos">需要查询的商品编码</param>
        public List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The value stored under loginBranchNo is passed as the base method's fourth argument.
            var operId = (string)queryParams["loginBranchNo"];
            var list = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, operId);
            return list;
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The stock quantity is read for the branchNo query parameter, not for the
            // loginBranchNo argument. A missing key gives an empty branch number.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            // Today's date without time is compared against valid_date, so orders whose valid_date
            // is today still count.
            DateTime date = DateTime.Now.Date;
            SqlParameter[] pc =
			{
				new SqlParameter("@branch_no",BranchNo),
				new SqlParameter("@item_no",itemNo),
				new SqlParameter("@date",date)
			};
            var sql = new StringBuilder();
            // Each matching detail line adds real_qty minus order_qty, with nulls as zero: real 4
            // against order 10 contributes -6. The aggregate always returns one row, and the outer
            // isnull turns a no-match sum into 0. with(nolock) reads without shared locks, so
            // uncommitted rows can be included.
            sql.Append(" select isnull(sum(isnull(a.real_qty,0)-isnull(a.order_qty,0)),0) from t_pm_sheet_detail a with(nolock) inner join t_pm_sheet_master b with(nolock) on a.sheet_no = b.sheet_no ");
            // Only approved ('1') masters with trans_no 'PO' and order_status other than '3', for
            // the given branch and item, are summed. The branch, item and date reach SQL as
            // parameters, not as text.
            sql.Append(" where b.approve_flag='1' and b.trans_no='PO' and b.order_status<>'3' and b.branch_no=@branch_no and b.valid_date >=@date and a.item_no=@item_no ");
            obj.uncollected = this.Repository.Database.SqlQuery<decimal>(sql.ToString(), pc).FirstOrDefault();
        }

        /// <summary>
        /// 创建POS打印的内容
        /// </summary>
        /// <param name="printDto">POS打印DTO</param>
        /// <param name="master">主表DTO</param>
        /// <param name="details">明细集合</param>
        /// <returns></returns>
        public override void CreatePosPrintContent(PosPrintDTO printDto, PIMasterDTO master, List<PIDetailDTO> details)
        {
            // purchase_kcsl set to "1" switches to the layout with a stock quantity column and no
            // price columns.
            var multOpt = _sysSrv.GetSystemValByVarId("purchase_kcsl","0", true) == "1";
            //判断当前门店是可显示供应商的否
            var CommonAppService = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            // Supplier visibility is decided by the first four characters of branch_no, so
            // branch_no must be at least four characters long or Substring throws. When the
            // supplier is hidden, the mask is written into the caller's master DTO itself.
            var visible=CommonAppService.branchIsSupVisible(master.branch_no.Substring(0,4));
            if(!visible){
                master.sup_name="****";
            }
            StringBuilder sbDinner = new StringBuilder();
            // Outer table width, font size and title height come straight from printDto. The
            // detail lines go into a nested table inside one two-column cell.
            sbDinner.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbDinner.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">采购收货单</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, sup_name and branch_name are trimmed directly, so each must be non-null
            // here. voucher_no and work_date print empty when missing.
            sbDinner.Append("<tr><td  colspan=\"2\">No:" + ((master.sheet_no).Trim() )+ "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">订单号:" + ((master.voucher_no == null) ? "" : master.voucher_no) + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">供应商:" + HttpUtility.HtmlEncode((master.sup_name).Trim()) + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">收货仓库:" + (master.branch_name).Trim() + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">审核时间:" + ((!master.work_date.HasValue) ? "" : master.work_date.ToString()) + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">审核人：" + master.confirm_manName + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">制单人：" + master.oper_name + "</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\">");
            sbDinner.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            // Viewing prices needs either the InPrice or the SalePrice right for the operator in
            // printDto.CurrentOperId.
            var priceRights = _grantSrv.GetPriceRights(printDto.CurrentOperId);
            //是否允许查看进价 
            bool lookPriceRight = false;
            if (priceRights.Contains(PriceGrantType.InPrice) || priceRights.Contains(PriceGrantType.SalePrice))
            {
                lookPriceRight = true;
            }

            // Price and amount columns appear only when pi_posprint_add is "1", the operator may
            // view prices and the stock layout is off. Otherwise a name-and-quantity layout is
            // used.
            var grantPoAdd = _sysSrv.GetSystemValByVarId("pi_posprint_add", "0", true) == "1";
            if (!multOpt)
            {
                if (grantPoAdd && lookPriceRight)
                {
                    sbDinner.Append("<tr><td style=\"width:35%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:25%\" align=\"right\">金额</td></tr>");
                }
                else
                {
                    sbDinner.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
                }
            }
            else
            {
                sbDinner.Append("<tr><td style=\"width:50%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:30%\" align=\"right\">库存数量</td></tr>");
            }
            decimal totalQty = 0;
            decimal totalSubamt = 0;
            // The header row and each item's two rows must take the same branch of these
            // conditions, or the column counts of the nested table will not line up.
            foreach (var item in details)
            {
                if (!multOpt)
                {
                    if (grantPoAdd && lookPriceRight)
                    {
                        sbDinner.AppendFormat("<tr><td colspan=\"4\">{0}/{1}</td></tr>",
                                          item.item_no.Trim(), HttpUtility.HtmlEncode(item.item_name.Trim()));
                        sbDinner.AppendFormat("<tr><td></td><td  align=\"right\">{0}</td><td  align=\"right\">{1}</td><td  align=\"right\">{2}</td></tr>",
                            Math.Round(Convert.ToDecimal(item.price), 2).ToString().Trim(),
                             Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim(),
                              Math.Round(Convert.ToDecimal(item.sub_amt), 2).ToString().Trim());
                    }
                    else
                    {
                        sbDinner.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>",
                                          item.item_no.Trim(), HttpUtility.HtmlEncode(item.item_name.Trim()));
                        sbDinner.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td></tr>",
                            Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim());

                    }

                }
                else
                {
                    sbDinner.AppendFormat("<tr><td colspan=\"3\">{0}/{1}</td></tr>",
                                                      item.item_no.Trim(), HttpUtility.HtmlEncode(item.item_name.Trim()));
                    sbDinner.AppendFormat("<tr><td></td><td colspan=\"1\" align=\"right\">{0}</td><td colspan=\"1\" align=\"right\">{1}</td></tr>",
                        Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim(),
                                      Math.Round(Convert.ToDecimal(item.stock_qty), 2).ToString().Trim());

                }
                // Quantities and amounts are rounded to two places per line before summing.
                // Decimal Math.Round rounds halves to even, so 2.345 adds 2.34. Amounts are
                // totalled even when the price columns are hidden.
                totalQty = totalQty + Math.Round(Convert.ToDecimal(item.real_qty), 2);
                totalSubamt = totalSubamt + Math.Round(Convert.ToDecimal(item.sub_amt), 2);
            }
            sbDinner.Append("</table>");
            sbDinner.Append("</td></tr>");
            sbDinner.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The totals sit in the outer two-column table, below the closed nested table.
            sbDinner.Append("<tr><td>合计:</td><td align=\"right\">" + totalQty.ToString() + "</td></tr>");
            sbDinner.Append("<tr><td>金额合计:</td><td align=\"right\">" + totalSubamt.ToString() + "</td></tr>");

            // HtmlEncode of a null memo gives null, so the remark line then prints empty.
            sbDinner.Append("<tr><td  colspan=\"2\">备注：" + HttpUtility.HtmlEncode(master.memo) + "</td></tr>");
            sbDinner.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sbDinner.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sbDinner.Append("</table>");
            // The markup is handed back through printDto.content; the method itself returns
            // nothing.
            printDto.content = sbDinner.ToString();
        }

        /// <summary>
        /// 创建蓝牙打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(PIMasterDTO master, List<PIDetailDTO> details)
        {
            // Follows the same purchase_kcsl switch and supplier masking as CreatePosPrintContent.
            // It builds printer bytes through BluetoothPrintHelper instead of HTML and has no
            // price columns.
            var multOpt = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0", true) == "1";
            //判断当前门店是可显示供应商的否
            var CommonAppService = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            var visible = CommonAppService.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!visible)
            {
                master.sup_name = "****";
            }
            List<byte> listByte = new List<byte>();
            BluetoothPrintHelper helper = new BluetoothPrintHelper();
            // The title is encoded on its own. Header lines collect in sb and are encoded in one
            // GetText call after the closing dash line.
            listByte.AddRange(helper.GetText("采购收货单" + "\n"));
            StringBuilder sb = new StringBuilder();
            //分割线
            sb.Append(helper.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("订单号:" + ((master.voucher_no == null) ? "" : master.voucher_no) + "\n");
            sb.Append("供应商:" + master.sup_name + "\n");
            sb.Append("收货仓库:" + master.branch_name + "\n");
            sb.Append("审核时间:" + ((!master.work_date.HasValue) ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            //是否显示公司名称
            var po_print_cor_name = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (po_print_cor_name)
            {
                // ToList loads every t_sys_customer row before the first one is taken.
                var ct = this.Repository.t_sys_customer.ToList();
                var ctName = ct.Count > 0 ? ct[0].name : "";
                sb.Append("公司名称:" + ctName +"\n");
            }
            
            sb.Append(helper.DashLine);
            listByte.AddRange(helper.GetText(sb.ToString()));
            decimal totalQty = 0;
            decimal totalSubamt = 0;

            if (!multOpt)
            {
                listByte.AddRange(helper.GetTwoColumn("货号/品名", "数量\n"));
            }
            else {
                // Header labels are padded on the left to widths 4 and 6, while the row values
                // below use width 8, to line up the two numbers in the right column.
                listByte.AddRange(helper.GetTwoColumn("货号/品名","数量".PadLeft(4,' ')+"库存数量".PadLeft(6,' ')+"\n"));
            }
            foreach (var item in details)
            {
                // Item numbers and names are not trimmed here, unlike the POS layout.
                listByte.AddRange(helper.GetText(item.item_no + "/" + item.item_name + "\n"));
                if (!multOpt)
                {
                    listByte.AddRange(helper.GetTwoColumn("",  Convert.ToDecimal(item.real_qty).ToString("0.00")  + "\n"));
                }
                else {
                    // Quantities are formatted with two decimals and right-aligned in 8-character
                    // fields. A null real_qty or stock_qty converts to 0.00.
                    listByte.AddRange(helper.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00").PadLeft(8,' ') + Convert.ToDecimal(item.stock_qty).ToString("0.00").PadLeft(8, ' ') + "\n"));
                }
                
                // Same per-line rounding as the POS printout. The amount total is printed although
                // no amount column is.
                totalQty = totalQty + Math.Round(Convert.ToDecimal(item.real_qty), 2);
                totalSubamt = totalSubamt + Math.Round(Convert.ToDecimal(item.sub_amt), 2);
            }
            listByte.AddRange(helper.GetText(helper.DashLine));
            listByte.AddRange(helper.GetTwoColumn("合计:", totalQty.ToString() + "\n"));
            listByte.AddRange(helper.GetTwoColumn("金额合计:", totalSubamt.ToString() + "\n"));
            listByte.AddRange(helper.GetText("备注:" + master.memo + "\n"));
            listByte.AddRange(helper.GetText("取货人签名:" + "\n\n\n\n"));
            listByte.AddRange(helper.GetText("收货人签名:" + "\n\n\n\n"));
            // The collected bytes are decoded as UTF-8 into the returned string, so the text
            // depends on the encoding that GetText and GetTwoColumn emit.
            var result = System.Text.Encoding.UTF8.GetString(listByte.ToArray());
            return result;
        }


        #region 明细查询
        #endregion

        public string GetSheetDay()
        {
            // in_sheet_day is read with null passed as its default value.
            string sheetDay = base.sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            return sheetDay;
        }



        #region 节约内容
        //对明细进行排序 
        protected override List<PIItemDTO> SortList(List<PIItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            // Sorts in memory. Without a sort key, the list is ordered ascending by item_no.
            string orderField;
            Func<PIItemDTO, object> expr;
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null sort value falls back to item_no, and any field name not in the switch
                // also sorts by item_no.
                orderField = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                expr = e => e.item_no;
                // When sort is present, order must also be present or the indexer throws. Its
                // value is read through a dynamic ToObject<string>() call, so it is expected to be
                // a JSON token rather than a plain string. Any value other than "asc", including
                // empty, sorts descending.
                var order = dicQueryParams["order"] != null ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                bool asc = order == "asc";
                if (!string.IsNullOrEmpty(orderField))
                {
                    switch (orderField)
                    {
                        case "item_no":
                            expr = e => e.item_no;
                            break;
                        case "item_subno":
                            expr = e => e.item_subno;
                            break;
                        case "item_name":
                            expr = e => e.item_name;
                            break;
                        case "unit_no":
                            expr = e => e.unit_no;
                            break;
                        case "item_size":
                            expr = e => e.item_size;
                            break;
                        case "item_rem":
                            expr = e => e.item_rem;
                            break;
                        case "price":
                            expr = e => e.price;
                            break;
                        case "sale_price":
                            expr = e => e.sale_price;
                            break;
                        case "stock_qty":
                            expr = e => e.stock_qty;
                            break;
                        case "build_date":
                            expr = e => e.build_date;
                            break;
                        default:
                            expr = e => e.item_no;
                            break;
                    }
                }
                // OrderBy and OrderByDescending are stable, so rows with equal keys keep their
                // input order.
                if (asc)
                {
                    items = items.OrderBy(expr).ToList();
                }
                else
                {
                    items = items.OrderByDescending(expr).ToList();
                }
            }
            else
            {
                expr = e => e.item_no;
                items = items.OrderBy(expr).ToList();
            }
            return items;
        }

        /// <summary>
        /// Turns a raw item into a PIItemDTO through ref parameters. Error text from the
        /// custom-property step is appended to msg instead of thrown, so the conversion continues:
        /// msg "x" and a failure "boom" give "x;获取商品自定义属性失败:boom".
        /// </summary>
        private void GetItemsEx(ref PIItemDTO itemDTO, ref string msg,
            bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, PIItemDTO item)
        {
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName_new(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            itemDTO = Convert2ItemDTO_new(item);
            // For items that are both fresh and weighed, real_qty is set to the parsed quantity
            // before FreshItem runs. RefreshItemDTO then runs last on the result.
            if (bFreshItem && bFreshWgt) { itemDTO.real_qty = decFreshQty; }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
        }

        /// <summary> 
        /// 获取单据明细的查询语句 
        /// </summary> 
        /// <param name="dicParams"></param> 
        /// <param name="sheetNo"></param> 
        /// <param name="branchNo"></param> 
        /// <param name="orderBy"></param> 
        /// <returns></returns> 
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            var sql = new StringBuilder();
            var where = new StringBuilder();

            #region 替换排序规则 
            // avg_rate and difference_price exist only in the final select, but row_number runs
            // over the result CTE, so these names are replaced by their formulas. For example,
            // "order by avg_rate desc" becomes an order on the case expression.
            if (orderBy.Contains("avg_rate")) orderBy = orderBy.Replace("avg_rate", "(case when sale_total=0 then 0 else (sale_total-sub_amt)/sale_total end)");
            if (orderBy.Contains("difference_price")) orderBy = orderBy.Replace("difference_price", "(sale_total-sub_amt)");
            #endregion

           
            // With a branch, tg picks for each detail line the smallest place_no among that
            // branch's stock targets whose place has status '0'. Without a branch, every line gets
            // blank place fields.
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                where.Append(@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									dt.flow_id, tg.item_no, min(tg.place_no) as place_no   
								from dt 
								inner join t_im_stock_target as tg on tg.branch_no = dt.branch_no and tg.item_no = dt.item_no 
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where 1=1 and place.branch_no = @p_branch_no and place.[status] = '0'
								group by tg.item_no,dt.flow_id  
							) as a on a.place_no = place.place_no and place.branch_no = @p_branch_no 
						");
            }
            else
            {
                where.Append(@"select 
								dt.flow_id, dt.item_no, '' as place_no ,'' as place_name   
							from dt 
						");
            }
            // The batch limits details to trans_no 'PI' and @p_sheet_no. It needs @p_sheet_no,
            // @p_pageIndex, @p_pageSize and, when tg uses it, @p_branch_no bound by the caller.
            // orderBy is spliced into row_number() over(...), so it must be a complete order by
            // clause on result's columns. tax_amt is sub_amt*tax/(1+tax) and untaxed_income is
            // sub_amt/(1+tax), so sub_amt 113 at tax 0.13 gives 13 and 100. sale_total is the
            // detail sale_price times real_qty.
            sql.Append(@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize  
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize 
					;with dt as
					(
						select 
							mt.branch_no,
							flow_id, dt.sheet_no, item_no, row_id, 
							order_qty, large_qty, real_qty, send_qty, 
							orgi_price, valid_price, sub_amt, tax, sale_price, come_num, dt.memo, 
							produce_date, item_barcode, dt.valid_date, licence
						from t_pm_sheet_detail as dt 
						inner join t_pm_sheet_master as mt on mt.sheet_no = dt.sheet_no 
						where mt.trans_no = 'PI' and mt.sheet_no = @sheet_no 
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size, item.measure_flag,
						item.item_clsno, cls.item_clsname, brand.item_brandname, brand.item_brand, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9 ,item.vip_price  
							,main_supcust AS supcust_no,sup_name
						from dt 
						inner join t_bd_item_info as item on dt.item_no = item.item_no 
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
						LEFT JOIN t_bd_supcust_info AS sup ON sup.supcust_no=item.main_supcust
					),
					lic as (
						select ib.item_brand,lt.[type_name], item.flow_id 
						from item 
						inner join t_bd_item_brand as ib on ib.item_brand = item.item_brand 
						inner join t_bd_licence_type as lt on ib.licence_type = lt.type_no
					),
					tg as (
						" + where.ToString() + @"
					),
					st as (
						select dt.flow_id, stock_qty as stock_qty, avg_cost, st.item_no 
						from dt 
						inner join t_im_branch_stock as st on st.branch_no = dt.branch_no and st.item_no = dt.item_no 
					),
					[result] as ( 
						select 		
							item_no = dt.item_no, row_id, dt.flow_id,  
							item_subno,item_rem,item_supcust,sheet_no,measure_flag,
							item_englishname=isnull(item_englishname,''),
							item_name=isnull(item_name,''),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),
							item_clsname=isnull(item_clsname,''),
                            item_clsno=isnull(item_clsno,''),
							item_brandname=isnull(item.item_brandname,''),
                            item_brand=isnull(item.item_brand,''),
							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),
							price=isnull(dt.valid_price,0.00),
							memo=isnull(memo,''),item_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(st.avg_cost,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(product_area,''),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							licence = isnull(dt.licence,''),
							produce_date=dt.produce_date,valid_date=dt.valid_date,
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'),licenceType=isnull(lic.[type_name],''),
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'') ,
							vip_price=isnull(item.vip_price,0),
							supcust_no=isnull(item.supcust_no,'') ,
							sup_name=isnull(item.sup_name,'') 
						from dt 
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id 
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id 
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id 
						left join lic on lic.item_brand = item.item_brand and lic.flow_id = item.flow_id 
					),
					sort as (
						select row_number() over( " + orderBy + @" ) as id,rs.flow_id  
						from result as rs 
					) 
					select 
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id, rs.measure_flag,
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsno,item_clsname,item_brandname,item_brand,
					spec = purchase_spec,item_rem,item_supcust,
					large_qty,real_qty,package_ratio,send_qty,
					tax,price,memo,sub_amt,sale_price,item_price,
					sale_total,tax_amt,place_no,place_name,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,
					combine_sta,box_conn_qty,licenceType,
					produce_date,valid_date,item_barcode,stock_type,valid_days,
					po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
					licence,send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9 ,vip_price ,supcust_no,sup_name  
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id 
					where 1=1 order by id asc 
					");
            return sql.ToString();
        }

        /// <summary> 
        /// 获取进货扫描时需要替换的参数 
        /// </summary> 
        /// <param name="currentOperId">当前操作员编号</param> 
        /// <returns></returns> 
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // Missing keys fall back to defaults: branchNo empty, TradeType "0", BranchHeader
            // "0000" and both flags false. bool.Parse throws FormatException for a flag that is
            // not true or false text.
            var branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "");
            var tradeType = Convert.ToString(dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0");//交易类型 0：进货 1：退货 2：其他出库 3：调拨出库 4:报损单 5：电商退货 6：加盟店退货 7：入库页面上的进货操作 8：折扣单 9:验货单 
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(Convert.ToString(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false"))) : false;//是否加盟店 
            var branchHeader = Convert.ToString(dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000");//门店的总部 
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(Convert.ToString(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false"))) : false;//是否登录的区域（区域不能操作这些单据） 
            var currentAreaNo = Convert.ToString(dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "");

            // Parameter sizes are fixed at 1, 8, 4, 8, 10 and 4 characters, and SqlParameter cuts
            // longer string values to that size when sending. @p_date is today's date as
            // yyyy-MM-dd text.
            return new List<SqlParameter>()
    		{
    			new SqlParameter("@p_tradeType",SqlDbType.VarChar,1){Value = tradeType},
    			new SqlParameter("@p_currentBranchNo",SqlDbType.VarChar,8){Value = currentBranchNo},
    			new SqlParameter("@p_branchHeader",SqlDbType.VarChar,4){Value = branchHeader},
    			new SqlParameter("@p_branch_no",SqlDbType.VarChar,8){Value = branchNo},
    			new SqlParameter("@p_date",SqlDbType.VarChar,10){Value = DateTime.Today.ToString("yyyy-MM-dd")},
    			new SqlParameter("@p_oper_id",SqlDbType.VarChar,4){Value = currentOperId}
    		};
        }



        /// <summary>
        /// 验证单个进货商或者批量进货商是否可以采购
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        public string ValidateSupByOneMulti(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // itemNo is read through a dynamic ToObject<string>() call and passed through
            // GetScanDetailBefore before any check.
            dynamic tempItemNo = ((dynamic)dicQueryParams["itemNo"]).ToObject<string>();
            tempItemNo = GetScanDetailBefore(dicQueryParams, tempItemNo, curOperId, curBranchNo);
            // When the scanned code starts with the pos_plu_freshno prefix (default "22"),
            // FreshItemParse splits it. A recognised fresh code is then replaced by its parsed
            // item number.
            var posic = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string newItemNo = "";
            bool isFreshItem = false;
            bool b = false;
            decimal decFreshQty = 0, decFreshAmt = 0;
            if (!string.IsNullOrEmpty(posic) && tempItemNo.StartsWith(posic))
            {
                FreshItemParse(posic, tempItemNo.Trim(), out newItemNo, out isFreshItem, out b, out decFreshQty, out decFreshAmt);
                if (isFreshItem)
                {
                    tempItemNo = newItemNo;
                }
            }
            string itemNo = tempItemNo;
            var supplyNo = Convert.ToString(dicQueryParams.ContainsKey("supplyNo") ? dicQueryParams["supplyNo"] : "");

            var errMessage = "";
            //大卖场商品需要通过现有进货商间接取得 
            if (_poSetSrv.UseMainSupplyHead())
            {
                if (!ValidateMainSupplyHead(supplyNo, itemNo, ref errMessage))
                {
                    // The return values are where-fragments: " and 1=2 " makes the caller's query
                    // match nothing, while " and 1=1 " leaves it unchanged.
                    return " and 1=2 ";
                }
            }
            else if (_poSetSrv.UseMainSupplyBranch())
            {
                var branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "");
                if (!ValidateMainSupplyBranch(branchNo, supplyNo, itemNo, ref errMessage))
                {
                    return " and 1=2 ";
                }
            }
            return " and 1=1 ";
        }

        /// <summary>
        /// 获取订单集合行小计统计列表
        /// </summary>
        /// <param name="orders"></param>
        /// <returns></returns>
        public List<PIOrderDTO> GetOrderFooterDTO(List<PIOrderDTO> orders)
        {
            // Same footer rule as GetFooterDTO. It returns one labelled row carrying the sheet_amt
            // sum with nulls as zero, or a bare labelled row for null or empty input.
            var list = new List<PIOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal sheet_amt = 0.00M;
                foreach (var p in orders)
                {
                    sheet_amt += p.sheet_amt ?? 0.00M;
                }
                var item = new PIOrderDTO();
                item.sheet_no = "合计";
                item.sheet_amt = sheet_amt;
                list.Add(item);
            }
            if (list.Count == 0)
            {
                var item = new PIOrderDTO();
                item.sheet_no = "合计";
                list.Add(item);
            }
            return list;
        }
        #endregion  

        #region 用户界面扩展
        /// <summary>
        /// 过滤拒绝验收商品
        /// 防止导入拒绝验收商品数据
        /// </summary>
        /// <param name="dicQueryParams">服务端函数请求参数字段</param>
        /// <returns></returns>
        private string GetFilterSqlForRefuseItem(Dictionary<string, object> dicQueryParams, string curOperId)
        {
            //fliterItemNoType 表示过滤的商品类型 8:表示拒绝验收商品
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("fliterItemNoType") ? dicQueryParams["fliterItemNoType"] : "");
            //stockNo 表示采购入库单的订货仓库
            var stockNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            // With no filter type, warehouse or operator, an empty fragment is returned and
            // nothing is filtered.
            if (string.IsNullOrEmpty(filterItemNoType)
                || string.IsNullOrEmpty(stockNo)
                || string.IsNullOrEmpty(curOperId))
                return "";
            var itemList = GetValidRefuseItems(stockNo, curOperId);

            if (itemList == null || itemList.Count == 0) return "";

            // filterItemNoType is tested as a string with Contains, so it matches substrings. With
            // "8", refused items whose combine_sta is "8" stay importable and every other refused
            // item is excluded. A null combine_sta would make Contains throw
            // ArgumentNullException.
            var refuseItemList = itemList.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
            if (refuseItemList == null || refuseItemList.Count == 0) return "";

            // Item numbers are trimmed, single-quoted and joined with commas, so A and B give
            // 'A','B'. The fragment expects the outer query to alias the item table as it.
            var tempItemNos = string.Join(",", refuseItemList.Select(p => "'" + p.item_no.Trim() + "'").ToArray());
            return " and it.item_no not in (" + tempItemNos + ") ";
        }
        /// <summary>
        /// 判断单个商品是否为拒绝验收商品 
        /// </summary>
        /// <param name="dicQueryParams">服务端函数请求参数字段 </param>
        /// <returns></returns>
        private string ValidateRefuseSupIsSingleItem(Dictionary<string, object> dicQueryParams, string curOperId)
        {
            //fliterItemNoType 表示过滤的商品类型 8:表示拒绝验收商品 
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("fliterItemNoType") ? dicQueryParams["fliterItemNoType"] : "");
            //stockNo 表示采购入库单的订货仓库 
            var stockNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            if (string.IsNullOrEmpty(filterItemNoType) || string.IsNullOrEmpty(stockNo)
                || string.IsNullOrEmpty(curOperId)) return "";
            
            // The item number is compared with Equals, which is case-sensitive and untrimmed,
            // against the refused items' item_no.
            var tempItemNo = Convert.ToString(dicQueryParams["itemNo"]);
            //得过滤拒绝验收商品
            var itemList = GetValidRefuseItems(stockNo, curOperId);
            if (itemList == null || itemList.Count == 0) return "";

            var list = itemList.Where(p => p.item_no.Equals(tempItemNo)).ToList();
            // An item that is not in the refused list gets no filter.
            if (list.Count == 0) return "";

            var First = list.First();
            // A refused item whose combine_sta is not contained in the filter type blocks the
            // query. Otherwise the fragment narrows the query to @itemNo, which the caller must
            // bind.
            if (!filterItemNoType.Contains(First.combine_sta)) return " and 1=2 ";
            return " and it.item_no=@itemNo ";
        }
        /// <summary>
        /// 根据供应商验证是不是拒绝验收商品
        /// </summary>
        /// <param name="dicQueryParams">服务端函数请求参数字段</param>
        /// <returns></returns>
        private string ValidateRefuseBySupplier(Dictionary<string, object> dicQueryParams, string curOperId)
        {
            //fliterItemNoType 表示过滤的商品类型 8:表示拒绝验收商品
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("fliterItemNoType") ? dicQueryParams["fliterItemNoType"] : "");
            //stockNo 表示采购入库单的订货仓库
            var stockNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            if (string.IsNullOrEmpty(filterItemNoType) || string.IsNullOrEmpty(stockNo)
                || string.IsNullOrEmpty(curOperId)) return "";
            var supplyNo =Convert.ToString(dicQueryParams.ContainsKey("supplyNo") ? dicQueryParams["supplyNo"] : "" );

            var itemList = GetValidRefuseItems(stockNo, curOperId);

            if (itemList == null || itemList.Count == 0) return "";
            // Supplier numbers are compared case-insensitively through ToLower, so main_supcust
            // must be non-null. Only the first matching item's combine_sta decides the result.
            var list = itemList.Where(p => p.main_supcust.ToLower() == supplyNo.ToLower()).ToList();

            if (list.Count == 0) return "";
            var First = list.First();
            // Returns " and 1=2" to block the caller's query, or " and 1=1 " to leave it
            // unchanged.
            if (!filterItemNoType.Contains(First.combine_sta)) return " and 1=2";

            return " and 1=1 ";
        }

        #endregion
    }
}
