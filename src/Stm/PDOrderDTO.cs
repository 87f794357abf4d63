using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A stock-take in the list of sheets.
    /// </summary>
    public class PDOrderDTO
    {
    }
}
