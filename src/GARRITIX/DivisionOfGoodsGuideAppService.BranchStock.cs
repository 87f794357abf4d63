/*
 * Maps inner item rows to item DTOs, and totals one item's stock for each four-character branch
 * prefix. GetBranchStock builds its SQL from numbered parameters and runs it as a raw query
 * through the repository's database. Convert2ItemDTO turns a query into a list without further
 * filtering.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
   public partial class DivisionOfGoodsGuideAppService
    {
        /// <summary>
        /// Select builds the projection inside the query and ToList runs it. Some fields are
        /// renamed on the way: purchase_spec becomes spec, purchase_tax becomes tax and avg_cost
        /// becomes cost_price.
        /// </summary>
        protected List<BaseItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.Select(item => new BaseItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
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
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                build_date = item.build_date
            }).ToList();
        }

        public List<DivisionOfGoodsDetailDTO> GetBranchStock(List<string> branchNos, string itemNo)
        {
            #region branchStr
            string branchStr = "";
            var parameters = new List<object>();
            // Each branch gets its own parameter, named from the list's current count, so three
            // branches give @branch0,@branch1,@branch2. A null branch is sent as an empty string.
            // @itemNo is added only after the loop so that it does not shift this numbering.
            branchNos.ForEach(x =>
            {
                var name = "@branch" + parameters.Count;
                parameters.Add(new SqlParameter(name, x ?? ""));
                branchStr += name + ",";
            });
            // Removes the comma left after the last name so the IN list is well formed.
            branchStr = branchStr.TrimEnd(',');
            parameters.Add(new SqlParameter("@itemNo", itemNo ?? ""));
            #endregion
            // Rows are grouped by the first four characters of branch_no, so branches 000101 and
            // 000102 are summed as 0001. The values in branchNos are matched against that prefix.
            var sql = string.Format("select item_no,LEFT(branch_no,4) branch_no,SUM(stock_qty) stock_qty from t_im_branch_stock where item_no=@itemNo and LEFT(branch_no,4) in ({0}) group by item_no,LEFT(branch_no,4)", branchStr);
            var list = Repository.Database.SqlQuery<DivisionOfGoodsDetailDTO>(sql, parameters.ToArray()).ToList();
            return list;
        }

        protected static readonly string _exportDirName = "ExportFiles";

    }
}
