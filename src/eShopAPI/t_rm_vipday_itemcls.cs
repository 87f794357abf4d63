/*
 * A plain pair of values: an item class number and a decimal discount, carried in the list of
 * VipDayItemClsInfoResponse.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class t_rm_vipday_itemcls
    {
        private string _item_clsno;
        public string item_clsno
        {
            get
            {
                return this._item_clsno;
            }
            set
            {
                this._item_clsno = value;
            }
        }

        /// <summary>
        /// discount is a non-nullable decimal, so an unset value reads as 0 and can't be told apart
        /// from an explicit 0.
        /// </summary>
        private decimal _discount;
        public decimal discount
        {
            get
            {
                return this._discount;
            }
            set
            {
                this._discount = value;
            }
        }

    }
}
