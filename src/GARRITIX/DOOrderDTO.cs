using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DOOrderDTO
    /// </summary>
    public class DOOrderDTO
    {
    }
}
