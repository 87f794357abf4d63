using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Root of the application services: the repository of the service, the system settings and
    /// the operator's grants, and the data-right helpers that turn those grants into SQL text.
    /// </summary>
    public abstract partial class BaseAppService
    {
        /// <summary>The administrator, who is never limited by branch or data rights.</summary>
        protected const string AdminOperId = "1001";

        /// <summary>The head office branch.</summary>
        protected const string HeadOfficeBranchNo = "0000";

        private EvmetorRepository _repository;

        protected ISysSettingService _sysSetSrv;

        protected IOperGrantService _grantSrv;

        protected BaseAppService()
        {
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// The repository of this service instance, created on first use; every call of the
        /// instance shares it, so a transaction begun on it covers the later queries.
        /// </summary>
        protected EvmetorRepository Repository
        {
            get { return _repository ?? (_repository = new EvmetorRepository()); }
        }

        protected ISysSettingService SysSettingSrv
        {
            get { return _sysSetSrv; }
        }

        public ISysSettingService sysSetSrv
        {
            get { return _sysSetSrv; }
        }

        protected IOperGrantService GrantSrv
        {
            get { return _grantSrv; }
        }

        /// <summary>
        /// Whether the grid of this service shows the item property columns (pro_code...); the
        /// grid service asks the service behind a grid flag.
        /// </summary>
        public virtual bool IsItemAdditionalProps
        {
            get { return false; }
        }

        /// <summary>Whether the grid of this service shows the member property columns.</summary>
        public virtual bool IsItemAdditionalVipps
        {
            get { return false; }
        }

        /// <summary>
        /// Copies the columns of the row into the properties of the same name (case ignored) that
        /// can be written; an empty (NULL) column leaves its property as it is.
        /// </summary>
        protected void SyncPropertyValue(object target, DataRow source)
        {
            if (target == null || source == null) return;
            foreach (DataColumn column in source.Table.Columns)
            {
                PropertyInfo property = target.GetType().GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object value = source[column];
                if (property == null || !property.CanWrite || property.GetIndexParameters().Length > 0 || value == DBNull.Value) continue;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(target, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
        }

        /// <summary>One T per row of the table, its properties filled from the columns of the same name (SyncPropertyValue).</summary>
        protected List<T> ToList<T>(DataTable table) where T : new()
        {
            var list = new List<T>();
            if (table == null) return list;
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                SyncPropertyValue(item, row);
                list.Add(item);
            }
            return list;
        }

        #region 数据权限

        /// <summary>
        /// The branches the operator may see, as SQL text to paste into an IN (...): quoted,
        /// comma-joined branch numbers. The administrator gets "" (no limit). Outside an area login
        /// it is the login branch alone. In an area login it is the operator's granted branches;
        /// with notChild the branches that belong to a wholesale head (trade_type "1") and the
        /// branches under such heads are taken out.
        /// </summary>
        protected virtual string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            if (currentOperId == AdminOperId) return string.Empty;
            if (!isAreaLogin) return Quote(currentBranchNo);

            List<string> granted = _grantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo).GrantBranchNoList();
            if (notChild)
            {
                using (var db = new EvmetorRepository())
                {
                    // Branches whose first four characters are a trade_type "1" branch.
                    List<string> headed = (from a in db.t_bd_branch_info
                                           join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                           where a.trade_type == "1"
                                           select b.branch_no).ToList();
                    if (headed.Count > 0)
                    {
                        // Where branches under those heads exist, those are the ones left out.
                        List<string> children = (from a in db.t_bd_branch_info
                                                 where a.trade_type != "5" && headed.Contains(a.branch_header)
                                                 join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                                 select b.branch_no).ToList();
                        if (children.Count > 0) headed = children;
                        granted = granted.FindAll(s => !headed.Contains(s));
                    }
                }
            }
            return string.Join(",", granted.Select(Quote));
        }

        /// <summary>Whether the branch is a wholesale head (trade_type "1").</summary>
        protected virtual bool IsBranchHeader(string currentBranchNo)
        {
            using (var db = new EvmetorRepository())
            {
                return db.t_bd_branch_info.Any(a => a.branch_no == currentBranchNo && a.trade_type == "1");
            }
        }

        /// <summary>
        /// The branch filter of the operator on tableAlias.columnAlias, as " AND ..." text ("" when
        /// the operator is not limited, " AND 1=2" when nothing is granted). A head sees its own
        /// branches and the ones it heads; the head office (0000) sees all but the branches of the
        /// heads, and in an area login only its granted branches that are not heads.
        /// </summary>
        protected virtual string GrantByBranch(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            if (currentOperId == AdminOperId || _grantSrv.SuperGrant_flag(currentOperId)) return string.Empty;

            string column = string.Format("left({0}.{1},4)", tableAlias, columnAlias);
            string granted = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (string.IsNullOrEmpty(granted)) return " AND 1=2";

            var sb = new StringBuilder();
            if (currentBranchNo != HeadOfficeBranchNo)
            {
                if (IsBranchHeader(currentBranchNo))
                {
                    sb.AppendFormat(" AND {0} IN (select branch_no from t_bd_branch_info where branch_header IN ({1}) or (trade_type = '1' and branch_no IN ({1})))", column, granted);
                }
                else
                {
                    sb.AppendFormat(" AND {0} IN ({1})", column, granted);
                }
            }
            else if (isAreaLogin)
            {
                // An area operator at the head office sees the branches of the area, but no head.
                sb.AppendFormat(" AND {0} IN ({1})", column, granted);
                sb.AppendFormat(" AND {0} NOT IN (select branch_no from t_bd_branch_info where trade_type = '1')", column);
            }
            else
            {
                // The head office sees its own branches and the heads, not the branches under them.
                sb.AppendFormat(" AND {0} NOT IN (select branch_no from t_bd_branch_info where branch_header != '0000' and trade_type != '1')", column);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The item class filter of the operator's data rights on tableAlias.columnAlias (a class
        /// is granted by its first one or two characters), as " AND ..." text.
        /// </summary>
        protected virtual string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string column = string.Format("{0}.{1}", tableAlias, columnAlias);
            return GrantByDataRight(currentOperId, DataRightType.Class,
                grantData => string.Format(" AND (left({0},2) IN ({1}) OR left({0},1) IN ({1})) ", column, grantData));
        }

        /// <summary>
        /// The item brand filter of the operator's data rights on tableAlias.columnAlias, as
        /// " AND ..." text. With brand_one_level_6bit "1" a brand must be granted whole, otherwise
        /// by its first one or two characters.
        /// </summary>
        protected virtual string GrantByBrand(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string column = string.Format("{0}.{1}", tableAlias, columnAlias);
            return GrantByDataRight(currentOperId, DataRightType.Brand, grantData =>
                _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true) == "1"
                    ? string.Format(" AND ({0} IN ({1})) ", column, grantData)
                    : string.Format(" AND (left({0},2) IN ({1}) OR left({0},1) IN ({1})) ", column, grantData));
        }

        private string GrantByDataRight(string currentOperId, DataRightType kind, Func<string, string> filter)
        {
            if (currentOperId == AdminOperId || _grantSrv.SuperGrant_flag(currentOperId)) return string.Empty;
            if (!UsePriceDataAuthorization()) return string.Empty;

            DataRightType type;
            string grantData;
            if (!CheckDataGrant(currentOperId, out type, out grantData)) return " AND 1=2";
            return type == kind && !string.IsNullOrEmpty(grantData) ? filter(grantData) : string.Empty;
        }

        /// <summary>Whether item data rights are in force (setting price_data_grant).</summary>
        protected virtual bool UsePriceDataAuthorization()
        {
            return _sysSetSrv.UsePriceDataAuthorization();
        }

        /// <summary>
        /// The operator's item data right: false when nothing is granted. Otherwise true, with type
        /// All when a right is unlimited, else the kind (Brand or Class) of the granted codes and
        /// grantData the codes as quoted, comma-joined SQL literals.
        /// </summary>
        protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.All;
            grantData = string.Empty;
            List<DataRight> rights = _grantSrv.GetDataRights(operId);
            if (rights == null || rights.Count == 0) return false;
            if (rights.Any(r => r.dataRightType == DataRightType.All)) return true;

            foreach (DataRight right in rights)
            {
                if ((right.dataRightType == DataRightType.Brand || right.dataRightType == DataRightType.Class)
                    && right.typeList != null && right.typeList.Count > 0)
                {
                    type = right.dataRightType;
                    grantData = string.Join(",", right.typeList.Select(Quote));
                }
            }
            return true;
        }

        /// <summary>A value as an SQL string literal.</summary>
        protected static string Quote(string value)
        {
            return string.Format("'{0}'", (value ?? string.Empty).Replace("'", "''"));
        }

        #endregion
    }
}
