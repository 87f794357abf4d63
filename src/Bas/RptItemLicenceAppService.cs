/*
 * Builds a licence report over items and branches and supplies branch lookups that share its
 * licence-flag scoping. GetSqlString joins licence rows to item, branch, brand and class tables,
 * then adds optional LIKE filters, branch-scope clauses and item-authorization clauses, while
 * GetParams supplies values for exactly the LIKE placeholders that GetSqlString added.
 * GetSqlString calls getLicesenceFlag for any operator other than '1001', and that call stores the
 * flag in a static field. The QueryBranches overloads and QueryBranchById then read that field, so
 * their branch scoping depends on the flag fetched last.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Report service whose SQL text, parameters, summary SQL and default sort are supplied to
    /// BaseReportAppService through the overrides below.
    /// </summary>
    public class RptItemLicenceAppService : BaseReportAppService<RptItemLicenceDTO>
    {
        /// <summary>
        /// Static, so one value is shared by every instance and holds the flag of whichever
        /// operator was looked up last. It stays null until getLicesenceFlag runs, and null counts
        /// as "not '1'" in the comparisons below.
        /// </summary>
        public static string flagGetLicen;
       
        /// <summary>
        /// Operator lookup used only to read the licence flag.
        /// </summary>
        private IOperService _operSrv;

        /// <summary>
        /// Creates a new OperService for each instance instead of receiving one from outside.
        /// </summary>
        public RptItemLicenceAppService()
            : base()
        {
            _operSrv = new OperService();
        }

        /// <summary>
        /// Returns the report SELECT with every WHERE clause put in place of {0}. The filters are
        /// ANDed onto "(1=1)", so an empty filter set still gives valid SQL.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append
                        (@" select
                            b.sheet_no,
                            b.branch_no,
                            c.branch_name,
                            b.item_no,
                            a.item_subno,
                            a.item_name,
                            b.item_barcode,
                            a.item_brand,
                            d.item_brandname,
                            e.item_clsno,
                            e.item_clsname,
                            b.licence
                        from t_bd_licence_info as b
                        inner join t_bd_item_info a on a.item_no = b.item_no
                        inner join t_bd_branch_info c on c.branch_no = b.branch_no
                        inner join t_bd_item_brand d on d.item_brand = a.item_brand
                        inner join t_bd_item_cls e on e.item_clsno = a.item_clsno
                        where (1=1) {0}
                        ");

            // Collects the extra WHERE clauses. Each LIKE clause here must be matched by a
            // parameter added under the same condition in GetParams, or the query will reference
            // an undeclared parameter.
            StringBuilder StrPD = new StringBuilder();

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                StrPD.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                StrPD.Append(" AND b.item_barcode like @item_barcode ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                StrPD.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                StrPD.Append(" AND a.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                StrPD.Append(" AND ( b.branch_no like @branch_no )");
            }


            // strBranch is joined into the SQL text exactly as returned, with no quotes added. It
            // must already be in SQL form: a single value in the equality clauses and a list
            // inside IN(...).
            string strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator '1001' gets no branch restriction. For every other operator, an empty
            // strBranch adds "AND 1=2", which returns no rows.
            if (currentOperId != "1001")
            {
                // True when the operator's flag is anything other than "1", including null.
                var flagLicensence = getLicesenceFlag(currentOperId) != "1";
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        // For a header branch, the report shows branches whose branch_header is
                        // strBranch, plus strBranch itself when its trade_type is '1'. Only the
                        // first four characters of the licence's branch_no are compared.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            StrPD.Append
                                (" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + strBranch
                                + " or (trade_type = '1' and branch_no ="
                                + strBranch
                                + ") )");
                        }
                        else
                        {
                            // A non-header branch whose flag is not "1" sees only its own
                            // four-character prefix. With flag "1", it sees every branch under its
                            // own header, plus the header itself when its trade_type is '1'.
                            if (flagLicensence)
                            {
                                StrPD.Append(" AND left(b.branch_no,4)=" + strBranch);
                            }
                            else
                            {
                                StrPD.Append
                                (" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header ="
                                + "(select branch_header from t_bd_branch_info where branch_no=" + strBranch
                                + ")  or (trade_type = '1' and branch_no ="
                                + "(select branch_header from t_bd_branch_info where branch_no=" + strBranch
                                + ")))");
                            }

                        }
                    }
                    else StrPD.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        // For an area login at branch '0000', a flag other than "1" restricts rows
                        // to the granted list. Flag "1" drops only prefixes that have a header
                        // other than '0000', so prefixes with no row in t_bd_branch_info also
                        // pass.
                        if (flagLicensence)
                        {
                            StrPD.Append(" AND left(b.branch_no,4) IN(" + strBranch + ")");
                        }
                        else
                        {
                            StrPD.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                        }

                    }
                    else StrPD.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // For a non-area login at '0000', the same exclusion applies whatever the flag
                    // is.
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        StrPD.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else StrPD.Append(" AND 1=2");
                }
            }

            //根据商品的分类授权与品牌授权 进行权限验证
            bool isUsePriceDataAuthorization = this.UsePriceDataAuthorization();
            //检测操作员是否被授权 
            DataRightType dataRightType = DataRightType.Class_Number;
            string operGrandNos = null;
            // dataRightType starts as Class_Number but is always overwritten through the out
            // parameter. operGrandNos is placed inside IN(...) as is.
            bool isGrantOpers = this.CheckDataGrant(currentOperId, out dataRightType, out operGrandNos);
            if (isUsePriceDataAuthorization)
            {
                if (isGrantOpers)
                {
                    // A grant type that is neither Brand_Number nor Class_Number adds no item
                    // clause.
                    if (dataRightType == DataRightType.Brand_Number)
                    {
                        string sysSetBrandBit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When the system value is "1", the full brand code must be in the list.
                        // Otherwise the first two or the first one characters of the brand are
                        // matched against the list.
                        if (sysSetBrandBit == "1")
                        {
                            StrPD.AppendFormat(" AND (a.item_brand IN({0})) ", operGrandNos);
                        }
                        else
                        {
                            StrPD.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", operGrandNos);
                        }
                    }
                    else if (dataRightType == DataRightType.Class_Number)
                    {
                        // Class prefixes are matched at two or one characters. With operGrandNos
                        // "'01','2'", class "0105" matches by its first two characters and "2301"
                        // by its first one.
                        StrPD.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", operGrandNos);
                    }
                }
                else//没有授权 不应该让其看到任何数据
                {
                    // With item authorization on but no grant for the operator, the report returns
                    // no rows. With authorization off, no item clause is added at all.
                    StrPD.Append(" AND 1=2");
                }
            }

            string sql = StrPD.Length > 0 ? StrPD.ToString() : "";

            // The builder's text takes the place of {0}. An empty builder leaves only "(1=1)".
            string sqlString = string.Format(strBuilder.ToString(),
                                                            StrPD);

            return sqlString;
        }

        /// <summary>
        /// Reads the operator's licence flag and also stores it in the static field that the branch
        /// queries read.
        /// </summary>
        public string getLicesenceFlag(string oper_id)
        {
            flagGetLicen = _operSrv.GetOperator(oper_id).get_licesence_flag;
            return flagGetLicen;
        }

        /// <summary>
        /// Returns open branches (IsClose not "1") that match the filters, with each branch's apply
        /// branch looked up. query and clsNo are trimmed unconditionally, so they must not be null.
        /// areaNo is trimmed only when isArea is true.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var result = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                result = result.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                result = result.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // An area login keeps branches whose branch_clsno starts with areaNo. Otherwise the
            // four-character restriction to loginBranchNo applies only when the stored flag is not
            // "1" and the login branch is not '0000'.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                result = result.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else if (flagGetLicen != "1")
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // A pipe-separated list of trade types to keep, for example "1|2".
                var arr = contrainTradeTypes.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Keeps a branch only when its first four characters match a four-character branch
                // record whose trade_type is not in the excluded list. The exclusion applies to
                // that parent record, not to the branch itself.
                result = result.Join(this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left join on
            // apply_branch_no, so branches with no matching apply branch are still returned.
            var branches = result.GroupJoin(this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t = t, left1 = left1 }).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
            {
                id = h.t.branch_no,
                name = h.t.branch_name,
                man = h.t.branch_man,
                tel = h.t.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });
            // total counts every match before paging, so the initial value of 1 is always
            // replaced.
            total = branches.Count();
            if (pageIndex != null && pageSize != null)
                branches = branches.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return branches.ToList();
        }
        /// <summary>
        /// Same as the overload above, except that closed branches are left out only when status is
        /// null or empty. Any non-empty status also returns closed branches.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var result = this.Repository.t_bd_branch_info.AsQueryable();
            if (status == null || string.IsNullOrEmpty(status))
            {
                result = result.Where(b => b.IsClose != "1");
            }

            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                result = result.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                result = result.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                result = result.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else if (flagGetLicen != "1")
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                result = result.Join(this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            var branches = result.GroupJoin(this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t = t, left1 = left1 }).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
            {
                id = h.t.branch_no,
                name = h.t.branch_name,
                man = h.t.branch_man,
                tel = h.t.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });
            total = branches.Count();
            if (pageIndex != null && pageSize != null)
                branches = branches.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return branches.ToList();
        }
        /// <summary>
        /// Finds branches whose number contains id, without paging. A blank id returns null instead
        /// of an empty list, and a null id throws because Trim is called on it.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo)
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;
            var result = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Unlike QueryBranches, the area match here is exact equality on branch_clsno, not
                // a prefix match.
                result = result.Where(b => b.branch_clsno == areaNo.Trim());
            }
            else 
            {
                if (flagGetLicen != "1")
                {
                    if (branchNo.Trim() != "0000")
                    {
                        result = result.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // filterTradeType excludes branches by their own trade_type. In QueryBranches the
                // exclusion is checked on the four-character parent.
                result = result.Where(s => !arr.Contains(s.trade_type));
            }

            // The check succeeds when the character '5' appears anywhere in tradeType, so "15"
            // triggers it as well.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // Keeps only branches whose four-character parent record exists and has a
                // trade_type other than "8", "5" or "6".
                result = result.Join(this.Repository.t_bd_branch_info, b => b.branch_no.Substring(0, 4), b1 => b1.branch_no, (b, b1) => new { b = b, b1 = b1 }).Where(x => x.b1.trade_type != "8" && x.b1.trade_type != "5" && x.b1.trade_type != "6").OrderBy(x => x.b.branch_no).Select(x => x.b);
            }

            var branches = result.GroupJoin(this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p = p, left1 = left1 }).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
            {
                id = h.p.branch_no,
                name = h.p.branch_name,
                man = h.p.branch_man,
                tel = h.p.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });
            return branches.ToList();
        }

        /// <summary>
        /// This report provides no summary SQL.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Default ordering for the report; each name is a column in the SELECT list.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,sheet_no,item_no";
        }

        /// <summary>
        /// Wraps each value for the placeholders that GetSqlString added. item_no, item_barcode and
        /// item_subno match anywhere in the value (" 123 " becomes "%123%"), while item_clsno and
        /// branch_no match from the start ("01" becomes "01%"). The time argument is not used.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", "%" + conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }



            return parameters;
        }

    }
}
