-- Procedures of the retail reports and sheets (src/Rtm).

-- The approval state of a sheet, read before the sheet is approved (Rtm/AOAppService, Fim/HBAppService,
-- Pur/PFAppService: "exec pr_get_sheet_status @sheet_id,@sheet_no", one row of err, approve_flag, audit_status).
-- @sheet_id is the sheet type (the first two characters of the number). A type without an approval project that
-- is switched on (t_au_project_master.is_audited = '1') needs no approval: audit_status '0'. Otherwise the steps of
-- the sheet in t_au_sheet_auditflow decide: none at all is err '-1' (no approval information for the sheet), a
-- refused step '2', no step handled yet '4', some handled '3', all passed '1'. approve_flag only tells whether the
-- approval has not started ('0') or is complete ('1'); it is not the sheet's own approve flag.
CREATE PROCEDURE [dbo].[pr_get_sheet_status]
    @sheet_id varchar(10),
    @sheet_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @steps int, @handled int, @refused int
    IF NOT EXISTS (SELECT 1 FROM t_au_project_master WHERE sheet_id = @sheet_id AND is_audited = '1')
    BEGIN
        SELECT '0' AS err, '0' AS approve_flag, '0' AS audit_status
        RETURN
    END
    SELECT @steps = COUNT(1),
           @handled = SUM(CASE WHEN is_audited = '1' THEN 1 ELSE 0 END),
           @refused = SUM(CASE WHEN is_audited = '1' AND is_pass = '0' THEN 1 ELSE 0 END)
      FROM t_au_sheet_auditflow
     WHERE sheet_id = @sheet_id AND sheet_no = @sheet_no
    IF @steps = 0
        SELECT '-1' AS err, '0' AS approve_flag, '' AS audit_status
    ELSE IF @refused > 0
        SELECT '0' AS err, '1' AS approve_flag, '2' AS audit_status
    ELSE IF @handled = 0
        SELECT '0' AS err, '0' AS approve_flag, '4' AS audit_status
    ELSE IF @handled < @steps
        SELECT '0' AS err, '0' AS approve_flag, '3' AS audit_status
    ELSE
        SELECT '0' AS err, '1' AS approve_flag, '1' AS audit_status
END
GO

-- Sales by hour of the day (Rtm/RptTimeSaleAppService, "按时段统计"): one row per hour ("09:00-10:00") with the
-- receipts of that hour (count), their amount (sales less returns), the share of all receipts (kl_rate) and of the
-- amount (saleamt_rate), the amount per receipt (kd_amt), the visitors counted in that hour (t_sys_passenger_flow)
-- and receipts per visitor (conversion; 1 without a count). An end date without a time covers that whole day.
-- An empty @branch_no, @item_no or @item_clsno does not filter; @grant_str is the caller's branch-rights condition
-- on t_rm_saleflow (" AND ..." text).
CREATE PROCEDURE [dbo].[pr_get_sale_forhour]
    @beginDate datetime,
    @endDate datetime,
    @branch_no varchar(40),
    @item_no varchar(40),
    @item_clsno varchar(40),
    @brand_no varchar(40),
    @grant_str nvarchar(4000)
