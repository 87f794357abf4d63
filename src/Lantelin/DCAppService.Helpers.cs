using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        #region 取得机构ID
        /// <summary>
        /// 取得机构ID
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="isAreaOper"></param>
        /// <param name="branchAreaNo"></param>
        /// <returns></returns>
        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            // The base query leaves out every branch whose trade_type is "5", whichever branch of
            // the logic below applies, so those branches never appear in the result.
            GrantBranch dto = new GrantBranch();
            var t_re_operBranchList = (from a in Repository.t_bd_branch_info
                                       where !(new String[] { "5" }).Contains(a.trade_type)
                                       select a);
            // No further filter is applied for this operator: IsAllBranch is true and
            // GrantBranchList holds every branch except trade type "5".
            if (operId == "1001")//超级管理员查看全部机构
            {
                dto.IsAllBranch = true;
            }
            else
            {
                dto.IsAllBranch = false;
                // An operator who is not an area operator, or who has no area number, is limited
                // to the single branch they logged in with.
                if (!isAreaOper || string.IsNullOrEmpty(branchAreaNo))
                {
                    string firstBranchNo = loginBranchNo;
                    t_re_operBranchList = t_re_operBranchList.Where(a => a.branch_no == firstBranchNo);
                }
                else
                {
                    if (loginBranchNo == "0000")
                    {
                        // Only the "0000" login widens the list to every branch whose branch_clsno
                        // starts with the trimmed area number. Other logins fall back to the login
                        // branch alone.
                        t_re_operBranchList = t_re_operBranchList.Where(a => a.branch_clsno.StartsWith(branchAreaNo.Trim()));
                    }
                    else
                    {
                        string firstBranchNo = loginBranchNo;
                        t_re_operBranchList = t_re_operBranchList.Where(a => a.branch_no == firstBranchNo);
                    }
                }
            }
            // The query runs against the repository here, once the filters have been chosen.
            dto.GrantBranchList = t_re_operBranchList.ToList();
            return dto;
        }

        #endregion




        /// <summary>
        /// Imported rows are applied to one detail. Quantity is summed over all rows, while price
        /// comes from the first row only, so a price mapping with no rows would throw from First().
        /// Mappings to any other destination are ignored. The derived fields are always recomputed
        /// afterwards.
        /// </summary>
        protected void RefreshImportDetailDTO(DCDetailDTO d, List<ImportColumnMap> columnMaps, EnumerableRowCollection<DataRow> importData)
        {
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData.Sum(a => SIConverter.TryDec(a[map.source]));
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData.First()[map.source]);
                        break;
                    default:
                        break;
                }
            }
            // A null or zero spec divides by 1. For example, real_qty 24 with spec 12 gives
            // large_qty 2.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value); ;
            // For example, price 5 and real_qty 24 give sub_amt 120.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            // For example, sub_amt 113 with tax 0.13 gives 113 * 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));//税额 = 含税金额 * 税率 / (1+税率)
        }

        #region GetBarcodes


        protected virtual IQueryable<ItemBarcodeDTO> GetLikeQueryableBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo)
        {
            // A missing key becomes an empty string. A value that is present must support
            // ToObject, because it is read through dynamic.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string itemNo = queryParams.ContainsKey("itemNo") ? ((dynamic)queryParams["itemNo"]).ToObject<string>() : "";
            var branchNo = stockNo;

            List<System.Linq.Expressions.Expression<Func<t_im_barcode_stock, bool>>> conditions = new List<System.Linq.Expressions.Expression<Func<t_im_barcode_stock, bool>>>();

            // The barcode substring filter is added only when the trimmed query is not blank. The
            // item and branch filters are always added.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(e => e.item_barcode.Contains(query.Trim()));
            }
            conditions.Add(e => e.item_no == itemNo);
            conditions.Add(e => e.branch_no == branchNo);
            // The result is still a deferred query projected to ItemBarcodeDTO. Nothing is read
            // until the caller enumerates it.
            var queryable = this.Repository.Query<t_im_barcode_stock, string>(conditions, e => e.item_barcode, true).Select(e => new ItemBarcodeDTO()
            {
                item_no = e.item_no,
                item_barcode = e.item_barcode,
                produce_date = e.produce_date,
                valid_date = e.valid_date,
                branch_no = e.branch_no,
            });
            return queryable;
        }

        #endregion

        #region 数据库

        /// <summary>
        /// Each code is found by substring containment, so output order follows the checks, not the
        /// input. For example, "A0" gives "普通商品,混售商品", and a repeated code is listed once.
        /// </summary>
        protected string GetItemNoTypeDesc(string itemNoTypes)
        {
            //普通商品0 ,捆绑商品1 ,制单拆分2 ,制单组合3 ,自动转货4，混售商品A, 加工单P
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0")) sb.Append("普通商品,");
                if (itemNoTypes.Contains("1")) sb.Append("捆绑商品,");
                if (itemNoTypes.Contains("2")) sb.Append("制单拆分,");
                if (itemNoTypes.Contains("3")) sb.Append("制单组合,");
                if (itemNoTypes.Contains("4")) sb.Append("自动转货,");
                if (itemNoTypes.Contains("A")) sb.Append("混售商品,");
                if (itemNoTypes.Contains("P")) sb.Append("自动加工,");
            }
            // Removes the trailing comma. Empty or unmatched input returns an empty string.
            if (sb.Length > 0) return sb.ToString().TrimEnd(',');
            else return sb.ToString();
        }

        public int QueryCrDetailCount(string sheet_no)
        {
            IQueryable<t_im_check_detail> result;
            int count;
            // The sheet number is trimmed before comparison, and a null sheet_no throws here.
            sheet_no = sheet_no.Trim();
            result = Repository.t_im_check_detail.Where(tb => tb.sheet_no.Equals(sheet_no));

            // All matching rows are loaded into memory before they are counted.
            count = result.ToList().Count();
            return count;
        }
        #endregion
    }

}
