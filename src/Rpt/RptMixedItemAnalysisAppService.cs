/*
 * Runs the mixed item analysis report by calling the stored procedure pr_rpt_mixeditem_analysis
 * and mapping its output to RptMixedItemAnalysisDTO rows. QueryItems reads the operator id, date
 * range, supplier, brand, item number and sort order from a JSON condition dictionary and binds
 * them as typed SQL parameters. The procedure must return a paging table followed by a data table.
 * The paging row is written back through pageIndex, pageCount and total, so the caller learns the
 * page actually served. The constructor reads the query day range once from the base class's
 * setting service and exposes it through QueryDayRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMixedItemAnalysisAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// 查询的时间跨度（以天计）
        /// </summary>
        private int _queryDayRange;

        public RptMixedItemAnalysisAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
            // Read once at construction, so a later change to the report day range setting only
            // reaches instances created after it.
            this._queryDayRange = base.SysSettingSrv.ReportQueryDayRange();
        }

        public int QueryDayRange
        {
            get
            {
                return this._queryDayRange;
            }
        }
        /// <summary>
        /// 实体类转换
        /// </summary>
        private ItemClassDTO Convert(t_bd_item_cls c)
        {
            // id keeps the raw class number while name uses the trimmed one, e.g. item_clsno "01 "
            // and name "Food" give id "01 " and name "[01 ]" trimmed to "[01]Food". A parent that
            // is null, blank or the literal text "NULL" becomes "", marking a root class; any
            // other parent is kept untrimmed.
            ItemClassDTO sid = new ItemClassDTO()
            {
                id = c.item_clsno,
                name = "[" + c.item_clsno.Trim() + "]" + c.item_clsname,
                pid = (c.cls_parent == null || string.IsNullOrEmpty(c.cls_parent.Trim()) || c.cls_parent.Trim() == "NULL") ? "" : c.cls_parent
            };
            return sid;
        }
        /// <summary>
        /// 得到商品分页列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageCount">返回的总页数</param>
        /// <param name="total">返回的总条数</param>
        /// <returns>返回一个列表，若未查询到任意一条数据则返回一个空列表</returns>
        public List<RptMixedItemAnalysisDTO> QueryItems(Dictionary<string, JToken> conditions, string item_clsno, int pageSize, ref int pageIndex, out int? pageCount, out int? total)
        {
            List<RptMixedItemAnalysisDTO> list = new List<RptMixedItemAnalysisDTO>();
            try
            {
                // Each key is optional and falls back to a default when absent. Both dates default
                // to "1900-01-01", so a request without dates sends the same day as both bounds.
                string currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
                string currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
                bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;
                string currentOperId = conditions.ContainsKey("currentOperId") ? conditions["currentOperId"].ToObject<string>() : "";
                string currentBranchNo = conditions.ContainsKey("currentBranchNo") ? conditions["currentBranchNo"].ToObject<string>() : "";

                #region 查询条件
                //开始日期
                string begin_date = conditions.ContainsKey("begin_date") ? conditions["begin_date"].ToObject<DateTime>().ToString("yyyy-MM-dd") : "1900-01-01";
                //结束日期
                string end_date = conditions.ContainsKey("end_date") ? conditions["end_date"].ToObject<DateTime>().ToString("yyyy-MM-dd") : "1900-01-01";
                //供应商
                string supcust_no = conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>() : "";
                //品牌
                string item_brand = conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "";
                //商品编号-或语句
                string item_no = conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "";
                //排序
                string orderby = conditions.ContainsKey("orderby") ? conditions["orderby"].ToObject<string>() : "";
                #endregion
                // An item number takes priority over the category argument: when item_no is given,
                // item_clsno is blanked so that only the item filter reaches the procedure.
                if (!string.IsNullOrEmpty(item_no))
                {
                    item_clsno = "";
                }

                StringBuilder builder = new StringBuilder();
                // The procedure's arguments are passed by name, so their order here need not match
                // the procedure's declaration. Every value is bound through the parameters below
                // rather than written into the text.
                builder.Append(@"exec pr_rpt_mixeditem_analysis 
									@oper_id=@oper_id,@begin_date=@begin_date,@end_date=@end_date, @item_clsno=@item_clsno,@supcust_no=@supcust_no,@item_brand=@item_brand,@item_no=@item_no,
									@pageSize=@pageSize,@pageIndex=@pageIndex,@orderby=@orderby;");
                // The command gets its own connection built from the repository's connection
                // string. SqlDataAdapter.Fill opens a closed connection and closes it again
                // afterwards.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                        builder.ToString(),
                        new System.Data.SqlClient.SqlConnection(this.Repository.Database.Connection.ConnectionString));
                // 360 seconds, far above the 30-second SqlCommand default, so long report runs are
                // not cut off.
                cmd.CommandTimeout = 360;
                // Each VarChar parameter declares a maximum size, and a longer string is cut to
                // that size when sent, e.g. an operator id longer than 6 characters.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@oper_id", System.Data.SqlDbType.VarChar, 6) { Value = currentOperId });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@begin_date", System.Data.SqlDbType.VarChar, 10) { Value = begin_date });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@end_date", System.Data.SqlDbType.VarChar, 10) { Value = end_date });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) { Value = item_clsno });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@supcust_no", System.Data.SqlDbType.VarChar, 8) { Value = supcust_no });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@item_brand", System.Data.SqlDbType.VarChar, 20) { Value = item_brand });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20) { Value = item_no });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@pageSize", System.Data.SqlDbType.Int, 20) { Value = pageSize });
                // This sends the page the caller asked for. The ref variable is overwritten later
                // with the page number the procedure reports.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@pageIndex", System.Data.SqlDbType.Int, 20) { Value = pageIndex });
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@orderby", System.Data.SqlDbType.VarChar, 30) { Value = orderby });
                System.Data.DataSet dataset = new System.Data.DataSet();
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                adapter.Fill(dataset);
                // Table 0 carries the paging information and table 1 carries the rows, so fewer
                // than two result sets is reported as an error instead of being returned as an
                // empty page.
                if (dataset == null || dataset.Tables.Count < 2)
                {
                    throw new NullReferenceException(string.Format("存储过程【{0}】返回的数据结果不正确！", "pr_rpt_mixeditem_analysis"));
                }
                System.Data.DataTable pageTadatable = dataset.Tables[0];
                // Table 0 must have at least one row with all four paging columns; only its first
                // row is read.
                if (pageTadatable.Rows.Count < 1 || !pageTadatable.Columns.Contains("page_index") || !pageTadatable.Columns.Contains("page_size") ||
                    !pageTadatable.Columns.Contains("page_count") || !pageTadatable.Columns.Contains("total"))
                {
                    throw new NullReferenceException(string.Format("存储过程【{0}】返回的页面数据不正确！", "pr_rpt_mixeditem_analysis"));
                }
                System.Data.DataRow row = pageTadatable.Rows[0];
                // total and pageCount reach the caller through out parameters, and pageIndex
                // through ref.
                total = SIString.TryInt(row["total"]);
                pageCount = SIString.TryInt(row["page_count"]);
                pageSize = SIString.TryInt(row["page_size"]);
                pageIndex = SIString.TryInt(row["page_index"]);
                System.Data.DataTable datatable = dataset.Tables[1];
                // The base class's ToList converts the rows of table 1 into the DTO list that is
                // returned.
                list = this.ToList<RptMixedItemAnalysisDTO>(datatable);
                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// 商品综合分析报表的数据结构类
    /// </summary>
    public class RptMixedItemAnalysisDTO
    {
        /// <summary>
        /// 行号
        /// </summary>
        public decimal? row_id { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品图片
        /// </summary>
        public string item_picture { get; set; }

        /// <summary>
        /// 销售数量合计
        /// </summary>
        public decimal? sale_qty_sum { get; set; }

        /// <summary>
        /// 月销售数量
        /// </summary>
        public decimal? sale_qty_month { get; set; }
        /// <summary>
        /// 订货量
        /// </summary>
        public decimal? order_qty { get; set; }
        /// <summary>
        /// 门店库存
        /// </summary>
        public decimal? stock_qty_branch { get; set; }
        /// <summary>
        /// 中心库存
        /// </summary>
        public decimal? stock_qty_garritix { get; set; }
        /// <summary>
        /// 库存合计
        /// </summary>
        public decimal? stock_qty_sum { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? item_date { get; set; }
    }
}
