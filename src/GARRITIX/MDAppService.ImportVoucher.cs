/*
 * Fills price fields on voucher detail rows and loads a voucher's detail rows for import as
 * MDDetailDTO lists. CompletePriceInfo fetches scheme prices and warehouse wholesale prices for
 * every item number in one batch each, then matches them to rows by item number and writes the
 * results into the rows in place. ImportVoucherOrderDetails checks its arguments and then picks
 * t_im_sheet_detail or t_pm_sheet_detail from the sheet type and voucher prefix. It runs a paged
 * query filtered on sheet_no and ordered by row_id, and converts the rows with
 * ConvertVoucher2DetailDTO.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure;

    public partial class MDAppService
    {
        /// <summary>
        /// Missing dBranchNo or branchNo keys become empty strings before trimming. Both branch
        /// codes are then cut to their first four characters, so " 0101A" becomes "0101".
        /// </summary>
        public override void CompletePriceInfo(List<MDDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            //商品
            var itemNoLst = items.Select(p => p.item_no).ToList();

            //当前门店
            var shopNoSearchSocpe = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            //定价模式来源门店(仓库)
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            shopNoSearchSocpe = shopNoSearchSocpe.Trim().Substring(0, 4);
            branchNo = branchNo.Trim().Substring(0, 4);

            string stockNo2 = stockNo;//总仓Id

            // Both lookups are made once for the whole item list, so each row below only does an
            // in-memory match by item number.
            var priceLst = GetSchemePrice(itemNoLst, shopNoSearchSocpe, branchNo, curBranchNo);//查询商品的模式价格,查询范围：经营门店->行政区域->市公司

            var salePriceLst = getItemPriceBase(itemNoLst, branchNo, "2");//仓库加价，1为进价，2为批发，3为零售

            items.ForEach(p =>
            {
                var sacheemPrice = priceLst.FirstOrDefault(c => c.item_no == p.item_no);
                // When an item has no wholesale price, a fresh ItemPrice takes its place, so
                // reading BatchPrice below never hits a null.
                var itemPrice = salePriceLst.FirstOrDefault(c => c.ItemNo == p.item_no) ?? new ItemPrice();

                // A missing scheme price, or one with a blank item_no, zeroes both prices and
                // clears isabort. The else branch leaves isabort as it was.
                if (sacheemPrice == null || string.IsNullOrWhiteSpace(sacheemPrice.item_no))
                {
                    p.scheme_price = 0;
                    p.sheet_price = 0;
                    p.isabort = false;
                }
                else
                {
                    p.scheme_price = sacheemPrice.sale_price;
                    // The sheet price is the value ToolBiz.GetMax picks from the scheme price and
                    // the batch price, rounded to two places. For a decimal midpoint, Math.Round
                    // rounds to even, so 12.345 becomes 12.34.
                    p.sheet_price = Convert.ToDecimal(Math.Round(ToolBiz.GetMax<decimal>(sacheemPrice.sale_price, itemPrice.BatchPrice), 2));
                }

                // Set on every row, whether or not either price was found.
                p.purchase_price = 0;
            });
        }

        /// <summary>
        /// Import queries get only the conditions built by CreateBaseWhereExpr, which returns an
        /// empty list, so no extra filter is added.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> whereParams = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return whereParams;
        }

        /// <summary>
        /// 导入订货单
        /// </summary>
        /// <param name="voucherNo">单据编号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">总数</param>
        /// <returns>导入订货单数据</returns>
        public List<MDDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // Empty or null voucherNo and sheetType throw before any query. pageIndex 0 is allowed
            // and pageSize must be at least 1. Null paging values are passed straight to
            // Repository.Query.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<MDDetailDTO> detailLst = new List<MDDetailDTO>();

            // Each known sheet type returns from inside its case. Any other type falls to default
            // and returns an empty list with total 0.
            switch (sheetType)
            {
                case "DY":
                    {
                        #region 调用头表获取订货单详细
                        // A DY voucher whose number starts with "AP" is read from
                        // t_im_sheet_detail. Every other DY voucher goes on to the
                        // t_pm_sheet_detail query below.
                        if (voucherNo.Substring(0, 2) == "AP")
                        {
                            List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, bool>>> condition = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, bool>>>();
                            condition.Add(d => d.sheet_no == voucherNo);
                            // total comes from this query's out parameter, so it reflects the
                            // stored rows even if the conversion below yields nothing.
                            var result = Repository.Query(condition, d => d.row_id, true, pageIndex, pageSize, out total);
                            var detailDtoLst = ConvertVoucher2DetailDTO(result);
                            // A null or empty conversion result leaves detailLst empty rather than
                            // returning null.
                            if (detailDtoLst != null && detailDtoLst.Count > 0)
                            {
                                detailLst.AddRange(detailDtoLst);
                            }

                            return detailLst;
                        }
                        #endregion

                        #region 非调价方式获取订货单详细
                        List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, bool>>> condition2 = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, bool>>>();
                        condition2.Add(d => d.sheet_no == voucherNo);
                        var result2 = Repository.Query(condition2, d => d.row_id, true, pageIndex, pageSize, out total);
                        var detailDtoLst2 = ConvertVoucher2DetailDTO(result2);

                        if (detailDtoLst2 != null && detailDtoLst2.Count > 0)
                        {
                            detailLst.AddRange(detailDtoLst2);
                        }

                        return detailLst;
                        #endregion
                    }

                // PI reads the same table and filter as the non-AP DY path.
                case "PI":
                    {
                        #region 调用采购订单获取采购收货单详细
                        List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, bool>>> condition = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, bool>>>();
                        condition.Add(d => d.sheet_no == voucherNo);
                        var result = Repository.Query(condition, d => d.row_id, true, pageIndex, pageSize, out total);
                        var detailDtoLst = ConvertVoucher2DetailDTO(result);
                        if (detailDtoLst != null && detailDtoLst.Count > 0)
                        {
                            detailLst.AddRange(detailDtoLst);
                        }

                        return detailLst;
                        #endregion
                    }

                // MD reads t_im_sheet_detail exactly as the AP branch of DY does.
                case "MD":
                    {
                        #region 调用明细获取其他明细
                        List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, bool>>> condition = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, bool>>>();
                        condition.Add(d => d.sheet_no == voucherNo);
                        var result = Repository.Query(condition, d => d.row_id, true, pageIndex, pageSize, out total);
                        var detailDtoLst = ConvertVoucher2DetailDTO(result);
                        if (detailDtoLst != null && detailDtoLst.Count > 0)
                        {
                            detailLst.AddRange(detailDtoLst);
                        }

                        return detailLst;
                        #endregion
                    }

                default:
                    {
                        // total is an out parameter, so it has to be assigned here before the
                        // method returns from this path.
                        total = 0;
                        break;
                    }
            }

            return detailLst;
        }
    }
}
