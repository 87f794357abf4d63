/*
 * Loads one page of a distribution voucher's detail rows and reprices them for a return guide.
 * ImportVoucherDIOrderDetails checks its arguments, shortens the branch code, queries the rows,
 * converts them to return guide detail DTOs and hands them to ChangeDIPrice. ChangeDIPrice
 * left-joins each row with the supplier's valid purchase prices and the branch's sale prices, then
 * computes the sale total, tax amount and margin rate and sorts by row id. getItemsEx is a
 * separate helper that builds an item DTO and applies fresh-item adjustments.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// <Description> 提供业务逻辑，操纵数据进行数据持久化操作 </Description>
    /// </summary>

    public partial class ReturnGuideAppService

    {
        /// <summary>
        /// Builds itemDTO from item; a failure while filling the custom property codes is appended
        /// to msg instead of being thrown, so the DTO is still built.
        /// </summary>
        private void getItemsEx(ref ROItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt,
          decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            //获取商品自定义属性
            //从商品设置中获取自定义属性1，2
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    // Example: msg "A" becomes "A;获取商品自定义属性失败:" followed by the exception message;
                    // a null or empty msg leaves a leading ";".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            //将DistInnetTemp转为ItemDto
            itemDTO = Convert2ItemDTO(item);
            // Only an item that is both fresh and weighed takes decFreshQty as its real quantity,
            // and it does so before FreshItem, so that step sees the overridden quantity.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            // Runs last, after the fresh-item values are set.
            RefreshItemDTO(itemDTO);
        }


        /// <summary>
        /// A null pageIndex or pageSize passes the checks unchanged to the query, and total is
        /// filled by that query.
        /// </summary>
        public List<ReturnGuideDetailDTO> ImportVoucherDIOrderDetails(string voucherNo, string supplyNo, string branchNo,int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            List<ReturnGuideDetailDTO> lstresult = new List<ReturnGuideDetailDTO>();
            // branchNo must be non-null with at least four characters, or Substring throws; only
            // the first four are used for the price lookups, e.g. "A1B2C3" becomes "A1B2".
            branchNo = branchNo.Substring(0, 4);

            //获取配送单的明细
            var dflist = GetDIInnerDetails(voucherNo, pageIndex, pageSize, out total);

            // Paging has already been applied, so the repricing below sees only the current page.
            var temp = ConvertVoucher2DIDetailDTO(dflist);
            //按供应商重新拿单价
            var td = this.ChangeDIPrice(temp, supplyNo,branchNo);
            if (td != null && td.Count > 0)
            {
                lstresult.AddRange(td);
            }
            return lstresult;
        }


        //取得配送单的明细
        protected virtual IQueryable<t_im_sheet_detail> GetDIInnerDetails(string sheetNo, int? pageIndex,
            int? pageSize, out int total)
        {
            List<Expression<Func<t_im_sheet_detail, bool>>> predicates = new List<Expression<Func<t_im_sheet_detail, bool>>>();

            // Selects every detail row of the voucher, which the repository orders by row_id and
            // pages.
            Expression<Func<t_im_sheet_detail, bool>> predWherePart = d => d.sheet_no == sheetNo;
            predicates.Add(predWherePart);
            return Repository.Query(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
        }

        /// <summary>
        /// 改变配送单的价格
        /// </summary>
        /// <param name="srcList"></param>
        /// <param name="supplyNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<ReturnGuideDetailDTO> ChangeDIPrice(List<ReturnGuideDetailDTO> srcList, string supplyNo, string branchNo)
        {
            //获取要变更的商品信息
            var itemNos = srcList.Select(t => t.item_no).ToList();

            //加载采购价
            var context = new Dictionary<string, object>();
            // The supplier number reaches the purchase price lookup only through this context
            // entry.
            context.Add("supplyNo", supplyNo);
            //获取采购价
            var lstPurPrice1 = GetValidPurchasePrice(branchNo, context, itemNos);
            //获取配送价
            var lstPurPrice2 = GetSalePrice(branchNo, itemNos);

            // Two left joins: a row with no purchase price keeps its own price and sub_amt, and a
            // row with no sale price gets a null sale_price. A row is repeated once per matching
            // price record if several share an item_no. With a purchase price, sub_amt is
            // recomputed, e.g. price 2.5 and real_qty 4 give 10.
            var result = srcList.GroupJoin(lstPurPrice1, s => s.item_no, l => l.item_no,
                    (s, tempI) => new { s, tempI })
                    .SelectMany(
                        temp => temp.tempI.DefaultIfEmpty(),
                        (temp, ii) => new { cfyy = temp, cfyz = ii })
                        .GroupJoin(lstPurPrice2,
                        a => a.cfyy.s.item_no, l => l.item_no, (a, tempL) =>
                         new { cfyz = a, tempL = tempL }).SelectMany(a => a.tempL.DefaultIfEmpty(),
                        (a, ll) => new ReturnGuideDetailDTO
                        {
                            item_no = a.cfyz.cfyy.s.item_no,
                            item_name = a.cfyz.cfyy.s.item_name,
                            item_size = a.cfyz.cfyy.s.item_size,
                            item_subno = a.cfyz.cfyy.s.item_subno,
                            item_rem = a.cfyz.cfyy.s.item_rem,
                            item_supcust = a.cfyz.cfyy.s.item_supcust,
                            pro_code1 = a.cfyz.cfyy.s.pro_code1,
                            pro_code2 = a.cfyz.cfyy.s.pro_code2,
                            pro_code3 = a.cfyz.cfyy.s.pro_code3,
                            pro_code4 = a.cfyz.cfyy.s.pro_code4,
                            pro_code5 = a.cfyz.cfyy.s.pro_code5,
                            pro_code6 = a.cfyz.cfyy.s.pro_code6,
                            cost_price = a.cfyz.cfyy.s.cost_price,
                            item_price = a.cfyz.cfyz == null ? a.cfyz.cfyy.s.price : a.cfyz.cfyz.price,
                            spec = a.cfyz.cfyy.s.spec,
                            unit_no = a.cfyz.cfyy.s.unit_no,
                            real_qty = a.cfyz.cfyy.s.real_qty,
                            row_id = a.cfyz.cfyy.s.row_id,
                            large_qty = a.cfyz.cfyy.s.large_qty,
                            memo = a.cfyz.cfyy.s.memo,
                            sale_price = ll == null ? null : ll.price,
                            send_qty = 0,
                            sub_amt = a.cfyz.cfyz == null ? a.cfyz.cfyy.s.sub_amt : a.cfyz.cfyz.price * a.cfyz.cfyy.s.real_qty,
                            tax = a.cfyz.cfyy.s.tax,
                            price = a.cfyz.cfyz == null ? a.cfyz.cfyy.s.price : a.cfyz.cfyz.price,
                            produce_date = a.cfyz.cfyy.s.produce_date,
                            item_barcode = a.cfyz.cfyy.s.item_barcode,
                            valid_date = a.cfyz.cfyy.s.valid_date,
                            package_ratio = a.cfyz.cfyy.s.package_ratio,
                            item_brandname = a.cfyz.cfyy.s.item_brandname,
                            item_clsname = a.cfyz.cfyy.s.item_clsname

                        }).ToList();


            //遍历刷新明细表
            foreach (var sdto in result)
            {
                // send_qty was set to 0 above, so this is sale_price times real_qty, with nulls
                // counted as 0.
                sdto.sale_total = sdto.sale_price.GetValueOrDefault() * (sdto.real_qty.GetValueOrDefault() + sdto.send_qty.GetValueOrDefault());

                //税额的计算
                //金额=金额除(1+税率）*税率
                sdto.tax_amt = sdto.sub_amt.GetValueOrDefault() * sdto.tax.GetValueOrDefault() / (1 + sdto.tax.GetValueOrDefault());
                //毛利率
                var amt = sdto.sale_total.GetValueOrDefault();
                // Example: sale_total 120 and sub_amt 100 give 20 / 120 ≈ 0.167; a zero sale_total
                // divides by 1, so the rate becomes −sub_amt.
                sdto.avg_rate = (amt - sdto.sub_amt.GetValueOrDefault()) / (amt == 0 ? 1 : amt);

            }
            // The joins are not relied on to keep the voucher's row order, so rows are sorted by
            // row_id again.
            result = result.OrderBy(p => p.row_id).ToList();
            return result;
        }
    }
}
