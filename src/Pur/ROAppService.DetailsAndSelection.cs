/*
 * Serves the store requisition screen (门店叫货). GetDetails validates the paging input, loads one
 * page of a sheet's detail rows with GetInnerDetails, converts them for a branch with
 * GetDetailDTO, and reorders them by the requested column. GetSheetDay reads the in_sheet_day
 * system setting. LoadSelectItems picks a SQL builder by category, brand or supplier and turns the
 * item number into an exact value or a LIKE pattern. It then takes a cached item list for the same
 * key or queries the database, and finally sorts, filters and converts the items and reports their
 * count.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 门店叫货
    /// </summary>
    /// <date>2014-02-20</date>
    public partial class ROAppService
    {
        #region 获取明细单列表

        /// <summary>
        /// 获取明细单列表
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否正序</param>
        /// <param name="total">总条数</param>
        /// <returns>明细单列表(key:商品编号+变价生效日期)</returns>
        /// <remarks>2014-02-25</remarks>
        public List<RODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize,
            string sort, bool asc, out int total)
        {
            #region 参数验证
            // Only sheetNo is required; branchNo is passed on to GetDetailDTO without a check
            // here.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // A null pageIndex or pageSize passes; only supplied values are checked, so index 0 is
            // allowed but size 0 is rejected.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex",
                    string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize",
                    string.Format(Message.ArgOutOfRange, ">0"));
            #endregion
            var list = new List<RODetailDTO>();
            // total is set by GetInnerDetails, so it reflects that query rather than how many rows
            // survive the conversion below.
            var dtList = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var dtdtoList = GetDetailDTO(dtList, branchNo);
            // A null or empty conversion result leaves list empty, and the empty list still goes
            // through the ordering step.
            if (dtdtoList != null && dtdtoList.Any())
            {
                list.AddRange(dtdtoList);
            }
            //排序
            list = OrderByDetailDTOList(list)(sort)(asc);
            return list;
        }
        #endregion



        /// <summary>
        /// 获取可修改日期列表
        /// </summary>
        /// <remarks>2013-11-8 创建</remarks>
        public string GetSheetDay()
        {
            // The setting is returned as the raw string from the system settings service, with no
            // parsing here.
            var temp = this.sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            return temp;
        }

        /// <summary>
        /// 页面加载选中商品
        /// </summary>
        /// <param name="type">类型cls,brand,supply</param>
        /// <param name="id">编号</param>
        /// <param name="stockNo">库位</param>
        public override List<ROItemDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var list = new List<ROItemDTO>();
            total = 0;
            string sqlCmd = string.Empty;//按提供的参数规则生成的SQL语句
            // All three builders take the same arguments; only the grouping that id refers to
            // differs.
            switch (type)//根据大类获取商品信息
            {
                case "cls"://按分类查询
                    sqlCmd = this.GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand"://按品牌查询
                    sqlCmd = this.GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply"://按供应商查询
                    sqlCmd = this.GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // A missing itemNo becomes an empty string, and a missing isItemExactMatch counts as
            // false.
            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            //单条码查询
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //单一商品无需在加通配符进行LIKE了，直接作全字匹配
            }
            else
            {
                // For example, 8851324 (7 chars) becomes %8851324%, while 8851324640 (10 chars)
                // becomes 8851324640%. An empty value becomes %%, which matches any item number.
                if (!isItemExactMatch)//非精确匹配
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";//新商品只需要后缀匹配方式
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";//毛巾8851324640114-白色,就是描述带条码情况.也需要前后缀匹配
                    }
                }
            }
            List<ROItemDTO> itemlist = null;
            // The key joins the adjusted itemNo (including any % wildcards), id and type; stockNo
            // and the other query parameters are not part of it.
            if (_cache.Get(itemNo + "_" + id + "_" + type + "_ItemListCache") != null)//存在缓存，则直接取
            {
                itemlist = _cache.Get(itemNo + "_" + id + "_" + type + "_ItemListCache") as List<ROItemDTO>;
            }
            // A cache hit is used only once, because the else branch removes the entry, so the
            // next call with the same key queries the database again.
            if (itemlist == null)
            {
                //排序
                string sort = "item_no";
                string order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    sort = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                    order = dicQueryParams["order"] != null ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                }

                // @branchno receives stockNo rather than currentBranchNo, and @itemno receives the
                // exact value or LIKE pattern built above.
                List<SqlParameter> itemParams = new List<SqlParameter>() { new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo) };
                itemlist = Repository.Database.SqlQuery<ROItemDTO>(sqlCmd, itemParams.ToArray()).ToList();
            }
            else
            {
                //清理缓存
                _cache.Remove(itemNo + "_" + id + "_" + type + "_ItemListCache");
            }

            // Sorting, dropping combine_sta 8 items and DTO conversion apply to both cached and
            // freshly queried lists.
            itemlist = SortList(itemlist, dicQueryParams);
            //去除品种定制商品
            itemlist = itemlist.FindAll(x => x.combine_sta != "8");
            //Dto赋值
            itemlist = Convert2ItemDTO_New(itemlist);
            // total is the count of the whole filtered list, not of a page.
            if (itemlist != null && itemlist.Count > 0)
            {
                total = itemlist.Count;
                list.AddRange(itemlist);
            }
            return list;

        }
    }
}
