using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// One till receipt as the POS preview shows it: header, sold lines, payments, the member and
    /// the totals summed from the lines.
    /// </summary>
    public class PosPreviewDTO
    {
        public PosPreviewDTO()
        {
            sale_items = new List<PosSaleItemDTO>();
            pay_items = new List<PosPayItemDTO>();
        }

        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_man { get; set; }
        public string sale_date { get; set; }
        public string resFlag { get; set; }
        public string sale_man { get; set; }
        public List<PosSaleItemDTO> sale_items { get; set; }
        public List<PosPayItemDTO> pay_items { get; set; }
        public decimal pos_qty { get; set; }
        public decimal pos_amt { get; set; }
        public decimal discount_amt { get; set; }
        public string card_id { get; set; }
        public string vip_name { get; set; }
        /// <summary>The member's points after this receipt.</summary>
        public decimal now_acc_num { get; set; }
        /// <summary>The points this receipt earned.</summary>
        public decimal vip_acc_num { get; set; }
    }

    /// <summary>
    /// One payment of a till receipt: pay_way the payment's name, pay_way1 its code.
    /// </summary>
    public class PosPayItemDTO
    {
        public int flow_id { get; set; }
        public string sell_way { get; set; }
        public string pay_card { get; set; }
        public decimal pay_money { get; set; }
        public string pay_way { get; set; }
        public string pay_way1 { get; set; }
    }
}
