/*
 * Builds VIP special-price detail DTOs and checks whether an item number is a fresh-produce
 * barcode. GetDetailDTO left-joins detail rows to item info. ValidateItemNoIsOrNotFreshNo matches
 * a configured prefix, then parses the code into a PLU. It reports through both its return value
 * and msg.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{

    public partial class VSAppService
    {
        protected List<VSDetailDTO> GetDetailDTO(IQueryable<t_rm_vip_speprice_detail> details)
        {
            // The query runs here only to test for emptiness. Because details is an IQueryable,
            // the join below runs it again.
            var detailsList = details.ToList();

            var results = new List<VSDetailDTO>();
            if (detailsList.Count == 0)
            {
                return results;
            }

            // GroupJoin with SelectMany and DefaultIfEmpty makes a left outer join. A detail with
            // no matching item still yields a DTO, and Ori_Sale_Price falls back to 0 when
            // sale_price is null.
            results = details
                .GroupJoin(
                    Repository.t_bd_item_info,
                    detail => detail.item_no,
                    itemInfo => itemInfo.item_no,
                    (detail, itemInfoInto) => new { detail, itemInfoInto })
                .SelectMany(
                    temp => temp.itemInfoInto.DefaultIfEmpty(),
                    (temp, itemInfoFrom) => new VSDetailDTO
                    {
                        SheetNo = temp.detail.sheet_no,
                        item_no = temp.detail.item_no,
                        item_name = itemInfoFrom.item_name,
                        SalePrice = temp.detail.sale_price,
                        VipQty = temp.detail.vip_sheet_qty,
                        Ori_Sale_Price = itemInfoFrom.sale_price ?? 0
                    }
                )
                .ToList();

            return results;

        }

        /// <summary>
        /// 判断是否是生鲜码
        /// </summary>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            bool flag = false;
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            // Reads the fresh-code prefix from the system setting pos_plu_freshno.
            string freshNo = this._sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string PLU = null;
            bool blBarCode = false;
            bool blFresh = false;
            decimal decAmt = 0;
            decimal decWeight = 0;
            // An empty prefix means no code counts as fresh. StartsWith checks the untrimmed
            // itemNo, so a leading space fails the match.
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                int barcodeLength = itemNo.Trim().Length;
                FreshItemParse(freshNo, itemNo.Trim(), out PLU, out blBarCode, out blFresh, out decAmt, out decWeight);
                if (blBarCode)
                {
                    itemNo = PLU;
                    flag = true;
                    // On success msg holds the trimmed length, a pipe, then the PLU. For example,
                    // a 13-character code gives "13|" followed by the PLU.
                    msg = barcodeLength + "|" + itemNo;
                }
                else
                {
                    msg = "不是生鲜条码";
                }
            }
            else
            {
                msg = "不是生鲜条码";
            }

            return flag;
        }
    }
}
