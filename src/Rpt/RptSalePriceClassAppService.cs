/*
 * Builds a sale-price-band report grouped by item class. It runs one SQL batch that executes
 * pr_rpt_item_prcspt_analyse in 'rpt_itemcls' mode and then reads the global temporary table
 * ##RptSalePriceAnalysis. Query adds paging parameters, wraps GetSqlString in a CTE, numbers the
 * filtered rows and returns the requested page through Entity Framework's raw SQL query.
 * CreateReportSum passes a sum flag instead and reads one row of count and sums on its own
 * connection under a read-uncommitted transaction. Each call builds a new parameter list, and the
 * two methods share no state.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Data.SqlClient;
using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Infrastructure;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalePriceClassAppService : BaseReportAppService<RptSalePriceClassDTO>
    {
        /// <summary>
        /// Returns item_clsno and item_clsname under their own names. The method's parameters are
        /// not used.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            var strSql = @"
                select item_clsno, item_clsname, col_split, sale_amt, sale_qty, avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate, flow_id , kb_sale_amt,item_count  from ##RptSalePriceAnalysis  
                ";
            return strSql;
        }

        /// <summary>
        /// Query orders by flow_id when the caller's sort name is empty or rejected.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }
       
        /// <summary>
        /// Appended after COUNT(1) in CreateReportSum. Each alias becomes a column of the summary
        /// row, and the rate columns are not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " sum(sale_amt)sale_amt, sum(sale_qty)sale_qty, sum(avg_profit_amt)avg_profit_amt, sum(kb_sale_amt)kb_sale_amt,sum(item_count)item_count ";
        }


        protected override string GetSPSqlString()
        {
            // The thirteen arguments are matched by position, with the literal mode string first,
            // so this order must line up with the procedure. Nine values come from GetSPParams and
            // three from the callers.
            var strSql = " Exec pr_rpt_item_prcspt_analyse 'rpt_itemcls',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@sumFlag,@beginPosition,@endPosition ";
            return strSql;
           
        }
        
        /// <summary>
        /// A text filter that is present and non-blank after trimming becomes a prefix pattern; for
        /// example, an item_clsno of "03 " becomes "03%". A missing or blank filter is sent as
        /// DBNull.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions,DateTime? time,string currentOperId,string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime start = new DateTime(1900, 1, 1, 0, 0, 0); //期初日,未设置为1900-01-01 00:00:00
            DateTime end = new DateTime(9999, 1, 1, 0, 0, 0); //期末日,未设置为9999-01-01 00:00:00
            // Checking the trimmed string first means a blank beginDate keeps the default start
            // instead of being converted.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null) start = d.Value ;
            }
            // The date format sends the start as a day only.
            paramList.Add(new SqlParameter("@dt_begin", start.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                // An end date of today or later uses the supplied time if there is one; otherwise
                // the end is 23:59:59 of that day. Both callers below pass null for time, so they
                // always get the second branch.
                if (d != null)
                {
                    //判断结束日期是当前日期时,时间取服务器时间
                    if (DateTime.Compare(d.Value,DateTime.Now.Date) >= 0 && time != null)
                        end = time.Value;
                    else
                        end = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            // Formatting as yyyy-MM-dd discards the time computed above.
            paramList.Add(new SqlParameter("@dt_end", end.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                paramList.Add(new SqlParameter("@branch_no", DBNull.Value));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                paramList.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                paramList.Add(new SqlParameter("@item_brand", DBNull.Value));
            }
            //款号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                paramList.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                paramList.Add(new SqlParameter("@branch_area", DBNull.Value));
            }
            paramList.Add(new SqlParameter("@oper_id", currentOperId));
            // There is no ContainsKey check here, so the conditions must hold split_saleprice or
            // the indexer throws KeyNotFoundException.
            paramList.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>()));
            return paramList;
        }
        /// <summary>
        /// Runs the procedure and the paged select as one batch. Rows with rn from beginPosition to
        /// endPosition inclusive are returned.
        /// </summary>
        public override List<RptSalePriceClassDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {            
            //先执行存储过程
            var spSqlString = GetSPSqlString();
            var spSqlParams = GetSPParams(conditions,null,currentOperId,currentBranchNo,isAreaLogin,currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // A null position is sent to the procedure as "0". The outer SELECT applies only the
            // positions that are not null.
            spSqlParams.Add(new SqlParameter("@beginPosition", beginPosition != null ? beginPosition.Value.ToString() : "0"));
            spSqlParams.Add(new SqlParameter("@endPosition", endPosition != null ? endPosition.Value.ToString() : "0"));
            spSqlParams.Add(new SqlParameter("@sumFlag", DBNull.Value));
            var mySqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var mySqlParams = GetParams(conditions,time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            // The text returned by GridFilter.Checked is inserted into the WHERE clause after AND,
            // not bound as a parameter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(mySqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            int start = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int offset = beginPosition != null && endPosition != null ? endPosition.Value - beginPosition.Value + 1 : -1;
            //构建SQL语句
            var sortColumn = defaultSort;
            // Only names made of letters, digits and underscores replace flow_id as the sort
            // column.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortColumn = sort;
            // For example, with sort empty and positions 1 and 50, the batch orders by flow_id
            // with no direction keyword and returns rn 1 through 50. If only endPosition is given,
            // the page starts at the first row.
            var strSql = $@"{spSqlString}; WITH det AS({mySqlString}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {sortColumn} {(!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "")}) AS rn, * FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? $"AND {filter}" : "")} ) SELECT * FROM ret WHERE 1=1  {(beginPosition != null ? $" AND rn >= {beginPosition.Value}" : "")} {(endPosition != null ? $" AND rn <= {endPosition.Value}" : "")}";
            // Only the procedure's parameters are bound, and ToList executes the batch.
            DbRawSqlQuery<RptSalePriceClassDTO> result = this.Repository.Database.SqlQuery<RptSalePriceClassDTO>(strSql, spSqlParams.ToArray());
            List<RptSalePriceClassDTO> list = result.ToList();
            return list;
        }

        //执行带sum的查询语句
        public override ReportSumDTO<RptSalePriceClassDTO> CreateReportSum(Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Counts and sums the filtered rows with no paging. If the result is empty, res stays
            // at its defaults.
            ReportSumDTO<RptSalePriceClassDTO> res = new ReportSumDTO<RptSalePriceClassDTO>();

            var spSqlString = GetSPSqlString();
            var spSqlParams = GetSPParams(conditions,null,currentOperId,currentBranchNo,isAreaLogin,currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            spSqlParams.Add(new SqlParameter("@beginPosition",DBNull.Value));
            spSqlParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            // Positions are DBNull and @sumFlag is 1, unlike Query.
            spSqlParams.Add(new SqlParameter("@sumFlag",1));
            var mySqlString = GetSqlString(conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo);
            var mySumSqlString = GetSumSqlString();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(mySqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // total comes from the same filtered CTE that Query pages, so it matches the rows
            // reachable by paging.
            var strSql = $@"{spSqlString}; WITH det AS({mySqlString}) SELECT COUNT(1) AS total {(!string.IsNullOrEmpty(mySumSqlString) ? "," + mySumSqlString : "")} FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? $"AND {filter}" : "")}";

            // Uses its own SqlConnection from the repository's connection string, so the
            // transaction below covers only this batch.
            SqlConnection conn = new SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }
            //事务隔离级别为：未提交读
            SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

            try
            {
                SqlCommand comm = new SqlCommand(strSql, conn, trans);
                //设置查询超时时间为10分钟
                comm.CommandTimeout = 600;
                //执行带参数的sql语句
                comm.Parameters.AddRange(spSqlParams.ToArray());
                System.Data.DataTable table = new System.Data.DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(comm);
                adapter.Fill(table);
                // Only the first row is used, since the query returns one aggregate row.
                if (table != null && table.Rows.Count > 0)
                {
                    System.Data.DataRow row = table.Rows[0];
                    //获取total
                    res.total = row["total"].TryInt();
                    //设置合计域的值
                    SyncPropertyValue(res.row, row);
                    // Setting level after SyncPropertyValue makes it 0 regardless of what that
                    // call filled in.
                    res.row.level = 0;
                }

                trans.Commit();

                res.time = DateTime.Now;
                return res;
            }
            catch (Exception err)
            {
                // Any failure rolls back and is rethrown. The finally block then disposes the
                // transaction and closes the connection.
                trans.Rollback();
                throw err;
            }
            finally
            {
                if(trans != null) trans.Dispose();
                conn.Close();
            }
        }
    }
}
