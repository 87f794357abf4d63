using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// OntheWayStockModel
    /// </summary>
    public class OntheWayStockModel
    {
    
        public string item_no { get; set; }

        public decimal? on_the_way_stock { get; set; }
    }
}
