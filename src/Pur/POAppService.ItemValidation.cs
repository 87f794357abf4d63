/*
 * Decides which items purchasing may use by applying the same rules in several forms: status must
 * be "1", item_stock or combine_sta must be "1", and sale_flag must not be "2" or "3".
 * GetValidQueryableItems filters a query, and GetInValidQueryableItems lists the items that fail,
 * grouped by reason. ValidateItems checks the candidates found for one item number, and
 * CheckItemIsValid checks a single distinct item. ValidateItems and GetValidItems apply looser or
 * stricter variants of the rule, so results can differ between methods for the same item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL.Master;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购服务
    /// </summary>
    public partial class POAppService
    {







        /// <summary>
        /// The three Where calls are combined with AND and the result stays IQueryable. For
        /// example, an item with status "1", item_stock "0", combine_sta "1" and sale_flag "1"
        /// passes.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.status == "1");
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3");
            return items;
        }

        /// <summary>
        /// The result is always true, so callers must read msg to learn whether any item failed; an
        /// empty msg means none did.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This condition is the negation of the filter above; && binds tighter than ||, so the
            // middle line means item_stock and combine_sta are both not "1".
            List<InnerItemInfo> invalids = items.Where(e => e.status != "1" ||
                            e.item_stock != "1" && e.combine_sta != "1" ||
                            e.sale_flag == "2" ||
                            e.sale_flag == "3"
                    ).ToList();

            if (invalids.Count > 0)
            {
                string invalidNotPur = string.Empty;
                string invalidStockCombine = string.Empty;
                string invalidStop = string.Empty;
                string invalidEli = string.Empty;
                msg = string.Empty;
                // The else-if chain lists each item under its first failing reason only, checked
                // in this order: status, stock/bundle, stopped ("3"), eliminated ("2"). An item
                // with status "0" and sale_flag "3" appears only in the not-allowed group.
                foreach (InnerItemInfo info in invalids)
                {
                    if (info.status != "1")
                    {
                        // The group heading is added once, before that group's first item number.
                        if (string.IsNullOrWhiteSpace(invalidNotPur))
                        {
                            invalidNotPur = "<br>不允许采购：";
                        }
                        invalidNotPur += string.Format("{0},", info.item_no);
                    }
                    else if (info.item_stock != "1" && info.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(invalidStockCombine))
                        {
                            invalidStockCombine = "<br>不管理库存并且非捆绑商品：";
                        }
                        invalidStockCombine += string.Format("{0},", info.item_no);
                    }
                    else if (info.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(invalidStop))
                        {
                            invalidStop = "<br>已停购：";
                        }
                        invalidStop += string.Format("{0},", info.item_no);
                    }
                    else if (info.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(invalidEli))
                        {
                            invalidEli = "<br>已淘汰：";
                        }
                        invalidEli += string.Format("{0},", info.item_no);
                    }
                }
                // Groups are appended in a fixed order; the code drops each group's trailing
                // comma, so "<br>不允许采购：A1,B2," becomes "<br>不允许采购：A1,B2。".
                if (!string.IsNullOrWhiteSpace(invalidNotPur))
                {
                    invalidNotPur = invalidNotPur.Substring(0, invalidNotPur.Length - 1);
                    msg += invalidNotPur + "。";
                }
                if (!string.IsNullOrWhiteSpace(invalidStockCombine))
                {
                    invalidStockCombine = invalidStockCombine.Substring(0, invalidStockCombine.Length - 1);
                    msg += invalidStockCombine + "。";
                }
                if (!string.IsNullOrWhiteSpace(invalidStop))
                {
                    invalidStop = invalidStop.Substring(0, invalidStop.Length - 1);
                    msg += invalidStop + "。";
                }
                if (!string.IsNullOrWhiteSpace(invalidEli))
                {
                    invalidEli = invalidEli.Substring(0, invalidEli.Length - 1);
                    msg += invalidEli + "。";
                }
            }
            else
            {
                msg = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// 验证商品是否允许发生供应链
        /// 1、允许采购状态为：非允许采购的不允许
        /// 2、管理库存并且捆绑状态为：两者非都的不允许
        /// 3、在售状态为：淘汰、停购的不允许
        /// </summary>
        /// <param name="items">待验证的商品</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>
        /// 0，不存在、不允许采购或没有符合条件的商品
        /// 其他，符合条件的商品数量
        /// </returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out list is assigned first so it is empty on every early return.
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty and reported as a missing item.
            items = items ?? new List<InnerItemInfo>();
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (items.Count == 1)
            {
                InnerItemInfo e = items.First();
                if (e.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else if (e.item_stock != "1" && e.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (e.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (e.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }


            // This filter also accepts combine_sta "P". If two candidates both have sale_flag "2",
            // the list is empty and the generic message is returned with 0.
            validItems = items.Where(e => e.sale_flag != "2"
                                        && e.sale_flag != "3"
                                        && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P"))
                            .ToList();
            if (validItems.Count == 0)
            {
                msg = string.Format("没有符合条件的商品！");
                return 0;
            }
            else
            {
                return validItems.Count;
            }
        }

        /// <summary>
        /// Returns no message and does not check status. Because item_stock must be "1", items that
        /// are bundled but do not manage stock are excluded, even though the last condition would
        /// allow them.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => e.sale_flag != "2"
                                        && e.sale_flag != "3"
                                        && e.item_stock == "1"
                                        && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// Uses the same order of checks as the single-candidate branch of ValidateItems. msg is
        /// written only on failure, so a true result leaves any earlier msg in place.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
    }
}
