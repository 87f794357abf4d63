/*
 * Builds the order detail lines for one combined item: each component row recorded for that
 * combined item is joined to its item master data, then optionally narrowed by the operator's
 * brand and class data rights. The query stays deferred until all rights filters are appended, so
 * they run together in the database. The materialized list is then passed to CompletePriceInfo
 * with the branch and operator, and each line's amount is computed from its quantity and price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 拆并货单服务类
    /// </summary>
    public partial class CSAppService
    {
		 /// <summary>
        /// 从合单规则组合商品中取出订货单详情列表
        /// </summary>
        /// <param name="itemNo">组合商品编号</param>
        /// <param name="branchNo">当前门店编号</param>
        /// <returns>订货单详情列表</returns>
        public List<CSDetailDTO> ImportVoucherOrderDetails(string itemNo, string branchNo, string curOperId, string curBranchNo, int? pageIndex, int? pageSize, out int total)
        {
			// itemNo is required; when given, pageIndex must be zero or more and pageSize more
			// than zero.
			if (string.IsNullOrEmpty(itemNo)) throw new ArgumentNullException("itemNo");
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // The group join followed by SelectMany with DefaultIfEmpty forms a left join, so a
            // component row with no matching item info is still returned, with empty item fields
            // and valid_days 0; qty and real_qty both start as the component quantity.
            var query = (from p in Repository.t_bd_item_combsplit
                         where p.comb_item_no == itemNo
                         join com in Repository.t_bd_item_info on p.item_no equals com.item_no into left
                         select new
                         {
                             com = p,
                             left = left
                         }).SelectMany(i => i.left
                             .DefaultIfEmpty(), (i, j) => new CSDetailDTO
                             { 
                                 item_no = i.com.item_no,
                                 item_subno = j.item_subno,
                                 unit_no = j.unit_no,
                                 real_qty = i.com.item_qty,
                                 qty = i.com.item_qty,
                                 item_name = j.item_name,
                                 stock_type = j.stock_type,
                                 valid_days = j.valid_days ?? 0,
                                 item_brand = j.item_brand,
                                 item_clsno = j.item_clsno,
                                 item_sup_flag = j.item_sup_flag,
                             });

            // Rights filtering happens only when price data authorization is switched on;
            // otherwise every component row is returned.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                List<EVMETOR.ESHOP5.Domain.Admin.Contract.DataRight> drs = _grantSrv.GetDataRights(curOperId);
                // An operator with no data rights gets no rows, because the else branch adds an
                // always-false filter.
                if (drs.Count > 0)
                {
                    // Holding any OptByClassBrand right skips all filtering; otherwise each brand
                    // or class right adds its own Where, so several rights combine with AND.
                    if (!drs.Any(e => e.dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.OptByClassBrand))
                    {
                        foreach (var r in drs)
                        {
                            if (r.dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.OptByBrand)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    // With the setting at "1", brands must match a listed code
                                    // exactly; any other value, including the default "0", matches
                                    // by prefix.
                                    string isOneLevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (isOneLevel == "1")
                                    {
                                        query = query.Where(i => r.typeList.Contains(i.item_brand));
                                    }
                                    else
                                    {
                                        // Prefix match on the first one or two characters, e.g.
                                        // brand "AB12" passes when the list holds "A" or "AB".
                                        query = query.Where(i => r.typeList.Contains(i.item_brand.Substring(0, 1)) || r.typeList.Contains(i.item_brand.Substring(0, 2)));
                                    }
                                }
                            }
                            if (r.dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.OptByClass)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    // Class codes use the same prefix rule, e.g. "0103" passes for
                                    // "0" or "01".
                                    query = query.Where(i => r.typeList.Contains(i.item_clsno.Substring(0, 1)) || r.typeList.Contains(i.item_clsno.Substring(0, 2)));
                                }
                            }
                        }
                    }
                }
                else
                {
                    query = query.Where(i => false);
                }
            }
            // The database query runs here, with every filter added above.
            List<CSDetailDTO> details = query.ToList();
            /*处理零售价*/
            //中间存放入库详情的集合
            var resultlist = new List<CSDetailDTO>();
            CompletePriceInfo(details, branchNo, new Dictionary<string, object>(), curOperId, curBranchNo);
            details.ForEach(p =>
            {
                // A missing quantity or price counts as zero, e.g. real_qty 3 and price 2.5 give
                // 7.5, while a null price gives 0.
                p.sub_amt = (p.real_qty ?? 0) * (p.price ?? 0);
            });
            if (details != null && details.Count > 0)
            {
                resultlist.AddRange(details);
            }

            total = 0;
            return  resultlist;
        }
    }
}
