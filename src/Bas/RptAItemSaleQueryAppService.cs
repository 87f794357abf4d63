/*
 * Supplies the item sale report's query pieces through overrides of BaseGroupReportAppService. It
 * provides the aggregate SQL for the four summed columns, SQL parameters built from the JSON query
 * conditions, grouping and ordering by sell_way, and a default sort. A parameter is produced only
 * for a condition that is present and not blank after trimming. Most text conditions get a
 * trailing % so they act as prefix patterns. Date bounds get fallbacks and an end-of-day
 * adjustment.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptAItemSaleQueryAppService : BaseGroupReportAppService<RptAItemSaleQueryDTO>
    {
        #region 构建Sql串
        protected override string GetSumSqlString()
        {
            // The aggregate list is a raw SQL fragment, and the embedded line break and spaces are
            // part of the string. Its four aliases match the keys returned by GetSumDictionary.
            string sumSqlStr = "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\n                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
            return sumSqlStr;
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each key is a report column name mapped to the SUM expression that produces it,
            // covering the same four columns as the SQL fragment above.
            Dictionary<string, SumExpression> sumDic = new Dictionary<string, SumExpression>()
            {
                { "sale_qty",new SumExpression("SUM(sale_qty)")},
                { "sale_amt",new SumExpression("SUM(sale_amt)")},
                { "source_amt",new SumExpression("SUM(source_amt)")},
                { "in_amt",new SumExpression("SUM(in_amt)")}
            };
            return sumDic;
        }
        #endregion

        #region 设置Conditions
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            //  设置传入参数
            DateTime? beginDate;    //  开始日期
            DateTime? endDate;      //  结束日期
            // A date parameter is added only when the key exists and its string form is non-empty
            // after trimming; otherwise no @beginDate is sent at all.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to a null date, the lower bound falls back to 1900-01-01
                // 00:00:00, so effectively every earlier-dated row passes.
                DateTime startTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    startTime = (DateTime)beginDate;
                paraList.Add(new SqlParameter("@beginDate", startTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound for an end value that converts to null, so the filter keeps
                // everything up to year 9999.
                DateTime endtTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    DateTime datetime = (DateTime)endDate;
                    var todayTime = DateTime.Now;
                    // An end date compared against today's midnight decides the bound. If it is
                    // today or later and a query time was passed, that exact time becomes the
                    // bound. Otherwise 23:59:59 is added to the end date, so an end date at 00:00
                    // covers the whole of that day. Any time part already on the end date is kept
                    // and shifted as well.
                    if (DateTime.Compare(datetime, todayTime.Date) >= 0 && time != null)
                    {
                        // 结束日期为今天或者晚于今天，应为过今天的数据(处理例如：时间类型为 28日 23:59:59.345 的数据,本应被过滤)
                        endtTime = (DateTime)time;
                    }
                    else
                    {
                        // 结束日期早于今天，或未传入查询时间
                        endtTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Once the key is present and non-blank, @endDate is always added, whichever
                // branch set its value.
                paraList.Add(new SqlParameter("@endDate", endtTime));
            }
            //  流水单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The appended % turns the trimmed sheet number into a prefix pattern for a LIKE
                // comparison. For example, a value of "S01" matches every sheet number starting
                // with S01.
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            //  门市编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //  商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //  商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            //  商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //  商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //  供货商编码
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            //  操作员编码
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //  业务员编码
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            //  会员卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            //  销售方式：销售、退货
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Sale type is passed trimmed but without %, so it must match exactly.
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            //  收银机号
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The POS number is also passed without %, so it is an exact match rather than a
                // prefix match.
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            //  商品条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The barcode is a prefix match like the other code fields; a partial barcode
                // matches every barcode that begins with it.
                paraList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            //  门市类别
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // An empty or all-blank conditions dictionary yields an empty list, so no filter
            // parameters reach the query.
            return paraList;
        }
        #endregion

        #region 执行联合查询
        protected override List<string> GetGroupByFields()
        {
            // Results are grouped by sell_way only, so the sums above are computed separately for
            // sales and for returns.
            List<string> groupByList = new List<string>() { "sell_way" };
            return groupByList;
        }

        protected override List<string> GetSelectGroupByFields()
        {
            // The selected group columns mirror the GROUP BY list and must stay in step with it.
            List<string> selectGroupByFields = new List<string>() { "sell_way" };
            return selectGroupByFields;
        }

        protected override List<string> GetOrderByFields()
        {
            // Grouped rows are ordered by sell_way descending.
            List<string> orderByList = new List<string>() { "sell_way desc" };
            return orderByList;
        }
        #endregion

        #region default sort field

        /// <summary>
        /// 得到默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort() {
            // The default sort uses the same sell_way order and adds flow_no to order rows within
            // each sale type.
            return "sell_way desc ,flow_no";
        }

        #endregion
    }
}
