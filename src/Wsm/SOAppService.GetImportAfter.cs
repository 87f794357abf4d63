/*
 * After sales order detail rows are imported, fills in their derived price, amount and quantity
 * fields, and optionally attaches presale and pre-stock totals read for the branch. The branch,
 * supplier and discount come from the query parameters. The rows' item numbers become one quoted
 * IN list that both quantity queries share. Base prices are fetched only when the import did not
 * map valid_price. A final pass then computes amounts for every row. A second method builds the
 * extra WHERE conditions for scanned detail lookups.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<ImportColumnMap> columnMaps, List<SODetailDTO> ret)
        {
            // A null or empty row list leaves everything untouched.
            if (ret != null && ret.Count > 0)
            {
                // A missing branchNo becomes an empty string, which is still bound as the branch
                // parameter.
                string tmpBranchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";

                var supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";

                var itemNos = ret.Select(r => r.item_no).ToList();

                StringBuilder strItemNos = new StringBuilder();
                // Builds the IN list, for example items A and B'C give 'A', 'B''C'. Doubling
                // single quotes keeps a quote inside its literal, and a null item becomes ''.
                for (int i = 0; i < itemNos.Count; i++)
                {
                    var itemNo = (itemNos[i] ?? "").Replace("'", "''");
                    if (i == 0)
                    {
                        strItemNos.Append(string.Format("'{0}'", itemNo));
                    }
                    else
                    {
                        strItemNos.Append(string.Format(", '{0}' ", itemNo));
                    }
                }

                // Stays empty when the presale setting is off, so the per-row presale lookup below
                // is skipped.
                List<PresellHelp> ps = new List<PresellHelp>();
                //SO 表格增加预售数量
                if (_ssSetSrv.SODisplayPresale())
                {
                    List<SqlParameter> p = new List<SqlParameter>();
                    // Sums real plus send quantity per item over this branch's SO sheets whose
                    // order_status and approve_flag are null or '0'.
                    var sqlPresell = string.Format(@"select  item_no, presell_qty = sum(isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                        from t_wm_sheet_master as mt 
                        inner join t_wm_sheet_detail as dt on dt.sheet_no = mt.sheet_no 
                        where mt.trans_no = 'SO' and mt.branch_no = @p_branch_no and (mt.order_status is null or mt.order_status = '0') and (mt.approve_flag is null or mt.approve_flag = '0')
                            and dt.item_no in ({0})
                        group by item_no ", strItemNos);
                    p.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = tmpBranchNo });
                    ps = Repository.QueryReadUncommitted<PresellHelp>(sqlPresell, p.ToArray());
                }

                //SO修改 提示预售数量不足
                var stocks = new List<PreStockHelp>();
                // The setting is a string, and only "1" turns this query on.
                if (_ssSetSrv.PromptPreStockZero() == "1")
                {
                    List<SqlParameter> p = new List<SqlParameter>();
                    // Unlike the presale query, null statuses do not match here. SO detail real
                    // plus send quantity and DO real_qty from the im tables are combined with
                    // UNION ALL and summed per item.
                    var sql = string.Format(@"SELECT t4.item_no, preStock_Qty = sum(t4.preStock_Qty)
                        FROM (
                                SELECT dt.item_no, preStock_Qty = (isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                                FROM t_wm_sheet_master AS mt
                                INNER JOIN t_wm_sheet_detail AS dt ON mt.sheet_no = dt.sheet_no
                                WHERE (mt.trans_no = 'SO') AND (mt.branch_no = @p_branch_no) AND ( mt.order_status = '0') AND (mt.approve_flag = '0')
                                    and dt.item_no in ({0})
                                UNION ALL
                                SELECT dt.item_no, preStock_Qty = dt.real_qty
                                FROM t_im_sheet_master AS mt
                                INNER JOIN t_im_sheet_detail AS dt ON mt.sheet_no = dt.sheet_no
                                WHERE (mt.trans_no = 'DO') AND (mt.branch_no = @p_branch_no) AND (mt.order_status = '0') AND (mt.approve_flag = '0')
                                    and dt.item_no in ({0})
                            ) AS t4
                        GROUP BY t4.item_no", strItemNos);
                    p.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = tmpBranchNo });
                    stocks = Repository.QueryReadUncommitted<PreStockHelp>(sql, p.ToArray());
                }

                // A null columnMaps counts as neither column having been imported.
                var hasValidPriceCol = columnMaps != null && columnMaps.Exists(m => m.dest == "valid_price");
                var hasDiscountCol = columnMaps != null && columnMaps.Exists(m => m.dest == "num1");

                // When the file supplied valid_price, the imported prices are kept and no price
                // lookup runs.
                if (!hasValidPriceCol)
                {
                    #region 计算状态获取
                    // A missing discount or one outside (0, 1] falls back to 1, for example 1.2 or
                    // 0 both become 1.
                    decimal disc = dicQueryParams.ContainsKey("Discount") ? dicQueryParams["Discount"].TryDec() : 1;
                    if (disc <= 0 || disc > 1)
                    {
                        disc = 1;
                    }
                    var priceDTOList = GetBasePrice(tmpBranchNo, supplyNo, itemNos);
                    #endregion

                    foreach (var dto in ret)
                    {
                        Predicate<PriceDTO> cond = null;
                        // A price matches on both item and price type, and Find takes the first
                        // match.
                        cond = p => p.item_no == dto.item_no && p.price_typ == dto.price_typ;

                        // An imported discount column keeps each row's own num1 instead of the
                        // shared discount.
                        if (!hasDiscountCol)
                        {
                            dto.num1 = disc;
                        }

                        if (priceDTOList != null && priceDTOList.Count > 0)
                        {
                            var taxrate = priceDTOList.Find(cond);
                            if (taxrate != null)
                            {
                                var basePrice = taxrate.price;

                                // A null or zero num1 means the base price is used unchanged;
                                // otherwise base 10 with num1 0.9 gives valid_price 9.
                                if (dto.num1 != null && dto.num1 != 0)
                                {
                                    dto.valid_price = basePrice * dto.num1;
                                    dto.base_price = basePrice;
                                }
                                else
                                {
                                    dto.valid_price = basePrice;
                                    dto.base_price = basePrice;
                                }

                                // Multiplication binds before ??, so a null real_qty makes the
                                // product null and sub_amt 0. Otherwise 9 × 5 gives 45.
                                dto.sub_amt = (dto.valid_price ?? 0) * dto.real_qty ?? 0;
                            }
                        }
                    }
                }

                foreach (var dto in ret)
                {
                    // Runs for every row, including rows whose prices came from the import.
                    dto.orgi_price = dto.base_price ?? 0;
                    dto.sale_amt = (dto.sale_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    // sub_amt is treated as tax-inclusive: sub_amt 113 with tax 0.13 gives tax_amt
                    // 13 and not_tax_amt 100.
                    dto.tax_amt = (dto.sub_amt ?? 0) * (dto.tax ?? 0) / ((dto.tax ?? 0) + 1);
                    dto.not_tax_amt = (dto.sub_amt ?? 0) / ((dto.tax ?? 0) + 1);
                    dto.orgi_amt = (dto.orgi_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    dto.send_amt = (dto.valid_price ?? 0) * (dto.send_qty ?? 0);
                    dto.total_qty = (dto.real_qty ?? 0) + (dto.send_qty ?? 0);
                    // A null spec counts as 1.
                    dto.com_price = (dto.valid_price ?? 0) * (dto.spec ?? 1);
                    // A zero or null sale_price yields 0 instead of dividing by zero.
                    dto.retail_price = (dto.sale_price ?? 0) == 0 ? 0 : (dto.valid_price ?? 0) / (dto.sale_price ?? 0);
                    #region SO修改是否显示预售数量字段
                    if (ps != null && ps.Count > 0)
                    {
                        // The presale query groups by item_no, so at most one row per item is
                        // expected. SingleOrDefault would throw on more than one.
                        var sps = ps.SingleOrDefault(r => r.item_no == dto.item_no);
                        if (sps != null)
                        {
                            dto.presell_qty = sps.presell_qty;
                        }
                    }
                    #endregion
                    #region SO修改 提示预售数量不足
                    if (stocks != null && stocks.Count > 0)
                    {
                        var t = stocks.FirstOrDefault(r => r.item_no == dto.item_no);
                        if (t != null)
                        {
                            dto.preStock_Qty = t.preStock_Qty;
                        }

                    }
                    #endregion
                }

            }

        }

        /// <summary>
        /// Returns a fragment that starts with "and" against alias rs, so the caller must append it
        /// after an existing condition.
        /// </summary>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var whereSql = new StringBuilder();
            // A null sale_flag also drops the row, since NOT IN on null is not true in SQL.
            whereSql.Append(" and( not rs.sale_flag in( '1', '2' ) ) ");
            #region 订货过滤特价单
            whereSql.Append(" AND rs.SeasonalGoods ='0' ");
            #endregion

            // The stock filter applies only when the key exists, is non-blank and parses as true.
            if (dicQueryParams.ContainsKey("filterNonStock") &&
                !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) &&
                dicQueryParams["filterNonStock"].TryBool())
            {
                //过滤掉无库存
                whereSql.Append(" and rs.stock_qty != 0 ");
            }
            return whereSql.ToString();
        }
    }
}
