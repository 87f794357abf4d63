/*
 * Holds one row of the salesman brand report. branch_name, item_brand, pp_name, sale_name, qnty
 * and amount share their names with column aliases of the query built in
 * RptSaleManSaleBrandAppService.
 */
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManSaleBrandDTO : BaseReportDTO
    {
        private string _branch_name;

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _item_brand;

        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        private string _pp_name;

        /// <summary>
        /// Brand name looked up for item_brand; the query gives NULL when the brand has no row.
        /// </summary>
        public string pp_name
        {
            get { return _pp_name; }
            set { _pp_name = value; }
        }

        private string _sale_name;

        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        private string _pro_code1;

        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }

        private string _pro_code2;

        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }

        private string _pro_code3;

        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }

        private string _pro_code4;

        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }

        private decimal? _qnty;

        /// <summary>
        /// Summed sale_qnty of the group; nullable, so an absent value is not read as 0.
        /// </summary>
        public decimal? qnty
        {
            get { return _qnty; }
            set { _qnty = value; }
        }

        private decimal? _amount;

        /// <summary>
        /// Summed sale_money of the group, from sale flow rows whose sell_way is not C.
        /// </summary>
        public decimal? amount
        {
            get { return _amount; }
            set { _amount = value; }
        }
    }
}
