/*
 * Supplies the combine/split sheet service with its stock, price, footer and item-filter helpers.
 * Barcode entry fills a row's stock quantity for the branch given in the query parameters. Price
 * completion looks up base prices through _priceSrv by stock number and sets each row's amount to
 * quantity times price. The footer builder folds the detail rows into one totals row, and the
 * where-expression builders all delegate to a base builder that returns an empty list.
 * QuerySheetNoList filters item master rows by text and combine status, pages them, and left-joins
 * branch barcode stock to build detail DTOs.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单AppService
    /// </summary>
    public partial class CSAppService
    {

        /// <summary>
        /// 重写方法
        /// 通过条码输入时，编辑表格的对应行的库存信息
        /// </summary>
        /// <param name="obj">参照信息</param>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="queryParams">查询条件</param>
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, dynamic> queryParams)
        {
            // The branch comes only from queryParams["branchNo"], not from loginBranchNo; when the
            // key is absent an empty string is passed on to the stock lookup.
            string queryBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Overwrites stock_qty on the passed DTO in place; nothing is returned.
            obj.stock_qty = getBranchStockQty(obj.item_no, queryBranchNo);
        }

        /// <summary>
        /// 促销方案里拆分进价、折扣、售价、零售价
        /// </summary>
        /// <param name="toBranchNo">收货机构</param>
        /// <param name="fromBranchNo">发货机构</param>
        /// <param name="queryParams">查询条件</param>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo,
            Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            // Returns null for every input, so callers must handle a null list.
            return null;
        }

        #region 点击汇总区域
        /// <summary>
        /// 点击汇总区域合计行
        /// </summary>
        /// <param name="details">查询条件</param>
        public override List<CSDetailDTO> GetFooterDTO(List<CSDetailDTO> details)
        {
            List<CSDetailDTO> footer = new List<CSDetailDTO>();
            // Null and empty input both skip the summing and fall through to the blank totals row
            // below.
            if (details != null && details.Count > 0)
            {
                decimal summoney = 0;
                decimal sumnumber = 0;
                foreach (var item in details)
                {
                    // Null amounts and quantities count as 0; e.g. rows with sub_amt 10 and null
                    // and real_qty 2 and 3 give a totals row of 10 and 5.
                    summoney += item.sub_amt.GetValueOrDefault(0);
                    sumnumber += item.real_qty.GetValueOrDefault(0);
                }
                //汇总表格的一行数据
                CSDetailDTO AddDto = new CSDetailDTO();
                AddDto.item_no = "合计";
                AddDto.sub_amt = summoney;
                AddDto.real_qty = sumnumber;
                footer.Add(AddDto);
            }
            // Guarantees the result always holds exactly one row labelled "合计", with amount and
            // quantity left unset when there were no details.
            if (footer.Count == 0)
            {
                CSDetailDTO AddDto = new CSDetailDTO();
                AddDto.item_no = "合计";
                footer.Add(AddDto);
            }
            return footer;
        }
        #endregion

        #region 组合拆分-组合明细录入参照

        /// <summary>
        /// 组合拆分-组合明细录入参照-按键->删除输入的查询条件->所需数据重新加载
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>动态表达式集合</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 组合拆分-组合明细录入参照-快速搜索/按键移动-数据补充
        /// </summary>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Asks for a single item's base price; when nothing comes back, item.price keeps its
            // previous value.
            var priceLst = _priceSrv.GetItemPriceBase(new List<string>() { item.item_no }, stockNo, "0");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
        }

        /// <summary>
        /// 组合拆分-组合明细录入参照-快速搜索
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>动态表达式集合</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 组合拆分-组合明细录入参照-通过描述、规格等-筛选数据
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>筛选后的物品资料数据</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        //条码输入 - 扫描 - 计算额外信息
        public void CompletePriceInfo(List<CSDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Gathers every row's item_no so prices are fetched in one call rather than once per
            // row.
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            var priceLst = _priceSrv.GetItemPriceBase(itemNos, stockNo, "0");
            items.ForEach(p =>
            {
                // First throws InvalidOperationException if the price list has no entry for a
                // row's item_no, so each item must have a base price at stockNo.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                // A null quantity or price counts as 0; e.g. qty 3 and price 2.5 give sub_amt 7.5.
                p.sub_amt = (p.qty.GetValueOrDefault() * p.price.GetValueOrDefault());
            });
        }

        /// <summary>
        /// 组合拆分-数据导入-过滤明显的错误数据 
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>筛选后的物品资料数据</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 构建基本Where条件情况
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            // No condition is ever added, so every caller gets an empty list and applies no extra
            // filter.
            var lstExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return lstExpr;
        }
        #endregion


        /// <summary>
        /// 组合拆分-明细参照(通过物品名称、拆分规格等动态查询)-条件过滤
        /// </summary>
        /// <param name="type">单据类型</param>
        /// <param name="tradeType">业务类型</param>   
        /// <param name="query">前台查询条件集合</param>
        /// <param name="pageIndex">分页索引</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="total">总数量</param>
        public List<CSDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            #region 业务逻辑
            List<CSDetailDTO> list = new List<CSDetailDTO>();

            var funcWheres = new List<Expression<Func<t_bd_item_info, bool>>>();

            // query must not be null, because Trim is called on it before any check.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Matches the trimmed text as a substring of item_no, item_subno or item_name.
                funcWheres.Add(m => m.item_no.Contains(query.Trim()) || m.item_subno.Contains(query.Trim()) || m.item_name.Contains(query.Trim()));
            }



            // "+" keeps items whose combine_sta is "3" and "-" keeps those whose combine_sta is
            // "2"; any other type adds no status filter.
            if ("+".Equals(type))
            {
                funcWheres.Add(m => m.combine_sta == "3");
            }
            else if ("-".Equals(type))
            {
                funcWheres.Add(m => m.combine_sta == "2");
            }


            //按item_no排序分页获取t_bd_item_info
            IQueryable<t_bd_item_info> lst = Repository.Query(funcWheres, m => m.item_no, false, pageIndex, pageSize, out total);

            //获取当前机构的t_im_barcode_stock
            var allLst = lst.GroupJoin(Repository.t_im_barcode_stock,
                i => new { i.item_no, branch_no = branchNo },
                barcode => new { barcode.item_no, barcode.branch_no },
                (i, leftB) => new { i, leftB })
                .SelectMany(t => t.leftB.DefaultIfEmpty(),
                    (x, c) => new CSDetailDTO
                    {
                        item_no = x.i.item_no,
                        item_name = x.i.item_name,
                        item_subno = x.i.item_subno,
                        item_size = x.i.item_size,
                        stock_type = x.i.stock_type,
                        valid_days = x.i.valid_days ?? 0,
                        item_sup_flag = x.i.item_sup_flag
                    })
                .ToList();


            //查询价格
            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(lst.Select(p => p.item_no).ToList(), branchNo, "0");
            allLst.ForEach(allLstItem =>
            {

            });

            // allLst comes from a left join of the paged item rows with t_im_barcode_stock on
            // item_no and the given branchNo. DefaultIfEmpty keeps items that have no stock row,
            // while an item with several matching stock rows appears once per row. valid_days
            // falls back to 0 when it is null.
            list.AddRange(allLst);
            // Whatever count Repository.Query wrote to total is replaced with 0 before the method
            // returns.
            total = 0;

            #endregion

            // 返回list
            return list;
        }
    }
}
