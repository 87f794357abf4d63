/*
 * Defines a request that sends a list of POS function-key rows for a branch, plus the sys_plukey
 * row type it carries. The request holds the list and a branchNo string side by side. The row type
 * has only item code, name, key content and memo, with no branch field. This means the branch
 * applies to the request as a whole, not to individual rows. Both classes are plain get/set
 * holders with no validation.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// PosPluKeyRequest
    /// </summary>
    public class PosPluKeyRequest : ApiRequest
    {
        private List<sys_plukey> _sys_plukey;

        private string _branchNo;

        /// <summary>
        /// Null until assigned. The class does not check that the list is non-empty or that item_no
        /// values are unique.
        /// </summary>
        public List<sys_plukey> listSysPlukey
        {
            get
            {
                return this._sys_plukey;
            }
            set
            {
                this._sys_plukey = value;
            }
        }


        /// <summary>
        /// branchNo
        /// </summary>
        public string branchNo
        {
            // The branch is stored once for the whole request.
            get
            {
                return this._branchNo;
            }
            set
            {
                this._branchNo = value;
            }
        }
    }


    /// <summary>
    /// POS机功能键表
    /// </summary>
    public class sys_plukey
    {
        /// <summary>
        /// One key row, holding item code and name alongside the key content. Each field is
        /// independent, and setting item_no does not look up item_name.
        /// </summary>
        private string _item_no;

        private string _item_name;

        private string _plu_key;

        private string _memo;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get
            {
                return this._item_no;
            }
            set
            {
                this._item_no = value;
            }
        }

        /// <summary>
        /// 商品名
        /// </summary>
        public string item_name
        {
            get
            {
                return this._item_name;
            }
            set
            {
                this._item_name = value;
            }
        }

        /// <summary>
        /// 功能键内容
        /// </summary>
        public string plu_key
        {
            // The key content is an unparsed string, so its format is up to the sender and
            // receiver.
            get
            {
                return this._plu_key;
            }
            set
            {
                this._plu_key = value;
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo
        {
            get
            {
                return this._memo;
            }
            set
            {
                this._memo = value;
            }
        }
    }
}
