/*
 * Searches, counts and bulk-edits member-card rows in t_rm_vip_info, and checks and voids cards.
 * Query and QuerySum build the same SELECT DISTINCT through GetSqlString, which adds filter
 * clauses and visibility rules for the operator and branch, with matching parameters from
 * GetParams. They wrap it in a common table expression and run it under read-uncommitted
 * isolation; Query also pages with ROW_NUMBER and decrypts balances through BatchAmountDecrypt.
 * BatchModify and AbandCard quote the card ids into an IN list, build SQL statements from it and
 * run them together in one transaction; AbandCard first runs three check queries through
 * GetVipResult. GetImportNo reads card numbers from an uploaded file and reports the ones it
 * cannot match.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.IO;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class BatchChangeVipInfoAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Read by GetSqlString, whose IsVipManageByAreaActive result can replace the branch-based
        /// visibility rules with a card-type filter.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Each instance creates its own service objects directly; no dependencies are passed in.
        /// </summary>
        public BatchChangeVipInfoAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
            this._sysVipSet = new VipSettingService();
        }

        /// <param name="baseWhereExpressions">基础条件（这些条件可以转换为SQL语句）</param>
        /// <param name="amtWhereExpressions">额外条件（这些条件不可以转换为SQL语句，故skip和how通过EF方式count操作查询数据）</param>
        public virtual List<BatchChangeVipInfoDTO> LoadData(List<Expression<Func<BatchChangeVipInfoDTO, bool>>> baseWhereExpressions
            , List<Func<BatchChangeVipInfoDTO, bool>> amtWhereExpressions

            , int? pageIndex
            , int? pageSize
            , Expression<Func<BatchChangeVipInfoDTO, object>> orderBy
            , bool? asc
            , out int total)
        {
            // The base expressions are handed to CreateEntityDTO, so they are applied while the
            // query is still translatable to SQL.
            var query = this.CreateEntityDTO(baseWhereExpressions);
            //--根据客户端是否有金额类型搜索条件区分设置
            if (amtWhereExpressions.Count > 0)
            {
                // The amount filters are plain delegates, not expression trees, so they cannot be
                // translated. Every row that passes the base filters is loaded into memory first,
                // and the delegates are then chained one after another with AND semantics.
                var list = query.ToList();
                var queryEx = list.Where(amtWhereExpressions[0]);
                for (int i = 1; i < amtWhereExpressions.Count(); i++)
                {
                    queryEx = queryEx.Where(amtWhereExpressions[i]);
                }
                // From this point the query runs over the in-memory list, so counting, ordering
                // and paging happen in LINQ to Objects rather than in the database.
                query = queryEx.AsQueryable();
            }
            // The total is taken after all filters but before paging, so it reports the full match
            // count rather than the page size.
            total = query.Count();

            // Unless the caller supplies an order, rows are sorted by card_type ascending; a null
            // asc keeps the ascending default.
            Expression<Func<BatchChangeVipInfoDTO, object>> defaultOrderByExpression = this.CreateDefaultOrderByExpression();
            var defaultAsc = true;

            if (orderBy != null)
                defaultOrderByExpression = orderBy;

            if (asc != null)
                defaultAsc = (bool)asc;
            // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes the next
            // 20. Paging applies only when both values are given; otherwise every sorted row is
            // returned.
            if (pageIndex != null && pageSize != null)
            {
                return (defaultAsc ? query.OrderBy(defaultOrderByExpression) : query.OrderByDescending(defaultOrderByExpression)).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                return (defaultAsc ? query.OrderBy(defaultOrderByExpression) : query.OrderByDescending(defaultOrderByExpression)).ToList();
            }
            
            
        }

        protected virtual Expression<Func<BatchChangeVipInfoDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<BatchChangeVipInfoDTO, object>> exp = t => t.card_type;
            return exp;
        }
        /// <summary>
        /// 根据营业员批量修改，修改全局会员信息表营业员信息
        /// </summary>
        /// <param name="message"></param>
        public virtual bool ChangeSaleManExpress(string oldSaleMan, string newSaleMan, string operId, out string message)
        {
            // Validation runs first; when it fails, the message set by the validator is returned
            // unchanged and nothing is updated.
            if (!this.ValidateBeforeChangeSaleManExpress(oldSaleMan, newSaleMan, out message))
            {
                return false;
            }
            // Reassigns every member row whose sale_id equals the old salesman, with no branch or
            // card filter, and stamps the modify date and operator. All values travel as
            // parameters.
            var sqlString = string.Format(" update t_rm_vip_info set sale_id=@newSaleId,modify_date=@operDate,modify_oper=@operId where sale_id=@oldSaleId ");
            #region SqlParameter变量
            var parameters = new []{
                          new System.Data.SqlClient.SqlParameter("@newSaleId",newSaleMan)
                        , new System.Data.SqlClient.SqlParameter("@operDate",DateTime.Now)
                        , new System.Data.SqlClient.SqlParameter("@operId",operId)
                        , new System.Data.SqlClient.SqlParameter("@oldSaleId",oldSaleMan)};
            #endregion
            // The message is cleared only after validation passes. On a database error it holds
            // the full exception text, stack trace included.
            message = "";
            try
            {
                Repository.Database.ExecuteSqlCommand(sqlString, parameters);
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 批量修改会员综合信息
        /// </summary>
        /// <param name="cardIdList"></param>
        /// <param name="props"></param>
        public virtual bool BatchModify(List<string> cardIdList, Dictionary<string, object> props, string operId, string branchNo, out string message)
        {
            // BatchModify turns the ids into a quoted list, asks GetSQL for the statements and
            // runs them in one transaction, so either all changes apply or none do.
            message = string.Empty;
            var sbCard = new StringBuilder();
            foreach (string card in cardIdList)
            {
                // Each id is wrapped in single quotes after its own quotes are doubled; for
                // example ["A1", "B'2"] becomes 'A1','B''2', ready to be pasted into an IN (...)
                // clause.
                sbCard.AppendFormat("'{0}',", EscapeSql(card));
            }
            // Removes the comma left after the last id.
            var cardsStr = sbCard.ToString().TrimEnd(',');
            var sqlList = this.GetSQL(cardsStr, props, operId, branchNo);
            // The update, tag and log statements share this transaction; a failure in any of them
            // rolls back the earlier ones.
            var tran = Repository.Database.BeginTransaction();
            try
            {
                foreach (var sql in sqlList)
                {
                    Repository.Database.ExecuteSqlCommand(sql);
                }
                tran.Commit();
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                // The exception text is copied into message before the rollback, so the caller
                // still gets the cause if the rollback itself succeeds.
                tran.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a T-SQL string literal without
        /// ending it. A null passes through, and String.Format then renders a null argument as an
        /// empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the SET clause from the recognised keys in prop, in a fixed order. Every clause
        /// after the first is preceded by a comma, and most keys also add a comma-prefixed fragment
        /// to sbLog for the operator log. Unknown keys are ignored. The result holds up to three
        /// statements, in this order: the member-row update, the tag rewrite and the log insert.
        /// </summary>
        protected virtual List<string> GetSQL(string cardsStr, Dictionary<string, object> prop, string operId, string branchNo)
        {
            var sqlList = new List<string>();
            var sbSql = new StringBuilder();
            var sbLog = new StringBuilder();
            if (prop.ContainsKey("sale_man"))
            {
                // Each value is cast to its expected type, so a value stored under the wrong type
                // throws an InvalidCastException before any SQL is built.
                var sale_man = (string)prop["sale_man"];
                sbSql.AppendFormat(" sale_id='{0}' ", EscapeSql(sale_man));
                sbLog.AppendFormat(",营业员:{0}", sale_man);
            }
            if (prop.ContainsKey("guazhang"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");
                // guazhang must be a boxed decimal; an int or double stored under this key fails
                // the cast.
                var guazhang = (decimal)prop["guazhang"];
                sbSql.AppendFormat(" vip_creditamt='{0}' ", guazhang);
                sbLog.AppendFormat(",挂账信誉额度:{0}", guazhang);
            }
            if (prop.ContainsKey("beginDateVip"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");

                // The raw value is converted by SIString.TryDateTime, with the current time passed
                // as the fallback. Only the end dates, not the start dates, are written to the log
                // text.
                DateTime beginDateVip = SIString.TryDateTime(prop["beginDateVip"], DateTime.Now);
                // The DateTime is formatted by its default ToString for the current culture and
                // placed inside quotes, so SQL Server has to parse that text back into a date.
                sbSql.AppendFormat(" vip_start_date='{0}' ", beginDateVip);
            }
            if (prop.ContainsKey("endDateVip"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");

                DateTime endDateVip = SIString.TryDateTime(prop["endDateVip"], DateTime.Now);
                sbSql.AppendFormat(" vip_end_date='{0}' ", endDateVip);
                sbLog.AppendFormat(",积分结束有效期:{0}", endDateVip);
            }
            if (prop.ContainsKey("beginDateSav"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");

                DateTime beginDateSav = SIString.TryDateTime(prop["beginDateSav"], DateTime.Now);
                sbSql.AppendFormat(" sav_start_date='{0}' ", beginDateSav);
            }
            if (prop.ContainsKey("endDateSav"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");

                DateTime endDateSav = SIString.TryDateTime(prop["endDateSav"], DateTime.Now);
                sbSql.AppendFormat(" sav_end_date='{0}' ", endDateSav);
                sbLog.AppendFormat(",储值结束有效期:{0}", endDateSav);
            }

            if (prop.ContainsKey("branch_nos"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");
                var branchNos = (string)prop["branch_nos"];
                sbSql.AppendFormat(" branch_no='{0}'", EscapeSql(branchNos));
                sbLog.AppendFormat(",发卡门店:{0}", branchNos);
            }
            if (prop.ContainsKey("fatherId"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");
                var fatherId = (string)prop["fatherId"];
                sbSql.AppendFormat(" father_card='{0}'", EscapeSql(fatherId));
                sbLog.AppendFormat(",父卡ID:{0}", fatherId);
            }
            if (prop.ContainsKey("refId"))
            {
                if (sbSql.Length > 0) sbSql.Append(" ,");
                var refId = (string)prop["refId"];
                sbSql.AppendFormat(" referrer_id='{0}'", EscapeSql(refId));
                sbLog.AppendFormat(",推荐人ID:{0}", refId);
            }

            // The modifier and time stamp are appended only when some column is being set, so a
            // request that only changes tags leaves the member row untouched.
            if (sbSql.Length > 0)
            {
                sbSql.AppendFormat(" ,modify_oper='{0}',modify_date='{1}' ", EscapeSql(operId), DateTime.Now);
            }

            string sqlBase = " update t_rm_vip_info set {0} where card_id in ({1}) ";
            // Example: sale_man "S1" and refId "R9" give a statement that sets sale_id='S1',
            // referrer_id='R9', modify_oper and modify_date, with a WHERE clause of card_id in
            // ('A1','B2').
            var sqlVipBase = string.Format(sqlBase, sbSql.ToString().TrimStart(','), cardsStr);
            // Without any SET fragment the UPDATE would not be valid SQL, so in that case it is
            // left out of the list.
            if (sbSql.Length > 0)
            {
                sqlList.Add(sqlVipBase);
            }

            #region 标签
            // Tags are replaced, not merged. All tag rows for the cards are deleted, and then each
            // tag is inserted once per card. An empty tag list therefore clears every tag on those
            // cards.
            if (prop.ContainsKey("vip_label"))
            {
                sbLog.Append(",标签信息:");
                // The vip_label value must be a List<string>; any other collection type fails this
                // cast.
                var tags = (List<string>)prop["vip_label"];
                var sbLabelSql = new StringBuilder();
                sbLabelSql.AppendFormat(" delete from t_rm_vip_info_tag where card_id in ({0});", cardsStr);
                if (tags.Count() > 0)
                {
                    foreach (string tag in tags)
                    {
                        sbLog.Append(tag + ",");
                        // The INSERT selects from t_rm_vip_info, so only ids that exist there
                        // receive tag rows; ids in the list with no member row are silently
                        // skipped.
                        sbLabelSql.AppendFormat("insert into t_rm_vip_info_tag (card_id,tag_id,oper_id,oper_date) select card_id,'{0}','{1}','{2}' from t_rm_vip_info where card_id in ({3});", EscapeSql(tag), EscapeSql(operId), DateTime.Now, cardsStr);
                    }
                }
                // The delete and every insert are sent as one batch string and run as one command
                // within the caller's transaction.
                sqlList.Add(sbLabelSql.ToString());
            }
            #endregion
            #region  日志
            // A log row is written only when some logged key was present; a change to start dates
            // alone produces no log entry.
            if (sbLog.Length > 0)
            {
                // Strips the leading comma from the first fragment and the trailing comma left by
                // the tag loop. For example, sale_man S1 with tags T1 and T2 gives
                // "营业员:S1,标签信息:T1,T2".
                var sbLogVal = sbLog.ToString().TrimStart(',').TrimEnd(',');
                var sbSysOptLog = new StringBuilder();
                sbSysOptLog.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
                sbSysOptLog.AppendFormat(") values (");
                // The values are positional and must stay in the same order as the column list
                // above. Only operId, branchNo and the log text come from input and are escaped;
                // the other values are fixed text, plus the upper-cased machine name.
                sbSysOptLog.AppendFormat("'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}'", DateTime.Now, EscapeSql(operId), Environment.MachineName.ToUpper(), "批量修改会员信息", EscapeSql(branchNo), EscapeSql(sbLogVal), "后台数据库日志", "U", "会员信息修改", "t_rm_vip_info");
                sbSysOptLog.AppendFormat(") ");
                sqlList.Add(sbSysOptLog.ToString());
            }
            #endregion
            return sqlList;
        }


        /// <summary>
        /// Builds the ten parameters for an operator-log row, matching the column order of the log
        /// insert written in GetSQL. The declared type and size of each parameter is fixed here.
        /// </summary>
        public SqlParameter[] GetModelParamete(t_sys_operator_log model)
        {
            var parameters = new SqlParameter[] {
					new SqlParameter("@oper_date", SqlDbType.DateTime),
					new SqlParameter("@oper_id", SqlDbType.VarChar,6),
					new SqlParameter("@computer_name", SqlDbType.VarChar,20),
					new SqlParameter("@trans_no", SqlDbType.Char,20),
					new SqlParameter("@branch_no", SqlDbType.VarChar,8),
					new SqlParameter("@description", SqlDbType.Text),
					new SqlParameter("@memo", SqlDbType.VarChar,40),
					new SqlParameter("@modify_type", SqlDbType.VarChar,2),
					new SqlParameter("@modify_values", SqlDbType.VarChar,30),
					new SqlParameter("@table_name", SqlDbType.VarChar,30)};
            // oper_date and oper_id are assigned as they are. Every other column below is checked
            // for null.
            parameters[0].Value = model.oper_date;
            parameters[1].Value = model.oper_id;
            // A parameter whose Value is null is not sent to SQL Server at all, so DBNull.Value is
            // used instead to pass SQL NULL.
            if (model.computer_name == null)
            {
                parameters[2].Value = DBNull.Value;
            }
            else
            {
                parameters[2].Value = model.computer_name;
            }
            if (model.trans_no == null)
            {
                parameters[3].Value = DBNull.Value;
            }
            else
            {
                parameters[3].Value = model.trans_no;
            }
            if (model.branch_no == null)
            {
                parameters[4].Value = DBNull.Value;
            }
            else
            {
                parameters[4].Value = model.branch_no;
            }
            if (model.description == null)
            {
                parameters[5].Value = DBNull.Value;
            }
            else
            {
                parameters[5].Value = model.description;
            }
            if (model.memo == null)
            {
                parameters[6].Value = DBNull.Value;
            }
            else
            {
                parameters[6].Value = model.memo;
            }
            if (model.modify_type == null)
            {
                parameters[7].Value = DBNull.Value;
            }
            else
            {
                parameters[7].Value = model.modify_type;
            }
            if (model.modify_values == null)
            {
                parameters[8].Value = DBNull.Value;
            }
            else
            {
                parameters[8].Value = model.modify_values;
            }
            if (model.table_name == null)
            {
                parameters[9].Value = DBNull.Value;
            }
            else
            {
                parameters[9].Value = model.table_name;
            }
            return parameters;
        }

        /// <summary>
        /// get import stock number
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo"></param>
        /// <returns>list</returns>
        public List<BatchChangeVipInfoDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total,out string txtFilePath
            ,string serverMapPath,out bool hasHeadCol)
        {
            // All out values are set up front, so the early return for a missing file still leaves
            // them defined: an empty list, a total of 0, no report path and no header.
            List<BatchChangeVipInfoDTO> resultList = new List<BatchChangeVipInfoDTO>();
            total = 0;
            txtFilePath = string.Empty;
            hasHeadCol = false;
            var lstInvalidVipNo = new List<string>();
            var lstLineNo = new List<int>();

            // A path that does not exist returns an empty list instead of throwing.
            if (!File.Exists(filePath)) return resultList;

            DataTable excelData = null;

            #region //read excel file
            // The extension must match exactly and in lower case. Any other extension leaves
            // excelData null, which is then rejected with the "no valid data" exception.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                excelData = ExcelHelper.GetDataTable(filePath, false, null, false);
            }
            //.txt
            else if (fileExtension == ".txt")
            {
                excelData = TxtHelper.GetDatatable(filePath, false);
            }
            #endregion

            if (excelData == null || excelData.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }
            var colCount = excelData.Columns.Count;

            if (colCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            // total counts every row read from the file, including a header row if there is one.
            total = excelData.Rows.Count;
            // Only the first column is used: each row's first cell, converted to a string, is
            // taken as a card number.
            var vipNoes = excelData.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).ToList();

            string condition = string.Empty;

            // LoadDetails receives every number, including a possible header, and returns the
            // candidate rows that are matched against below.
            var list = LoadDetails(vipNoes.ToArray());

            var lst = list.ToList();

            var i = 0;
            // i is the 1-based row position in the file and is reported next to each unmatched
            // number. The loop only classifies numbers; it does not filter the result list.
            foreach (string vipNo in vipNoes)
            {
                // Matching is by substring, not equality, so a file entry "123" also matches
                // card_no "01234".
                Func<BatchChangeVipInfoDTO, bool> expCardNo = c => c.card_no != null && c.card_no.Contains(vipNo);
                i++;
                var lstCurrent = lst.Where(expCardNo);
              
                if (lstCurrent == null || lstCurrent.Count() == 0)
                {
                    // An unmatched cell holding the literal text card_no is treated as the header
                    // row and is not reported as invalid.
                    if (vipNo != "card_no")
                    {
                        lstInvalidVipNo.Add(vipNo);
                        lstLineNo.Add(i);
                    }
                    else
                    {
                        hasHeadCol = true;
                    }
                    continue;
                }
                
            }

            // Every row that LoadDetails returned is passed back, whether or not a file entry
            // matched it.
            resultList.AddRange(lst);

            #region  创建txt文件
            if (lstInvalidVipNo.Count() > 0)
            {
                // The report file is named with a timestamp down to the second and an .xls
                // extension. Two imports within the same second would produce the same name.
                var txtName = "InvalidVipNo" + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";//临时文件存放文件位置
                var serverPath = serverMapPath;
                var file = serverPath + "\\" + txtName;
                // The file is written to the physical folder passed in as serverMapPath, while the
                // caller receives a relative ExportFiles path for downloading it.
                txtFilePath = "ExportFiles/" + txtName;

                ExcelHelper.GenerateExcel(lstInvalidVipNo, lstLineNo, file);
            }
            #endregion
            return resultList;
        }

        /// <summary>
        /// Counts the rows that Query would return, using the same SQL, parameters and grid filter
        /// but without paging.
        /// </summary>
        public int QuerySum(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            int total = 0;
            var sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var addonField = "";
            var parameters = this.GetParams(conditions, time);
            var defaultSort = this.GetDefaultSort();
            var extraWhere = string.Empty;
            // The client grid filter goes through GridFilter.Checked and is appended to the outer
            // WHERE clause on the CTE, so it can refer to any column the inner SELECT returns.
            if (conditions.ContainsKey("filter"))
                extraWhere = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var begin = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            var length = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            var sortTmp = defaultSort;
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                sortTmp = sort;

            // Wrapping the SELECT DISTINCT in the CTE det makes COUNT(1) count distinct result
            // rows rather than joined source rows. ARITHABORT is switched on only for the duration
            // of this batch.
            var sqlTotal = string.Format("set ARITHABORT ON;  WITH det AS({0}) SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql,
                !string.IsNullOrEmpty(addonField) ? "," + addonField : "",
                !string.IsNullOrEmpty(extraWhere) ? string.Format("AND {0}", extraWhere) : "");

            var dt = new DataTable();
            // Uses a raw ADO.NET connection built from the EF connection string rather than the EF
            // context, and opens it before starting the transaction.
            var conn = new SqlConnection(Repository.Database.Connection.ConnectionString);

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            // Read-uncommitted isolation, together with the NOLOCK hints in the inner SELECT, lets
            // the count run without waiting on locks held by writers.
            using (SqlTransaction sqlTran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var sqlTotalQuery = new SqlCommand(sqlTotal, conn, sqlTran);
                    // The 360-second timeout lets long counts finish instead of failing at the
                    // default limit.
                    sqlTotalQuery.CommandTimeout = 360;
                    sqlTotalQuery.Parameters.AddRange(parameters.ToArray());
                    SqlDataAdapter da = new SqlDataAdapter(sqlTotalQuery);
                    da.Fill(dt);
                    sqlTran.Commit();
                }
                catch (Exception ex)
                {
                    sqlTran.Rollback();
                    throw ex;
                }
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // The count is read from the first row; if no row comes back, 0 is returned.
                total = SIConverter.TryInt(dr["total"]);
            }

            return total;
        }

        //余额解密
        private List<BatchChangeVipInfoDTO> BatchAmountDecrypt(List<BatchChangeVipInfoDTO> data)
        {
            // Up to 40 balances are decrypted in a single call. Larger sets are split into chunks
            // of 30, because one long joined string makes decryption fail.
            const int MAX_COUNT = 40;
            const int SPLIT_COUNT = 30;
            // The balances are collected in the same order as the rows, which lets the results be
            // written back by index further down.
            var residualAmts = data.Select(d => d.residual_amt).ToList();
            var residualAmtsCount = residualAmts.Count();
            if (residualAmtsCount == 0) return data;
            var decreRecults = new List<string>();
            //当以字符串方式解密时候，字符串长度会达到4000导致解密异常；
            //经过坚持验证，不论是解密单条还是30条，时间消耗均未在1s内，所以以30条一次进行批量解密分割
            if (residualAmtsCount <= MAX_COUNT)
            {
                decreRecults = LockOper.BatchAmountDecrypt(string.Join("'\n'", residualAmts.ToArray())).ToList();
            }
            else
            {
                // Ceiling division gives the number of chunks: 95 balances give (95 + 29) / 30 = 4
                // chunks of 30, 30, 30 and 5.
                var limit = (residualAmtsCount + SPLIT_COUNT - 1) / SPLIT_COUNT;
                for (var i = 0; i < limit; i++)
                {
                    var value = residualAmts.Skip(SPLIT_COUNT * i).Take(SPLIT_COUNT).ToArray();
                    decreRecults.AddRange(LockOper.BatchAmountDecrypt((string.Join("'\n'", value))));
                }
            }
            // Results are written back by position, so LockOper.BatchAmountDecrypt must return one
            // value per input, in order. If it returns fewer, the later rows keep their stored
            // value.
            for (var i = 0; i < decreRecults.Count(); i++)
            {
                data[i].residual_amt = decreRecults[i];
            }
            return data;
        }


        /// <summary>
        /// Returns one page of search results ordered by the chosen sort, with each residual_amt
        /// replaced by its decrypted value.
        /// </summary>
        public virtual List<BatchChangeVipInfoDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var parameters = this.GetParams(conditions, time).ToArray();
            var defaultSort = this.GetDefaultSort();
            var extraWhere = string.Empty;
            if (conditions.ContainsKey("filter"))
                extraWhere = GridFilter.Checked(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var begin = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            var length = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            var sortTmp = defaultSort;
            // A caller-supplied sort is used only if it is made up entirely of letters, digits and
            // underscores. Anything else, such as a sort with spaces or commas, falls back to
            // GetDefaultSort.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                sortTmp = sort;


            // ROW_NUMBER numbers the filtered rows from 1, and each bound is applied separately
            // and inclusively: begin 21 with end 40 returns rows 21 to 40. ASC or DESC is added
            // only when a sort was supplied; the default sort runs without a direction and is
            // therefore ascending.
            var querySql = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ", sql, sortTmp,
                !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(extraWhere) ? string.Format("AND {0}", extraWhere) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // The query runs inside an EF transaction at read-uncommitted isolation, matching the
            // isolation used by QuerySum.
            using (var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel .ReadUncommitted))
            {
                try
                {
                    var query = Repository.Database.SqlQuery<BatchChangeVipInfoDTO>(querySql, parameters);
                    var rows = query.ToList();
                    trans.Commit();
                    // Decryption happens after the commit and works on the materialised list.
                    return this.BatchAmountDecrypt(rows);
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Builds the inner SELECT from a template with two slots. {0} takes the extra WHERE
        /// clauses, and {1} takes conditions attached to the inner join on t_bd_branch_info. A
        /// condition key adds a clause only when its trimmed string value is not empty, and each
        /// clause refers to a parameter that GetParams supplies under the same key.
        /// </summary>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sqlFormatString = @"
SELECT DISTINCT
        a.card_id ,
        card_no ,
        vip_name ,
        mobile ,
        vip_end_date ,
        isnull(b.branch_name,'') AS branch_name ,
        card_type ,
        dbo.fn_get_card_type_name(card_type) AS type_name ,
        ( ISNULL(acc_num, 0) - ISNULL(dec_num, 0) ) AS now_acc_num ,
        residual_amt AS residual_amt ,
           isnull(consum_amt,0) consum_amt,
        ISNULL(a.branch_no, '') AS branch_no ,
        CASE card_status
          WHEN 0 THEN '正常'
          WHEN 1 THEN '无效'
          WHEN 2 THEN '挂失'
          WHEN 3 THEN '作废'
          WHEN 4 THEN '黑名单'
          ELSE ''
        END AS card_status ,
        a.father_card,
        c.sale_id ,
		c.sale_name ,
a.referrer_id FROM    t_rm_vip_info a with(nolock) 
		INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
        LEFT JOIN t_rm_vip_info_spec_mombaby m with(nolock) ON m.card_id=a.card_id
		LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id 
where 1=1 
{0}";
            var sqlWhere = new StringBuilder();
            var branchWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // One placeholder is created per status, named @card_status0, @card_status1 and so
                // on. GetParams splits the text with the same CardStatuses helper, so the names
                // and count of placeholders match the parameters.
                sqlWhere.AppendFormat(" AND a.card_status IN ({0})", string.Join(",", CardStatuses(conditions).Select((s, i) => "@card_status" + i)));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.referrer_id like @referrer_id");
            }
            if (conditions.ContainsKey("vip_end_date") && !string.IsNullOrEmpty(conditions["vip_end_date"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.vip_end_date <= @vip_end_date");
            }
            // Unless cardAllStatus is given and not empty, results are limited to card_status 0.
            // This clause is ANDed with any card_status filter, so a status filter without
            // cardAllStatus can only ever return status 0 rows.
            if (conditions.ContainsKey("cardAllStatus") && !string.IsNullOrEmpty(conditions["cardAllStatus"].ToObject<string>().Trim()))
            {

            }
            else
            {
                sqlWhere.Append(" AND a.card_status IN (0)");
            }

            if (conditions.ContainsKey("pointGreater") && !string.IsNullOrEmpty(conditions["pointGreater"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.now_acc_num >= @pointGreater");
            }
            if (conditions.ContainsKey("pointLess") && !string.IsNullOrEmpty(conditions["pointLess"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.now_acc_num <= @pointLess");
            }

            if (conditions.ContainsKey("amountGreater") && !string.IsNullOrEmpty(conditions["amountGreater"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.consum_amt >= @amountGreater");
            }
            if (conditions.ContainsKey("amountLess") && !string.IsNullOrEmpty(conditions["amountLess"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.consum_amt <= @amountLess");
            }
            // Operator 1001 skips all branch, salesman and card-type visibility rules below.
            if (currentOperId != "1001")
            {
                var grantBranch_noStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, only rows whose sale_id equals the sale_id condition are
                // returned; if that key is missing, the comparison is against an empty string.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sqlWhere.AppendFormat(" and( a.sale_id = '{0}' ) ", EscapeSql(conditions.ContainsKey("sale_id") ? conditions["sale_id"] + "" : ""));
                }
                else
                {
                    //获取开卡类型
                    var vipLfaceTrade = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // For branch 0000 with an area login, visibility is limited either to the card
                    // types from IsVipManageByAreaActive or, if there are none, to the granted
                    // branches. With no granted branches, 1=2 returns nothing. Branch 0000 without
                    // an area login gets no restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipLfaceTrade))
                        {
                            //卡类型生效
                            sqlWhere.Append(" and a.card_type in (" + vipLfaceTrade + ") ");
                        }
                        else
                        {
                            //getGrant branch
                            if (!string.IsNullOrEmpty(grantBranch_noStr))
                                branchWhere.Append(" AND a.branch_no IN(" + grantBranch_noStr + ")");
                            else
                                branchWhere.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        // For any other branch, a non-empty card-type list again takes priority.
                        // Otherwise currentBranchTradeType and the IsVipOnly condition decide
                        // which issuing branches are visible.
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(vipLfaceTrade))
                            {
                                sqlWhere.Append(" and a.card_type in (" + vipLfaceTrade + ") ");
                                //卡类型生效
                            }
                            else
                            {
                                if (currentBranchTradeType == "1")
                                {
                                    #region 总部能看到的共享范围(并集)
                                    //若共享的卡类型在总部能看到的共享范围内(并集) 若companryVipOnly =1  则isviponly必须1可以做，其他情况1，0都可以做 
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        //showadmin下若不共享的卡类型为companyVip 市场市场营业员也可以选择此类型 需要1，0都可以
                                        branchWhere.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch_noStr + " or (trade_type = '1' and branch_no =" + grantBranch_noStr + ") ) )");
                                    }
                                    else
                                    {
                                        //若显示总部的卡类型 1

                                        branchWhere.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch_noStr + " or (trade_type = '1' and branch_no =" + grantBranch_noStr + ") )");

                                    }
                                    #endregion
                                }
                                else
                                {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        //showadmin下若不共享的卡类型为companyVip 市场市场营业员也可以选择此类型 需要1，0都可以
                                        branchWhere.Append(" AND b.isviponly='0'");
                                    }
                                    else
                                    {
                                        //若显示总部的卡类型 1
                                        branchWhere.Append(" AND b.isviponly='1'");
                                        branchWhere.Append(" AND b.branch_no IN(" + grantBranch_noStr + ")");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The branch_no condition is attached to the join, with a LIKE prefix pattern supplied
            // by GetParams.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            // sqlWhere fills slot {0} and branchWhere fills slot {1} of the template.
            var sqlString = string.Format(sqlFormatString, sqlWhere.ToString(), branchWhere.ToString());

            return sqlString;
        }
        /// <summary>The chosen card statuses, written 0,1 or "0","1" or '0','1'.</summary>
        private static string[] CardStatuses(Dictionary<string, JToken> conditions)
        {
            // Example: "\"0\",\"2\"" loses its double quotes and splits into ["0", "2"]; "'0',
            // '2'" is trimmed of spaces and single quotes into the same result.
            return conditions["card_status"].ToObject<string>().Replace("\"", "").Split(',').Select(s => s.Trim().Trim('\'')).ToArray();
        }

        /// <summary>
        /// Mirrors GetSqlString key by key, using the same emptiness test, so each placeholder
        /// written there gets exactly one parameter here. A key handled in only one of the two
        /// methods would leave a placeholder unbound or a parameter unused.
        /// </summary>
        protected List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            DateTime? date;
            DateTime beginDate;
            DateTime endDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to a null DateTime?, the lower bound falls back to
                // 1900-01-01, which admits all dates.
                beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    beginDate = date.Value;

                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later, when time is supplied, is replaced by that
                    // exact time. Earlier dates are extended to 23:59:59 on the same day, so the
                    // whole day counts under <=.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE clauses into prefix matches: branch "01" matches
                // "01", "0101" and so on.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                string[] statuses = CardStatuses(conditions);
                for (int i = 0; i < statuses.Length; i++)
                    parameters.Add(new SqlParameter("@card_status" + i, statuses[i]));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // mobile is the only text filter without a % wildcard; GetSqlString compares it
                // with =.
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_end_date") && !string.IsNullOrEmpty(conditions["vip_end_date"].ToObject<string>().Trim()))
            {
                DateTime dateVipEndDate = default(DateTime);
                // A vip_end_date that cannot be parsed falls back to two years from now.
                if (!DateTime.TryParse(conditions["vip_end_date"].ToString().Trim(), out dateVipEndDate))
                {
                    dateVipEndDate = DateTime.Now.AddYears(2);
                }
                var endDateLength = dateVipEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                parameters.Add(new SqlParameter("@vip_end_date", dateVipEndDate));
            }
            if (conditions.ContainsKey("pointGreater") && !string.IsNullOrEmpty(conditions["pointGreater"].ToObject<string>().Trim()))
            {
                // Point and amount bounds are passed as strings, so SQL Server converts them when
                // comparing with the numeric columns.
                parameters.Add(new SqlParameter("@pointGreater", conditions["pointGreater"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pointLess") && !string.IsNullOrEmpty(conditions["pointLess"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@pointLess", conditions["pointLess"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("amountGreater") && !string.IsNullOrEmpty(conditions["amountGreater"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@amountGreater", conditions["amountGreater"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("amountLess") && !string.IsNullOrEmpty(conditions["amountLess"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@amountLess", conditions["amountLess"].ToObject<string>().Trim()));
            }
            return parameters;
        }
        /// <summary>
        /// Used whenever the caller's sort is empty or contains characters other than letters,
        /// digits and underscores.
        /// </summary>
        protected string GetDefaultSort()
        {
            return "card_type,card_id,vip_name";
        }

        /// <summary>
        /// 批量作废会员卡
        /// </summary>
        /// <param name="cardIdList"></param>
        /// <param name="message"></param>
        public virtual bool AbandCard(List<string> cardIdList, string operId, out string message)
        {
            // Voiding runs three checks in order: positive or negative balance, remaining counted
            // uses, and stored goods. The first check that finds cards returns false with a
            // message naming them. Only if all three pass are the cards set to status 3 in one
            // transaction.
            message = string.Empty;
            var sbCard = new StringBuilder();
            foreach (string card in cardIdList)
            {
                sbCard.AppendFormat("'{0}',", EscapeSql(card));
            }
            var cardsStr = sbCard.ToString().TrimEnd(',');
            var sbAll = new StringBuilder();

            //余额验证
            string sql = GetCardResAmtSQL(cardsStr);
            // A local SysSettingService is created here and used instead of the field of the same
            // name.
            var Results = GetVipResult(sql, ref message);
            var _sysSetSrv = new SysSettingService();
            if (Results.Count > 0)
            {
                var flagResAmt = false;
                var flagResAmtN = false;
                // When the pos_sav_tkzf setting is "1", negative balances are allowed and only
                // positive balances block voiding.
                var pos_sav_tkzf = _sysSetSrv.GetSystemValByVarId("pos_sav_tkzf", "1", true).ToString().Trim();
                var sbNegative = new StringBuilder();
                foreach (var vipo in Results)
                {
                    BatchChangeVipInfoDTO vipTemp = vipo;
                    var resamt = 0m;
                    try
                    {
                        // If any one balance fails to decrypt, the whole batch stops with that
                        // exception's message (and its inner message) and nothing is changed.
                        resamt = LockOper.AmountDecrypt(vipTemp.residual_amt);
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message + (ex.InnerException == null ? string.Empty : ex.InnerException.Message);
                        return false;
                    }
                    if (resamt > 0)
                    {
                        sbAll.Append("会员[" + vipTemp.card_id + "]");
                        sbAll.Append("，");
                        flagResAmt = true;
                    }
                    if (pos_sav_tkzf != "1")
                    {
                        if (resamt < 0)
                        {
                            sbNegative.Append("会员[" + vipTemp.card_id + "]");
                            sbNegative.Append("，");
                            flagResAmtN = true;
                        }
                    }
                }
                // Positive balances are reported ahead of negative ones; if both exist, only the
                // positive-balance cards are named.
                if (flagResAmt)
                {
                    message = sbAll.ToString().TrimEnd('，') + "有余额,请先退余额！！";
                    return false;
                }
                else if (flagResAmtN)
                {
                    message = sbNegative.ToString().TrimEnd('，') + "余额为负数，不允许作废！";
                    return false;
                }
            }
            //计次消费
            sql = GetLuggageInfoSQL(cardsStr);
            Results = GetVipResult(sql, ref message);
            if (Results.Count > 0)
            {
                var flgLuggageInfo = false;
                foreach (var vipo in Results)
                {
                    BatchChangeVipInfoDTO vipTemp = vipo;
                    // sbAll is still empty here, because any earlier append to it ended in a
                    // return.
                    sbAll.Append("会员[" + vipTemp.card_id + "]");
                    sbAll.Append("，");
                    flgLuggageInfo = true;
                }
                if (flgLuggageInfo)
                {
                    message = sbAll.ToString().TrimEnd('，') + "有剩余计次消费次数，请处理后作废！";
                    return false;
                }
            }
            //寄存次数作废提示
            sql = GetCardJCSQL(cardsStr);
            Results = GetVipResult(sql, ref message);
            if (Results.Count > 0)
            {
                var flgLuggageInfo = false;
                foreach (var vipo in Results)
                {
                    BatchChangeVipInfoDTO vipTemp = vipo;
                    sbAll.Append("会员[" + vipTemp.card_id + "]");
                    sbAll.Append("，");
                    flgLuggageInfo = true;
                }
                if (flgLuggageInfo)
                {
                    message = sbAll.ToString().TrimEnd('，') + "有寄存信息，不允许作废，请先取货！";
                    return false;
                }
            }

            // Only the status update is produced; the voiding itself writes no operator log row.
            var sqlList = this.GetAbandCardSQL(cardsStr, operId);

            // The statements run in one transaction and are rolled back together on failure, with
            // the exception text returned in message.
            var tran = Repository.Database.BeginTransaction();
            try
            {
                foreach (var sqlT in sqlList)
                {
                    Repository.Database.ExecuteSqlCommand(sqlT);
                }
                tran.Commit();
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                tran.Rollback();
                return false;
            }
            return true;
        }

        //抛出相应的余额错误提示
        protected virtual string GetCardResAmtSQL(string cardsStr)
        {
            var sqlList = new List<string>();
            var sbSql = new StringBuilder();
            // Returns each card's encrypted residual_amt; AbandCard decrypts these values one by
            // one.
            var sql = string.Format(" SELECT card_id,residual_amt  FROM  dbo.t_rm_vip_info where card_id in ({0}) ", cardsStr);
            return sql;
        }

        //抛出相应的计次消费错误提示
        protected virtual string GetLuggageInfoSQL(string cardsStr)
        {
            var sqlList = new List<string>();
            var sbSql = new StringBuilder();
            // GETDATE() < valid_date keeps only records that have not yet expired at the moment
            // the query runs.
            var sql = string.Format(" SELECT card_id FROM t_rm_vip_stored  where (ret_num>0 OR tot_num=0) AND GETDATE()<valid_date AND card_id in ({0}) ", cardsStr);
            return sql;
        }

        //抛出相应的寄存信息错误提示
        protected virtual string GetCardJCSQL(string cardsStr)
        {
            var sqlList = new List<string>();
            var sbSql = new StringBuilder();
            // The columns are aliased to card_id and card_type so that the rows map onto
            // BatchChangeVipInfoDTO without a separate result type.
            var sql = string.Format(" select card_no as card_id,flow_no as card_type from t_rm_tend_luggage_info where sell_way = 'A' and  card_no in ({0}) ", cardsStr);
            return sql;
        }

        /// <summary>
        /// 执行查询，返回会员结果
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="message"></param>
        /// <returns>list</returns>
        protected virtual List<BatchChangeVipInfoDTO> GetVipResult(string sql, ref string message)
        {
            // Runs a raw SQL string and maps the columns onto the DTO by name, under
            // read-uncommitted isolation. On an error it rolls back, puts the message into message
            // and returns null instead of a list.
            using (var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = Repository.Database.SqlQuery<BatchChangeVipInfoDTO>(sql);
                    var rows = query.ToList();
                    trans.Commit();
                    return rows;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    message = ex.Message;
                }
                return null;
            }
        }
 
        /// <summary>
        /// Get 作废会员SQL
        /// </summary>
        /// <param name="cardsStr"></param>
        /// <param name="operId"></param>
        /// <returns>list</returns>
        protected virtual List<string> GetAbandCardSQL(string cardsStr, string operId)
        {
            // Status 3 is the value that GetSqlString's CASE expression labels 作废. Only
            // card_status is changed; no modifier or modify date is recorded.
            var sqlList = new List<string>();
            var sbSql = new StringBuilder();
            sbSql.AppendFormat(" card_status='{0}' ", "3");
            if (sbSql.Length > 0)
            {
                string sqlBase = " update t_rm_vip_info set {0} where card_id in ({1}) ";
                var sqlCarSource = string.Format(sqlBase, sbSql.ToString().TrimStart(','), cardsStr);

                sqlList.Add(sqlCarSource);
            }
            return sqlList;
        }
    }
}
