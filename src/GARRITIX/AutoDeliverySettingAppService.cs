/*
 * Builds and runs the queries behind an auto-delivery settings screen: a list of open branches to
 * choose from, each item class's weekday delivery flags for one branch, and a save that replaces a
 * branch's flag rows. Caller context such as operator, branch, trade type and area login arrives
 * as a JSON dictionary, where missing keys fall back to empty or false. Permission helpers return
 * SQL fragments that begin with AND, or are empty, and are appended to the hand-built query text
 * before it runs. Reads use read-uncommitted transactions that are committed once the rows are
 * read into a list.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class AutoDeliverySettingAppService : BaseAppService
    {



        /// <summary>
        /// Creates the settings, operator-grant and branch services used by the query and
        /// permission methods below.
        /// </summary>
        public AutoDeliverySettingAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
             _branchSrv = new BranchService();
        }
        /// <summary>
        /// Returns open branches with trade type 1, 2, 3 or 8, each joined to the branch named in
        /// its apply_branch_no, so a branch with no matching apply branch is dropped by the inner
        /// join.
        /// </summary>
        public List<AutoDeliveryBranchDTO> QueryTreeBranchs(Dictionary<string, JToken> conditions)
        {
            var currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
            var currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
            var isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;
            var currentOperId = conditions.ContainsKey("currentOperId") ? conditions["currentOperId"].ToObject<string>() : "";
            var currentBranchNo = conditions.ContainsKey("currentBranchNo") ? conditions["currentBranchNo"].ToObject<string>() : "";
            var sb = new StringBuilder();
            sb.Append(@"
select
id=b.branch_no, name = b.branch_name, man = b.branch_man, tel=b.branch_tel, apply_branch_no=b.branch_no, apply_branch_name=s.branch_name,
branch_header = b.branch_header, trade_type = b.trade_type
from t_bd_branch_info as b inner join t_bd_branch_info as s on b.apply_branch_no = s.branch_no
where 1=1 and b.IsClose != '1' and b.trade_type in( '1','2','3','8') ");
            // The fragment from GrantByBranch must be appended before the trade-type clause and
            // while the WHERE clause is still open, since both are plain AND conditions on alias
            // "b".
            var strGrantBranch = this.GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strGrantBranch);
            // When the caller's own trade type is "1", rows with that same trade type are left out
            // of the list.
            if (currentBranchTradeType == "1")
            {
                sb.Append(" and b.trade_type != '1' ");
            }
            
            using (DbContextTransaction transaction = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // The query text has no parameters, so an empty array is passed.
                    List<SqlParameter> param = new List<SqlParameter>();
                    var dbResult = this.Repository.Database.SqlQuery<AutoDeliveryBranchDTO>(sb.ToString(), param.ToArray());
                    var items = dbResult.ToList();
                    transaction.Commit();
                    return items;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Returns one row per item class with a one- or two-character code, carrying that branch's
        /// Monday–Sunday flags, and 0 where the branch has no saved row for the class.
        /// </summary>
        public List<ImAutoplanSetDTO> QueryAutoPlans(Dictionary<string, JToken> conditions, string branch_no, string item_clsno)
        {
            var currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
            var currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
            var isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;
            var currentOperId = conditions.ContainsKey("currentOperId") ? conditions["currentOperId"].ToObject<string>() : "";
            var currentBranchNo = conditions.ContainsKey("currentBranchNo") ? conditions["currentBranchNo"].ToObject<string>() : "";
            var sb = new StringBuilder();
            sb.Append(@"select cls.item_clsno,cls.item_clsname,
isnull(s.monday,0) as monday,
isnull(s.tuesday,0) as tuesday,
isnull(s.wednesday,0) as wednesday,
isnull(s.thursday,0) as thursday,
isnull(s.friday,0) as friday,
isnull(s.saturday,0) as saturday,
isnull(s.sunday,0) as sunday
from t_bd_item_cls as cls
left join t_im_autoplan_set as s on cls.item_clsno = s.item_clsno and s.branch_no = @branch_no
where len(cls.item_clsno) in (1,2) ");

            // Prefix filter: "0" matches codes "0" and "01", while "01" matches only "01", because
            // of the length limit above.
            if (!string.IsNullOrWhiteSpace(item_clsno))
            {
                sb.Append(" and cls.item_clsno like @item_clsno + '%' ");
            }

            // Adding "1=2" returns no rows: for a target branch of trade type "0", or when both
            // the caller and the target are trade type "1"; if the branch is not found, neither
            // case applies.
            var branchInfo = this._branchSrv.GetBranchInfo(branch_no);
            if (branchInfo != null && branchInfo.trade_type == "0")
            {
                sb.Append(" and 1=2 ");
            }
            else if (currentBranchTradeType == "1" && branchInfo != null && branchInfo.trade_type == "1")
            {
                sb.Append(" and 1=2 ");
            }

            var strGrantClass = this.GrantByClass("cls", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(strGrantClass);
            using (DbContextTransaction transaction = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    List<SqlParameter> param = new List<SqlParameter>();
                    // A null branch_no is bound as an empty string so the left join still runs and
                    // every flag comes back as 0.
                    param.Add(new SqlParameter("@branch_no", branch_no ?? string.Empty));
                    // @item_clsno is added only when the LIKE clause that uses it was appended;
                    // both depend on the same test.
                    if (!string.IsNullOrWhiteSpace(item_clsno))
                    {
                        param.Add(new SqlParameter("@item_clsno", item_clsno));
                    }
                    var dbResult = this.Repository.Database.SqlQuery<ImAutoplanSetDTO>(sb.ToString(), param.ToArray());
                    var items = dbResult.ToList();
                    transaction.Commit();
                    return items;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns false with err set when validation fails; otherwise it replaces the branch's
        /// stored plan rows inside one transaction and returns true.
        /// </summary>
        public bool SaveAutoPlans(string branch_no, List<ImAutoplanSetDTO> rows, JObject data, ref string err)
        {
            var str = branch_no;
            try
            {
                var lst = this.Repository.t_im_autoplan_set.Where(t => t.branch_no == str);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // Validation runs inside the transaction, so a failure rolls back an empty
                    // transaction before anything is written.
                    if (!this.ValidateBeforeSaveAutoPlans(str, rows, ref err))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    var autoplan_set = ConvertDTOtoEntity(str, rows);
                    // The branch's existing rows are deleted before the converted rows are added
                    // and saved, so the save replaces the whole set rather than merging with it;
                    // an exception before Commit leaves the using block to dispose the uncommitted
                    // transaction.
                    var sqlDel = GetDeletmAutoplanSetListSql(str);
                    this.Repository.Database.ExecuteSqlCommand(sqlDel);
                    Repository.Add<t_im_autoplan_set>(autoplan_set);
                    Repository.Save();
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stops at the first row whose item_clsno is null or blank; an empty list passes.
        /// </summary>
        public bool ValidateBeforeSaveAutoPlans(string branch_no, List<ImAutoplanSetDTO> rows, ref string err)
        {
            foreach (ImAutoplanSetDTO r in rows)
            {
                if (string.IsNullOrWhiteSpace(r.item_clsno))
                {
                    err = string.Format("商品类型编码不能为空！");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Doubles single quotes so the branch number stays one SQL literal, for example A'1
        /// becomes 'A''1'; null gives ''.
        /// </summary>
        public string GetDeletmAutoplanSetListSql(string branch_no)
        {
            return string.Format(" delete from t_im_autoplan_set where branch_no = '{0}' ", (branch_no ?? string.Empty).Replace("'", "''"));
        }



        /// <summary>
        /// Returns a comma-separated list of quoted branch numbers: empty for operator "1001", only
        /// the caller's own branch when not in area login, and otherwise the operator's granted
        /// branches.
        /// </summary>
        protected virtual string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            string gg = string.Empty;
            if (!(currentOperId == "1001"))
            {
                if (isAreaLogin)
                {
                    var go = this._operGrant.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    var goggg = go.GrantBranchNoList();
                    var branchS = new EvmetorRepository();
                    // Collects every branch whose first four characters match a branch of trade
                    // type "1".
                    var aa = (from a in branchS.t_bd_branch_info
                              join b in branchS.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                              where (a.trade_type == "1")
                              select b.branch_no);
                    var lstBranch = new List<string>();
                    if (aa.Any())
                    {
                        lstBranch = aa.ToList();
                        // From that set, takes the branches not of trade type "5" whose
                        // branch_header is in it, then every branch whose first four characters
                        // match one of them; this second list replaces the first only when it is
                        // non-empty.
                        var bbb = (from a in branchS.t_bd_branch_info
                                   where (a.trade_type != "5") && lstBranch.Contains(a.branch_header)
                                   select a.branch_no);
                        var ddd = (from a in bbb
                                   join b in branchS.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                                   select b.branch_no);
                        if (ddd.Any())
                        {
                            lstBranch = ddd.ToList();
                        }
                        // With notChild (the default) those branches are removed from the grant
                        // list, e.g. grants 0001, 000101, 0002 with 000101 removed give
                        // '0001','0002'. An empty grant list yields an empty string.
                        if (notChild) goggg = goggg.FindAll(s => !lstBranch.Contains(s));

                    }

                    var gg2 = goggg.Select(e => string.Format("'{0}'", e)).ToList();
                    gg = string.Join(",", gg2);
                }
                else
                {
                    gg = string.Format("'{0}'", (currentBranchNo ?? string.Empty).Replace("'", "''"));
                }
            }
            return gg;
        }

        /// <summary>
        /// 是否门店总部
        /// </summary>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected virtual bool IsBranchHeader(string currentBranchNo)
        {
            // Opens a new repository on each call and checks for a branch with this number and
            // trade type "1".
            var branchS = new EvmetorRepository();
            var lst = branchS.t_bd_branch_info.Where(a => a.branch_no == currentBranchNo && a.trade_type == "1");
            if (lst.Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the item-class permission filter on left(column,2) or left(column,1). It adds
        /// nothing for operator "1001", for a super-grant operator, or when price data
        /// authorization is off.
        /// </summary>
        protected virtual string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var flag = _operGrant.SuperGrant_flag(currentOperId); 
            var columnName = string.Format("{0}.{1}", tableAlias, columnAlias);
            var sb = new StringBuilder();

            if (!(currentOperId == "1001" || flag))
            {
                DataRightType type;
                string grantData;
                var usePriceDA = this.UsePriceDataAuthorization();
                // CheckDataGrant runs before the setting is tested, so the operator's rights are
                // read even when the result is unused.
                var checkGrant = this.CheckDataGrant(currentOperId, out type, out grantData);
                if (usePriceDA)
                {
                    if (checkGrant)
                    {
                        if (type == DataRightType.AllowedData)
                        {
                            // Only AllowedData narrows the rows, e.g. grantData '01','2' keeps
                            // codes 01 and 2 but not 0; AllData and FilterData add no condition.
                            sb.AppendFormat(" AND (left({0},2) IN({1}) OR left({0},1) IN({1})) ", columnName, grantData);
                        }
                    }
                    else
                    {
                        // An operator with no data rights at all sees no classes.
                        sb.Append(" AND 1=2");
                    }
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Virtual so the setting lookup can be replaced in a subclass.
        /// </summary>
        protected virtual bool UsePriceDataAuthorization()
        {
            return _sysSetSrv.UsePriceDataAuthorization();
        }

        /// <summary>
        /// Returns false only when the operator has no data rights; every other case returns true.
        /// </summary>
        protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.FilterData;
            grantData = string.Empty;
            var result = false;
            var list = this._operGrant.GetDataRights(operId);
            if (!list.Any())
            {
                #region 无角色授权->不授权   
                result = false;
                #endregion
            }
            else
            {
                // If any right is FilterData, the method returns true with type left as FilterData
                // and grantData empty.
                if (!list.Any(e => e.dataRightType == DataRightType.FilterData)) // 无 屏蔽数据
                {
                    #region  选取 允许数据
                    // Each AllData or AllowedData entry with a non-empty typeList overwrites type
                    // and grantData, so the last such entry wins; if none qualifies, type stays
                    // FilterData.
                    foreach (var item in list)
                    {
                        if (item.dataRightType == DataRightType.AllData)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.AllData;
                                var gg = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", gg);
                            }
                        }
                        if (item.dataRightType == DataRightType.AllowedData)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.AllowedData;
                                var gg = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", gg);
                            }
                        }
                    }
                    #endregion
                }
                result = true;
            }
            return result;
        }
    }
}
