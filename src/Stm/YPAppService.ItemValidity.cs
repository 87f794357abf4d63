/*
 * Filters item queries by sale and stock/bundle status for this partial service.
 * GetValidQueryableItems narrows a query to items whose sale_flag is not "2" and that either
 * manage stock, have combine_sta "1" or "P", or are component items of a combined item with
 * combine_sta "4". GetInValidQueryableItems runs its own filter, loads the matches, and builds an
 * HTML message grouping the matched item numbers by reason.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Web;

    using Application.Core;

    using EVMETOR.ESHOP5.Entity;

    /// <summary>
    /// 移出移入单
    /// </summary>
    public partial class YPAppService
    {

        /// <summary> 获取有效的商品</summary>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.sale_flag != "2");
            // --修复组合商品时问题
            var combItemNos = this.Repository.t_bd_item_combsplit.Join(
                   this.Repository.t_bd_item_info.Where(e => e.combine_sta == "4"),
                   t1 => t1.comb_item_no,
                   i => i.item_no,
                   (t1, i) => t1.item_no).ToList();
            // combItemNos is loaded into memory first, so Contains becomes an IN list in the
            // query; it holds the item_no of combsplit rows whose comb_item_no is a combine_sta
            // "4" item.
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1" || combItemNos.Contains(e.item_no) || e.combine_sta == "P");
            return items;
        }
        
        /// <summary> 获取无效的商品</summary>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // 根据仓库的品号和商品区分是可管理库存和可捆绑，3个条件满足，当前操作的仓库都是可管理库存，所以明细是不可管理库存或不可捆绑
            items = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            // Because && binds tighter than ||, any item with sale_flag "2" matches whatever its
            // stock and bundle flags are.
            var lstError = items.ToList();
            if (lstError.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string rs, rs1, rs2, rs3;
                rs = string.Empty;
                rs1 = string.Empty;
                rs2 = string.Empty;
                rs3 = string.Empty;
                msg = string.Empty;
                foreach (InnerItemInfo info in lstError)
                {
                    // With else-if, an item that lacks both flags and is also sale_flag "2" is
                    // listed only in the first group; a combine_sta "P" item without stock is
                    // listed only if its sale_flag is "2".
                    if (info.item_stock != "1" && info.combine_sta != "1" && info.combine_sta != "P")
                    {
                        if (string.IsNullOrWhiteSpace(rs1))
                        {
                            rs1 = "<br>不管理库存并且非捆绑商品：";
                        }

                        // Items A1 and B2 give "<br>不管理库存并且非捆绑商品：A1,B2,", and the trailing comma
                        // is cut before the line joins msg.
                        rs1 += string.Format("{0},", info.item_no);
                    }
                    else if (info.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(rs3))
                        {
                            rs3 = "<br>已淘汰：";
                        }

                        rs3 += string.Format("{0},", info.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(rs))
                {
                    rs = rs.Substring(0, rs.Length - 1);
                    msg += rs + "。";
                }

                if (!string.IsNullOrWhiteSpace(rs1))
                {
                    rs1 = rs1.Substring(0, rs1.Length - 1);
                    msg += rs1 + "。";
                }

                if (!string.IsNullOrWhiteSpace(rs2))
                {
                    rs2 = rs2.Substring(0, rs2.Length - 1);
                    msg += rs2 + "。";
                }

                if (!string.IsNullOrWhiteSpace(rs3))
                {
                    rs3 = rs3.Substring(0, rs3.Length - 1);
                    msg += rs3 + "。";
                }
            }

            // Returns true on every path, so callers tell the outcome from whether msg is empty.
            return true;
        }
    }
}
