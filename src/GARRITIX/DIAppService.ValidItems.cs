/*
 * Splits order items into acceptable ones and rejected ones for the distribution-order service. An
 * item is rejected if its sale_flag is "2" or if its item_no is a component of a combination item
 * whose combine_sta is "4". Both methods rebuild that component list from the repository with the
 * same join before filtering. The valid method keeps items matching neither condition, and the
 * invalid method keeps items matching either one and lists them in a message. The two properties
 * read settings from _diSetSrv on each access.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配货单业务接口
    /// </summary>
    public partial class DIAppService
    {
        /// <summary>
        /// 是否需要正品库的货位支持门店
        /// </summary>
        public bool NeedGoodOpenBranch
        {
            get
            {
                // Each read calls the settings service again; the value is not cached here.
                return _diSetSrv.NeedGoodOpenBranch();
            }
        }

        /// <summary>
        /// 冷链功能
        /// </summary>
        public bool ColdChainFunc
        {
            get
            {
                return _diSetSrv.ColdChainFunc();
            }
        }

        /// <summary>
        /// <para>获取合格数据</para>
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> temporaryItems = items;
            // Drops items with sale_flag "2", which the invalid method reports as discontinued.
            temporaryItems = temporaryItems.Where(e => e.sale_flag != "2");

            // ToList runs the join at once, so the component item numbers sit in memory and are
            // used by the Contains filter below.
            var itemList = (from i in this.Repository.t_bd_item_info
                            join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                            select c.item_no).ToList();
            temporaryItems = temporaryItems.Where(e => !itemList.Contains(e.item_no));
            return temporaryItems;
        }

        /// <summary>
        /// <para>获取不合格的数据</para>
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items , ref string msg)
        {
            /** 非合法数据
             - 已淘汰商品
             - 自动转换的成分商品
             */

            IQueryable<InnerItemInfo> temporaryItems = items;
            var itemList = (from i in this.Repository.t_bd_item_info
                            join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                            select c.item_no).ToList();
            // These are the opposite conditions of the valid method. For example, an item with
            // sale_flag "1" that is a component of a combine_sta "4" item lands here.
            temporaryItems = temporaryItems.Where(e => e.sale_flag == "2" || itemList.Contains(e.item_no));

            //按照购单商品的数据，用于匹配比对
            var list = temporaryItems.ToList();
            if (list.Count <= 0)
            {
                // An empty msg signals that there are no rejected items.
                msg = string.Empty;
            }
            else
            {
                string stopItemResult = string.Empty;
                string similarItemResult = string.Empty;
                string comItemResult = string.Empty;
                string stopnsellItemResult = string.Empty;

                msg = string.Empty;
                foreach (var item in list)
                {
                    
                    // An item matching both conditions is listed only under the discontinued
                    // group, because sale_flag is checked first.
                    if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(stopnsellItemResult))
                        {
                            // The header is added only before the first item. Each item_no is then
                            // appended with a trailing comma, for example "<br>已淘汰：A1,B2,".
                            stopnsellItemResult = "<br>已淘汰：";
                        }

                        stopnsellItemResult += string.Format("{0},", item.item_no);
                    }
                    else {
                        if (string.IsNullOrWhiteSpace(similarItemResult))
                        {
                            similarItemResult = "<br>自动转换的成分商品：";
                        }

                        similarItemResult += string.Format("{0},", item.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(stopItemResult))
                {
                    stopItemResult = stopItemResult.Substring(0, stopItemResult.Length - 1);
                    msg += stopItemResult + "。";
                }

                if (!string.IsNullOrWhiteSpace(similarItemResult))
                {
                    similarItemResult = similarItemResult.Substring(0, similarItemResult.Length - 1);
                    msg += similarItemResult + "。";
                } 

                if (!string.IsNullOrWhiteSpace(comItemResult))
                {
                    comItemResult = comItemResult.Substring(0, comItemResult.Length - 1);
                    msg += comItemResult + "。";
                }

                if (!string.IsNullOrWhiteSpace(stopnsellItemResult))
                {
                    // This trims the last comma, so "<br>已淘汰：A1,B2," becomes "<br>已淘汰：A1,B2", and
                    // "。" is then appended. This group is placed after the component group in msg.
                    stopnsellItemResult = stopnsellItemResult.Substring(0, stopnsellItemResult.Length - 1);
                    msg += stopnsellItemResult + "。";
                }
            }

            // Returns true whether or not items were found, so callers tell the cases apart by
            // whether msg is empty.
            return true;
        }
    }
}
