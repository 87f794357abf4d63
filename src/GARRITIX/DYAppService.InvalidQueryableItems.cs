/*
 * Checks a set of queried items for ones that may not be ordered and builds an HTML message
 * listing them. It loads the component item numbers of combination items whose combine_sta is "4",
 * then filters the input to items with sale_flag "2", components in that list, and items with
 * sale_flag "3" when the branch-buying setting is off. Matching items are grouped into labelled,
 * comma-separated sections. It returns true with that message when any item matches, else false
 * with an empty message.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Web;
using Gma.QrCodeNet.Encoding.Net35;
using System.Drawing.Imaging;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Component numbers are read into memory once and then used by Contains in both
            // filters below.
            var itemList = Repository
                .t_bd_item_info
                .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                .Where(i => i.i.combine_sta == "4")
                .Select(i => i.c.item_no)
                .ToList();
            var queryableItems = items;
            if (_dySetSrv.AllowBranchDeliveryHeaderSBuying())
            { //允许门店采购已停购的商品
                queryableItems = queryableItems.Where(e => e.sale_flag == "2" || itemList.Contains(e.item_no));
            }
            else
            {
                queryableItems = queryableItems.Where(e => e.sale_flag == "2" || e.sale_flag == "3" || itemList.Contains(e.item_no));
            }
            // ToList runs the filtered query so that the grouping below works on materialised
            // items.
            var list = queryableItems.ToList();
            if (list.Count > 0)
            {
                var m1 = string.Empty;
                var m2 = string.Empty;
                var m3 = string.Empty;
                var m4 = string.Empty;
                msg = string.Empty;
                // The flag checks run before the component case, so a component with sale_flag "2"
                // or "3" is listed only under its flag's section.
                list.ForEach(i =>
                {
                    if (i.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(m4))
                        {
                            // Each section gets its <br> heading only when its first item arrives,
                            // and every item number is followed by a comma.
                            m4 = "<br>已淘汰：";
                        }
                        m4 += string.Format("{0},", i.item_no);
                    }
                    else if (i.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(m3))
                        {
                            m3 = "<br>已停购：";
                        }
                        m3 += string.Format("{0},", i.item_no);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(m2))
                        {
                            m2 = "<br>自动转换的成分商品：";
                        }
                        m2 += string.Format("{0},", i.item_no);
                    }
                });
                if (!string.IsNullOrWhiteSpace(m1))
                {
                    m1 = m1.Substring(0, m1.Length - 1);
                    msg += m1 + "。";
                }
                // Sections are appended in a fixed order: components, then stopped, then
                // eliminated. Each has its trailing comma cut and "。" added; for example,
                // component C plus flag-2 items A and B give "<br>自动转换的成分商品：C。<br>已淘汰：A,B。".
                if (!string.IsNullOrWhiteSpace(m2))
                {
                    m2 = m2.Substring(0, m2.Length - 1);
                    msg += m2 + "。";
                }
                if (!string.IsNullOrWhiteSpace(m3))
                {
                    m3 = m3.Substring(0, m3.Length - 1);
                    msg += m3 + "。";
                }
                if (!string.IsNullOrWhiteSpace(m4))
                {
                    m4 = m4.Substring(0, m4.Length - 1);
                    msg += m4 + "。";
                }
                return true;
            }
            else
            {
                // msg is always reset, so a caller never keeps text from an earlier call when
                // nothing matched.
                msg = string.Empty;
                return false;
            }
        }
    }
}
