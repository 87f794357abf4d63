/*
 * Carries item search fields through plain get/set properties with no logic. These are item
 * numbers, name, remark, size, unit, combine state, class number and name, status, and an optional
 * sale price.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using EVMETOR.ESHOP5.Entity;

    public class ItemSearchModelDTO
    {
        private string _item_no;
        private string _item_name;
        /// <summary>
        /// item_subno is a separate field from item_no, and nothing here links the two.
        /// </summary>
        private string _item_subno;
        private string _item_rem;
        private string _item_size;
        private string _unit_no;
        /// <summary>
        /// Nullable, so a missing price is told apart from a price of 0.
        /// </summary>
        private decimal? _sale_price;
        private string _combine_sta;
        /// <summary>
        /// The class number and class name are stored separately, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        private string _item_clsno;
        private string _item_clsname;
        /// <summary>
        /// Status is free text, and no allowed values are enforced here.
        /// </summary>
        private string _status;

        public string item_no
        {
            get{return _item_no;}
            set{_item_no = value;}
        }

        public string item_name
        {
            get{return _item_name;}
            set{_item_name = value;}
        }

        public string item_subno
        {
            get{return _item_subno;}
            set{_item_subno = value;}
        }

        public string item_rem
        {
            get{return _item_rem;}
            set{_item_rem = value;}
        }

        public string item_size
        {
            get{return _item_size;}
            set{_item_size = value;}
        }

        public string unit_no
        {
            get{return _unit_no;}
            set{_unit_no = value;}
        }

        public decimal? sale_price
        {
            get{return _sale_price;}
            set{_sale_price = value;}
        }

        public string combine_sta
        {
            get{return _combine_sta;}
            set{_combine_sta = value;}
        }

        public string item_clsno
        {
            get{return _item_clsno;}
            set{_item_clsno = value;}
        }

        public string item_clsname
        {
            get{return _item_clsname;}
            set{_item_clsname = value;}
        }

        public string status
        {
            get{return _status;}
            set{_status = value;}
        }
    }
}
