/*
 * Holds one row of the stored-value card payment report, with properties named after the column
 * aliases of the report query. All properties are plain get/set wrappers over private backing
 * fields, with no validation or conversion. Several selected columns, such as sale_name and
 * pay_way, have no property here.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class CustRptGiftPayDTO : BaseReportDTO
    {
        private string _branch_no;
        public string branch_no { get => _branch_no; set => _branch_no = value; }

        private string _branch_name;
        public string branch_name { get => _branch_name; set => _branch_name = value; }

        private string _flow_no;
        public string flow_no { get => _flow_no; set => _flow_no = value; }

        private Nullable<DateTime> _oper_date;
        /// <summary>
        /// Only oper_date is a DateTime, and it is serialized through EvmetorDateTimeConverter.
        /// send_date is held as text and is written out unchanged.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get => _oper_date; set => _oper_date = value; }

        /// <summary>
        /// Negative only for return ('B') rows, as signed in the query.
        /// </summary>
        private Nullable<decimal> _sale_amount;
        public Nullable<decimal> sale_amount { get => _sale_amount; set => _sale_amount = value; }

        private string _sell_way;
        /// <summary>
        /// Receives the text label chosen by the query's CASE, not the single-letter code.
        /// </summary>
        public string sell_way { get => _sell_way; set => _sell_way = value; }

        private Nullable<decimal> _pay_amount;
        /// <summary>
        /// Arrives already signed by sell_way and multiplied by coin_rate: a return paid 50 at rate
        /// 1 holds -50.
        /// </summary>
        public Nullable<decimal> pay_amount { get => _pay_amount; set => _pay_amount = value; }

        private string _pay_name;
        public string pay_name { get => _pay_name; set => _pay_name = value; }

        private Nullable<decimal> _coin_rate;
        public Nullable<decimal> coin_rate { get => _coin_rate; set => _coin_rate = value; }

        private string _pay_card;
        public string pay_card { get => _pay_card; set => _pay_card = value; }

        private string _card_id;
        public string card_id { get => _card_id; set => _card_id = value; }

        private string _sup_name;
        public string sup_name { get => _sup_name; set => _sup_name = value; }

        private string _oper_id;
        public string oper_id { get => _oper_id; set => _oper_id = value; }

        private string _oper_name;
        public string oper_name { get => _oper_name; set => _oper_name = value; }

        /// <summary>
        /// Empty when the stored voucher number had 20 or more characters.
        /// </summary>
        private string _voucher_no;
        public string voucher_no { get => _voucher_no; set => _voucher_no = value; }

        private string _branch_clsno;
        public string branch_clsno { get => _branch_clsno; set => _branch_clsno = value; }

        private string _branch_clsname;
        public string branch_clsname { get => _branch_clsname; set => _branch_clsname = value; }

        private string _memo;
        public string memo { get => _memo; set => _memo = value; }

        private string _other1;
        public string other1 { get => _other1; set => _other1 = value; }

        private string _rdm_no;
        public string rdm_no { get => _rdm_no; set => _rdm_no = value; }

        private string _item_no;
        public string item_no { get => _item_no; set => _item_no = value; }

        private string _item_name;
        public string item_name { get => _item_name; set => _item_name = value; }

        private string _send_date;
        /// <summary>
        /// Holds the certificate's oper_date cut to its first 10 characters by CONVERT style 121,
        /// for example "yyyy-mm-dd".
        /// </summary>
        public string send_date { get => _send_date; set => _send_date = value; }
    }
}
