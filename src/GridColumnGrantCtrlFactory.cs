/*
 * Maps a grid identifier string to a new IGridColumnCtrl object through a single static method
 * built around one large string switch. The caller passes gridFlag, which names the grid. For
 * three flags (SelectItemGrid, BaseSelectSheetNo and PXGrid) the caller also passes sheetType,
 * which picks among several classes. Every other flag ignores sheetType. Each call creates a fresh
 * controller and a fresh OperGrantService and keeps nothing in fields, so calls can be made in any
 * order. A flag that matches no case, or a sheetType that matches no inner branch, reaches the
 * return with null, so callers have to test the result before using it.
 */
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Lantelin;
using EVMETOR.ESHOP5.Application.Prc;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// grid列的工厂，根据不同的grid，创建权限列
    /// </summary>
    public class GridColumnGrantCtrlFactory
    {
        /// <summary>
        /// 创建一个权限工厂，可以根据完整的grid标识名控制的grid进行对应的权限定义
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <returns></returns>
        public static IGridColumnCtrl CreateGridColumnCtrl(string gridFlag, string sheetType)
        {
            // This is the value every unmatched path returns. Any case that does not assign it,
            // and the default case, leave it null, and no exception is raised here for an unknown
            // flag.
            IGridColumnCtrl gridCtrl = null;

            // Built on every call whatever gridFlag is, but only two places hand it on: the CS
            // branch of BaseSelectSheetNo and the DZGrid/DZGridQuery cases. Every other
            // constructor below takes no service, or takes only gridFlag.
            IOperGrantService iOperGrantService = new OperGrantService();

            // Uses C# string switch semantics: matching is exact, ordinal and case-sensitive, so
            // "pogrid" matches nothing. A null gridFlag matches no case label and falls to
            // default. The textual order of cases and regions has no effect on which case is
            // chosen. Two identical labels would fail to compile, so each flag string can appear
            // only once in the whole switch.
            switch (gridFlag)
            {
                //采购订单单据内容grid
                case "POGrid":
                    // The document grid and the query grid of the same sheet kind map to two
                    // different classes, as with POGrid here and POQueryGrid below. A change to
                    // one class does not reach the other flag.
                    gridCtrl = new POGridColumnCtrl();
                    break;
                case "POQueryGrid":
                    // Query-grid flags follow the pattern of sheet code plus "QueryGrid", and
                    // their classes use the same prefix. The method builds the class name from no
                    // parts at runtime, though: every mapping is written out explicitly.
                    gridCtrl = new POQueryGridColumnCtrl();
                    break;
                //采购入库单单据内容grid
                case "PIGrid":
                    gridCtrl = new PIGridColumnCtrl();
                    break;
                case "PIQueryGrid":
                    gridCtrl = new PIQueryGridColumnCtrl();
                    break;
                //采购验货单单据内容grid
                case "YXGrid":
                    // A single flag mapped to a class with a parameterless constructor. The object
                    // gets no hint of which flag asked for it, and it is built the same way on
                    // every call.
                    gridCtrl = new YXGridColumnCtrl();
                    break;
                //采购明细查询
                case "RptPurchaseDetailQuery":
                    // Report grids use flags starting with "Rpt". The switch treats them no
                    // differently from document grids, and each is just another literal label.
                    gridCtrl = new RptPurchaseDetailQueryGridColumnCtrl();
                    break;
                //采购及时率业务分析
                case "RptPurAnalysis":
                    gridCtrl = new RptPurAnalysisGridColumnCtrl();
                    break;
                //采购及时率多维统计
                case "RptArrivalRateSheet":
                case "RptArrivalRateSupply":
                case "RptArrivalRateClass":
                case "RptArrivalRateBrand":
                case "RptArrivalRateItem":
                    // Five labels fall through to one constructor that receives gridFlag itself.
                    // For example, "RptArrivalRateBrand" builds
                    // RptArrivalRateGridColumnCtrl("RptArrivalRateBrand"). One class serves all
                    // five variants and is told which one was requested. Adding a sixth variant
                    // here means adding a label and whatever handling the class needs for the new
                    // string.
                    gridCtrl = new RptArrivalRateGridColumnCtrl(gridFlag);
                    break;
                //采购退货单单据内容grid
                case "ROGrid":
                    gridCtrl = new ROGridColumnCtrl();
                    break;
                //退货指引单单据内容grid
                case "ReturnGuideGrid":
                    // ReturnGuideGrid has no matching query-grid flag in this switch. A request
                    // for "ReturnGuideQueryGrid" would fall to default and return null.
                    gridCtrl = new ReturnGuideGridColumnCtrl();
                    break;
                case "ROQueryGrid":
                    gridCtrl = new ROQueryGridColumnCtrl();
                    break;
                //采购订单状态跟踪
                case "PurOrderStatus":
                    gridCtrl = new PurOrderStatusGridColumnCtrl();
                    break;
                //采购退货商品查询(货品)
                case "RptPurchaseROItemQueryItem":
                case "RptPurchaseROItemQueryClass":
                case "RptPurchaseROItemQueryBrand":
                case "RptPurchaseROItemQuerySupply":
                    // Another fall-through group that passes gridFlag. The four dimension variants
                    // (item, class, brand, supply) share one class that receives the exact flag
                    // string.
                    gridCtrl = new RptPurchaseROQueryItemGridColumnCtrl(gridFlag);
                    break;
                case "PurItemSummaryGrid":
                    // The flag name and the class name differ here. Searching the code for
                    // "PurItemSummaryGrid" finds only this label, not the class.
                    gridCtrl = new PurSummaryRptItemGridColumnCtrl();
                    break;
                //商品成本异动查询
                case "RptCostExceptionQuery":
                    gridCtrl = new RptCostExceptionQueryGridColumnCtrl();
                    break;
                    #region 直送
                //采购单据内容grid
                case "DYGrid":
                    // Starts the direct-delivery group. The DY, DYKT and DYQuery flags each get
                    // their own class.
                    gridCtrl = new DYGridColumnCtrl();
                    break;
                case "DYKTGrid":
                    gridCtrl = new DYKTGridColumnCtrl();
                    break;
                case "DYQueryGrid":
                    gridCtrl = new DYQueryGridColumnCtrl();
                    break;
                //水果调拨
                case "FruitPickingListGrid":
                    // FruitPickingListGridColumnCtrl is reused by the SowingPickingListGrid case
                    // just below. Both flags therefore get the same column object type, and a
                    // change to this class affects both grids.
                    gridCtrl = new FruitPickingListGridColumnCtrl();
                    break;
                //种子调拨
                case "SowingPickingListGrid":
                    // Mapped to the same class as FruitPickingListGrid, with no argument to tell
                    // the two apart. This is the only mapping for this flag.
                    gridCtrl = new FruitPickingListGridColumnCtrl();
                    break;
                //价格调整单查询
                case "APQueryGrid":
                    // APQueryGrid and APGrid are a query/document pair with separate classes. "AP"
                    // also appears among the sheetType values of the SelectItemGrid branch, which
                    // is a different parameter.
                    gridCtrl = new APQueryGridColumnCtrl();
                    break;
                //价格调整单
                case "APGrid":
                    gridCtrl = new APGridColumnCtrl();
                    break;
                //直送配送申请(备用)
                case "DOQueryGrid":
                    // The DO, TY, TO, DI, TI, TA, TN and TC pairs that follow all use the same
                    // layout: a QueryGrid flag and a Grid flag, each with its own class.
                    gridCtrl = new DOQueryGridColumnCtrl();
                    break;
                //直送配送申请(备用)
                case "DOGrid":
                    gridCtrl = new DOGridColumnCtrl();
                    break;
                //直送配送申请
                case "TYQueryGrid":
                    gridCtrl = new TYQueryGridColumnCtrl();
                    break;
                //直送配送申请
                case "TYGrid":
                    gridCtrl = new TYGridColumnCtrl();
                    break;
                //直送配送出库单
                case "TOQueryGrid":
                    gridCtrl = new TOQueryGridColumnCtrl();
                    break;
                //直送配送出库单
                case "TOGrid":
                    gridCtrl = new TOGridColumnCtrl();
                    break;
                //直送配送入库申请(备用)
                case "DIQueryGrid":
                    gridCtrl = new DIQueryGridColumnCtrl();
                    break;
                //直送配送入库申请(备用)
                case "DIGrid":
                    gridCtrl = new DIGridColumnCtrl();
                    break;
                //直送配送入库
                case "TIQueryGrid":
                    gridCtrl = new TIQueryGridColumnCtrl();
                    break;
                //直送配送入库
                case "TIGrid":
                    gridCtrl = new TIGridColumnCtrl();
                    break;
                //直送结算单(备用)
                case "TAQueryGrid":
                    gridCtrl = new TAQueryGridColumnCtrl();
                    break;
                //直送结算单(备用)
                case "TAGrid":
                    gridCtrl = new TAGridColumnCtrl();
                    break;
                //直送应收申请
                case "TNQueryGrid":
                    gridCtrl = new TNQueryGridColumnCtrl();
                    break;
                //直送应收申请
                case "TNGrid":
                    gridCtrl = new TNGridColumnCtrl();
                    break;
                //直送应收单
                case "TCQueryGrid":
                    gridCtrl = new TCQueryGridColumnCtrl();
                    break;
                //直送应收单
                case "TCGrid":
                    gridCtrl = new TCGridColumnCtrl();
                    break;
                    #endregion 直送
                #region  库存
                //其他出库单
                case "OOQueryGrid":
                    // Starts the stock group. Here the query-grid and document-grid flags for one
                    // sheet kind sit apart in the source, for example OOQueryGrid here and OOGrid
                    // a few cases down. Order does not matter to the switch.
                    gridCtrl = new OOQueryGridColumnCtrl();
                    break;
                //其他入库单
                case "KOQueryGrid":
                    // KOQueryGrid maps to KOQueryGridColumnCtrl, and its document-grid partner
                    // KOGrid appears near the end of this region.
                    gridCtrl = new KOQueryGridColumnCtrl();
                    break;
                //其他出库单grid
                case "OOGrid":
                    gridCtrl = new OOGridColumnCtrl();
                    break;
                //统配入库单
                case "IOQueryGrid":
                    gridCtrl = new IOQueryGridColumnCtrl();
                    break;
                //统配入库grid
                case "IOGrid":
                    gridCtrl = new IOGridColumnCtrl();
                    break;
                //统配出库单
                case "CSQueryGrid":
                    gridCtrl = new CSQueryGridColumnCtrl();
                    break;
                //统配出库grid
                case "CSGrid":
                    gridCtrl = new CSGridColumnCtrl();
                    break;
                //统配配货单
                case "CRQueryGrid":
                    gridCtrl = new CRQueryGridColumnCtrl();
                    break;
                //统配配货grid
                case "CRGrid":
                    gridCtrl = new CRGridColumnCtrl();
                    break;
                //盘点单
                case "PDQueryGrid":
                    gridCtrl = new PDQueryGridColumnCtrl();
                    break;
                //盘点单grid
                case "PDGrid":
                    gridCtrl = new PDGridColumnCtrl();
                    break;
                //其他入库grid
                case "YPGrid":
                    // YPGrid has no query-grid flag in this switch. "YP" is also one of the
                    // sheetType values that selects OOSelectItemGridColumnCtrl in the
                    // SelectItemGrid branch.
                    gridCtrl = new YPGridColumnCtrl();
                    break;
                //其他出库grid
                case "KOGrid":
                    gridCtrl = new KOGridColumnCtrl();
                    break;
                #endregion 库存

                #region 批发
                case "SSQueryGrid":
                    // Starts the wholesale group. The SS, SO, RI, RC and US flags map to classes
                    // named after them. The UO and UI flags below reuse the SO and RI classes.
                    gridCtrl = new SSQueryGridColumnCtrl();
                    break;
                case "SSGrid":
                    gridCtrl = new SSGridColumnCtrl();
                    break;
                case "SOQueryGrid":
                    gridCtrl = new SOQueryGridColumnCtrl();
                    break;
                case "SOGrid":
                    gridCtrl = new SOGridColumnCtrl();
                    break;
                case "RIQueryGrid":
                    gridCtrl = new RIQueryGridColumnCtrl();
                    break;
                case "RCQueryGrid":
                    gridCtrl = new RCQueryGridColumnCtrl();
                    break;
                case "RIGrid":
                    gridCtrl = new RIGridColumnCtrl();
                    break;
                case "USQueryGrid":
                    gridCtrl = new USQueryGridColumnCtrl();
                    break;
                case "USGrid":
                    gridCtrl = new USGridColumnCtrl();
                    break;
                case "UOQueryGrid":
                    // UOQueryGrid is served by the SO query class, so the two flags produce the
                    // same object type. Separating them would mean giving this label its own
                    // class.
                    gridCtrl = new SOQueryGridColumnCtrl();
                    break;
                case "UOGrid":
                    // UOGrid shares SOGridColumnCtrl with SOGrid. A change to that class applies
                    // to both flags.
                    gridCtrl = new SOGridColumnCtrl();
                    break;
                case "UIQueryGrid":
                    // UIQueryGrid reuses the RI query class, in the same way the UO flags reuse
                    // the SO classes.
                    gridCtrl = new RIQueryGridColumnCtrl();
                    break;
                case "UIGrid":
                    // UIGrid reuses RIGridColumnCtrl. No argument distinguishes it from RIGrid.
                    gridCtrl = new RIGridColumnCtrl();
                    break;
                #endregion 批发

                #region 促销
                //促销单
                case "PFGrid":
                    // PFGrid and DMGrid are the only flags in the promotion region. The sheetType
                    // values "PF" and "KB" are handled separately inside SelectItemGrid.
                    gridCtrl = new PFGridColumnCtrl();
                    break;
                //活动单
                case "DMGrid":
                    gridCtrl = new DMGridColumnCtrl();
                    break;
                #endregion 促销
                #region 统计分析

                #region 库存统计
                //库存下限预警统计分析
                case "RptStockRateItem":
                case "RptStockRateClass":
                case "RptStockRateBrand":
                case "RptStockRateItemAllBranch":
                    // Four labels share one parameterless constructor, so the object cannot learn
                    // which of the four was requested. The all-branch variant gets exactly the
                    // same object type as the single-dimension ones.
                    gridCtrl = new RptStockRateItemGridColumnCtrl();
                    break;
                #endregion 库存统计

                #region 销售统计
                //销售额统计表
                case "RptSaleSummaryBranch":
                case "RptSaleSummaryItem":
                case "RptSaleSummaryClass":
                case "RptSaleSummaryBrand":
                case "RptSaleSummaryBigClass":
                case "RptSaleSummaryDateProfit":
                case "RptSaleSummarySup":
                case "RptSaleSummaryBranchBigClass":
                    // Eight sales-summary dimensions fall through to one parameterless class.
                    // Unlike the groups that pass gridFlag, every one of these flags produces an
                    // identical construction call.
                    gridCtrl = new RptSaleSummaryGridColumnCtrl();
                    break;
                //门店销售汇总:
                case "RptBranchSaleSummaryItem":
                case "RptBranchSaleSummaryClass":
                case "RptBranchSaleSummaryBrand":
                case "RptBranchSaleSummaryBranch":
                    // Four branch-sale-summary variants share one class and get no flag argument.
                    gridCtrl = new RptBranchSaleSummaryGridColumnCtrl();
                    break;
                //门店日销售分析
                case "RptSalesDayAnalysisBranch":
                    // From here the day and month sales-analysis flags each map to a class of
                    // their own: branch, brand, class and item, for day and for month. Eight
                    // flags, eight classes.
                    gridCtrl = new RptSalesDayAnalysisGridColumnCtrl();
                    break;
                //品牌日销售分析:
                case "RptSalesDayAnalysisBrand":
                    gridCtrl = new RptSalesDayAnalysisBrandGridColumnCtrl();
                    break;
                //类别日销售分析:
                case "RptSalesDayAnalysisClass":
                    gridCtrl = new RptSalesDayAnalysisClassGridColumnCtrl();
                    break;
                //品类日销售分析:
                case "RptSalesDayAnalysisItem":
                    gridCtrl = new RptSalesDayAnalysisItemGridColumnCtrl();
                    break;
                //门店月销售分析
                case "RptSalesMonthAnalysisBranch":
                    gridCtrl = new RptSalesMonthAnalysisGridColumnCtrl();
                    break;
                //品牌月销售分析:
                case "RptSalesMonthAnalysisBrand":
                    gridCtrl = new RptSalesMonthAnalysisBrandGridColumnCtrl();
                    break;
                //类别月销售分析:
                case "RptSalesMonthAnalysisClass":
                    gridCtrl = new RptSalesMonthAnalysisClassGridColumnCtrl();
                    break;
                //品类月销售分析:
                case "RptSalesMonthAnalysisItem":
                    gridCtrl = new RptSalesMonthAnalysisItemGridColumnCtrl();
                    break;
                //13.进销存日汇总表、进销存日汇总合计表
                case "RptDaysumAnalysis":
                case "RptDaysumAnalysisSum":
                    // Two flags, a report and its totals version, share one class with no flag
                    // argument.
                    gridCtrl = new RptDaysumAnalysisGridColumnCtrl();
                    break;
                //14.果蔬课进销存日分析表、果蔬课进销存月分析表
                case "RptFreshItemJXCAnalysis":
                    gridCtrl = new RptFreshItemJXCAnalysisGridColumnCtrl();
                    break;
                //果蔬课进销存日分析合计表
                case "RptFreshItemJXCAnalysisSum":
                    // The fresh-item analysis comes in three flags, each with a separate class:
                    // the base report, its Sum version and its ClassM version.
                    gridCtrl = new RptFreshItemJXCAnalysisSumGridColumnCtrl();
                    break;
                //果蔬课进销存月分析表
                case "RptFreshItemJXCAnalysisClassM":
                    gridCtrl = new RptFreshItemJXCAnalysisClassMGridColumnCtrl();
                    break;
                //15.进销存周汇总表
                case "RptWeeksumAnalysis":
                    // Single flag, single class: the weekly summary does not share the daily
                    // summary's class.
                    gridCtrl = new RptWeeksumAnalysisGridColumnCtrl();
                    break;
                // 16.历史进销存统计表
                case "RptHistoricalStock":
                    gridCtrl = new RptHistoricalStockGridColumnCtrl();
                    break;
                //毛利报表
                case "RptTransferProfitBrand":
                case "RptTransferProfitBranch":
                case "RptTransferProfitItem":            
                case "RptTransferProfitBranchItem":
                case "RptTransferProfitClass":
                    // Five profit dimensions fall through to one parameterless class. The label on
                    // the third line carries trailing whitespace after the colon, which has no
                    // effect on matching.
                    gridCtrl = new RptTransferProfitGridColumnCtrl();
                    break;

                //同期对比分析表:
                case "RptSamePeriodComparativeBrand":
                case "RptSamePeriodComparativeBranch":
                case "RptSamePeriodComparativeItem":
                case "RptSamePeriodComparativeClass":
                    // Four same-period comparison variants share one class without a flag
                    // argument.
                    gridCtrl = new RptSamePeriodComparativeGridColumnCtrl();
                    break;
                //门店销售统计报表
                case "RptBranchSaleReport":
                    gridCtrl = new RptBranchSaleReportGridColumnCtrl();
                    break;
                //门店销售人效分析表
                case "RptBranchSalePeopleAnalysis":
                    gridCtrl = new RptBranchSalePeopleAnalysisGridColumnCtrl();
                    break;
                #endregion 销售统计

                #region 零售统计
                //「商品：商品」商品销售统计
                case "RptSaleAnalysisItem":
                    // Starts the retail-statistics region. Most entries here pair a grouped flag
                    // with a NoGroup flag that maps to a different class, for example
                    // RptSaleAnalysisItem and RptSaleAnalysisItemNoGroup.
                    gridCtrl = new RptSaleAnalysisItemColumnCtrl();
                    break;
                //「商品：不分组」商品销售统计
                case "RptSaleAnalysisItemNoGroup":
                    gridCtrl = new RptSaleAnalysisItemNoGroupGridColumnCtrl();
                    break;
                //「商品：类别」分类销售统计
                case "RptSaleAnalysisClass":
                    gridCtrl = new RptSaleAnalysisClassColumnCtrl();
                    break;
                //「商品：类别-商品」分类销售统计
                case "RptClassSaleAnalysis":
                    gridCtrl = new RptClassSaleAnalysisColumnCtrl();
                    break;
                //「商品：大类-小计」分类销售统计
                case "RptSaleAnalysisBigClassTotal":
                    gridCtrl = new RptSaleAnalysisBigClassTotalColumnCtrl();
                    break;
                //「商品：类别-合计」分类销售统计
                case "RptSaleAnalysisClassNoGroup":
                    gridCtrl = new RptSaleAnalysisClassNoGroupGridColumnCtrl();
                    break;
                //促销赠送登记单
                case "CHGrid":
                    // CHGrid is a document-grid flag sitting among report flags in this region.
                    // Its position has no effect on lookup.
                    gridCtrl = new CHGridColumnCtrl();
                    break;
                //门店制单商品销售统计
                case "RptSaleAnalysisBranch":
                    gridCtrl = new RptSaleAnalysisBranchColumnCtrl();
                    break;
                //门店制单商品销售统计(不分组)
                case "RptSaleAnalysisBranchNoGroup":
                    gridCtrl = new RptSaleAnalysisBranchNoGroupColumnCtrl();
                    break;
                //「商品：品牌」(品牌商品销售统计)
                case "RptSaleAnalysisBrand":
                    gridCtrl = new RptSaleAnalysisBrandColumnCtrl();
                    break;
                //「商品：品牌」(品牌商品销售统计)不分组
                case "RptSaleAnalysisBrandNoGroup":
                    gridCtrl = new RptSaleAnalysisBrandNoGroupColumnCtrl();
                    break;
                //商品销售统计(不分组)按门店
                case "RptSaleAnalysisItemNoBranch":
                    // The flag named ...ItemNoBranch maps to the class named ...ItemNoBranch, and
                    // the flag ...ItemBranch maps to ...ItemBranch. Each name matches its own
                    // class.
                    gridCtrl = new RptSaleAnalysisItemNoBranchColumnCtrl();
                    break;
                //商品销售统计(不分组)不分商品
                case "RptSaleAnalysisItemBranch":
                    gridCtrl = new RptSaleAnalysisItemBranchColumnCtrl();
                    break;
                //商品销售库存统计
                case "RptSaleItemBranchStock":
                    gridCtrl = new RptSaleItemBranchStockColumnCtrl();
                    break;
                case "RptSaleAnalysisBigClass":
                case "RptSaleAnalysisMidClass":
                case "RptSaleAnalysisSmallClass":
                case "RptSaleAnalysisBigClassGroup":
                case "RptSaleAnalysisMidClassGroup":
                case "RptSaleAnalysisSmallClassGroup":
                    // Six class-level variants (big, mid and small, each plain and Group) share
                    // one parameterless class.
                    gridCtrl = new RptSaleAnalysisClassLColumnCtrl();
                    break;
                    #region 报表
                        //滞销统计报表
                    case "RptBadsaleItem":
                        // The nested region and its deeper indentation are layout only. These
                        // cases are still direct labels of the outer switch on gridFlag.
                        gridCtrl = new RptBadsaleItemGridColumnCtrl();
                        break;
                        //滞销统计报表门店合计
                    case "RptBadsaleItemNoBranch":
                        gridCtrl = new RptBadsaleItemNoBranchGridColumnCtrl();
                        break;
                        //新品统计报表
                    case "RptNewItemSaleSummary":
                        gridCtrl = new RptNewItemSaleSummaryGridColumnCtrl();
                        break;
                        //新品统计报表滞销品分析
                    case "RptNewItemAnalysis":
                        gridCtrl = new RptNewItemAnalysisGridColumnCtrl();
                        break;
                        //供应商商品销售排行
                    case "RptSupplierSaleRankingSum":
                    case "RptSupplierSaleRankingTop":
                    case "RptSupplierSaleRankingDaySum":
                    case "RptSupplierSaleRankingGoods":
                        // Four supplier-ranking variants share one class and receive no flag, so
                        // any per-variant difference would have to come from somewhere outside
                        // this call.
                        gridCtrl = new RptSupplierSaleRankingGridColumnCtrl();
                        break;
                        #endregion
                #endregion 零售统计

                #region 资金查询
                //供应商应付款查询合计表
                case "RptSupplierFundsQueryAccountsPayableSummary":
                    // The only case in this funds-query region. A second funds-query region near
                    // the end holds the DZ, DP, CP, ZP and ZR flags.
                    gridCtrl = new RptSupplierFundsQueryAccountsPayableSummaryGridColumnCtrl();
                    break;
  #endregion 资金查询

                #region 批发统计
                //批发商品分类统计：
                case "RptWholesaleItemClsQueryItemSummary":
                case "RptWholesaleItemClsQueryClsSummary":
                case "RptWholesaleItemClsQueryBrandSummary":
                case "RptWholesaleItemClsQuerySheetSummary":
                case "RptWholesaleItemClsQueryDetail":
                    // Five wholesale item-class variants pass gridFlag into one class. For
                    // example, "RptWholesaleItemClsQueryDetail" builds the class with that string.
                    gridCtrl = new RptWholesaleItemClsQueryItemSummaryGridColumnCtrl(gridFlag);
                    break;
                //批发商品-毛利分析
                case "RptWholesaleProfitItemSummary":
                    // The wholesale profit summaries (item, class, big class, brand, branch,
                    // sheet) each have a separate class with no flag argument.
                    gridCtrl = new RptWholesaleProfitItemSummaryGridColumnCtrl();
                    break;
                //批发商品-类别汇总
                case "RptWholesaleProfitClsSummary":
                    gridCtrl = new RptWholesaleProfitClsSummaryGridColumnCtrl();
                    break;
                //批发商品-大类汇总
                case "RptWholesaleProfitBigClsSummary":
                    gridCtrl = new RptWholesaleProfitBigClsSummaryGridColumnCtrl();
                    break;
                //批发商品-品牌汇总
                case "RptWholesaleProfitBrandSummary":
                    gridCtrl = new RptWholesaleProfitBrandSummaryGridColumnCtrl();
                    break;
                //批发商品-门店汇总
                case "RptWholesaleProfitBranchSummary":
                    gridCtrl = new RptWholesaleProfitBranchSummaryGridColumnCtrl();
                    break;
                //批发商品-单据汇总
                case "RptWholesaleProfitSheetSummary":
                    gridCtrl = new RptWholesaleProfitSheetSummaryGridColumnCtrl();
                    break;
                //试销统计
                //试销分析(按门店)
                case "RptTryStockQueryStockSummary":
                    // The two trial-stock flags map to distinct classes, one per flag.
                    gridCtrl = new RptTryStockQueryStockSummaryGridColumnCtrl();
                    break;
                //试销分析(按商品)
                case "RptTryStockQueryItemStockSummary":
                    gridCtrl = new RptTryStockQueryItemStockSummaryGridColumnCtrl();
                    break;
                #endregion 批发统计

                #region 库存调整
                //库存调整汇总
                case "RptStockAdjustQuerySum":
                    // RptStockAdjustQuerySum and RptStockAdjustQuerySumGroup sit in separate cases
                    // but construct the same class. The result is the same as writing one case
                    // with two labels.
                    gridCtrl = new RptStockAdjustQuerySumGridColumnCtrl();
                    break;
                case "RptStockAdjustQuerySumGroup":
                    gridCtrl = new RptStockAdjustQuerySumGridColumnCtrl();
                    break;
                //门店原因调整数量排序
                case "RptStockAdjustQueryTop":
                    // Unlike the Sum flags above, the Top flag has its own class.
                    gridCtrl = new RptStockAdjustQueryTopGridColumnCtrl();
                    break;
                //成本价异动查询
                case "RptCostPriceChangeQuery":
                    gridCtrl = new RptCostPriceChangeQueryGridColumnCtrl();
                    break;
                #endregion
                #region 销售
                //销售流水
                case "RptSaleFlow":
                case "RptSaleFlowHis":
                case "RptRecordSaleFlow":
                    // Three sale-flow flags, current, history and record, share one class.
                    gridCtrl = new RptSaleFlowColumnCtrl();
                    break;
                //销售流水(不分组)
                case "RptSaleFlowNoGroup":
                case "RptRecordSaleFlowNoGroup":
                    // The two NoGroup sale-flow flags share a class separate from the grouped one
                    // above.
                    gridCtrl = new RptSaleFlowNoGroupColumnCtrl();
                    break;
                //微信卡券核销查询
                case "RptSaleFlowWeixin":
                    // The WeChat sale-flow flags have their own grouped and NoGroup classes rather
                    // than reusing the plain sale-flow ones.
                    gridCtrl = new RptSaleFlowWeixinColumnCtrl();
                    break;
                //微信卡券核销查询(不分组)
                case "RptSaleFlowWeixinNoGroup":
                    gridCtrl = new RptSaleFlowWeixinNoGroupColumnCtrl();
                    break;
                #endregion 销售

                #region 盘点分析
                case "RptPDSheetAnalysisItem":
                case "RptPDSheetAnalysisWS":
                    // Two labels, Item and WS, share the item analysis class for stock-take
                    // sheets.
                    gridCtrl = new RptPDSheetAnalysisItemGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisBranch":
                    gridCtrl = new RptPDSheetAnalysisBranchGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisCls":
                    gridCtrl = new RptPDSheetAnalysisClsGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisBrand":
                    gridCtrl = new RptPDSheetAnalysisBrandGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisSupplier":
                    gridCtrl = new RptPDSheetAnalysisSupplierGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisDet":
                    // The flag ending in "Det" constructs the class whose name contains "Ret".
                    // Searching for a class named after the flag will not find it.
                    gridCtrl = new RptPDSheetAnalysisRetGridColumnCtrl();
                    break;
                #endregion 盘点分析

                case "RptSSItemQuery":
                    // These ungrouped cases after the stock-take region are plain
                    // one-flag-one-class mappings, apart from the ABC pair further down.
                    gridCtrl = new RptSSItemQueryGridColumnCtrl();
                    break;
                case "RptSaleClsSummary":
                    gridCtrl = new RptSaleClsSummaryGridColumnCtrl();
                    break;
                case "RptTrySaleQueryItemSummaryIncludeBranch":
                    gridCtrl = new RptTrySaleQueryItemSummaryIncludeBranchGridColumnCtrl();
                    break;
                case "RptTrySaleQueryItemSummaryNotIncludeBranch":
                    gridCtrl = new RptTrySaleQueryItemSummaryNotIncludeBranchGridColumnCtrl();
                    break;
                case "RptStockWarning":
                    gridCtrl = new RptStockWarningGridColumnCtrl();
                    break;
                case "RptPromotionSumQuery":
                    gridCtrl = new RptPromotionSumQueryGridColumnCtrl();
                    break;
                case "RptPromotionSumQuerySummary":
                    gridCtrl = new RptPromotionSumQuerySummaryGridColumnCtrl();
                    break;
                case "RptPriceChangeQuery":
                    gridCtrl = new RptPriceChangeQueryGridColumnCtrl();
                    break;
                case "RptItemNoSupcust":
                    gridCtrl = new RptItemNoSupcustGridColumnCtrl();
                    break;
                case "RptPromotionPlanQuery":
                    gridCtrl = new RptPromotionPlanQueryGridColumnCtrl();
                    break;
                case "RptPromotionPlanBranchQuery":
                    gridCtrl = new RptPromotionPlanBranchQueryGridColumnCtrl();
                    break;
                case "RptBranchItemQuery":
                    gridCtrl = new RptBranchItemQueryGridColumnCtrl();
                    break;
                case "RptItemQuery":
                    gridCtrl = new RptItemQueryGridColumnCtrl();
                    break;
                case "RptABCSaleSummaryAmt":
                case "RptABCSaleSummaryProfit":
                    // The amount-ranked and profit-ranked ABC variants share one class, and each
                    // passes its own flag string.
                    gridCtrl = new RptABCSaleSummaryGridColumnCtrl(gridFlag);
                    break;
                case "RptUnusualProfit":
                    gridCtrl = new RptUnusualProfitGridColumnCtrl();
                    break;
                case "RptSalesAnalysis":
                    gridCtrl = new RptSalesAnalysisGridColumnCtrl();
                    break;
                case "RptTimeSale":
                    gridCtrl = new RptTimeSaleColumnCtrl();
                    break;

                #region 综合毛利
                //综合毛利商品类、大类、小计分析表
                case "RptProfitAnalysisItem":
                    // Starts the comprehensive-profit region. Most entries map one flag to one
                    // class, and NoGroup variants get separate classes.
                    gridCtrl = new RptProfitAnalysisItemGridColumnCtrl();
                    break;
                //综合毛利门店(com_form)合计分析表
                case "RptProfitAnalysisPosSum":
                    gridCtrl = new RptProfitAnalysisPosSumGridColumnCtrl();
                    break;
                //综合毛利门店合计分析表
                case "RptProfitAnalysisBranchSum":
                    gridCtrl = new RptProfitAnalysisBranchSumGridColumnCtrl();
                    break;
                //综合毛利门店(com_form)合计分析表(不分组)
                case "RptProfitAnalysisPosSumNoGroup":
                    gridCtrl = new RptProfitAnalysisPosSumNoGroupGridColumnCtrl();
                    break;
                //综合毛利商品类、大类、小计分析表(不分组)
                case "RptProfitAnalysisItemNoGroup":
                    gridCtrl = new RptProfitAnalysisItemNoGroupGridColumnCtrl();
                    break;
                //综合毛利门店(com_form)商品类、大类、小计分析表
                case "RptProfitAnalysisClass":
                case "RptProfitAnalysisBrand":
                    // Class and Brand dimensions share RptProfitAnalysisGridColumnCtrl and get no
                    // flag, so the object is built the same way for both.
                    gridCtrl = new RptProfitAnalysisGridColumnCtrl();
                    break;
                //综合毛利门店商品类、大类、小计分析表
                case "RptProfitAnalysisBranch":
                    gridCtrl = new RptProfitAnalysisBranchGridColumnCtrl();
                    break;
                //综合毛利门店(com_form)总计分析表,类别
                case "RptProfitAnalysisTotalClass":
                    gridCtrl = new RptProfitAnalysisTotalClassGridColumnCtrl();
                        // The break's extra indentation is layout only. Control leaves the switch
                        // here as in every other case.
                        break;
                //综合毛利门店(com_form)总计分析表合计
                case "RptProfitAnalysisTotalClassSum":
                    gridCtrl = new RptProfitAnalysisTotalClassSumGridColumnCtrl();
                        break;
                //综合毛利门店(com_form)总计分析表(无分组)
                case "RptProfitAnalysisClassNoGroup":
                case "RptProfitAnalysisBrandNoGroup":
                    // The NoGroup counterparts of the Class/Brand pair above likewise share one
                    // class.
                    gridCtrl = new RptProfitAnalysisNoGroupGridColumnCtrl();
                    break;
                //综合毛利门店(com_form)总计分析表,类别
                case "RptProfitAnalysisTotalClassNoGroup":
                    gridCtrl = new RptProfitAnalysisTotalClassNoGroupGridColumnCtrl();
                        break;
                //综合毛利门店(com_form)总计分析表合计
                case "RptProfitAnalysisTotalClassSumNoGroup":
                    gridCtrl = new RptProfitAnalysisTotalClassSumNoGroupGridColumnCtrl();
                        break;
                    //综合毛利门店合计分析表(不分组)
                case "RptProfitAnalysisBranchNoGroup":
                    gridCtrl = new RptProfitAnalysisBranchNoGroupGridColumnCtrl();
                    break;
                case "RptProfitAnalysisConvertGoods":
                    // RptProfitAnalysisConvertGoods is a single flag with its own class inside the
                    // profit region.
                    gridCtrl = new RptProfitAnalysisConvertGoodsGridColumnCtrl();
                    break;
                //手工单进销存报表
                case "RptMonthJXCAnalysisGroup":
                    // The ...Group flag builds RptMonthJXCAnalysisGridColumnCtrl, the same class
                    // as the four cases just below. Five flags in total reach this one class
                    // without a flag argument.
                    gridCtrl = new RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                #region 手工单进销存报表
                case "RptMonthJXCAnalysis":
                    // This case and the next three each construct
                    // RptMonthJXCAnalysisGridColumnCtrl. They behave exactly as one case with four
                    // labels would.
                    gridCtrl = new RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCBigClassAnalysis":
                    gridCtrl = new RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCMidClassAnalysis":
                    gridCtrl = new RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCItemSumAnalysis":
                    gridCtrl = new RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCBrandAnalysis":
                    // Brand and Class are the only manual-sheet monthly flags with classes of
                    // their own.
                    gridCtrl = new RptMonthJXCBrandAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCClassAnalysis":
                    gridCtrl = new RptMonthJXCClassAnalysisGridColumnCtrl();
                    break;
                #endregion
                #endregion 综合毛利

                #region 价格查询
                #region 商品销售查询
                case "RptAItemSaleQuery":
                    // One flag per class for the price-query reports. The constructor call on the
                    // next case has a space before its parentheses, which changes nothing.
                    gridCtrl = new RptAItemSaleQueryColumnCtrl();
                    break;
                #endregion
                #region 商品库存查询 根据门店 根据商品
                case "RptAItemStockQuery":
                    gridCtrl = new RptAItemStockQueryColumnCtrl ();
                    break;
                #endregion
                #endregion

                #region 每日销售统计表
                case "RptSaleDailyCasher":
                case "RptSaleDailyBranch":
                case "RptSaleDailyDate":
                    // Three daily-sales dimensions pass gridFlag to one class. The SYZ variant
                    // below has a separate parameterless class.
                    gridCtrl = new RptSaleDailyColumnCtrl(gridFlag);
                    break;
                case "RptSaleDailySYZ":
                    gridCtrl = new RptSaleDailySYZColumnCtrl();
                    break;
                #endregion

                #region 改价分析统计
                //商品改价分析统计：
                case "RptSalePriceItem":
                case "RptSalePriceClass":
                case "RptSalePriceBrand":
                    // Three price-change dimensions share one parameterless class.
                    gridCtrl = new RptSalePriceAnalysisGridColumnCtrl();
                    break;
                #endregion
                #region 统配
                //出入库商品月库存帐 按商品:
                case "RptIOSheetAnalysisItem":
                    // The only flag in the distribution region. It maps to an item-level class.
                    gridCtrl = new RptIOSheetAnalysisItemColumnCtrl();
                    break;
                #endregion
                #region 小票查询
                //带走小票查询
                case "RptTakeOutQuery":
                    // Single flag for the take-out receipt query.
                    gridCtrl = new RptTakeOutQueryColumnCtrl();
                    break;
                #endregion
                #region 综合毛利报表
                //商品销售额及毛利统计表
                case "RptDayProfitAnalysisItem":
                    gridCtrl = new RptDayProfitAnalysisItemGridColumnCtrl();
                // The day-profit flags map to four separate classes. The breaks are indented to
                // the case level, which does not affect flow.
                break;
                case "RptDayProfitAnalysisBrand":
                    gridCtrl = new RptDayProfitAnalysisBrandGridColumnCtrl();
                break;
                case "RptDayProfitAnalysisClass":
                    gridCtrl = new RptDayProfitAnalysisClassGridColumnCtrl();
                break;
                case "RptDayProfitAnalysisSide":
                    gridCtrl = new RptDayProfitAnalysisSideGridColumnCtrl();
                break;
                #endregion
                #region 批发销售
                //批发销售报表_分客户统计
                case "RptWsmSaleSummary":
                    // The customer-level wholesale sales report has separate grouped and NoGroup
                    // classes.
                    gridCtrl = new RptWsmSaleSummaryColumnCtrl();
                    break;
                //批发销售报表明细_分客户统计
                case "RptWsmSaleSummaryNoGroup":
                    gridCtrl = new RptWsmSaleSummaryNoGroupColumnCtrl();
                    break;
                #endregion
                #region 直送毛利统计
                //直送毛利分析
                case "RptBranchProfit":
                    // Single flag for the direct-delivery branch profit analysis.
                    gridCtrl = new RptBranchProfitColumnCtrl();
                    break;
                #endregion
                #region 携带品销售统计
                case "RptLuggageQuerySum":
                    // The two luggage summary flags map to different classes. The detail and
                    // quantity luggage flags appear in a later region.
                    gridCtrl = new RptLuggageQuerySumGridColumnCtrl();
                break;
                case "RptLuggageQueryQtySum":
                    gridCtrl = new RptLuggageQueryQtySumGridColumnCtrl();
                    break;
                #endregion
                #region 生产

                //生产配方
                case "DCQueryGrid":
                    // Starts the production group. DCQueryGrid and DCGrid are a pair. "DC" is also
                    // a sheetType value handled inside SelectItemGrid.
                    gridCtrl = new DCQueryGridColumnCtrl();
                    break;
                //生产配方
                case "DCGrid":
                    gridCtrl = new DCGridColumnCtrl();
                    break;
                //订单
                case "JOGrid":
                    // JOGrid and TGGrid are document grids with no query-grid partner in this
                    // switch.
                    gridCtrl = new JOGridColumnCtrl();
                    break;
                //单据生产
                case "TGGrid":
                    gridCtrl = new TGGridColumnCtrl();
                    break;
                #endregion

                case "RptPurchaseItemQueryItem":
                case "RptPurchaseItemQueryClass":
                case "RptPurchaseItemQueryBrand":
                case "RptPurchaseItemQuerySupply":
                case "RptPurchaseItemQuerySheet":
                case "RptPurchaseItemQueryBranch":
                case "RptPurchaseDayQueryItem":
                    // Seven purchase-item variants, including the purchase-day item query, pass
                    // gridFlag into one class. The big-class variant just below uses its own
                    // parameterless class.
                    gridCtrl = new RptPurchaseItemQueryGridColumnCtr(gridFlag);
                    break;
                case "RptPurchaseItemQueryBigClass":
                    gridCtrl = new RptPurchaseItemQueryBigClassGridColumnCtr();
                    break;
                case "RptCustSaleQueryCusSummary":
                case "RptCustSaleQueryCusItem":
                case "RptCustSaleQueryCusOper":
                case "RptCustSaleQueryAreaSummary":
                case "RptCustSaleQueryCusCls":
                case "RptCustSaleQueryCusBrand":
                case "RptCustSaleQueryDetail":
                    // Seven customer-sale variants pass gridFlag to one class. For example,
                    // "RptCustSaleQueryCusBrand" builds the class with that string.
                    gridCtrl = new RptCustSaleQueryGridColumnCtrl(gridFlag);
                    break;
                case "RptWholesaleRankingByAmt":
                case "RptWholesaleRankingByNum":
                    // Amount and quantity rankings share one class that is told which ranking was
                    // requested.
                    gridCtrl = new RptWholesaleRankingGridColumnCtrl(gridFlag);
                    break;
                case "RptBreakageQuerySum":
                case "RptBreakageQuerySumGroup":
                case "RptBreakageQueryTop":
                    // Sum, SumGroup and Top breakage variants pass gridFlag. The branch-reason
                    // grouping right after gets its own class.
                    gridCtrl = new RptBreakageQueryGridColumnCtrl(gridFlag);
                    break;
                case "RptBreakageQueryBranchReasonGroup":
                    gridCtrl = new RptBreakageQueryBranchReasonGroupGridColumnCtrl();
                    break;
                case "YDGrid":
                    gridCtrl = new YDGridColumnCtrl();
                    break;
                case "RptStockAdjustQueryBranchResonGroup":
                    // The stock-adjust branch-reason grouping maps to its own class. The spelling
                    // "Reson" must match the caller's flag exactly for the case to match.
                    gridCtrl = new RptStockAdjustQueryBranchResonGroupGridColumnCtrl();
                    break;
                case "RptGZDetailQueryDetail":
                    gridCtrl = new RptGZDetailQueryDetailGridColumnCtrl();
                    break;
                case "RptGZDetailQuerySum":
                    gridCtrl = new RptGZDetailQuerySumGridColumnCtrl();
                    break;
                case "DivisionOfGoodsMaster":
                    // The three goods-division flags (master, detail, detail order) each map to a
                    // separate class.
                    gridCtrl = new DivisionOfGoodsMasterGridColumnCtrl();
                    break;
                case "DivisionOfGoodsDetail":
                    gridCtrl = new DivisionOfGoodsDetailGridColumnCtrl();
                    break;
                case "DivisionOfGoodsDetailOrderDTO":
                    gridCtrl = new DivisionOfGoodsDetailOrderDTOGridColumnCtrl();
                    break;

                #region 统计报表

                //商品选择grid
                case "SelectItemGrid":

                        // The only case that chooses a class from sheetType. The checks run top to
                        // bottom, and the first equality that holds wins. For example, sheetType
                        // "RO" skips "PO" and matches the "PI"/"RO" test, giving
                        // PISelectItemGridColumnCtrl. A null or unlisted sheetType passes every
                        // test and leaves gridCtrl null.
                        if (sheetType == "PO")
                        {
                            gridCtrl = new POSelectItemGridColumnCtrl();
                        }
                        else if (sheetType == "PI" || sheetType == "RO")
                        {
                            // Purchase receipts and purchase returns share the same item-selection
                            // class.
                            gridCtrl = new PISelectItemGridColumnCtrl();
                        }
                        else if (sheetType == "DO" || sheetType == "DI" || sheetType == "DY" || sheetType == "AP")
                        {
                            // DO, DI, DY and AP sheets share one selection class. Adding another
                            // sheet kind here means extending this condition or adding a new
                            // branch.
                            gridCtrl = new DOSelectItemGridColumnCtrl();
                        }
                        else if (sheetType == "OO" || sheetType == "IO" || sheetType == "CR" || sheetType == "YP")
                        {
                            // OO, IO, CR and YP share one selection class. These are the same
                            // codes as some stock-group grid flags, but here they are compared
                            // against sheetType.
                            gridCtrl = new OOSelectItemGridColumnCtrl();
                        }
                        else if (sheetType == "SS" || sheetType == "SO" || sheetType == "RI")
                        {
                            // The wholesale sheet kinds SS, SO and RI share one selection class.
                            // Other wholesale codes such as US, UO or UI are not listed, so they
                            // fall through to null.
                            gridCtrl = new SSSelectItemGridColumnCtrl();
                        }
                       else if (sheetType == "PX")
                        {
                            // PX has its own selection class. It is unrelated to the PXGrid flag
                            // further down, which is a separate outer case.
                            gridCtrl = new PXSelectItemGridColumnCtrl();
                        }
                    else if(sheetType == "PF" ||sheetType=="KB")
                    {
                         // PF and KB share the PF selection class.
                         gridCtrl = new PFSelectItemGridColumnCtrl();
                    }
                    //生产模块
                       else if (sheetType == "MI")
                       {
                           // MI and MC are the production sheet kinds, each with its own class.
                           gridCtrl = new MISelectItemGridColumnCtrl();
                       }
                    else if (sheetType == "MC")
                    {
                        gridCtrl = new MCSelectItemGridColumnCtrl();
                    }
                        else if (sheetType == "DC")
                        {
                            // DC is the last sheetType tested. Anything else leaves gridCtrl null.
                            gridCtrl = new DCSelectItemGridColumnCtrl();
                        }
                    // This break ends the SelectItemGrid case whichever branch ran, including when
                    // none did.
                    break;
               //期效品切换单
               case "BaseSelectSheetNo":
                    // This inner switch on sheetType has no default. Only the three listed values
                    // produce an object, and any other sheetType, including null, leaves gridCtrl
                    // null.
                    switch (sheetType)
                    {
                        case "RptExpiredOrderQuery":
                        case "RptStopOrderQuery":
                            // The expired-order and stopped-order queries share one sheet-number
                            // selection class.
                            gridCtrl = new RptExpiredOrderQuerySelectSheetNoGridColumnCtrl();
                            break;
                        case "CS":
                             // Passes in the grant service created at the top of the method. The
                             // service object is not shared with any other call.
                             gridCtrl = new CSSelectCSItemsGridColumnCtrl(iOperGrantService);
                             break;
                    }
                    // This break exits the outer switch. The break inside the inner switch only
                    // left the inner one.
                    break;
                case "RptDaySumAndGrossProfitAnalysisSum":
                    gridCtrl = new RptDaySumAndGrossProfitAnalysisSumGridColumnCtrl();
                    break;
                case "RptDaySumAndGrossProfitAnalysisProfit":
                    gridCtrl = new RptDaySumAndGrossProfitAnalysisProfitGridColumnCtrl();
                    break;
                //直接入库申请统计报表———按商品大类分析
                case "RptDirectDeliveryQueryClass":
                case "RptDirectDeliveryQueryBigCls":
                    // Class and big-class variants of the direct-delivery query share one
                    // parameterless class.
                    gridCtrl = new RptDirectDeliveryQueryClassColumnCtrl();
                    break;
                    //直接入库申请统计报表———按商品分析
                case "RptDirectDeliveryQueryItem":
                    gridCtrl = new RptDirectDeliveryQueryItemColumnCtrl();
                    break;
                    //直接入库申请统计报表———按单号
                case "RptDirectDeliveryQuerySheet":
                    gridCtrl = new RptDirectDeliveryQuerySheetColumnCtrl();
                    break;
                //直接入库申请统计报表———按商品与门店
                case "RptDirectDeliveryQueryItemBranch":
                case "RptDirectDeliverySummary":
                    // The item-and-branch query and the delivery summary share one class and get
                    // no flag.
                    gridCtrl = new RptDirectDeliveryQueryItemBranchColumnCtrl();
                    break;
                //直接入库申请统计报表———按品牌
                case "RptDirectDeliveryQueryBrand":
                    gridCtrl = new RptDirectDeliveryQueryBrandColumnCtrl();
                    break;
                //直接入库申请统计报表———按门店
                case "RptDirectDeliveryQueryBranch":
                    // Brand, branch and detail direct-delivery views each map to their own class.
                    gridCtrl = new RptDirectDeliveryQueryBranchColumnCtrl();
                    break;
                //直接入库申请统计报表———按明细
                case "RptDirectDeliveryDetailQuery":
                    gridCtrl = new RptDirectDeliveryDetailQueryColumnCtrl();
                    break;
                //直送毛利报表———按商品品牌分析
                case "RptDeliveryProfitBrand":
                    // The direct-delivery profit flags by brand, class, big class, item and branch
                    // each have a separate class.
                    gridCtrl = new RptDeliveryProfitBrandColumnCtrl();
                    break;
                //直送毛利报表———按商品类别分析
                case "RptDeliveryProfitClass":
                    gridCtrl = new RptDeliveryProfitClassColumnCtrl();
                    break;
                //直送毛利报表———按商品大类分析
                case "RptDeliveryProfitBigClass":
                    gridCtrl = new RptDeliveryProfitBigClassColumnCtrl();
                    break;
                    //直送毛利报表———按商品()分析
                case "RptDeliveryProfitItem":
                    gridCtrl = new RptDeliveryProfitItemColumnCtrl();
                    break;
                    //直送毛利报表———按门店分析
                case "RptDeliveryProfitBranch":
                    gridCtrl = new RptDeliveryProfitBranchColumnCtrl();
                    break;
                //商品直送跟踪表
                case "RptReplenishTrace":
                    // The trace report and its short, sorted variant map to separate classes.
                    gridCtrl = new RptReplenishTraceColumnCtrl();
                    break;
                    //商品直送跟踪表按金额差异排序
                case "RptReplenishTraceShort":                    
                    gridCtrl = new RptReplenishTraceShortColumnCtrl();
                    break;
                    //直送利润报表——按
                case "RptDeliveryProfitSheet":
                case "RptDeliveryProfitBySheet":
                    // Two sheet-level profit flags pass gridFlag into one class.
                    gridCtrl = new RptDeliveryProfitSheetColumnCtrl(gridFlag);
                    break;
                    //直送利润表——货组
                case "RptGarritixProfitSheet":
                    // Single flag for the goods-group profit sheet.
                    gridCtrl = new RptGarritixProfitSheetColumnCtrl();
                    break;
                    //商品直送跟踪表——按门店汇总
                case "RptReplenishTraceSum":
                    // The branch-summary and sheet-summary trace variants each have their own
                    // class.
                    gridCtrl = new RptReplenishTraceSumColumnCtrl();
                    break;
                    //商品直送跟踪表——按单据汇总
                case "RptReplenishTraceSumSheet":
                    gridCtrl = new RptReplenishTraceSumSheetColumnCtrl();
                    break;
                //配送申请表跟踪表
                case "RptDOSheetTraceState":
                    gridCtrl = new RptDOSheetTraceStateColumnCtrl();
                    break;
                //营业员毛利统计表
                case "RptSalemanProfit":
                    gridCtrl = new RptSalemanProfitColumnCtrl();
                    break;
                //GridCheckSet 商品选择datagrid 商品选择弹出框 强制vip折扣原因
                case "PXGrid":
                    // For PXGrid, sheetType "BasItemList" selects ItemListGridColumnCtrl. Any
                    // other value, including null or an empty string, gives PXGridColumnCtrl, so
                    // this case never returns null.
                    if (!string.IsNullOrEmpty(sheetType) && sheetType == "BasItemList")
                    {
                        gridCtrl = new ItemListGridColumnCtrl();
                    }
                    else
                    {
                        gridCtrl = new PXGridColumnCtrl();
                    }
                    break;
               //营业员销售提成系数统计表
                case "RptSaleManPercentageSum":
                case "RptSaleManPercentageItemDetail":
                case "RptSaleManPercentageBrandSum":
                case "RptSaleManPercentageClassSum":         
                case "RptSaleManPercentageVip":
                    // Five salesperson-percentage variants pass gridFlag to one class.
                    gridCtrl = new RptSaleManPercentageGridColumnCtrl(gridFlag);
                    break;
                //进销存的单据统计
                case "RptStockInOut":
                    // Grouped, not-small and summary stock in-out flags each have a separate
                    // class.
                    gridCtrl = new RptStockInOutGridColumnCtrl();
                    break;
                       //进销存单据统计(不分组)
                case "RptStockInOutNotSmall":
                    gridCtrl = new RptStockInOutNotSmallGridColumnCtrl();
                    break;
                    //进销存单据统计汇总
                case "RptStockInOutSummary":
                    gridCtrl = new RptStockInOutSummaryGridColumnCtrl();
                    break;
                //库存查询
                case "RptStockQueryWS":
                case "RptStockQueryItem":
                case "RptStockQueryWSNoneSubSum":
                case "RptStockQueryClass":
                case "RptStockQueryBigClass":
                case "RptStockQueryBrand":
                case "RptStockQueryBranch":
                case "RptStockQuerySupply":
                case "RptStockQueryPlace":
                    // Nine stock-query dimensions pass gridFlag to one class. For example,
                    // "RptStockQueryPlace" builds
                    // RptStockQueryGridColumnCtrl("RptStockQueryPlace").
                    gridCtrl = new RptStockQueryGridColumnCtrl(gridFlag);
                    break;
                    //批次库存统计
                case "RptBatchStockQuery":
                    gridCtrl = new RptBatchStockQueryGridColumnCtrl();
                    break;
                //销售排行榜
                case "RptGoodSalesQty":
                case "RptGoodSalesProfit":
                case "RptGoodSalesAmt":
                    // Quantity, profit and amount rankings share one class with no flag argument.
                    gridCtrl = new RptGoodSalesGridColumnCtrl();
                    break;
                //综合毛利报表查询类别grid
                case "RptProfitAnalysisWItem":
                    gridCtrl = new RptProfitAnalysisWItemGridColumnCtrl();
                    break;
                //营业额统计客流统计（VIP会员）Grid
                case "RptCustomerConsumeBranch":
                case "RptCustomerConsumePOS":
                case "RptCustomerConsumeSaleMan":
                case "RptCustomerConsumeSaleManTotal":
                case "RptCustomerConsumeTotal":
                case "RptCustomerConsumeBranchTotal":
                    // Six customer-consume variants, including the totals ones, pass gridFlag to
                    // one class.
                    gridCtrl = new RptCustomerConsumeBranchColumnCtrl(gridFlag);
                    break;
                // The default label sits partway through the switch, but C# only takes it when no
                // label anywhere in the switch matches. The cases written after it are still
                // reached normally, and an unmatched flag leaves gridCtrl null.
                default:
                    break;
                #endregion

                #region 提货库存统计report
                case "RptDirectDeliveryQueryDay":
                    // Reachable even though it comes after default, because label placement does
                    // not affect matching.
                    gridCtrl = new RptDirectDeliveryQueryDayCtrl();
                    break;
                #endregion

                case "RptHistoricalPrice":
                    // Single flag for the historical price report.
                    gridCtrl = new RptHistoricalPriceGridColumnCtrl();
                    break;

                #region 资金查询

                case "DZGrid"://所有的
                case "DZGridQuery":
                     // DZGrid and DZGridQuery share one class that receives the grant service.
                     // This is the second of the two places that pass it on.
                     gridCtrl=new DZGridColumnCtrl(iOperGrantService);
                    
                    break;
                case "DPGrid":
                case "CPGrid":
                case "ZPGrid":
                    // DPGrid, CPGrid and ZPGrid fall through to DPGridColumnCtrl with no flag, so
                    // all three get the same object type.
                    gridCtrl = new DPGridColumnCtrl();
                    break;
                case "ZRGrid":
                    // ZRGrid has its own class even though it sits next to the DP group.
                    gridCtrl = new ZRGridColumnCtrl();
                    break;


                #endregion
                #region 目标分析
                case "RptBranchTargetBranchYear":
                case "RptBranchTargetBranchMonth":
                    // Year and month branch-target variants share one parameterless class.
                    gridCtrl = new RptBranchTargetBranchGridColumnCtrl();
                    break;
                #endregion

                #region 微信统计 

                case "RptSaleAnalysisItemWeixin":
                    // The WeChat statistics flags mirror several retail-statistics flags with a
                    // "Weixin" suffix. Each maps to its own Weixin-named class, not to the retail
                    // class.
                    gridCtrl = new RptSaleAnalysisItemWeixinColumnCtrl();
                    break;
                    //「商品：不分组」商品销售统计
                case "RptSaleAnalysisItemWeixinNoGroup":
                    gridCtrl = new RptSaleAnalysisItemWeixinNoGroupGridColumnCtrl();
                    break;
                    //「商品：类别」分类销售统计
                case "RptSaleAnalysisClassWeixin":
                    gridCtrl = new RptSaleAnalysisClassWeixinColumnCtrl();
                    break;
                    //「商品：类别-合计」分类销售统计
                case "RptSaleAnalysisClassWeixinNoGroup":
                    gridCtrl = new RptSaleAnalysisClassWeixinNoGroupGridColumnCtrl();
                    break;
                    //「商品：品牌」(品牌商品销售统计)
                case "RptSaleAnalysisBrandWeixin":
                    gridCtrl = new RptSaleAnalysisBrandWeixinColumnCtrl();
                    break;
                    //商品销售统计(不分组)不分商品
                case "RptSaleAnalysisItemNoBranchWeixin":
                    gridCtrl = new RptSaleAnalysisItemNoBranchWeixinColumnCtrl();
                    break;
                    //「商品：大类-小计」分类销售统计
                case "RptSaleAnalysisBigClassTotalWeixin":
                    gridCtrl = new RptSaleAnalysisBigClassTotalWeixinColumnCtrl();
                    break;
                    #endregion

                #region 目标分析
                //运营商营业目标完成情况分析
                case "RptTargetSellManMonth":
                case "RptTargetSellManYear":
                    // Month and year salesperson-target variants share one class.
                    gridCtrl = new RptTargetSellManGridColumnCtrl();
                    break;
                #endregion

                #region 会员统计
                    //会员档案查询
                case "RptVipInfoQuery":
                    // Each member-statistics flag in this region maps to one class of its own.
                    gridCtrl = new RptVipInfoQueryGridColumnCtrl();
                    break;

                    //新发展会员
                case "RptVipNewSale":
                    gridCtrl = new RptVipNewSaleGridColumnCtrl();
                    break;
                    //积分流水
                case "RptScoreFlow":
                    gridCtrl = new RptScoreFlowGridColumnCtrl();
                    break;
                    #endregion
                #region 销售单据统计

                //销售金额日统计表
                case "RptSaleStatusDaily":
                    // Single flag for the daily sales-amount status report.
                    gridCtrl = new RptSaleStatusDailyGridColumnCtrl();
                    break;
                    #endregion
                #region 销网周报表
                //销网周报表
                case "RptSaleMaxClsRate":
                    // Single flag for the weekly sales report.
                    gridCtrl = new RptSaleMaxClsRateGridColumnCtrl();
                    break;
                #endregion
                #region 携带品统计表
                case "RptLuggageQueryDetail":
                    // The detail and quantity luggage flags get classes distinct from the Sum
                    // flags in the earlier luggage region.
                    gridCtrl = new RptLuggageQueryDetailGridColumnCtrl();
                    break;
                case "RptLuggageQueryQty":
                    gridCtrl = new RptLuggageQueryQtyGridColumnCtrl();
                    break;
                #endregion
                #region 目标分析

                //运营商营业目标完成情况分析
                case "RptTargetOperYear":
                case "RptTargetOperMonth":
                    // Year and month operator-target variants share one class. The class-target
                    // and brand-target pairs below follow the same pattern.
                    gridCtrl = new RptTargetOperGridColumnCtrl();
                    break;
                    //商品类型营业目标完成情况分析（按年）
                case "RptCLSTargetCLSYear":
                case "RptCLSTargetCLSMonth":
                    // The class-target class is named for the year variant but is also built for
                    // "RptCLSTargetCLSMonth".
                    gridCtrl = new RptCLSTargetCLSYearGridColumnCtrl();
                    break;
                    //商品品牌营业目标完成情况分析（按年）
                case "RptBrandTargetBrandYear":
                case "RptBrandTargetBrandMonth":
                    gridCtrl = new RptBrandTargetBrandGridColumnCtrl();
                    break;
                #endregion
                #region 营业员销售统计

                //营业员销售统计表
                case "RptSaleManBillSum":
                    // Single flag for the salesperson bill summary.
                    gridCtrl = new RptSaleManBillSumGridColumnCtrl();
                    break;
                #endregion

                #region 配送中心区域上报信息
                case "DIInformationQuery":
                    // Single flag for the distribution-centre regional report.
                    gridCtrl = new DIInformationQueryGridColumnCtrl();
                    break;



                #endregion
                #region 品类按支付方式统计
                case "RptItemPayWayDetail":
                    // The payment-method item reports have separate detail and sum classes.
                    gridCtrl = new RptItemPayWayDetailColumnCtrl();
                    break;
                case "RptItemPayWaySum":
                    gridCtrl = new RptItemPayWaySumColumnCtrl();
                    break;


                #endregion
                #region 送货单送货流水
                case "RptSOrderSaleFlow":
                    // Single flag for the delivery-order sale flow.
                    gridCtrl = new RptSOrderSaleFlowColumnCtrl();
                    break;
                    #endregion
                #region VIP+销售统计
                case "RptVipSaleQueryItemDetail":
                    // The item-detail flag has its own class. The VipSum and VipDetail flags share
                    // RptVipSaleQueryVipSumGridColumnCtrl.
                    gridCtrl = new RptVipSaleQueryItemDetailGridColumnCtrl();
                    break;
                case "RptVipSaleQueryVipSum":
                case "RptVipSaleQueryVipDetail":
                    gridCtrl = new RptVipSaleQueryVipSumGridColumnCtrl();
                    break;
             #endregion
                #region 会员积分活动
                case "RptScoreGiftSum":
                case "RptScoreGiftDetail":
                    // Sum and detail score-gift flags share one class without a flag argument.
                    gridCtrl = new RptScoreGiftGridColumnCtrl();
                   break;
                #endregion
                #region 微商城订单查询
                case "WScanOrderQuery":
                    // Single flag for the online-mall order query.
                    gridCtrl = new WScanOrderQueryGridColumnCtrl();
                    break;
                #endregion
                #region 会员统计
                    //会员风险品统计
                case "PLGrid":
                    // PLGrid is a document-grid flag placed among member-statistics report flags.
                    // Placement changes nothing.
                    gridCtrl = new PLGridColumnCtrl();
                    break;
                case "RptVipPlusSaleItemDetail":
                    gridCtrl = new RptVipPlusSaleItemDetailGridColumnCtrl();
                    break;
                    //会员贡献率统计
                case "RptVipContributionRate":
                    // The contribution-rate and consume-analysis reports each map to their own
                    // class.
                    gridCtrl = new RptVipContributionRateGridColumnCtrl();
                    break;
                     //会员消费统计表
                case "RptVipConsumeAnalysis":
                    gridCtrl = new RptVipConsumeAnalysisGridColumnCtrl();
                    break;
                         // The missing space and odd indentation are layout only. This is an
                         // ordinary label, and the constructor call on the following line belongs
                         // to it.
                         case"RptSalePur":
                    gridCtrl = new RptSalePurGridColumnCtrl();
                       break;

                    
                #endregion

                #region 盘点日志
                case "PCQueryGrid":
                    // The last label in the switch. Like every case written after default, it is
                    // still matched normally.
                    gridCtrl = new PCQueryGridColumnCtrl();
                    break;
                #endregion
#endregion
            }  


            // Returns either a new controller or null. Null comes from an unknown gridFlag, a null
            // gridFlag, or a SelectItemGrid or BaseSelectSheetNo request whose sheetType matched
            // no branch. Callers have to handle null before using the result.
            return gridCtrl;
        }
    }
}
