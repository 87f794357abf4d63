/*
 * A sale flow line tied to a card and a sheet: flow_no, item_no, a nullable qty and a nullable
 * saleDate.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SpcPriceSaleFlowDTO
    {
        public string card_id { get; set; }
        public string flow_no { get; set; }
        public string item_no { get; set; }
        public decimal? qty { get; set; }
        public DateTime? saleDate { get; set; }
        public string sheet_no { get; set; }
    }
}
