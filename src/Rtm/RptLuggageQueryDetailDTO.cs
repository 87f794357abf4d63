using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店行李查询明细表:Entity:RptLuggageQueryDetailDTO,table:无
    /// </summary>
    public class RptLuggageQueryDetailDTO : BaseReportDTO
    {
        #region Model
        /// <summary>
        /// Fields follow the column aliases of the query. item_sn is filled only when
        /// is_must_item_sn is "1". price is 0 unless the login branch is 0000. limit_qty is
        /// negative on pickup rows. produce_date and valid_date are yyyy-mm-dd text.
        /// </summary>
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_barcode { get; set; }
        public string item_sn { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string unit_no { get; set; }
        public string produce_date { get; set; }
        public string valid_date { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno_tree { get; set; }
        public string branch_tree { get; set; }
        public decimal? limit_qty { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string card_no { get; set; }
        public string memo { get; set; }
        public string other2 { get; set; }
        public string sell_way { get; set; }
        public string cust_name { get; set; }
        public string cust_tel { get; set; }
        public decimal? price { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }

      
        #endregion
    }
}
