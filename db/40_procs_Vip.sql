-- Procedures the member (Vip) jobs call.

-- The next number of a sheet type at a branch: the counter t_sys_sheetno_flow.sheet_value of
-- (sheet_id, branch_no) goes up by one (a new counter starts at 1), and @v_no is the sheet type,
-- the branch and the counter in eight digits, e.g. CF0000 + 00000001.
CREATE PROCEDURE dbo.pr_get_sheetno
    @sheet_id varchar(10),
    @branch_no varchar(40),
    @v_no varchar(20) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @value int;
    UPDATE t_sys_sheetno_flow SET sheet_value = ISNULL(sheet_value, 0) + 1
    WHERE sheet_id = @sheet_id AND branch_no = @branch_no;
    IF @@ROWCOUNT = 0
        INSERT INTO t_sys_sheetno_flow (sheet_id, branch_no, sheet_value) VALUES (@sheet_id, @branch_no, 1);
    SELECT @value = sheet_value FROM t_sys_sheetno_flow WHERE sheet_id = @sheet_id AND branch_no = @branch_no;
    SET @v_no = @sheet_id + @branch_no + RIGHT('00000000' + CAST(@value AS varchar(10)), 8);
END
GO

-- Member sales in the reports below are the lines of t_rm_saleflow that carry a member card (card_id), with
-- the sign of the reports that read the flow directly: a return (sell_way 'B') takes quantity and money off,
-- a gift (sell_way 'C') counts its quantity and no money. A receipt is a flow_no. A class level @cls_len
-- (a brand level @brand_len) is the number of leading characters of the code grouped on; blank or 0 is the
-- whole code. A member's baby stage on a day comes from t_rm_vip_info_spec_mombaby: expecting (a due date and
-- no birthday yet), then by the baby's age 0-6 months, 6-12 months, 1-2, 2-3, 3-6 years and above 6 years;
-- members with neither date are "other".

-- pr_vip_active_itemcls_report: per class (level @cls_len) sold to members between @from and @to, in code order
-- (cond_id): the members who bought it by baby stage (other, pregnant, oxmonth 0-6 months, stmonth 6-12 months,
-- otyear 1-2 years, tsyear 2-3 years, sxyear 3-6 years, xabove above 6), all of them (active_talnum), their
-- receipts (cust_num), amount and amount per receipt; into ##RptVipActiveClassConsume.
CREATE PROCEDURE dbo.pr_vip_active_itemcls_report
    @from datetime, @to datetime, @cls_len varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@cls_len, '')) = 1 THEN CAST(@cls_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipActiveClassConsume') IS NOT NULL DROP TABLE ##RptVipActiveClassConsume;
    SELECT CASE WHEN @len > 0 THEN LEFT(b.item_clsno, @len) ELSE b.item_clsno END AS code, a.card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to;
    SELECT v.card_id,
           CASE WHEN m.baby_birthday IS NULL AND m.pre_birthdate IS NOT NULL THEN 'pregnant'
                WHEN m.baby_birthday IS NULL THEN 'other'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 6 THEN 'oxmonth'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 12 THEN 'stmonth'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 24 THEN 'otyear'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 36 THEN 'tsyear'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 72 THEN 'sxyear'
                ELSE 'xabove' END AS stage
    INTO #stage
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE v.card_id IN (SELECT card_id FROM #lines);
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY l.code) AS int) AS cond_id, l.code AS item_clsno,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = l.code) AS item_clsname,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'other' THEN l.card_id END) AS numeric(16,4)) AS other_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'pregnant' THEN l.card_id END) AS numeric(16,4)) AS pregnant_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'oxmonth' THEN l.card_id END) AS numeric(16,4)) AS oxmonth_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'stmonth' THEN l.card_id END) AS numeric(16,4)) AS stmonth_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'otyear' THEN l.card_id END) AS numeric(16,4)) AS otyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'tsyear' THEN l.card_id END) AS numeric(16,4)) AS tsyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'sxyear' THEN l.card_id END) AS numeric(16,4)) AS sxyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'xabove' THEN l.card_id END) AS numeric(16,4)) AS xabove_num,
           CAST(COUNT(DISTINCT l.card_id) AS numeric(16,4)) AS active_talnum,
           CAST(COUNT(DISTINCT l.flow_no) AS numeric(16,4)) AS cust_num,
           CAST(SUM(l.amt) AS numeric(16,4)) AS cust_amount,
           CAST(CASE WHEN COUNT(DISTINCT l.flow_no) = 0 THEN 0 ELSE SUM(l.amt) / COUNT(DISTINCT l.flow_no) END AS numeric(16,4)) AS cust_price
    INTO ##RptVipActiveClassConsume
    FROM #lines l INNER JOIN #stage s ON s.card_id = l.card_id
    GROUP BY l.code;
    DROP TABLE #lines;
    DROP TABLE #stage;
END
GO

-- pr_vip_active_itembrand_report: as pr_vip_active_itemcls_report, per brand (level @brand_len); into
-- ##RptVipActiveBrandConsume.
CREATE PROCEDURE dbo.pr_vip_active_itembrand_report
    @from datetime, @to datetime, @brand_len varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@brand_len, '')) = 1 THEN CAST(@brand_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipActiveBrandConsume') IS NOT NULL DROP TABLE ##RptVipActiveBrandConsume;
    SELECT CASE WHEN @len > 0 THEN LEFT(ISNULL(b.item_brand, ''), @len) ELSE ISNULL(b.item_brand, '') END AS code, a.card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to;
    SELECT v.card_id,
           CASE WHEN m.baby_birthday IS NULL AND m.pre_birthdate IS NOT NULL THEN 'pregnant'
                WHEN m.baby_birthday IS NULL THEN 'other'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 6 THEN 'oxmonth'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 12 THEN 'stmonth'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 24 THEN 'otyear'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 36 THEN 'tsyear'
                WHEN DATEDIFF(month, m.baby_birthday, @to) < 72 THEN 'sxyear'
                ELSE 'xabove' END AS stage
    INTO #stage
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE v.card_id IN (SELECT card_id FROM #lines);
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY l.code) AS int) AS cond_id, l.code AS item_brandno,
           (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE item_brand = l.code) AS item_brandname,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'other' THEN l.card_id END) AS numeric(16,4)) AS other_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'pregnant' THEN l.card_id END) AS numeric(16,4)) AS pregnant_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'oxmonth' THEN l.card_id END) AS numeric(16,4)) AS oxmonth_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'stmonth' THEN l.card_id END) AS numeric(16,4)) AS stmonth_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'otyear' THEN l.card_id END) AS numeric(16,4)) AS otyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'tsyear' THEN l.card_id END) AS numeric(16,4)) AS tsyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'sxyear' THEN l.card_id END) AS numeric(16,4)) AS sxyear_num,
           CAST(COUNT(DISTINCT CASE s.stage WHEN 'xabove' THEN l.card_id END) AS numeric(16,4)) AS xabove_num,
           CAST(COUNT(DISTINCT l.card_id) AS numeric(16,4)) AS active_talnum,
           CAST(COUNT(DISTINCT l.flow_no) AS numeric(16,4)) AS cust_num,
           CAST(SUM(l.amt) AS numeric(16,4)) AS cust_amount,
           CAST(CASE WHEN COUNT(DISTINCT l.flow_no) = 0 THEN 0 ELSE SUM(l.amt) / COUNT(DISTINCT l.flow_no) END AS numeric(16,4)) AS cust_price
    INTO ##RptVipActiveBrandConsume
    FROM #lines l INNER JOIN #stage s ON s.card_id = l.card_id
    GROUP BY l.code;
    DROP TABLE #lines;
    DROP TABLE #stage;
END
GO

-- pr_vip_salecls_summary: per class (level @cls_len) sold between @from and @to, in code order (cond_id): the
-- members who bought it (vip_salenum), their receipts (vip_flownum) and amount (cust_amount), and the class's
-- whole amount, members or not (total_amount); into ##RptVipClassStatistics.
CREATE PROCEDURE dbo.pr_vip_salecls_summary
    @from datetime, @to datetime, @cls_len varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@cls_len, '')) = 1 THEN CAST(@cls_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipClassStatistics') IS NOT NULL DROP TABLE ##RptVipClassStatistics;
    SELECT CASE WHEN @len > 0 THEN LEFT(b.item_clsno, @len) ELSE b.item_clsno END AS code, ISNULL(a.card_id, '') AS card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE a.oper_date >= @from AND a.oper_date <= @to;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY code) AS int) AS cond_id, code AS item_clsno,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = code) AS item_clsname,
           CAST(COUNT(DISTINCT CASE WHEN card_id <> '' THEN card_id END) AS numeric(16,4)) AS vip_salenum,
           CAST(COUNT(DISTINCT CASE WHEN card_id <> '' THEN flow_no END) AS numeric(16,4)) AS vip_flownum,
           CAST(SUM(CASE WHEN card_id <> '' THEN amt ELSE 0 END) AS numeric(16,4)) AS cust_amount,
           CAST(SUM(amt) AS numeric(16,4)) AS total_amount
    INTO ##RptVipClassStatistics
    FROM #lines
    GROUP BY code
    HAVING COUNT(DISTINCT CASE WHEN card_id <> '' THEN card_id END) > 0;
    DROP TABLE #lines;
END
GO

