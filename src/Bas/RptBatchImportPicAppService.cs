/*
 * Builds and runs SQL queries over the item table t_bd_item_info and writes imported picture paths
 * back to it. Query wraps the statement from GetSqlString and the parameters from GetParams in a
 * ROW_NUMBER common table expression for sorting, grid filtering and paging, and Export reuses
 * Query to build an Excel file. The two GetItem overloads follow the same pattern with a fixed
 * item_no order and no paging. BatchImportPicture prepares per-operator folders, SaveImportPic
 * updates item_picture through a temporary table held in one connection's session, and Log appends
 * failures to a daily text file under the site's UploadFiles folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System.IO;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品基础档案表查询商品报表应用接口实现类
    /// </summary>
    public class RptBatchImportPicAppService : BaseReportAppService<RptItemQueryDTO>
    {

        /// <summary>
        /// 获取查询sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编号</param>
        /// <param name="currentBranchNo">当前分店编号</param>
        /// <param name="currentBranchTradeType">当前分店业态</param>
        /// <param name="isAreaLogin">联营商登陆表示</param>
        /// <param name="currentAreaNo">当前联营商编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            //sql中的where条件
            var whereBuilder = new StringBuilder();

            //select 及 from子句
            var selectBuilder = new StringBuilder();
            selectBuilder.Append("SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,");
            selectBuilder.Append(" a.item_rem, a.item_clsno, a.item_brand,");
            selectBuilder.Append("a.unit_no, a.item_size, a.purchase_spec,a.product_area");
            selectBuilder.Append(" FROM t_bd_item_info a ");
            selectBuilder.Append(" {0}");

            // The item number filter is added only when the key exists and its trimmed value is
            // non-empty; GetParams applies the same test before adding @item_no, which keeps the
            // placeholder and its parameter in step.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.item_no like @item_no ");
            }

            // With no filter the {0} slot becomes empty and every item is selected; "where 1=1"
            // lets each appended condition start with AND.
            string whereString = whereBuilder.Length > 0 ? string.Format("where 1=1 {0}", whereBuilder.ToString()) : "";

            string sql = string.Format(selectBuilder.ToString(), whereString);

            return sql;
        }
        /// <summary>
        /// Single-item variant: the item_no filter is always present and the column list stops at
        /// item_size, leaving out purchase_spec and product_area.
        /// </summary>
        protected string GetSqlString(string item_no)
        {
            //sql中的where条件
            var whereBuilder = new StringBuilder();

            //select 及 from子句
            var selectBuilder = new StringBuilder();
            selectBuilder.Append("SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,");
            selectBuilder.Append(" a.item_rem, a.item_clsno, a.item_brand,");
            selectBuilder.Append("a.unit_no, a.item_size");
            selectBuilder.Append(" FROM t_bd_item_info a ");
            selectBuilder.Append(" {0}");

            // GetItem passes item_no without adding a wildcard, so unless the caller includes one
            // this LIKE matches exactly, e.g. "1001" finds 1001 but not 10011.
            whereBuilder.Append(" AND a.item_no like @item_no ");

            string whereString = whereBuilder.Length > 0 ? string.Format("where 1=1 {0}", whereBuilder.ToString()) : "";

            string sql = string.Format(selectBuilder.ToString(), whereString);

            return sql;
        }

        /// <summary>
        /// No where clause and no {0} slot, so string.Format with no arguments returns the text
        /// unchanged and every item row is selected.
        /// </summary>
        protected string GetSqlString()
        {
            //select 及 from子句
            var selectBuilder = new StringBuilder();
            selectBuilder.Append("SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,");
            selectBuilder.Append(" a.item_rem, a.item_clsno, a.item_brand,");
            selectBuilder.Append("a.unit_no, a.item_size");
            selectBuilder.Append(" FROM t_bd_item_info a ");

            string sql = string.Format(selectBuilder.ToString());

            return sql;
        }

        /// <summary>
        /// An empty string means this report supplies no summary query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }


        /// <summary>
        /// Column used by ROW_NUMBER's ORDER BY whenever the caller gives no usable sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 根据查询条件获取sql参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">
        /// 导出时，如果从查询界面上点击导出，则有统计总计行，传该统计行统计时间；
        /// 如果从详情界面点击，则该参数传空，又sql语句直接传入
        /// </param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams= new List<SqlParameter>();
            // Values are trimmed and given a trailing '%' for a prefix match, e.g. "  1001 "
            // becomes "1001%", which matches 1001, 10010 and 1001A.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }
            return sqlParams;
        }

        /// <summary>
        /// Returns true when at least one t_bd_supcust_info row has both the given number and flag;
        /// null arguments are sent as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repo = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> lists = repo.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (lists.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询商品档案报表
        /// </summary>
        /// <param name="beginPosition">开始位置（含）</param>
        /// <param name="endPosition">结束位置（含）</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否升序排序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编号</param>
        /// <param name="currentBranchNo">当前分店编号</param>
        /// <param name="time">
        /// 导出时，如果从查询界面上点击导出，则有统计总计行，传该统计行统计时间；
        /// 如果从详情界面点击，则该参数传空
        /// </param>
        /// <param name="isExport">导出时，传true，否则传false</param>
        /// <returns></returns>
        /// 
        ///  /// <param name="isAreaLogin">联营商登陆表示</param>
        /// <param name="currentAreaNo">当前联营商编号</param>
        public List<RptItemQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo, DateTime? time, bool? isExport = false)
        {
            // Gets the SQL text, its parameters and the default sort from the overrides above; the
            // text's @item_no placeholder relies on GetParams supplying the matching parameter.
            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var param = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();

            var likeString = string.Empty;
            // The grid filter string goes through GridFilter.Checked and lands in ret's WHERE as
            // "AND ...", so it runs before ROW_NUMBER is evaluated and page numbers count only the
            // matching rows.
            if (conditions.ContainsKey("filter")) likeString = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var sortString = string.Empty;
            sortString = defaultSort;

            // A caller sort is used only if every character is a letter, digit or underscore;
            // otherwise item_no stays. The ASC/DESC word is added only when sort is non-empty, so
            // with no sort SQL Server's ascending default applies, and a rejected sort still
            // passes its direction to item_no.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortString = sort;
            // Page bounds are inclusive and one-based because ROW_NUMBER starts at 1, e.g.
            // beginPosition 21 and endPosition 40 return rows 21 through 40; a null bound adds no
            // condition.
            var sqrfs = string.Format("WITH det AS({0}), " +
                            "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) " +
                            "SELECT * FROM ret WHERE 1=1 {4} {5}",
                            sql,
                            sortString,
                            !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(likeString) ? string.Format("AND {0}",likeString) : "",
                            beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                            endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // The read-uncommitted transaction lets the report read without waiting on writers'
            // locks, at the cost of possibly seeing uncommitted rows; Commit comes after ToList
            // because SqlQuery runs only when enumerated.
            var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var dataQuery = Repository.Database.SqlQuery<RptItemQueryDTO>(sqrfs, param.ToArray());
                var lst = dataQuery.ToList< RptItemQueryDTO >();
                
                trans.Commit();
                return lst;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Disposing in finally releases the transaction on both the success and the
                // failure path.
                if (trans != null) trans.Dispose();
            }
        }

        /// <summary>
        /// Reports failure through the error reference and a false result instead of throwing; on
        /// success filePath receives the path produced by createExcel.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptItemQueryDTO> sum, List<ExcelColumn> columns,Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                var time = default(DateTime?);
                if (sum != null) time = sum.time;

                var appService = new RptItemQueryAppService();
                // Null positions remove both paging bounds, so the whole filtered and sorted
                // result is exported.
                var items = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                // An empty result gives an error message and false, and no file is created.
                if (items.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                //处理云宝箱的图片路径
                HandleExportDatas(items);

                // The summary row is appended after HandleExportDatas, so it skips that processing
                // and always becomes the last Excel row.
                if (sum != null && sum.row != null) items.Add(sum.row);
                var formatDic = CreateExcelColumnFormatterDic();
                var styleDic = CreateExcelColumnStyleDic();
                // Columns are written in ascending orderIndex, whatever order the caller listed
                // them in.
                var orderCols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(items, orderCols, formatDic, styleDic, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including from the query, becomes the error text with a false
                // result.
                error = ex.Message;
                return false;
            }
        }


        public List<ItemDetailDTO> BatchImportPicture(string imgFolderPath,string fileExtension, string currentOperId, string currentBranchNo, string serverMapPath)
        {
            try
            {
                string CurrentType = "";
                // Branch "001" pairs with "000" and every other branch pairs with "001", giving a
                // second folder prefix besides the current branch.
                if (currentBranchNo == "001")
                {
                    CurrentType = "000";
                }
                else
                {
                    CurrentType = "001";
                }

                List<ItemDetailDTO> lstItem = GetItem();

                // These folder names are relative and resolve against the process's current
                // directory; e.g. branch "002" and operator "1001" give "0021001" and "0011001",
                // each with an imgFolderPath subfolder.
                if (!Directory.Exists(currentBranchNo + currentOperId))
                {
                    Directory.CreateDirectory(currentBranchNo + currentOperId);
                }
                if (!Directory.Exists(CurrentType + currentOperId))
                {
                    Directory.CreateDirectory(CurrentType + currentOperId);
                }

                if (!Directory.Exists(currentBranchNo + currentOperId + "/" + imgFolderPath))
                {
                    Directory.CreateDirectory(currentBranchNo + currentOperId + "/" + imgFolderPath);
                }
                if (!Directory.Exists(CurrentType + currentOperId + "/" + imgFolderPath))
                {
                    Directory.CreateDirectory(CurrentType + currentOperId + "/" + imgFolderPath);
                }

                // serverMapPath is joined by plain concatenation, so it needs a trailing
                // separator: "root/" plus "1001" gives "root/1001", while "root" would give
                // "root1001".
                if (!Directory.Exists(serverMapPath + currentOperId))
                {
                    Directory.CreateDirectory(serverMapPath + currentOperId);
                }
                if (!Directory.Exists(serverMapPath + currentOperId + "/" + imgFolderPath))
                {
                    Directory.CreateDirectory(serverMapPath + currentOperId + "/" + imgFolderPath);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Loads the rows for one item number using the single-item SQL, in item_no order and
        /// without paging or filtering.
        /// </summary>
        public List<ItemDetailDTO> GetItem(string item_no)
        {
            string sql = GetSqlString(item_no);
            var param = new List<SqlParameter>();
            // A null item number is sent as an empty string, which matches only items whose number
            // is empty.
            param.Add(new SqlParameter("@item_no", item_no ?? ""));
            var defaultSort = GetDefaultSort();
            var likeString = string.Empty;
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            var sortString = string.Empty;
            sortString = defaultSort;

            bool asc = true;

            string sort = "";

            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortString = sort;
            // The {3} slot gets an empty string because likeString is never set here, and rn is
            // produced but no bounds are applied to it.
            var sqrfs = string.Format("WITH det AS({0}), " +
                            "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) " +
                            "SELECT * FROM ret WHERE 1=1 ",
                            sql,
                            sortString,
                            !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(likeString) ? string.Format("AND {0}", likeString) : "");

            var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var dataQuery = Repository.Database.SqlQuery<ItemDetailDTO>(sqrfs, param.ToArray());
                var lst = dataQuery.ToList<ItemDetailDTO>();

                trans.Commit();
                return lst;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }

        }
        /// <summary>
        /// 查询商品档案报表
        /// </summary>
        public List<ItemDetailDTO> GetItem()
        {

            // Loads every item row with no parameters, in item_no order, inside the same
            // read-uncommitted transaction pattern as Query.
            string sql = GetSqlString();
            var param = new List<SqlParameter>();
           
            var defaultSort = GetDefaultSort();
            var likeString = string.Empty;
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            var sortString = string.Empty;
            sortString = defaultSort;

            bool asc = true;

            string sort = "";

            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) sortString = sort;
            var sqrfs = string.Format("WITH det AS({0}), " +
                            "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) " +
                            "SELECT * FROM ret WHERE 1=1 ",
                            sql,
                            sortString,
                            !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(likeString) ? string.Format("AND {0}", likeString) : "");

            var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var dataQuery = Repository.Database.SqlQuery<ItemDetailDTO>(sqrfs, param.ToArray());
                var lst = dataQuery.ToList<ItemDetailDTO>();

                trans.Commit();
                return lst;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }
        }


        /// <summary>
        /// 根据单号添加导入的商品图片
        /// </summary>
        /// <param name="lstItemNo"></param>
        /// <param name="lstPath"></param>
        /// <returns></returns>
        public int SaveImportPic(List<string> lstItemNo, List<string> lstPath)
        {
            // Counts item rows staged for update; the method logs and returns 0 instead of
            // throwing when the overall process fails.
            int result = 0;
            try
            {
                // A single-# table lives only in the session that created it, so create, insert,
                // update and drop must all run on one connection.
                string createSql = "create table #tmp_itemlist ( item_no varchar(40),item_picture varchar(256))";
                string insertSql = "insert into #tmp_itemlist (item_no,item_picture) values(@item_no,@item_picture)";
                string dropSql = "drop table #tmp_itemlist";
                string updateSql = "update t_bd_item_info set item_picture=b.item_picture from t_bd_item_info a,#tmp_itemlist b where a.item_no=b.item_no";

                var Repository = new EvmetorRepository();
                // A dedicated SqlConnection stays open for every command below, keeping the
                // temporary table visible until it is dropped.
                using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
                {
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = new SqlCommand(createSql, conn);
                        cmd.ExecuteNonQuery();
                        cmd = new SqlCommand(insertSql, conn);
                        // Item numbers and paths pair by index, so lstPath needs at least as many
                        // entries as lstItemNo; a missing path raises inside the row's try and
                        // that row is skipped.
                        for (int j = 0; j < lstItemNo.Count; j++)
                        {
                            try
                            {
                                SqlParameter[] parameters = new SqlParameter[]{
                                    new SqlParameter("@item_no",SqlDbType.VarChar,40){Value=lstItemNo[j]},
                                    new SqlParameter("@item_picture",SqlDbType.VarChar,256){Value=lstPath[j]}
                                };
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddRange(parameters);
                                cmd.ExecuteNonQuery();
                                // The count grows per row inserted into the temporary table, not
                                // per item row actually updated, so numbers absent from
                                // t_bd_item_info still count.
                                result++;
                            }
                            catch (Exception e1)
                            {
                                // A failing row is logged with prefix "1:" and the loop moves on
                                // to the next pair.
                                Log("1:" + e1.Message);
                                Log("1:" + e1.ToString());
                            }
                        }
                        // The update and drop statements take no parameters, so the insert
                        // parameters are cleared before reusing the command.
                        cmd.Parameters.Clear();
                        cmd.CommandText = updateSql;
                        // Joins on item_no; if a number was staged twice, SQL Server does not
                        // define which of the two pictures is kept.
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = dropSql;
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Failures in create, update or drop are logged with "2:" and rethrown to
                        // the outer handler, which logs them again with "3:".
                        Log("2:" + e.Message);
                        Log("2:" + e.ToString());
                        result = 0;
                        throw e;
                    }
                    finally
                    {
                        if (conn != null && conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("3:" + ex.Message);
                Log("3:" + ex.ToString());
                // Any failure outside the per-row loop resets the count to 0, so callers receive 0
                // rather than an exception.
                result = 0;
            }

            return result;
        }
        //记录导入过程中的日志
        private void Log(string msg)
        {
            // Any failure here, including the NullReferenceException when no HttpContext.Current
            // exists, is swallowed so logging never stops the import.
            try
            {
                string LOGDir = Path.Combine(HttpContext.Current.Server.MapPath("~/UploadFiles"), "TempLog");
                if (!Directory.Exists(LOGDir))
                {
                    Directory.CreateDirectory(LOGDir);
                }
                //以日为单位记录
                string LOGFILE = Path.Combine(LOGDir, "TempLog@" + DateTime.Today.ToString("yyyy-MM-dd") + ".txt");
                // Encoding.Unicode writes UTF-16 little-endian text.
                StreamWriter streamWriter = new StreamWriter(LOGFILE, true, Encoding.Unicode);//注意使用的编码
                // Each entry is the time of day as HH:mm:ss, a tab, then the message.
                streamWriter.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "\t" + msg);
                streamWriter.Close();
                streamWriter.Dispose();
            }
            catch (Exception)
            { }
        }
    }
}
