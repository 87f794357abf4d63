/*
 * Extends the base business master with supplier, branch, order-taker, sale-way, voucher and
 * status fields, each a string held in a private backing field without conversion.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class ZRMasterDTO : BaseBusinessMasterDTO
    {
        private string _sup_no;
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no
        {
            get { return _sup_no; }
            set { _sup_no = value; }
        }

        /// <summary>
        /// Numbers and names are stored as independent pairs (sup_no and sup_name, branch_no and
        /// branch_name, order_man and order_manName, sale_way and sale_way_name). Setting one
        /// member of a pair never updates the other.
        /// </summary>
        private string _sup_name;
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name
        {
            get { return _sup_name; }
            set { _sup_name = value; }
        }

        private string _branch_no;
        /// <summary>
        /// 调出方
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _branch_name;
        /// <summary>
        /// 调出方
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _order_man;
        /// <summary>
        /// 订货员
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }

        private string _order_manName;
        /// <summary>
        /// 订货员名称
        /// </summary>
        public string order_manName
        {
            get { return _order_manName; }
            set { _order_manName = value; }
        }

        private string _sale_way;
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way
        {
            get { return _sale_way; }
            set { _sale_way = value; }
        }

        private string _sale_way_name;
        /// <summary>
        /// 销售方式名称
        /// </summary>
        public string sale_way_name
        {
            get { return _sale_way_name; }
            set { _sale_way_name = value; }
        }

        private string _voucher_no;
        /// <summary>
        /// 凭证编号
        /// </summary>
        public string voucher_no
        {
            get { return _voucher_no; }
            set { _voucher_no = value; }
        }

    
        /// <summary>
        /// audit_status and sp_flag carry no summary and no default, so they are null until set.
        /// </summary>
        private string _audit_status;
        public string audit_status
        {
            get { return _audit_status; }
            set { _audit_status = value; }
        }
        private string _sp_flag;
        public string sp_flag
        {
            get { return _sp_flag; }
            set { _sp_flag = value; }
        }

    }
}
