using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Row of the phone stock warning report. The quantity, amount and bound members are nullable,
    /// so a row can carry no value for them. stock_flag holds the stock state as text.
    /// </summary>
    public class MRptWarnStockDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { set; get; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { set; get; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { set; get; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { set; get; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { set; get; }

        /// <summary>
        /// 库存余额
        /// </summary>
        public decimal? stock_amt { set; get; }

        /// <summary>
        /// 最小值
        /// </summary>
        public decimal? min_qty { set; get; }

        /// <summary>
        /// 最大值
        /// </summary>
        public decimal? max_qty { set; get; }

        /// <summary>
        /// 库存状态
        /// </summary>
        public string stock_flag { set; get; }
    }
}
