/*
 * Fills price fields on order detail rows and validates items for purchasing. It also checks an
 * operator's data rights and exposes purchase settings. CompletePriceInfo gets purchase, retail,
 * cost and, when allowed, wholesale price lists keyed by item number, then copies the matching
 * entry onto each row. ValidateItems, GetValidItems and CheckItemIsValid share one rule set: a
 * usable item has status "1", is stock-managed or combined, and does not have sale_flag "2". The
 * settings properties call _poSetSrv on every read and cache nothing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        #region Internal Methods
        //填充价格数据
        public override void CompletePriceInfo(List<RODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // With no rows or no operator id the method returns at once and leaves every row
            // unchanged.
            if (items == null || items.Count == 0
                || string.IsNullOrEmpty(curOperId))
                return;

            List<string> itemNos = items.Select(p => p.item_no).ToList();
            // A missing supplyNo key becomes an empty string. The variable is dynamic, so the
            // GetValidPrice call below is bound at run time.
            dynamic supplyNo =queryParams.ContainsKey("supplyNo")? Convert.ToString(queryParams["supplyNo"]):"";
            List< PriceDTO> purList = new List<PriceDTO>();
            List<PriceDTO> backList = new List<PriceDTO>();
            List<PriceDTO> creditList = new List<PriceDTO>();
            List<PriceDTON> backNewList = new List<PriceDTON>();
            //采购价
            purList = GetValidPrice(stockNo, supplyNo, itemNos);
            string roNoPf = _sysSrv.GetSystemValByVarId("ro_no_pf", "0", true);
            string purNoPf = _sysSrv.GetSystemValByVarId("pur_no_pf", "0", true);
            // The wholesale-price lookup runs only when both ro_no_pf and pur_no_pf read as "0";
            // any other value of either skips it.
            if (roNoPf == "0" && purNoPf == "0")
            {
                // Any exception from the lookup is dropped, so backNewList stays empty and no
                // row's pf_price changes.
                try
                {

                    backNewList = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
                }
                catch (Exception)
                {
                }

            }
            //零售价    

            backList = getItemPriceBase(itemNos, stockNo, "2");
            //成本价
            creditList = GetAvgCost(itemNos, stockNo);

            // Each non-empty list must hold an entry for every row's item_no, because First throws
            // InvalidOperationException when no entry matches. A null or empty list leaves that
            // field on every row as it was.
            foreach (var item in items)
            {
                if (purList != null && purList.Count > 0)
                {
                    // Example: rows A and B with purList entries A=5.00 and B=7.20 give A.price
                    // 5.00 and B.price 7.20. Duplicate entries for one item take the first.
                    item.price = purList.First(e => e.item_no == item.item_no ).price;
                }
                if (backList != null && backList.Count > 0)
                {
                    item.sale_price = backList.First(e => e.item_no == item.item_no).price;
                }
                if (creditList != null && creditList.Count > 0)
                {
                    item.cost_price = creditList.First(e => e.item_no == item.item_no).price;
                }
                if (backNewList != null && backNewList.Count > 0)
                {
                    var new_pf_price = backNewList.First(e => e.item_no == item.item_no).price;
                    // Only a non-null wholesale price overwrites pf_price, so a null entry keeps
                    // the row's existing value.
                    if (new_pf_price != null)
                    {
                        item.pf_price = new_pf_price;
                    }
                }
            }
        }
        #endregion

        #region Pulbic Methods

        /// <summary>
        /// 配货单明细配置查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 验证采购权
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="type">操作员执行业务单据权限类型 0：查看 1：制单 2：无权限</param>
        /// <param name="grantData">当前权限是否可查看数据</param>
        /// <returns></returns>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // When the operator has no rights at all, the outputs keep these defaults and the
            // method returns false.
            type = DataRightType.None;
            grantData = string.Empty;
            List<DataRight> list = _grantSrv.GetDataRights(operId);
            if (list.Any())
            {
                // If any right is None, the loop is skipped. The outputs stay None and empty, and
                // the method still returns true.
                if (!list.Any(e => e.dataRightType == DataRightType.None))
                {
                    // Later entries overwrite earlier ones, so the list order decides the result.
                    // A Read entry after a Write entry leaves type as Read.
                    foreach (DataRight item in list)
                    {
                        if (item.dataRightType == DataRightType.Write)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.Write;
                                // Each type code is wrapped in single quotes and joined with
                                // commas; for example, typeList ["01","02"] gives "'01','02'".
                                List<string> list1 = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", list1);
                            }
                        }
                        if (item.dataRightType == DataRightType.Read)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.Read;
                                List<string> list1 = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", list1);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }
        private void getItemsEx(ref ROItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            // A failure to fill the custom attribute names is recorded in msg and not thrown, so
            // the conversion below still runs.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    // Text is appended to any earlier message in the form
                    // "previous;label:exception message".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            itemDTO = Convert2ItemDTO(item);

            // A weighed fresh item takes decFreshQty as real_qty before FreshItem adjusts the DTO.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
        }

        /// <summary>
        /// Each read calls _poSetSrv again, so a changed setting shows on the next access.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }

        public bool UseMainSupply
        {
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }

        public bool PromptInPriceLargerCost
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }

        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }

        public bool MustOrder
        {
            get
            {
                return _poSetSrv.MustOrder();
            }
        }
        /// <summary>
        /// 审核后生付款单
        /// </summary>
        public bool PromptPayAfterApprove
        {
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }
        /// <summary>
        /// 连锁配货单出入库由总部控制
        /// </summary>
        public bool BranchInOutByCenter
        {
            get
            {
                return _poSetSrv.BranchInOutByCenter();
            }
        }
        /// <summary>
        /// 门店出入单据小票打印GAP
        /// </summary>
        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }
        /// <summary>
        /// 退货根据采购单退货
        /// </summary>
        public bool ReturnBySheet
        {
            get
            {
                return _poSetSrv.ReturnBySheet();
            }
        }
        /// <summary>
        /// 门店进销出单据自动计算金额
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return _poSetSrv.AutoCalcPrice();
            }
        }

        public bool ReturnBySheetOnlyOne
        {
            get
            {
                return _poSetSrv.ReturnBySheetOnlyOne();
            }
        }

        /// <summary>
        /// 门店进退货退单据提示进价低于参考成本
        /// </summary>
        public bool PromptReturnPriceLowerCost
        {
            get
            {
                return _poSetSrv.PromptReturnPriceLowerCost();
            }
        }
        
        /// <summary>
        /// 配货选择商品忽略批号
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }
        /// <summary>
        /// 启用冷链功能
        /// </summary>
        public bool ColdChainFunc
        {
            get
            {
                return _poSetSrv.ColdChainFunc();
            }
        }
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned first, so callers always get a non-null list, even on the
            // early returns.
            validItems = new List<InnerItemInfo>();

            // A null input is treated like an empty one and gives the "not found or invalid"
            // message.
            List<InnerItemInfo> tempItems = items ?? new List<InnerItemInfo>();

            int count = tempItems.Count;

            if (count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);

                return 0;
            }

            // Only a single match gets a specific reason message. With several matches the filter
            // below drops invalid ones silently and does not check status.
            if (count == 1)
            {
                InnerItemInfo item = tempItems.First();

                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);

                    return 0;
                }

                if (item.item_stock != "1" && item.combine_sta!="1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);

                    return 0;
                }

                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);

                    return 0;
                }
            }

            // Example: three matches, one with sale_flag "2" and one neither stock-managed nor
            // combined, leave one item, and the method returns 1.
            validItems = tempItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";

                return 0;
            }

            // The return value equals validItems.Count. Zero always comes with a message in msg.
            return validItems.Count;
        }
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // This is the same filter as in ValidateItems, with no status check. A null list makes
            // Where throw ArgumentNullException.
            List<InnerItemInfo> templist = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return templist;
        }
        /// <summary>
        /// The checks run in the same order as the single-item case in ValidateItems, so an item
        /// failing several rules reports the first one. Messages name item.item_no.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);

                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);

                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);

                return false;
            }

            return true;
        }
        /// <summary>
        /// 获取供应商进价及采购调价单的数据
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {

            // The indexer throws KeyNotFoundException when supplyNo is missing, and the cast fails
            // on a non-string value. CompletePriceInfo instead falls back to an empty string.
            string supplyNo = (string)queryParams["supplyNo"];

            // The base call skips any override of GetValidPrice in this class.
            List<PriceDTO> priceList = base.GetValidPrice(branchNo, supplyNo, itemNos);
            return priceList;
        }

        /// <summary>
        /// 获取促销价及调价单的数据
        /// </summary>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // A missing loginBranchNo key throws KeyNotFoundException. The overload below takes
            // the item numbers first and the branch numbers after them.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> priceList = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceList;
        }
        public List<PriceDTO> GetSalePrice(string branchNo, List<string> itemNos)
        {
            // "2" is the same price type that CompletePriceInfo uses for the retail sale_price.
            List<PriceDTO> priceList = getItemPriceBase(itemNos, branchNo, "2");
            return priceList;
        }
        #endregion


    }
}
