/*
 * Builds item filters and checks for the SO service. CreateBaseWhereExpr returns predicates that
 * drop items whose sale_flag is "1" or "2" and can also drop items with zero stock.
 * GetInValidQueryableItems finds items with those two flags and builds a message that lists them.
 * isNotFrozenMoney checks pay_flag on a supplier or customer record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// SO单服务实现
    /// </summary>
    public partial class SOAppService
    {
        /// <summary>
        /// 生成基础项查询表达式
        /// </summary>
        /// <param name="dicQueryParams">查询参数集合</param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            // Each rule is added as its own predicate, and the caller applies the returned list.
            List<Expression<Func<InnerItemInfo, bool>>> lambdaWhereParams = new List<Expression<Func<InnerItemInfo, bool>>>();

            //过滤停售、淘汰物料
            lambdaWhereParams.Add(t => t.sale_flag != "1" && t.sale_flag != "2");

            // Stock is filtered only when the key exists, its value is not blank and it converts
            // to true. Because the test is != 0, items with negative stock are kept.
            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
                lambdaWhereParams.Add(t => t.stock_qty != 0);

            return lambdaWhereParams;
        }

        /// <summary>
        /// 查询不合法采购SO项
        /// </summary>
        /// <param name="items">指定采购单下发货方采购SO项</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Clearing msg first means an empty msg signals that no stopped or retired items were
            // found.
            msg = string.Empty;

            List<InnerItemInfo> wrongItems = items.Where(e => e.sale_flag == "1" || e.sale_flag == "2").ToList();
            if (wrongItems.Count > 0)
            {
               
                string tempMsg1 = string.Empty;
                string tempMsg2 = string.Empty;
                // Each group gets its header once, then each item_no with a trailing comma. For
                // example, stopped items A and B give "<br>已停售：A,B,".
                foreach (var item in wrongItems)
                {
                    if (item.sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(tempMsg1))
                            tempMsg1 = "<br>已停售：";
                        tempMsg1 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(tempMsg2))
                            tempMsg2 = "<br>已淘汰：";
                        tempMsg2 += string.Format("{0},", item.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(tempMsg1))
                {
                    // This trims the final comma and adds "。", so the message becomes
                    // "<br>已停售：A,B。". The stopped group always comes before the retired group.
                    tempMsg1 = tempMsg1.Substring(0, tempMsg1.Length - 1);
                    msg += tempMsg1 + "。"; 
                }
                if (!string.IsNullOrWhiteSpace(tempMsg2))
                {
                    tempMsg2 = tempMsg2.Substring(0, tempMsg2.Length - 1);
                    msg += tempMsg2 + "。"; 
                }
            }

            // The method returns true on every path, so bad items are reported only through msg.
            return true;
        }


        public bool isNotFrozenMoney(string supcustId,bool isSupply)
        {

            t_bd_supcust_info fund =null;
            // Flag "S" selects a supplier and "C" a customer, and both sides are trimmed before
            // comparing numbers. The result is true only when a record exists and its pay_flag is
            // "0".
            if (isSupply)
                fund = Repository.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "S" && t.supcust_no.Trim() == supcustId.Trim());
            else
                fund = Repository.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "C" && t.supcust_no.Trim() == supcustId.Trim());

            if (fund != null)
                return fund.pay_flag == "0";
            else
                return false;
        }
    }
}
