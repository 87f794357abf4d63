/*
 * Turns item query results into detail rows that start with no counted or received quantity, and
 * checks a branch code against the branch table; the two parts share only the repository-backed
 * class.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Linq;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService

    {


        /// <summary>
        /// 转换为 List<DCDetailDTO> 对象
        /// </summary>
        protected List<DCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Each row starts at zero counted quantity, so its balance is the negated stock: stock
            // 5 with average cost 2 gives balance_qty -5 and balance_amt -10. A null stock counts
            // as 0.
            var results = items.Select(item => new DCDetailDTO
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
                sale_price = item.sale_price,
                real_qty = 0,
                stock_qty = item.stock_qty,
                large_qty = 0,
                balance_qty = -(item.stock_qty ?? 0),
                in_amt = 0,
                balance_amt = -(item.stock_qty ?? 0) * item.avg_cost,
                price = item.price,
                cost_price = item.avg_cost,
                stock_type = item.stock_type,
                memo = "",
            });
            // The projection is still deferred here and only runs against the source when ToList
            // is called.
            return results.ToList();
        }


        public bool IsBranchHeader(string currentBranchNo)
        {
            // True only if at least one branch row has this number and a trade_type of "1".
            var exists = Repository.t_bd_branch_info.Where(a =>
                    a.branch_no == currentBranchNo && a.trade_type == "1")
                .Any();

            return exists;
        }
    }
}
