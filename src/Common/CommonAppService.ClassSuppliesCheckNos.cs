/*
 * Three query methods on this partial service read repository tables and project the rows into
 * DTOs. The class lookup returns top-level item classes whose code contains a fragment, optionally
 * narrowed by the operator's data rights. The supplier/customer query and the check-sheet query
 * build deferred LINQ queries. They count the full result only when both paging values are given,
 * then skip and take one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

#region 模块说明
/**
 * @description:公共表方法 如商品级别、供应商、客户、门店
 * @version:1
 * @date:2017-3-2
 * 
 */
#endregion
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 商品级别
        public List<ItemClassDTO> QueryClassByClsNoOneLevel(string clsno, string currentOperId)
        {
            // A blank or whitespace class code returns null instead of an empty list.
            if (string.IsNullOrEmpty(clsno.Trim()))
                return null;
            var list = Repository.t_bd_item_cls.Where(e => e.item_clsno.Contains(clsno.Trim()));
            // Every operator except "1001" is filtered by data rights, but only when the
            // price-data authorization setting is on.
            if (currentOperId.Trim() != "1001")
            {
                if (_sysSet.UsePriceDataAuthorization())
                {
                    List<DataRight> datas = _operGrant.GetDataRights(currentOperId.Trim());
                    if (datas != null && datas.Count > 0)
                    {
                        // Only the first data-right entry is consulted, and only if it is a
                        // department right. Each allowed prefix keeps classes whose code starts
                        // with it, so prefix "01" keeps "01" and "0103".
                        if (datas[0].dataRightType == DataRightType.departRight)
                        {
                            string[] rightStr = datas[0].typeList.ToArray();
                            list = list.Where(e => rightStr.Any(x => e.item_clsno.StartsWith(x)));
                        }
                    }
                    else {
                        // An operator with no data-right entries gets null rather than an empty
                        // list.
                        return null;
                    }               
                }
            }
            // The two-character length test keeps only top-level classes from whatever the earlier
            // filters left.
            var list1 = list.OrderBy(c => c.item_clsno).Where(c => c.item_clsno.Trim().Length == 2).Select(c => new ItemClassDTO()
            {
                id = c.item_clsno,
                name = c.item_clsname,
                pid = c.cls_parent
            });
            return list1.ToList();
        }

        #endregion

        #region 供应商和客户
        /// <summary>
        /// clsNo and query are not read, so every supplier and customer row is returned, ordered by
        /// flag descending.
        /// </summary>
        public List<SupplyCustomerDTO> QuerySuppliesCustomers(string clsNo, string query, int? pageIndex, int? pageSize, out int total)
        {

            var query2 = from s in Repository.t_bd_supcust_info
                         orderby s.supcust_flag descending
                         select new SupplyCustomerDTO
                         {
                             id = s.supcust_no,
                             name = s.sup_name,
                             flag = s.supcust_flag == "S" ? "供应商" : "客户",
                         };
            // total stays 0 when paging is off.
            total = 0;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = query2.Count();
                // pageIndex is one-based: page 3 with size 20 skips 40 rows and takes 20.
                query2 = query2.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return query2.ToList();
        }

        #endregion

        #region 门店
        public List<Entity.Yk.CheckNoDTO> QueryCheckNos(string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Only stock-check sheets whose approve_flag is "0" are candidates.
            var query2 = Repository.t_im_check_init.Where(e=>e.approve_flag=="0");
            if (branchNo != "" && !string.IsNullOrEmpty(branchNo.Trim()))
            {
                query2 = query2.Where(s => s.branch_no.StartsWith(branchNo.Trim()));
            }
            if (query != "" && !string.IsNullOrWhiteSpace(query))
            {
                query2 = query2.Where(s => s.sheet_no.Contains(query.Trim()));
            }

            // The second from clause acts as an inner join. Sheets whose branch has no trade type
            // "5" or "6" drop out.
            var query3 = from c in query2                         
                         from b in this.Repository.t_bd_branch_info.Where(s=>(s.trade_type=="5" || s.trade_type=="6") && c.branch_no==s.branch_no)                       
                         select new Entity.Yk.CheckNoDTO
                         {
                             branch_no=c.branch_no,
                             branch_name=b.branch_name,
                             sheet_no=c.sheet_no,
                             oper_range=c.oper_range,
                             check_cls=c.check_cls
                         };
            total = 0;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = query3.Count();
                // Ordering by sheet number happens only on the paged path, so unpaged results come
                // back in no defined order.
                query3 = query3.OrderBy(e => e.sheet_no).Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return query3.ToList();
        }
        #endregion
    }
}
