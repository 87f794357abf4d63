/*
 * Cleans up imported transfer-in detail rows and builds the extra WHERE fragment for the
 * scan-detail query. GetImportAfter runs the base import step and then recalculates each row's
 * derived amounts in memory. GetScanDetailWhereSql reads flags from the query dictionary and
 * appends conditions for sale flag, supplier, item direct attribute and trial warehouse. It reads
 * branch info through Repository and settings through _poSetSrv and _sysSrv. EscapeSql doubles
 * single quotes in values that are formatted into the SQL.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Application Layer - 调拨入库单
    /// </summary>
    public partial class ZIAppService

    {
        /// <summary>
        /// 获取Excel导入信息后
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="ret"></param>
        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<ZIDetailDTO> ret)
        {
            // The base step runs first, so the recalculation below works on the rows as the base
            // has left them.
            base.GetImportAfter(dicQueryParams, ret);

            // 后处理千万别添加查询数据库的操作，因为使用的List集合（已经存在）包含ORM的DbSet集合，主要是性能问题，导入记录少可以忽略
            if (ret != null && ret.Count > 0)
            {
                // A null quantity, price or rate counts as 0. For example, sale_price 10, real_qty
                // 2 and send_qty 3 give sale_total 50. sub_amt 113 with tax 0.13 gives tax_amt
                // 113*0.13/1.13 = 13. price 5 with send_qty 4 gives send_amt 20.
                ret.ForEach(x =>
                {
                    // Only rows whose stock_type is "P" keep their barcode. Any other value,
                    // including null, clears it.
                    x.item_barcode = x.stock_type == "P" ? x.item_barcode : "";

                    //重算到店总价=门店售价*（实收+到货数量）
                    x.sale_total = (x.sale_price ?? 0) * ((x.real_qty ?? 0) + (x.send_qty ?? 0));
                    //计算税金: 税金=金额*税率/(税率+1)
                    x.tax_amt = (x.sub_amt ?? 0) * (x.tax ?? 0) / ((x.tax ?? 0) + 1);

                    //重算到货金额
                    x.send_amt = (x.price ?? 0) * (x.send_qty ?? 0);
                });
            }
        }

        /// <summary>
        /// 获取SACNDETAIL_2T的SQL 用于明细扫描
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">当前操作者ID</param>
        /// <param name="curBranchNo">当前操作机构ID</param>
        /// <returns></returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            //交易类型
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";

            //启用了总部供应商模式，需要过滤供应商
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;

            //加盟机构编码
            string bhCode = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            //加盟供应商编码
            string bhSupplyCode = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";

            //是否是加盟登录
            bool blAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            //点击搜索传入的分店编号
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";

            // Every condition starts with " and", so the caller must append the result to an
            // existing WHERE clause.
            StringBuilder sWhere = new StringBuilder();
            // Rows whose sale_flag is '2' or '3' are always excluded, whatever the other
            // parameters are.
            sWhere.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");

            #region "启用总部供应商" "调拨出入库大类权限过滤"
            //启用总部供应商
            if (_poSetSrv.UseMainSupply())
            {
                //供应商
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supplyNo))
                    {
                        // In league mode, the item must be active in t_bd_item_self and priced
                        // under the supplier for a reference branch. When TradeType is "1" that
                        // branch is CurrentBranchNo; otherwise it is BranchHeader, which defaults
                        // to "0000".
                        if (isBranchLeague)
                        {
                            //1.出库需要检查如果商品小于或等于此加盟机构，找到最大的那个机构编号，
                            //2.查询此机构-加盟供应商-进价（如果是非赠品）-零售价（门店售价）-发布规则
                            string branchUp = tradeType == "1" ? bhSupplyCode : bhCode;

                            //出入库的是总仓直属商品
                            sWhere.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", EscapeSql(branchUp));

                            //调拨商品信息，必须在指定的供应商下
                            sWhere.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", EscapeSql(branchUp), EscapeSql(supplyNo));
                        }
                        else
                        {
                            // Outside league mode, the supplier number is matched directly against
                            // the row's own supcust_no.
                            sWhere.AppendFormat(" and rs.supcust_no = '{0}'", EscapeSql(supplyNo));
                        }
                    }
                }
            }
            #endregion

            #region 根据调拨出入库类型过滤品项的直属属性
            // validDirect is a comma list that goes into an IN clause as raw text. If no branch
            // below sets it, no direct-attribute filter is added.
            string validDirect = string.Empty;

            // branchNo must have at least four characters, or Substring throws. The default
            // "000001" looks up branch "0000". If no branch is found, curBranch is null and the
            // trade_type checks below fail.
            var curBranch = Repository.t_bd_branch_info.Where(t => t.branch_no == branchNo.Substring(0, 4)).FirstOrDefault();
            // When BranchInOutByCenter is enabled, only trade_type "0" or "3" sets a list. Any
            // other type leaves the list empty.
            if (bhSupplyCode == "0000" || blAreaLogin)
            {
                //是否启用供应商中心过滤
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (curBranch?.trade_type == "0")
                    {
                        validDirect = "0,2,3";
                    }
                    if (curBranch?.trade_type == "3")
                    {
                        validDirect = "1,2,3";
                    }
                }
                else
                {
                    // 大类权限过滤
                    validDirect = "0,2,3";
                }
            }
            else
            {
                //调拨入库只显示分店直属
                if (!isBranchLeague && (curBranch?.trade_type == "3" || curBranch?.trade_type == "2"))
                {
                    // For a non-league branch of trade_type "2" or "3", the list is "1,2,3". Other
                    // branches get no filter here.
                    validDirect = "1,2,3";
                }
            }

            //商品直属属性
            if (!string.IsNullOrEmpty(validDirect))
                sWhere.Append(" and (select direct from t_bd_item_info where item_no = rs.item_no) in (" + validDirect + ") ");
            #endregion

            #region "/*体验仓控制*/　IsTrialWarehouse
            // The trial-warehouse filter applies only when system value pi_trial_warehouse equals
            // "1". It defaults to "0".
            bool bisTrialWarehouse = false;
            //判断是否体验仓业务
            bisTrialWarehouse = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            if (bisTrialWarehouse)
            {
                if (!string.IsNullOrEmpty(branchNo))
                {
                    //获取调出机构类型
                    string _branchStockType = Repository.t_bd_branch_info.Where(a => a.branch_no == branchNo).FirstOrDefault()?.trade_type ?? string.Empty;
                    // This lookup matches the full branchNo, not the four-character prefix used
                    // earlier. Trade type "6" limits rows to try_flag '1'.
                    if (_branchStockType.Equals("6"))
                    {
                        //如果是调拨出库的是体验仓
                        sWhere.Append(" and try_flag='1' ");
                    }
                }
            }
            #endregion

            // The result is a fragment that may hold just the sale_flag condition when no other
            // rule applies.
            return sWhere.ToString();
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string EscapeSql(string value)
        {
            // A null input returns null, and AppendFormat writes a null argument as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

        public partial class RefInfoDto
        {
            /// <summary>
            /// 实收数量
            /// </summary>

            /// <summary>
            /// 有效成本价
            /// </summary>

        }
    }
}
