/*
 * Holds one line of the detail listing, with properties named after the detail query's column
 * aliases: sheet, branch, dates, item, class, quantity, unit price and amount, sale price and
 * amount, tax, memo, approval flag, average cost and confirmer. Values are plain nullable fields
 * behind get/set properties; approve_text is the only computed member.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MKRptQueryByDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _sheet_no;
        private string _branch_no;
        private string _branch_name;
        private DateTime? _oper_date;
        private DateTime? _work_date;
        private string _item_clsno;
        private string _item_clsname;
        private string _item_no;
        private string _item_name;
        private decimal? _real_qty;
        /// <summary>
        /// The query computes valid_price as sub_amt divided by quantity and returns NULL when the
        /// quantity is zero, so it is decimal? rather than defaulting to 0.
        /// </summary>
        private decimal? _valid_price;
        /// <summary>
        /// valid_money carries sub_amt directly; sale_money is real_qty multiplied by sale_price.
        /// </summary>
        private decimal? _valid_money;
        private decimal? _sale_price;
        private decimal? _sale_money;
        private string _memo;
        /// <summary>
        /// The rate that the class summary uses to split tax out of the tax-inclusive amount
        /// through tax / (1 + tax).
        /// </summary>
        private decimal? _tax;
        private string _approve_flag;
        /// <summary>
        /// Comes from the stock row joined on the sheet's branch and the line's item.
        /// </summary>
        private decimal? _avg_cost;
        private string _confirm_man;
     

        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        public DateTime? work_date
        {
            get { return _work_date; }
            set { _work_date = value; }
        }

        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }

        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }

        public decimal? valid_price
        {
            get { return _valid_price; }
            set { _valid_price = value; }
        }

        public decimal? valid_money
        {
            get { return _valid_money; }
            set { _valid_money = value; }
        }

        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }

        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        public decimal? tax
        {
            get { return _tax; }
            set { _tax = value; }
        }

        public string approve_flag
        {
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }


        /// <summary>
        /// Read-only label recomputed on each read: exactly "1" gives the approved label, and any
        /// other value, including null or empty, gives the not-approved label.
        /// </summary>
        public string approve_text
        {
            get
            {
                if (!String.IsNullOrEmpty(_approve_flag) && _approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }

        public decimal? avg_cost
        {
            get { return _avg_cost; }
            set { _avg_cost = value; }
        }

        public string confirm_man
        {
            get { return _confirm_man; }
            set { _confirm_man = value; }
        }
    }
}
