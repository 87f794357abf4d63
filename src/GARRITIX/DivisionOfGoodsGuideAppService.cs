/*
 * Runs the goods-division guide lookup against SQL Server. Query sends one batch that first
 * executes a stored procedure and then selects from the global temporary table ##temp_master, with
 * ROW_NUMBER paging, sorting and an optional grid filter, and maps the rows to
 * DivisionOfGoodsOrderDTO. The isFenHuo condition decides which of the two procedures runs.
 * GetParams supplies the argument values and gives every procedure placeholder either a value or a
 * default, while GetSPParams builds a sparse list that Query consults only for that procedure
 * choice. The DataTable overload of QueryBTDetails makes the same procedure choice through ADO.NET
 * and returns its first result table.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using System.Data;
using System.Data.Entity.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 分货实现
    /// </summary>
    public partial class DivisionOfGoodsGuideAppService : BaseAppService
    {
        /// <summary>
        /// Set by the constructor to a new SysSettingService, so each instance of this service
        /// holds its own copy.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        public DivisionOfGoodsGuideAppService()
        {
            _sysSetSrv = new SysSettingService();
        }

        #region 提供给其他应用的接口

        /// <summary>
        /// 查询配货指引 sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public List<DivisionOfGoodsOrderDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {


            string sqlSP = GetSPSqlString();
            var procSqlParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            
            // These parameters are used only to read @isFenHuo. GetSPParams stores that value as
            // the caller's trimmed text and adds it only when the condition is present and not
            // blank.
            SqlParameter isFenHuoParam = procSqlParams.FirstOrDefault(a => a.ParameterName == "@isFenHuo");
            if (isFenHuoParam != null)
            {
                // Compares raw text, so only "true" in any letter case switches to
                // pr_create_divisionofgoodinfo. A value such as "1" keeps the default procedure
                // here.
                if (string.Equals(isFenHuoParam.Value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
                {
                    sqlSP = GetSPSqlStrings();
                }
            }

            // Both Get…SqlString methods return constant text, so this guard only matters if they
            // are overridden to return nothing.
            if (string.IsNullOrEmpty(sqlSP))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }


            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            // These are the parameters actually sent with the batch. They must cover every @ name
            // in both the Exec text and the select text.
            List<SqlParameter> sqlParams = GetParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            
            string defaultSort = GetDefaultSort();
            //解析过滤条件,条件暂时就写在where里面吧
            string filter = string.Empty;
            // The grid filter string is passed through GridFilter.Checked and later inlined as raw
            // SQL after AND inside the ret CTE, not as a parameter.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int p = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int n = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            // Any sort text containing characters other than letters, digits, underscore,
            // whitespace, comma or dot is dropped, and the default order is used instead.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,.]+$")) sort = null;
            string sortField = defaultSort;
            // When the caller gives no sort, the default is used and no direction is appended,
            // because the default text already carries "asc" per column.
            if (!string.IsNullOrEmpty(sort)) sortField = sort;
            // Builds the batch as: procedure call; ARITHABORT ON; a det CTE for the select, then a
            // ret CTE that numbers rows from 1 in sort order and applies the filter, then the page
            // bounds on rn. For example, sort "item_name", asc false, begin 21, end 40 gives ORDER
            // BY item_name DESC and keeps rn 21 to 40. A single bound still applies on its own.
            string selectSql = string.Format("{0}; set ARITHABORT ON;  WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                                   
                                  sqlSP,
                                  sql,
                                  sortField,
                                  !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                                  !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                                  beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                                  endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");


            // The read runs under READ UNCOMMITTED on the repository's own connection, so the
            // procedure call and the select share one transaction.
            var ts =  Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

            try
            {
                // Columns in the select must match DivisionOfGoodsOrderDTO property names for the
                // mapping to fill them.
                DbRawSqlQuery<DivisionOfGoodsOrderDTO> qry = Repository.Database.SqlQuery<DivisionOfGoodsOrderDTO>(selectSql, sqlParams.ToArray());

                // ToList runs the query now, so all rows are read before the commit below.
                List<DivisionOfGoodsOrderDTO> result = qry.ToList();

                // Commits only after the full result has been read.
                ts.Commit();

                return result;
            }
            catch (Exception ex)
            {
                // Any failure in execution or mapping rolls back before the exception propagates.
                // The finally block disposes the transaction in both paths.
                ts.Rollback();
                throw ex;
            }
            finally { if (ts != null) ts.Dispose(); }
        }

        #endregion

        /// <summary>
        /// 查询sql字符串
        /// </summary>
        protected string GetSPSqlString()
        {
            // The positional argument order must match the procedure's parameter order. Each @
            // name here is bound from GetParams by name.
            string strSql = " Exec pr_create_divisionofgoods @d_branch_no,@branch_no,@beginDate,@endDate,@isValid,@item_no,@item_clsno,@isCommit,@isBT,@isCondition  ";
            return strSql;
        }
        /// <summary>
        /// 查询sql字符串
        /// </summary>
        protected string GetSPSqlStrings()
        {
            // Same arguments as the default procedure minus @isCondition, which GetParams still
            // supplies but this text does not reference.
            string strSql = " Exec pr_create_divisionofgoodinfo @d_branch_no,@branch_no,@beginDate,@endDate,@isValid,@item_no,@item_clsno,@isCommit,@isBT ";
            return strSql;
        }


        /// <summary>
        /// 有存储过程的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike GetParams, this list adds most conditions only when they are present and
            // non-blank, so it may lack names that the Exec text uses.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Fixed far-past and far-future bounds are used when no begin or end date is given.
            DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? beginTime;
            // A begin date that is not blank but converts to null leaves the default lower bound
            // in place.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime.HasValue)
                    minDate = beginTime.Value;
            }
            sqlParams.Add(new SqlParameter("@beginDate", minDate));

            // A blank or missing end date keeps the far-future default.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime.HasValue)
                {
                    var select = endTime.Value;
                    var now = DateTime.Now;
                    // If the chosen end day is today or later and the caller passed time, that
                    // instant becomes the upper bound. Otherwise the end day is widened to
                    // 23:59:59, so midnight of day D becomes D 23:59:59.
                    if (DateTime.Compare(select, now.Date) >= 0 && time.HasValue)
                    {
                        maxDate = time.Value;
                    }
                    else
                    {
                        // The time of day already in endDate is kept and 23:59:59 is added to it,
                        // so the widening assumes a date with a midnight time.
                        now = endTime.Value;
                        now = now.AddHours(23);
                        now = now.AddMinutes(59);
                        maxDate = now.AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", maxDate));

            // These conditions are copied as trimmed strings with no defaults. A missing key
            // simply leaves that parameter out.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("isValid") && !string.IsNullOrEmpty(conditions["isValid"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isValid", conditions["isValid"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("isCommit") && !string.IsNullOrEmpty(conditions["isCommit"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isCommit", conditions["isCommit"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("isBT") && !string.IsNullOrEmpty(conditions["isBT"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isBT", conditions["isBT"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("isFenHuo") && !string.IsNullOrEmpty(conditions["isFenHuo"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isFenHuo", conditions["isFenHuo"].ToObject<string>().Trim()));
            }
            // isCondition is converted through bool to "1" or "0". A non-blank value that is not a
            // boolean makes ToObject<bool> throw.
            if (conditions.ContainsKey("isCondition") && !string.IsNullOrEmpty(conditions["isCondition"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isCondition", conditions["isCondition"].ToObject<bool>() ? "1" : "0"));
            }

            return sqlParams;
        }

        /// <summary>
        /// 查询sql字符串
        /// </summary>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Defaults to "0" when the condition is absent, which differs from GetParams, where a
            // missing isBT becomes "1".
            string isBT = "0";
            if (conditions.ContainsKey("isBT") && !string.IsNullOrEmpty(conditions["isBT"].ToObject<string>().Trim()))
            {
                isBT = conditions["isBT"].ToObject<string>().Trim();
            }

            string strSql = "";

            // With isBT "1" the select text is empty, and Query rejects it.
            if (isBT == "1")
            {
                strSql = "";
            }
            else
            {
                // Reads the global temporary table ##temp_master and maps a null or '0' status to
                // 未分货 and '1' to 分货中. Other status values come out as NULL from the CASE.
                strSql = @"
                            select barcode_no,item_no,item_name,stock_qty,case isnull(status,'0') when '0' then '未分货' when '1' then '分货中' end as status
                            from ##temp_master
                           ";
            }


            // Collects AND clauses for each non-blank condition. The clauses refer to aliases q,
            // b, i and v.
            StringBuilder paraFilterSql = new StringBuilder();
            //配货日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND q.dt_operdate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND q.dt_operdate <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND b.branch_no like @branch_no");
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND i.item_brand like @item_brand");
            }

            /////查询参数
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND q.orderno like @sheet_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND i.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND v.card_no like @card_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraFilterSql.Append(" AND i.item_no like @item_no");
            }

            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                // The LIKE is reversed: a row matches when the supplied order_state starts with
                // the row's ch_state. For example, ch_state 'A' matches order_state 'AB'.
                paraFilterSql.Append(" AND @order_state like q.ch_state + '%'  ");
            }


            // Prefixes the clauses with WHERE 1=1 so each can start with AND. The result is empty
            // when no condition applied.
            string strFilter = paraFilterSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", paraFilterSql.ToString()) : "";

            // The selected template contains no {0} placeholder and no braces, so Format returns
            // it unchanged and strFilter does not appear in the result.
            string strSqlWhere = string.Format(strSql, strFilter);

            return strSqlWhere;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected string GetDefaultSort()
        {
            // Used as the ORDER BY inside ROW_NUMBER when the caller's sort is empty or rejected.
            return "barcode_no asc,item_no asc";
        }

        /// <summary>
        /// 构造查询条件参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">操作员编号</param>
        /// <param name="currentBranchNo">操作门店编号</param>
        /// <param name="isAreaLogin">是否为区域登录</param>
        /// <param name="currentAreaNo">区域编号</param>
        protected List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {

            // Every name the Exec texts use is added in every case, either from conditions or from
            // a default, so the procedure call always binds.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Same bounds as GetSPParams, with the same end-of-day rule below.
            DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? beginTime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTime.HasValue)
                    minDate = beginTime.Value;
            }
            sqlParams.Add(new SqlParameter("@beginDate", minDate));

            // Mirrors the end-date logic of GetSPParams, so both lists agree on @endDate.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                if (endTime.HasValue)
                {
                    var select = endTime.Value;
                    var now = DateTime.Now;
                    // DateTime.Now.Date is local midnight today, so an end date equal to today
                    // counts as current.
                    if (DateTime.Compare(select, now.Date) >= 0 && time.HasValue)
                    {
                        maxDate = time.Value;
                    }
                    else
                    {
                        // Past end days are stretched to 23:59:59 so the whole day is included.
                        now = endTime.Value;
                        now = now.AddHours(23);
                        now = now.AddMinutes(59);
                        maxDate = now.AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", maxDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            else
            {
                // Empty strings are sent for absent branch, item and class filters. What an empty
                // string means is left to the procedure.
                sqlParams.Add(new SqlParameter("@branch_no", ""));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim()));
            }
            else
            {
                // Without a d_branch_no condition the current branch is used. A null
                // currentBranchNo throws here.
                sqlParams.Add(new SqlParameter("@d_branch_no", currentBranchNo.Trim()));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_no", ""));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_clsno", ""));
            }
            // Converted through bool to "1" or "0"; absent or blank gives "0".
            if (conditions.ContainsKey("isValid") && !string.IsNullOrEmpty(conditions["isValid"].ToObject<string>().Trim()))
            {
                string isValid = "1";
                if (conditions["isValid"].ToObject<bool>())
                    isValid = "1";
                else
                    isValid = "0";
                sqlParams.Add(new SqlParameter("@isValid", isValid));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@isValid", "0"));
            }
            if (conditions.ContainsKey("isCommit") && !string.IsNullOrEmpty(conditions["isCommit"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isCommit", conditions["isCommit"].ToObject<string>().Trim()));
            }
            else
            {
                // Sent as SQL NULL when absent, not as an empty string.
                sqlParams.Add(new SqlParameter("@isCommit", DBNull.Value));
            }
            if (conditions.ContainsKey("isBT") && !string.IsNullOrEmpty(conditions["isBT"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isBT", conditions["isBT"].ToObject<string>().Trim()));
            }
            else
            {
                // Defaults to "1" when isBT is absent or blank.
                sqlParams.Add(new SqlParameter("@isBT", "1"));
            }

            // Normalised to "1" or "0", which is the form the DataTable overload compares against.
            if (conditions.ContainsKey("isFenHuo") && !string.IsNullOrEmpty(conditions["isFenHuo"].ToObject<string>().Trim()))
            {
                string isvipqnty = "1";
                if (conditions["isFenHuo"].ToObject<bool>())
                    isvipqnty = "1";
                else
                    isvipqnty = "0";
                sqlParams.Add(new SqlParameter("@isFenHuo", isvipqnty));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@isFenHuo", "0"));
            }

            // Same conversion as in GetSPParams, with a default of "0" when absent.
            if (conditions.ContainsKey("isCondition") && !string.IsNullOrEmpty(conditions["isCondition"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@isCondition", conditions["isCondition"].ToObject<bool>() ? "1" : "0"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@isCondition", "0"));
            }

            return sqlParams;
        }


        #region 分货详情

        /// <summary>
        /// 调拨明细
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<DivisionOfGoodsDetailDTO> QueryBTDetails(string barcodeNo, string itemNo, Dictionary<string, JToken> conditions, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Only ranges are checked: pageIndex must be at least 0 and pageSize greater than 0.
            // Null for either passes.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            //查询结果列表及总数
            List<DivisionOfGoodsDetailDTO> data = new List<DivisionOfGoodsDetailDTO>();
            
                // The rows come from GetDetailsDTO for the given barcode and item. A null or empty
                // result leaves data empty.
                List<DivisionOfGoodsDetailDTO> orderDetails = GetDetailsDTO(barcodeNo,itemNo);
                if (orderDetails != null && orderDetails.Any())
                {
                    data.AddRange(orderDetails);
                }
            // The whole list is returned unpaged, so total equals the number of rows returned.
            total = data.Count();
            return data;
        }
        #endregion


        public DataTable QueryBTDetails(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Runs only the procedure, with no ##temp_master select, and returns its raw first
            // result set.
            string sqlSP = GetSPSqlString();
            if (string.IsNullOrEmpty(sqlSP))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // GetParams normalises @isFenHuo to "1" or "0", so the comparison below checks for
            // "1".
            List<SqlParameter> sqlParams = GetParams(conditions, time, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            SqlParameter isFenHuoParam = sqlParams.FirstOrDefault(a => a.ParameterName == "@isFenHuo");
            if (isFenHuoParam != null)
            {
                // "1" selects pr_create_divisionofgoodinfo. Anything else keeps the default
                // procedure.
                if (isFenHuoParam.Value.ToString() == "1")
                {
                    sqlSP = GetSPSqlStrings();
                }
            }


            string selectSql = string.Format("{0}; ",
                                   sqlSP
                                  );

            // Uses a separate connection built from the repository's connection string, so this
            // call runs outside any repository transaction.
            SqlCommand cmd = new SqlCommand(selectSql, new SqlConnection(Repository.Database.Connection.ConnectionString));

            // The timeout is in seconds, so the procedure may run up to six minutes.
            cmd.CommandTimeout = 360;
            cmd.Parameters.AddRange(sqlParams.ToArray());
  
            DataSet ds = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            // SqlDataAdapter.Fill opens the closed connection for the call and closes it again
            // afterwards.
            adapter.Fill(ds);

            // When the procedure returns no result set, an empty DataTable is returned instead of
            // throwing.
            if (ds.Tables.Count == 0)
            {
                return new DataTable();
            }
            return ds.Tables[0];
        }

        private List<object> CreateDTO(DataSet ds)
        {
            List<object> rets = new List<object>();
            var dt1 = ds.Tables[0];//明细记录

            if (dt1 != null && dt1.Rows.Count > 0)
            {
                var dr1 = dt1.Rows[0];
            }
            return rets;
        }
    }
}
