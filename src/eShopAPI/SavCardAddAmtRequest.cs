/*
 * Carries the inputs for adding an amount to a stored-value card. These are the branch, an
 * area-management switch, card id and number, the amount, flow and cashier numbers, an original
 * payment count, a study-mode switch, a paying-card number, a list of SavCardConsumPro entries and
 * a message string. Each property is a plain get/set over its field, with no validation.
 * Value-type members default to 0 or false when a sender omits them: the amount, both bools and
 * oriPayNum.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// SavCardAddAmtRequest
    /// </summary>
    public class SavCardAddAmtRequest : ApiRequest
    {

        private string _branchNo;

        private bool _isManageByArea;

        private string _cardId;

        private string _cardNo;

        private decimal _addAmt;

        private string _flowNO;

        private string _cashierN0;

        private int _oriPayNum;

        private bool _bIsStudy;

        private string _payCardNum;
        private List<SavCardConsumPro> _dtTendVipInfo;
        private string _mess;

        /// <summary>
        /// branchNo
        /// </summary>
        public string branchNo
        {
            get
            {
                return this._branchNo;
            }
            set
            {
                this._branchNo = value;
            }
        }

        /// <summary>
        /// isManageByArea
        /// </summary>
        public bool isManageByArea
        {
            // Defaults to false when not supplied, which reads the same as an explicit false.
            get
            {
                return this._isManageByArea;
            }
            set
            {
                this._isManageByArea = value;
            }
        }

        /// <summary>
        /// cardId
        /// </summary>
        public string cardId
        {
            // Held separately from cardNo. This class does not check that the two refer to the
            // same card.
            get
            {
                return this._cardId;
            }
            set
            {
                this._cardId = value;
            }
        }

        /// <summary>
        /// cardNo
        /// </summary>
        public string cardNo
        {
            get
            {
                return this._cardNo;
            }
            set
            {
                this._cardNo = value;
            }
        }

        /// <summary>
        /// addAmt
        /// </summary>
        public decimal addAmt
        {
            // A decimal with no sign or range check, so 0 or a negative amount is stored
            // unchanged. It defaults to 0 when missing.
            get
            {
                return this._addAmt;
            }
            set
            {
                this._addAmt = value;
            }
        }

        /// <summary>
        /// flowNO
        /// </summary>
        public string flowNO
        {
            // The flow number is a string, so leading zeros or letters are preserved as given.
            get
            {
                return this._flowNO;
            }
            set
            {
                this._flowNO = value;
            }
        }

        /// <summary>
        /// cashierN0
        /// </summary>
        public string cashierN0
        {
            // The member name uses the digit 0, and callers must match that spelling.
            get
            {
                return this._cashierN0;
            }
            set
            {
                this._cashierN0 = value;
            }
        }

        /// <summary>
        /// oriPayNum
        /// </summary>
        public int oriPayNum
        {
            // An int that defaults to 0 when not supplied, with no check that it relates to
            // dtTendVipInfo's count.
            get
            {
                return this._oriPayNum;
            }
            set
            {
                this._oriPayNum = value;
            }
        }

        /// <summary>
        /// bIsStudy
        /// </summary>
        public bool bIsStudy
        {
            // Defaults to false, so the study-mode behaviour is off unless a sender sets it.
            get
            {
                return this._bIsStudy;
            }
            set
            {
                this._bIsStudy = value;
            }
        }

        /// <summary>
        /// payCardNum
        /// </summary>
        public string payCardNum
        {
            get
            {
                return this._payCardNum;
            }
            set
            {
                this._payCardNum = value;
            }
        }

        /// <summary>
        /// Null until assigned, and the request may carry no list even when other fields are set.
        /// </summary>
        public List<SavCardConsumPro> dtTendVipInfo
        {
            get
            {
                return this._dtTendVipInfo;
            }
            set
            {
                this._dtTendVipInfo = value;
            }
        }


        /// <summary>
        /// A free-text string stored as given, with no length limit in this class.
        /// </summary>
        public string mess
        {
            get
            {
                return this._mess;
            }
            set
            {
                this._mess = value;
            }
        }
    }
}
