using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// The sheet's lines with their items, the stock and average cost at the sheet's branch,
        /// the sale amount (sale price × quantity) and the tax held in the line amount.
        /// </summary>
        public List<LliaoBackDetailDTO> GetDetailBySql(string sheet_no)
        {
            List<LliaoBackDetailDTO> details = SheetDetailQuery.Read<LliaoBackDetailDTO>(Repository, sheet_no);
            foreach (var d in details)
            {
                d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                d.tax_amt = SheetDetailQuery.TaxOf(d.sub_amt, d.tax);
            }
            return details;
        }
    }
}