-- pr_vip_salecls_cover: how many classes (level @cls_len) each member bought between @from and @to, and per
-- number of classes (cls_num, ascending: cond_id) the members (vip_num), their share of all buying members
-- (vip_percent) and the running share (percent_total); rows are kept until the running share before them
-- reaches @cumulat_percent (a fraction; NULL or 0 keeps all). Into ##RptVipClassCover.
CREATE PROCEDURE dbo.pr_vip_salecls_cover
    @from datetime, @to datetime, @cumulat_percent numeric(16,4), @cls_len varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int, @total numeric(16,4);
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@cls_len, '')) = 1 THEN CAST(@cls_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipClassCover') IS NOT NULL DROP TABLE ##RptVipClassCover;
    SELECT a.card_id, COUNT(DISTINCT CASE WHEN @len > 0 THEN LEFT(b.item_clsno, @len) ELSE b.item_clsno END) AS cls_num
    INTO #cover
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to AND ISNULL(a.sell_way, 'A') <> 'B'
    GROUP BY a.card_id;
    SELECT @total = COUNT(1) FROM #cover;
    SELECT cls_num, CAST(COUNT(1) AS numeric(16,4)) AS vip_num INTO #counts FROM #cover GROUP BY cls_num;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY c.cls_num) AS int) AS cond_id, c.cls_num, c.vip_num,
           CAST(CASE WHEN @total = 0 THEN 0 ELSE ROUND(c.vip_num / @total, 4) END AS numeric(16,4)) AS vip_percent,
           CAST(CASE WHEN @total = 0 THEN 0 ELSE ROUND((SELECT SUM(x.vip_num) FROM #counts x WHERE x.cls_num <= c.cls_num) / @total, 4) END AS numeric(16,4)) AS percent_total,
           CAST(CASE WHEN @total = 0 THEN 0 ELSE (SELECT ISNULL(SUM(x.vip_num), 0) FROM #counts x WHERE x.cls_num < c.cls_num) / @total END AS numeric(16,4)) AS percent_before
    INTO #rows
    FROM #counts c;
    SELECT cond_id, cls_num, vip_num, vip_percent, percent_total
    INTO ##RptVipClassCover
    FROM #rows
    WHERE ISNULL(@cumulat_percent, 0) <= 0 OR percent_before < @cumulat_percent;
    DROP TABLE #cover;
    DROP TABLE #counts;
    DROP TABLE #rows;
END
GO

-- pr_brand_cross_report: cross buying of brands between @from and @to. Per brand (level @brand_len) whose code
-- is LIKE @item_brandno, in code order (cond_id): the members who bought it (vip_salenum), their receipts
-- (vip_flownum), amount and amount per receipt, the brands those members bought in all (brand_salenum) and per
-- member (avg_salenum), and of those members the ones who also bought a brand LIKE @match_brand1 (2, 3) with
-- their share (brandnum1_tax ...). Into ##RptVipBrandCrossRate.
CREATE PROCEDURE dbo.pr_brand_cross_report
    @from datetime, @to datetime, @item_brandno varchar(40), @brand_len varchar(10),
    @match_brand1 varchar(40), @match_brand2 varchar(40), @match_brand3 varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@brand_len, '')) = 1 THEN CAST(@brand_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipBrandCrossRate') IS NOT NULL DROP TABLE ##RptVipBrandCrossRate;
    SELECT CASE WHEN @len > 0 THEN LEFT(ISNULL(b.item_brand, ''), @len) ELSE ISNULL(b.item_brand, '') END AS code,
           ISNULL(b.item_brand, '') AS brand, a.card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY g.code) AS int) AS cond_id, g.code AS item_brandno,
           (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE item_brand = g.code) AS item_brandname,
           CAST(g.vip_salenum AS numeric(16,4)) AS vip_salenum, CAST(g.vip_flownum AS numeric(16,4)) AS vip_flownum,
           CAST(CASE WHEN g.vip_flownum = 0 THEN 0 ELSE g.cust_amount / g.vip_flownum END AS numeric(16,4)) AS cust_price,
           CAST(g.cust_amount AS numeric(16,4)) AS cust_amount,
           CAST((SELECT COUNT(DISTINCT o.code) FROM #lines o WHERE o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS brand_salenum,
           CAST(CASE WHEN g.vip_salenum = 0 THEN 0 ELSE
                (SELECT COUNT(1) FROM (SELECT DISTINCT o.card_id, o.code FROM #lines o WHERE o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) x) * 1.0 / g.vip_salenum END AS numeric(16,4)) AS avg_salenum,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.brand LIKE @match_brand1 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_brandnum1,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.brand LIKE @match_brand2 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_brandnum2,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.brand LIKE @match_brand3 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_brandnum3
    INTO #rows
    FROM (SELECT code, COUNT(DISTINCT card_id) AS vip_salenum, COUNT(DISTINCT flow_no) AS vip_flownum, SUM(amt) AS cust_amount
          FROM #lines WHERE code LIKE ISNULL(@item_brandno, '%') GROUP BY code) g;
    SELECT cond_id, item_brandno, item_brandname, vip_salenum, vip_flownum, cust_price, cust_amount, brand_salenum, avg_salenum,
           match_brandnum1, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_brandnum1 / vip_salenum, 4) END AS numeric(16,4)) AS brandnum1_tax,
           match_brandnum2, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_brandnum2 / vip_salenum, 4) END AS numeric(16,4)) AS brandnum2_tax,
           match_brandnum3, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_brandnum3 / vip_salenum, 4) END AS numeric(16,4)) AS brandnum3_tax
    INTO ##RptVipBrandCrossRate
    FROM #rows;
    DROP TABLE #lines;
    DROP TABLE #rows;
END
GO

-- pr_brand_cls_cross_report: as pr_brand_cross_report for classes (level @cls_len, LIKE @item_clsno, matching
-- classes @match_cls1..3); into ##RptVipClassCrossRate.
CREATE PROCEDURE dbo.pr_brand_cls_cross_report
    @from datetime, @to datetime, @item_clsno varchar(40), @cls_len varchar(10),
    @match_cls1 varchar(40), @match_cls2 varchar(40), @match_cls3 varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@cls_len, '')) = 1 THEN CAST(@cls_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipClassCrossRate') IS NOT NULL DROP TABLE ##RptVipClassCrossRate;
    SELECT CASE WHEN @len > 0 THEN LEFT(b.item_clsno, @len) ELSE b.item_clsno END AS code,
           ISNULL(b.item_clsno, '') AS cls, a.card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY g.code) AS int) AS cond_id, g.code AS item_clsno,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = g.code) AS item_clsname,
           CAST(g.vip_salenum AS numeric(16,4)) AS vip_salenum, CAST(g.vip_flownum AS numeric(16,4)) AS vip_flownum,
           CAST(CASE WHEN g.vip_flownum = 0 THEN 0 ELSE g.cust_amount / g.vip_flownum END AS numeric(16,4)) AS cust_price,
           CAST(g.cust_amount AS numeric(16,4)) AS cust_amount,
           CAST((SELECT COUNT(DISTINCT o.code) FROM #lines o WHERE o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS cls_salenum,
           CAST(CASE WHEN g.vip_salenum = 0 THEN 0 ELSE
                (SELECT COUNT(1) FROM (SELECT DISTINCT o.card_id, o.code FROM #lines o WHERE o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) x) * 1.0 / g.vip_salenum END AS numeric(16,4)) AS avg_salenum,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.cls LIKE @match_cls1 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_clsnum1,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.cls LIKE @match_cls2 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_clsnum2,
           CAST((SELECT COUNT(DISTINCT o.card_id) FROM #lines o WHERE o.cls LIKE @match_cls3 AND o.code <> g.code AND o.card_id IN (SELECT card_id FROM #lines WHERE code = g.code)) AS numeric(16,4)) AS match_clsnum3
    INTO #rows
    FROM (SELECT code, COUNT(DISTINCT card_id) AS vip_salenum, COUNT(DISTINCT flow_no) AS vip_flownum, SUM(amt) AS cust_amount
          FROM #lines WHERE code LIKE ISNULL(@item_clsno, '%') GROUP BY code) g;
    SELECT cond_id, item_clsno, item_clsname, vip_salenum, vip_flownum, cust_price, cust_amount, cls_salenum, avg_salenum,
           match_clsnum1, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_clsnum1 / vip_salenum, 4) END AS numeric(16,4)) AS clsnum1_tax,
           match_clsnum2, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_clsnum2 / vip_salenum, 4) END AS numeric(16,4)) AS clsnum2_tax,
           match_clsnum3, CAST(CASE WHEN vip_salenum = 0 THEN 0 ELSE ROUND(match_clsnum3 / vip_salenum, 4) END AS numeric(16,4)) AS clsnum3_tax
    INTO ##RptVipClassCrossRate
    FROM #rows;
    DROP TABLE #lines;
    DROP TABLE #rows;
END
GO

-- pr_brandcls_gmst_cross_report: what else the members buy. Per branch (LIKE @branch_no) and class (level
-- @cls_len, LIKE @item_clsno) bought by members between @from and @to, in branch and class order (cond_id): the
-- members who bought it there (top_main_num) and the five other classes most of them also bought (top1 first;
-- ties by code): the members (top_N), their share of top_main_num (topN_percent), code and name. Into
-- ##RptVipClassCrossBuyAnalysis.
CREATE PROCEDURE dbo.pr_brandcls_gmst_cross_report
    @from datetime, @to datetime, @branch_no varchar(40), @item_clsno varchar(40), @cls_len varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @len int;
    SET @len = CASE WHEN ISNUMERIC(ISNULL(@cls_len, '')) = 1 THEN CAST(@cls_len AS int) ELSE 0 END;
    IF OBJECT_ID('tempdb..##RptVipClassCrossBuyAnalysis') IS NOT NULL DROP TABLE ##RptVipClassCrossBuyAnalysis;
    SELECT DISTINCT LEFT(a.branch_no, 4) AS branch_no, CASE WHEN @len > 0 THEN LEFT(b.item_clsno, @len) ELSE b.item_clsno END AS code, a.card_id
    INTO #bought
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE ISNULL(a.card_id, '') <> '' AND a.oper_date >= @from AND a.oper_date <= @to AND ISNULL(a.sell_way, 'A') <> 'B'
      AND a.branch_no LIKE ISNULL(@branch_no, '%');
    SELECT m.branch_no, m.code, o.code AS other_code, COUNT(DISTINCT o.card_id) AS num,
           ROW_NUMBER() OVER (PARTITION BY m.branch_no, m.code ORDER BY COUNT(DISTINCT o.card_id) DESC, o.code) AS rank_no
    INTO #others
    FROM #bought m INNER JOIN #bought o ON o.branch_no = m.branch_no AND o.card_id = m.card_id AND o.code <> m.code
    GROUP BY m.branch_no, m.code, o.code;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY g.branch_no, g.code) AS int) AS cond_id, g.branch_no,
           (SELECT TOP 1 branch_name FROM t_bd_branch_info WHERE branch_no = g.branch_no) AS branch_name,
           g.code AS item_clsno, (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = g.code) AS item_clsname,
           CAST(g.num AS numeric(16,4)) AS top_main_num,
           CAST(ISNULL(t1.num, 0) AS numeric(16,4)) AS top_1, CAST(ISNULL(t2.num, 0) AS numeric(16,4)) AS top_2,
           CAST(ISNULL(t3.num, 0) AS numeric(16,4)) AS top_3, CAST(ISNULL(t4.num, 0) AS numeric(16,4)) AS top_4,
           CAST(ISNULL(t5.num, 0) AS numeric(16,4)) AS top_5,
           CAST(ROUND(ISNULL(t1.num, 0) * 1.0 / g.num, 4) AS numeric(16,4)) AS top1_percent,
           CAST(ROUND(ISNULL(t2.num, 0) * 1.0 / g.num, 4) AS numeric(16,4)) AS top2_percent,
           CAST(ROUND(ISNULL(t3.num, 0) * 1.0 / g.num, 4) AS numeric(16,4)) AS top3_percent,
           CAST(ROUND(ISNULL(t4.num, 0) * 1.0 / g.num, 4) AS numeric(16,4)) AS top4_percent,
           CAST(ROUND(ISNULL(t5.num, 0) * 1.0 / g.num, 4) AS numeric(16,4)) AS top5_percent,
           t1.other_code AS top1_item_clsno, t2.other_code AS top2_item_clsno, t3.other_code AS top3_item_clsno,
           t4.other_code AS top4_item_clsno, t5.other_code AS top5_item_clsno,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = t1.other_code) AS top1_item_clsname,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = t2.other_code) AS top2_item_clsname,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = t3.other_code) AS top3_item_clsname,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = t4.other_code) AS top4_item_clsname,
           (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = t5.other_code) AS top5_item_clsname
    INTO ##RptVipClassCrossBuyAnalysis
    FROM (SELECT branch_no, code, COUNT(DISTINCT card_id) AS num FROM #bought WHERE code LIKE ISNULL(@item_clsno, '%') GROUP BY branch_no, code) g
         LEFT JOIN #others t1 ON t1.branch_no = g.branch_no AND t1.code = g.code AND t1.rank_no = 1
         LEFT JOIN #others t2 ON t2.branch_no = g.branch_no AND t2.code = g.code AND t2.rank_no = 2
         LEFT JOIN #others t3 ON t3.branch_no = g.branch_no AND t3.code = g.code AND t3.rank_no = 3
         LEFT JOIN #others t4 ON t4.branch_no = g.branch_no AND t4.code = g.code AND t4.rank_no = 4
         LEFT JOIN #others t5 ON t5.branch_no = g.branch_no AND t5.code = g.code AND t5.rank_no = 5;
    DROP TABLE #bought;
    DROP TABLE #others;
END
GO

-- The baby stage (t_vip_baby_section_set.section_id) of a member on @date, as the member reports compute it:
-- before the birth (birth_flag '0', or a due date and no birthday) the day of the pregnancy (280 days before the
-- due date is day 0), after it the baby's age in days; the stage is the first one (by section_id) whose range
-- holds that day (section_start and section_end in days, in weeks when time_type is 'W') and whose preg_type is
-- not the birth flag (pregnancy stages have preg_type '1'). 'OTHE' when the member has no such dates or no stage
-- holds the day.
CREATE FUNCTION dbo.fn_vip_baby_section(@birth_flag varchar(10), @baby_birthday datetime, @pre_birthdate datetime, @date datetime)
RETURNS varchar(40)
AS
BEGIN
    DECLARE @flag varchar(10), @days int, @section varchar(40);
    SET @flag = CASE WHEN ISNULL(@birth_flag, '') IN ('0', '1') THEN @birth_flag
                     WHEN @baby_birthday IS NOT NULL THEN '1' WHEN @pre_birthdate IS NOT NULL THEN '0' ELSE NULL END;
    SET @days = CASE @flag WHEN '0' THEN DATEDIFF(day, @pre_birthdate, DATEADD(day, 280, @date))
                           WHEN '1' THEN DATEDIFF(day, @baby_birthday, @date) ELSE NULL END;
    IF @days IS NULL RETURN 'OTHE';
    SELECT TOP 1 @section = section_id FROM t_vip_baby_section_set
    WHERE @days >= (CASE time_type WHEN 'W' THEN 7 * section_start ELSE section_start END)
      AND @days <= (CASE time_type WHEN 'W' THEN 7 * section_end ELSE section_end END)
      AND ISNULL(preg_type, '0') <> @flag
    ORDER BY section_id;
    RETURN ISNULL(@section, 'OTHE');
END
GO

-- The new-card reports: the members whose card was made (t_rm_vip_info.oper_date) between @from and @to, of a
-- branch LIKE @branch_no, a salesman LIKE @sale_id (members without one match '%'), a card type LIKE @card_type
-- and a baby sex @baby_sex ('' for all), counted per baby stage on @to (qty_<section_id>, qty_OTHE) and in all
-- (qty_all). pr_vip_newmake_num_report: per branch (##RptVipBranchSummary); pr_vip_newmake_num_date: per branch
-- and day (##RptVipBranchSummaryForDate, oper_date_gi); pr_vip_newmake_num_reportall: one row of totals
-- (##RptVipNewCardSummary); pr_vip_newmake_numall_date: per day (##RptVipNewCardSummaryForDate);
-- pr_vip_newmake_num_sex: per branch, salesman and baby sex (##RptVipSalemanSummary). cond_id numbers the rows.
CREATE PROCEDURE dbo.pr_vip_newmake_num_group
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40),
    @keys nvarchar(400), @table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @cols nvarchar(max), @sql nvarchar(max);
    IF OBJECT_ID('tempdb..' + @table) IS NOT NULL EXEC (N'DROP TABLE ' + @table);
    IF OBJECT_ID('tempdb..##vip_newmake') IS NOT NULL DROP TABLE ##vip_newmake;
    SELECT v.card_id, '' AS grp, ISNULL(v.branch_no, '') AS branch_no, ISNULL(v.sale_id, '') AS sale_id, ISNULL(m.baby_sex, '') AS baby_sex,
           CONVERT(datetime, CONVERT(varchar(10), v.oper_date, 120)) AS oper_date_gi,
           dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @to) AS section_id
    INTO ##vip_newmake
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE v.oper_date >= @from AND v.oper_date <= @to
      AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%')
      AND ISNULL(v.card_type, '') LIKE ISNULL(@card_type, '%') AND (ISNULL(@baby_sex, '') = '' OR m.baby_sex = @baby_sex);
    SET @cols = N'';
    SELECT @cols = @cols + N', CAST(SUM(CASE WHEN section_id = ''' + section_id + N''' THEN 1 ELSE 0 END) AS numeric(16,4)) AS qty_' + section_id
    FROM t_vip_baby_section_set ORDER BY section_id;
    SET @sql = N'SELECT CAST(ROW_NUMBER() OVER (ORDER BY ' + @keys + N') AS int) AS cond_id, ' + @keys
             + CASE WHEN CHARINDEX('branch_no', @keys) > 0 THEN N', (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = n.branch_no) AS branch_name' ELSE N'' END
             + @cols
             + N', CAST(SUM(CASE WHEN section_id = ''OTHE'' THEN 1 ELSE 0 END) AS numeric(16,4)) AS qty_OTHE, CAST(COUNT(1) AS numeric(16,4)) AS qty_all INTO ' + @table
             + N' FROM ##vip_newmake n GROUP BY ' + @keys;
    EXEC (@sql);
    DROP TABLE ##vip_newmake;
END
GO

CREATE PROCEDURE dbo.pr_vip_newmake_num_report
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_newmake_num_group @from, @to, @branch_no, @sale_id, @baby_sex, @card_type, N'branch_no', '##RptVipBranchSummary';
END
GO

CREATE PROCEDURE dbo.pr_vip_newmake_num_date
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_newmake_num_group @from, @to, @branch_no, @sale_id, @baby_sex, @card_type, N'branch_no, oper_date_gi', '##RptVipBranchSummaryForDate';
END
GO

CREATE PROCEDURE dbo.pr_vip_newmake_num_reportall
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_newmake_num_group @from, @to, @branch_no, @sale_id, @baby_sex, @card_type, N'grp', '##RptVipNewCardSummary';
END
GO

CREATE PROCEDURE dbo.pr_vip_newmake_numall_date
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_newmake_num_group @from, @to, @branch_no, @sale_id, @baby_sex, @card_type, N'oper_date_gi', '##RptVipNewCardSummaryForDate';
END
GO

CREATE PROCEDURE dbo.pr_vip_newmake_num_sex
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_sex varchar(10), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_newmake_num_group @from, @to, @branch_no, @sale_id, @baby_sex, @card_type, N'branch_no, sale_id, baby_sex', '##RptVipSalemanSummary';
END
GO

-- The period comparisons (comseq): the sales of one period beside those of the period compared with, per group.
-- pr_vip_comseq_fill writes, per group that sold in either period (in code order: cond_id), for the current
-- (@from..@to) and the compared period (@from_last..@to_last, the *_last columns) and the change ((now - last) /
-- last, 0 without a last figure, the *_rate columns): amount (cust_amount), quantity (cust_qty), receipts
-- (cust_num), amount per receipt (cust_price), members (vip_num), and split by member or not: receipts (vip_ct_num,
-- nvip_ct_num), amount (vip_amount, notvip_amount), quantity (vip_cust_qty, notvip_cust_qty), amount per receipt
-- (vip_cust_price, notvip_cust_price). @group: 'cls' top-level class (first two characters), 'branch' store,
-- 'age' the member's baby stage at each period's end. Lines of classes LIKE @cls_no; @vip_flag '1' member lines
-- only, '0' the others only, else all. The group's code and name are in item_clsno/item_clsname and
-- branch_no/branch_name both; period carries @period. The rows go to @table; when @temp_table is given, the
-- members of each group in the current period (cond_type the group code, card_id) go to that table.
CREATE PROCEDURE dbo.pr_vip_comseq_fill
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @group varchar(10), @cls_no varchar(40),
    @vip_flag varchar(10), @period varchar(10), @table varchar(100), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##vip_comseq_lines') IS NOT NULL DROP TABLE ##vip_comseq_lines;
    IF OBJECT_ID('tempdb..##vip_comseq') IS NOT NULL DROP TABLE ##vip_comseq;
    IF OBJECT_ID('tempdb..' + @table) IS NOT NULL EXEC (N'DROP TABLE ' + @table);
    SELECT CASE WHEN a.oper_date >= @from AND a.oper_date <= @to THEN 'C' ELSE 'L' END AS per,
           CASE @group WHEN 'branch' THEN LEFT(a.branch_no, 4)
                       WHEN 'age' THEN dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate,
                                            CASE WHEN a.oper_date >= @from AND a.oper_date <= @to THEN @to ELSE @to_last END)
                       ELSE LEFT(b.item_clsno, 2) END AS code,
           ISNULL(a.card_id, '') AS card_id, a.flow_no,
           CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END AS qty,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO ##vip_comseq_lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
         LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = a.card_id
    WHERE ((a.oper_date >= @from AND a.oper_date <= @to) OR (a.oper_date >= @from_last AND a.oper_date <= @to_last))
      AND ISNULL(b.item_clsno, '') LIKE ISNULL(@cls_no, '%')
      AND (ISNULL(@vip_flag, '') NOT IN ('0', '1') OR (@vip_flag = '1' AND ISNULL(a.card_id, '') <> '') OR (@vip_flag = '0' AND ISNULL(a.card_id, '') = ''))
      AND (@group <> 'age' OR ISNULL(a.card_id, '') <> '');
    SELECT code, per,
           SUM(amt) AS amount, SUM(qty) AS qty, COUNT(DISTINCT flow_no) AS num,
           COUNT(DISTINCT CASE WHEN card_id <> '' THEN card_id END) AS vips,
           COUNT(DISTINCT CASE WHEN card_id <> '' THEN flow_no END) AS vip_num, COUNT(DISTINCT CASE WHEN card_id = '' THEN flow_no END) AS nvip_num,
           SUM(CASE WHEN card_id <> '' THEN amt ELSE 0 END) AS vip_amt, SUM(CASE WHEN card_id = '' THEN amt ELSE 0 END) AS nvip_amt,
           SUM(CASE WHEN card_id <> '' THEN qty ELSE 0 END) AS vip_qty, SUM(CASE WHEN card_id = '' THEN qty ELSE 0 END) AS nvip_qty
    INTO #agg
    FROM ##vip_comseq_lines GROUP BY code, per;
    SELECT g.code, ISNULL(c.amount, 0) AS a1, ISNULL(l.amount, 0) AS a0, ISNULL(c.qty, 0) AS q1, ISNULL(l.qty, 0) AS q0,
           ISNULL(c.num, 0) AS n1, ISNULL(l.num, 0) AS n0, ISNULL(c.vips, 0) AS v1, ISNULL(l.vips, 0) AS v0,
           ISNULL(c.vip_num, 0) AS vn1, ISNULL(l.vip_num, 0) AS vn0, ISNULL(c.nvip_num, 0) AS nn1, ISNULL(l.nvip_num, 0) AS nn0,
           ISNULL(c.vip_amt, 0) AS va1, ISNULL(l.vip_amt, 0) AS va0, ISNULL(c.nvip_amt, 0) AS na1, ISNULL(l.nvip_amt, 0) AS na0,
           ISNULL(c.vip_qty, 0) AS vq1, ISNULL(l.vip_qty, 0) AS vq0, ISNULL(c.nvip_qty, 0) AS nq1, ISNULL(l.nvip_qty, 0) AS nq0
    INTO #both
    FROM (SELECT DISTINCT code FROM #agg) g
         LEFT JOIN #agg c ON c.code = g.code AND c.per = 'C'
         LEFT JOIN #agg l ON l.code = g.code AND l.per = 'L';
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY code) AS int) AS cond_id, @period AS period,
           code AS item_clsno, name AS item_clsname, code AS branch_no, name AS branch_name,
           CAST(a1 AS numeric(16,4)) AS cust_amount, CAST(a0 AS numeric(16,4)) AS cust_amount_last,
           CAST(CASE WHEN a0 = 0 THEN 0 ELSE ROUND((a1 - a0) / a0, 4) END AS numeric(16,4)) AS cust_amount_rate,
           CAST(q1 AS numeric(16,4)) AS cust_qty, CAST(q0 AS numeric(16,4)) AS cust_qty_last,
           CAST(CASE WHEN q0 = 0 THEN 0 ELSE ROUND((q1 - q0) / q0, 4) END AS numeric(16,4)) AS cust_qty_rate,
           CAST(n1 AS numeric(16,4)) AS cust_num, CAST(n0 AS numeric(16,4)) AS cust_num_last,
           CAST(CASE WHEN n0 = 0 THEN 0 ELSE ROUND((n1 - n0) * 1.0 / n0, 4) END AS numeric(16,4)) AS cust_num_rate,
           CAST(CASE WHEN n1 = 0 THEN 0 ELSE a1 / n1 END AS numeric(16,4)) AS cust_price,
           CAST(CASE WHEN n0 = 0 THEN 0 ELSE a0 / n0 END AS numeric(16,4)) AS cust_price_last,
           CAST(CASE WHEN n0 = 0 OR a0 = 0 THEN 0 ELSE ROUND(((CASE WHEN n1 = 0 THEN 0 ELSE a1 / n1 END) - a0 / n0) / (a0 / n0), 4) END AS numeric(16,4)) AS cust_price_rate,
           CAST(v1 AS numeric(16,4)) AS vip_num, CAST(v0 AS numeric(16,4)) AS vip_num_last,
           CAST(CASE WHEN v0 = 0 THEN 0 ELSE ROUND((v1 - v0) * 1.0 / v0, 4) END AS numeric(16,4)) AS vip_num_rate,
           CAST(vn1 AS numeric(16,4)) AS vip_ct_num, CAST(vn0 AS numeric(16,4)) AS vip_ct_num_last,
           CAST(CASE WHEN vn0 = 0 THEN 0 ELSE ROUND((vn1 - vn0) * 1.0 / vn0, 4) END AS numeric(16,4)) AS vip_ct_num_rate,
           CAST(nn1 AS numeric(16,4)) AS nvip_ct_num, CAST(nn0 AS numeric(16,4)) AS nvip_ct_num_last,
           CAST(CASE WHEN nn0 = 0 THEN 0 ELSE ROUND((nn1 - nn0) * 1.0 / nn0, 4) END AS numeric(16,4)) AS nvip_ct_num_rate,
           CAST(va1 AS numeric(16,4)) AS vip_amount, CAST(va0 AS numeric(16,4)) AS vip_amount_last,
           CAST(CASE WHEN va0 = 0 THEN 0 ELSE ROUND((va1 - va0) / va0, 4) END AS numeric(16,4)) AS vip_amount_rate,
           CAST(na1 AS numeric(16,4)) AS notvip_amount, CAST(na0 AS numeric(16,4)) AS notvip_amount_last,
           CAST(CASE WHEN na0 = 0 THEN 0 ELSE ROUND((na1 - na0) / na0, 4) END AS numeric(16,4)) AS notvip_amount_rate,
           CAST(vq1 AS numeric(16,4)) AS vip_cust_qty, CAST(vq0 AS numeric(16,4)) AS vip_cust_qty_last,
           CAST(CASE WHEN vq0 = 0 THEN 0 ELSE ROUND((vq1 - vq0) / vq0, 4) END AS numeric(16,4)) AS vip_cust_qty_rate,
           CAST(nq1 AS numeric(16,4)) AS notvip_cust_qty, CAST(nq0 AS numeric(16,4)) AS notvip_cust_qty_last,
           CAST(CASE WHEN nq0 = 0 THEN 0 ELSE ROUND((nq1 - nq0) / nq0, 4) END AS numeric(16,4)) AS notvip_cust_qty_rate,
           CAST(CASE WHEN vn1 = 0 THEN 0 ELSE va1 / vn1 END AS numeric(16,4)) AS vip_cust_price,
           CAST(CASE WHEN vn0 = 0 THEN 0 ELSE va0 / vn0 END AS numeric(16,4)) AS vip_cust_price_last,
           CAST(CASE WHEN vn0 = 0 OR va0 = 0 THEN 0 ELSE ROUND(((CASE WHEN vn1 = 0 THEN 0 ELSE va1 / vn1 END) - va0 / vn0) / (va0 / vn0), 4) END AS numeric(16,4)) AS vip_cust_price_rate,
           CAST(CASE WHEN nn1 = 0 THEN 0 ELSE na1 / nn1 END AS numeric(16,4)) AS notvip_cust_price,
           CAST(CASE WHEN nn0 = 0 THEN 0 ELSE na0 / nn0 END AS numeric(16,4)) AS notvip_cust_price_last,
           CAST(CASE WHEN nn0 = 0 OR na0 = 0 THEN 0 ELSE ROUND(((CASE WHEN nn1 = 0 THEN 0 ELSE na1 / nn1 END) - na0 / nn0) / (na0 / nn0), 4) END AS numeric(16,4)) AS notvip_cust_price_rate
    INTO ##vip_comseq
    FROM (SELECT x.*, CASE @group WHEN 'branch' THEN (SELECT TOP 1 branch_name FROM t_bd_branch_info WHERE branch_no = x.code)
                                  WHEN 'age' THEN ISNULL((SELECT TOP 1 section_name FROM t_vip_baby_section_set WHERE section_id = x.code), N'其他')
                                  ELSE (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = x.code) END AS name
          FROM #both x) t;
    EXEC (N'SELECT * INTO ' + @table + N' FROM ##vip_comseq');
    IF ISNULL(@temp_table, '') <> ''
    BEGIN
        IF OBJECT_ID('tempdb..' + @temp_table) IS NOT NULL EXEC (N'DROP TABLE ' + @temp_table);
        EXEC (N'SELECT DISTINCT code AS cond_type, card_id INTO ' + @temp_table + N' FROM ##vip_comseq_lines WHERE per = ''C'' AND card_id <> ''''');
    END
    DROP TABLE ##vip_comseq_lines;
    DROP TABLE ##vip_comseq;
    DROP TABLE #agg;
    DROP TABLE #both;
END
GO

-- pr_vip_bigcls_comseq_analyze / pr_vip_bigcls_comseq_branch: the members' sales per top-level class / per store
-- in the period of @period ending at @to ('0' the day, '1' the last seven days, '2' the month, else the year, each
-- up to @to) against the period before it (@type_id '1': the day, seven days, month or year before) or the same
-- period a year before (@type_id '0'); into ##RptVipBigClsComseqAnalysis / ##RptVipBranchComseqAnalysis.
CREATE PROCEDURE dbo.pr_vip_bigcls_comseq_window
    @to datetime, @period varchar(10), @type_id varchar(10), @group varchar(10), @table varchar(100), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @day datetime, @from datetime, @from_last datetime, @to_last datetime;
    SET @day = CONVERT(datetime, CONVERT(varchar(10), @to, 120));
    SET @from = CASE @period WHEN '0' THEN @day WHEN '1' THEN DATEADD(day, -6, @day)
                             WHEN '2' THEN DATEADD(day, 1 - DAY(@day), @day) ELSE DATEADD(day, 1 - DATEPART(dayofyear, @day), @day) END;
    IF @type_id = '1'
    BEGIN
        SET @from_last = CASE @period WHEN '0' THEN DATEADD(day, -1, @from) WHEN '1' THEN DATEADD(day, -7, @from)
                                      WHEN '2' THEN DATEADD(month, -1, @from) ELSE DATEADD(year, -1, @from) END;
        SET @to_last = CASE @period WHEN '0' THEN DATEADD(day, -1, @to) WHEN '1' THEN DATEADD(day, -7, @to)
                                    WHEN '2' THEN DATEADD(month, -1, @to) ELSE DATEADD(year, -1, @to) END;
    END
    ELSE
    BEGIN
        SET @from_last = DATEADD(year, -1, @from);
        SET @to_last = DATEADD(year, -1, @to);
    END
    EXEC dbo.pr_vip_comseq_fill @from, @to, @from_last, @to_last, @group, '%', '1', @period, @table, @temp_table;
END
GO

CREATE PROCEDURE dbo.pr_vip_bigcls_comseq_analyze
    @to datetime, @period varchar(10), @type_id varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_bigcls_comseq_window @to, @period, @type_id, 'cls', '##RptVipBigClsComseqAnalysis', @temp_table;
END
GO

CREATE PROCEDURE dbo.pr_vip_bigcls_comseq_branch
    @to datetime, @period varchar(10), @type_id varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_bigcls_comseq_window @to, @period, @type_id, 'branch', '##RptVipBranchComseqAnalysis', @temp_table;
END
GO

-- pr_vip_common_operate_age / _bigcls / _branch: the two periods given, per baby stage / top-level class / store;
-- into ##RptVipGenerateComseqAnalysis.
CREATE PROCEDURE dbo.pr_vip_common_operate_age
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @cls_no varchar(40), @vip_flag varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_comseq_fill @from, @to, @from_last, @to_last, 'age', @cls_no, @vip_flag, '', '##RptVipGenerateComseqAnalysis', @temp_table;
END
GO

CREATE PROCEDURE dbo.pr_vip_common_operate_bigcls
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @cls_no varchar(40), @vip_flag varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_comseq_fill @from, @to, @from_last, @to_last, 'cls', @cls_no, @vip_flag, '', '##RptVipGenerateComseqAnalysis', @temp_table;
END
GO

CREATE PROCEDURE dbo.pr_vip_common_operate_branch
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @cls_no varchar(40), @vip_flag varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_comseq_fill @from, @to, @from_last, @to_last, 'branch', @cls_no, @vip_flag, '', '##RptVipGenerateComseqAnalysis', @temp_table;
END
GO

-- The baby-stage comparisons per store (Vip/RptVipAgeClsComseqAnalysisAppService.cs): per store (LIKE @branch_no)
-- whose members bought classes LIKE @cls_no in the current (@from..@to) or the compared period (@from_last..
-- @to_last), in store order (cond_id), one figure per baby stage of the member at each period's end:
-- qty_<section_id> now and last_<section_id> then, qty_OTHE/last_OTHE for members in no stage. The figure is,
-- by procedure: _analyze the members who bought, _note their receipts, _saleamount the amount, _saleqty the
-- quantity, _profit the profit (amount less quantity at cost). Into ##RptVipAgeClsComseqAnalysis; the members of
-- the current period per stage (cond_type the stage, branch_no, card_id) into ##RptVipAgeClsComseqAnalysis_vip.
CREATE PROCEDURE dbo.pr_vip_agecls_comseq_fill
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40), @measure varchar(20)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @cols nvarchar(max), @sql nvarchar(max), @expr nvarchar(200);
    IF OBJECT_ID('tempdb..##RptVipAgeClsComseqAnalysis') IS NOT NULL DROP TABLE ##RptVipAgeClsComseqAnalysis;
    IF OBJECT_ID('tempdb..##RptVipAgeClsComseqAnalysis_vip') IS NOT NULL DROP TABLE ##RptVipAgeClsComseqAnalysis_vip;
    IF OBJECT_ID('tempdb..##vip_agecls_lines') IS NOT NULL DROP TABLE ##vip_agecls_lines;
    SELECT CASE WHEN a.oper_date >= @from AND a.oper_date <= @to THEN 'C' ELSE 'L' END AS per, LEFT(a.branch_no, 4) AS branch_no,
           dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate,
                                   CASE WHEN a.oper_date >= @from AND a.oper_date <= @to THEN @to ELSE @to_last END) AS section_id,
           a.card_id, a.flow_no,
           CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END AS qty,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -(a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0))
                ELSE a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0) END AS profit
    INTO ##vip_agecls_lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
         LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = a.card_id
    WHERE ISNULL(a.card_id, '') <> '' AND a.branch_no LIKE ISNULL(@branch_no, '%') AND ISNULL(b.item_clsno, '') LIKE ISNULL(@cls_no, '%')
      AND ((a.oper_date >= @from AND a.oper_date <= @to) OR (a.oper_date >= @from_last AND a.oper_date <= @to_last));
    SET @expr = CASE @measure WHEN 'note' THEN N'COUNT(DISTINCT CASE WHEN {c} THEN flow_no END)'
                              WHEN 'amount' THEN N'SUM(CASE WHEN {c} THEN amt ELSE 0 END)'
                              WHEN 'qty' THEN N'SUM(CASE WHEN {c} THEN qty ELSE 0 END)'
                              WHEN 'profit' THEN N'SUM(CASE WHEN {c} THEN profit ELSE 0 END)'
                              ELSE N'COUNT(DISTINCT CASE WHEN {c} THEN card_id END)' END;
    SET @cols = N'';
    SELECT @cols = @cols
        + N', CAST(' + REPLACE(@expr, N'{c}', N'per = ''C'' AND section_id = ''' + section_id + N'''') + N' AS numeric(16,4)) AS qty_' + section_id
        + N', CAST(' + REPLACE(@expr, N'{c}', N'per = ''L'' AND section_id = ''' + section_id + N'''') + N' AS numeric(16,4)) AS last_' + section_id
    FROM t_vip_baby_section_set ORDER BY section_id;
    SET @sql = N'SELECT CAST(ROW_NUMBER() OVER (ORDER BY branch_no) AS int) AS cond_id, branch_no, '
             + N'(SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = l.branch_no) AS branch_name' + @cols
             + N', CAST(' + REPLACE(@expr, N'{c}', N'per = ''C'' AND section_id = ''OTHE''') + N' AS numeric(16,4)) AS qty_OTHE'
             + N', CAST(' + REPLACE(@expr, N'{c}', N'per = ''L'' AND section_id = ''OTHE''') + N' AS numeric(16,4)) AS last_OTHE'
             + N' INTO ##RptVipAgeClsComseqAnalysis FROM ##vip_agecls_lines l GROUP BY branch_no';
    EXEC (@sql);
    SELECT DISTINCT section_id AS cond_type, branch_no, card_id INTO ##RptVipAgeClsComseqAnalysis_vip FROM ##vip_agecls_lines WHERE per = 'C';
    DROP TABLE ##vip_agecls_lines;
