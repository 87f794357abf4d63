using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// PreStockHelp
    /// </summary>
    public class PreStockHelp
    {
    
        public string item_no { get; set; }

        public decimal? preStock_Qty { get; set; }

        public decimal? stock_qty { get; set; }
    }
}
