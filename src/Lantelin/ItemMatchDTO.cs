/*
 * Pairs an item with a matched item, holding both numbers and names plus a free-text memo, and
 * derives from BaseEntityDTO so it also has whatever members that base type supplies.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using EVMETOR.ESHOP5.Application.Core;

    public class ItemMatchDTO : BaseEntityDTO
    {
        private string _item_no;
        private string _item_name;
        /// <summary>
        /// Nothing here ties the matched item to item_no or checks that the two differ.
        /// </summary>
        private string _match_item_no;
        private string _match_item_name;
        private string _memo;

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

        public string match_item_no
        {
            get{return _match_item_no;}
            set{_match_item_no = value;}
        }

        public string match_item_name
        {
            get{return _match_item_name;}
            set{_match_item_name = value;}
        }

        public string memo
        {
            get{return _memo;}
            set{_memo = value;}
        }
    }
}
