/*
 * Looks up items for a branch by keyword and by combine status, pages the results, copies the
 * basic item fields into DTOs, and then fills in prices from the price service. The price lookup
 * reuses the item numbers of the paged query, so prices are fetched only for the current page.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using NewtonsoftJson = Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {


        /// <summary>
        /// 查询单号
        /// </summary>
        /// <param name="type">单据类型</param>
        /// <param name="query">关键字</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<MIDetailDTO> QuerySheetNoList(string type, String tradeType, string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            var ret = new List<MIDetailDTO>();
            var where = new List<Expression<Func<t_bd_item_info, bool>>>();
            // A blank or whitespace-only keyword adds no filter, so every item matching the type
            // condition is returned, page by page.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                where.Add(m => m.item_no.Contains(query.Trim()) || m.item_subno.Contains(query.Trim()) || m.item_name.Contains(query.Trim()));
            }
            // "+" limits the results to items with combine_sta "3" and "-" to items with
            // combine_sta "2". Any other type adds no status filter.
            if ("+".Equals(type))
            {
                where.Add(m => m.combine_sta == "3");
            }
            else if ("-".Equals(type))
            {
                where.Add(m => m.combine_sta == "2");
            }
            // The paging, the ordering by item_no and the total count come from Repository.Query.
            // The total is assigned here, before the stock join runs.
            var query0 = Repository.Query<t_bd_item_info, string>(where, m => m.item_no, false, pageIndex, pageSize, out total);
            // The left join keeps items that have no stock row for branchNo. Only item fields are
            // projected from the join.
            var query1 = from i in query0
                         join barcode in Repository.t_im_barcode_stock
                             on new { item_no = i.item_no, branch_no = branchNo } equals
                             new { item_no = barcode.item_no, branch_no = barcode.branch_no } into leftB
                         from c in leftB.DefaultIfEmpty()
                         select new MIDetailDTO
                         {
                             item_no = i.item_no,
                             item_name = i.item_name,
                             item_subno = i.item_subno,
                             item_size = i.item_size,
                             stock_type = i.stock_type,
                         };
            var lst = query1.ToList();
            
            // The price service is called with branchNo and "0". Its result is keyed by the item
            // number plus a suffix.
            var priceLst = _priceSrv.GetItemPriceBase(query0.Select(p => p.item_no).ToList(), branchNo, "0");
            lst.ForEach(mapper =>
            {
                // For item "A001" the key checked is "A001-0". An item with no entry keeps its
                // default, unset prices.
                if (priceLst.ContainsKey(mapper.item_no + "-0"))
                {
                    var price = priceLst[mapper.item_no + "-0"];
                    
                    mapper.unit_price = price.unit_price;
                    mapper.sale_price = price.sale_price;
                    mapper.vip_price = price.vip_price;
                    mapper.pmt_price = price.pmt_price;
                }
            });
            ret.AddRange(lst);
            return ret;
        }
    }
}
