/*
 * Part of YPAppService that reads check-record detail rows by sheet number, builds reference info
 * for an item in a branch, and produces the footer totals row for YP detail lists.
 * LoadReferenceInfo first picks a batch or plain stock/price lookup based on the barcode
 * parameter. It then may replace the stock quantity with that of a linked combined item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {


        #region 访问DB数据




        public List<t_im_checkrecord_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Exact match on sheet_no; no match gives an empty list.
            return Repository.t_im_checkrecord_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        #endregion


        #region 读取引用信息
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, Dictionary<string, object> queryParams)
        {
            ReferenceInfoDTO result;
            // The itemBarcode key must be present in queryParams. A null or empty value takes the
            // plain lookup.
            if (queryParams["itemBarcode"] != null && !string.IsNullOrEmpty((string)queryParams["itemBarcode"]))
            {
                string itemBarcode = (string)queryParams["itemBarcode"];
                result = GetItemBatchStockPrice(itemNo, itemBarcode, branchNo);
            }
            else
            {
                result = GetItemStockPrice(itemNo, branchNo);
            }

            //拆零商品
            var combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
            if (combiItem != null)
            {
                // Only a combined item whose combine_sta is "4" is used. Otherwise the stock from
                // the first lookup stays.
                var splitItem = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                if (splitItem != null)
                {
                    var splitItemStock = GetItemStockPrice(splitItem.item_no, branchNo);
                    // Only stock_qty is replaced; every other field keeps the value from the first
                    // lookup.
                    result.stock_qty = splitItemStock.stock_qty;
                }
            }

            return result;
        }
        #endregion


        #region 巡店任务专用方法
        #endregion


        #region 统计信息
        /// <summary>
        /// 生成统计信息
        /// </summary>
        /// <param name="details">统计列赋值</param>
        /// <returns></returns>
        public override List<YPDetailDTO> GetFooterDTO(List<YPDetailDTO> details)
        {
            List<YPDetailDTO> result = new List<YPDetailDTO>();

            // Quantities are summed with null counted as 0. For example, c_qty values 2, null and
            // 3 give 5.
            if (details != null && details.Count > 0)
            {
                decimal cost_amt_otal = 0;
                decimal total_amt = 0;
                decimal sale_amt_otal = 0;

                foreach (var item in details)
                {
                    cost_amt_otal = cost_amt_otal + item.c_qty.GetValueOrDefault();
                    total_amt = total_amt + item.f_qty.GetValueOrDefault();
                    sale_amt_otal = sale_amt_otal + item.m_qty.GetValueOrDefault();
                }

                var row = new YPDetailDTO();
                row.c_qty = cost_amt_otal;
                row.f_qty = total_amt;
                row.m_qty = sale_amt_otal;

                row.item_no = "合计";
                result.Add(row);
            }

            // This is reached only when details is null or empty. It adds a label-only row, so the
            // result always holds exactly one 合计 row.
            if (result.Count == 0)
            {
                var row = new YPDetailDTO();
                row.item_no = "合计";
                result.Add(row);
            }
            return result;
        }
        #endregion

    }
}
