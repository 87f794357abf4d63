/*
 * Lookup queries for cost ways, fee codes and dropdown item lists. The cost-way list methods each
 * build a list of filter expressions and pass it, with a sort key and optional paging, to
 * Repository.Query, which also reports the total through its out parameter. They then re-sort the
 * returned rows by code and project them into DTOs. LoadSelectItems instead picks a prebuilt item
 * query by a type string, then either pages it or caps it using a system setting.
 */
using ItemDTO = EVMETOR.ESHOP5.Application.Lantelin.ItemDTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Common {
    /// <summary>
    /// 公用参数应用服务
    /// </summary>
    public partial class CommonAppService  {


        /// <summary>
        /// 查询客退货方式
        /// </summary>
        /// <param name="query">关键字</param>
        /// <returns></returns>
        public List<CustomerCostDTO> QueryCustomerCostWay(string query, int? pageIndex, int? pageSize, out int total) {
            // Rows whose pay_way is "YS" or "YF" are excluded, and only rows with pay_flag "4" are
            // kept.
            var where = new List<Expression<Func<t_bd_payment_info, bool>>>();
            where.Add(e => e.pay_way != "YS");
            where.Add(e => e.pay_way != "YF");
            where.Add(e => e.pay_flag == "4");
            // query must not be null because Trim is called on it; an empty or whitespace-only
            // keyword adds no keyword filter.
            if (!string.IsNullOrEmpty(query.Trim())) {
                where.Add(e => (e.pay_way.Contains(query.Trim()) || e.pay_name.Contains(query.Trim())));
            }
            // Paging and the total are applied under the pay_name sort, so a page is chosen by
            // name.
            var queryResult = Repository.Query(where, e => e.pay_name, false, pageIndex, pageSize, out total);
            // Only the rows already returned are reordered by pay_way, so the display order
            // differs from the order used to cut the page.
            var result = queryResult.OrderBy(t => t.pay_way)
                        .Select(t => new CustomerCostDTO {
                            charge_no = t.pay_way,
                            charge_name = t.pay_name
                        });
            return result.ToList();
        }

        /// <summary>
        /// 根据费用代码查询
        /// </summary>
        /// <param name="code_id"></param>
        /// <param name="pDto"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int QueryBranchCostWayById(string code_id,out BranchCostDTO pDto, ref string msg) {
            pDto = null;
            // An empty code_id returns 0 with pDto null and msg left unchanged.
            if (string.IsNullOrEmpty(code_id.Trim())) return 0;
            // This is a prefix match: "10" matches both "101" and "102".
            var query = Repository.t_bd_base_code.Where(t => (t.type_no == "IN") && (t.code_id.StartsWith(code_id))).ToList();
            int count = 0;
            if (query.Any()) {
                count = query.Count();
                // pDto is filled only for exactly one match. With "101" and "102" and input "10",
                // the method returns 2 and leaves pDto null, so the caller can tell an ambiguous
                // prefix from a unique one.
                if (count == 1) {
                    var fst=query.FirstOrDefault();
                    pDto = new BranchCostDTO() {
                        fee_code=fst.code_id,
                        dfgdfg=fst.code_name,
                        remark=""
                    }; 
                }
            } else {
                // msg is set only when nothing matches.
                msg="该费用代码不存在！";
                count = 0;
            }
           
            return count;
        }

        /// <summary>
        /// 查询前台费用
        /// </summary>
        /// <param name="query">关键字</param>
        /// <returns></returns>
        public List<BranchCostDTO> QueryBranchCostWay(string query,int? pageIndex ,int? pageSize, out int total) {
            var where = new List<Expression<Func<t_bd_base_code, bool>>>();
            where.Add(e => e.type_no == "IN");
            // Same keyword rule as in QueryCustomerCostWay: a non-null query is required, and a
            // blank one adds no filter.
            if (!string.IsNullOrEmpty(query.Trim())) {
                where.Add(e => e.code_id.Contains(query.Trim()) || e.code_name.Contains(query.Trim()));
            }
            var queryResult = Repository.Query(where,e=>e.code_name,false,pageIndex,pageSize,out total);
            // The page is cut by code_name, then the returned rows are reordered by code_id.
            var result = queryResult.OrderBy(t => t.code_id)
                        .Select(t => new BranchCostDTO {
                            fee_code = t.code_id,
                            dfgdfg = t.code_name
                        });
            return result.ToList();
        }
        /// <summary>
        /// 加载下拉商品
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public virtual List<ItemDTO> LoadSelectItems(string type, string id, Dictionary<string, object> dicQueryParams, string currentOperId,
            string currentBranchNo, int? pageIndex, int? pageSize, out int total) {
            var result = new List<ItemDTO>();
            total = 0;
            IQueryable<t_bd_item_info> queryItem = null;
            // Only "cls", "brand" and "supply" assign a source query.
            switch (type) {
                case "cls":
                    queryItem = GetItemsByClsNo(id, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryItem = GetItemsByBrandNo(id, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryItem = GetItemsBySupplyNo(id, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // If either paging value is missing, the list is capped at the pop_pagesize_set system
            // value instead of being paged.
            if (!pageIndex.HasValue || !pageSize.HasValue) {
                var TopNumStr = _sysSet.GetSystemValByVarId("pop_pagesize_set", null, true);
                int TopNum = 200;
                // TryParse sets TopNum to 0 on failure, so reassigning 200 keeps the fallback.
                if (!int.TryParse(TopNumStr, out TopNum)) TopNum = 200;
                queryItem = queryItem.OrderBy(i => i.item_no).Take(TopNum);
            }

            var finalQuery = queryItem;
            if (pageIndex.HasValue && pageSize.HasValue) {
                // total is counted before Skip and Take, so it is the full number of matches and
                // not the page size.
                total = queryItem.Count();
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 items and takes 20.
                finalQuery = queryItem.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            var items = finalQuery.Select(i => new ItemDTO() {
                            item_no = i.item_no,
                            item_name = i.item_name,
                            item_subno = i.item_subno,
                            item_size = i.item_size,
                            item_rem = i.item_rem,
                            item_supcust = i.item_supcust,
                            sale_price = i.sale_price,
                            product_area = i.product_area,
                            unit_no = i.unit_no,
                        })
                        .ToList();

            if (pageIndex.HasValue && pageSize.HasValue) {
            } else {
                // In unpaged mode, total is the number of items returned, which is at most TopNum.
                total = items == null ? 0 : items.Count;
            }
            if (items != null && items.Count > 0) {
                result.AddRange(items);
            }
            return result;
        }
    }
}
