/*
 * Carries one report row that links a branch and an item, with its unit and class, to a place.
 * Each of the ten string properties reads and writes its own private field with no checks,
 * trimming or defaults, so a value never set reads back as null. Everything else comes from
 * BaseReportDTO, which it extends.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemPlaceQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// The branch code and its name are kept apart; nothing here derives one from the other, so
        /// whoever fills the row must set both.
        /// </summary>
        private string _branch_no;
        /// <summary>
        /// branch_no
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _branch_name;
        /// <summary>
        /// branch_name
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _item_no;
        /// <summary>
        /// item_no
        /// </summary>
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        /// <summary>
        /// item_subno is stored beside item_no as its own value; the class neither builds nor
        /// checks one from the other.
        /// </summary>
        private string _item_subno;
        /// <summary>
        /// item_subno
        /// </summary>
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }

        private string _item_name;
        /// <summary>
        /// item_name
        /// </summary>
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }

        private string _unit_no;
        /// <summary>
        /// unit_no
        /// </summary>
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }

        private string _item_clsno;
        /// <summary>
        /// item_clsno
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        private string _item_clsname;
        /// <summary>
        /// item_clsname
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        /// <summary>
        /// place_no and place_name, like the other code and name pairs, are independent strings.
        /// </summary>
        private string _place_no;
        /// <summary>
        /// place_no
        /// </summary>
        public string place_no
        {
            get { return _place_no; }
            set { _place_no = value; }
        }

        private string _place_name;
        /// <summary>
        /// place_name
        /// </summary>
        public string place_name
        {
            get { return _place_name; }
            set { _place_name = value; }
        }
    }
}