END
GO

CREATE PROCEDURE dbo.pr_vip_agecls_comseq_analyze
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_agecls_comseq_fill @from, @to, @from_last, @to_last, @branch_no, @cls_no, 'members';
END
GO

CREATE PROCEDURE dbo.pr_vip_agecls_comseq_note
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_agecls_comseq_fill @from, @to, @from_last, @to_last, @branch_no, @cls_no, 'note';
END
GO

CREATE PROCEDURE dbo.pr_vip_agecls_comseq_saleamount
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_agecls_comseq_fill @from, @to, @from_last, @to_last, @branch_no, @cls_no, 'amount';
END
GO

CREATE PROCEDURE dbo.pr_vip_agecls_comseq_saleqty
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_agecls_comseq_fill @from, @to, @from_last, @to_last, @branch_no, @cls_no, 'qty';
END
GO

CREATE PROCEDURE dbo.pr_vip_agecls_comseq_profit
    @from datetime, @to datetime, @from_last datetime, @to_last datetime, @branch_no varchar(40), @cls_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.pr_vip_agecls_comseq_fill @from, @to, @from_last, @to_last, @branch_no, @cls_no, 'profit';
END
GO

-- The member lists behind a figure of a report (the *Detail / *Info reports): pr_vip_vipinfo_fill writes, for
-- the members in ##vip_ids (card_id), their card and person, their first three purchases (saledate_one ..
-- saledate_three) and their latest (saledate_last) in the sales flow, their store, card date and salesman, into
-- @table.
CREATE PROCEDURE dbo.pr_vip_vipinfo_fill
    @table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..' + @table) IS NOT NULL EXEC (N'DROP TABLE ' + @table);
    IF OBJECT_ID('tempdb..##vip_info_rows') IS NOT NULL DROP TABLE ##vip_info_rows;
    SELECT card_id, oper_date, ROW_NUMBER() OVER (PARTITION BY card_id ORDER BY oper_date) AS seq
    INTO #buys
    FROM (SELECT card_id, flow_no, MIN(oper_date) AS oper_date FROM t_rm_saleflow
          WHERE card_id IN (SELECT card_id FROM ##vip_ids) GROUP BY card_id, flow_no) f;
    SELECT v.card_id, v.vip_name, v.vip_sex, v.birthday, v.mobile, v.live_place,
           (SELECT MIN(oper_date) FROM #buys b WHERE b.card_id = v.card_id AND b.seq = 1) AS saledate_one,
           (SELECT MIN(oper_date) FROM #buys b WHERE b.card_id = v.card_id AND b.seq = 2) AS saledate_two,
           (SELECT MIN(oper_date) FROM #buys b WHERE b.card_id = v.card_id AND b.seq = 3) AS saledate_three,
           (SELECT MAX(oper_date) FROM #buys b WHERE b.card_id = v.card_id) AS saledate_last,
           v.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = v.branch_no) AS branch_name,
           v.oper_date, v.sale_id, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = v.sale_id) AS sale_name
    INTO ##vip_info_rows
    FROM t_rm_vip_info v
    WHERE v.card_id IN (SELECT card_id FROM ##vip_ids);
    EXEC (N'SELECT * INTO ' + @table + N' FROM ##vip_info_rows');
    DROP TABLE ##vip_info_rows;
    DROP TABLE #buys;
END
GO

-- pr_vip_active_itemcls_vipinfo: the members of the stage @cond_type in the member list @temp_table (a table of
-- cond_type and card_id a report left, e.g. ##RptVipAgeClsComseqAnalysis_vip); into
-- ##RptVipAgeClsComseqAnalysisDetail.
CREATE PROCEDURE dbo.pr_vip_active_itemcls_vipinfo
    @cond_type varchar(40), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##vip_ids') IS NOT NULL DROP TABLE ##vip_ids;
    CREATE TABLE ##vip_ids (card_id varchar(40));
    IF ISNULL(@temp_table, '') <> '' AND OBJECT_ID('tempdb..' + @temp_table) IS NOT NULL
        EXEC (N'INSERT INTO ##vip_ids (card_id) SELECT DISTINCT card_id FROM ' + @temp_table + N' WHERE cond_type = ''' + @cond_type + N'''');
    EXEC dbo.pr_vip_vipinfo_fill '##RptVipAgeClsComseqAnalysisDetail';
    DROP TABLE ##vip_ids;
END
GO

-- The purchase conversion of new members (Vip/RptVipPurchaseConversionFor{Branch,Saleman,Vip}AppService.cs): the
-- members whose card was made between @from and @to, of a store LIKE @branch_no and a salesman LIKE @sale_id
-- (members without one match '%'), and their purchases (receipts in the sales flow from the card's day to @to,
-- in time order). pr_vip_buy_conversion_branch: per store, the new members (n_vip_num), those who bought at
-- least once, twice, three and four times (saledate_one_num .. saledate_for_num) and more than four times
-- (saledate_mfor_num), and those bound to the micro-store (openid_sum); into ##RptVipPurchaseConversionForBranch.
-- pr_vip_buy_conversion_saleman: the same per store and salesman (##RptVipPurchaseConversionForSaleman).
-- pr_vip_buy_conversion_detail: the new members of a card type LIKE @card_type who bought at least @buy_count
-- times (0 or NULL: all), with their first four purchases (day, receipt, amount), latest purchase day and the
-- amount of all of them (consum_amt); into ##RptVipPurchaseConversionForVip.
CREATE PROCEDURE dbo.pr_vip_buy_conversion_fill
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @card_type varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##vip_conv') IS NOT NULL DROP TABLE ##vip_conv;
    IF OBJECT_ID('tempdb..##vip_conv_buys') IS NOT NULL DROP TABLE ##vip_conv_buys;
    SELECT v.card_id, ISNULL(v.branch_no, '') AS branch_no, ISNULL(v.sale_id, '') AS sale_id, v.oper_date, v.openid
    INTO ##vip_conv
    FROM t_rm_vip_info v
    WHERE v.oper_date >= @from AND v.oper_date <= @to AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%')
      AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%') AND ISNULL(v.card_type, '') LIKE ISNULL(@card_type, '%');
    SELECT f.card_id, f.flow_no, f.oper_date, f.amt, ROW_NUMBER() OVER (PARTITION BY f.card_id ORDER BY f.oper_date, f.flow_no) AS seq
    INTO ##vip_conv_buys
    FROM (SELECT a.card_id, a.flow_no, MIN(a.oper_date) AS oper_date,
                 SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) AS amt
          FROM t_rm_saleflow a INNER JOIN ##vip_conv c ON c.card_id = a.card_id
          WHERE a.oper_date >= CONVERT(datetime, CONVERT(varchar(10), c.oper_date, 120)) AND a.oper_date <= @to
          GROUP BY a.card_id, a.flow_no) f;
END
GO

CREATE PROCEDURE dbo.pr_vip_buy_conversion_branch
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipPurchaseConversionForBranch') IS NOT NULL DROP TABLE ##RptVipPurchaseConversionForBranch;
    EXEC dbo.pr_vip_buy_conversion_fill @from, @to, @branch_no, @sale_id, '%';
    SELECT c.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = c.branch_no) AS branch_name,
           CAST(COUNT(1) AS numeric(16,4)) AS n_vip_num,
           CAST(SUM(CASE WHEN n.buys >= 1 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_one_num,
           CAST(SUM(CASE WHEN n.buys >= 2 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_two_num,
           CAST(SUM(CASE WHEN n.buys >= 3 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_three_num,
           CAST(SUM(CASE WHEN n.buys >= 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_for_num,
           CAST(SUM(CASE WHEN n.buys > 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_mfor_num,
           CAST(SUM(CASE WHEN ISNULL(c.openid, '') <> '' THEN 1 ELSE 0 END) AS numeric(16,4)) AS openid_sum
    INTO ##RptVipPurchaseConversionForBranch
    FROM ##vip_conv c LEFT JOIN (SELECT card_id, COUNT(1) AS buys FROM ##vip_conv_buys GROUP BY card_id) n ON n.card_id = c.card_id
    GROUP BY c.branch_no;
    DROP TABLE ##vip_conv;
    DROP TABLE ##vip_conv_buys;
END
GO

CREATE PROCEDURE dbo.pr_vip_buy_conversion_saleman
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipPurchaseConversionForSaleman') IS NOT NULL DROP TABLE ##RptVipPurchaseConversionForSaleman;
    EXEC dbo.pr_vip_buy_conversion_fill @from, @to, @branch_no, @sale_id, '%';
    SELECT c.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = c.branch_no) AS branch_name,
           c.sale_id, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = c.sale_id) AS sale_name,
           CAST(COUNT(1) AS numeric(16,4)) AS n_vip_num,
           CAST(SUM(CASE WHEN n.buys >= 1 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_one_num,
           CAST(SUM(CASE WHEN n.buys >= 2 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_two_num,
           CAST(SUM(CASE WHEN n.buys >= 3 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_three_num,
           CAST(SUM(CASE WHEN n.buys >= 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_for_num,
           CAST(SUM(CASE WHEN n.buys > 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS saledate_mfor_num,
           CAST(SUM(CASE WHEN ISNULL(c.openid, '') <> '' THEN 1 ELSE 0 END) AS numeric(16,4)) AS openid_sum
    INTO ##RptVipPurchaseConversionForSaleman
    FROM ##vip_conv c LEFT JOIN (SELECT card_id, COUNT(1) AS buys FROM ##vip_conv_buys GROUP BY card_id) n ON n.card_id = c.card_id
    GROUP BY c.branch_no, c.sale_id;
    DROP TABLE ##vip_conv;
    DROP TABLE ##vip_conv_buys;
END
GO

CREATE PROCEDURE dbo.pr_vip_buy_conversion_detail
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @card_type varchar(40), @buy_count int
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipPurchaseConversionForVip') IS NOT NULL DROP TABLE ##RptVipPurchaseConversionForVip;
    EXEC dbo.pr_vip_buy_conversion_fill @from, @to, @branch_no, @sale_id, @card_type;
    SELECT v.card_id, v.vip_name, v.card_type, (SELECT TOP 1 type_name FROM t_rm_vip_type t WHERE t.type_id = v.card_type) AS card_type_name,
           v.mobile, c.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = c.branch_no) AS branch_name,
           c.sale_id, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = c.sale_id) AS sale_name, c.openid,
           b1.oper_date AS saledate_one, b1.flow_no AS saleone_flowno, CAST(b1.amt AS numeric(16,4)) AS saleone_saleamt,
           b2.oper_date AS saledate_two, b2.flow_no AS saletwo_flowno, CAST(b2.amt AS numeric(16,4)) AS saletwo_saleamt,
           b3.oper_date AS saledate_three, b3.flow_no AS salethree_flowno, CAST(b3.amt AS numeric(16,4)) AS salethree_saleamt,
           b4.oper_date AS saledate_for, b4.flow_no AS salefour_flowno, CAST(b4.amt AS numeric(16,4)) AS salefour_saleamt,
           (SELECT MAX(oper_date) FROM ##vip_conv_buys x WHERE x.card_id = c.card_id) AS saledate_last,
           CAST(ISNULL((SELECT SUM(amt) FROM ##vip_conv_buys x WHERE x.card_id = c.card_id), 0) AS numeric(16,4)) AS consum_amt
    INTO ##RptVipPurchaseConversionForVip
    FROM ##vip_conv c INNER JOIN t_rm_vip_info v ON v.card_id = c.card_id
         LEFT JOIN ##vip_conv_buys b1 ON b1.card_id = c.card_id AND b1.seq = 1
         LEFT JOIN ##vip_conv_buys b2 ON b2.card_id = c.card_id AND b2.seq = 2
         LEFT JOIN ##vip_conv_buys b3 ON b3.card_id = c.card_id AND b3.seq = 3
         LEFT JOIN ##vip_conv_buys b4 ON b4.card_id = c.card_id AND b4.seq = 4
    WHERE ISNULL(@buy_count, 0) <= 0 OR (SELECT COUNT(1) FROM ##vip_conv_buys x WHERE x.card_id = c.card_id) >= @buy_count;
    DROP TABLE ##vip_conv;
    DROP TABLE ##vip_conv_buys;
END
GO

-- pr_tactics_analysis: the new members of each month of @year (card made that month, store LIKE @branch_no), in
-- month order (sort_id 1..12, month 'yyyy-MM'), and of them those who bought once and twice or more up to the end
-- of the month after; into ##RptVipNewTacticsAnalysis.
CREATE PROCEDURE dbo.pr_tactics_analysis
    @year varchar(10), @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @start datetime, @m int;
    SET @start = CONVERT(datetime, @year + '-01-01');
    IF OBJECT_ID('tempdb..##RptVipNewTacticsAnalysis') IS NOT NULL DROP TABLE ##RptVipNewTacticsAnalysis;
    CREATE TABLE ##RptVipNewTacticsAnalysis (sort_id int, month varchar(10), n_vip_num numeric(16,4), saledate_one_num numeric(16,4), saledate_two_num numeric(16,4));
    SET @m = 0;
    WHILE @m < 12
    BEGIN
        INSERT INTO ##RptVipNewTacticsAnalysis (sort_id, month, n_vip_num, saledate_one_num, saledate_two_num)
        SELECT @m + 1, CONVERT(varchar(7), DATEADD(month, @m, @start), 120), COUNT(1),
               SUM(CASE WHEN n.buys = 1 THEN 1 ELSE 0 END), SUM(CASE WHEN n.buys >= 2 THEN 1 ELSE 0 END)
        FROM t_rm_vip_info v
             LEFT JOIN (SELECT card_id, COUNT(DISTINCT flow_no) AS buys FROM t_rm_saleflow
                        WHERE oper_date >= DATEADD(month, @m, @start) AND oper_date < DATEADD(month, @m + 2, @start)
                        GROUP BY card_id) n ON n.card_id = v.card_id
        WHERE v.oper_date >= DATEADD(month, @m, @start) AND v.oper_date < DATEADD(month, @m + 1, @start)
          AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%');
        SET @m = @m + 1;
    END
    UPDATE ##RptVipNewTacticsAnalysis SET saledate_one_num = ISNULL(saledate_one_num, 0), saledate_two_num = ISNULL(saledate_two_num, 0);
END
GO

-- pr_vip_conversion_rate: per store (LIKE @branch_no), four rows for the current (@from..@to) and the compared
-- period (@contrast_from..@contrast_to): 注册会员 the cards made in the period, 有效会员 those of them who bought
-- in it, 会员转换率 the second over the first, 一年未消费会员 the store's members with a card older than a year at
-- the period's end who bought nothing in that year; ratio is (current - compared) / compared. Into
-- ##RptVipDevelopmentTransformation; the members behind each figure (branch_no, flag, curr_or_cont '0' current
-- or '1' compared, card_id) into ##RptVipDevelopmentTransformation_vip.
CREATE PROCEDURE dbo.pr_vip_conversion_rate
    @from datetime, @to datetime, @contrast_from datetime, @contrast_to datetime, @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipDevelopmentTransformation') IS NOT NULL DROP TABLE ##RptVipDevelopmentTransformation;
    IF OBJECT_ID('tempdb..##RptVipDevelopmentTransformation_vip') IS NOT NULL DROP TABLE ##RptVipDevelopmentTransformation_vip;
    CREATE TABLE ##RptVipDevelopmentTransformation_vip (branch_no varchar(40), flag nvarchar(20), curr_or_cont varchar(10), card_id varchar(40));
    INSERT INTO ##RptVipDevelopmentTransformation_vip
    SELECT ISNULL(v.branch_no, ''), N'注册会员', p.k, v.card_id
    FROM t_rm_vip_info v CROSS JOIN (SELECT '0' AS k, @from AS f, @to AS t UNION ALL SELECT '1', @contrast_from, @contrast_to) p
    WHERE v.oper_date >= p.f AND v.oper_date <= p.t AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%');
    INSERT INTO ##RptVipDevelopmentTransformation_vip
    SELECT r.branch_no, N'有效会员', r.curr_or_cont, r.card_id
    FROM ##RptVipDevelopmentTransformation_vip r
    WHERE r.flag = N'注册会员' AND EXISTS (SELECT 1 FROM t_rm_saleflow a WHERE a.card_id = r.card_id
          AND a.oper_date >= (CASE r.curr_or_cont WHEN '0' THEN @from ELSE @contrast_from END)
          AND a.oper_date <= (CASE r.curr_or_cont WHEN '0' THEN @to ELSE @contrast_to END));
    INSERT INTO ##RptVipDevelopmentTransformation_vip
    SELECT ISNULL(v.branch_no, ''), N'一年未消费会员', p.k, v.card_id
    FROM t_rm_vip_info v CROSS JOIN (SELECT '0' AS k, @to AS t UNION ALL SELECT '1', @contrast_to) p
    WHERE v.oper_date <= DATEADD(year, -1, p.t) AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%')
      AND NOT EXISTS (SELECT 1 FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date > DATEADD(year, -1, p.t) AND a.oper_date <= p.t);
    SELECT s.branch_no, f.flag,
           CAST(SUM(CASE WHEN r.curr_or_cont = '0' THEN 1 ELSE 0 END) AS numeric(16,4)) AS cur,
           CAST(SUM(CASE WHEN r.curr_or_cont = '1' THEN 1 ELSE 0 END) AS numeric(16,4)) AS con
    INTO #counts
    FROM (SELECT DISTINCT branch_no FROM ##RptVipDevelopmentTransformation_vip) s
         CROSS JOIN (SELECT N'注册会员' AS flag UNION ALL SELECT N'有效会员' UNION ALL SELECT N'一年未消费会员') f
         LEFT JOIN ##RptVipDevelopmentTransformation_vip r ON r.branch_no = s.branch_no AND r.flag = f.flag
    GROUP BY s.branch_no, f.flag;
    INSERT INTO #counts (branch_no, flag, cur, con)
    SELECT z.branch_no, N'会员转换率',
           CAST(CASE WHEN z.cur = 0 THEN 0 ELSE ROUND(y.cur / z.cur, 4) END AS numeric(16,4)),
           CAST(CASE WHEN z.con = 0 THEN 0 ELSE ROUND(y.con / z.con, 4) END AS numeric(16,4))
    FROM #counts z INNER JOIN #counts y ON y.branch_no = z.branch_no AND y.flag = N'有效会员'
    WHERE z.flag = N'注册会员';
    SELECT c.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = c.branch_no) AS branch_name, c.flag,
           c.cur AS current_num, c.con AS contrast_num,
           CAST(CASE WHEN c.con = 0 THEN 0 ELSE ROUND((c.cur - c.con) / c.con, 4) END AS numeric(16,4)) AS ratio
    INTO ##RptVipDevelopmentTransformation
    FROM #counts c;
    DROP TABLE #counts;
END
GO

-- pr_vip_conversion_rate_vipinfo: the members behind a figure of pr_vip_conversion_rate: the store @branch_no, the
-- row @flag and the period @curr_or_cont ('1' compared, else current), from the member list @temp_table (NULL or
-- '': ##RptVipDevelopmentTransformation_vip); into ##RptVipDevelopmentTransformationInfo.
CREATE PROCEDURE dbo.pr_vip_conversion_rate_vipinfo
    @branch_no varchar(40), @flag nvarchar(20), @curr_or_cont varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @list varchar(100), @sql nvarchar(max);
    SET @list = CASE WHEN ISNULL(@temp_table, '') = '' THEN '##RptVipDevelopmentTransformation_vip' ELSE @temp_table END;
    IF OBJECT_ID('tempdb..##vip_ids') IS NOT NULL DROP TABLE ##vip_ids;
    CREATE TABLE ##vip_ids (card_id varchar(40));
    SET @sql = N'INSERT INTO ##vip_ids (card_id) SELECT DISTINCT card_id FROM ' + @list + N' WHERE branch_no = ''' + @branch_no
             + N''' AND flag = N''' + @flag + N''' AND curr_or_cont = ''' + (CASE WHEN @curr_or_cont = '1' THEN '1' ELSE '0' END) + N'''';
    IF OBJECT_ID('tempdb..' + @list) IS NOT NULL EXEC (@sql);
    EXEC dbo.pr_vip_vipinfo_fill '##RptVipDevelopmentTransformationInfo';
    DROP TABLE ##vip_ids;
END
GO

-- pr_vip_new_judge: how new members buy in their first 90 days (Vip/RptVipNewEvaluationAnalysisAppService.cs).
-- The members whose card was made between @q_begdate and @q_enddate, of a store LIKE @branch_no and a salesman
-- LIKE @sale_id (members without one match '%'), whose baby stage on @q_enddate lies between @baby_age and
-- @baby_endage (stage codes; '' leaves that side open), per store (@main_id '1') or per salesman ('2', its code
-- and name in branch_no/branch_name) and stage, in that order: the members (vip_num) and of them those with one,
-- two, three or more receipts in the first 90 days from the card's day (one90, two90, three90), in days 0-30
-- (one30 ...), 30-60 (one3060 ...) and 60-90 (one3090 ...). Into ##RptVipNewEvaluationAnalysis; when @temp_table
-- is given, the members behind each figure (type_id the column, branch_no, cond_id the stage, card_id) into it.
CREATE PROCEDURE dbo.pr_vip_new_judge
    @q_begdate datetime, @q_enddate datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_age varchar(40),
    @baby_endage varchar(40), @main_id varchar(10), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipNewEvaluationAnalysis') IS NOT NULL DROP TABLE ##RptVipNewEvaluationAnalysis;
    IF OBJECT_ID('tempdb..##vip_judge') IS NOT NULL DROP TABLE ##vip_judge;
    SELECT v.card_id, CASE WHEN @main_id = '2' THEN ISNULL(v.sale_id, '') ELSE ISNULL(v.branch_no, '') END AS grp,
           dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @q_enddate) AS section_id,
           CONVERT(datetime, CONVERT(varchar(10), v.oper_date, 120)) AS card_day
    INTO #members
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE v.oper_date >= @q_begdate AND v.oper_date <= @q_enddate
      AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%');
    SELECT n.card_id, n.grp, n.section_id,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = n.card_id AND a.oper_date >= n.card_day AND a.oper_date < DATEADD(day, 90, n.card_day)) AS b90,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = n.card_id AND a.oper_date >= n.card_day AND a.oper_date < DATEADD(day, 30, n.card_day)) AS b30,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = n.card_id AND a.oper_date >= DATEADD(day, 30, n.card_day) AND a.oper_date < DATEADD(day, 60, n.card_day)) AS b3060,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = n.card_id AND a.oper_date >= DATEADD(day, 60, n.card_day) AND a.oper_date < DATEADD(day, 90, n.card_day)) AS b3090
    INTO ##vip_judge
    FROM #members n
    WHERE (ISNULL(@baby_age, '') = '' OR n.section_id >= @baby_age) AND (ISNULL(@baby_endage, '') = '' OR n.section_id <= @baby_endage);
    SELECT j.grp AS branch_no,
           CASE WHEN @main_id = '2' THEN (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = j.grp)
                ELSE (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = j.grp) END AS branch_name,
           j.section_id, ISNULL((SELECT TOP 1 section_name FROM t_vip_baby_section_set s WHERE s.section_id = j.section_id), N'其他') AS section_name,
           COUNT(1) AS vip_num,
           SUM(CASE WHEN b90 = 1 THEN 1 ELSE 0 END) AS one90, SUM(CASE WHEN b90 = 2 THEN 1 ELSE 0 END) AS two90, SUM(CASE WHEN b90 >= 3 THEN 1 ELSE 0 END) AS three90,
           SUM(CASE WHEN b30 = 1 THEN 1 ELSE 0 END) AS one30, SUM(CASE WHEN b30 = 2 THEN 1 ELSE 0 END) AS two30, SUM(CASE WHEN b30 >= 3 THEN 1 ELSE 0 END) AS three30,
           SUM(CASE WHEN b3060 = 1 THEN 1 ELSE 0 END) AS one3060, SUM(CASE WHEN b3060 = 2 THEN 1 ELSE 0 END) AS two3060, SUM(CASE WHEN b3060 >= 3 THEN 1 ELSE 0 END) AS three3060,
           SUM(CASE WHEN b3090 = 1 THEN 1 ELSE 0 END) AS one3090, SUM(CASE WHEN b3090 = 2 THEN 1 ELSE 0 END) AS two3090, SUM(CASE WHEN b3090 >= 3 THEN 1 ELSE 0 END) AS three3090
    INTO ##RptVipNewEvaluationAnalysis
    FROM ##vip_judge j
    GROUP BY j.grp, j.section_id;
    IF ISNULL(@temp_table, '') <> ''
    BEGIN
        IF OBJECT_ID('tempdb..' + @temp_table) IS NOT NULL EXEC (N'DROP TABLE ' + @temp_table);
        EXEC (N'SELECT ''vip_num'' AS type_id, grp AS branch_no, section_id AS cond_id, card_id INTO ' + @temp_table + N' FROM ##vip_judge '
            + N'UNION ALL SELECT ''one90'', grp, section_id, card_id FROM ##vip_judge WHERE b90 = 1 UNION ALL SELECT ''two90'', grp, section_id, card_id FROM ##vip_judge WHERE b90 = 2 '
            + N'UNION ALL SELECT ''three90'', grp, section_id, card_id FROM ##vip_judge WHERE b90 >= 3 UNION ALL SELECT ''one30'', grp, section_id, card_id FROM ##vip_judge WHERE b30 = 1 '
            + N'UNION ALL SELECT ''two30'', grp, section_id, card_id FROM ##vip_judge WHERE b30 = 2 UNION ALL SELECT ''three30'', grp, section_id, card_id FROM ##vip_judge WHERE b30 >= 3 '
            + N'UNION ALL SELECT ''one3060'', grp, section_id, card_id FROM ##vip_judge WHERE b3060 = 1 UNION ALL SELECT ''two3060'', grp, section_id, card_id FROM ##vip_judge WHERE b3060 = 2 '
            + N'UNION ALL SELECT ''three3060'', grp, section_id, card_id FROM ##vip_judge WHERE b3060 >= 3 UNION ALL SELECT ''one3090'', grp, section_id, card_id FROM ##vip_judge WHERE b3090 = 1 '
            + N'UNION ALL SELECT ''two3090'', grp, section_id, card_id FROM ##vip_judge WHERE b3090 = 2 UNION ALL SELECT ''three3090'', grp, section_id, card_id FROM ##vip_judge WHERE b3090 >= 3');
    END
    DROP TABLE ##vip_judge;
    DROP TABLE #members;
END
GO

-- pr_vip_condition_analyse: the members month by month through @year (cond_id '01'..'12', cond_name 'yyyy-MM'): those
-- of a store LIKE @branch_no and a salesman LIKE @sale_id with a card at the month's end (vip_num), of them the
-- ones who bought in the month having bought before it (rebuy_num) and the ones who bought nothing in the 90
-- days up to the month's end (sleep_num). Into ##RptVipOverviewAnalysis; the members behind each figure (type_id
-- '1' vip_num, '2' rebuy_num, '3' sleep_num, branch_no the member's store, cond_id, card_id) into
-- ##RptVipOverviewAnalysis_vip.
CREATE PROCEDURE dbo.pr_vip_condition_analyse
    @year int, @branch_no varchar(40), @sale_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @start datetime, @m int, @mfrom datetime, @mto datetime;
    SET @start = CONVERT(datetime, CAST(@year AS varchar(4)) + '-01-01');
    IF OBJECT_ID('tempdb..##RptVipOverviewAnalysis') IS NOT NULL DROP TABLE ##RptVipOverviewAnalysis;
    IF OBJECT_ID('tempdb..##RptVipOverviewAnalysis_vip') IS NOT NULL DROP TABLE ##RptVipOverviewAnalysis_vip;
    CREATE TABLE ##RptVipOverviewAnalysis_vip (type_id varchar(10), branch_no varchar(40), cond_id varchar(10), card_id varchar(40));
    SET @m = 0;
    WHILE @m < 12
    BEGIN
        SET @mfrom = DATEADD(month, @m, @start);
        SET @mto = DATEADD(second, -1, DATEADD(month, @m + 1, @start));
        INSERT INTO ##RptVipOverviewAnalysis_vip (type_id, branch_no, cond_id, card_id)
        SELECT '1', ISNULL(v.branch_no, ''), RIGHT('0' + CAST(@m + 1 AS varchar(10)), 2), v.card_id
        FROM t_rm_vip_info v
        WHERE v.oper_date <= @mto AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%');
        INSERT INTO ##RptVipOverviewAnalysis_vip (type_id, branch_no, cond_id, card_id)
        SELECT '2', r.branch_no, r.cond_id, r.card_id FROM ##RptVipOverviewAnalysis_vip r
        WHERE r.type_id = '1' AND r.cond_id = RIGHT('0' + CAST(@m + 1 AS varchar(10)), 2)
          AND EXISTS (SELECT 1 FROM t_rm_saleflow a WHERE a.card_id = r.card_id AND a.oper_date >= @mfrom AND a.oper_date <= @mto)
          AND EXISTS (SELECT 1 FROM t_rm_saleflow a WHERE a.card_id = r.card_id AND a.oper_date < @mfrom);
        INSERT INTO ##RptVipOverviewAnalysis_vip (type_id, branch_no, cond_id, card_id)
        SELECT '3', r.branch_no, r.cond_id, r.card_id FROM ##RptVipOverviewAnalysis_vip r
        WHERE r.type_id = '1' AND r.cond_id = RIGHT('0' + CAST(@m + 1 AS varchar(10)), 2)
          AND NOT EXISTS (SELECT 1 FROM t_rm_saleflow a WHERE a.card_id = r.card_id AND a.oper_date > DATEADD(day, -90, @mto) AND a.oper_date <= @mto);
        SET @m = @m + 1;
    END
    SELECT RIGHT('0' + CAST(n.m AS varchar(10)), 2) AS cond_id, CONVERT(varchar(7), DATEADD(month, n.m - 1, @start), 120) AS cond_name,
           CAST((SELECT COUNT(1) FROM ##RptVipOverviewAnalysis_vip r WHERE r.cond_id = RIGHT('0' + CAST(n.m AS varchar(10)), 2) AND r.type_id = '1') AS int) AS vip_num,
           CAST((SELECT COUNT(1) FROM ##RptVipOverviewAnalysis_vip r WHERE r.cond_id = RIGHT('0' + CAST(n.m AS varchar(10)), 2) AND r.type_id = '2') AS int) AS rebuy_num,
           CAST((SELECT COUNT(1) FROM ##RptVipOverviewAnalysis_vip r WHERE r.cond_id = RIGHT('0' + CAST(n.m AS varchar(10)), 2) AND r.type_id = '3') AS int) AS sleep_num
    INTO ##RptVipOverviewAnalysis
    FROM (SELECT 1 AS m UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6
          UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9 UNION ALL SELECT 10 UNION ALL SELECT 11 UNION ALL SELECT 12) n;
END
GO

-- pr_vip_new_judge_vipinfo: the members behind a figure: those of the member list @temp_table (NULL or '':
-- ##RptVipOverviewAnalysis_vip) with the figure @type_id, the row @cond_id and a store LIKE @branch_no; into
-- ##RptVipOverviewAnalysisDetail.
CREATE PROCEDURE dbo.pr_vip_new_judge_vipinfo
    @type_id varchar(20), @branch_no varchar(40), @cond_id varchar(40), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @list varchar(100), @sql nvarchar(max);
    SET @list = CASE WHEN ISNULL(@temp_table, '') = '' THEN '##RptVipOverviewAnalysis_vip' ELSE @temp_table END;
    IF OBJECT_ID('tempdb..##vip_ids') IS NOT NULL DROP TABLE ##vip_ids;
    CREATE TABLE ##vip_ids (card_id varchar(40));
    SET @sql = N'INSERT INTO ##vip_ids (card_id) SELECT DISTINCT card_id FROM ' + @list + N' WHERE type_id = ''' + ISNULL(@type_id, '')
             + N''' AND cond_id = ''' + ISNULL(@cond_id, '') + N''' AND branch_no LIKE ''' + ISNULL(@branch_no, '%') + N'''';
    IF OBJECT_ID('tempdb..' + @list) IS NOT NULL EXEC (@sql);
    EXEC dbo.pr_vip_vipinfo_fill '##RptVipOverviewAnalysisDetail';
    DROP TABLE ##vip_ids;
END
GO

-- The member structure reports (Vip/RptVipStructural*, RptVipStructureCompared*): the members of a store LIKE
-- @branch_no and a salesman LIKE @sale_id (members without one match '%') whose baby stage lies between @baby_age
-- and @baby_endage (stage codes; '' leaves that side open).

-- pr_vip_structure_report_active: per card type (sort_id in type order): its members (vip_num) and all the members
-- taken (vip_count); into ##RptVipStructural_Analysiss.
CREATE PROCEDURE dbo.pr_vip_structure_report_active
    @branch_no varchar(40), @sale_id varchar(40), @baby_age varchar(40), @baby_endage varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @all int;
    IF OBJECT_ID('tempdb..##RptVipStructural_Analysiss') IS NOT NULL DROP TABLE ##RptVipStructural_Analysiss;
    SELECT v.card_id, ISNULL(v.card_type, '') AS card_type, dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, GETDATE()) AS section_id
    INTO #members
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%');
    DELETE FROM #members WHERE (ISNULL(@baby_age, '') <> '' AND section_id < @baby_age) OR (ISNULL(@baby_endage, '') <> '' AND section_id > @baby_endage);
    SELECT @all = COUNT(1) FROM #members;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY card_type) AS int) AS sort_id,
           ISNULL((SELECT TOP 1 type_name FROM t_rm_vip_type t WHERE t.type_id = g.card_type), g.card_type) AS card_type,
           g.num AS vip_num, @all AS vip_count
    INTO ##RptVipStructural_Analysiss
    FROM (SELECT card_type, COUNT(1) AS num FROM #members GROUP BY card_type) g;
    DROP TABLE #members;
END
GO

-- pr_vip_structure_report_detail: per baby stage (cond_id in stage order, 'OTHE' last; cond_name) between @from and
-- @to: the members (vip_num), those who bought nothing (sleep_num) and those who bought (lively_num), with one,
-- two, three and four or more receipts (one_lnum .. fourabove_lnum), the members whose card was made in the
-- period (new_num) and those of them who bought (new_salenum); into ##RptVipStructuralActivity_Analysiss.
CREATE PROCEDURE dbo.pr_vip_structure_report_detail
    @from datetime, @to datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_age varchar(40), @baby_endage varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipStructuralActivity_Analysiss') IS NOT NULL DROP TABLE ##RptVipStructuralActivity_Analysiss;
    SELECT v.card_id, dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @to) AS section_id,
           CASE WHEN v.oper_date >= @from AND v.oper_date <= @to THEN 1 ELSE 0 END AS is_new,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date >= @from AND a.oper_date <= @to) AS buys
    INTO #members
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE ISNULL(v.oper_date, @from) <= @to AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%');
    DELETE FROM #members WHERE (ISNULL(@baby_age, '') <> '' AND section_id < @baby_age) OR (ISNULL(@baby_endage, '') <> '' AND section_id > @baby_endage);
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY CASE WHEN section_id = 'OTHE' THEN 1 ELSE 0 END, section_id) AS int) AS cond_id, section_id,
           ISNULL((SELECT TOP 1 section_name FROM t_vip_baby_section_set s WHERE s.section_id = g.section_id), N'其他') AS cond_name,
           CAST(COUNT(1) AS numeric(16,4)) AS vip_num,
           CAST(SUM(CASE WHEN buys = 0 THEN 1 ELSE 0 END) AS numeric(16,4)) AS sleep_num,
           CAST(SUM(CASE WHEN buys > 0 THEN 1 ELSE 0 END) AS numeric(16,4)) AS lively_num,
           CAST(SUM(CASE WHEN buys = 1 THEN 1 ELSE 0 END) AS numeric(16,4)) AS one_lnum,
           CAST(SUM(CASE WHEN buys = 2 THEN 1 ELSE 0 END) AS numeric(16,4)) AS two_lnum,
           CAST(SUM(CASE WHEN buys = 3 THEN 1 ELSE 0 END) AS numeric(16,4)) AS three_lnum,
           CAST(SUM(CASE WHEN buys >= 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS fourabove_lnum,
           CAST(SUM(is_new) AS numeric(16,4)) AS new_num,
           CAST(SUM(CASE WHEN is_new = 1 AND buys > 0 THEN 1 ELSE 0 END) AS numeric(16,4)) AS new_salenum
    INTO ##RptVipStructuralActivity_Analysiss
    FROM #members g
    GROUP BY section_id;
    DROP TABLE #members;
END
GO

-- pr_vip_stru_cons_analysis: the members' buying per baby stage (cond_id the stage code, cond_name) between @from
-- and @to, all stores: the members (vip_num), those who bought (sale_cust_num), the amount (sale_amt), receipts
-- (cust_sheet_num), returned amount and return receipts (ret_sale_amt, ret_sale_num), amount per receipt
-- (cust_sheet_price) and per buying member (cust_avg_price), and the stores bought in (branch_num); into
-- ##RptVipStructuralCousume_Analysiss.
CREATE PROCEDURE dbo.pr_vip_stru_cons_analysis
    @from datetime, @to datetime, @baby_age varchar(40), @baby_endage varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipStructuralCousume_Analysiss') IS NOT NULL DROP TABLE ##RptVipStructuralCousume_Analysiss;
    SELECT v.card_id, dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @to) AS section_id
    INTO #members
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE ISNULL(v.oper_date, @from) <= @to;
    DELETE FROM #members WHERE (ISNULL(@baby_age, '') <> '' AND section_id < @baby_age) OR (ISNULL(@baby_endage, '') <> '' AND section_id > @baby_endage);
    SELECT m.section_id, a.card_id, a.flow_no, LEFT(a.branch_no, 4) AS branch_no, a.sell_way,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN #members m ON m.card_id = a.card_id
    WHERE a.oper_date >= @from AND a.oper_date <= @to;
    SELECT g.section_id AS cond_id,
           ISNULL((SELECT TOP 1 section_name FROM t_vip_baby_section_set s WHERE s.section_id = g.section_id), N'其他') AS cond_name,
           CAST(g.num AS numeric(16,4)) AS vip_num,
           CAST((SELECT COUNT(DISTINCT card_id) FROM #lines l WHERE l.section_id = g.section_id) AS numeric(16,4)) AS sale_cust_num,
           CAST(ISNULL((SELECT SUM(amt) FROM #lines l WHERE l.section_id = g.section_id), 0) AS numeric(16,4)) AS sale_amt,
           CAST((SELECT COUNT(DISTINCT flow_no) FROM #lines l WHERE l.section_id = g.section_id) AS numeric(16,4)) AS cust_sheet_num,
           CAST(ISNULL((SELECT -SUM(amt) FROM #lines l WHERE l.section_id = g.section_id AND l.sell_way = 'B'), 0) AS numeric(16,4)) AS ret_sale_amt,
           CAST((SELECT COUNT(DISTINCT flow_no) FROM #lines l WHERE l.section_id = g.section_id AND l.sell_way = 'B') AS numeric(16,4)) AS ret_sale_num,
           CAST((SELECT COUNT(DISTINCT branch_no) FROM #lines l WHERE l.section_id = g.section_id) AS numeric(16,4)) AS branch_num
    INTO #rows
    FROM (SELECT section_id, COUNT(1) AS num FROM #members GROUP BY section_id) g;
    SELECT cond_id, cond_name, vip_num, sale_cust_num, sale_amt, cust_sheet_num, ret_sale_amt, ret_sale_num,
           CAST(CASE WHEN cust_sheet_num = 0 THEN 0 ELSE ROUND(sale_amt / cust_sheet_num, 4) END AS numeric(16,4)) AS cust_sheet_price,
           CAST(CASE WHEN sale_cust_num = 0 THEN 0 ELSE ROUND(sale_amt / sale_cust_num, 4) END AS numeric(16,4)) AS cust_avg_price,
           branch_num
    INTO ##RptVipStructuralCousume_Analysiss
    FROM #rows;
    DROP TABLE #members;
    DROP TABLE #lines;
    DROP TABLE #rows;
END
GO

-- pr_vip_stru_compared_analyse: the members per card type (sort_id in type order) at @current_date (vip_num1,
-- those with a card by then) and at @compared_date (vip_num2), what they bought in the 30 days up to each date
-- (buy_amount1, buy_amount2) and all the members taken at @current_date (vip_count); into
-- ##RptVipStructureComparedAnalysis. The members of each type at @current_date (cond_type the type, card_id) into
-- ##RptVipStructureComparedAnalysis_vip.
CREATE PROCEDURE dbo.pr_vip_stru_compared_analyse
    @current_date datetime, @compared_date datetime, @branch_no varchar(40), @sale_id varchar(40), @baby_age varchar(40), @baby_endage varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @all numeric(16,4);
    IF OBJECT_ID('tempdb..##RptVipStructureComparedAnalysis') IS NOT NULL DROP TABLE ##RptVipStructureComparedAnalysis;
    IF OBJECT_ID('tempdb..##RptVipStructureComparedAnalysis_vip') IS NOT NULL DROP TABLE ##RptVipStructureComparedAnalysis_vip;
    SELECT v.card_id, ISNULL(v.card_type, '') AS card_type, v.oper_date,
           dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @current_date) AS section_id
    INTO #members
    FROM t_rm_vip_info v LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = v.card_id
    WHERE ISNULL(v.oper_date, @current_date) <= @current_date AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(v.sale_id, '') LIKE ISNULL(@sale_id, '%');
    DELETE FROM #members WHERE (ISNULL(@baby_age, '') <> '' AND section_id < @baby_age) OR (ISNULL(@baby_endage, '') <> '' AND section_id > @baby_endage);
    SELECT @all = COUNT(1) FROM #members;
    SELECT card_type AS cond_type, card_id INTO ##RptVipStructureComparedAnalysis_vip FROM #members;
    SELECT CAST(ROW_NUMBER() OVER (ORDER BY g.card_type) AS varchar(10)) AS sort_id, g.card_type,
           CAST(COUNT(1) AS numeric(16,4)) AS vip_num1,
           CAST(SUM(CASE WHEN ISNULL(g.oper_date, @compared_date) <= @compared_date THEN 1 ELSE 0 END) AS numeric(16,4)) AS vip_num2,
           CAST(ISNULL(SUM((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
                            WHERE a.card_id = g.card_id AND a.oper_date > DATEADD(day, -30, @current_date) AND a.oper_date <= @current_date)), 0) AS numeric(16,4)) AS buy_amount1,
           CAST(ISNULL(SUM((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
                            WHERE a.card_id = g.card_id AND a.oper_date > DATEADD(day, -30, @compared_date) AND a.oper_date <= @compared_date)), 0) AS numeric(16,4)) AS buy_amount2,
           @all AS vip_count
    INTO ##RptVipStructureComparedAnalysis
    FROM #members g
    GROUP BY g.card_type;
    DROP TABLE #members;
END
GO

-- pr_vip_structure_report_active_vipinfo: the members of the card type @card_type in the member list @temp_table
-- (NULL or '': ##RptVipStructureComparedAnalysis_vip); into ##RptVipStructureComparedAnalysisDetail.
CREATE PROCEDURE dbo.pr_vip_structure_report_active_vipinfo
    @card_type varchar(40), @temp_table varchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @list varchar(100), @sql nvarchar(max);
    SET @list = CASE WHEN ISNULL(@temp_table, '') = '' THEN '##RptVipStructureComparedAnalysis_vip' ELSE @temp_table END;
    IF OBJECT_ID('tempdb..##vip_ids') IS NOT NULL DROP TABLE ##vip_ids;
    CREATE TABLE ##vip_ids (card_id varchar(40));
    SET @sql = N'INSERT INTO ##vip_ids (card_id) SELECT DISTINCT card_id FROM ' + @list + N' WHERE cond_type = ''' + ISNULL(@card_type, '') + N'''';
    IF OBJECT_ID('tempdb..' + @list) IS NOT NULL EXEC (@sql);
    EXEC dbo.pr_vip_vipinfo_fill '##RptVipStructureComparedAnalysisDetail';
    DROP TABLE ##vip_ids;
END
GO

-- RFM (Vip/RptVipRFMAnalysis{Vip,Latitude}AppService.cs): the members of a store LIKE @branch_no who bought
-- between @from and @to, with R the days from their latest purchase to @to, F their receipts and M their amount in
-- the period. A member scores '1' on R when R is at most the members' average, on F and M when at least it, and
-- the three scores make the member's type: 111 重要价值客户, 011 重要保持客户, 101 重要发展客户, 001 重要挽留客户, 110
-- 一般价值客户, 010 一般保持客户, 100 一般发展客户, 000 一般挽留客户. pr_vip_rfm_fill leaves them in ##vip_rfm.
CREATE PROCEDURE dbo.pr_vip_rfm_fill
    @from datetime, @to datetime, @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @r numeric(16,4), @f numeric(16,4), @m numeric(16,4);
    IF OBJECT_ID('tempdb..##vip_rfm') IS NOT NULL DROP TABLE ##vip_rfm;
    SELECT a.card_id, CAST(DATEDIFF(day, MAX(a.oper_date), @to) AS numeric(16,4)) AS r_val, CAST(COUNT(DISTINCT a.flow_no) AS numeric(16,4)) AS f_val,
           CAST(SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) AS numeric(16,4)) AS m_val,
           CAST('' AS varchar(10)) AS r_flag, CAST('' AS varchar(10)) AS f_flag, CAST('' AS varchar(10)) AS m_flag, CAST('' AS nvarchar(20)) AS vip_type
    INTO ##vip_rfm
    FROM t_rm_saleflow a INNER JOIN t_rm_vip_info v ON v.card_id = a.card_id
    WHERE a.oper_date >= @from AND a.oper_date <= @to AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%')
    GROUP BY a.card_id;
    SELECT @r = AVG(r_val), @f = AVG(f_val), @m = AVG(m_val) FROM ##vip_rfm;
    UPDATE ##vip_rfm SET r_flag = CASE WHEN r_val <= @r THEN '1' ELSE '0' END, f_flag = CASE WHEN f_val >= @f THEN '1' ELSE '0' END,
                         m_flag = CASE WHEN m_val >= @m THEN '1' ELSE '0' END;
    UPDATE ##vip_rfm SET vip_type = CASE r_flag + f_flag + m_flag
        WHEN '111' THEN N'重要价值客户' WHEN '011' THEN N'重要保持客户' WHEN '101' THEN N'重要发展客户' WHEN '001' THEN N'重要挽留客户'
        WHEN '110' THEN N'一般价值客户' WHEN '010' THEN N'一般保持客户' WHEN '100' THEN N'一般发展客户' ELSE N'一般挽留客户' END;
END
GO

-- pr_vip_rfm_analyze: each member with the R, F, M scores and the type, of the types LIKE @vip_type (name or the
-- three-digit code); into ##RptVipRFMAnalysisVip.
CREATE PROCEDURE dbo.pr_vip_rfm_analyze
    @from datetime, @to datetime, @branch_no varchar(40), @vip_type nvarchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipRFMAnalysisVip') IS NOT NULL DROP TABLE ##RptVipRFMAnalysisVip;
    EXEC dbo.pr_vip_rfm_fill @from, @to, @branch_no;
    SELECT r.card_id, v.vip_name, v.vip_sex, v.mobile, r.r_flag, r.f_flag, r.m_flag, r.vip_type
    INTO ##RptVipRFMAnalysisVip
    FROM ##vip_rfm r INNER JOIN t_rm_vip_info v ON v.card_id = r.card_id
    WHERE r.vip_type LIKE ISNULL(@vip_type, '%') OR (r.r_flag + r.f_flag + r.m_flag) LIKE ISNULL(@vip_type, '%');
    DROP TABLE ##vip_rfm;
END
GO

-- pr_vip_rfm_veidoo_analyze: per member type (rfm_model), how its members spread over five bands of one measure
-- (@st_veidoo 'R' days since the latest purchase, 'F' receipts, else 'M' amount), each band @st_value wide (1 when
-- not a positive number): the members in the first band .. the fourth (one_lnum, tow_lnum, three_lnum,
-- four_lnum) and beyond (five_above_lnum), each with its share of the type; into ##RptVipRFMAnalysisLatitude.
CREATE PROCEDURE dbo.pr_vip_rfm_veidoo_analyze
    @from datetime, @to datetime, @branch_no varchar(40), @st_veidoo varchar(10), @st_value varchar(20)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @step numeric(16,4);
    SET @step = CASE WHEN ISNUMERIC(ISNULL(@st_value, '')) = 1 AND CAST(@st_value AS numeric(16,4)) > 0 THEN CAST(@st_value AS numeric(16,4)) ELSE 1 END;
    IF OBJECT_ID('tempdb..##RptVipRFMAnalysisLatitude') IS NOT NULL DROP TABLE ##RptVipRFMAnalysisLatitude;
    EXEC dbo.pr_vip_rfm_fill @from, @to, @branch_no;
    SELECT vip_type, FLOOR((CASE UPPER(ISNULL(@st_veidoo, 'M')) WHEN 'R' THEN r_val WHEN 'F' THEN f_val - 1 ELSE m_val END) / @step) AS band
    INTO #bands FROM ##vip_rfm;
    SELECT vip_type AS rfm_model,
           CAST(SUM(CASE WHEN band <= 0 THEN 1 ELSE 0 END) AS numeric(16,4)) AS one_lnum,
           CAST(ROUND(SUM(CASE WHEN band <= 0 THEN 1 ELSE 0 END) * 1.0 / COUNT(1), 4) AS numeric(16,4)) AS one_lnum_percent,
           CAST(SUM(CASE WHEN band = 1 THEN 1 ELSE 0 END) AS numeric(16,4)) AS tow_lnum,
           CAST(ROUND(SUM(CASE WHEN band = 1 THEN 1 ELSE 0 END) * 1.0 / COUNT(1), 4) AS numeric(16,4)) AS tow_lnum_percent,
           CAST(SUM(CASE WHEN band = 2 THEN 1 ELSE 0 END) AS numeric(16,4)) AS three_lnum,
           CAST(ROUND(SUM(CASE WHEN band = 2 THEN 1 ELSE 0 END) * 1.0 / COUNT(1), 4) AS numeric(16,4)) AS three_lnum_percent,
           CAST(SUM(CASE WHEN band = 3 THEN 1 ELSE 0 END) AS numeric(16,4)) AS four_lnum,
           CAST(ROUND(SUM(CASE WHEN band = 3 THEN 1 ELSE 0 END) * 1.0 / COUNT(1), 4) AS numeric(16,4)) AS four_lnum_percent,
           CAST(SUM(CASE WHEN band >= 4 THEN 1 ELSE 0 END) AS numeric(16,4)) AS five_above_lnum,
           CAST(ROUND(SUM(CASE WHEN band >= 4 THEN 1 ELSE 0 END) * 1.0 / COUNT(1), 4) AS numeric(16,4)) AS five_above_lnum_percent
    INTO ##RptVipRFMAnalysisLatitude
    FROM #bands GROUP BY vip_type;
    DROP TABLE #bands;
    DROP TABLE ##vip_rfm;
END
GO

-- pr_rptvipsaleanalysis: per store (LIKE @branch_no; a store's members are those of its cards): its members
-- (vip_qty), those who bought nothing in the @numDays days up to @endDate (vip_lost_qty), the cards made between
-- @beginDate and @endDate (vip_add_qty), the members with at least @numCi receipts in the @numMonths months up to
-- @endDate (vip_setci_qty) and with at least @numMonery spent in the @numMonths1 months up to it (vip_setamt_qty),
-- the store's sales amount and receipts in the period (sum_amt, sum_count), the members' part of them (vip_amt,
-- vip_count) and its share (vip_amt_rate, vip_count_rate). A blank number leaves its figure at 0. Into
-- ##rptvipsaleanalysis.
CREATE PROCEDURE dbo.pr_rptvipsaleanalysis
    @branch_no varchar(40), @beginDate datetime, @endDate datetime, @numDays varchar(20), @numMonths varchar(20),
    @numCi varchar(20), @numMonths1 varchar(20), @numMonery varchar(20)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @days int, @months int, @ci int, @months1 int, @money numeric(16,4);
    SET @days = CASE WHEN ISNUMERIC(ISNULL(@numDays, '')) = 1 THEN CAST(@numDays AS int) ELSE NULL END;
    SET @months = CASE WHEN ISNUMERIC(ISNULL(@numMonths, '')) = 1 THEN CAST(@numMonths AS int) ELSE NULL END;
    SET @ci = CASE WHEN ISNUMERIC(ISNULL(@numCi, '')) = 1 THEN CAST(@numCi AS int) ELSE NULL END;
    SET @months1 = CASE WHEN ISNUMERIC(ISNULL(@numMonths1, '')) = 1 THEN CAST(@numMonths1 AS int) ELSE NULL END;
    SET @money = CASE WHEN ISNUMERIC(ISNULL(@numMonery, '')) = 1 THEN CAST(@numMonery AS numeric(16,4)) ELSE NULL END;
    IF OBJECT_ID('tempdb..##rptvipsaleanalysis') IS NOT NULL DROP TABLE ##rptvipsaleanalysis;
    SELECT LEFT(a.branch_no, 4) AS branch_no, ISNULL(a.card_id, '') AS card_id, a.flow_no,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #sales
    FROM t_rm_saleflow a WHERE a.oper_date >= @beginDate AND a.oper_date <= @endDate AND a.branch_no LIKE ISNULL(@branch_no, '%');
    SELECT LEFT(ISNULL(v.branch_no, ''), 4) AS branch_no, v.card_id, v.oper_date,
           (SELECT MAX(a.oper_date) FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date <= @endDate) AS last_buy,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date <= @endDate
              AND a.oper_date > DATEADD(month, -ISNULL(@months, 0), @endDate)) AS ci,
           (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
             WHERE a.card_id = v.card_id AND a.oper_date <= @endDate AND a.oper_date > DATEADD(month, -ISNULL(@months1, 0), @endDate)) AS amt
    INTO #members
    FROM t_rm_vip_info v WHERE ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%');
    SELECT b.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info x WHERE x.branch_no = b.branch_no) AS branch_name,
           CAST((SELECT COUNT(1) FROM #members m WHERE m.branch_no = b.branch_no) AS numeric(16,4)) AS vip_qty,
           CAST(CASE WHEN @days IS NULL THEN 0 ELSE (SELECT COUNT(1) FROM #members m WHERE m.branch_no = b.branch_no
                AND (m.last_buy IS NULL OR m.last_buy <= DATEADD(day, -@days, @endDate))) END AS numeric(16,4)) AS vip_lost_qty,
           CAST((SELECT COUNT(1) FROM #members m WHERE m.branch_no = b.branch_no AND m.oper_date >= @beginDate AND m.oper_date <= @endDate) AS numeric(16,4)) AS vip_add_qty,
           CAST(CASE WHEN @ci IS NULL OR @months IS NULL THEN 0 ELSE (SELECT COUNT(1) FROM #members m WHERE m.branch_no = b.branch_no AND m.ci >= @ci) END AS numeric(16,4)) AS vip_setci_qty,
           CAST(CASE WHEN @money IS NULL OR @months1 IS NULL THEN 0 ELSE (SELECT COUNT(1) FROM #members m WHERE m.branch_no = b.branch_no AND ISNULL(m.amt, 0) >= @money) END AS numeric(16,4)) AS vip_setamt_qty,
           CAST(ISNULL((SELECT SUM(amt) FROM #sales s WHERE s.branch_no = b.branch_no), 0) AS numeric(16,4)) AS sum_amt,
           CAST(ISNULL((SELECT SUM(amt) FROM #sales s WHERE s.branch_no = b.branch_no AND s.card_id <> ''), 0) AS numeric(16,4)) AS vip_amt,
           CAST((SELECT COUNT(DISTINCT flow_no) FROM #sales s WHERE s.branch_no = b.branch_no) AS numeric(16,4)) AS sum_count,
           CAST((SELECT COUNT(DISTINCT flow_no) FROM #sales s WHERE s.branch_no = b.branch_no AND s.card_id <> '') AS numeric(16,4)) AS vip_count
    INTO #rows
    FROM (SELECT branch_no FROM #sales UNION SELECT branch_no FROM #members) b;
    SELECT branch_no, branch_name, vip_qty, vip_lost_qty, vip_add_qty, vip_setci_qty, vip_setamt_qty, sum_amt, vip_amt,
           CAST(CASE WHEN sum_amt = 0 THEN 0 ELSE ROUND(vip_amt / sum_amt, 4) END AS numeric(16,4)) AS vip_amt_rate,
           sum_count, vip_count,
           CAST(CASE WHEN sum_count = 0 THEN 0 ELSE ROUND(vip_count / sum_count, 4) END AS numeric(16,4)) AS vip_count_rate
    INTO ##rptvipsaleanalysis
    FROM #rows;
    DROP TABLE #sales;
    DROP TABLE #members;
    DROP TABLE #rows;
END
GO

-- pr_salesman_sales_analysis: per store (LIKE @branch_no) and salesman of the sale (LIKE @sale_man_list) between
-- @from and @to: the days sold on (in_sale_day), amount and amount per such day, receipts (cust_num), quantity
-- (item_num), members served (vip_num), profit (amount less quantity at cost), returned amount (ret_amt), the
-- share of the store's amount (sale_branch_rate), returns over sales (ret_rate), amount and quantity per receipt
-- (cust_price, cust_item_avg) and profit over amount (profit_rate); into ##RptVipSalemanSaleAnalysis.
CREATE PROCEDURE dbo.pr_salesman_sales_analysis
    @from datetime, @to datetime, @branch_no varchar(40), @sale_man_list varchar(400)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipSalemanSaleAnalysis') IS NOT NULL DROP TABLE ##RptVipSalemanSaleAnalysis;
    SELECT LEFT(a.branch_no, 4) AS branch_no, ISNULL(a.sale_man, '') AS sale_id, a.flow_no, ISNULL(a.card_id, '') AS card_id, a.sell_way,
           CONVERT(varchar(10), a.oper_date, 120) AS sale_day,
           CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END AS qty,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -(a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0))
                ELSE a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0) END AS profit
    INTO #lines
    FROM t_rm_saleflow a
    WHERE a.oper_date >= @from AND a.oper_date <= @to AND a.branch_no LIKE ISNULL(@branch_no, '%');
    SELECT branch_no, SUM(amt) AS amt INTO #branch FROM #lines GROUP BY branch_no;
    SELECT l.branch_no, l.sale_id, COUNT(DISTINCT l.sale_day) AS days, SUM(l.amt) AS amt, COUNT(DISTINCT l.flow_no) AS num, SUM(l.qty) AS qty,
           COUNT(DISTINCT CASE WHEN l.card_id <> '' THEN l.card_id END) AS vips, SUM(l.profit) AS profit,
           -SUM(CASE WHEN l.sell_way = 'B' THEN l.amt ELSE 0 END) AS ret, SUM(CASE WHEN l.sell_way = 'B' THEN 0 ELSE l.amt END) AS sold
    INTO #g
    FROM #lines l WHERE l.sale_id LIKE ISNULL(@sale_man_list, '%')
    GROUP BY l.branch_no, l.sale_id;
    SELECT g.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = g.branch_no) AS branch_name,
           g.sale_id, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = g.sale_id) AS sale_name,
           CAST(g.days AS int) AS in_sale_day, CAST(g.amt AS numeric(16,4)) AS sale_amt,
           CAST(CASE WHEN g.days = 0 THEN 0 ELSE g.amt / g.days END AS numeric(16,4)) AS day_sale_amt,
           CAST(g.num AS numeric(16,4)) AS cust_num, CAST(g.qty AS numeric(16,4)) AS item_num, CAST(g.vips AS numeric(16,4)) AS vip_num,
           CAST(g.profit AS numeric(16,4)) AS profit_amt, CAST(g.ret AS numeric(16,4)) AS ret_amt,
           CAST(CASE WHEN ISNULL(b.amt, 0) = 0 THEN 0 ELSE ROUND(g.amt / b.amt, 4) END AS numeric(16,4)) AS sale_branch_rate,
           CAST(CASE WHEN g.sold = 0 THEN 0 ELSE ROUND(g.ret / g.sold, 4) END AS numeric(16,4)) AS ret_rate,
           CAST(CASE WHEN g.num = 0 THEN 0 ELSE g.amt / g.num END AS numeric(16,4)) AS cust_price,
           CAST(CASE WHEN g.num = 0 THEN 0 ELSE g.qty / g.num END AS numeric(16,4)) AS cust_item_avg,
           CAST(CASE WHEN g.amt = 0 THEN 0 ELSE ROUND(g.profit / g.amt, 4) END AS numeric(16,4)) AS profit_rate
    INTO ##RptVipSalemanSaleAnalysis
    FROM #g g LEFT JOIN #branch b ON b.branch_no = g.branch_no;
    DROP TABLE #lines;
    DROP TABLE #branch;
    DROP TABLE #g;
END
GO

-- pr_vip_sale_target_analyse: the salesmen's targets (t_vip_saleman_target) of the kind @plan_type ('W' whole
-- sales, 'B' a brand, 'C' a class, 'I' an item, the project LIKE @project_no when given) and time type
-- @time_type ('d' a day 'yyyy-MM-dd', 'w' the week starting on that day, 'm' a month 'yyyy-MM') whose period
-- starts between @from and @to, of a store LIKE @branch_no and a salesman LIKE @sale_id: the target amount and
-- profit beside what the salesman sold in that store in the period (of that project), amount and profit (amount
-- less quantity at cost), with the share reached; into ##RptVipSaleManSalePlanAnalysis.
CREATE PROCEDURE dbo.pr_vip_sale_target_analyse
    @from datetime, @to datetime, @time_type varchar(10), @branch_no varchar(40), @sale_id varchar(40), @plan_type varchar(10), @project_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipSaleManSalePlanAnalysis') IS NOT NULL DROP TABLE ##RptVipSaleManSalePlanAnalysis;
    SELECT t.*, CONVERT(datetime, CASE LOWER(t.time_type) WHEN 'm' THEN LEFT(t.plan_time, 7) + '-01' ELSE LEFT(t.plan_time, 10) END) AS p_begin
    INTO #targets
    FROM t_vip_saleman_target t
    WHERE LOWER(ISNULL(t.time_type, '')) = LOWER(ISNULL(@time_type, '')) AND ISNULL(t.plan_type, '') = ISNULL(@plan_type, '')
      AND ISNULL(t.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(t.sale_id, '') LIKE ISNULL(@sale_id, '%')
      AND (@project_no IS NULL OR ISNULL(t.project_no, '') LIKE @project_no);
    DELETE FROM #targets WHERE p_begin < CONVERT(datetime, CONVERT(varchar(10), @from, 120)) OR p_begin > @to;
    SELECT t.time_type, t.plan_time, t.branch_no, ISNULL(t.branch_name, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = t.branch_no)) AS branch_name,
           t.sale_id, ISNULL(t.sale_name, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = t.sale_id)) AS sale_name,
           t.plan_type, t.project_no, t.project_name, CAST(ISNULL(t.total_money, 0) AS numeric(16,4)) AS total_money,
           CAST(ISNULL(t.total_profit, 0) AS numeric(16,4)) AS total_profit, t.memo,
           CAST(ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                 FROM t_rm_saleflow a INNER JOIN t_bd_item_info i ON i.item_no = a.item_no
                 WHERE a.sale_man = t.sale_id AND a.branch_no LIKE ISNULL(t.branch_no, '') + '%' AND a.oper_date >= t.p_begin
                   AND a.oper_date < CASE LOWER(t.time_type) WHEN 'm' THEN DATEADD(month, 1, t.p_begin) WHEN 'w' THEN DATEADD(day, 7, t.p_begin) ELSE DATEADD(day, 1, t.p_begin) END
                   AND (t.plan_type = 'W' OR (t.plan_type = 'I' AND a.item_no = t.project_no) OR (t.plan_type = 'B' AND i.item_brand = t.project_no)
                        OR (t.plan_type = 'C' AND i.item_clsno LIKE t.project_no + '%'))), 0) AS numeric(16,4)) AS complete_money,
           CAST(ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -(a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0)) ELSE a.sale_money - a.sale_qnty * ISNULL(a.cost_price, 0) END)
                 FROM t_rm_saleflow a INNER JOIN t_bd_item_info i ON i.item_no = a.item_no
                 WHERE a.sale_man = t.sale_id AND a.branch_no LIKE ISNULL(t.branch_no, '') + '%' AND a.oper_date >= t.p_begin
                   AND a.oper_date < CASE LOWER(t.time_type) WHEN 'm' THEN DATEADD(month, 1, t.p_begin) WHEN 'w' THEN DATEADD(day, 7, t.p_begin) ELSE DATEADD(day, 1, t.p_begin) END
                   AND (t.plan_type = 'W' OR (t.plan_type = 'I' AND a.item_no = t.project_no) OR (t.plan_type = 'B' AND i.item_brand = t.project_no)
                        OR (t.plan_type = 'C' AND i.item_clsno LIKE t.project_no + '%'))), 0) AS numeric(16,4)) AS complete_profit
    INTO #rows
    FROM #targets t;
    SELECT time_type, plan_time, branch_no, branch_name, sale_id, sale_name, plan_type, project_no, project_name,
           total_money, complete_money, CAST(CASE WHEN total_money = 0 THEN 0 ELSE ROUND(complete_money / total_money, 4) END AS numeric(16,4)) AS complete_money_rate,
           total_profit, complete_profit, CAST(CASE WHEN total_profit = 0 THEN 0 ELSE ROUND(complete_profit / total_profit, 4) END AS numeric(16,4)) AS complete_profit_rate,
           memo
    INTO ##RptVipSaleManSalePlanAnalysis
    FROM #rows;
    DROP TABLE #targets;
    DROP TABLE #rows;
END
GO

-- pr_vip_gmoperid_freq: the buying frequency of each salesman's members (salesman LIKE @sale_id) between
-- @beginDate and @endDate, as Vip/RptVipPurchaseFrequencyFSumAppService.cs computes it for all members: receipts
-- per buying member (num_freq) and the members at or above it (num_card_g) and below it (num_card_d); and the same
-- for all the members of the salesman's store (num_branch_freq, num_branch_g, num_branch_d). Into
-- ##RptVipPurchaseFrequency.
CREATE PROCEDURE dbo.pr_vip_gmoperid_freq
    @beginDate datetime, @endDate datetime, @sale_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipPurchaseFrequency') IS NOT NULL DROP TABLE ##RptVipPurchaseFrequency;
    SELECT a.card_id, ISNULL(v.sale_id, '') AS sale_id, ISNULL(v.branch_no, '') AS branch_no, COUNT(DISTINCT a.flow_no) AS buys
    INTO #buys
    FROM t_rm_saleflow a INNER JOIN t_rm_vip_info v ON v.card_id = a.card_id
    WHERE a.oper_date >= @beginDate AND a.oper_date <= @endDate
    GROUP BY a.card_id, v.sale_id, v.branch_no;
    SELECT s.sale_id, s.sale_name, s.branch_no,
           CAST(CASE WHEN COUNT(b.card_id) = 0 THEN 0 ELSE SUM(b.buys) * 1.0 / COUNT(b.card_id) END AS numeric(16,2)) AS num_freq,
           CAST((SELECT CASE WHEN COUNT(1) = 0 THEN 0 ELSE SUM(x.buys) * 1.0 / COUNT(1) END FROM #buys x WHERE x.branch_no = s.branch_no) AS numeric(16,2)) AS num_branch_freq
    INTO #freq
    FROM t_rm_saleman s LEFT JOIN #buys b ON b.sale_id = s.sale_id
    WHERE s.sale_id LIKE ISNULL(@sale_id, '%')
    GROUP BY s.sale_id, s.sale_name, s.branch_no;
    SELECT f.sale_id, f.sale_name, f.num_freq,
           (SELECT COUNT(1) FROM #buys x WHERE x.sale_id = f.sale_id AND x.buys >= f.num_freq) AS num_card_g,
           (SELECT COUNT(1) FROM #buys x WHERE x.sale_id = f.sale_id AND x.buys < f.num_freq) AS num_card_d,
           f.num_branch_freq,
           (SELECT COUNT(1) FROM #buys x WHERE x.branch_no = f.branch_no AND x.buys >= f.num_branch_freq) AS num_branch_g,
           (SELECT COUNT(1) FROM #buys x WHERE x.branch_no = f.branch_no AND x.buys < f.num_branch_freq) AS num_branch_d
    INTO ##RptVipPurchaseFrequency
    FROM #freq f;
    DROP TABLE #buys;
    DROP TABLE #freq;
END
GO

-- pr_certificate_use_analysis: per coupon kind (t_rm_giftcert_baseinfo: cert_code LIKE @gift_type_id, its type
-- cert_type = @type_flag when given) of the coupons of plans LIKE @vmplan_no: the coupons handed out between
-- @from and @to (send_num, by oper_date) and used then (use_num: status '3', by pay_date), the amount used
-- (use_amt) and the sales of the receipts they were used on (sale_amt), the stores they were used in
-- (branch_num), the members they went to (send_cust_num), who used them (use_cust_num) and who did not
-- (notuse_vip_num). A kind limited to a class (cert_clsno) is a class coupon (limit_goods 1, limit_goodstype 'C').
-- Into ##RptVipGiftCertificateUseAnalysis.
CREATE PROCEDURE dbo.pr_certificate_use_analysis
    @from datetime, @to datetime, @gift_type_id varchar(40), @type_flag varchar(10), @vmplan_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipGiftCertificateUseAnalysis') IS NOT NULL DROP TABLE ##RptVipGiftCertificateUseAnalysis;
    SELECT c.* INTO #certs FROM t_rm_gift_certificate c
    WHERE ISNULL(c.cert_code, '') LIKE ISNULL(@gift_type_id, '%') AND ISNULL(c.plan_no, '') LIKE ISNULL(@vmplan_no, '%')
      AND ((c.oper_date >= @from AND c.oper_date <= @to) OR (c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to));
    SELECT b.cert_code AS gifttype_id, b.memo AS gifttype_name,
           CASE WHEN ISNULL(b.cert_clsno, '') = '' THEN '0' ELSE '1' END AS limit_goods,
           CASE WHEN ISNULL(b.cert_clsno, '') = '' THEN '' ELSE 'C' END AS limit_goodstype,
           CAST((SELECT COUNT(1) FROM #certs c WHERE c.cert_code = b.cert_code AND c.oper_date >= @from AND c.oper_date <= @to) AS numeric(16,4)) AS send_num,
           CAST((SELECT COUNT(1) FROM #certs c WHERE c.cert_code = b.cert_code AND c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to) AS numeric(16,4)) AS use_num,
           CAST(ISNULL((SELECT SUM(c.gift_money) FROM #certs c WHERE c.cert_code = b.cert_code AND c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to), 0) AS numeric(16,4)) AS use_amt,
           CAST(ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
                  WHERE a.flow_no IN (SELECT c.flow_no FROM #certs c WHERE c.cert_code = b.cert_code AND c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to)), 0) AS numeric(16,4)) AS sale_amt,
           CAST((SELECT COUNT(DISTINCT c.pay_branch) FROM #certs c WHERE c.cert_code = b.cert_code AND c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to) AS numeric(16,4)) AS branch_num,
           CAST((SELECT COUNT(DISTINCT c.card_id) FROM #certs c WHERE c.cert_code = b.cert_code AND ISNULL(c.card_id, '') <> '' AND c.oper_date >= @from AND c.oper_date <= @to) AS numeric(16,4)) AS send_cust_num,
           CAST((SELECT COUNT(DISTINCT c.card_id) FROM #certs c WHERE c.cert_code = b.cert_code AND ISNULL(c.card_id, '') <> '' AND c.status = '3' AND c.pay_date >= @from AND c.pay_date <= @to) AS numeric(16,4)) AS use_cust_num,
           CAST((SELECT COUNT(DISTINCT c.card_id) FROM #certs c WHERE c.cert_code = b.cert_code AND ISNULL(c.card_id, '') <> '' AND c.oper_date >= @from AND c.oper_date <= @to
                   AND NOT EXISTS (SELECT 1 FROM #certs u WHERE u.cert_code = c.cert_code AND u.card_id = c.card_id AND u.status = '3')) AS numeric(16,4)) AS notuse_vip_num
    INTO ##RptVipGiftCertificateUseAnalysis
    FROM t_rm_giftcert_baseinfo b
    WHERE b.cert_code LIKE ISNULL(@gift_type_id, '%') AND (ISNULL(@type_flag, '') = '' OR b.cert_type = @type_flag)
      AND EXISTS (SELECT 1 FROM #certs c WHERE c.cert_code = b.cert_code);
    DROP TABLE #certs;
END
GO

-- pr_rm_vgsheet_query: the members a repurchase plan (t_vip_repurchase_plan_master, @plan_no; '' or NULL all
-- plans) reached: members of a store LIKE @branch_no, card id, card number and card type LIKE the given patterns,
-- who bought in the plan's period and between @beginDate and @endDate at least purchase_num times (1 when not
-- set) for at least chk_amt (0 when not set): plan, member, phone, area (live_place), amount (pay_nums) and
-- receipts (consume_count) as text, and whether the plan's coupons went to them (is_send 是/否, LIKE @isSend).
-- Into ##RptVGSheetQuery.
CREATE PROCEDURE dbo.pr_rm_vgsheet_query
    @plan_no varchar(40), @branch_no varchar(40), @card_id varchar(40), @card_no varchar(40), @card_type varchar(40),
    @beginDate datetime, @endDate datetime, @isSend nvarchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVGSheetQuery') IS NOT NULL DROP TABLE ##RptVGSheetQuery;
    SELECT p.plan_no, p.plan_name, p.begin_date, p.end_date, v.card_id, v.card_no, v.vip_name, v.mobile AS phone, v.live_place AS pay_area, v.card_type,
           ISNULL(p.purchase_num, 1) AS need_num, ISNULL(p.chk_amt, 0) AS need_amt,
           (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date >= ISNULL(p.begin_date, @beginDate)
              AND a.oper_date <= ISNULL(p.end_date, @endDate) AND a.oper_date >= @beginDate AND a.oper_date <= @endDate) AS buys,
           ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
              WHERE a.card_id = v.card_id AND a.oper_date >= ISNULL(p.begin_date, @beginDate) AND a.oper_date <= ISNULL(p.end_date, @endDate)
                AND a.oper_date >= @beginDate AND a.oper_date <= @endDate), 0) AS amt,
           CASE WHEN EXISTS (SELECT 1 FROM t_rm_gift_certificate c WHERE c.plan_no = p.plan_no AND c.card_id = v.card_id) THEN N'是' ELSE N'否' END AS is_send
    INTO #reached
    FROM t_vip_repurchase_plan_master p CROSS JOIN t_rm_vip_info v
    WHERE (ISNULL(@plan_no, '') = '' OR p.plan_no = @plan_no)
      AND ISNULL(v.branch_no, '') LIKE ISNULL(@branch_no, '%') AND v.card_id LIKE ISNULL(@card_id, '%')
      AND ISNULL(v.card_no, '') LIKE ISNULL(@card_no, '%') AND ISNULL(v.card_type, '') LIKE ISNULL(@card_type, '%')
      AND (ISNULL(p.vip_type, '') = '' OR p.vip_type = v.card_type);
    SELECT plan_no, plan_name, card_no, vip_name, begin_date, end_date, phone, pay_area,
           CONVERT(varchar(30), CAST(amt AS numeric(16,2))) AS pay_nums, card_id, CONVERT(varchar(30), buys) AS consume_count, is_send, card_type
    INTO ##RptVGSheetQuery
    FROM #reached
    WHERE buys > 0 AND buys >= need_num AND amt >= need_amt AND is_send LIKE ISNULL(@isSend, '%');
    DROP TABLE #reached;
END
GO

-- pr_rm_vipsave_plan: what stored value brings (@rpt_type '0', the only kind asked for): of the recharges between
-- @begin_date and @end_date (t_rm_vip_savelist oper_type '4', db_flag 1) at stores LIKE @branch_no of an area LIKE
-- @branch_area, by operators LIKE @oper_id, on cards of a type LIKE @card_type: the amount and count recharged and
-- the amount per recharge; what the recharging members bought in the period (sale_amt, receipts sale_cnt, amount
-- per receipt sale_avg) and paid with stored value (consum_amt and consum_cnt: ledger oper_type '5', each with its
-- sign), the stored-value share of the recharge and of the receipts as percent text (consum_per, consum_cnt_per),
-- the stored-value amount per payment (consum_avg) and the rest of the buying per receipt (other_avg). One row
-- into ##RptVipSavePlanReserveAnalysis.
CREATE PROCEDURE dbo.pr_rm_vipsave_plan
    @begin_date datetime, @end_date datetime, @branch_no varchar(40), @oper_id varchar(40), @card_type varchar(40),
    @branch_area varchar(40), @rpt_type varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @recharge numeric(16,4), @recharge_cnt int, @sale numeric(16,4), @sale_cnt int, @consum numeric(16,4), @consum_cnt int;
    IF OBJECT_ID('tempdb..##RptVipSavePlanReserveAnalysis') IS NOT NULL DROP TABLE ##RptVipSavePlanReserveAnalysis;
    SELECT s.card_id, s.consum_amt
    INTO #recharges
    FROM t_rm_vip_savelist s
         LEFT JOIN t_rm_vip_info v ON v.card_id = s.card_id
         LEFT JOIN t_bd_branch_info b ON b.branch_no = LEFT(s.branch_no, 4)
    WHERE s.oper_type = '4' AND s.db_flag = 1 AND s.ope_date >= @begin_date AND s.ope_date <= @end_date
      AND ISNULL(s.branch_no, '') LIKE ISNULL(@branch_no, '%') AND ISNULL(s.oper_id, '') LIKE ISNULL(@oper_id, '%')
      AND ISNULL(v.card_type, '') LIKE ISNULL(@card_type, '%') AND ISNULL(b.branch_clsno, '') LIKE ISNULL(@branch_area, '%');
    SELECT @recharge = ISNULL(SUM(consum_amt), 0), @recharge_cnt = COUNT(1) FROM #recharges;
    SELECT @sale = ISNULL(SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END), 0), @sale_cnt = COUNT(DISTINCT a.flow_no)
    FROM t_rm_saleflow a WHERE a.oper_date >= @begin_date AND a.oper_date <= @end_date AND a.card_id IN (SELECT card_id FROM #recharges);
    SELECT @consum = ISNULL(SUM(s.consum_amt * s.db_flag), 0), @consum_cnt = COUNT(1)
    FROM t_rm_vip_savelist s WHERE s.oper_type = '5' AND s.ope_date >= @begin_date AND s.ope_date <= @end_date AND s.card_id IN (SELECT card_id FROM #recharges);
    SELECT CAST(@recharge AS numeric(16,4)) AS recharge_amt, @recharge_cnt AS recharge_cnt,
           CAST(CASE WHEN @recharge_cnt = 0 THEN 0 ELSE @recharge / @recharge_cnt END AS numeric(16,4)) AS recharge_avg,
           CAST(@sale AS numeric(16,4)) AS sale_amt, CAST(@consum AS numeric(16,4)) AS consum_amt,
           CONVERT(varchar(20), CAST(CASE WHEN @recharge = 0 THEN 0 ELSE @consum * 100 / @recharge END AS numeric(16,2))) + '%' AS consum_per,
           @sale_cnt AS sale_cnt, @consum_cnt AS consum_cnt,
           CONVERT(varchar(20), CAST(CASE WHEN @sale_cnt = 0 THEN 0 ELSE @consum_cnt * 100.0 / @sale_cnt END AS numeric(16,2))) + '%' AS consum_cnt_per,
           CAST(CASE WHEN @sale_cnt = 0 THEN 0 ELSE @sale / @sale_cnt END AS numeric(16,4)) AS sale_avg,
           CAST(CASE WHEN @consum_cnt = 0 THEN 0 ELSE @consum / @consum_cnt END AS numeric(16,4)) AS consum_avg,
           CAST(CASE WHEN @sale_cnt = 0 THEN 0 ELSE (@sale - @consum) / @sale_cnt END AS numeric(16,4)) AS other_avg
    INTO ##RptVipSavePlanReserveAnalysis;
    DROP TABLE #recharges;
END
GO

-- pr_vip_analysis_of_consumption: the members' part of each store's sales between @from and @to (stores LIKE
-- @branch_no) of the items of a class, brand, code LIKE the patterns and a name containing @item_name ('' all),
-- members in baby stages between @babyage_from and @babyage_to (stage codes; '' leaves that side open): the
-- members who bought anything there (sum_vipnum) and these items (sale_vipnum), the amount, quantity and receipts
-- in all and of members (sum_saleamt/vip_saleamt, sum_salenum/vip_salenum, sum_tradnum/vip_tradnum), the amount
-- per receipt in all and of members (sum_sheetprice, vip_sheetprice) and the members whose card is of the store
-- (branch_vipqty). Into ##RptVipConsumeAnalysis.
CREATE PROCEDURE dbo.pr_vip_analysis_of_consumption
    @from datetime, @to datetime, @branch_no varchar(40), @babyage_from varchar(40), @babyage_to varchar(40),
    @item_clsno varchar(40), @item_brandno varchar(40), @item_no varchar(40), @item_name nvarchar(200)
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..##RptVipConsumeAnalysis') IS NOT NULL DROP TABLE ##RptVipConsumeAnalysis;
    SELECT LEFT(a.branch_no, 4) AS branch_no, ISNULL(a.card_id, '') AS card_id, a.flow_no,
           CASE WHEN ISNULL(b.item_clsno, '') LIKE ISNULL(@item_clsno, '%') AND ISNULL(b.item_brand, '') LIKE ISNULL(@item_brandno, '%')
                     AND a.item_no LIKE ISNULL(@item_no, '%') AND ISNULL(b.item_name, '') LIKE '%' + ISNULL(@item_name, '') + '%' THEN 1 ELSE 0 END AS hit,
           CASE WHEN ISNULL(a.card_id, '') = '' THEN NULL ELSE dbo.fn_vip_baby_section(m.birth_flag, m.baby_birthday, m.pre_birthdate, @to) END AS section_id,
           CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END AS qty,
           CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
    INTO #lines
    FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
         LEFT JOIN t_rm_vip_info_spec_mombaby m ON m.card_id = a.card_id
    WHERE a.oper_date >= @from AND a.oper_date <= @to AND a.branch_no LIKE ISNULL(@branch_no, '%');
    UPDATE #lines SET card_id = '' WHERE card_id <> ''
        AND ((ISNULL(@babyage_from, '') <> '' AND section_id < @babyage_from) OR (ISNULL(@babyage_to, '') <> '' AND section_id > @babyage_to));
    SELECT l.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = l.branch_no) AS branch_name,
           CAST(COUNT(DISTINCT CASE WHEN l.card_id <> '' THEN l.card_id END) AS numeric(16,4)) AS sum_vipnum,
           CAST(COUNT(DISTINCT CASE WHEN l.card_id <> '' AND l.hit = 1 THEN l.card_id END) AS numeric(16,4)) AS sale_vipnum,
           CAST(SUM(CASE WHEN l.hit = 1 THEN l.amt ELSE 0 END) AS numeric(16,4)) AS sum_saleamt,
           CAST(SUM(CASE WHEN l.hit = 1 AND l.card_id <> '' THEN l.amt ELSE 0 END) AS numeric(16,4)) AS vip_saleamt,
           CAST(SUM(CASE WHEN l.hit = 1 THEN l.qty ELSE 0 END) AS numeric(16,4)) AS sum_salenum,
           CAST(SUM(CASE WHEN l.hit = 1 AND l.card_id <> '' THEN l.qty ELSE 0 END) AS numeric(16,4)) AS vip_salenum,
           CAST(COUNT(DISTINCT CASE WHEN l.hit = 1 THEN l.flow_no END) AS numeric(16,4)) AS sum_tradnum,
           CAST(COUNT(DISTINCT CASE WHEN l.hit = 1 AND l.card_id <> '' THEN l.flow_no END) AS numeric(16,4)) AS vip_tradnum,
           CAST((SELECT COUNT(1) FROM t_rm_vip_info v WHERE v.branch_no = l.branch_no) AS numeric(16,4)) AS branch_vipqty
    INTO #rows
    FROM #lines l GROUP BY l.branch_no;
    SELECT branch_no, branch_name, sum_vipnum, sale_vipnum, sum_saleamt, vip_saleamt, sum_salenum, vip_salenum, sum_tradnum, vip_tradnum,
           CAST(CASE WHEN sum_tradnum = 0 THEN 0 ELSE sum_saleamt / sum_tradnum END AS numeric(16,4)) AS sum_sheetprice,
           CAST(CASE WHEN vip_tradnum = 0 THEN 0 ELSE vip_saleamt / vip_tradnum END AS numeric(16,4)) AS vip_sheetprice,
           branch_vipqty
    INTO ##RptVipConsumeAnalysis
    FROM #rows;
    DROP TABLE #lines;
    DROP TABLE #rows;
END
GO

-- pr_rpt_vip_portrait_analysis: one section of the member portrait of @card_id (Vip/RptVipPortraitAnalysis
-- AppService.2.cs) between @beginDate and @endDate, by @rpt_id: 'portrait_base' the member's card and person,
-- type, store, salesman and the period's receipts, amount, amount per receipt and latest purchase;
-- 'portrait_sale' the items, top-level classes and brands the member bought most in the period (flag item, cls,
-- brand; ten each by amount): code, name, quantity, amount, receipts; 'portrait_acc' the points now (acc_num less
-- dec_num) and earned in all, the period's recharges and stored-value payments and the count cards held.
-- @message says when the card is not a member's.
CREATE PROCEDURE dbo.pr_rpt_vip_portrait_analysis
    @rpt_id varchar(50), @card_id varchar(40), @beginDate datetime, @endDate datetime, @message varchar(2000) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @message = '';
    IF NOT EXISTS (SELECT 1 FROM t_rm_vip_info WHERE card_id = @card_id)
        SET @message = '会员卡号不存在！';
    IF @rpt_id = 'portrait_base'
    BEGIN
        SELECT v.card_id, v.card_no, v.vip_name, v.vip_sex, v.birthday, v.mobile, v.card_type,
               (SELECT TOP 1 type_name FROM t_rm_vip_type t WHERE t.type_id = v.card_type) AS type_name,
               v.branch_no, (SELECT TOP 1 branch_name FROM t_bd_branch_info b WHERE b.branch_no = v.branch_no) AS branch_name,
               v.vip_start_date, v.sale_id, (SELECT TOP 1 sale_name FROM t_rm_saleman s WHERE s.sale_id = v.sale_id) AS sale_name,
               (SELECT COUNT(DISTINCT a.flow_no) FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date >= @beginDate AND a.oper_date <= @endDate) AS consume_num,
               CAST(ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) FROM t_rm_saleflow a
                            WHERE a.card_id = v.card_id AND a.oper_date >= @beginDate AND a.oper_date <= @endDate), 0) AS numeric(16,4)) AS consume_amt,
               CAST(ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) / NULLIF(COUNT(DISTINCT a.flow_no), 0)
                            FROM t_rm_saleflow a WHERE a.card_id = v.card_id AND a.oper_date >= @beginDate AND a.oper_date <= @endDate), 0) AS numeric(16,4)) AS avg_amt,
               (SELECT MAX(a.oper_date) FROM t_rm_saleflow a WHERE a.card_id = v.card_id) AS last_consume_date
        FROM t_rm_vip_info v WHERE v.card_id = @card_id;
    END
    ELSE IF @rpt_id = 'portrait_sale'
    BEGIN
        SELECT a.item_no, ISNULL(LEFT(b.item_clsno, 2), '') AS cls, ISNULL(b.item_brand, '') AS brand, a.flow_no,
               CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END AS qty,
               CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END AS amt
        INTO #lines
        FROM t_rm_saleflow a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
        WHERE a.card_id = @card_id AND a.oper_date >= @beginDate AND a.oper_date <= @endDate;
        SELECT flag, code, name, sale_qty, sale_amt, sale_num FROM (
            SELECT 'item' AS flag, l.item_no AS code, (SELECT TOP 1 item_name FROM t_bd_item_info i WHERE i.item_no = l.item_no) AS name,
                   CAST(SUM(l.qty) AS numeric(16,4)) AS sale_qty, CAST(SUM(l.amt) AS numeric(16,4)) AS sale_amt, COUNT(DISTINCT l.flow_no) AS sale_num,
                   ROW_NUMBER() OVER (ORDER BY SUM(l.amt) DESC, l.item_no) AS seq
            FROM #lines l GROUP BY l.item_no
            UNION ALL
            SELECT 'cls', l.cls, (SELECT TOP 1 item_clsname FROM t_bd_item_cls c WHERE c.item_clsno = l.cls),
                   CAST(SUM(l.qty) AS numeric(16,4)), CAST(SUM(l.amt) AS numeric(16,4)), COUNT(DISTINCT l.flow_no),
                   ROW_NUMBER() OVER (ORDER BY SUM(l.amt) DESC, l.cls)
            FROM #lines l GROUP BY l.cls
            UNION ALL
            SELECT 'brand', l.brand, (SELECT TOP 1 item_brandname FROM t_bd_item_brand d WHERE d.item_brand = l.brand),
                   CAST(SUM(l.qty) AS numeric(16,4)), CAST(SUM(l.amt) AS numeric(16,4)), COUNT(DISTINCT l.flow_no),
                   ROW_NUMBER() OVER (ORDER BY SUM(l.amt) DESC, l.brand)
            FROM #lines l GROUP BY l.brand) x
        WHERE seq <= 10
        ORDER BY flag, seq;
        DROP TABLE #lines;
    END
    ELSE IF @rpt_id = 'portrait_acc'
    BEGIN
        SELECT v.card_id, CAST(ISNULL(v.acc_num, 0) - ISNULL(v.dec_num, 0) AS numeric(16,4)) AS acc_num, CAST(ISNULL(v.acc_num, 0) AS numeric(16,4)) AS sum_acc_num,
               CAST(ISNULL((SELECT SUM(s.consum_amt) FROM t_rm_vip_savelist s WHERE s.card_id = v.card_id AND s.oper_type = '4' AND s.db_flag = 1
                            AND s.ope_date >= @beginDate AND s.ope_date <= @endDate), 0) AS numeric(16,4)) AS save_amt,
               CAST(ISNULL((SELECT SUM(s.consum_amt * s.db_flag) FROM t_rm_vip_savelist s WHERE s.card_id = v.card_id AND s.oper_type = '5'
                            AND s.ope_date >= @beginDate AND s.ope_date <= @endDate), 0) AS numeric(16,4)) AS consum_amt,
               (SELECT COUNT(1) FROM t_rm_vip_stored st WHERE st.card_id = v.card_id AND st.approve_flag = '1') AS stored_num
        FROM t_rm_vip_info v WHERE v.card_id = @card_id;
    END
    ELSE
        SET @message = '未知的画像项目：' + ISNULL(@rpt_id, '');
END
GO

-- pr_vip_plus_iteminfo_update: keeps the plus-price items (t_rm_vip_plus_iteminfo) in step with the member
-- plus-price plan @sheet_no (Vip/PLAppService.cs). @update_type '1' (plan approved): the plan's items with their
-- plus price and the plan's period replace what the plan gave before; '2' (plan stopped): the plan's items go;
-- '3' (one line stopped): the item of the plan line @flow_id goes.
CREATE PROCEDURE dbo.pr_vip_plus_iteminfo_update
    @sheet_no varchar(40), @flow_id numeric(18,0), @update_type char(1)
AS
BEGIN
    SET NOCOUNT ON;
    IF @update_type = '1'
    BEGIN
        DELETE FROM t_rm_vip_plus_iteminfo WHERE sheet_no = @sheet_no;
        INSERT INTO t_rm_vip_plus_iteminfo (sheet_no, item_no, plus_price, start_date, end_date, oper_date)
        SELECT d.sheet_no, d.item_no, MAX(d.plus_price), MAX(m.start_date), MAX(m.end_date), GETDATE()
        FROM t_rm_vip_plusdetail d INNER JOIN t_rm_vip_plusmaster m ON m.sheet_no = d.sheet_no
        WHERE d.sheet_no = @sheet_no AND ISNULL(d.item_no, '') <> ''
        GROUP BY d.sheet_no, d.item_no;
    END
    ELSE IF @update_type = '2'
        DELETE FROM t_rm_vip_plus_iteminfo WHERE sheet_no = @sheet_no;
    ELSE IF @update_type = '3'
        DELETE FROM t_rm_vip_plus_iteminfo
        WHERE sheet_no = @sheet_no AND item_no IN (SELECT item_no FROM t_rm_vip_plusdetail WHERE sheet_no = @sheet_no AND flow_id = @flow_id);
END
GO

-- pr_sale_man_plan_compute: the month's commissions of a salesman (@sale_id; '' or NULL all salesmen of the store
-- @branch_no) for @year-@month (month_date 'yyyy-MM') into t_vip_saleman_deduct_result, replacing that month's
-- rows. Per commission rule of the salesman (t_vip_saleman_deduct_set, or the store's rules, sale_id the store,
-- when he has none): the month's figure (current_sum) is, by the rule type's way (t_vip_saleman_deduct_type):
-- '0' (an amount per member) the cards he made that month, '1' (a rate per member) what his members bought that
-- month, else (a fixed amount) what he sold that month; a figure under min_sale earns nothing; the tier
-- (t_vip_saleman_deduct_detail of the rule) is the one whose start_goal..end_goal holds the figure (with
-- ladder_flag '0' the first tier), and the commission (deduct_amt) is the figure times the tier's rate, or the
-- rate itself for a fixed amount. @oper_id is who ran it.
CREATE PROCEDURE dbo.pr_sale_man_plan_compute
    @sale_id varchar(40), @branch_no varchar(40), @year varchar(4), @month varchar(2), @oper_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from datetime, @to datetime, @month_date varchar(10);
    SET @month_date = @year + '-' + RIGHT('0' + @month, 2);
    SET @from = CONVERT(datetime, @month_date + '-01');
    SET @to = DATEADD(month, 1, @from);
    SELECT s.sale_id INTO #men FROM t_rm_saleman s
    WHERE (ISNULL(@sale_id, '') <> '' AND s.sale_id = @sale_id) OR (ISNULL(@sale_id, '') = '' AND ISNULL(s.branch_no, '') LIKE ISNULL(@branch_no, '') + '%');
    DELETE FROM t_vip_saleman_deduct_result WHERE month_date = @month_date AND sale_id IN (SELECT sale_id FROM #men);
    SELECT m.sale_id, d.deduct_no, ISNULL(t.deduct_way, d.deduct_way) AS deduct_way, ISNULL(d.ladder_flag, '0') AS ladder_flag,
           ISNULL(d.saleplan_flag, '0') AS saleplan_flag, d.saleplan_id, d.sale_id AS rule_owner,
           CAST(CASE WHEN ISNUMERIC(ISNULL(d.min_sale, '')) = 1 THEN d.min_sale ELSE '0' END AS numeric(16,4)) AS min_sale,
           CAST(CASE ISNULL(t.deduct_way, d.deduct_way)
                WHEN '0' THEN (SELECT COUNT(1) FROM t_rm_vip_info v WHERE v.sale_id = m.sale_id AND v.oper_date >= @from AND v.oper_date < @to)
                WHEN '1' THEN ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                                      FROM t_rm_saleflow a INNER JOIN t_rm_vip_info v ON v.card_id = a.card_id
                                      WHERE v.sale_id = m.sale_id AND a.oper_date >= @from AND a.oper_date < @to), 0)
                ELSE ISNULL((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
                             FROM t_rm_saleflow a WHERE a.sale_man = m.sale_id AND a.oper_date >= @from AND a.oper_date < @to), 0) END AS numeric(16,4)) AS current_sum
    INTO #rules
    FROM #men m
         INNER JOIN t_vip_saleman_deduct_set d ON d.sale_id = m.sale_id
              OR (d.sale_id = (SELECT TOP 1 branch_no FROM t_rm_saleman x WHERE x.sale_id = m.sale_id)
                  AND NOT EXISTS (SELECT 1 FROM t_vip_saleman_deduct_set o WHERE o.sale_id = m.sale_id))
         LEFT JOIN t_vip_saleman_deduct_type t ON t.deduct_no = d.deduct_no;
    INSERT INTO t_vip_saleman_deduct_result (sale_id, month_date, deduct_no, ladder_flag, saleplan_flag, saleplan_id, start_goal, end_goal,
                                             current_sum, deduct_num, deduct_rate, deduct_amt)
    SELECT r.sale_id, @month_date, r.deduct_no, r.ladder_flag, r.saleplan_flag, r.saleplan_id,
           CAST(CASE WHEN ISNUMERIC(ISNULL(g.start_goal, '')) = 1 THEN g.start_goal ELSE '0' END AS numeric(16,4)),
           CAST(CASE WHEN ISNUMERIC(ISNULL(g.end_goal, '')) = 1 THEN g.end_goal ELSE '0' END AS numeric(16,4)),
           r.current_sum, r.current_sum, ISNULL(g.deduct_rate, 0),
           CASE WHEN r.current_sum < r.min_sale OR g.flow_id IS NULL THEN 0
                WHEN r.deduct_way IN ('0', '1') THEN r.current_sum * ISNULL(g.deduct_rate, 0) ELSE ISNULL(g.deduct_rate, 0) END
    FROM #rules r
         LEFT JOIN t_vip_saleman_deduct_detail g ON g.flow_id = (
             SELECT TOP 1 x.flow_id FROM t_vip_saleman_deduct_detail x
             WHERE x.deduct_no = r.deduct_no AND x.sale_id = r.rule_owner
               AND (r.ladder_flag = '0' OR (r.current_sum >= CAST(CASE WHEN ISNUMERIC(ISNULL(x.start_goal, '')) = 1 THEN x.start_goal ELSE '0' END AS numeric(16,4))
                    AND (ISNUMERIC(ISNULL(x.end_goal, '')) = 0 OR r.current_sum < CAST(x.end_goal AS numeric(16,4)))))
             ORDER BY x.flow_id);
    DROP TABLE #men;
    DROP TABLE #rules;
END
GO

-- pr_vip_marketing_group_vip_fetch: the members of a member group (Vip/VipMarketingGroupAppService.cs): those
-- meeting every filter of the group (t_vip_marketing_group_detail): 0002 the card type, 0013 the salesman (one
-- code each), 0010 the card's store, 0016/0017 bought / bought nothing in the stores, 0020/0023 the items,
-- 0021/0024 the classes, 0022/0025 the brands, 0029 bought the brands (codes separated by ';'; a purchase filter
-- counts the purchases between value_text_from and value_text_to when given). Members of the login store only
-- when stored value is managed by area (@is_vip_manage_by_area '1') and the store is not a head office (trade type
-- '0'); a salesman logged in (@sale_flag '1') sees his own members. By @flag: '1' the members, and their count is
-- the group's; '2' they get the tags @tag_ids (comma separated); '3' the members with a mobile; '4' they are shared
-- out in card order among the salesmen @new_sale_id (comma separated).
CREATE PROCEDURE dbo.pr_vip_marketing_group_vip_fetch
    @group_no numeric(16,4), @login_branch_no varchar(40), @is_area_login bit, @is_vip_manage_by_area varchar(10),
    @current_branch_trade_type varchar(10), @is_vip_only bit, @sale_flag varchar(10), @sale_id varchar(40), @oper_id varchar(40),
    @flag varchar(10), @tag_ids varchar(4000) = NULL, @new_sale_id varchar(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @men int;
    SELECT v.card_id, v.mobile, v.vip_name INTO #vips FROM t_rm_vip_info v
    WHERE ISNULL(v.card_status, '0') = '0'
      AND (ISNULL(@is_vip_manage_by_area, '0') <> '1' OR ISNULL(@current_branch_trade_type, '') = '0' OR ISNULL(v.branch_no, '') LIKE LEFT(ISNULL(@login_branch_no, ''), 4) + '%')
      AND (ISNULL(@sale_flag, '0') <> '1' OR ISNULL(v.sale_id, '') = ISNULL(@sale_id, ''));
    SELECT d.filter_no, ';' + ISNULL(d.value_list, '') + ';' AS codes,
           CASE WHEN ISNULL(d.value_text_from, '') = '' THEN CONVERT(datetime, '1900-01-01') ELSE CONVERT(datetime, d.value_text_from) END AS d_from,
           CASE WHEN ISNULL(d.value_text_to, '') = '' THEN CONVERT(datetime, '9999-01-01') ELSE DATEADD(day, 1, CONVERT(datetime, d.value_text_to)) END AS d_to
    INTO #filters
    FROM t_vip_marketing_group_detail d WHERE d.group_no = @group_no;
    DELETE FROM #vips WHERE EXISTS (SELECT 1 FROM #filters f INNER JOIN t_rm_vip_info v ON v.card_id = #vips.card_id WHERE
           (f.filter_no = '0002' AND f.codes <> ';;' AND ISNULL(v.card_type, '') <> REPLACE(f.codes, ';', ''))
        OR (f.filter_no = '0013' AND f.codes <> ';;' AND ISNULL(v.sale_id, '') <> REPLACE(f.codes, ';', ''))
        OR (f.filter_no = '0010' AND CHARINDEX(';' + ISNULL(v.branch_no, '') + ';', f.codes) = 0));
    DELETE FROM #vips WHERE EXISTS (SELECT 1 FROM #filters f WHERE f.filter_no IN ('0016', '0020', '0021', '0022', '0029') AND NOT EXISTS (
            SELECT 1 FROM t_rm_saleflow a INNER JOIN t_bd_item_info i ON i.item_no = a.item_no
            WHERE a.card_id = #vips.card_id AND a.oper_date >= f.d_from AND a.oper_date < f.d_to AND ISNULL(a.sell_way, 'A') <> 'B'
              AND ((f.filter_no = '0016' AND CHARINDEX(';' + LEFT(a.branch_no, 4) + ';', f.codes) > 0)
                OR (f.filter_no = '0020' AND CHARINDEX(';' + a.item_no + ';', f.codes) > 0)
                OR (f.filter_no = '0021' AND CHARINDEX(';' + ISNULL(i.item_clsno, '') + ';', f.codes) > 0)
                OR (f.filter_no IN ('0022', '0029') AND CHARINDEX(';' + ISNULL(i.item_brand, '') + ';', f.codes) > 0))));
    DELETE FROM #vips WHERE EXISTS (SELECT 1 FROM #filters f WHERE f.filter_no IN ('0017', '0023', '0024', '0025') AND EXISTS (
            SELECT 1 FROM t_rm_saleflow a INNER JOIN t_bd_item_info i ON i.item_no = a.item_no
            WHERE a.card_id = #vips.card_id AND a.oper_date >= f.d_from AND a.oper_date < f.d_to AND ISNULL(a.sell_way, 'A') <> 'B'
              AND ((f.filter_no = '0017' AND CHARINDEX(';' + LEFT(a.branch_no, 4) + ';', f.codes) > 0)
                OR (f.filter_no = '0023' AND CHARINDEX(';' + a.item_no + ';', f.codes) > 0)
                OR (f.filter_no = '0024' AND CHARINDEX(';' + ISNULL(i.item_clsno, '') + ';', f.codes) > 0)
                OR (f.filter_no = '0025' AND CHARINDEX(';' + ISNULL(i.item_brand, '') + ';', f.codes) > 0))));
    IF @flag = '2'
    BEGIN
        DELETE FROM t_rm_vip_info_tag WHERE card_id IN (SELECT card_id FROM #vips)
            AND tag_id IN (SELECT col FROM dbo.fn_split_STR(ISNULL(@tag_ids, ''), ','));
        INSERT INTO t_rm_vip_info_tag (card_id, tag_id, oper_id, oper_date)
        SELECT v.card_id, t.col, @oper_id, GETDATE() FROM #vips v CROSS JOIN dbo.fn_split_STR(ISNULL(@tag_ids, ''), ',') t WHERE ISNULL(t.col, '') <> '';
    END
    ELSE IF @flag = '4'
    BEGIN
        SELECT col AS sale_id, ROW_NUMBER() OVER (ORDER BY col) - 1 AS seq INTO #men FROM dbo.fn_split_STR(ISNULL(@new_sale_id, ''), ',') WHERE ISNULL(col, '') <> '';
        SELECT @men = COUNT(1) FROM #men;
        IF @men > 0
            UPDATE t_rm_vip_info SET sale_id = m.sale_id, modify_oper = @oper_id, modify_date = GETDATE()
            FROM t_rm_vip_info INNER JOIN (SELECT card_id, (ROW_NUMBER() OVER (ORDER BY card_id) - 1) % @men AS seq FROM #vips) x ON x.card_id = t_rm_vip_info.card_id
                 INNER JOIN #men m ON m.seq = x.seq;
        DROP TABLE #men;
    END
    ELSE IF @flag = '3'
        SELECT card_id, mobile, vip_name FROM #vips WHERE ISNULL(mobile, '') <> '' ORDER BY card_id;
    ELSE
        SELECT card_id, mobile, vip_name FROM #vips ORDER BY card_id;
    DROP TABLE #vips;
    DROP TABLE #filters;
END
GO

-- pr_vip_fa_plan_dumpvalue: pays the referral commissions of the result rows @datastr (flow numbers separated by
-- '|', t_vip_fa_plan_result) not paid yet (Fa_status '0') into the referrers' stored value: each referrer's
-- balance (plain here: the caller decodes it around the call) goes up by the rows' commission, a ledger row
-- 分销提成转储值 (oper_type '4', db_flag 1, no amount paid) records it, and the rows are marked paid (Fa_status '1',
-- fa_date, fa_flow_no a new 'FA' number) by @operid. The payout has one number, as a batch recharge has one 'PT'
-- number: each referrer's ledger row carries it (readers match a ledger row on flow_no and card_id). @retval '1' and the number of rows paid in @retmessing; '0'
-- and the reason when none could be paid.
CREATE PROCEDURE dbo.pr_vip_fa_plan_dumpvalue
    @datastr nvarchar(max), @operid nvarchar(40), @retval nvarchar(50) OUTPUT, @retmessing nvarchar(100) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @n int, @flow varchar(20), @branch varchar(40);
    SELECT r.flow_no, r.referer_id, r.deduct_amt, r.branch_no INTO #due
    FROM t_vip_fa_plan_result r INNER JOIN dbo.fn_split_STR(ISNULL(@datastr, ''), '|') t ON t.col = r.flow_no
    WHERE ISNULL(r.Fa_status, '0') = '0' AND ISNULL(r.referer_id, '') <> ''
      AND EXISTS (SELECT 1 FROM t_rm_vip_info v WHERE v.card_id = r.referer_id);
    SELECT @n = COUNT(1) FROM #due;
    IF @n = 0
    BEGIN
        SET @retval = '0';
        SET @retmessing = N'没有可转储值的提成记录！';
        RETURN;
    END
    SELECT TOP 1 @branch = ISNULL(branch_no, '0000') FROM #due;
    EXEC dbo.pr_get_sheetno 'FA', @branch, @flow OUTPUT;
    SELECT referer_id, SUM(ISNULL(deduct_amt, 0)) AS amt INTO #per FROM #due GROUP BY referer_id;
    UPDATE t_rm_vip_info SET residual_amt = CAST(CAST(ISNULL(NULLIF(t_rm_vip_info.residual_amt, ''), '0') AS numeric(16,4)) + p.amt AS varchar(40)),
           modify_oper = @operid, modify_date = GETDATE()
    FROM t_rm_vip_info INNER JOIN #per p ON p.referer_id = t_rm_vip_info.card_id;
    INSERT INTO t_rm_vip_savelist (card_id, card_no, card_type, branch_no, flow_no, db_flag, consum_amt, remain_amt, oper_des, oper_type, oper_id, ope_date, memo, sale_qty, real_amt, com_flag, pay_num)
    SELECT v.card_id, v.card_no, v.card_type, @branch, @flow, 1, p.amt, CAST(v.residual_amt AS numeric(16,4)), N'分销提成转储值', '4', @operid, GETDATE(), N'分销提成', 0, 0, '0', 0
    FROM #per p INNER JOIN t_rm_vip_info v ON v.card_id = p.referer_id;
    UPDATE t_vip_fa_plan_result SET Fa_status = '1', fa_date = GETDATE(), fa_flow_no = @flow WHERE flow_no IN (SELECT flow_no FROM #due);
    SET @retval = '1';
    SET @retmessing = CAST(@n AS nvarchar(20));
    DROP TABLE #due;
    DROP TABLE #per;
END
GO

-- A member's item counts (t_rm_tend_vip_info: limit_qty granted, real_qty used, what remains is their
-- difference) follow an approved count-card sheet, as the database did when such a sheet was approved:
-- a project recharge (CF) adds each line's credited count (real_qty) to the card's item, which it starts
-- when the card had none, with the line's price and period; a conversion (CC) uses up each line's count
-- (real_qty) and credits the sheet's chosen item (ori_item_no) with ori_qty at the sheet's price.
CREATE PROCEDURE dbo.pr_vip_tend_info_approve
    @sheet_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @card_id varchar(40), @trans_no varchar(40), @ori_item_no varchar(40), @ori_qty numeric(16,4), @sale_price numeric(16,4);
    SELECT @card_id = card_id, @trans_no = RTRIM(trans_no), @ori_item_no = ori_item_no, @ori_qty = ori_qty, @sale_price = sale_price
    FROM t_rm_tend_vip_conver_master WHERE sheet_no = @sheet_no;
    SELECT item_no, SUM(ISNULL(real_qty, 0)) AS qty, MAX(sale_price) AS sale_price, MIN(begin_date) AS begin_date, MAX(end_date) AS end_date
    INTO #line FROM t_rm_tend_vip_conver_detail WHERE sheet_no = @sheet_no GROUP BY item_no;
    IF @trans_no = 'CF'
    BEGIN
        UPDATE t_rm_tend_vip_info SET limit_qty = ISNULL(t_rm_tend_vip_info.limit_qty, 0) + l.qty, sale_price = ISNULL(l.sale_price, t_rm_tend_vip_info.sale_price),
               begin_date = ISNULL(l.begin_date, t_rm_tend_vip_info.begin_date), end_date = ISNULL(l.end_date, t_rm_tend_vip_info.end_date)
        FROM t_rm_tend_vip_info INNER JOIN #line l ON l.item_no = t_rm_tend_vip_info.item_no
        WHERE t_rm_tend_vip_info.card_id = @card_id;
        INSERT INTO t_rm_tend_vip_info (card_id, item_no, begin_date, end_date, limit_qty, real_qty, sale_price)
        SELECT @card_id, l.item_no, l.begin_date, l.end_date, l.qty, 0, l.sale_price FROM #line l
        WHERE NOT EXISTS (SELECT 1 FROM t_rm_tend_vip_info i WHERE i.card_id = @card_id AND i.item_no = l.item_no);
    END
    ELSE IF @trans_no = 'CC'
    BEGIN
        UPDATE t_rm_tend_vip_info SET real_qty = ISNULL(t_rm_tend_vip_info.real_qty, 0) + l.qty
        FROM t_rm_tend_vip_info INNER JOIN #line l ON l.item_no = t_rm_tend_vip_info.item_no
        WHERE t_rm_tend_vip_info.card_id = @card_id;
        IF ISNULL(@ori_item_no, '') <> ''
        BEGIN
            UPDATE t_rm_tend_vip_info SET limit_qty = ISNULL(limit_qty, 0) + ISNULL(@ori_qty, 0) WHERE card_id = @card_id AND item_no = @ori_item_no;
            IF @@ROWCOUNT = 0
                INSERT INTO t_rm_tend_vip_info (card_id, item_no, begin_date, limit_qty, real_qty, sale_price)
                VALUES (@card_id, @ori_item_no, GETDATE(), ISNULL(@ori_qty, 0), 0, @sale_price);
        END
    END
    DROP TABLE #line;
END
GO
