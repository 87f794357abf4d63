/*
 * Reads payment-method lists and builds a preview of one POS transaction from the database. The
 * two pay-way queries filter the payment-info table through the repository and map each row to an
 * id/name pair. QueryPos runs one SQL batch keyed on a flow number that returns three result sets
 * in a fixed order: sale lines, payment lines and member point entries. It then hands the filled
 * DataSet to CreatePosPreviewDTO, which reads the tables by position to build the header, items,
 * totals, payments and member data. Any exception raised while querying or mapping is reported
 * through the ref error string, and the method returns null.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// Returns every payment method whose pay_flag is "0", with the pay_way code as id and
        /// pay_name as display name.
        /// </summary>
        public List<SalePayWayDTO> QuerySalePayWays()
        {
            var result = from e in Repository.t_bd_payment_info
                         where e.pay_flag == "0"
                         select new SalePayWayDTO
                         {
                             id = e.pay_way,
                             name = e.pay_name
                         };
            return result.ToList();
        }

        public List<SalePayWayDTO> QueryPosPayWays()
        {
            // Excludes rows with acc_flag "1" and keeps only pay_flag "0". A row then passes if
            // its code is in the fixed list, or if its memo differs from the literal and its code
            // is not "WZF". For example, a "WZF" row with a non-matching memo is still dropped,
            // while "RMB" passes whatever its memo says.
            var result = from e in Repository.t_bd_payment_info
                         where e.acc_flag != "1" && e.pay_flag == "0" && (new string[]{ "RMB","CRD","ZFB","WXF","SAV","SPY"}.Contains(e.pay_way) || (e.pay_memo!="系统默认" && e.pay_way!= "WZF") )
                         select new SalePayWayDTO
                         {
                             id = e.pay_way,
                             name = e.pay_name
                         };
            return result.ToList();
        }

		/// <summary>
		/// On success the error argument is left untouched. Callers should test the returned value
		/// for null rather than rely on error being cleared.
		/// </summary>
		public virtual PosPreviewDTO QueryPos(
            string flow_no,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo,
            ref string error)
        {
            try
            {
                #region Sql脚本

                // The first statement is a UNION ALL of four branches: shop sales, order sales,
                // coupon-pack sales taken from the pay flow, and WeChat order bills. Column names
                // come from the first branch, so later branches must keep the same column order
                // and are matched by position. For example, b.sale_price in the last branch fills
                // source_price.
                string sql = @"
SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END ),
	'item' as resFlag
FROM    t_rm_saleflow a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no

UNION ALL

SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END ),
	'order' as resFlag
FROM    t_rm_order_saleflow a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no

union all
SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        c.certbags_name as item_name ,
        c.certbags_id as item_no ,
        a.sale_amount as source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN b.certbags_price WHEN 'B' THEN -( b.certbags_price ) WHEN 'C' THEN b.certbags_price WHEN 'D' THEN -( b.certbags_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN b.sale_num WHEN 'B' THEN -( b.sale_num ) WHEN 'C' THEN b.sale_num WHEN 'D' THEN -( b.sale_num ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN b.certbags_price*b.sale_num WHEN 'B' THEN -( b.certbags_price*b.sale_num ) WHEN 'C' THEN b.certbags_price*b.sale_num WHEN 'D' THEN -( b.certbags_price*b.sale_num ) END ),
	'certbag' as resFlag
FROM    t_rm_payflow a
        LEFT JOIN t_vip_certbags_flow b ON a.flow_no = b.flow_no
		left join t_vip_certbags_set c on c.certbags_id = b.certbags_id
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   (a.flow_no = @flow_no and a.memo = '券包销售')
union all
SELECT  a.sheet_no as flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        v.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        b.sale_price ,
        'A' as sell_way ,
        '1001' as oper_id ,
        '管理员' AS oper_man ,
        '9999' AS sale_man ,
        sale_price = a.price,
        sale_qty = a.real_qty,
        sale_money = a.price*a.real_qty,
	'item' as resFlag
FROM    t_order_bill_weixin a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
        LEFT JOIN t_rm_vip_info v on a.card_id=v.card_id
WHERE   a.sheet_no = @flow_no

SELECT  flow_id ,
        pay_card ,
        ( CASE t_rm_payflow.sell_way
            WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]'
            ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                 )
          END ) AS pay_name ,
        ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
            ELSE t_rm_payflow.sale_amount
          END ) AS sale_amount ,
        sell_way ,
        pay_way ,
        pay_amount
FROM    t_rm_payflow
WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV')

SELECT  a.card_id ,
        a.acc_num ,
        ISNULL(b.acc_num,0) - ISNULL(b.dec_num,0) as  now_acc_num ,
        b.vip_name ,a.db_flag,a.oper_des,
        ISNULL(a.remain_acc, a.acc_num) AS remain_acc
FROM    t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
WHERE   flow_no = @flow_no ";

                #endregion

                // The adapter opens and closes this connection itself during Fill, because it is
                // passed in closed.
                SqlCommand sqlcmd = new SqlCommand(sql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
                // The timeout is in seconds, so the batch may run for up to six minutes before
                // failing.
                sqlcmd.CommandTimeout = 360;
                sqlcmd.Parameters.Add(new SqlParameter("@flow_no", flow_no));
                DataSet ds = new DataSet();
                SqlDataAdapter adap = new SqlDataAdapter(sqlcmd);

                // Fill creates one DataTable for each statement in the batch: Tables[0] holds
                // items, Tables[1] payments and Tables[2] member entries. Reordering the SQL
                // statements would break the indexes used in CreatePosPreviewDTO.
                adap.Fill(ds);
                PosPreviewDTO posPreviewDTO = CreatePosPreviewDTO(ds);

                return posPreviewDTO;
            }
            catch (Exception ex)
            {
                // Exceptions from CreatePosPreviewDTO are caught here too, so a mapping error also
                // yields null with its message in error.
                error = ex.Message;

                return null;
            }
        }

        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            PosPreviewDTO posPreviewDTO = new PosPreviewDTO();

            #region Table[0]
            // Sell ways A and C come back positive and B and D negated, so returns subtract from
            // the totals. For example, B with quantity 2 and money 30 arrives as -2 and -30. Any
            // other sell_way yields NULL from the CASE expressions.
            DataTable dtItem = ds.Tables[0];
            List<string> sale_man = new List<string>();
            if (dtItem != null && dtItem.Rows.Count > 0)
            {
                // Header fields, including resFlag, come from the first row only, even when the
                // union mixes branches with different flags.
                DataRow drItem = dtItem.Rows[0];
                posPreviewDTO.flow_no = drItem["flow_no"].TryStr();
                posPreviewDTO.branch_no = drItem["branch_no"].TryStr();
                posPreviewDTO.branch_name = drItem["branch_name"].TryStr();
                posPreviewDTO.oper_man = drItem["oper_man"].TryStr();
                posPreviewDTO.sale_date = drItem["oper_date"].TryStr();
                posPreviewDTO.resFlag = drItem["resFlag"].TryStr();

                foreach (DataRow dr in dtItem.Rows)
                {
                    PosSaleItemDTO posSaleItem = new PosSaleItemDTO();
                    posSaleItem.flow_id = dr["flow_id"].TryInt();
                    posSaleItem.item_no = dr["item_no"].TryStr();
                    posSaleItem.item_name = dr["item_name"].TryStr();
                    posSaleItem.sale_price = dr["sale_price"].TryDec();
                    posSaleItem.sale_qty = dr["sale_qty"].TryDec();
                    posSaleItem.source_price = dr["source_price"].TryDec();
                    posSaleItem.sale_money = dr["sale_money"].TryDec();
                    posSaleItem.sell_way = dr["sell_way"].TryStr();
                    // Blank salesperson names become the default literal. The list below keeps
                    // each distinct name once, in first-seen order.
                    posSaleItem.sale_man = dr["sale_man"].TryStr().Trim() != "" ? dr["sale_man"].TryStr().Trim() : "默认营业员" + "";
                    if (!sale_man.Contains(posSaleItem.sale_man))
                        sale_man.Add(posSaleItem.sale_man);
                    posPreviewDTO.sale_items.Add(posSaleItem);

                    posPreviewDTO.pos_qty += posSaleItem.sale_qty;
                    posPreviewDTO.pos_amt += posSaleItem.sale_money;
                    // Absolute values are used so that a returned line's negated price does not
                    // flip the sign of the per-unit difference. The negative quantity then makes
                    // the discount count against the total. For example, source 10, sale -8 and
                    // quantity -2 gives (10 - 8) × -2 = -4.
                    posPreviewDTO.discount_amt += (Math.Abs(posSaleItem.source_price) - Math.Abs(posSaleItem.sale_price)) * posSaleItem.sale_qty;
                }
                // Several salespeople on one transaction are shown as one comma-separated string,
                // for example "A,B".
                posPreviewDTO.sale_man = string.Join(",", sale_man);
            }

            #endregion

            #region Table[1]
            // Payment rows include those filed under the flow number with "A" appended, but only
            // when their pay way is LEV. pay_name carries the suffix added for sell way D.
            DataTable dtPayment = ds.Tables[1];
            if (dtPayment != null)
            {
                foreach (DataRow dr in dtPayment.Rows)
                {
                    PosPayItemDTO posPayItem = new PosPayItemDTO();
                    posPayItem.flow_id = dr["flow_id"].TryInt();
                    posPayItem.sell_way = dr["sell_way"].TryStr();
                    posPayItem.pay_card = dr["pay_card"].TryStr();
                    posPayItem.pay_money = dr["pay_amount"].TryDec();
                    // pay_way receives the display name, while pay_way1 keeps the raw payment
                    // code.
                    posPayItem.pay_way = dr["pay_name"].TryStr();
                    posPayItem.pay_way1 = dr["pay_way"].TryStr();
                    posPreviewDTO.pay_items.Add(posPayItem);
                }
            }
            #endregion

            #region Table[2]
            // Member data is filled only when at least one point entry exists. Otherwise card_id,
            // vip_name and the point figures keep their DTO defaults.
            DataTable dtVip = ds.Tables[2];
            if (dtVip != null && dtVip.Rows.Count > 0)
            {
                DataRow drVip = dtVip.Rows[0];

                posPreviewDTO.card_id = drVip["card_id"].TryStr();
                posPreviewDTO.vip_name = drVip["vip_name"].TryStr();
                // remain_acc falls back to acc_num in SQL when it is NULL, so this is the balance
                // recorded with the entry.
                posPreviewDTO.now_acc_num = drVip["remain_acc"].TryDec();
                posPreviewDTO.vip_acc_num = drVip["acc_num"].TryDec();
                // With several point entries, the first row's values are kept only when its
                // oper_des equals the literal. Otherwise the first row with db_flag 1, scanning
                // from the top, supplies the points and balance. If no row has db_flag 1, the
                // first row's values stand.
                if (dtVip.Rows.Count > 1)
                {
                    if (drVip["oper_des"].TryStr() != "会员消费积分")
                    {
                        foreach (DataRow dr in dtVip.Rows)
                        {
                            if (dr["db_flag"].TryInt() == 1)
                            {
                                posPreviewDTO.vip_acc_num = dr["acc_num"].TryDec();
                                posPreviewDTO.now_acc_num = dr["remain_acc"].TryDec();
                                break;
                            }
                        }
                    }
                }
            }
            #endregion

            return posPreviewDTO;
        }
    }
}
