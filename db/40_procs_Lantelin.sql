-- Stored procedures of the store back-room jobs (src/Lantelin): the lines of the store sheets
-- (t_ms_sheet_detail, table type im_sheet_detail) and of the stock-count sheets (t_im_check_detail,
-- table type im_check_detail), and the conversion of the bundled items (combine_sta '1', made of the
-- items of t_bd_item_combsplit) and of the auto-processed items (combine_sta 'P', made of the items of
-- t_bd_item_element of the sheet's branch) on a sheet into those component items.
-- pr_dm_* convert the lines of a store or stock sheet (t_ms_sheet_detail, t_im_sheet_detail), pr_im_*
-- those of a stock-count sheet (t_im_check_detail) or count record (t_im_checkrecord_detail). A
-- component already on the sheet takes the converted quantity into its line; any other component
-- gets a new line at its price of the branch (t_pc_branch_price of the first four characters of the
-- branch, else the item's). The converted lines are removed and the sheet amount is summed again.
-- The callers pass @tempsheet_no and @addsql empty.

-- Writes the lines of a store sheet handed in as a table.
CREATE PROCEDURE [dbo].[pr_insert_ms_sheet_detail] @detail [dbo].[im_sheet_detail] READONLY
AS
BEGIN
    INSERT INTO t_ms_sheet_detail (sheet_no, item_no, order_qty, real_qty, large_qty, orgi_price, valid_price, sub_amt,
        sale_price, tax, valid_date, memo, produce_date, row_id)
    SELECT sheet_no, item_no, order_qty, real_qty, large_qty, orgi_price, valid_price, sub_amt,
        sale_price, tax, valid_date, memo, produce_date, row_id
    FROM @detail
END
GO

-- Writes the lines of a stock-count sheet handed in as a table.
CREATE PROCEDURE [dbo].[pr_insert_im_check_detail] @detail [dbo].[im_check_detail] READONLY
AS
BEGIN
    INSERT INTO t_im_check_detail (sheet_no, item_no, check_date, in_price, sale_price, real_qty, recheck_qty, memo,
        item_barcode, row_id, produce_date, valid_date, stock_qty)
    SELECT sheet_no, item_no, check_date, in_price, sale_price, real_qty, recheck_qty, memo,
        item_barcode, row_id, produce_date, valid_date, stock_qty
    FROM @detail
END
GO

-- Converts the lines of kind @combine_sta of a store sheet (t_ms_sheet_*) or stock sheet
-- (t_im_sheet_*) into lines of their components.
CREATE PROCEDURE [dbo].[pr_dm_component_lines] @sheet_no varchar(40), @combine_sta varchar(10)
AS
BEGIN
    DECLARE @branch_no varchar(40)
    CREATE TABLE #comp (comb_item_no varchar(40), item_no varchar(40), item_qty numeric(16,4))
    CREATE TABLE #conv (item_no varchar(40), real_qty numeric(16,4))
    SELECT @branch_no = branch_no FROM t_ms_sheet_master WHERE sheet_no = @sheet_no
    IF @branch_no IS NULL
        SELECT @branch_no = branch_no FROM t_im_sheet_master WHERE sheet_no = @sheet_no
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

    IF EXISTS (SELECT 1 FROM t_ms_sheet_master WHERE sheet_no = @sheet_no)
    BEGIN
        INSERT INTO #conv (item_no, real_qty)
        SELECT c.item_no, SUM(ISNULL(d.real_qty, 0) * ISNULL(c.item_qty, 0))
        FROM t_ms_sheet_detail d
        INNER JOIN #comp c ON c.comb_item_no = d.item_no
        WHERE d.sheet_no = @sheet_no
        GROUP BY c.item_no

        UPDATE d SET d.real_qty = ISNULL(d.real_qty, 0) + v.real_qty,
            d.sub_amt = (ISNULL(d.real_qty, 0) + v.real_qty) * ISNULL(d.valid_price, 0)
        FROM t_ms_sheet_detail d
        INNER JOIN #conv v ON v.item_no = d.item_no
        WHERE d.sheet_no = @sheet_no

        INSERT INTO t_ms_sheet_detail (sheet_no, branch_no, item_no, real_qty, orgi_price, valid_price, sale_price, sub_amt)
        SELECT @sheet_no, @branch_no, v.item_no, v.real_qty,
            ISNULL(p.price, i.price), ISNULL(p.price, i.price), ISNULL(p.sale_price, i.sale_price),
            v.real_qty * ISNULL(ISNULL(p.price, i.price), 0)
        FROM #conv v
        INNER JOIN t_bd_item_info i ON i.item_no = v.item_no
        LEFT JOIN t_pc_branch_price p ON p.item_no = v.item_no AND p.branch_no = LEFT(@branch_no, 4)
        WHERE NOT EXISTS (SELECT 1 FROM t_ms_sheet_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

        DELETE FROM t_ms_sheet_detail
        WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)

        UPDATE t_ms_sheet_master
        SET sheet_amt = (SELECT SUM(sub_amt) FROM t_ms_sheet_detail WHERE sheet_no = @sheet_no)
        WHERE sheet_no = @sheet_no
    END
    ELSE
    BEGIN
        INSERT INTO #conv (item_no, real_qty)
        SELECT c.item_no, SUM(ISNULL(d.real_qty, 0) * ISNULL(c.item_qty, 0))
        FROM t_im_sheet_detail d
        INNER JOIN #comp c ON c.comb_item_no = d.item_no
        WHERE d.sheet_no = @sheet_no
        GROUP BY c.item_no

        UPDATE d SET d.real_qty = ISNULL(d.real_qty, 0) + v.real_qty,
            d.sub_amt = (ISNULL(d.real_qty, 0) + v.real_qty) * ISNULL(d.valid_price, 0)
        FROM t_im_sheet_detail d
        INNER JOIN #conv v ON v.item_no = d.item_no
        WHERE d.sheet_no = @sheet_no

        INSERT INTO t_im_sheet_detail (sheet_no, item_no, real_qty, orgi_price, valid_price, sale_price, sub_amt)
        SELECT @sheet_no, v.item_no, v.real_qty,
            ISNULL(p.price, i.price), ISNULL(p.price, i.price), ISNULL(p.sale_price, i.sale_price),
            v.real_qty * ISNULL(ISNULL(p.price, i.price), 0)
        FROM #conv v
        INNER JOIN t_bd_item_info i ON i.item_no = v.item_no
        LEFT JOIN t_pc_branch_price p ON p.item_no = v.item_no AND p.branch_no = LEFT(@branch_no, 4)
        WHERE NOT EXISTS (SELECT 1 FROM t_im_sheet_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

        DELETE FROM t_im_sheet_detail
        WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)

        UPDATE t_im_sheet_master
        SET sheet_amt = (SELECT SUM(sub_amt) FROM t_im_sheet_detail WHERE sheet_no = @sheet_no)
        WHERE sheet_no = @sheet_no
    END
    DROP TABLE #conv
    DROP TABLE #comp
END
GO

-- Converts the lines of kind @combine_sta of a stock-count sheet (t_im_check_*) or count record
-- (t_im_checkrecord_*) into lines of their components. A count sheet's new line takes the
-- component's purchase and sale price and its stock of the branch.
CREATE PROCEDURE [dbo].[pr_im_component_lines] @sheet_no varchar(40), @combine_sta varchar(10)
AS
BEGIN
    DECLARE @branch_no varchar(40)
    CREATE TABLE #comp (comb_item_no varchar(40), item_no varchar(40), item_qty numeric(16,4))
    CREATE TABLE #conv (item_no varchar(40), real_qty numeric(16,4))
    SELECT @branch_no = branch_no FROM t_im_check_master WHERE sheet_no = @sheet_no
    IF @branch_no IS NULL
        SELECT @branch_no = branch_no FROM t_im_checkrecord_master WHERE sheet_no = @sheet_no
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

    IF EXISTS (SELECT 1 FROM t_im_check_master WHERE sheet_no = @sheet_no)
    BEGIN
        INSERT INTO #conv (item_no, real_qty)
        SELECT c.item_no, SUM(ISNULL(d.real_qty, 0) * ISNULL(c.item_qty, 0))
        FROM t_im_check_detail d
        INNER JOIN #comp c ON c.comb_item_no = d.item_no
        WHERE d.sheet_no = @sheet_no
        GROUP BY c.item_no

        UPDATE d SET d.real_qty = ISNULL(d.real_qty, 0) + v.real_qty
        FROM t_im_check_detail d
        INNER JOIN #conv v ON v.item_no = d.item_no
        WHERE d.sheet_no = @sheet_no

        INSERT INTO t_im_check_detail (sheet_no, item_no, real_qty, in_price, sale_price, stock_qty)
        SELECT @sheet_no, v.item_no, v.real_qty,
            ISNULL(p.price, i.price), ISNULL(p.sale_price, i.sale_price), ISNULL(s.stock_qty, 0)
        FROM #conv v
        INNER JOIN t_bd_item_info i ON i.item_no = v.item_no
        LEFT JOIN t_pc_branch_price p ON p.item_no = v.item_no AND p.branch_no = LEFT(@branch_no, 4)
        LEFT JOIN t_im_branch_stock s ON s.item_no = v.item_no AND s.branch_no = @branch_no
        WHERE NOT EXISTS (SELECT 1 FROM t_im_check_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

        DELETE FROM t_im_check_detail
        WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)

        UPDATE t_im_check_master
        SET sheet_amt = (SELECT SUM(ISNULL(real_qty, 0) * ISNULL(sale_price, 0)) FROM t_im_check_detail WHERE sheet_no = @sheet_no)
        WHERE sheet_no = @sheet_no
    END
    ELSE
    BEGIN
        INSERT INTO #conv (item_no, real_qty)
        SELECT c.item_no, SUM(ISNULL(d.c_qty, 0) * ISNULL(c.item_qty, 0))
        FROM t_im_checkrecord_detail d
        INNER JOIN #comp c ON c.comb_item_no = d.item_no
        WHERE d.sheet_no = @sheet_no
        GROUP BY c.item_no

        UPDATE d SET d.c_qty = ISNULL(d.c_qty, 0) + v.real_qty
        FROM t_im_checkrecord_detail d
        INNER JOIN #conv v ON v.item_no = d.item_no
        WHERE d.sheet_no = @sheet_no

        INSERT INTO t_im_checkrecord_detail (sheet_no, item_no, c_qty)
        SELECT @sheet_no, v.item_no, v.real_qty
        FROM #conv v
        WHERE NOT EXISTS (SELECT 1 FROM t_im_checkrecord_detail x WHERE x.sheet_no = @sheet_no AND x.item_no = v.item_no)

        DELETE FROM t_im_checkrecord_detail
        WHERE sheet_no = @sheet_no AND item_no IN (SELECT comb_item_no FROM #comp)
    END
    DROP TABLE #conv
    DROP TABLE #comp
END
GO

-- 捆绑商品转换成成分商品: the bundled items of a store or stock sheet become their components.
CREATE PROCEDURE [dbo].[pr_dm_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_dm_component_lines @sheet_no, '1'
END
GO

-- 自动加工商品转换成成分商品: the auto-processed items of a store or stock sheet become their components.
CREATE PROCEDURE [dbo].[pr_dm_autoprocess_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_dm_component_lines @sheet_no, 'P'
END
GO

-- 捆绑商品转换成成分商品盘点: the bundled items of a stock-count sheet or count record become their components.
CREATE PROCEDURE [dbo].[pr_im_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20), @trans_no varchar(2), @addsql varchar(max)
AS
BEGIN
    EXEC dbo.pr_im_component_lines @sheet_no, '1'
END
GO

-- 自动加工商品转换成成分商品盘点: the auto-processed items of a stock-count sheet or count record become their components.
CREATE PROCEDURE [dbo].[pr_im_autoprocess_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20), @trans_no varchar(2), @addsql varchar(max)
AS
BEGIN
    EXEC dbo.pr_im_component_lines @sheet_no, 'P'
END
GO
