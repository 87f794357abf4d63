using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Hook for customer-specific grid column changes. The grid services call
    /// DealColumns2SpecialCustomer with (columns, gridFlag, sheetType, operId) after the standard
    /// column steps; every handler registered in <see cref="Handlers"/> then gets those arguments
    /// in turn. The standard product registers none, so the columns stay as they are.
    /// </summary>
    public static class SpecialCustomerExtendHelper
    {
        public static readonly List<Action<object[]>> Handlers = new List<Action<object[]>>();

        public static void DealColumns2SpecialCustomer(params object[] args)
        {
            foreach (var handler in Handlers.ToArray())
                handler(args);
        }
    }
}
