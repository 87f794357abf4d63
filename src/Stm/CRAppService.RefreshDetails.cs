/*
 * Builds and recalculates the detail rows of a CR sheet, and picks the branches an operator may
 * use for one. Item info from a query becomes detail DTOs whose quantities and amounts start at
 * zero. The refresh methods then derive totals from the quantity, spec, price and tax fields. The
 * import overload first copies mapped columns from the data rows, then recomputes the totals.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>
        /// The projection runs inside the query and executes at ToList. Purchase spec and tax
        /// become spec and tax, and average cost becomes cost_price.
        /// </summary>
        protected List<CRDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.Select(item => new CRDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                valid_days = item.valid_days,
                large_qty = 0,
                real_qty = 0,

                price = item.price,
                cost_price = item.avg_cost,
                //成本没有差异
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            }).ToList();
        }


        /// <summary>
        /// 判断是否为门店（退仓上传时用）
        /// </summary>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public bool IsBranchHeader(string currentBranchNo)
        {
            // True when any branch with this number has trade_type "1".
            var h = Repository.t_bd_branch_info.Where(a => a.branch_no == currentBranchNo && a.trade_type == "1");
            if (h.Any())
                return true;
            else return false;
        }

        /// <summary>
        /// Branches with trade_type "5" are always excluded. Operator "1001" gets every remaining
        /// branch with IsAllBranch true. Everyone else is limited by the filters below.
        /// </summary>
        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            //总采购中心
            string[] tradeTypeArr = new string[]
            {
                "5"
            };
            GrantBranch grant = new GrantBranch();
            var query = Repository.t_bd_branch_info.Where(t => !tradeTypeArr.Contains(t.trade_type));
            if (operId == "1001")
                //管理员  返回全部
                grant.IsAllBranch = true;
            else
            {
                grant.IsAllBranch = false;

                // An area operator at login branch "0000" sees every branch whose class number
                // starts with the trimmed area code. For example, area "01" matches class "0102".
                // Otherwise only the login branch is returned.
                if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    if (loginBranchNo == "0000")
                        query = query.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                    else
                        query = query.Where(t => t.branch_no == loginBranchNo);
                }
                else
                {
                    query = query.Where(t => t.branch_no == loginBranchNo);
                }
            }
            // The list is filled even when IsAllBranch is true.
            grant.GrantBranchList = query.ToList();
            return grant;
        }

        protected void RefreshScanDetailDTO(CRDetailDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // A null or zero spec counts as 1. For example, real_qty 24 with spec 12 gives
            // large_qty 2, and with no spec it gives 24.
            d.large_qty = d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }

        protected void RefreshItemDTO(CRItemDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }

        protected void RefreshImportDetailDTO(CRDetailDTO d)
        {
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }

        /// <summary>
        /// Only the four dest names below are read, and any other mapping is ignored. Quantity is
        /// summed over all rows, while the other fields come from the first row, so an empty
        /// importData makes First() throw.
        /// </summary>
        protected void RefreshImportDetailDTO(CRDetailDTO d, List<ImportColumnMap> columnMaps, EnumerableRowCollection<DataRow> importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // Rows holding 5 and 7 give real_qty 12.
                        d.real_qty = importData.Sum(t => t[map.source].TryDec());
                        break;
                    case "price":
                        d.price = importData.First()[map.source].TryDec();
                        break;
                    case "valid_date":
                        d.valid_date = importData.First()[map.source].TryDateTime();
                        break;
                    case "produce_date":
                        d.produce_date = importData.First()[map.source].TryDateTime();
                        break;
                }
            }
            // These run after the loop so the imported quantity and price are used.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Tax is taken out of a tax-inclusive amount. For example, sub_amt 113 at tax 0.13
            // gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }
    }
}
