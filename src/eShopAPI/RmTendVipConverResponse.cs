/*
 * Returns a sheet number and a bool result on top of ApiResponse. Both are set independently, so
 * flag can be false while sheet_no is filled, or the reverse.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// RmTendVipConverResponse
    /// </summary>
    public class RmTendVipConverResponse : ApiResponse
    {
        private string _sheet_no;

        private bool _flag;

        public string sheet_no
        {
            get
            {
                return this._sheet_no;
            }
            set
            {
                this._sheet_no = value;
            }
        }

        /// <summary>
        /// Defaults to false when never assigned, so an unfilled response reads the same as a false
        /// result.
        /// </summary>
        public bool flag
        {
            get
            {
                return this._flag;
            }
            set
            {
                this._flag = value;
            }
        }
    }
}
