using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Extension;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService : BaseBusinessAppService<DOMasterDTO,
        DODetailDTO,
        DOOrderDTO,
        DOItemDTO,
        t_im_sheet_master,
        t_im_sheet_detail>
    {
        /// <summary>
        /// 流通中心出入库配置
        /// </summary>
        public bool GarritixInOut { get { return System.Configuration.ConfigurationManager.AppSettings["GarritixInOut"].Equals("true"); } }
        #region 生成商品的价格信息
        /// <summary>
        /// Prices the outgoing lines. The stock branch comes from "dBranchNo" and the store branch
        /// from "branchNo", both cut to their four-character prefix.
        /// </summary>
        public override void CompletePriceInfo(List<DODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            //获取出库商品编码列表
            List<string> itemNoLst = items.Select(p => p.item_no).ToList();
            //-------------------------------------------------------------------
            //查询相关的单据信息及组织信息
            //获取库存机构
            string stockBranchNo = string.Empty;
            string dBranchMode = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");
            stockBranchNo = dBranchMode;
            //获取门店信息
            string mdBranchMode = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            // Both branch codes must be at least four characters after trimming, or Substring
            // throws. A missing key gives an empty string and fails here too.
            stockBranchNo = stockBranchNo.Trim().Substring(0, 4);
            mdBranchMode = mdBranchMode.Trim().Substring(0, 4);
            //前台销售单号
            string salesNo = stockNo;
            //默认促销价格查询机构：当前登录人
            string curPriceBranch = curBranchNo;
            //特殊机制，如果dcmInOut配置项为ture且当前默认销售机构为总店，查询特殊的销售价格信息
            bool isTrueSale = false;
            // This applies only when GarritixInOut is on and the logged-in branch prefix is "0000".
            // Otherwise promotion prices are looked up for the login branch.
            if (GarritixInOut && curPriceBranch.Trim().Substring(0, 4) == "0000")
            {
                // If the store is a different branch from the head office login, that store's
                // prefix becomes the promotion price branch.
                if (mdBranchMode.Trim().Substring(0, 4) != curPriceBranch.Trim().Substring(0, 4))
                {
                    curPriceBranch = mdBranchMode.Trim().Substring(0, 4);
                }
                else
                {
                    // If the store is the head office itself, this flag swaps the store and stock
                    // branches in the scheme price lookup below.
                    isTrueSale = true;
                }
            }
            //-------------------------------------------------------------------
            // 促销价格从促销方案中查找，价格设置为hosp_price秤重扣率为weight_discount_rate
            var priceLst = GetSchemePrice(itemNoLst, isTrueSale ? mdBranchMode : stockBranchNo, isTrueSale ? stockBranchNo : mdBranchMode, curPriceBranch);

            // 如果没有门店销售价设置门店销售价=总店销售价
            var salePriceLst = getItemPriceBase(itemNoLst, mdBranchMode, "2");

            items.ForEach(itemDto => GetCurrenItemPrice(itemDto));
        }
        #endregion

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var itemWhereBuilder = new List<Expression<Func<InnerItemInfo, bool>>>();
            return itemWhereBuilder;
        }

        /// <summary>
        /// Reads one page of detail lines from a source voucher and reports the full row count
        /// through total. Null pageIndex or pageSize is allowed and passed straight to the
        /// repository.
        /// </summary>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            // A page index of 0 is valid, but the page size must be at least 1.
            if (pageIndex.HasValue && (pageIndex < 0))
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Common.Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && (pageSize <= 0))
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Common.Message.ArgOutOfRange, ">0"));
            }
            List<DODetailDTO> voucherDetailDtos = new List<DODetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    #region 配送订单
                    // Numbers starting with "AP" are store orders, read from t_im_sheet_detail.
                    // Other DY numbers are read from t_pm_sheet_detail. A voucher number shorter
                    // than two characters makes Substring throw.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        #region 自营门店订货单转DO
                        List<Expression<Func<t_im_sheet_detail, bool>>> whereClause = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        whereClause.Add(d => d.sheet_no == voucherNo);
                        // The rows are ordered by row_id so that successive pages of the same
                        // sheet follow a fixed order.
                        IQueryable<t_im_sheet_detail> imDetails = Repository.Query<t_im_sheet_detail, decimal?>(whereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                        List<DODetailDTO> dtoDetails = ConvertVoucher2DetailDTO(imDetails);
                        // If the conversion returns null or nothing, the result stays an empty
                        // list rather than null.
                        if (dtoDetails != null && dtoDetails.Count > 0)
                        {
                            voucherDetailDtos .AddRange(dtoDetails);
                        }
                        return voucherDetailDtos;
                        #endregion
                    }
                    else
                    {
                        #region 供应商预配送配送单转DO
                        List<Expression<Func<t_pm_sheet_detail, bool>>> dyWhereClause = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        dyWhereClause.Add(d => d.sheet_no == voucherNo);
                         IQueryable<t_pm_sheet_detail> dyEntities = Repository.Query<t_pm_sheet_detail, decimal?>(dyWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                        List<DODetailDTO>  dyDtoDetails = ConvertVoucher2DetailDTO(dyEntities);
                        if (dyDtoDetails != null && dyDtoDetails.Count > 0)
                        {
                            voucherDetailDtos.AddRange(dyDtoDetails);
                        }
                        return voucherDetailDtos;
                        #endregion
                    }
                    #endregion
                case "PI":
                    #region 采购收货单
                    List<Expression<Func<t_pm_sheet_detail, bool>>> piWhereClause = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    piWhereClause.Add(d => d.sheet_no == voucherNo);
                     IQueryable<t_pm_sheet_detail> piEntities = Repository.Query<t_pm_sheet_detail, decimal?>(piWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                    List<DODetailDTO> piDtoDetails = ConvertVoucher2DetailDTO(piEntities);
                    if (piDtoDetails != null && piDtoDetails.Count > 0)
                    {
                        voucherDetailDtos.AddRange(piDtoDetails);
                    }
                    return voucherDetailDtos;
                #endregion
                // Distribution sheets share the detail table used by store orders.
                case "MD":
                    #region 铺货单
                    List<Expression<Func<t_im_sheet_detail, bool>>> mdWhereClause = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                    mdWhereClause.Add(d => d.sheet_no == voucherNo);
                     IQueryable<t_im_sheet_detail> mdEntities = Repository.Query<t_im_sheet_detail, decimal?>(mdWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                    List<DODetailDTO> mdDtoDetails = ConvertVoucher2DetailDTO(mdEntities);
                    if (mdDtoDetails != null && mdDtoDetails.Count > 0)
                    {
                        voucherDetailDtos.AddRange(mdDtoDetails);
                    }
                    return voucherDetailDtos;
                    #endregion
                // An unknown sheet type throws no exception. It returns an empty list with total
                // set to 0.
                default:
                    total = 0;
                    return voucherDetailDtos;
            }
        }        
    }
}