AS
BEGIN
    SET NOCOUNT ON
    IF CONVERT(varchar(8), @endDate, 108) = '00:00:00' SET @endDate = DATEADD(ss, -1, DATEADD(day, 1, @endDate))
    CREATE TABLE #line (flow_no varchar(40), hh int, sale_amt numeric(16,4))
    DECLARE @sql nvarchar(max)
    SET @sql = N'INSERT INTO #line (flow_no, hh, sale_amt)
        SELECT t_rm_saleflow.flow_no, DATEPART(hh, t_rm_saleflow.oper_date),
               SUM(CASE t_rm_saleflow.sell_way WHEN ''A'' THEN t_rm_saleflow.sale_money WHEN ''B'' THEN -t_rm_saleflow.sale_money ELSE 0 END)
          FROM t_rm_saleflow LEFT JOIN t_bd_item_info i ON i.item_no = t_rm_saleflow.item_no
         WHERE t_rm_saleflow.oper_date >= @b AND t_rm_saleflow.oper_date <= @e
           AND (@branch = '''' OR t_rm_saleflow.branch_no LIKE @branch)
           AND (@item = '''' OR t_rm_saleflow.item_no LIKE @item)
           AND (@cls = '''' OR i.item_clsno LIKE @cls)
           AND (@brand = '''' OR i.item_brand LIKE @brand) ' + ISNULL(@grant_str, N'') + N'
         GROUP BY t_rm_saleflow.flow_no, DATEPART(hh, t_rm_saleflow.oper_date)'
    EXEC sp_executesql @sql, N'@b datetime, @e datetime, @branch varchar(40), @item varchar(40), @cls varchar(40), @brand varchar(40)',
        @b = @beginDate, @e = @endDate, @branch = @branch_no, @item = @item_no, @cls = @item_clsno, @brand = @brand_no

    DECLARE @all_count int, @all_amt numeric(16,4)
    SELECT @all_count = COUNT(DISTINCT flow_no), @all_amt = SUM(sale_amt) FROM #line
    SELECT h.ahour, h.cnt AS count, h.amt AS sale_amt,
           CASE WHEN @all_count = 0 THEN 0 ELSE CONVERT(numeric(5,4), h.cnt * 1.0 / @all_count) END AS kl_rate,
           CASE WHEN ISNULL(@all_amt, 0) = 0 THEN 0 ELSE CONVERT(numeric(5,4), h.amt / @all_amt) END AS saleamt_rate,
           CASE WHEN h.cnt = 0 THEN 0 ELSE h.amt / h.cnt END AS kd_amt,
           h.visitors AS passenger_num,
           CASE WHEN h.visitors = 0 THEN 1.00 ELSE h.cnt * 1.00 / h.visitors END AS conversion
      FROM (SELECT RIGHT('0' + CONVERT(varchar(2), l.hh), 2) + ':00-' + RIGHT('0' + CONVERT(varchar(2), l.hh + 1), 2) + ':00' AS ahour,
                   COUNT(DISTINCT l.flow_no) AS cnt, SUM(l.sale_amt) AS amt,
                   CONVERT(int, ISNULL((SELECT SUM(p.passenger_num) FROM t_sys_passenger_flow p
                                         WHERE p.currentdate >= @beginDate AND p.currentdate <= @endDate
                                           AND DATEPART(hh, p.currentdate) = l.hh
                                           AND (@branch_no = '' OR p.branch_no LIKE @branch_no)), 0)) AS visitors
              FROM #line l GROUP BY l.hh) h
     ORDER BY h.ahour
END
GO

-- Sales by hour and item class (Rtm/RptTimeSaleClassAppService, "按时段/柜组/小类统计"): as pr_get_sale_forhour,
-- one row per class of the items sold and hour; the shares are of all receipts and of the whole amount.
CREATE PROCEDURE [dbo].[pr_get_sale_forhour_class]
    @beginDate datetime,
    @endDate datetime,
    @branch_no varchar(40),
    @item_no varchar(40),
    @item_clsno varchar(40),
    @brand_no varchar(40),
    @grant_str nvarchar(4000)
AS
BEGIN
    SET NOCOUNT ON
    IF CONVERT(varchar(8), @endDate, 108) = '00:00:00' SET @endDate = DATEADD(ss, -1, DATEADD(day, 1, @endDate))
    CREATE TABLE #line (flow_no varchar(40), item_clsno varchar(40), hh int, sale_amt numeric(16,4))
    DECLARE @sql nvarchar(max)
    SET @sql = N'INSERT INTO #line (flow_no, item_clsno, hh, sale_amt)
        SELECT t_rm_saleflow.flow_no, i.item_clsno, DATEPART(hh, t_rm_saleflow.oper_date),
               SUM(CASE t_rm_saleflow.sell_way WHEN ''A'' THEN t_rm_saleflow.sale_money WHEN ''B'' THEN -t_rm_saleflow.sale_money ELSE 0 END)
          FROM t_rm_saleflow LEFT JOIN t_bd_item_info i ON i.item_no = t_rm_saleflow.item_no
         WHERE t_rm_saleflow.oper_date >= @b AND t_rm_saleflow.oper_date <= @e
           AND (@branch = '''' OR t_rm_saleflow.branch_no LIKE @branch)
           AND (@item = '''' OR t_rm_saleflow.item_no LIKE @item)
           AND (@cls = '''' OR i.item_clsno LIKE @cls)
           AND (@brand = '''' OR i.item_brand LIKE @brand) ' + ISNULL(@grant_str, N'') + N'
         GROUP BY t_rm_saleflow.flow_no, i.item_clsno, DATEPART(hh, t_rm_saleflow.oper_date)'
    EXEC sp_executesql @sql, N'@b datetime, @e datetime, @branch varchar(40), @item varchar(40), @cls varchar(40), @brand varchar(40)',
        @b = @beginDate, @e = @endDate, @branch = @branch_no, @item = @item_no, @cls = @item_clsno, @brand = @brand_no

    DECLARE @all_count int, @all_amt numeric(16,4)
    SELECT @all_count = COUNT(DISTINCT flow_no), @all_amt = SUM(sale_amt) FROM #line
    SELECT h.item_clsno, c.item_clsname, h.ahour, h.cnt AS count, h.amt AS sale_amt,
           CASE WHEN @all_count = 0 THEN 0 ELSE CONVERT(numeric(5,4), h.cnt * 1.0 / @all_count) END AS kl_rate,
           CASE WHEN ISNULL(@all_amt, 0) = 0 THEN 0 ELSE CONVERT(numeric(5,4), h.amt / @all_amt) END AS saleamt_rate,
           CASE WHEN h.cnt = 0 THEN 0 ELSE h.amt / h.cnt END AS kd_amt,
           h.visitors AS passenger_num,
           CASE WHEN h.visitors = 0 THEN 1.00 ELSE h.cnt * 1.00 / h.visitors END AS conversion
      FROM (SELECT l.item_clsno,
                   RIGHT('0' + CONVERT(varchar(2), l.hh), 2) + ':00-' + RIGHT('0' + CONVERT(varchar(2), l.hh + 1), 2) + ':00' AS ahour,
                   COUNT(DISTINCT l.flow_no) AS cnt, SUM(l.sale_amt) AS amt,
                   CONVERT(int, ISNULL((SELECT SUM(p.passenger_num) FROM t_sys_passenger_flow p
                                         WHERE p.currentdate >= @beginDate AND p.currentdate <= @endDate
                                           AND DATEPART(hh, p.currentdate) = l.hh
                                           AND (@branch_no = '' OR p.branch_no LIKE @branch_no)), 0)) AS visitors
              FROM #line l GROUP BY l.item_clsno, l.hh) h
      LEFT JOIN t_bd_item_cls c ON c.item_clsno = h.item_clsno
     ORDER BY h.item_clsno, h.ahour
END
GO

-- Customer spending per store and day (Rtm/RptCustomerConsumeNewAppService): refills t_custom_payanalysis for the
-- stores matching @branch_no and the days of @beginDate..@endDate (each run stamps create_date and the period asked
-- for). Per receipt the original value (source price times quantity, returns negative), the discounts (line
-- discounts plus coupon, SHP/10, and change, CHG, payments), the paid amount without those, and the paid amount
-- less coupons (pay_amount_10); pos_qty counts the sale receipts (A/C).
CREATE PROCEDURE [dbo].[pr_custom_payanalysis]
    @beginDate datetime,
    @endDate datetime,
    @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @now datetime
    SET @now = GETDATE()
    IF CONVERT(varchar(8), @endDate, 108) = '00:00:00' SET @endDate = DATEADD(ss, -1, DATEADD(day, 1, @endDate))
    DELETE FROM t_custom_payanalysis
     WHERE branch_no LIKE @branch_no
       AND oper_date >= CONVERT(datetime, CONVERT(varchar(10), @beginDate, 120)) AND oper_date <= @endDate

    INSERT INTO t_custom_payanalysis (branch_no, oper_date, create_date, begin_date, end_date, sale_amount, prefer_amount, pay_amount, pos_qty, pay_amount_10)
    SELECT LEFT(a.branch_no, 4), CONVERT(datetime, CONVERT(varchar(10), a.oper_date, 120)), @now, @beginDate, @endDate,
           SUM(a.sale_amount), SUM(a.pref_amt + ISNULL(b.pref_amt, 0)), SUM(ISNULL(b.pay_amount, 0)),
           SUM(a.receipt), SUM(ISNULL(b.pay_amount_10, 0))
      FROM (SELECT branch_no, flow_no, MIN(oper_date) AS oper_date,
                   SUM(CASE WHEN sell_way IN ('A', 'C') THEN source_price * sale_qnty WHEN sell_way IN ('B', 'D') THEN -(source_price * sale_qnty) ELSE 0 END) AS sale_amount,
                   SUM(CASE WHEN sell_way IN ('A', 'C') THEN pref_amt WHEN sell_way IN ('B', 'D') THEN -pref_amt ELSE 0 END) AS pref_amt,
                   MAX(CASE WHEN sell_way IN ('A', 'C') THEN 1 ELSE 0 END) AS receipt
              FROM t_rm_saleflow
             WHERE oper_date >= @beginDate AND oper_date <= @endDate AND branch_no LIKE @branch_no
             GROUP BY branch_no, flow_no) a
      LEFT JOIN (SELECT flow_no,
                        SUM((CASE WHEN sell_way IN ('A', 'C') THEN 1 WHEN sell_way IN ('B', 'D') THEN -1 ELSE 0 END)
                            * (CASE WHEN pay_way IN ('SHP', '10', 'CHG') THEN pay_amount ELSE 0 END)) AS pref_amt,
                        SUM((CASE WHEN sell_way IN ('A', 'C') THEN 1 WHEN sell_way IN ('B', 'D') THEN -1 ELSE 0 END)
                            * (CASE WHEN pay_way IN ('SHP', '10', 'CHG') THEN 0 ELSE pay_amount END)) AS pay_amount,
                        SUM((CASE WHEN sell_way IN ('A', 'C') THEN 1 WHEN sell_way IN ('B', 'D') THEN -1 ELSE 0 END)
                            * (CASE WHEN pay_way = 'SHP' THEN 0 ELSE pay_amount END)) AS pay_amount_10
                   FROM t_rm_payflow
                  WHERE oper_date >= @beginDate AND oper_date <= @endDate AND branch_no LIKE @branch_no
                  GROUP BY flow_no) b ON b.flow_no = a.flow_no
     GROUP BY LEFT(a.branch_no, 4), CONVERT(datetime, CONVERT(varchar(10), a.oper_date, 120))
END
GO

-- Salesman receipt totals over a period (Rtm/RptCustomerConsumeSaleManTotalAppService, "销售员小票汇总分析"):
-- rebuilds ##RptCustomerConsumeSalemanTotal with one row per salesman matching @sale_man: the net amount of his
-- sale lines (returns, B, are left out as in the daily report), his receipts and member receipts, all receipts and
-- the whole amount of the period, items per receipt (joint_rate), his share of the amount and of the receipts, and
-- the amount per receipt. @grant_str is the caller's branch-rights condition on t_rm_saleflow.
CREATE PROCEDURE [dbo].[pr_customer_consume_saleman_total]
    @beginDate datetime,
    @endDate datetime,
    @sale_man varchar(40),
    @grant_str nvarchar(4000)
AS
BEGIN
    SET NOCOUNT ON
    IF CONVERT(varchar(8), @endDate, 108) = '00:00:00' SET @endDate = DATEADD(ss, -1, DATEADD(day, 1, @endDate))
    CREATE TABLE #line (sale_man varchar(40), flow_no varchar(40), flow_id numeric(16,4), sell_way varchar(10),
                        card_id varchar(40), sale_qnty numeric(16,4), sale_money numeric(16,4))
    DECLARE @sql nvarchar(max)
    SET @sql = N'INSERT INTO #line SELECT t_rm_saleflow.sale_man, t_rm_saleflow.flow_no, t_rm_saleflow.flow_id, t_rm_saleflow.sell_way,
               t_rm_saleflow.card_id, t_rm_saleflow.sale_qnty, t_rm_saleflow.sale_money
          FROM t_rm_saleflow
         WHERE t_rm_saleflow.sell_way <> ''B'' AND t_rm_saleflow.oper_date >= @b AND t_rm_saleflow.oper_date <= @e ' + ISNULL(@grant_str, N'')
    EXEC sp_executesql @sql, N'@b datetime, @e datetime', @b = @beginDate, @e = @endDate

    DECLARE @all_qty int, @all_amt numeric(16,4)
    SELECT @all_qty = COUNT(DISTINCT flow_no), @all_amt = SUM(CASE sell_way WHEN 'A' THEN sale_money ELSE 0 END) FROM #line

    IF OBJECT_ID('tempdb..##RptCustomerConsumeSalemanTotal') IS NOT NULL DROP TABLE ##RptCustomerConsumeSalemanTotal
    SELECT t.sale_id, s.sale_name, t.pos_amt, t.pos_qty, t.vip_pos_qty,
           @all_qty AS sum_qty, @all_amt AS sum_amt,
           CASE WHEN t.pos_qty = 0 THEN 0 ELSE t.item_qty / t.pos_qty END AS joint_rate,
           CASE WHEN ISNULL(@all_amt, 0) = 0 THEN 0 ELSE t.pos_amt / @all_amt END AS amt_rate,
           CASE WHEN ISNULL(@all_qty, 0) = 0 THEN 0 ELSE (t.pos_qty * 1.00) / (@all_qty * 1.00) END AS qty_rate,
           CASE WHEN t.pos_qty = 0 THEN 0 ELSE t.pos_amt / (t.pos_qty * 1.00) END AS avg_price
      INTO ##RptCustomerConsumeSalemanTotal
      FROM (SELECT sale_man AS sale_id,
                   SUM(CASE sell_way WHEN 'A' THEN sale_money ELSE 0 END) AS pos_amt,
                   COUNT(DISTINCT flow_no) AS pos_qty,
                   SUM(CASE WHEN ISNULL(card_id, '') <> '' AND flow_id = 1 THEN 1 ELSE 0 END) AS vip_pos_qty,
                   SUM(CASE sell_way WHEN 'A' THEN sale_qnty ELSE 0 END) AS item_qty
              FROM #line
             WHERE ISNULL(sale_man, '') LIKE @sale_man
             GROUP BY sale_man) t
      LEFT JOIN t_rm_saleman s ON s.sale_id = t.sale_id
END
GO

-- Store takings by payment method (Rtm/RptSaleDailyBranchAppService, "门店收银日报"): one row per store (the first
-- four characters of the branch number) with the amount of each payment method, sales less returns and change
-- (B/D), from t_rm_payflow over @bdate..@edate. Gift (GIF) and points-to-stored-value lines are left out, and only
-- payment methods of the types 0, 1 and 6. @paytype 'pay' leaves out the stored-value top-ups, 'save' keeps only
-- them; @branch_grant is the caller's branch-rights condition on the payment flow (alias a).
CREATE PROCEDURE [dbo].[pr_get_sale_daily_branch]
    @bdate datetime,
    @edate datetime,
    @branch_no varchar(40),
    @branch_clsno varchar(40),
    @paytype varchar(10),
    @branch_grant nvarchar(4000),
    @oper_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @sql nvarchar(max)
    SET @sql = N'SELECT c.branch_clsno, c.branch_clsname, SUBSTRING(a.branch_no, 1, 4) AS branch_no, br.branch_name,
         sale_cash_RMB = SUM(CASE
             WHEN (a.pay_way = ''RMB'' OR a.pay_way = ''ORD'') AND a.sell_way = ''A'' THEN ISNULL(a.pay_amount, 0)
             WHEN (a.pay_way = ''RMB'' OR a.pay_way = ''ORD'') AND (a.sell_way = ''B'' AND a.memo = ''订金返还'') THEN ISNULL(a.pay_amount, 0)
             WHEN (a.pay_way = ''RMB'' OR a.pay_way = ''ORD'') AND (a.sell_way = ''B'' OR a.sell_way = ''D'') THEN ISNULL(-a.pay_amount, 0)
             ELSE 0 END) + SUM(CASE a.pay_way WHEN ''LEV'' THEN a.pay_amount ELSE 0 END),
         sale_cash_GZH = SUM(CASE WHEN a.pay_way = ''GZH'' AND a.sell_way = ''A'' THEN ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_cash_GHK = SUM(CASE WHEN a.pay_way <> ''GZH'' AND a.memo LIKE ''%挂账回款'' AND a.sell_way = ''A'' THEN ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_cash_HKD = SUM(CASE WHEN a.pay_way = ''HKD'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_cash_USD = SUM(CASE WHEN a.pay_way = ''USD'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_bill_RMB = SUM(CASE WHEN a.pay_way = ''CHQ'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_card_BANK = SUM(CASE WHEN a.pay_way = ''CRD'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_card_SAV = SUM(CASE WHEN a.pay_way = ''SAV'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_card_SAV1 = SUM(CASE WHEN a.pay_way = ''CFP'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_card_SHP = SUM(CASE WHEN a.pay_way = ''SHP'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_card_VIP = SUM(CASE WHEN a.pay_way = ''VIP'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         give_cash_RMB = SUM(CASE WHEN a.pay_way = ''GIF'' THEN (CASE a.sell_way WHEN ''C'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         trade_cash_RMB = SUM(CASE WHEN a.pay_way = ''MOY'' AND a.sell_way = ''A'' THEN ISNULL(a.pay_amount, 0) ELSE 0 END),
         crd_chg_RMB = SUM(CASE WHEN a.pay_way = ''RMB'' AND a.sell_way = ''D'' THEN ISNULL(a.pay_amount, 0) ELSE 0 END),
         other_payway = SUM(CASE WHEN a.pay_way NOT IN (''DJF'', ''RMB'', ''ORD'', ''HKD'', ''USD'', ''CHQ'', ''CRD'', ''VIP'', ''SAV'', ''SHP'', ''MOY'', ''GIF'', ''CZ'', ''CFP'', ''GZH'', ''LEV'', ''WXF'', ''ZFB'', ''WZF'', ''CHG'', ''SWX'', ''SZF'', ''SUP'', ''KSA'', ''KBP'', ''KPT'', ''KCC'', ''KDC'', ''KPC'', ''KMP'', ''KCO'', ''KRE'')
                                 THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         kz_payway = SUM(CASE WHEN a.pay_way IN (''KSA'', ''KBP'', ''KPT'', ''KCC'', ''KDC'', ''KPC'', ''KMP'', ''KCO'', ''KRE'')
                              THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_ZFB = SUM(CASE WHEN a.pay_way = ''ZFB'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_WZF = SUM(CASE WHEN a.pay_way = ''WZF'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_wxf = SUM(CASE WHEN a.pay_way = ''WXF'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_CHG = SUM(CASE WHEN a.pay_way = ''CHG'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_cash_djf = SUM((CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * (CASE WHEN a.pay_way = ''DJF'' THEN a.pay_amount ELSE 0 END)),
         sum_pay_RMB = SUM((CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * a.pay_amount),
         sum_pay_RMB_CONVERT = SUM((CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END)
                                   * (CASE WHEN b.pay_flag = ''1'' THEN a.pay_amount ELSE a.pay_amount * a.coin_rate END)),
         sum_pay_sj = SUM(CASE WHEN a.pay_way = ''SAV'' AND ISNULL(a.memo, '''') <> ''挂账回款'' THEN 0
                               WHEN a.pay_way IN (''SHP'', ''VIP'', ''GZH'', ''CHG'', ''DJF'') THEN 0
                               WHEN a.pay_way = ''CFP'' AND (a.memo = ''项目储值消费'' OR a.memo = ''项目储值退货'') THEN 0
                               WHEN a.pay_way <> ''GZH'' AND a.memo = ''挂账回款'' THEN a.pay_amount
                               WHEN a.pay_way IN (''KSA'', ''KBP'', ''KPT'', ''KCC'', ''KDC'', ''KPC'', ''KMP'', ''KCO'', ''KRE'') THEN 0
                               ELSE (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * a.pay_amount END)
                      - SUM(CASE a.pay_way WHEN ''LEP'' THEN a.pay_amount ELSE 0 END),
         sale_SWX = SUM(CASE WHEN a.pay_way = ''SWX'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_SZF = SUM(CASE WHEN a.pay_way = ''SZF'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 WHEN ''D'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_spay_swx = SUM(CASE WHEN a.pay_way = ''SWX'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_spay_szf = SUM(CASE WHEN a.pay_way = ''SZF'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END),
         sale_spay_sup = SUM(CASE WHEN a.pay_way = ''SUP'' THEN (CASE a.sell_way WHEN ''A'' THEN 1 WHEN ''B'' THEN -1 ELSE 0 END) * ISNULL(a.pay_amount, 0) ELSE 0 END)
      FROM t_rm_payflow a
      LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
      LEFT JOIN t_bd_branch_info br ON br.branch_no = LEFT(a.branch_no, 4)
      LEFT JOIN t_bd_branch_area c ON br.branch_clsno = c.branch_clsno
     WHERE a.pay_way NOT IN (''GIF'') AND ISNULL(a.memo, '''') <> ''积分转储值'' AND b.pay_flag IN (''0'', ''1'', ''6'')
       AND a.oper_date >= @b AND a.oper_date <= @e
       AND LEFT(a.branch_no, 4) LIKE @branch AND ISNULL(c.branch_clsno, '''') LIKE @cls AND a.oper_id LIKE @oper
       AND (@pt = ''pay'' AND ISNULL(a.memo, '''') NOT IN (''储值卡充值'', ''储值卡项目充值'', ''储值卡批量充值'', ''批量制卡(预存金额)'')
            OR @pt = ''save'' AND ISNULL(a.memo, '''') IN (''储值卡充值'', ''储值卡项目充值'', ''储值卡批量充值'', ''批量制卡(预存金额)'')
            OR ISNULL(@pt, '''') NOT IN (''pay'', ''save'')) ' + ISNULL(@branch_grant, N'') + N'
     GROUP BY c.branch_clsno, c.branch_clsname, SUBSTRING(a.branch_no, 1, 4), br.branch_name'
    EXEC sp_executesql @sql, N'@b datetime, @e datetime, @branch varchar(40), @cls varchar(40), @oper varchar(40), @pt varchar(10)',
        @b = @bdate, @e = @edate, @branch = @branch_no, @cls = @branch_clsno, @oper = @oper_id, @pt = @paytype
END
GO

-- Sales and margin of converted goods (Rtm/RptProfitAnalysisConvertGoodsAppService, "转换商品毛利分析"): rebuilds
-- ##RptConvertGoodsTotal with one row per store, auto-converted parent item (combine_sta '4') and part: the part's
-- retail (pos: sales less returns, gifts counted in the quantity) and wholesale (so) quantity and amount from
-- t_da_jxc_daysum over the days of @date_from..@date_to, costed at the parent's average cost (t_im_branch_stock)
-- times the part's share of the parent (t_bd_item_combsplit.item_qty, shown as the text proportion); sale_* is pos plus
-- so.
-- The filters are LIKE patterns on the store, store area, parent or part number, and the parent's class, brand and
-- main supplier. @operid is the operator asking; the report applies his branch rights to the rows.
CREATE PROCEDURE [dbo].[pr_rpt_combine_item_total]
    @date_from datetime,
    @date_to datetime,
    @branch_no varchar(40),
    @item_no varchar(40),
    @item_clsno varchar(40),
    @supcust_no varchar(40),
    @item_brand varchar(40),
    @branch_clsno varchar(40),
    @operid varchar(40)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @from varchar(10), @to varchar(10)
    SET @from = CONVERT(varchar(10), @date_from, 120)
    SET @to = CONVERT(varchar(10), @date_to, 120)
    IF OBJECT_ID('tempdb..##RptConvertGoodsTotal') IS NOT NULL DROP TABLE ##RptConvertGoodsTotal
    SELECT t.branch_no, br.branch_name, t.comb_item_no, p.item_name AS comb_item_name, t.avg_cost,
           CONVERT(varchar(20), t.share) AS proportion, t.item_no, i.item_name,
           t.pos_qty + t.so_qty AS sale_qty, t.pos_amt + t.so_amt AS sale_amt,
           (t.pos_qty + t.so_qty) * t.avg_cost * t.share AS sale_cost_amt,
           t.pos_qty, t.pos_amt, t.pos_qty * t.avg_cost * t.share AS pos_cost_amt,
           t.so_qty, t.so_amt, t.so_qty * t.avg_cost * t.share AS so_cost_amt,
           p.main_supcust, s.sup_name
      INTO ##RptConvertGoodsTotal
      FROM (SELECT d.branch_no, c.comb_item_no, c.item_no, ISNULL(c.item_qty, 1) AS share,
                   ISNULL((SELECT TOP 1 k.avg_cost FROM t_im_branch_stock k WHERE k.branch_no = d.branch_no AND k.item_no = c.comb_item_no), 0) AS avg_cost,
                   SUM(ISNULL(d.pos_qty, 0) - ISNULL(d.pos_ret_qty, 0) + ISNULL(d.pos_send_qty, 0)) AS pos_qty,
                   SUM(ISNULL(d.pos_amt, 0) - ISNULL(d.pos_ret_amt, 0)) AS pos_amt,
                   SUM(ISNULL(d.so_qty, 0)) AS so_qty,
                   SUM(ISNULL(d.so_amt, 0)) AS so_amt
              FROM t_bd_item_combsplit c
             INNER JOIN t_bd_item_info cp ON cp.item_no = c.comb_item_no AND cp.combine_sta = '4'
             INNER JOIN t_da_jxc_daysum d ON d.item_no = c.item_no
             WHERE d.oper_date >= @from AND d.oper_date <= @to AND d.branch_no LIKE @branch_no
               AND (c.item_no LIKE @item_no OR c.comb_item_no LIKE @item_no)
             GROUP BY d.branch_no, c.comb_item_no, c.item_no, c.item_qty) t
     INNER JOIN t_bd_item_info p ON p.item_no = t.comb_item_no
      LEFT JOIN t_bd_item_info i ON i.item_no = t.item_no
      LEFT JOIN t_bd_branch_info br ON br.branch_no = t.branch_no
      LEFT JOIN t_bd_supcust_info s ON s.supcust_no = p.main_supcust
     WHERE ISNULL(p.item_clsno, '') LIKE @item_clsno AND ISNULL(p.item_brand, '') LIKE @item_brand
       AND ISNULL(p.main_supcust, '') LIKE @supcust_no AND ISNULL(br.branch_clsno, '') LIKE @branch_clsno
END
GO

-- Takeaway orders for the takeaway report (Rtm/RptTakeOutQueryAppService, "外卖"): rebuilds ##item_takeout with
-- one row per dish of every takeaway order, the order's head (waimai_order_master) beside each line
-- (waimai_order_detail); the report filters and pages them.
CREATE PROCEDURE [dbo].[pr_rpt_takeout]
AS
BEGIN
    SET NOCOUNT ON
    IF OBJECT_ID('tempdb..##item_takeout') IS NOT NULL DROP TABLE ##item_takeout
    SELECT m.orderno, m.ch_billno, m.ch_state, m.ch_branchno, m.contact, m.mobile, d.ch_dishno, d.num_num, d.num_price,
           m.dt_operdate, m.vch_operID, m.diningtime, m.ch_memberno, m.vch_address, m.back_reason, m.vch_memo,
           m.ch_payflag, m.ch_paymode, m.ch_payno, m.note
      INTO ##item_takeout
      FROM waimai_order_master m
     INNER JOIN waimai_order_detail d ON d.orderno = m.orderno
END
GO
