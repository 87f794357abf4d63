/*
 * Holds the header of a sheet of this type, extending the base master DTO with branch, order
 * person, two approval stages, a validity date and single-item fields. Each approval stage is kept
 * as four separate values: flag, approver code, approver display name and date. Every property is
 * a plain pass-through to its backing field, so nothing keeps a flag and its date consistent, and
 * whoever fills the DTO must set them together.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCMasterDTO : BaseBusinessMasterDTO
    {
        private string _checkCls;
        public string check_cls
        {
            get { return _checkCls; }
            set { _checkCls = value; }
        }

        /// <summary>
        /// Nullable, so the header can say stopped, not stopped, or not known.
        /// </summary>
        private bool? _isstop;
        public bool? isStop
        {
            get { return _isstop; }
            set { _isstop = value; }
        }

        private string _branchno;
        public string branch_no
        {
            get { return _branchno; }
            set { _branchno = value; }
        }

        private string _branchname;
        public string branch_name
        {
            get { return _branchname; }
            set { _branchname = value; }
        }

        /// <summary>
        /// order_man holds the code and order_manName the display name; each is set independently
        /// of the other.
        /// </summary>
        private string _orderman;
        public string order_man
        {
            get { return _orderman; }
            set { _orderman = value; }
        }

        private string _ordermanName;
        public string order_manName
        {
            get { return _ordermanName; }
            set { _ordermanName = value; }
        }

        /// <summary>
        /// First approval stage; setting the flag does not fill in other_appr_man or
        /// other_appr_date.
        /// </summary>
        private string _otherapprflag;
        public string other_appr_flag
        {
            get { return _otherapprflag; }
            set { _otherapprflag = value; }
        }

        private string _otherapprman;
        public string other_appr_man
        {
            get { return _otherapprman; }
            set { _otherapprman = value; }
        }

        private string _otherapprmanName;
        public string other_appr_manName
        {
            get { return _otherapprmanName; }
            set { _otherapprmanName = value; }
        }

        private DateTime? _otherapprdate;
        public DateTime? other_appr_date
        {
            get { return _otherapprdate; }
            set { _otherapprdate = value; }
        }

        /// <summary>
        /// Second approval stage, with the same four-part layout as the first and equally
        /// independent fields.
        /// </summary>
        private string _areaapprflag;
        public string area_appr_flag
        {
            get { return _areaapprflag; }
            set { _areaapprflag = value; }
        }

        private string _areaapprman;
        public string area_appr_man
        {
            get { return _areaapprman; }
            set { _areaapprman = value; }
        }

        private string _areaapprmanName;
        public string area_appr_manName
        {
            get { return _areaapprmanName; }
            set { _areaapprmanName = value; }
        }

        private DateTime? _areaapprdate;
        public DateTime? area_appr_date
        {
            get { return _areaapprdate; }
            set { _areaapprdate = value; }
        }

        /// <summary>
        /// Null means no validity date was given; no comparison with the current date happens here.
        /// </summary>
        private DateTime? _validDate;
        public DateTime? valid_date
        {
            get { return _validDate; }
            set { _validDate = value; }
        }

        private string _dbno;
        public string db_no
        {
            get { return _dbno; }
            set { _dbno = value; }
        }

        /// <summary>
        /// item_no, qty and price describe one item directly on the header; qty and price are
        /// nullable, and nothing here multiplies them into an amount.
        /// </summary>
        private string _itemno;
        public string item_no
        {
            get { return _itemno; }
            set { _itemno = value; }
        }

        private decimal? _qty;
        public decimal? qty
        {
            get { return _qty; }
            set { _qty = value; }
        }

        private decimal? _price;
        public decimal? price
        {
            get { return _price; }
            set { _price = value; }
        }

        private string _checkno;
        public string check_no
        {
            get { return _checkno; }
            set { _checkno = value; }
        }

        /// <summary>
        /// oper_range is a free string and no format is checked.
        /// </summary>
        private string _OperRange;
        public string oper_range
        {
            get { return _OperRange; }
            set { _OperRange = value; }
        }

        private string _voucherno;
        public string voucher_no
        {
            get { return _voucherno; }
            set { _voucherno = value; }

        }
    }
}
