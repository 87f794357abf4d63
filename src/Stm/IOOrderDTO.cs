using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An in/out sheet in the list of sheets.
    /// </summary>
    public class IOOrderDTO
    {
    }
}
