using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.DAO;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 智能叫货
    /// </summary>
    public partial class AutoDeliverySettingAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IBranchService _branchSrv;
        private IOperGrantService _operGrant;

        public AutoDeliverySettingAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _branchSrv = new BranchService();
        }

        public List<GARRITIX.AutoDeliveryBranchDTO> QueryTreeBranchs(Dictionary<string, JToken> conditions)
        {
            // 查询 currentBranchNo 的下属门店树
            string currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
            string currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
            bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;
            string currentOperId = conditions.ContainsKey("currentOperId") ? conditions["currentOperId"].ToObject<string>() : "";
            string currentBranchNo = conditions.ContainsKey("currentBranchNo") ? conditions["currentBranchNo"].ToObject<string>() : "";

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"
select
id=b.branch_no, name = b.branch_name, man = b.branch_man, tel=b.branch_tel, apply_branch_no=b.branch_no, apply_branch_name=s.branch_name,
branch_header = b.branch_header, trade_type = b.trade_type
from t_bd_branch_info as b inner join t_bd_branch_info as s on b.apply_branch_no = s.branch_no
where 1=1 and b.IsClose != '1' and b.trade_type in( '1','2','3','8') ");
            string infoMan = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(infoMan);

            // only for 调剂下单
            if (currentBranchTradeType == "1")
            {
                sbSql.Append(" and b.trade_type != '1' ");
            }

            using (var tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    var items = Repository.Database.SqlQuery<GARRITIX.AutoDeliveryBranchDTO>(sbSql.ToString(), parameters.ToArray()).ToList();
                    tran.Commit();
                    return items;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        public List<ImAutoplanSetDTO> QueryAutoPlans(Dictionary<string, JToken> conditions, string branch_no, string item_clsno)
        {
            string currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
            string currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
            bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;
            string currentOperId = conditions.ContainsKey("currentOperId") ? conditions["currentOperId"].ToObject<string>() : "";
            string currentBranchNo = conditions.ContainsKey("currentBranchNo") ? conditions["currentBranchNo"].ToObject<string>() : "";

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"select cls.item_clsno,cls.item_clsname,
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
            if (!string.IsNullOrWhiteSpace(item_clsno))
            {
                sbSql.Append(" and cls.item_clsno like @item_clsno ");
            }

            t_bd_branch_info branch = _branchSrv.GetBranchInfo(branch_no);
            // 不能设置总部
            if (branch != null && branch.trade_type == "0")
            {
                sbSql.Append(" and 1=2 ");
            }
            // 调剂配送中心不能有定时叫货计划
            else if (currentBranchTradeType == "1" && branch != null && branch.trade_type == "1") 
            {
                sbSql.Append(" and 1=2 ");
            }

            var classGrant = GrantByClass("cls", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(classGrant);

            using (var tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters.Add(new SqlParameter("@branch_no", branch_no ?? ""));
                    if (!string.IsNullOrWhiteSpace(item_clsno))
                    {
                        parameters.Add(new SqlParameter("@item_clsno", item_clsno + "%"));
                    }
                    var items = Repository.Database.SqlQuery<ImAutoplanSetDTO>(sbSql.ToString(), parameters.ToArray()).ToList();
                    tran.Commit();
                    return items;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        public bool ValidateBeforeSaveAutoPlans(string branch_no, List<ImAutoplanSetDTO> rows, ref string err)
        {
            foreach (var r in rows)
            {
                if (string.IsNullOrWhiteSpace(r.item_clsno)) {
                    err = string.Format("商品类型编码不能为空！");
                    return false;
                }
            }
            return true;
        }

        public string GetDeletmAutoplanSetListSql(string branch_no)
        {
            return string.Format(" delete from t_im_autoplan_set where branch_no = '{0}' ", (branch_no ?? "").Replace("'", "''"));
        }

        public List<t_im_autoplan_set> ConvertDTOtoEntity(string branch_no, List<ImAutoplanSetDTO> rows)
        {
            List<t_im_autoplan_set> lst = new List<t_im_autoplan_set>();
            rows.ForEach(r =>
            {
                t_im_autoplan_set item = new t_im_autoplan_set();
                item.branch_no = branch_no;
                item.item_clsno = r.item_clsno;
                item.monday = r.monday;
                item.tuesday = r.tuesday;
                item.wednesday = r.wednesday;
                item.thursday = r.thursday;
                item.friday = r.friday;
                item.saturday = r.saturday;
                item.sunday = r.sunday;
                lst.Add(item);
            });
            return lst;
        }
        
		protected virtual string GrantByBranch(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool issuper = _operGrant.SuperGrant_flag(currentOperId);

            string key = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder infoMan = new StringBuilder();
            //数据授权条件
            string grant_stm = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001" && !issuper)//操作员为1001及超级权限账号时，限制条件取消
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grant_stm))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            infoMan.AppendFormat(" AND left({0},4) IN( select branch_no from t_bd_branch_info where branch_header = " + grant_stm + " or (trade_type = '1' and branch_no =" + grant_stm + ") )", key);
                        }
                        else
                        {
                            infoMan.AppendFormat(" AND left({0},4)=" + grant_stm, key);
                        }
                    }
                    else
                        infoMan.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    /*区域管理员登陆且为0000管理员时对门店资料进行如下授权区域内门店，同时不能查询配送中心*/
                    if (!string.IsNullOrEmpty(grant_stm))
                    {
                        infoMan.AppendFormat(" AND left({0},4) IN(" + grant_stm + ")", key);
                        infoMan.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )", key);
                    }
                    else
                        infoMan.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    /*0000管理员登陆时对门店资料进行如下授权,不能查询到总部的门店，但能查询配送中心*/
                    if (!string.IsNullOrEmpty(grant_stm))
                    {
                        infoMan.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' and trade_type!='1' )", key);
                    }
                    else
                        infoMan.Append(" AND 1=2");
                }
            }
            return infoMan.ToString();
        }
        
		protected virtual string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool issuper = _operGrant.SuperGrant_flag(currentOperId);

            string key = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder infoMan = new StringBuilder();
            if (currentOperId != "1001" && !issuper)//操作员为1001及超级权限账号时，限制条件取消
            {
                DataRightType type;
                string grant_stm;
                bool usePriceGrant = UsePriceDataAuthorization();
                bool hasData = CheckDataGrant(currentOperId, out type, out grant_stm);
                if (usePriceGrant)
                {
                    if (hasData)
                    {
                        if (type == DataRightType.Detail)
                        {
                            infoMan.AppendFormat(" AND (left({0},2) IN({1}) OR left({0},1) IN({1})) ", key, grant_stm);
                        }
                    }
                    else { infoMan.Append(" AND 1=2"); }
                }
            }
            return infoMan.ToString();
        }

		protected virtual bool UsePriceDataAuthorization()
        {
            return _sysSetSrv.UsePriceDataAuthorization();
        }

		protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.Handle;
            grantData = string.Empty;
            List<DataRight> grants = _operGrant.GetDataRights(operId);
            if (grants.Any())
            {
                if (!grants.Any(e => e.dataRightType == DataRightType.Handle))
                {
                    foreach (var item in grants)
                    {
                        if (item.dataRightType == DataRightType.All)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.All;
                                var typeList = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", typeList);
                            }
                        }

                        if (item.dataRightType == DataRightType.Detail)
                        {
                            if (item.typeList.Count > 0)
                            {
                                type = DataRightType.Detail;
                                var typeList = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", typeList);
                            }
                        }
                    }
                }
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// 门店表头
    /// </summary>
    public class AutoDeliveryBranchDTO : BranchDTO
    {
        private string _branch_header;
        private string _trade_type;
        /// <summary>
        /// 所属上级
        /// </summary>
        public string branch_header { get => _branch_header; set => _branch_header = value; }
        /// <summary>
        /// 经营类型
        /// </summary>
        public string trade_type { get => _trade_type; set => _trade_type = value; }
    }
}
