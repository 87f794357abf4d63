using System;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The kinds of class lists the item-class lookup offers; the client sends the kind's value
    /// (see <see cref="EnumExtension.ValueString"/>).
    /// </summary>
    public enum EnumCls
    {
        SubCell = 1,
        Cell = 2,
        Service = 3,
        ColorPart = 4,
        Brand = 5,
        DCSubCell = 6
    }

    /// <summary>Transaction types whose supplier rules differ (DH_PayRecv: joint-venture payment on receipt).</summary>
    public enum EnumTransType
    {
        DH_PayRecv
    }

    /// <summary>Delivery places; bound: the supplier must be granted to the receiving branch.</summary>
    public enum EnumDeliverPlace
    {
        bound
    }

    public static class EnumExtension
    {
        /// <summary>The enum member's number as text (EnumCls.Brand gives "5").</summary>
        public static string ValueString(this Enum value)
        {
            return Convert.ToInt32(value).ToString();
        }
    }
}
