/*
 * Turns the report's filter conditions into SQL parameters for the per-store item analysis, and
 * exposes a stock lookup for a single item. GetParams trims each supplied condition and skips it
 * when it is empty or whitespace. Otherwise it adds a parameter shaped for the operator it feeds:
 * a trailing % for prefix LIKE matches, % on both sides for the item-name substring match, and no
 * wildcard for bundle status. Sorting defaults to item number, and GetItemStock passes the item
 * number straight to POItemService.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Utils;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Implement.Condition;
using EVMETOR.ESHOP5.Global;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品分析（按门店明细）查询服务
    /// </summary>
    public class RptSaleItemBranchStockAppService : BaseReportAppService<RptSaleAnalysisItemNoBranchDTO>
    {
        private EvmetorRepository rep = new EvmetorRepository();

        /// <summary>
        /// 获取过滤条件（条件过滤）
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>();

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the value a prefix pattern: 0001 becomes 0001% and matches
                // 0001, 000101 and any other number starting with 0001.
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+ "%"));                
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));                
            }
            //商品状态编码
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));                
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+ "%"));                
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting is read with a default of "0". When it is "1"
                // the brand code is passed exactly. Otherwise it becomes a prefix, so a shorter
                // code also matches every longer brand code that begins with it.
                string ss = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                //如果参数brand_one_level_6bit为1 则表示一级id为六位 只查下一级的时候也要查在下一级
                if (ss == "1")
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                else
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));                
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));                
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));                
            }
            //捆绑否
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // Passed without a wildcard, so the bundle status is matched against the value
                // exactly as entered.
                sqlParamList.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));                
            }

            //商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides for a substring match: milk becomes %milk% and
                // matches any name containing milk.
                sqlParamList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            // Runs after all the named filters and receives the same list, so it sees every
            // parameter already added.
            FilterExactQueryFields(conditions, sqlParamList);

            return sqlParamList;
        }

        /// <summary>
        /// Item number is the sort column used when the request supplies none of its own.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 获取所有门店库存的统计
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public List<BranchStock> GetItemStock(string itemNo)
        {            
            // A new POItemService is created on each call, and its list is returned as it comes
            // back.
            POItemService poIsrv = new POItemService();
            List<BranchStock> stockLst = poIsrv.GetItemStock(itemNo);
            return stockLst;
        }
    }
}
