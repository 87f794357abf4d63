/*
 * Supplies item-validity rules for the sales-order service. A base filter hides items whose
 * sale_flag is "1" or "2", and optionally items with zero stock. A check builds an HTML-formatted
 * message naming any such flagged items. A lookup reports whether a supcust record has pay_flag
 * "0". The filter and the message rely on the same two flag values, so they must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
	/// <summary>
	/// 销售单(UO)服务类
	/// </summary>
	public partial class UOAppService
	{
		/// <summary>
		/// Returns predicates for the caller to combine. The first predicate is always present and
		/// excludes flags "1" and "2".
		/// </summary>
		private System.Collections.Generic.List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
		{
			var baseWhereExpr = new List<Expression<Func<InnerItemInfo, bool>>>()
			{
				//不包括已停售,已淘汰
				t=>t.sale_flag != "1" && t.sale_flag != "2"
			};

			// The stock predicate is added only when the key exists, its value is non-blank and it
			// converts to true, so a missing key never reaches the indexer.
			if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
			{
				//过滤无库存的
				baseWhereExpr.Add(t => t.stock_qty != 0);
			}

			return baseWhereExpr;
		}

		/// <summary>
		/// Always returns true. The result is carried in msg, which stays empty when no item has
		/// flag "1" or "2".
		/// </summary>
		protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
		{
			msg = string.Empty;
			// ToList runs the query once so the loop below works in memory.
			var invalidItems = items
												.Where(e => e.sale_flag == "1" || e.sale_flag == "2")
												.ToList();

			if (invalidItems.Count > 0)
			{
				string msg1 = string.Empty, msg2 = string.Empty;
				foreach (var item in invalidItems)
				{
					if (item.sale_flag == "1")
					{
						if (string.IsNullOrWhiteSpace(msg1))
						{
							msg1 = "<br>已停售：";
						}
						// Each item number gets a trailing comma, e.g. "<br>已停售：A1,B2,". The
						// trimming step below turns this into "<br>已停售：A1,B2".
						msg1 += string.Format("{0},", item.item_no);
					}
					else if (item.sale_flag == "2")
					{
						if (string.IsNullOrWhiteSpace(msg2))
						{
							msg2 = "<br>已淘汰：";
						}
						msg2 += string.Format("{0},", item.item_no);
					}
				}

				if (!string.IsNullOrWhiteSpace(msg1))
				{
					msg1 = msg1.Substring(0, msg1.Length - 1);
					// Flag "1" items are listed before flag "2" items, and each group ends with
					// "。".
					msg += msg1 + "。";
				}

				if (!string.IsNullOrWhiteSpace(msg2))
				{
					msg2 = msg2.Substring(0, msg2.Length - 1);
					msg += msg2 + "。";
				}
			}

			return true;
		}

        /// <summary>
        /// 冻结款项
        /// </summary>
        /// <param name="supcustId"></param>
        /// <param name="isSupply"></param>
        /// <returns></returns>
        public bool isNotFrozenMoney(string supcustId, bool isSupply)
        {
            // isSupply selects records with supcust_flag "S", otherwise "C". Ids are compared with
            // both sides trimmed.
            if (isSupply)
            {
                var supply_mode = this.Repository.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "S" && t.supcust_no.Trim() == supcustId.Trim());
                // Only the first match is checked. With no match the result is false, the same as
                // a pay_flag other than "0".
                if (supply_mode != null)
                {
                    return supply_mode.pay_flag == "0";
                }
                else
                {
                    return false;
                }
            }
            else
            {
                var sale_mode = this.Repository.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "C" && t.supcust_no.Trim() == supcustId.Trim());
                if (sale_mode != null)
                {
                    return sale_mode.pay_flag == "0";
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
