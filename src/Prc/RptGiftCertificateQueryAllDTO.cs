/*
 * Holds one row of the gift-certificate report. Each property name equals a column alias in
 * RptGiftCertificateQueryAllAppService's SQL, and each property simply wraps a backing field.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class RptGiftCertificateQueryAllDTO : BaseReportDTO
    {
        private string _giftcert_no;
        public string giftcert_no { get => _giftcert_no; set => _giftcert_no = value; }

        /// <summary>
        /// Label that the SQL derives from gift_type. The raw gift_type code is not carried in this
        /// class.
        /// </summary>
        private string _cert_typename;
        public string cert_typename { get => _cert_typename; set => _cert_typename = value; }

        /// <summary>
        /// Nullable because the query selects gift_money without ISNULL. It is also the column that
        /// GetSumSqlString sums.
        /// </summary>
        private Nullable<decimal> _gift_money;
        public Nullable<decimal> gift_money { get => _gift_money; set => _gift_money = value; }

        /// <summary>
        /// Label for the computed status. It can read as usable before begin_date, because the
        /// query treats certificates that have not started like current ones.
        /// </summary>
        private string _cert_status;
        public string cert_status { get => _cert_status; set => _cert_status = value; }

        private string _card_id;
        public string card_id { get => _card_id; set => _card_id = value; }

        private string _vip_name;
        public string vip_name { get => _vip_name; set => _vip_name = value; }

        private string _mobile;
        public string mobile { get => _mobile; set => _mobile = value; }

        private string _oper_id;
        public string oper_id { get => _oper_id; set => _oper_id = value; }

        private string _send_opername;
        public string send_opername { get => _send_opername; set => _send_opername = value; }

        private string _send_branchname;
        public string send_branchname { get => _send_branchname; set => _send_branchname = value; }

        /// <summary>
        /// The query sends dates as yyyy-mm-dd text via CONVERT style 121, so they are strings
        /// here. A null source date stays null.
        /// </summary>
        private string _begin_date;
        public string begin_date { get => _begin_date; set => _begin_date = value; }

        private string _end_date;
        public string end_date { get => _end_date; set => _end_date = value; }

        private string _pay_branchname;
        public string pay_branchname { get => _pay_branchname; set => _pay_branchname = value; }

        private string _pay_date;
        public string pay_date { get => _pay_date; set => _pay_date = value; }

        private string _oper_date;
        public string oper_date { get => _oper_date; set => _oper_date = value; }

        private string _flow_no;
        public string flow_no { get => _flow_no; set => _flow_no = value; }

        private string _plan_no;
        public string plan_no { get => _plan_no; set => _plan_no = value; }

        private string _send_flowno;
        /// <summary>
        /// 发券流水号
        /// </summary>
        public string send_flowno { get => _send_flowno; set => _send_flowno = value; }

        /// <summary>
        /// Taken from the payment flow's operator, falling back to the issuing flow's, or from
        /// pay_oper when flow_no is empty and memo has the fixed value. oper_name follows the same
        /// sources.
        /// </summary>
        private string _sy_oper;
        /// <summary>
        /// 收银员
        /// </summary>
        public string sy_oper { get => _sy_oper; set => _sy_oper = value; }

        private string _oper_name;
        public string oper_name { get => _oper_name; set => _oper_name = value; }

        /// <summary>
        /// sale_man and sale_name likewise prefer the payment flow over the issuing flow.
        /// </summary>
        private string _sale_man;
        public string sale_man { get => _sale_man; set => _sale_man = value; }

        private string _sale_name;
        public string sale_name { get => _sale_name; set => _sale_name = value; }
        private string _cert_memo;
        public string cert_memo { get => _cert_memo; set => _cert_memo = value; }
        /// <summary>
        /// Holds one of two labels, not the raw flag. A null flag, or any value other than '2',
        /// gets the non-'2' label.
        /// </summary>
        private string _controlflag;
        public string controlflag { get => _controlflag; set => _controlflag = value; }
        /// <summary>
        /// putcount and quantity are int because the query replaces null with 0.
        /// </summary>
        private int _putcount;
        public int putcount { get => _putcount; set => _putcount = value; }
        private int _quantity;
        public int quantity { get => _quantity; set => _quantity = value; }
        /// <summary>
        /// Memo of the first payment-flow row whose flow_no and pay_card match this certificate. It
        /// is null when no row matches.
        /// </summary>
        private string _pay_memo;
        /// <summary>
        /// 消费备注
        /// </summary>
        public string pay_memo { get => _pay_memo; set => _pay_memo = value; }
    }
}
