/*
 * Builds purchase-return detail rows from an inner voucher. The voucher's t_im_sheet_detail rows
 * are fetched one page at a time, converted to RODetailDTO, and then repriced. ChangeDIPrice
 * left-joins each row to the supplier's valid purchase prices and to the branch's sale prices,
 * keeping the voucher's own values when no match is found. It then derives sale total, tax amount
 * and margin rate for each row and returns the rows ordered by row_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.AutoMapper;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain; 
  
namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {



        // 局部
        #region ItemSearch2
        #endregion

        #region ImportDIOrder
        public List<RODetailDTO> ImportVoucherDIOrderDetails(string voucherNo, string supplyNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) { throw new ArgumentNullException("voucherNo"); }
            if (pageIndex.HasValue && (pageIndex.Value < 0)) { throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0")); }
            if (pageSize.HasValue && (pageSize.Value <= 0)) { throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0")); }

            List<RODetailDTO> dtos = new List<RODetailDTO>();


            // The price lookups use only the first four characters, so a null branchNo or one
            // shorter than four characters throws here.
            branchNo = branchNo.Substring(0, 4);
            // total is set by the repository query, and the page bounds were checked above.
            var ciis = GetDIInnerDetails(voucherNo, pageIndex, pageSize, out total);

            // This system setting is passed on to ChangeDIPrice, where the value "1" makes
            // pur_price use the voucher price.
            string getSupplierPrice = sysSetSrv.GetSystemValByVarId("get_supplier_price");
            List<RODetailDTO> rodtos = ChangeDIPrice(ConvertVoucher2DIDetailDTO(ciis), supplyNo, branchNo, getSupplierPrice);
            if (rodtos != null && rodtos.Count > 0) { dtos.AddRange(rodtos); }
            return dtos;
       
        }

        protected virtual IQueryable<t_im_sheet_detail> GetDIInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            List<t_im_sheet_detail> dtos = new List<t_im_sheet_detail>();
            #region 辅助变量
            List<Expression<Func<t_im_sheet_detail, bool>>> conditions = new List<Expression<Func<t_im_sheet_detail, bool>>>();
            #endregion
            conditions.Add(d => d.sheet_no == sheetNo);
            // The rows are sorted on row_id, and the page arguments are passed to the repository
            // unchanged.
            var allDtos = Repository.Query<t_im_sheet_detail, decimal?>(conditions, d => d.row_id, true, pageIndex, pageSize, out total);
            return allDtos;
        }

        public List<RODetailDTO> ChangeDIPrice(List<RODetailDTO> srcList, string supplyNo, string branchNo, string getSupplierPrice = "")
        {
            // A null srcList throws here, and an empty one produces an empty result.
            List<string> itemNos = srcList.Select(t => t.item_no).ToList();

            Dictionary<string, object> filter = new Dictionary<string, object>();
            filter.Add("supplyNo", supplyNo);
            List<PriceDTO> purInPrices = GetValidPurchasePrice(branchNo, filter, itemNos);
            List<PriceDTO> salePrices = GetSalePrice(branchNo, itemNos);
            // These are left joins, so rows without a price match are kept. An item with several
            // matching price entries produces one output row per match.
            var res = (from s in srcList
                     join i in purInPrices on s.item_no equals i.item_no into tempI
                     from ii in tempI.DefaultIfEmpty()
                     join l in salePrices on s.item_no equals l.item_no into tempL
                     from ll in tempL.DefaultIfEmpty()
                     select new RODetailDTO
                     {
                          row_id = s.row_id,
                          sub_amt = s.sub_amt,
                          item_no = s.item_no,
                          send_qty = s.send_qty,
                          real_qty =s.real_qty  ,
                          pur_price = getSupplierPrice == "1" ? (s.price) : (ii == null ? s.price : ii.price ),
                          price = s.price,
                          remark= s.remark,
                          cost_total=s.cost_total,
                          vat=s.vat,
                          vat_rate=s.vat_rate,
                          tax=s.tax,
                          sale_price = ll == null ? s.sale_price : ll.price  
                     }).ToList();
            foreach (var r in res)
            {
                // Null quantities and prices count as 0. For example, sale_price 5 with real_qty 2
                // and send_qty 1 gives 15.
                r.sale_total =r. sale_price.GetValueOrDefault(0) * (r.real_qty.GetValueOrDefault(0) + r.send_qty.GetValueOrDefault(0));
                
                // sub_amt is treated as tax-inclusive. For example, sub_amt 113 with tax 0.13
                // gives 113 × 0.13 / 1.13 = 13.
                r.tax_amt = r.sub_amt.GetValueOrDefault(0) * r.tax.GetValueOrDefault(0) / (r.tax.GetValueOrDefault(0) + 1);
                var sell = r.sale_total.GetValueOrDefault(0);
                // Margin on sales: sell 15 with sub_amt 12 gives 0.2. When sell is 0, the divisor
                // becomes 1, so the result is -sub_amt.
                r.avg_rate = (sell - r.sub_amt.GetValueOrDefault(0)) / (sell == 0 ? 1 : sell);
            }
            // The join output is sorted again by row_id before it is returned.
            res = res.OrderBy(p => p.row_id).ToList();

            return res;
        }
        #endregion
    }
}
