using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A pre-count sheet in the list of sheets.
    /// </summary>
    public class YPOrderDTO
    {
    }
}
