/*
 * Serves price-adjustment sheets: it lists the branches a login may pick, lists operator ids for
 * an area, and names the master and detail columns used when a sheet is updated. LoadBranchByArea
 * builds one query step by step from the area prefix, the login branch, its trade type and the
 * operator's grants. It runs the query once and returns name/number pairs. The two overrides
 * return expression selectors for the base class. The detail list depends on the shared
 * tradeVersion field.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        #region 业务操作 调价单查询门店列表
        /// <summary>
        ///  调价单查询门店列表
        /// </summary>
        /// <returns></returns>
        public object LoadBranchByArea(string brancNo, bool IsAreaLogin, string branch_area, string areaNo, string currentBranchTradeType, string currentOperId)
        {
            // "ALL" clears the prefix so StartsWith matches every class number, but an area login
            // narrows it to its own area, e.g. areaNo "03" gives prefix "03".
            if (branch_area == "ALL")
            {
                branch_area = string.Empty;
                if (IsAreaLogin)
                    branch_area = areaNo;
            }
            // Only branches whose trade_type is one of these five codes can be returned.
            var searchConditions = new string[] { "0", "2", "3", "8", "1" };
            var result = this.Repository.t_bd_branch_info.Where(x => x.branch_clsno.StartsWith(branch_area) &&
                                searchConditions.Contains(x.trade_type));
            // A login branch other than "0000" whose trade type is not "1" sees only itself, e.g.
            // brancNo "0101" with type "2" returns just branch "0101".
            if (brancNo != "0000" && currentBranchTradeType != "1") // 门店登陆和行政部人员登陆
                result = result.Where(t => t.branch_no == brancNo);
            if (currentBranchTradeType == "1") //配货中心登陆
            {
                // A trade type "1" login sees itself plus every branch whose header is the login
                // branch.
                result = result.Where(t => t.branch_header == brancNo || t.branch_no == brancNo);
            }
            // Area logins keep only branches headed by "0000", and the filters above still apply.
            if (IsAreaLogin)
            {
                // The trade type "1" branches are dropped only when the operator lacks the super
                // grant flag, the login branch is "0000" and the operator id is not "1001".
                if (!_operGrant.SuperGrant_flag(currentOperId) &&
                    brancNo == "0000" && currentOperId != "1001") // 区域登陆时，排除行政部的配货中心，并且不是超管账号1001
                {

                    var s = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                }
                else
                {
                    result = result.Where(e => e.branch_header == "0000");
                }
            }
            // ToList runs the query before the projection, so each dy pair of name then number is
            // built in memory.
            var tempresult = result.ToList().Select(x => new dy<string, string>(x.branch_name, x.branch_no));
            return tempresult;
        }
        #endregion

        #region 门店调价单 按区域联营掌柜查询操作员
        /// <summary>
        /// 门店调价单 按区域联营掌柜查询操作员
        /// </summary>
        /// <param name="area">联营掌柜编号</param>
        /// <returns></returns>  
        public string[] GetOperIdByArea(string area)
        {
            // An area with no operators yields an empty array, and Distinct drops repeated ids.
            var aa = base.Repository.t_sys_operator.Where(x => x.area_no == area);
            return aa.Select(x => x.oper_id).Distinct().ToArray();
        }
        #endregion


        /// <summary>
        /// A new master column has to be added here to be part of the returned selector list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_master, object>>> GetMasterUpdateProperties()
        {
            var lstProperty = new List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_master, object>>>();
            lstProperty.Add(e => e.branch_no);
            lstProperty.Add(e => e.memo);
            lstProperty.Add(e => e.work_date);
            lstProperty.Add(e => e.sheet_amt);
            lstProperty.Add(e => e.branch_list);
            lstProperty.Add(e => e.valid_date);
            lstProperty.Add(e => e.price_list);
            return lstProperty;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_detail, object>>> GetDetailUpdateProperties()
        {
            var lstProperty = new List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_detail, object>>>();
            lstProperty.Add(e => e.row_id);
            lstProperty.Add(e => e.item_no);
            lstProperty.Add(e => e.memo);
            lstProperty.Add(e => e.sheet_no);
            lstProperty.Add(e => e.new_price);
            lstProperty.Add(e => e.new_price1);
            lstProperty.Add(e => e.new_price2);
            lstProperty.Add(e => e.new_price3);
            lstProperty.Add(e => e.new_price4);
            lstProperty.Add(e => e.new_price5);
            // new_price6 is listed only when tradeVersion is "B", and tradeVersion must not be
            // null because Equals is called on it.
            if (tradeVersion.Equals("B"))
                lstProperty.Add(e => e.new_price6);
            lstProperty.Add(e => e.new_vip1);
            lstProperty.Add(e => e.new_vip2);
            lstProperty.Add(e => e.new_vip3);
            lstProperty.Add(e => e.new_vip4);
            lstProperty.Add(e => e.new_vip5);
            // The old and new base columns run 1 to 8, while the price and vip columns shown run 1
            // to 5 apart from new_price6.
            lstProperty.Add(e => e.old_base1);
            lstProperty.Add(e => e.old_base2);
            lstProperty.Add(e => e.old_base3);
            lstProperty.Add(e => e.old_base4);
            lstProperty.Add(e => e.old_base5);
            lstProperty.Add(e => e.old_base6);
            lstProperty.Add(e => e.old_base7);
            lstProperty.Add(e => e.old_base8);
            lstProperty.Add(e => e.new_base1);
            lstProperty.Add(e => e.new_base2);
            lstProperty.Add(e => e.new_base3);
            lstProperty.Add(e => e.new_base4);
            lstProperty.Add(e => e.new_base5);
            lstProperty.Add(e => e.new_base6);
            lstProperty.Add(e => e.new_base7);
            lstProperty.Add(e => e.new_base8);
            lstProperty.Add(e => e.old_lyrate);
            lstProperty.Add(e => e.new_lyrate);
            return lstProperty;
        }
    }
}
