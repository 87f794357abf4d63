/*
 * Lists approved direct-delivery DO and DI sheets one row per sheet, with dispatch and receipt
 * figures side by side, and defines the row type the query fills. GetSqlString picks a template on
 * send_open_branch. It builds a WHERE clause from fixed join rules, posted conditions, the
 * operator's branch scope and price-data grants, and places it at {0}. GetParams supplies the
 * @names under the same non-blank tests. In the default template, a received DO is shown through
 * its DI sheet, which pulls the dispatch figures from the DO it references.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDirectDeliveryQuerySheetHoriAppService : BaseReportAppService<RptDirectDeliveryQuerySheetHoriDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //是否进销存联动,0-没联动（去总部订、退、还货）；1-进销存联动（去分店间的订货单、调整单、退货单、还货单
            string garritix_in_out_sys = sysSetSrv.GetSystemValByVarId("garritix_in_out", "0", true);
            //直调关系-订货单汇总须完全根据订货方向（本部订、退、还）C/G/R  （分店门店前4位必须等于总店门店的前4位）
            bool send_flag = sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true) == "1";
            // Default template: one row per sheet, grouped by four-character branch prefixes. A DI
            // row shows its source DO number in sheet_no and its own number in voucher_no, so both
            // kinds list the DO first. The _sh columns come from the DI's own lines and are NULL
            // or 0 on DO rows. The _fh columns come from a DO's own lines, or, for a DI, from the
            // sheet its voucher_no names.
            string _sql =
@"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  m.voucher_no ELSE m.sheet_no END) as sheet_no ,
        (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  m.sheet_no ELSE m.voucher_no END) as voucher_no ,

         (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  MAX(m.memo)  END) as memo_sh ,
		 (CASE  LEFT(m.sheet_no,2) WHEN 'DO' THEN  MAX(m.memo) ELSE (SELECT memo FROM dbo.t_im_sheet_master WHERE sheet_no=m.voucher_no)  END) as memo_fh ,

         (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  MAX(m.work_date)  END) as work_date_sh ,
		 (CASE  LEFT(m.sheet_no,2) WHEN 'DO' THEN  MAX(m.work_date) ELSE (SELECT work_date FROM dbo.t_im_sheet_master WHERE sheet_no=m.voucher_no)  END) as work_date_fh ,

        ( CASE LEFT(m.sheet_no, 2)
            WHEN 'DI' THEN '收货'
            ELSE '发货'
          END ) AS order_status ,
        ( CASE m.approve_flag
            WHEN '1' THEN '已审核'
            WHEN '0' THEN '未审核'
            ELSE '其它'
          END ) AS approve_flag ,

        (CASE LEFT(m.sheet_no,2) WHEN 'DI' THEN ISNULL((SELECT SUM(real_qty) FROM dbo.t_im_sheet_detail WHERE sheet_no=m.voucher_no),0) ELSE SUM(d.real_qty) END) AS mo_qty , --调出数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,

         (CASE LEFT(m.sheet_no,2) WHEN 'DI' THEN ISNULL((SELECT SUM(real_qty*valid_price) FROM dbo.t_im_sheet_detail WHERE sheet_no=m.voucher_no),0) ELSE SUM(d.real_qty * d.valid_price) END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,

          sum (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  d.real_qty * d.valid_price * d.tax / ( 1 + d.tax ) ELSE 0 END)  AS tax_amt_sh ,
           (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  ISNULL((SELECT SUM(-real_qty * valid_price * tax / ( 1 + tax )) FROM dbo.t_im_sheet_detail WHERE sheet_no=m.voucher_no),0) ELSE SUM(-d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )) END)  AS tax_amt_fh ,

              sum (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  d.real_qty * d.valid_price / ( 1 + d.tax ) ELSE 0 END)  AS notax_mi_amt ,
           (CASE  LEFT(m.sheet_no,2) WHEN 'DI' THEN  ISNULL((SELECT SUM(real_qty * valid_price / ( 1 + tax )) FROM dbo.t_im_sheet_detail WHERE sheet_no=m.voucher_no),0) ELSE SUM(d.real_qty * d.valid_price  / ( 1 + d.tax )) END)  AS notax_mo_amt
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),m.sheet_no,m.voucher_no,m.order_status,m.approve_flag,m.sheet_amt";
            // Worked, default template: a DO of 10 units at price 11.3 and tax 0.13, received as 8
            // units on a DI, yields one DI row. That row has mo_qty 10, mo_amt 113, notax_mo_amt
            // 100, tax_amt_fh −13, mi_qty 8, mi_amt 90.4, notax_mi_amt 80 and tax_amt_sh 10.4.
            if (send_flag)//直送门店联动
            {
                // With send_open_branch on, full branch codes are used instead of four-character
                // prefixes, and each sheet gives only its own side of the figures. Tax is split into
                // tax_amt_sh and tax_amt_fh, but memo and work_date are not split.
                _sql =
                        @"
                        SELECT  m.branch_no AS branch_no ,---调出分店编码
                                branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = m.branch_no) ,--调出分店名称
                                m.d_branch_no AS d_branch_no ,--调入分店编码
                                d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = m.d_branch_no) ,--调入分店名称
                                m.sheet_no ,
                                m.voucher_no ,
                                MAX(m.memo) AS memo ,
                                MAX(m.work_date) AS work_date ,
                                ( CASE LEFT(m.sheet_no, 2)
                                    WHEN 'DI' THEN '入库'
                                    ELSE ( CASE ISNULL(m.order_status, '0')
                                             WHEN '0' THEN '待处理'
                                             WHEN '1' THEN '部分发货'
                                             WHEN '2' THEN '全部发货'
                                             WHEN '3' THEN '部分收货'
                                             WHEN '4' THEN '全部收货'
                                             WHEN '5' THEN '终止'
                                             ELSE '待处理'
                                           END )
                                  END ) AS order_status ,
                                ( CASE m.approve_flag
                                    WHEN '1' THEN '已审核'
                                    WHEN '0' THEN '未审核'
                                    ELSE '其它'
                                  END ) AS approve_flag ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt_sh , --税额
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt_fh ,
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mo_amt ,--调出不含税金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mi_amt ---调入不含税金额
                        FROM    t_bd_item_info i ,
                                t_im_sheet_master m ,
                                t_im_sheet_detail d ,
                                t_bd_branch_info C
                        {0}
                        GROUP BY m.branch_no,m.d_branch_no,m.sheet_no,m.voucher_no,m.order_status,m.approve_flag,m.sheet_amt";
            }
            // Fixed clauses: DO or DI only, approved, lines tied to master and item, status not
            // '5'. The NOT EXISTS clause keeps a DO only while no DI names it in voucher_no, and
            // keeps every DI, because AND binds tighter than OR there. So a DO that has a DI
            // appears once, as the DI row.
            StringBuilder whereSb = new StringBuilder();
            whereSb.Append(" AND (m.trans_no = 'DO' OR m.trans_no = 'DI')");
            whereSb.Append(" AND m.approve_flag = '1'");
            whereSb.Append(" AND m.sheet_no = d.sheet_no");
            whereSb.Append(" AND d.item_no = i.item_no");
            //调拨单关联的是未审核发货单，直接屏蔽调拨查询
            whereSb.Append("     AND (m.trans_no= 'DO' AND NOT EXISTS(SELECT 1 FROM dbo.t_im_sheet_master WHERE trans_no='DI' AND voucher_no=m.sheet_no)  OR m.trans_no = 'DI')  ");
            whereSb.Append(" AND m.order_status<>'5'");
            // C is joined to the sheet's own side: the out-branch for DO and the in-branch for DI,
            // by prefix here and by full code in the else branch. branch_clsno and trade_type are
            // tested on that record.
            if (!send_flag)
            {
                whereSb.Append(
                        @" AND (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = c.branch_no  )
                                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = c.branch_no ))");

            }
            else//直调处理
            {
                // Full-code form: only an exact branch record matches the sheet's own side.
                whereSb.Append(
                        @" AND (( m.trans_no = 'DO' AND m.branch_no = c.branch_no  )
                                OR ( m.trans_no = 'DI' AND m.d_branch_no = c.branch_no ))");
            }

            // Each optional clause uses the same test GetParams uses to add its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND m.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // One prefix pattern matches either the sheet's own number or its voucher number,
                // so searching a DO number also finds the DI that references it.
                whereSb.Append("   AND   (m.sheet_no LIKE @sheet_no OR   m.voucher_no LIKE @sheet_no  )    ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch filters compare the full stored codes by prefix.
                whereSb.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // trans_no is an exact match, restricting rows to one sheet kind.
                whereSb.Append(" AND m.trans_no=@trans_no");
            }
            // Item filters apply to the lines joined here. In the default template, a DI row's
            // dispatch figures come from subqueries over all lines of its source DO, and these
            // filters do not narrow those figures.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND i.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND c.trade_type = @trade_type");
            }

            // Operator 1001 and super-grant operators skip the branch scoping below.
            bool is_supergrant = this._grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && (!is_supergrant))
            {
                if (isAreaLogin)
                {
                    // The list is placed into IN(...) as raw text, so it must already be
                    // comma-separated SQL literals. DI rows are kept by in-branch prefix and DO
                    // rows by out-branch prefix.
                    string _branchNoList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    whereSb.Append(" AND ((m.trans_no='DI' and left(m.d_branch_no,4) IN(" + _branchNoList + ")) or (m.trans_no='DO' and left(m.branch_no,4) IN(" + _branchNoList + "))) ");
                    // Drops DI rows sent from, and DO rows sent to, a four-character branch under
                    // a header other than 0000.
                    whereSb.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // The 0000 login keeps rows whose joined own-side branch has header 0000,
                        // plus the same exclusion as the area case.
                        whereSb.Append("  and C.branch_header='0000'  ");
                        whereSb.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                    }
                    else
                    {
                        // Doubling single quotes keeps the code inside the quoted literals below;
                        // null becomes empty.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees rows whose branch_flag prefix is a branch under
                            // it, or is itself when its trade_type is '1'.
                            whereSb.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            //发货单DO：源头门店或者目标门店
                            //收货单DI：目标门店或者来源门店
                            whereSb.Append(
                                @"  and ((m.trans_no = 'DO' and (left(m.branch_no,4) = '" + safeBranchNo + "' OR left(m.d_branch_no,4) = '" + safeBranchNo + @"')) or (m.trans_no = 'DI' and (left(m.d_branch_no,4) = '" + safeBranchNo + "' OR left(m.branch_no,4) = '" + safeBranchNo + @"' ))) ");
                        }
                    }
                }

            }

            //数据权限条件
            bool usePriceDataGrant = this.UsePriceDataAuthorization();
            // These initial values are overwritten by CheckDataGrant's out arguments.
            DataRightType _dataRightType = DataRightType.Cls;
            string _grant_no_list = "";
            // Read even when price authorisation is off; its result is used only inside the block
            // below.
            bool _beginFilter = CheckDataGrant(currentOperId, out _dataRightType, out _grant_no_list);
            if (usePriceDataGrant)
            {
                if (_beginFilter)
                {
                    if (_dataRightType == DataRightType.Brand)
                    {
                        // With "1" the full brand code must be granted; otherwise the first two
                        // characters or the first character of the brand must be. _grant_no_list
                        // goes in as raw SQL list text.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            whereSb.AppendFormat(" AND (i.item_brand IN({0})) ", _grant_no_list);
                        }
                        else
                        {
                            whereSb.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", _grant_no_list);
                        }
                    }
                    else if (_dataRightType == DataRightType.Cls)
                    {
                        // Class grants match the first two characters or the first character of
                        // the item class. Any other grant type adds no item filter.
                        whereSb.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", _grant_no_list);
                    }
                }
                else
                {
                    // With price authorisation on but no grant data, an always-false clause means
                    // no rows.
                    whereSb.Append(" AND 1=2");
                }
            }


            // whereSb always holds the fixed clauses, so the WHERE prefix is always produced.
            string whereString = whereSb.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSb.ToString()) : "";
            // Only {0} is filled; literal braces added to a template would need doubling.
            string sqlString = string.Format(_sql, whereString);

            return sqlString;
        }

        /// <summary>
        /// Every name here must be a column of the inner query. tax_amt_sh and tax_amt_fh are
        /// produced by both versions of the SQL.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Sums the per-sheet rows; the tax_amt_fh total is negative and the tax_amt_sh total
            // positive.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt_sh) AS tax_amt_sh
					,SUM(tax_amt_fh) AS tax_amt_fh";
        }

        protected override string GetDefaultSort()
        {
            // Fallback ordering by out-branch code, as a prefix or a full code depending on the
            // template.
            return "branch_no";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var val = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (val != null)
                    beginTime = val.Value;
                list.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var val = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (val != null)
                {
                    // Worked: an end date of today or later with time supplied uses time. An
                    // earlier date, or no time, becomes that day at 23:59:59.
                    if (DateTime.Compare(val.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = val.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // trans_no is exact, with no wildcard; sheet_no below gets one because it feeds
                // two LIKE comparisons.
                list.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            }

            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return list;
        }
    }
    /// <summary>
    /// One result row of the per-sheet report; property names match the default template's column
    /// aliases. tax_amt_fh arrives negative and tax_amt_sh positive. For DO rows the _sh values are
    /// empty, and for DI rows the _fh values come from the referenced DO. work_date_fh and
    /// work_date_sh serialize through EvmetorDateTimeConverter.
    /// </summary>
    public class RptDirectDeliveryQuerySheetHoriDTO : BaseReportDTO
    {

        /// <summary>
        /// 门店
        /// </summary>		
        public string branch_no { get; set; }
        /// <summary>
        /// 调出门店
        /// </summary>		
        public string branch_name { get; set; }
        /// <summary>
        /// 调入门店编码
        /// </summary>		
        public string d_branch_no { get; set; }
        /// <summary>
        /// 调入门店
        /// </summary>		
        public string d_branch_name { get; set; }
        /// <summary>
        /// 查询单据
        /// </summary>		
        public string sheet_no { get; set; }
        /// <summary>
        /// 来源单号
        /// </summary>		
        public string voucher_no { get; set; }
        /// <summary>
        /// 交货状态
        /// </summary>		
        public string order_status { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>		
        public string approve_flag { get; set; }
        /// <summary>
        /// 发出数量
        /// </summary>		
        public Nullable<decimal> mo_qty { get; set; }
        /// <summary>
        /// 发出金额
        /// </summary>		
        public Nullable<decimal> mo_amt { get; set; }
        /// <summary>
        /// 发出不含税金额
        /// </summary>		
        public Nullable<decimal> notax_mo_amt { get; set; }
        /// <summary>
        /// 到货数量
        /// </summary>		
        public Nullable<decimal> mi_qty { get; set; }
        /// <summary>
        /// 到货金额
        /// </summary>		
        public Nullable<decimal> mi_amt { get; set; }
        /// <summary>
        /// 到货不含税金
        /// </summary>		
        public Nullable<decimal> notax_mi_amt { get; set; }
        /// <summary>
        /// 发货税额(成本)
        /// </summary>		
        public Nullable<decimal> tax_amt_fh { get; set; }

        /// <summary>
        /// 收货税额(成本)
        /// </summary>		
        public Nullable<decimal> tax_amt_sh { get; set; }

        /// <summary>
        /// 调出日期
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> work_date_fh { get; set; }

        /// <summary>
        /// 调入日期
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> work_date_sh { get; set; }

        /// <summary>
        /// 调出备注
        /// </summary>		
        public string memo_fh { get; set; }

        /// <summary>
        /// 调入备注
        /// </summary>		
        public string memo_sh { get; set; }

    }
}
