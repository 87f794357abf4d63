using System;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// The item-code helpers the sheets share when an item is scanned, entered or imported.
    /// </summary>
    public abstract partial class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
    {
        /// <summary>Whether the system setting is switched on ("1").</summary>
        protected bool IsShowSysSetFunc(string sysVarId)
        {
            return _sysSetSrv.GetSystemValByVarId(sysVarId, "0", true) == "1";
        }

        /// <summary>
        /// 生鲜PLU内码解析: reads a scale label that starts with strFreshNo. The label's layout comes
        /// from the settings pos_plu_id_format ("0/0": 13 characters with a 5-digit amount at 7;
        /// "1/xx": xx weight digits after the item code), pos_plu_freshamt (amount decimals, default
        /// 2) and pos_plu_freshqty (weight decimals, default 2); an 18-character label carries the
        /// amount at 7 and the weight at 12. The code found must be an item sold by weight
        /// (measure_flag "1") or by piece ("2"), whose weight keeps its raw digits. Anything else
        /// leaves bFreshItem false and strFreshItem empty, so the caller searches with the code as
        /// given.
        /// </summary>
        public virtual void FreshItemParse(string strFreshNo, string itemNo, out string strFreshItem, out bool bFreshItem,
            out bool bFreshWgt, out decimal decFreshAmt, out decimal decFreshQty)
        {
            strFreshItem = string.Empty;
            bFreshItem = false;
            bFreshWgt = false;
            decFreshAmt = 0m;
            decFreshQty = 0m;

            string code;
            bool byWeight;
            decimal amount, qty;
            if (!ReadFreshLabel(strFreshNo ?? string.Empty, itemNo ?? string.Empty, out code, out byWeight, out amount, out qty))
                return;
            string measureFlag = Repository.t_bd_item_info.Where(e => e.item_no == code).Select(e => e.measure_flag).FirstOrDefault();
            if (measureFlag != "1" && measureFlag != "2")
                return;
            if (measureFlag == "1")
            {
                int wgtDecimals;
                switch (_sysSetSrv.GetSystemValByVarId("pos_plu_freshqty"))
                {
                    case "0": wgtDecimals = 0; break;
                    case "1": wgtDecimals = 1; break;
                    case "3": wgtDecimals = 3; break;
                    case "4": wgtDecimals = 4; break;
                    default: wgtDecimals = 2; break;
                }
                qty = qty * (decimal)Math.Pow(10, -wgtDecimals);
            }
            strFreshItem = code;
            bFreshItem = true;
            bFreshWgt = byWeight;
            decFreshAmt = amount;
            decFreshQty = qty;
        }

        /// <summary>Splits a scale label into item code, amount and weight; false when it is none.</summary>
        private bool ReadFreshLabel(string prefix, string label, out string code, out bool byWeight, out decimal amount, out decimal qty)
        {
            code = null;
            byWeight = false;
            amount = 0m;
            qty = 0m;
            string format = _sysSetSrv.GetSystemValByVarId("pos_plu_id_format", "0/0");
            decimal amtDivisor;
            switch (_sysSetSrv.GetSystemValByVarId("pos_plu_freshamt", "2"))
            {
                case "0": amtDivisor = 1m; break;
                case "1": amtDivisor = 10m; break;
                case "3": amtDivisor = 1000m; break;
                default: amtDivisor = 100m; break;
            }
            bool weightFormat = format.Length > 2 && format.IndexOf('/') > 0 && format.Substring(0, 1) == "1";
            int weightDigits = 0;
            int length = label.Length;
            if (weightFormat)
            {
                int.TryParse(format.Substring(2), out weightDigits);
                length -= weightDigits - 5;
            }
            if (prefix.Length >= 7)
                return false;

            if (length == 13 && weightFormat)
            {
                int codeLength = label.Length - prefix.Length - weightDigits - 1;
                if (weightDigits <= 0 || codeLength <= 0)
                    return false;
                byWeight = true;
                code = label.Substring(prefix.Length, codeLength);
                return decimal.TryParse(label.Substring(prefix.Length + codeLength, weightDigits), out qty);
            }
            if (length == 13)
            {
                code = label.Substring(prefix.Length, 7 - prefix.Length);
                if (!decimal.TryParse(label.Substring(7, 5), out amount))
                    return false;
                amount = amount / amtDivisor;
                return true;
            }
            if (length == 18 && label.Length >= 17)
            {
                byWeight = true;
                code = label.Substring(prefix.Length, 7 - prefix.Length);
                if (!decimal.TryParse(label.Substring(7, 5), out amount) || !decimal.TryParse(label.Substring(12, 5), out qty))
                    return false;
                amount = amount / amtDivisor;
                return amount > 0 && qty > 0;
            }
            return false;
        }
    }
}
