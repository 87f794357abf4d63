/*
 * Builds and runs a paged product listing over item master rows joined with their class rows,
 * keeping only combine_sta '6' or '7' and dropping any item listed as comb_item_no in the
 * bill-of-materials detail table. Query gets its SQL text from the seven-argument GetSqlString,
 * its parameters from GetParams and its fallback column from GetDefaultSort. It wraps the text in
 * a row-numbered CTE for sorting, filtering and paging, then reads it under a read-uncommitted
 * transaction. The SQL names parameters only for the item_no, item_subno, item_clsno and branch_no
 * conditions it includes, and GetParams applies the same presence test to each of them. InsertLog
 * writes one operator-log row, and GetSubString shortens the stored value by display width.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 库存查询
    /// </summary>
    public partial class RptItemPlaceQueryAppService : BaseReportAppService<RptItemPlaceQueryDTO>
    {
        /// <summary>
        /// Created when the service object is built and kept for the object's lifetime.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();




    }

    /// <summary>
    /// Supplies the report base class with SQL text, parameters and a default sort, and adds its
    /// own Query that returns RptItemQueryDTO rows.
    /// </summary>
    public class PeiFangYCJCAppService : BaseReportAppService<PeiFangYCJCDTO>
    {
        //重写
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // CompanyNo starts as the login branch. An area login may replace it with its first
            // granted branch, and a branch_no condition may then replace it again.
            string CompanyNo = currentBranchNo;
            //判断是否区域登陆【如果是区域登陆直接取出其下面第一个门店查该门店有录入的入库单数据】
            int areaCodeLength = 0;
            IOperGrantService operGntSrv;
            if (isAreaLogin == true)
            {
                areaCodeLength = currentAreaNo.Trim().Length;
                //区域登陆
                operGntSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
                // For an area login the grant service lists the branches under currentAreaNo,
                // called with an empty first argument and "0000". When the list is empty,
                // CompanyNo keeps the login branch.
                List<string> branchList = operGntSrv.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();
                if (branchList.Count > 0) CompanyNo = branchList.FirstOrDefault();//直接取出区域左第一个门店
            }

            StringBuilder strCondition = new StringBuilder();

            // The branch filter goes into strCondition, not strSql, and is spliced in at the {0}
            // placeholder after the bill-of-materials exclusion. GetParams supplies @branch_no as
            // the trimmed value plus "%", so "01" matches every branch number starting with 01.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strCondition.AppendFormat(" and b.branch_no like @branch_no ");
                CompanyNo = conditions["branch_no"].ToObject<string>().Trim();
            }

            #region 查询

            //若机构是0000或选择的配送机构是总部类型，则查询时，显示总部有价格而自由机构无价格.
            bool isSupLogin = false;
            BranchService branchSrv = new BranchService();
            // isSupLogin becomes true when the login branch is the literal "0000" or when
            // GetIsSupVisible returns "1" for it. Because || short-circuits, the branch service is
            // queried only when the first test fails.
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            { isSupLogin = true; }

           
            


            StringBuilder strSql = new StringBuilder();
            // This is a comma join with the class table, so rows without a matching item_clsno in
            // t_bd_item_cls are dropped by the equality in the WHERE clause.
            strSql.Append(" SELECT b.item_clsno,c.item_clsname, b.item_no,b.item_name,b.unit_no,b.price,b.base_price,b.sale_price FROM t_bd_item_info b,t_bd_item_cls c ");
            strSql.Append(" WHERE b.combine_sta IN ( '6', '7' ) ");
            strSql.Append(" AND b.item_clsno = c.item_clsno ");

            // Each optional filter is added only when its condition is present and non-blank after
            // trimming, the same test GetParams uses, so every parameter named here gets a value.
            // item_no becomes "%value%", while item_subno and item_clsno become "value%".
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strSql.Append(" AND b.item_clsno like @item_clsno");
            }
            strSql.Append(" AND b.item_no IS NOT NULL ");
            strSql.Append(" AND b.item_no NOT IN ( ");
            strSql.Append(" SELECT DISTINCT comb_item_no FROM t_bd_item_bom_detail ");
            strSql.Append(" ) ");
            // {0} is filled by string.Format below, so any literal brace later added to this SQL
            // text must be doubled or Format throws FormatException.
            strSql.Append(" {0}");
            // Grouping by every selected column collapses identical rows into one, the same effect
            // as DISTINCT.
            strSql.Append(" GROUP BY b.item_clsno,c.item_clsname,b.item_no,b.item_name,b.unit_no,b.price,b.base_price, b.sale_price ");

            string strCon = strCondition.Length > 0 ? strCondition.ToString() : "";

            // The branch condition, or an empty string, replaces {0}; the other filters are
            // already written into strSql.
            string sqlStr = string.Format(strSql.ToString(), strCon);//执行SQL字符串

            return sqlStr;
            #endregion
        }

        /// <summary>
        /// Query calls this overload: because isExport is an optional nullable bool, a
        /// seven-argument call binds here and not to the six-argument override. It builds the same
        /// SQL text as the override but skips the area-login branch lookup.
        /// </summary>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, bool? isExport = false)
        {
            string CompanyNo = currentBranchNo;
            

            StringBuilder strCondition = new StringBuilder();

            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strCondition.AppendFormat(" and b.branch_no like @branch_no ");
                CompanyNo = conditions["branch_no"].ToObject<string>().Trim();
            }

            #region 查询

            //若机构是0000或选择的配送机构是总部类型，则查询时，显示总部有价格而自由机构无价格.
            StringBuilder strSql = new StringBuilder();
            bool isSupLogin = false;


            
                BranchService branchSrv = new BranchService();
                // This is the same test as in the override: the login branch is the literal "0000"
                // or GetIsSupVisible returns "1".
                if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
                { isSupLogin = true; }

                strSql.Append(" SELECT b.item_clsno,c.item_clsname, b.item_no,b.item_name,b.unit_no,b.price,b.base_price,b.sale_price FROM t_bd_item_info b,t_bd_item_cls c ");
                strSql.Append(" WHERE b.combine_sta IN ( '6', '7' ) ");
                strSql.Append(" AND b.item_clsno = c.item_clsno ");

                if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    strSql.Append(" AND b.item_no like @item_no ");
                }

                if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                {
                    strSql.Append(" AND b.item_subno like @item_subno");
                }
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    strSql.Append(" AND b.item_clsno like @item_clsno");
                }
                strSql.Append(" AND b.item_no IS NOT NULL ");
                strSql.Append(" AND b.item_no NOT IN ( ");
                strSql.Append(" SELECT DISTINCT comb_item_no FROM t_bd_item_bom_detail ");
                strSql.Append(" ) ");
                strSql.Append(" {0}");
                strSql.Append(" GROUP BY b.item_clsno,c.item_clsname,b.item_no,b.item_name,b.unit_no,b.price,b.base_price, b.sale_price ");

                string strCon = strCondition.Length > 0 ? strCondition.ToString() : "";

                string sqlStr = string.Format(strSql.ToString(), strCon);//执行SQL字符串

                return sqlStr;

            #endregion
        }

        /// <summary>
        /// Returns an empty string in place of summary SQL text.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// Query falls back to this column when no sort is passed or when the passed name fails its
        /// pattern check.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds parameters from the same conditions dictionary and skips any key that is missing
        /// or blank after trimming. Most values become LIKE patterns with "%" on one or both sides.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with "[" and contains "]" is read as a bracketed code and
                // matched exactly: "[S01]Acme" gives Substring(1, 4 - 1) = "S01". Any other value
                // becomes a prefix pattern, such as "S01%".
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);//从1开始是去掉'[',IndexOf(']')-1去掉']'
                    lstParams.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    lstParams.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ISysSettingService syssrv = new SysSettingService();
                // When the brand_one_level_6bit system setting is true, the brand is matched
                // exactly; otherwise a trailing "%" makes it a prefix match.
                bool onelevel = syssrv.ShowSysVarId("brand_one_level_6bit");
                if (onelevel)
                {
                    lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The parameter is declared as VarChar(40) and wrapped in wildcards on both sides,
                // so "123" becomes "%123%" and matches the code anywhere in item_no.
                var item_noParams = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                item_noParams.Value = "%" + conditions["item_no"].ToObject<string>().Trim() + "%";
                lstParams.Add(item_noParams);
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_rem", "%" + conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_price") && !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
            {
                // Convert.ToDecimal throws FormatException for a non-numeric price. The
                // sale_operator key must also be present, or the dictionary indexer throws
                // KeyNotFoundException.
                lstParams.Add(new SqlParameter("@sale_price", Convert.ToDecimal(conditions["sale_price"].ToObject<string>().Trim())));
                lstParams.Add(new SqlParameter("@sale_operator", conditions["sale_operator"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_status") && !string.IsNullOrEmpty(conditions["item_status"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_status", conditions["item_status"].ToObject<string>().Trim()));
            }
            return lstParams;
        }

        /// <summary>
        /// 检查指定的供应商信息是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one supplier row matches both values. Null arguments are
            // sent as empty strings, so both parameters carry a value.
            EvmetorRepository repos = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> t = repos.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (t.Count == 0)//不存在指定的供应商信息
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="beginPosition">起始高度，为空表示查询所有数据，不进行分页</param>
        /// <param name="endPosition">结束高度，为空表示查询所有数据，不进行分页</param>
        /// <param name="sort">排序列名称(可选)</param>
        /// <param name="asc">是否升序(可选)</param>
        /// <returns></returns>
        public List<RptItemQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time,bool? isExport= false)
        {
            //执行sql查询
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,isExport);
            // The parameters and the SQL text from the call just above are both built from the
            // same conditions dictionary, which keeps the parameter names and the filters in step.
            List<SqlParameter> lstParams = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();

            string filter = string.Empty;
            // The text returned by GridFilter.Checked is inserted after AND inside the ret CTE, so
            // it filters rows before the rn bounds apply.
            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            //调整分页
            int begin = (beginPosition != null && endPosition != null) ? beginPosition.Value : -1;
            int count = (beginPosition != null && endPosition != null) ? endPosition.Value - beginPosition.Value + 1 : -1;

            //调整排序
            string defaultSortCol = defaultSort;    //默认排序列
            // A caller's sort column is used only when it consists of letters, digits, underscores
            // and dots, because it is spliced into ORDER BY as text; otherwise item_no is used.
            // The direction is written only when a sort is passed, so the default order is
            // ascending. The rn bounds are inclusive: positions 1 and 20 return 20 rows, and a
            // single bound limits only its own side.
            if (!string.IsNullOrEmpty(sort) && System.Text.RegularExpressions.Regex.IsMatch(sort, @"^[A-Za-z0-9_\.]+$")) defaultSortCol = sort;
                       
            //查询获取数据
            var sql = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
                sqlStr, defaultSortCol, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                (beginPosition != null) ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                (endPosition != null) ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            //未提交读，防止死锁
            var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                // SqlQuery is deferred, so ToList is what runs the statement inside the
                // read-uncommitted transaction, and it has to come before Commit.
                var ret = Repository.Database.SqlQuery<RptItemQueryDTO>(sql, lstParams.ToArray());
                List<RptItemQueryDTO> DataList = ret.ToList<RptItemQueryDTO>();
                transaction.Commit();
                return DataList;
            }
            catch (Exception ex) { transaction.Rollback(); throw ex; }
            finally { if (transaction != null) transaction.Dispose(); }
        }

        /// <summary>
        /// When the open_sysfile_log setting is on, writes one operator-log row with trans_no
        /// "商品查询-导出" for table t_bd_item_info; when it is off, the method does nothing. A database
        /// failure is rolled back and reported through err as the exception text instead of being
        /// thrown; on success err is left unchanged.
        /// </summary>
        private void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            ISysSettingService syssrv = new SysSettingService();
            bool onelevel = syssrv.ShowSysVarId("open_sysfile_log");
            if (onelevel == false)//************操作日志开关关闭，直接退出************
            {
                //******************关闭后直接返回****************** 
            }

            else
            {
                string transname;

                string OperationDesc ;
                transname = "商品查询";
                OperationDesc = string.Format("用户{0}，登录机构{1}在商品查询进行导出操作", OperId, LoginBranchNo);


                string modifytype = "U";
                string modifyValues = "";
                string tableName = "t_bd_item_info";


                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
                strSql.AppendFormat(") values (");
                strSql.AppendFormat(@"@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");

                strSql.AppendFormat(") ");
                var transaction = Repository.Database.BeginTransaction();
                try
                {
                    Repository.Database.ExecuteSqlCommand(strSql.ToString(),
                        new SqlParameter("@oper_date", DateTime.Now),
                        new SqlParameter("@oper_id", OperId ?? string.Empty),
                        new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                        new SqlParameter("@trans_no", transname + "-导出"),
                        new SqlParameter("@branch_no", LoginBranchNo ?? string.Empty),
                        new SqlParameter("@description", OperationDesc),
                        new SqlParameter("@memo", "后台数据库日志"),
                        new SqlParameter("@modify_type", modifytype),
                        new SqlParameter("@modify_values", GetSubString(modifyValues, 30)),
                        new SqlParameter("@table_name", tableName));
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Shortens str to fit a display width of length, counting characters in U+4E00–U+9FA5 as 2
        /// and all others as 1, and appends ".." once the width is exceeded. For length 3, "ab中c"
        /// reaches width 4 at 中 and returns "ab..". A string within the width, including an empty
        /// one, is returned unchanged, and a cut result is two characters longer than the kept
        /// part.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int j = 0;
            int k = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch((temp.Substring(i, 1)), "[\\u4e00-\\u9fa5]+"))
                {//判断是否为汉字                        
                    j += 2;
                }
                else
                {
                    j++;
                }
                // k counts only the characters whose running width still fits, so it becomes the
                // cut length once j passes length.
                if (j <= length)
                {
                    k++;
                }
                if (j > length)
                {
                    return (temp.Substring(0, k) + "..");
                }
            }
            return temp;
        }

    }

}
