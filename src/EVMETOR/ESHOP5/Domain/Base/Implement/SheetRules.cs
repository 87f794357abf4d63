using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Base.Implement
{
    /// <summary>
    /// The content checks the sheet validators share. Each returns false with the message in err
    /// and the failing field (and line) in focus.
    /// </summary>
    public static class SheetRules
    {
        /// <summary>
        /// A head field that must be filled in.
        /// </summary>
        public static bool Required(string value, string field, string message, ref string err, FocusHelper focus)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return true;
            err = message;
            SetFocus(focus, field, null);
            return false;
        }

        /// <summary>
        /// A head amount or quantity that may not be negative.
        /// </summary>
        public static bool NotNegative(decimal? value, string field, string title, ref string err, FocusHelper focus)
        {
            if (!(value < 0))
                return true;
            err = string.Format("{0}不能为负数！", title);
            SetFocus(focus, field, null);
            return false;
        }

        /// <summary>
        /// The two branches of a transfer differ.
        /// </summary>
        public static bool DifferentBranches(string branchNo, string otherBranchNo, ref string err, FocusHelper focus)
        {
            if (branchNo == null || otherBranchNo == null || branchNo.Trim() != otherBranchNo.Trim())
                return true;
            err = "调出机构与调入机构不能相同！";
            SetFocus(focus, "d_branch_no", null);
            return false;
        }

        /// <summary>
        /// The sheet has at least one line.
        /// </summary>
        public static bool HasLines<TDetail>(List<TDetail> details, ref string err)
        {
            if (details != null && details.Count > 0)
                return true;
            err = "单据明细为空，请录入商品！";
            return false;
        }

        /// <summary>
        /// Every line names its item and has no negative quantity or price. A line whose quantity
        /// is zero passes: the sheet services drop such lines when the sheet is approved.
        /// qty and price may be null when the sheet has no such column; qtyField and priceField
        /// name the columns for the focus.
        /// </summary>
        public static bool ItemLines<TDetail>(List<TDetail> details, Func<TDetail, string> itemNo,
            Func<TDetail, decimal?> qty, Func<TDetail, decimal?> price, ref string err, FocusHelper focus,
            string qtyField = "real_qty", string priceField = "valid_price")
        {
            if (!HasLines(details, ref err))
                return false;
            for (int i = 0; i < details.Count; i++)
            {
                TDetail line = details[i];
                string item = itemNo(line);
                if (string.IsNullOrWhiteSpace(item))
                {
                    err = string.Format("第{0}行商品编码为空！", i + 1);
                    SetFocus(focus, "item_no", i);
                    return false;
                }
                if (qty != null && qty(line) < 0)
                {
                    err = string.Format("第{0}行商品[{1}]数量不能为负数！", i + 1, item.Trim());
                    SetFocus(focus, qtyField, i);
                    return false;
                }
                if (price != null && price(line) < 0)
                {
                    err = string.Format("第{0}行商品[{1}]价格不能为负数！", i + 1, item.Trim());
                    SetFocus(focus, priceField, i);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An amount or price of a line that may not be negative; field names the column.
        /// </summary>
        public static bool NotNegative<TDetail>(List<TDetail> details, Func<TDetail, decimal?> value, string field,
            string title, ref string err, FocusHelper focus)
        {
            if (details == null)
                return true;
            for (int i = 0; i < details.Count; i++)
            {
                if (value(details[i]) < 0)
                {
                    err = string.Format("第{0}行{1}不能为负数！", i + 1, title);
                    SetFocus(focus, field, i);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every line fills in the given column (a code, a card, an account ...).
        /// </summary>
        public static bool LinesFilled<TDetail>(List<TDetail> details, Func<TDetail, string> value, string field,
            string title, ref string err, FocusHelper focus)
        {
            if (!HasLines(details, ref err))
                return false;
            for (int i = 0; i < details.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(value(details[i])))
                {
                    err = string.Format("第{0}行{1}为空！", i + 1, title);
                    SetFocus(focus, field, i);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A period whose start, when both ends are given, is not after its end.
        /// </summary>
        public static bool Period(DateTime? start, DateTime? end, string field, ref string err, FocusHelper focus)
        {
            if (start.HasValue && end.HasValue && start.Value.Date > end.Value.Date)
            {
                err = "开始日期不能大于结束日期！";
                SetFocus(focus, field, null);
                return false;
            }
            return true;
        }

        private static void SetFocus(FocusHelper focus, string field, int? row)
        {
            if (focus != null)
                focus.Focus(field, row);
        }
    }
}
