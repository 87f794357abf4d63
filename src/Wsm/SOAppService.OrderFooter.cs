/*
 * Produces the footer row for an order list by adding up each order's sheet_amt into one
 * SOOrderDTO labelled "合计". The list it returns always holds exactly one row. Null or empty input
 * yields a row with only the label set.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService








    {
        /// <summary>
        /// 合计行数据
        /// </summary>
        public List<SOOrderDTO> GetOrderFooterDTO(List<SOOrderDTO> orders)
        {
            List<SOOrderDTO> resultList = new List<SOOrderDTO>();

            // A null or empty list skips the summing, and the check below supplies the label-only
            // row.
            if (orders != null && orders.Count > 0)
            {
                decimal amountN = 0;
                foreach (SOOrderDTO item in orders)
                {
                    // Null amounts count as zero, so amounts of 10, null and 5.5 give 15.5.
                    amountN = amountN + item.sheet_amt.GetValueOrDefault(0);
                }
                SOOrderDTO temp = new SOOrderDTO()
                {
                    sheet_no = "合计",
                    sheet_amt = amountN
                };
                resultList.Add(temp);

            }
            // This is only true when the input was null or empty.
            if (resultList.Count == 0)
            {
                SOOrderDTO temp = new SOOrderDTO()
                {
                    sheet_no = "合计"
                };
                resultList.Add(temp);
            }

            return resultList;
        }

        /// <summary>
        /// Private nested holder for item attributes, where valid_days, not_sale_days and avg_cost
        /// may be null.
        /// </summary>
        private class TempCS
        {
            public string comb_item_no { get; set; }
            public string item_no { get; set; }
            public string stock_type { get; set; }
            public string product_area { get; set; }
            public string main_supcust { get; set; }
            public decimal? valid_days { get; set; }
            public short? not_sale_days { get; set; }
            public decimal? avg_cost { get; set; }
            public string sale_flag { get; set; }
        }
    }
}
