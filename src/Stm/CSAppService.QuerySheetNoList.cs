/*
 * Returns one page of catalogue items matching a search text and a combination status, shaped as
 * CSDetailDTO rows and priced for a branch. Filters are collected first and applied to the item
 * table in one paged query ordered by item_no. That page is left-joined to branch stock, then
 * narrowed by the operator's brand and category data rights when price data authorization is on.
 * Each remaining row then gets its amount from a price list fetched for the item numbers of the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService
    {
        /// <summary>
        /// type 父组合类型
        /// 查询父组合的明细
        /// </summary>
        public List<CSDetailDTO> QuerySheetNoList(string type,string tradeType,string branchNo,string query,string operId,int? pageIndex, int? pageSize, out int total)
        {
            var csdetail = new List<CSDetailDTO>();
            //过滤货品
            var whereLB = new List<System.Linq.Expressions.Expression<Func<Entity.t_bd_item_info, bool>>>();
            // The query text must not be null, since Trim is called before the empty check; blank
            // text adds no filter, so every item matches.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereLB.Add(m => m.item_no.Contains(query.Trim()) || m.item_subno.Contains(query.Trim()) || m.item_name.Contains(query.Trim()));
            }
            // Any type other than "+" or "-" adds no combination filter.
            if ("+".Equals(type))
            {
                whereLB.Add(m => m.combine_sta == "3");
            }
            else if ("-".Equals(type))
            {
                whereLB.Add(m => m.combine_sta == "2");
            }

            // Paging and the total count apply here, before the rights filters below.
            var itemInfoQuery = Repository.Query(whereLB, m => m.item_no, false, pageIndex, pageSize, out total);
            // Left join on item_no and the given branch, so an item with no stock row in that
            // branch still yields a row.
            IQueryable<CSDetailDTO> query1 = itemInfoQuery.GroupJoin(Repository.t_im_branch_stock, i => new { i.item_no, branch_no = branchNo }, bs => new { bs.item_no, bs.branch_no }, (i,leftB)=>new { i,leftB}).SelectMany(i=>i.leftB.DefaultIfEmpty(),
                (i,c)=>new CSDetailDTO {
                    item_no = i.i.item_no,
                    item_name = i.i.item_name,
                    item_subno = i.i.item_subno,
                    item_size = i.i.item_size,
                    stock_type= i.i.stock_type,
                    valid_days = i.i.valid_days ?? 0,
                    item_brand = i.i.item_brand,
                    item_clsno = i.i.item_clsno
                });

            //开启价格数据权限
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                var dataRights = _grantSrv.GetDataRights(operId);
                //判断权限。。。。。
                if (dataRights.Count > 0)
                {
                    // A single NoAuthorization right skips all brand and category filters, so the
                    // operator sees every row.
                    if (!dataRights.Any(e => e.dataRightType == Domain.Admin.Contract.DataRightType.NoAuthorization))//NoAuthorization=2
                    {
                        //按类型组合查询
                        foreach (var r in dataRights)
                        {
                            //品牌
                            if (r.dataRightType == Domain.Admin.Contract.DataRightType.Brand)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    var brand_one_level_6bi = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (brand_one_level_6bi == "1")
                                    {
                                        //方法1：6位判断
                                        query1 = query1.Where(i => r.typeList.Contains(i.item_brand));
                                    }
                                    else
                                    {
                                        //方法2：1或2位判断
                                        query1 = query1.Where(i => r.typeList.Contains(i.item_brand.Substring(0, 1)) || r.typeList.Contains(i.item_brand.Substring(0, 2)));
                                    }
                                }

                            }

                            //商品分类
                            if (r.dataRightType == Domain.Admin.Contract.DataRightType.Category)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    // Same prefix test on the class number: "0102" passes with "0"
                                    // or "01" in the list, but not with "010".
                                    query1 = query1.Where(i => r.typeList.Contains(i.item_clsno.Substring(0, 1)) || r.typeList.Contains(i.item_clsno.Substring(0, 2)));
                                }
                            }
                        }

                    }
                }
                else
                {
                    //没有设置权限
                    query1 = query1.Where(e => false);
                }
            }
            var query2 = query1;
            List<Domain.Common.Contract.PriceDTO> priceLst;
            // Prices are requested for every item on the page, including rows that the rights
            // filters removed.
            priceLst = _priceSrv.GetItemPriceBase(itemInfoQuery.Select(p => p.item_no).ToList(),branchNo, "0");
            total = 0;
            var result = query2.ToList();
            result.ForEach(csd =>
            {
                // Only the first price with a matching item_no is used; a row with no price keeps
                // its default amount.
                var itemPrice = priceLst.FirstOrDefault(p => p.item_no == csd.item_no);
                if (itemPrice != null)
                {
                    csd.amount = itemPrice.price;
                }
            });
            csdetail.AddRange(result);
            return csdetail;
        }
    }
}
