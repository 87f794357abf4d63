/*
 * Response from the server that carries the server's date, plus extra information as a list of
 * dictionaries keyed and valued by object.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class ServerDateInfoResponse : ApiResponse
    {
        /// <summary>
        /// 服务器日期
        /// </summary>
        public DateTime server_date { get; set; }
        /// <summary>
        /// 其他信息
        /// </summary>
        public List<Dictionary<object, object>> dic { get; set; }
    }
}
