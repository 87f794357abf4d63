-- Procedures the distribution-centre services (src/GARRITIX) call, as SQL Server holds them.

-- Converts the lines of kind @combine_sta of a requisition-family sheet (t_pm_sheet_*: DY, YD, PI ...)
-- into lines of their components: a bundle ('1') through t_bd_item_combsplit, an auto-processed
-- item ('P') through the branch's t_bd_item_element. Each component line takes the quantity of
-- its product times the component's quantity per product, priced at the branch's price (else the
-- item's); the product lines go and the sheet amount is summed again.
CREATE PROCEDURE [dbo].[pr_pm_component_lines] @sheet_no varchar(40), @combine_sta varchar(10)
AS
BEGIN
    DECLARE @branch_no varchar(40)
    CREATE TABLE #comp (comb_item_no varchar(40), item_no varchar(40), item_qty numeric(16,4))
    CREATE TABLE #conv (item_no varchar(40), real_qty numeric(16,4))
    SELECT @branch_no = branch_no FROM t_pm_sheet_master WHERE sheet_no = @sheet_no
    INSERT INTO #comp (comb_item_no, item_no, item_qty)
    SELECT c.comb_item_no, c.item_no, c.item_qty
    FROM t_bd_item_combsplit c
    INNER JOIN t_bd_item_info i ON i.item_no = c.comb_item_no AND i.combine_sta = '1'
    WHERE @combine_sta = '1'
    UNION ALL
    SELECT e.comb_item_no, e.item_no, e.item_qty
    FROM t_bd_item_element e
    INNER JOIN t_bd_item_info i ON i.item_no = e.comb_item_no AND i.combine_sta = @combine_sta
    WHERE @combine_sta <> '1' AND e.branch_no = LEFT(@branch_no, 4)

    INSERT INTO #conv (item_no, real_qty)
    SELECT c.item_no, SUM(ISNULL(d.real_qty, 0) * ISNULL(c.item_qty, 0))
    FROM t_pm_sheet_detail d
    INNER JOIN #comp c ON c.comb_item_no = d.item_no
    WHERE d.sheet_no = @sheet_no
    GROUP BY c.item_no

    UPDATE d SET d.real_qty = ISNULL(d.real_qty, 0) + v.real_qty,
        d.sub_amt = (ISNULL(d.real_qty, 0) + v.real_qty) * ISNULL(d.valid_price, 0)
    FROM t_pm_sheet_detail d
    INNER JOIN #conv v ON v.item_no = d.item_no
    WHERE d.sheet_no = @sheet_no

    INSERT INTO t_pm_sheet_detail (sheet_no, item_no, item_name, real_qty, orgi_price, valid_price, sale_price, sub_amt)
    SELECT @sheet_no, v.item_no, i.item_name, v.real_qty,
        ISNULL(p.price, i.price), ISNULL(p.price, i.price), ISNULL(p.sale_price, i.sale_price),
        v.real_qty * ISNULL(ISNULL(p.price, i.price), 0)
    FROM #conv v
    INNER JOIN t_bd_item_info i ON i.item_no = v.item_no
    LEFT JOIN t_pc_branch_price p ON p.item_no = v.item_no AND p.branch_no = LEFT(@branch_no, 4)
    WHERE NOT EXISTS (SELECT 1 FROM t_pm_sheet_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

    DELETE FROM t_pm_sheet_detail
    WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)

    UPDATE t_pm_sheet_master
    SET sheet_amt = (SELECT SUM(sub_amt) FROM t_pm_sheet_detail WHERE sheet_no = @sheet_no)
    WHERE sheet_no = @sheet_no
    DROP TABLE #conv
    DROP TABLE #comp
END
GO

-- 捆绑商品转换成成分商品要货: the bundled items of a requisition-family sheet become their components.
CREATE PROCEDURE [dbo].[pr_pm_combitem] @sheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_pm_component_lines @sheet_no, '1'
END
GO

-- 自动加工商品转换成成分商品要货: the auto-processed items of a requisition-family sheet become their components.
CREATE PROCEDURE [dbo].[pr_pm_autoprocess_combitem] @sheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_pm_component_lines @sheet_no, 'P'
END
GO

-- 捆绑商品转换成成分商品: the bundled items (combine_sta '1') of a transfer sheet (t_zm_sheet_*: ZI, ZR, ZO)
-- become their components, as pr_pm_component_lines does for the requisitions.
CREATE PROCEDURE [dbo].[pr_zm_combitem] @sheet_no varchar(20)
AS
BEGIN
    DECLARE @branch_no varchar(40)
    CREATE TABLE #comp (comb_item_no varchar(40), item_no varchar(40), item_qty numeric(16,4))
    CREATE TABLE #conv (item_no varchar(40), real_qty numeric(16,4))
    SELECT @branch_no = branch_no FROM t_zm_sheet_master WHERE sheet_no = @sheet_no
    INSERT INTO #comp (comb_item_no, item_no, item_qty)
    SELECT c.comb_item_no, c.item_no, c.item_qty
    FROM t_bd_item_combsplit c
    INNER JOIN t_bd_item_info i ON i.item_no = c.comb_item_no AND i.combine_sta = '1'

    INSERT INTO #conv (item_no, real_qty)
    SELECT c.item_no, SUM(ISNULL(d.real_qty, 0) * ISNULL(c.item_qty, 0))
    FROM t_zm_sheet_detail d
    INNER JOIN #comp c ON c.comb_item_no = d.item_no
    WHERE d.sheet_no = @sheet_no
    GROUP BY c.item_no

    UPDATE d SET d.real_qty = ISNULL(d.real_qty, 0) + v.real_qty,
        d.sub_amt = (ISNULL(d.real_qty, 0) + v.real_qty) * ISNULL(d.valid_price, 0)
    FROM t_zm_sheet_detail d
    INNER JOIN #conv v ON v.item_no = d.item_no
    WHERE d.sheet_no = @sheet_no

    INSERT INTO t_zm_sheet_detail (sheet_no, branch_no, item_no, real_qty, orgi_price, valid_price, sale_price, sub_amt)
    SELECT @sheet_no, @branch_no, v.item_no, v.real_qty,
        ISNULL(p.price, i.price), ISNULL(p.price, i.price), ISNULL(p.sale_price, i.sale_price),
        v.real_qty * ISNULL(ISNULL(p.price, i.price), 0)
    FROM #conv v
    INNER JOIN t_bd_item_info i ON i.item_no = v.item_no
    LEFT JOIN t_pc_branch_price p ON p.item_no = v.item_no AND p.branch_no = LEFT(@branch_no, 4)
    WHERE NOT EXISTS (SELECT 1 FROM t_zm_sheet_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

    DELETE FROM t_zm_sheet_detail
    WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)

    UPDATE t_zm_sheet_master
    SET sheet_amt = (SELECT SUM(sub_amt) FROM t_zm_sheet_detail WHERE sheet_no = @sheet_no)
    WHERE sheet_no = @sheet_no
    DROP TABLE #conv
    DROP TABLE #comp
END
GO

-- 自动转换商品信息: for the auto-converting items of @itemno_list ('|'-separated), the items they
-- convert to (their components in t_bd_item_combsplit), with the item columns, prices and stock of
-- the stock branch as the item lookups give them (InnerItemInfo); item_no_type is the converted
-- item's own type.
CREATE PROCEDURE [dbo].[pr_get_ctm_info] @itemno_list varchar(max), @stockNo varchar(40)
AS
BEGIN
    CREATE TABLE #item (item_no varchar(40))
    DECLARE @rest varchar(max), @pos int
    SET @rest = ISNULL(@itemno_list, '') + '|'
    SET @pos = CHARINDEX('|', @rest)
    WHILE @pos > 0
    BEGIN
        IF @pos > 1 INSERT INTO #item (item_no) VALUES (LTRIM(RTRIM(LEFT(@rest, @pos - 1))))
        SET @rest = SUBSTRING(@rest, @pos + 1, LEN(@rest))
        SET @pos = CHARINDEX('|', @rest)
    END

    SELECT DISTINCT i.item_no, i.item_name, i.item_subno, i.item_size, i.unit_no, i.item_rem, i.item_supcust, i.item_clsno,
        i.item_brand, i.main_supcust, i.item_stock, i.combine_sta, i.sale_flag, i.status, i.stock_type,
        CAST(i.purchase_spec AS numeric(18,4)) AS purchase_spec, CAST(i.purchase_tax AS numeric(18,4)) AS purchase_tax,
        @stockNo AS branch_no, i.price AS item_price,
        CAST(ISNULL(p.price, i.price) AS numeric(18,4)) AS price,
        CAST(ISNULL(p.sale_price, i.sale_price) AS numeric(18,4)) AS sale_price,
        CAST(ISNULL(s.stock_qty, 0) AS numeric(18,4)) AS stock_qty,
        CAST(ISNULL(s.avg_cost, 0) AS numeric(18,4)) AS avg_cost
    FROM #item t
    INNER JOIN t_bd_item_combsplit c ON c.comb_item_no = t.item_no
    INNER JOIN t_bd_item_info i ON i.item_no = c.item_no
    LEFT JOIN t_pc_branch_price p ON p.item_no = i.item_no AND p.branch_no = LEFT(@stockNo, 4)
    LEFT JOIN t_im_branch_stock s ON s.item_no = i.item_no AND s.branch_no = @stockNo
    DROP TABLE #item
END
GO

-- 拣货向导: one picking sheet (JH) of the sheets of @sheet_list ('|'-separated requisitions DY,
-- distribution sheets DO, sales orders SO and SS), made by @oper_id at @cur_branch_no: a line per
-- line of each sheet, picked from the sheet's sending branch (branch_no) for its receiving branch
-- or customer (d_branch_no), the quantity to pick being the sheet's quantity. @allocate_way says
-- how it is picked ('1' by order, '2' by item). A sheet already on a picking sheet, or a list
-- without sheets, makes no sheet; @msg says why, or the new sheet's number.
CREATE PROCEDURE [dbo].[pr_jh_guide] @sheet_list varchar(max), @oper_id varchar(40), @allocate_way varchar(10),
    @cur_branch_no varchar(40), @msg varchar(100) OUTPUT
AS
BEGIN
    -- Only the picking sheet's own rows count as rows affected: the caller takes that count as success.
    SET NOCOUNT ON
    DECLARE @sheet_no varchar(40), @rest varchar(max), @pos int, @picked varchar(40)
    CREATE TABLE #voucher (voucher_no varchar(40))
    SET @rest = ISNULL(@sheet_list, '') + '|'
    SET @pos = CHARINDEX('|', @rest)
    WHILE @pos > 0
    BEGIN
        IF @pos > 1 INSERT INTO #voucher (voucher_no) VALUES (LTRIM(RTRIM(LEFT(@rest, @pos - 1))))
        SET @rest = SUBSTRING(@rest, @pos + 1, LEN(@rest))
        SET @pos = CHARINDEX('|', @rest)
    END
    IF NOT EXISTS (SELECT 1 FROM #voucher)
    BEGIN
        SET @msg = '请选择要拣货的单据！'
        DROP TABLE #voucher
        RETURN
    END
    SELECT TOP 1 @picked = v.voucher_no FROM #voucher v
    WHERE EXISTS (SELECT 1 FROM t_jh_sheet_master j WHERE j.voucher_list LIKE '%' + v.voucher_no + '%')
    IF @picked IS NOT NULL
    BEGIN
        SET @msg = '单据[' + @picked + ']已生成拣货单！'
        DROP TABLE #voucher
        RETURN
    END

    CREATE TABLE #line (voucher_no varchar(40), branch_no varchar(40), d_branch_no varchar(40), item_no varchar(40),
        item_barcode varchar(40), qty numeric(16,4), large_qty numeric(16,4), produce_date datetime, valid_date datetime, row_id numeric(16,4))
    INSERT INTO #line (voucher_no, branch_no, d_branch_no, item_no, item_barcode, qty, large_qty, produce_date, valid_date, row_id)
    SELECT m.sheet_no, m.d_branch_no, m.branch_no, d.item_no, d.item_barcode, d.real_qty, d.large_qty, d.produce_date, d.valid_date, d.row_id
    FROM #voucher v
    INNER JOIN t_pm_sheet_master m ON m.sheet_no = v.voucher_no AND m.trans_no = 'DY'
    INNER JOIN t_pm_sheet_detail d ON d.sheet_no = m.sheet_no
    INSERT INTO #line (voucher_no, branch_no, d_branch_no, item_no, item_barcode, qty, large_qty, produce_date, valid_date, row_id)
    SELECT m.sheet_no, m.branch_no, m.d_branch_no, d.item_no, d.item_barcode, d.real_qty, d.large_qty, d.produce_date, d.valid_date, d.row_id
    FROM #voucher v
    INNER JOIN t_im_sheet_master m ON m.sheet_no = v.voucher_no AND m.trans_no = 'DO'
    INNER JOIN t_im_sheet_detail d ON d.sheet_no = m.sheet_no
    INSERT INTO #line (voucher_no, branch_no, d_branch_no, item_no, item_barcode, qty, large_qty, produce_date, valid_date, row_id)
    SELECT m.sheet_no, m.branch_no, m.supcust_no, d.item_no, d.item_barcode, d.real_qty, d.large_qty, d.produce_date, d.valid_date, d.row_id
    FROM #voucher v
    INNER JOIN t_wm_sheet_master m ON m.sheet_no = v.voucher_no AND m.trans_no IN ('SO', 'SS')
    INNER JOIN t_wm_sheet_detail d ON d.sheet_no = m.sheet_no
    IF NOT EXISTS (SELECT 1 FROM #line)
    BEGIN
        SET @msg = '所选单据没有可拣货的商品！'
        DROP TABLE #line
        DROP TABLE #voucher
        RETURN
    END

    EXEC dbo.pr_get_sheetno 'JH', @cur_branch_no, @sheet_no OUTPUT
    SET NOCOUNT OFF
    INSERT INTO t_jh_sheet_master (sheet_no, trans_no, db_no, branch_no, allocate_way, voucher_list, sheet_num, order_man,
        oper_id, oper_date, approve_flag, memo)
    SELECT @sheet_no, 'JH', '-', @cur_branch_no, @allocate_way, @sheet_list, COUNT(DISTINCT voucher_no), @oper_id,
        @oper_id, GETDATE(), '0', '拣货向导生成'
    FROM #line
    INSERT INTO t_jh_sheet_detail (sheet_no, row_id, voucher_no, branch_no, d_branch_no, item_no, item_barcode, order_qty,
        real_qty, org_real_qty, large_qty, produce_date, valid_date)
    SELECT @sheet_no, ROW_NUMBER() OVER (ORDER BY voucher_no, row_id, item_no), voucher_no, branch_no, d_branch_no, item_no,
        item_barcode, qty, qty, qty, large_qty, produce_date, valid_date
    FROM #line
    SET NOCOUNT ON
    SET @msg = '生成拣货单[' + @sheet_no + ']成功！'
    DROP TABLE #line
    DROP TABLE #voucher
END
GO

-- The divisions (分货) of distribution centre @d_branch_no that match the filters into ##temp_master
-- (barcode_no, item_no, item_name, the stock of the centre's warehouse (centre + '01') as stock_qty,
-- status), for the division guide's list. @isCondition '1' applies the store, item and class filters
-- (prefixes); '0' lists all of the centre's divisions.
CREATE PROCEDURE [dbo].[pr_divisionofgoods_list] @d_branch_no varchar(40), @branch_no varchar(40), @item_no varchar(40),
    @item_clsno varchar(40), @isCondition varchar(10)
AS
BEGIN
    IF OBJECT_ID('tempdb..##temp_master') IS NOT NULL DROP TABLE ##temp_master
    SELECT m.barcode_no, m.item_no, i.item_name,
        CAST(ISNULL((SELECT SUM(s.stock_qty) FROM t_im_branch_stock s
                     WHERE s.item_no = m.item_no AND s.branch_no = LEFT(@d_branch_no, 4) + '01'), 0) AS numeric(16,4)) AS stock_qty,
        m.status
    INTO ##temp_master
    FROM t_im_divisionofgoods_master m
    INNER JOIN t_bd_item_info i ON i.item_no = m.item_no
    WHERE SUBSTRING(m.barcode_no, 3, 4) = LEFT(@d_branch_no, 4)
      AND (ISNULL(@isCondition, '0') <> '1'
           OR ((i.item_no LIKE ISNULL(@item_no, '') + '%') AND (i.item_clsno LIKE ISNULL(@item_clsno, '') + '%')
               AND EXISTS (SELECT 1 FROM t_im_divisionofgoods_detail d WHERE d.barcode_no = m.barcode_no AND d.item_no = m.item_no
                           AND d.branch_no LIKE ISNULL(@branch_no, '') + '%')))
END
GO

-- 分货向导: divides the stock of distribution centre @d_branch_no among the stores that asked it for goods.
-- Every item on an approved requisition (DY) to the centre made between @beginDate and @endDate that
-- still asks for more than was sent (real_qty - order_qty) gets a division: barcode_no 'FH' + the
-- centre + the item, status '0' (未分货), with a line per asking store whose allotted quantity (bt_qty)
-- starts as what the store still asks. @isValid '1' takes only requisitions still in force
-- (valid_date today or later); @isCondition '1' limits the stores, items and classes to the given
-- prefixes. A division in progress (status '1') keeps its lines unless @isCommit is '1', which sets them
-- again. @isBT '0' lists the divisions into ##temp_master (pr_divisionofgoods_list); '1' answers one row
-- per division with, per store, its stock ('dy|<store>|dy_stock_qty'), what it asks ('yh|<store>|dy_qty')
-- and its allotment ('bt|<store>|bt_qty'), and the centre's stock ('dc|<centre>|stock_qty').
CREATE PROCEDURE [dbo].[pr_create_divisionofgoods] @d_branch_no varchar(40), @branch_no varchar(40), @beginDate datetime,
    @endDate datetime, @isValid varchar(10), @item_no varchar(40), @item_clsno varchar(40), @isCommit varchar(10),
    @isBT varchar(10), @isCondition varchar(10)
AS
BEGIN
    DECLARE @centre varchar(40)
    SET @centre = LEFT(@d_branch_no, 4)
    CREATE TABLE #ask (branch_no varchar(40), item_no varchar(40), qty numeric(16,4))
    INSERT INTO #ask (branch_no, item_no, qty)
    SELECT m.branch_no, d.item_no, SUM(ISNULL(d.real_qty, 0) - ISNULL(d.order_qty, 0))
    FROM t_pm_sheet_master m
    INNER JOIN t_pm_sheet_detail d ON d.sheet_no = m.sheet_no
    INNER JOIN t_bd_item_info i ON i.item_no = d.item_no
    WHERE m.trans_no = 'DY' AND m.approve_flag = '1' AND LEFT(m.d_branch_no, 4) = @centre
      AND ISNULL(m.order_status, '0') IN ('0', '1')
      AND m.work_date >= @beginDate AND m.work_date <= @endDate
      AND (ISNULL(@isValid, '0') <> '1' OR m.valid_date >= CONVERT(varchar(10), GETDATE(), 120))
      AND (ISNULL(@isCondition, '0') <> '1'
           OR (m.branch_no LIKE ISNULL(@branch_no, '') + '%' AND i.item_no LIKE ISNULL(@item_no, '') + '%'
               AND i.item_clsno LIKE ISNULL(@item_clsno, '') + '%'))
    GROUP BY m.branch_no, d.item_no
    HAVING SUM(ISNULL(d.real_qty, 0) - ISNULL(d.order_qty, 0)) > 0

    INSERT INTO t_im_divisionofgoods_master (barcode_no, item_no, oper_date, status)
    SELECT DISTINCT 'FH' + @centre + a.item_no, a.item_no, GETDATE(), '0'
    FROM #ask a
    WHERE NOT EXISTS (SELECT 1 FROM t_im_divisionofgoods_master x WHERE x.barcode_no = 'FH' + @centre + a.item_no)

    DELETE d FROM t_im_divisionofgoods_detail d
    INNER JOIN t_im_divisionofgoods_master m ON m.barcode_no = d.barcode_no AND m.item_no = d.item_no
    WHERE m.barcode_no IN (SELECT DISTINCT 'FH' + @centre + item_no FROM #ask)
      AND (ISNULL(m.status, '0') = '0' OR @isCommit = '1')
    INSERT INTO t_im_divisionofgoods_detail (barcode_no, item_no, branch_no, bt_qty)
    SELECT 'FH' + @centre + a.item_no, a.item_no, a.branch_no, a.qty
    FROM #ask a
    WHERE NOT EXISTS (SELECT 1 FROM t_im_divisionofgoods_detail x
                      WHERE x.barcode_no = 'FH' + @centre + a.item_no AND x.item_no = a.item_no AND x.branch_no = a.branch_no)

    IF ISNULL(@isBT, '0') <> '1'
    BEGIN
        EXEC dbo.pr_divisionofgoods_list @d_branch_no, @branch_no, @item_no, @item_clsno, @isCondition
    END
    ELSE
    BEGIN
        DECLARE @cols varchar(max), @sql varchar(max), @store varchar(40)
        SET @cols = ''
        DECLARE stores CURSOR FOR
            SELECT DISTINCT d.branch_no FROM t_im_divisionofgoods_detail d
            WHERE SUBSTRING(d.barcode_no, 3, 4) = @centre ORDER BY d.branch_no
        OPEN stores
        FETCH NEXT FROM stores INTO @store
        WHILE @@FETCH_STATUS = 0
        BEGIN
            SET @store = REPLACE(@store, '''', '''''')
            SET @cols = @cols
                + ', ISNULL((SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = m.item_no AND LEFT(s.branch_no, 4) = ''' + @store + '''), 0) AS [dy|' + @store + '|dy_stock_qty]'
                + ', ISNULL((SELECT SUM(a.qty) FROM #ask a WHERE a.item_no = m.item_no AND a.branch_no = ''' + @store + '''), 0) AS [yh|' + @store + '|dy_qty]'
                + ', ISNULL((SELECT SUM(d.bt_qty) FROM t_im_divisionofgoods_detail d WHERE d.barcode_no = m.barcode_no AND d.item_no = m.item_no AND d.branch_no = ''' + @store + '''), 0) AS [bt|' + @store + '|bt_qty]'
            FETCH NEXT FROM stores INTO @store
        END
        CLOSE stores
        DEALLOCATE stores
        SET @sql = 'SELECT m.barcode_no, m.item_no, i.item_name, ISNULL((SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = m.item_no AND s.branch_no = '''
            + @centre + '01''), 0) AS [dc|' + @centre + '|stock_qty]' + @cols
            + ' FROM t_im_divisionofgoods_master m INNER JOIN t_bd_item_info i ON i.item_no = m.item_no WHERE SUBSTRING(m.barcode_no, 3, 4) = '''
            + @centre + ''' ORDER BY m.barcode_no'
        EXEC (@sql)
    END
    DROP TABLE #ask
END
GO

-- 分货信息: the divisions distribution centre @d_branch_no already has, into ##temp_master as
-- pr_create_divisionofgoods lists them, without making or changing any.
CREATE PROCEDURE [dbo].[pr_create_divisionofgoodinfo] @d_branch_no varchar(40), @branch_no varchar(40), @beginDate datetime,
    @endDate datetime, @isValid varchar(10), @item_no varchar(40), @item_clsno varchar(40), @isCommit varchar(10),
    @isBT varchar(10)
AS
BEGIN
    EXEC dbo.pr_divisionofgoods_list @d_branch_no, @branch_no, @item_no, @item_clsno, '1'
END
GO
