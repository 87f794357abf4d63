/*
 * Read-only lookups over Repository. QueryMessTemplates returns only the message templates whose
 * titles appear in a fixed list. MQueryItems starts from the filtered item query that
 * GetItemsByBaseWhere builds. It can narrow that query to one supplier through the branch price
 * table, then projects the items to MItemDTO and caps how many rows come back.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        //获得消息模板
        public List<MessCommUsedDTO> QueryMessTemplates()
        {
            // Titles must match exactly; templates with any other title are left out.
            List<string> itemsLimit = new List<string> { "入会得礼品", "新店开业信息", "抽奖促销", "消费满多少参加抽奖", "新品牌推广活动", "店庆促销", "五一促销", "端午节祝福", "中秋节祝福", "生日祝福", "新会员礼品" };
          
            List<MessCommUsedDTO> list = new List<MessCommUsedDTO>();
            // The query is deferred and only runs when ToList is called below.
            var temp = Repository.t_ms_comm_used.Where(e => itemsLimit.Contains(e.mess_title)).Select(e => new MessCommUsedDTO
            {
                id = e.id,
                mess_title = e.mess_title,
                mess_content = e.mess_content,
                mess_type = e.mess_type
            });

            list = temp.ToList();
            return list;
        }

        /// <summary>
        /// 获取物料信息
        /// </summary>
        /// <param name="dicQueryParams">查询的条件参数</param>
        /// <param name="currentOperId">操作员</param>
        /// <param name="currentBranchNo">操作的分部</param>
        /// <returns></returns>
        public virtual List<MItemDTO> MQueryItems(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            List<MItemDTO> data = new List<MItemDTO>();
            IQueryable<t_bd_item_info> query = null;

            // Default row limit is 20; a "topNum" entry replaces it, so "50" gives 50, and
            // Convert.ToInt32 throws on text that is not a number.
            int num = 20;
            if (dicQueryParams.ContainsKey("topNum"))
            {
                num = System.Convert.ToInt32(dicQueryParams["topNum"]);
            }

            string supNo = "";
            if (dicQueryParams.ContainsKey("supNo"))
            {
                supNo = dicQueryParams["supNo"];
            }


            string branchNo = "";
            if (dicQueryParams.ContainsKey("branchNo"))
            {
                branchNo = dicQueryParams["branchNo"];

            }
            else
            {
                // This fallback branch is only used by the supplier join below;
                // GetItemsByBaseWhere always receives currentBranchNo.
                branchNo = currentBranchNo;
            }


            query = GetItemsByBaseWhere(dicQueryParams, currentOperId, currentBranchNo);

            //供应商信息过滤
            if (!string.IsNullOrEmpty(supNo.Trim()))
            {
                // Only the first four characters of branchNo are matched, so "00010203" matches
                // price rows for "0001". An item appears once for each matching price row with
                // this supplier.
                query = query.Join(Repository.t_pc_branch_price.Where(x => x.branch_no == branchNo.Substring(0, 4)),
                    q => q.item_no, t => t.item_no, (q, t) => new { q, t })
                    .Where(h => h.t.supcust_no == supNo.Trim()).Select(h => h.q);
            }


            //id，物料号，物料名称，物料简称，颜色，规格，备注，供应商，售价，面料说明，进价，包装率，采购规格，库存管理类型, 税率, vip进价, 计量方式，保质期
            var items = query.Select(i => new MItemDTO
            {
                item_no = i.item_no,
                item_subname = i.item_subname,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                sale_price = i.sale_price,
                product_area = i.product_area,
                price = i.price,
                package_ratio = i.package_ratio,
                purchase_spec = i.purchase_spec,
                stock_type = i.stock_type,
                purchase_tax = i.purchase_tax,
                vip_price = i.vip_price,
                measure_flag = i.measure_flag,
                valid_days = i.valid_days
            }).Take(num);

            // The database query runs here, with Take(num) applied before the rows are loaded.
            var temp = items.ToList();
            if (temp != null && temp.Count > 0)
            {
                data.AddRange(temp);
            }

            // Returns an empty list when nothing matches.
            return data;
        }



    }
}
