/*
 * Provides data-access helpers for the auto-ordering settings service. ConvertDTOtoEntity turns
 * incoming per-category weekday rows into t_im_autoplan_set entities for one branch. GrantByBranch
 * builds a SQL filter fragment that limits rows to the branches the current operator may see.
 * GrantByBranch depends on _operGrant and on GetGrantBranch and IsBranchHeader from the rest of
 * this partial class, so _operGrant must be set before it is called. AutoDeliveryBranchDTO extends
 * BranchDTO with header and trade-type fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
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
    public partial class AutoDeliverySettingAppService
    {
        private ISysSettingService _sysSetSrv;
        private IBranchService _branchSrv;
        private IOperGrantService _operGrant;






        /// <summary>
        /// Every output row takes the branch_no argument instead of a value from its source row, so
        /// one call stamps all rows with the same branch; an empty input list gives an empty
        /// result.
        /// </summary>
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
        
		/// <summary>
		/// Returns a fragment starting with " AND", meant to follow an existing WHERE condition; an
		/// empty string means no restriction. The key is alias-dot-column, and only its first four
		/// characters are compared with branch codes. Example: alias "a", column "branch_no", a
		/// non-header branch and grant value G give " AND left(a.branch_no,4)=G".
		/// </summary>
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
                    // When the grant expression is empty, each branch below emits " AND 1=2",
                    // which matches no rows, so missing grants hide everything instead of showing
                    // everything.
                    if (!string.IsNullOrEmpty(grant_stm))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, this admits branches whose branch_header equals
                            // the grant value, plus the trade_type '1' branch with that code.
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
                        // Area logins get both conditions: the code must be in the granted list
                        // and must not belong to any trade_type '1' branch.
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
                        // Here grant_stm only chooses between this filter and 1=2; its value is
                        // not placed in the SQL.
                        infoMan.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' and trade_type!='1' )", key);
                    }
                    else
                        infoMan.Append(" AND 1=2");
                }
            }
            return infoMan.ToString();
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
