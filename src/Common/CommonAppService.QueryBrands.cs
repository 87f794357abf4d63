/*
 * Returns item brands as id/name DTOs, optionally filtered by a text match on brand code or name,
 * sorted by brand code and optionally paged. When the operator is not "1001", price data
 * authorization is enabled and the operator's first data right is an order right, only brands
 * whose code starts with one of the operator's granted data codes are kept. In every other case
 * the predicates go to the repository's generic paged query.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Web.Security;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询商品品牌
        /// </summary>
        /// <returns></returns>
        // ENG: Query commodity brands
        public List<ItemBrandDTO> QueryBrands(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_item_brand, bool>>> predicts = new List<Expression<Func<t_bd_item_brand, bool>>>();
            // A blank or whitespace-only query adds no predicate, so every brand is eligible.
            if (!string.IsNullOrEmpty(queryText.Trim()))
                predicts.Add(p => p.item_brand.Contains(queryText.Trim()) || p.item_brandname.Contains(queryText.Trim()));

            //限定品牌数据权限
            // ENG: Limited data authority
            bool isBrandOrderRight = false;
            string[] brandDataRight = null;
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                List<DataRight> dataRightList = _operGrant.GetDataRights(currentOperId.Trim());
                if (dataRightList != null && dataRightList.Count > 0)
                {
                    // Only the first data right in the list is examined; any other type falls back
                    // to the unrestricted query.
                    if (dataRightList[0].dataRightType == DataRightType.OrderRight)
                    {
                        brandDataRight = dataRightList[0].typeList.ToArray();
                        isBrandOrderRight = true;
                    }
                }
            }
            var result = default(IQueryable<t_bd_item_brand>);
            // ENG: OrderRight check
            if (isBrandOrderRight)
            {
                // Grant rows for this operator with data_grant and data_type both "1" supply the
                // code prefixes.
                var queryr = from e in Repository.t_sys_oper_data_grant.AsQueryable()
                             where e.data_grant == "1"
                             where e.data_type == "1"
                             where e.oper_id == currentOperId.Trim()
                             select e;
                var entities = from j in Repository.t_bd_item_brand.AsQueryable()
                               from r in queryr
                               select new { j, r };

                // Every brand is paired with every grant and kept when its code starts with the
                // trimmed data_no, e.g. brand "AB12" passes a grant "AB".
                var entities1 = entities.Where(e => e.j.item_brand.Substring(0, e.r.data_no.Trim().Length) == e.r.data_no.Trim()).Select(h => h.j);

                total = 0;

                if (predicts != null)
                {
                    predicts = predicts.Where(w => w != null).ToList();
                    foreach (var p in predicts)
                    {
                        entities1 = entities1.Where(p);
                    }
                }

                // The count is taken after filtering but before Skip/Take, so it is the full match
                // count, not the page size.
                if (pageIndex.HasValue && pageSize.HasValue)
                    total = entities1.Count();

                entities1 = entities1.OrderBy(e => e.item_brand);
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                if (pageIndex.HasValue && pageSize.HasValue)
                    entities1 = entities1.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

                result = entities1;
            }
            else
            {
                // The same predicates, brand-code ordering and paging values go to the shared
                // repository query, which also supplies total.
                result = Repository.Query<t_bd_item_brand, string>(predicts, e => e.item_brand, true, pageIndex, pageSize, out total);
            }

            var data = from c in result
                       select new ItemBrandDTO
                       {
                           id = c.item_brand,
                           name = c.item_brandname
                       };

            // The query, including the DTO projection, runs only here.
            return data.ToList();
        }

    }
}
