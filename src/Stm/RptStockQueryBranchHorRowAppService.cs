/*
 * Builds a stock report with one row per item and one quantity column per branch, by pivoting
 * per-branch stock rows in SQL Server. QueryBranch decides which branches the logged-in operator
 * may see. GetSqlString, GetGridColumnsDynamic and GetDynamicSumSqlString each call it and turn
 * the same branch codes into, in turn, pivot columns named qty_<code> plus total_qty, grid columns
 * with those field names, and a SUM list over those aliases. Item filters are written as named
 * placeholders in GetSqlString and filled by GetParams, which tests each condition the same way.
 * Branch selections arrive as ';'-separated entries, and each code is the six characters after the
 * last '['.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service for RptStockQueryItemDTO rows; it supplies the SQL text, parameters, default
    /// sort, grid columns and totals select list through the overrides below.
    /// </summary>
    public class RptStockQueryBranchHorRowAppService : BaseReportAppService<RptStockQueryItemDTO>
    {

        /// <summary>
        /// Read in both GetSqlString and GetParams for the same brand setting, so the SQL and its
        /// parameter choose exact or prefix matching alike.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Used by QueryBranch for the other-stock right and by GetGridColumnsDynamic for price
        /// rights.
        /// </summary>
        private IOperGrantService operGntSrv = new OperGrantService();
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Slots are filled at the end: {0} extra select columns, {1} the PIVOT IN list, {2}
            // the WHERE text, {3} the quoted current branch passed to dbo.fn_get_branch_price.
            // Branch info is joined on the first four characters of the stock branch. The inner
            // GROUP BY makes rows that repeat through the price and supplier joins collapse into
            // one per item, branch and quantity. PIVOT then makes each listed branch_no a column,
            // and the outer GROUP BY sums those columns per item.
            var sql = @"SELECT t.item_no,t.item_subno,t.item_name,t.unit_no,t.item_size,t.ref_sale_price,t.ref_price,t.ref_vip_price {0} 
							FROM (
								SELECT i.item_no,i.item_subno,i.item_name,i.unit_no,i.item_size,a.branch_no,a.stock_qty 
                                ,i.sale_price as ref_sale_price,
 dbo.fn_get_branch_price(i.item_no,'price',{3}) as ref_price,
i.vip_price as ref_vip_price
								FROM t_im_branch_stock as a
									 LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no 
									 LEFT JOIN t_bd_branch_info b ON b.branch_no=left(a.branch_no,4) 
									 LEFT JOIN t_pc_branch_price p ON p.item_no = i.item_no AND p.branch_no = b.branch_no 
                                     LEFT JOIN t_bd_supcust_info s ON s.supcust_no = p.supcust_no AND s.supcust_flag = 'S' 

								{2}   

								GROUP BY i.item_no,i.item_subno,i.item_name,i.unit_no,i.item_size,a.branch_no,a.stock_qty
                                ,i.sale_price ,i.price ,i.vip_price
							) AS  w  PIVOT (SUM(stock_qty) FOR branch_no  IN ({1})) AS t
							GROUP BY t.item_no,t.item_subno,t.item_name,t.unit_no,t.item_size,t.ref_sale_price,t.ref_price,t.ref_vip_price ";
            // strWhere1 collects extra select columns for {0}, and strWhere2 collects the
            // bracketed branch list for {1}.
            var strWhere1 = string.Empty;
            var strWhere2 = string.Empty;
            // Only branches returned here may become columns, whatever the request selects.
            var queryBranch = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (queryBranch.Count > 0 && queryBranch != null)
            {
                // Opens the total expression; one term per branch is added, and the trailing '+'
                // is removed before it is closed.
                var total_qty = "(";

                //判断有没有选择仓库
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    var branchNos = conditions["branch_no"].ToObject<string>().Trim();
                    string[] sArray = branchNos.Split(';');
                    var branchNo = string.Empty;
                    foreach (var node in sArray)
                    {
                        // "Store A[100101]" gives LastIndexOf('[') = 7 and the code "100101". An
                        // entry without '[' gives index -1 + 1 = 0, so its first six characters
                        // are taken. An entry with fewer than six characters after that point
                        // makes Substring throw.
                        branchNo = node.Substring(node.LastIndexOf('[') + 1, 6);
                        // Codes that fail the letter-or-digit test or are not in queryBranch are
                        // dropped, so only visible branches reach the SQL text.
                        if (!IsSafeBranchNo(branchNo) || !queryBranch.Any(b => b.id == branchNo)) continue;
                        // For branches 100101 and 100102 this yields " ,ISNULL(SUM([100101]),0) AS
                        // qty_100101 " and the same for 100102; the qty_ aliases are the field
                        // names that the grid and the sum list use.
                        strWhere1 += " ,ISNULL(SUM([" + branchNo + "]),0) AS qty_" + branchNo + " ";
                        total_qty += " ISNULL(SUM([" + branchNo + "]),0)+";
                        strWhere2 += "[" + branchNo + "],";
                    }
                }
                if (strWhere2 == string.Empty)
                {
                    // With no branch selected, or none of the selected ones among those QueryBranch
                    // returns, every branch QueryBranch returns becomes a column (the IN filter
                    // below then leaves no rows).
                    // Here r.id goes straight into the SQL without the character test.
                    queryBranch.GroupBy(b => b.id).Select(g => g.First()).ToList().ForEach(r =>
                    {
                        // Grouping by id first is needed because QueryBranch can return one branch
                        // several times, once per branch that names it as apply_branch_no; a
                        // repeated code would repeat a pivot column.
                        strWhere1 += " ,ISNULL(SUM([" + r.id + "]),0) AS qty_" + r.id + " ";
                        total_qty += " ISNULL(SUM([" + r.id + "]),0)+";
                        strWhere2 += "[" + r.id + "],";
                    });
                }
                // Continuing the example: strWhere2 becomes "[100101],[100102]" and total_qty
                // becomes "( ISNULL(SUM([100101]),0)+ ISNULL(SUM([100102]),0)) AS total_qty ",
                // which is appended after a comma.
                strWhere2 = strWhere2.TrimEnd(',').ToString();
                total_qty = total_qty.TrimEnd('+').ToString();
                total_qty += ") AS total_qty ";
                strWhere1 += "," + total_qty;
            }
            var str = new StringBuilder();
            // Quoted here so {3} sits in the SQL as a string literal argument.
            str.Append("'" + currentBranchNo + "'");
            var where = new StringBuilder();


            // Each filter adds a placeholder that GetParams must supply; both methods test the
            // key, null-ness and trimmed emptiness the same way, so changing one test without the
            // other leaves a placeholder without a value or adds an extra parameter.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND ( i.item_no LIKE @item_no )");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With the setting "1" the brand must match exactly; any other value, including
                // the default "0", allows a prefix match through LIKE.
                var oneLevelBrand6 = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (oneLevelBrand6 == "1")
                {
                    where.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    where.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            // s is left-joined, but this condition keeps only rows with a supplier row that
            // matches.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.supcust_no LIKE @supcust_no");//供应商编码 
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_rem LIKE @item_rem");//说明
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_name LIKE @item_name");//商品名称
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("sale_flag") && !string.IsNullOrEmpty(conditions["sale_flag"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.sale_flag LIKE @sale_flag");//销售标识
            }
            // Zero-stock rows are removed before the pivot, so a branch column for such an item
            // ends as 0 through ISNULL.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                where.Append(" AND a.stock_qty <> 0 ");
            }
            // Applies only when the key is present and false. Rows with no price row for the
            // branch are also removed, because NULL <> '2' is not true.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                where.Append(" AND p.sale_flag <> '2' ");
            }
            // Re-parses the selection with the same checks as the column loop, so the rows fed
            // into the pivot come from the same codes as the columns. Without a selection, every
            // branch's stock rows feed the pivot, and only the listed columns appear.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                var branchNos = string.Empty;
                var branchNo = conditions["branch_no"].ToObject<string>().Trim();
                string[] sArray = branchNo.Split(';');
                foreach (var node in sArray)
                {
                    var nodeNo = node.Substring(node.LastIndexOf('[') + 1, 6);
                    if (!IsSafeBranchNo(nodeNo) || !queryBranch.Any(b => b.id == nodeNo)) continue;
                    branchNos += "'" + nodeNo + "',";
                }
                where.Append(" AND a.branch_no IN (" + (branchNos == string.Empty ? "NULL" : branchNos.TrimEnd(',').ToString()) + ") ");
            }
            // orderSql is the WHERE clause. With no filters at all there is no WHERE, and the
            // non-empty item_no test is skipped too. With only item_no it becomes " WHERE 1=1 and
            // isnull(i.item_no,'')<>''  AND ( i.item_no LIKE @item_no )".
            var orderSql = where.Length > 0 ? string.Format(" WHERE 1=1 and isnull(i.item_no,'')<>'' {0}", where.ToString()) : "";
            var mysql = string.Format(sql, strWhere1, strWhere2, orderSql, str);
            return mysql;
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        //1）判断是否为连锁总部（branch_no.Substring(0,4) = '1001' or branch_header = '0000'）
        //a.连锁总部 所有连锁门店
        //b.普通门店 仓库没有设置领用门店（领用门店为空）的仓库及其负责门店（都为当前门店）
        //c.area login 传进来的门店为区域门店队列中最高级门店的,那么根据区域向下查询门店的范围
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId, string branchlist = "")
        {
            // rs stays a deferred query; each step below narrows it, and nothing runs until ToList
            // at the end.
            var qq = new EvmetorRepository();
            // Open branches are kept, and branches of trade type 5 or 6 are kept even when closed;
            // types 5 and 6 are also re-added in every narrowing below.
            var rs = from b in qq.t_bd_branch_info
                     where (b.IsClose != "1" || b.trade_type == "5" || b.trade_type == "6")
                     select b;
            // Area login keeps branches whose branch_clsno starts with the trimmed area code; for
            // area "01" that is every class "01…".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                rs = from e in rs
                         where e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim()
                         select e;
            }
            else
            {
                // "0000" is handled in the else part below; every other login branch is narrowed
                // here.
                if (loginBranchNo.Trim() != "0000")
                {
                    // Trade type "1" sees branches whose first four characters equal the login
                    // branch, or whose branch_header is the login branch.
                    if (loginTradeType == "1")
                    {
                        rs = from e in rs
                             where (e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                             e.branch_header == loginBranchNo.Trim() ||
                             e.trade_type == "5" ||
                             e.trade_type == "6")
                             select e;
                    }
                    else
                    {
                        // Other trade types are narrowed to their own four-character prefix unless
                        // the operator holds the other-stock right, in which case rs keeps every
                        // open branch.
                        var bool1 = operGntSrv.HasOtherStockRight(currentOperId);
                        if (!bool1)
                        {
                            rs = from e in rs
                                 where (e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                             e.trade_type == "5" ||
                             e.trade_type == "6")

                                 select e;
                        }
                    }
                }
                else
                {
                    // Login "0000" with operator "1001" is not narrowed further.
                    if (currentOperId != "1001")
                    {
                        // The type-1 branch numbers are loaded into a list first, then used in
                        // Contains. This keeps header-0000 branches, types 5 and 6, and branches
                        // whose four-character prefix is not a type-1 branch number.
                        var chainStoreBranchNo = from e in qq.t_bd_branch_info
                                                 where e.trade_type == "1"
                                                 select e.branch_no;
                        var chainStoreBranches = chainStoreBranchNo.ToList();
                        rs = from e in rs
                             where e.branch_header == "0000" ||
                             e.trade_type == "5" ||
                             e.trade_type == "6" ||
                             !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                             select e;
                    }
                }
            }
            // Branches that name another branch as apply_branch_no, taken from the same visible
            // set.
            var branches = from s in rs
                           where s.apply_branch_no != "" && s.apply_branch_no != null
                           select s;
            // Left join: each branch appears once per visible branch whose apply_branch_no is its
            // number, or once with null apply fields when none does, so ids can repeat in the
            // result.
            var query = from t in rs
                        join l1 in branches on t.branch_no equals l1.apply_branch_no into g
                        from l in g.DefaultIfEmpty()
                        select new BranchDTO()
                        {
                            id = t.branch_no,
                            name = t.branch_name,
                            man = t.branch_man,
                            tel = t.branch_tel,
                            apply_branch_no = l.branch_no,
                            apply_branch_name = l.branch_name
                        };
            var branchLst = new List<string>();
            // The optional branchlist is parsed like the report selection, taking six characters
            // after the last '[' per ';' entry, and limits the result to those ids. Codes that
            // match no visible branch give an empty list.
            if (!string.IsNullOrEmpty(branchlist))
            {
                string[] sArray = branchlist.Split(';');
                foreach (var node in sArray)
                {
                    var branchNo = node.Substring(node.LastIndexOf('[') + 1, 6);
                    branchLst.Add(branchNo);
                }
                //把符合条件的集合传入做比较
                query = query.Where(a => branchLst.Contains(a.id));
            }
            return query.ToList();
        }

        /// <summary>
        /// True when at least one supplier row has both the given number and flag; both values are
        /// sent as parameters.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var repository = new EvmetorRepository();
            var sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var supcusts = repository.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            return supcusts.Count != 0;
        }

        /// <summary>
        /// Callers put codes into SQL text only when this returns true. char.IsLetterOrDigit also
        /// accepts non-Latin letters and digits, and an empty string passes because All over no
        /// characters is true.
        /// </summary>
        private static bool IsSafeBranchNo(string branchNo)
        {
            return branchNo.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// Returns only parameters whose placeholder GetSqlString wrote, under the same per-key
        /// tests. only_validStock, obsolete_item and branch_no need none because they are written
        /// as literals.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match: "A12" becomes "A12%".
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // The item name alone is matched anywhere in the text: "milk" becomes "%milk%".
                paras.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The same setting as in GetSqlString: with "1" no wildcard is added, to match the
                // '=' comparison.
                var oneLevelBrand6 = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (oneLevelBrand6 == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));//品牌编码
                }
                else
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));//品牌编码
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var str = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with '[' that contains ']' is taken as a picked code and
                // matched exactly; otherwise it is matched as a prefix.
                if (str.IndexOf('[') == 0 && str.Contains('[') && str.Contains(']'))//用输入支持模糊查询之后查不到数据了，就取[]内编码查询
                {
                    // "[S001]Acme" gives IndexOf(']') = 5 and Substring(1, 4) = "S001"; "[]x"
                    // gives an empty code.
                    str = str.Substring(1, str.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@supcust_no", str));//供应商编码
                }
                else
                {
                    paras.Add(new SqlParameter("@supcust_no", str + "%"));//供应商编码
                }
            }
            if (conditions.ContainsKey("sale_flag") && !string.IsNullOrEmpty(conditions["sale_flag"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_flag", conditions["sale_flag"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            // Returns null, not an empty list, when there is no context or no visible branch;
            // callers must handle null.
            if (dic == null || dic.Count <= 0) return null;
            var loginBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            var loginTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            // isArea is true only when the key holds a value that SIConverter.TryBool reads as
            // true.
            var isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            var areaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            var currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;
            //格式化模板里带出来的数据格式
            var branch_no = string.Empty;
            if (dic.ContainsKey("branch_no") && !string.IsNullOrEmpty(dic["branch_no"].ToString().Trim()))
            {
                branch_no = dic["branch_no"].ToString().Trim();
            }
            // Unlike GetSqlString, the selection is passed as branchlist, so the branch columns
            // are limited to the selected codes without the letter-or-digit test.
            var queryBranch = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branch_no);
            if (queryBranch == null || queryBranch.Count <= 0) return null;
            var cols = new List<GridColumnDTO>();

            // The five fixed item columns take orderIndex 0 to 4, and their field names match the
            // select columns of GetSqlString.
            cols.Add(new GridColumnDTO
            {
                flag = "RptStockQueryBranchHorRow",
                field = "item_no",
                title = "货号",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 0
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptStockQueryBranchHorRow",
                field = "item_subno",
                title = "自编码",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 1
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptStockQueryBranchHorRow",
                field = "item_name",
                title = "商品名称",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 2
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptStockQueryBranchHorRow",
                field = "unit_no",
                title = "单位",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 3
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptStockQueryBranchHorRow",
                field = "item_size",
                title = "规格",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 4
            });
            // Each price column is added only with its own right or the All right; the SQL always
            // returns all three prices, and only the grid hides them.
            var rights = operGntSrv.GetPriceRights(currentOperId);
            if (rights.Contains(PriceGrantType.Retail) || rights.Contains(PriceGrantType.All))
            {
                cols.Add(new GridColumnDTO
                {
                    flag = "RptStockQueryBranchHorRow",
                    field = "ref_sale_price",
                    title = "参考零售价",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 5
                });
            }
            if (rights.Contains(PriceGrantType.Purchase) || rights.Contains(PriceGrantType.All))
            {
                cols.Add(new GridColumnDTO
                {
                    flag = "RptStockQueryBranchHorRow",
                    field = "ref_price",
                    title = "参考进价",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 6
                });
            }
            if (rights.Contains(PriceGrantType.VIPPrice) || rights.Contains(PriceGrantType.All))
            {
                cols.Add(new GridColumnDTO
                {
                    flag = "RptStockQueryBranchHorRow",
                    field = "ref_vip_price",
                    title = "参考会员价",
                    width = 80,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 7
                });
            }
            // Duplicate ids from the join in QueryBranch are removed so each branch gets one
            // column.
            queryBranch.GroupBy(b => b.id).Select(g => g.First()).ToList().ForEach(p =>
            {
                // field "qty_" + id must equal the alias built in GetSqlString. Every branch
                // column shares orderIndex 8, so their relative order is the order QueryBranch
                // returned.
                cols.Add(new GridColumnDTO
                {
                    flag = "RptStockQueryBranchHorRow",
                    field = "qty_" + p.id,
                    title = p.name,
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 8
                });
            });

            return cols;
        }


        #region 动态获取行合计sql语句
        /// <summary>
        /// 动态获取行合计sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="whereCondition">格子数据</param>
        /// <returns></returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // Missing or null entries keep these defaults, so QueryBranch still runs with an empty
            // branch, an empty trade type and a non-area login.
            var currentOperId = string.Empty;
            var loginBranchNo = string.Empty;
            var loginTradeType = string.Empty;
            var isArea = false;
            var areaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null)
                    loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null)
                    loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null)
                    isArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null)
                    areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null)
                    currentOperId = whereCondition["currentOperId"].ToString();
            }
            // The branch set must match the one GetSqlString used, or a SUM here would name a qty_
            // alias the report query does not have.
            var queryBranch = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId);
            if (queryBranch == null || queryBranch.Count <= 0) return string.Empty;

            // The total comes first. With branches 100101 and 100102 the result is "SUM(total_qty)
            // AS total_qty,SUM(qty_100101) AS qty_100101,SUM(qty_100102) AS qty_100102".
            string strWhereSum = "SUM(total_qty) AS total_qty,";
            var branch_no = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch_no = conditions["branch_no"].ToObject<string>().Trim();
            }
            // The fallback to all branches applies only when no selection is given. If codes are
            // given but none pass the checks, only the total remains.
            if (!string.IsNullOrEmpty(branch_no))//判断有没有选择仓库
            {
                var branchNos = branch_no;
                string[] sArray = branchNos.Split(';');
                foreach (var node in sArray)
                {
                    // Same parsing and checks as in GetSqlString, so the summed aliases are the
                    // ones the pivot produced.
                    var branchNo = node.Substring(node.LastIndexOf('[') + 1, 6);
                    if (!IsSafeBranchNo(branchNo) || !queryBranch.Any(b => b.id == branchNo)) continue;
                    strWhereSum += "SUM(qty_" + branchNo + ") AS qty_" + branchNo + ",";
                }
            }
            else
            {
                // Deduplicated by id as in GetSqlString's fallback, so no alias is summed twice.
                foreach (var r in queryBranch.GroupBy(b => b.id).Select(g => g.First()))
                {
                    strWhereSum += "SUM(qty_" + r.id + ") AS qty_" + r.id + ",";
                }
            }

            // Removes the comma left by the last entry; with no branch entries it removes the
            // comma after the total.
            strWhereSum = strWhereSum.TrimEnd(',');
            return strWhereSum;
        }
        #endregion
    }
}
