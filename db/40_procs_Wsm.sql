-- Stored procedures of the wholesale jobs (src/Wsm): the update of changed sheet lines (table type wm_sheet_detail)
-- and the conversion of bundle and auto-processed items into their components on approval.

-- Changed lines of a wholesale sheet (SO/RI/UI/UO save): each line of @detail overwrites the stored line of the
-- same flow_id with its prices, quantities, amounts, memos, barcode and dates.
CREATE PROCEDURE [dbo].[pr_update_wm_sheet_detail] @detail [dbo].[wm_sheet_detail] READONLY
AS
BEGIN
    UPDATE t
    SET t.item_no = d.item_no, t.orgi_price = d.orgi_price, t.valid_price = d.valid_price, t.order_qty = d.order_qty,
        t.real_qty = d.real_qty, t.large_qty = d.large_qty, t.sub_amt = d.sub_amt, t.tax = d.tax, t.cost_price = d.cost_price,
        t.send_qty = d.send_qty, t.sale_price = d.sale_price, t.memo = d.memo, t.num1 = d.num1, t.come_num = d.come_num,
        t.memo1 = d.memo1, t.memo2 = d.memo2, t.row_id = d.row_id, t.item_barcode = d.item_barcode,
        t.produce_date = d.produce_date, t.valid_date = d.valid_date
    FROM t_wm_sheet_detail t
    INNER JOIN @detail d ON d.flow_id = t.flow_id
END
GO

-- Bundle items (combine_sta '1') of a wholesale sheet go out as their components (t_bd_item_combsplit): each bundle
-- line is replaced by one line per component, with the bundle's quantities times the component's item_qty and the
-- bundle's amount shared by the components' sale value (sale price times item_qty; equal shares when no component
-- has a price), at the component's average cost. The lines go to @tempsheet_no when one is given, else stay on
-- @sheet_no.
CREATE PROCEDURE [dbo].[pr_wm_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_wm_split_sheet_items @sheet_no, @tempsheet_no, '1'
END
GO

-- Auto-processed items (combine_sta 'P', set up to be assembled or split on the way out): converted into their
-- components as pr_wm_combitem converts bundles.
CREATE PROCEDURE [dbo].[pr_wm_autoprocess_combitem] @sheet_no varchar(20), @tempsheet_no varchar(20)
AS
BEGIN
    EXEC dbo.pr_wm_split_sheet_items @sheet_no, @tempsheet_no, 'P'
END
GO

-- The conversion both procedures above share: the lines of @sheet_no whose item has the given combine_sta.
CREATE PROCEDURE [dbo].[pr_wm_split_sheet_items] @sheet_no varchar(20), @tempsheet_no varchar(20), @combine_sta varchar(10)
AS
BEGIN
    DECLARE @target varchar(20), @branch_no varchar(40)
    SET @target = ISNULL(NULLIF(@tempsheet_no, ''), @sheet_no)
    SELECT @branch_no = branch_no FROM t_wm_sheet_master WHERE sheet_no = @sheet_no

    SELECT d.flow_id, d.item_no, d.real_qty, d.send_qty, d.large_qty, d.sub_amt, d.tax, d.memo, d.row_id
    INTO #bundle
    FROM t_wm_sheet_detail d
    INNER JOIN t_bd_item_info i ON i.item_no = d.item_no
    WHERE d.sheet_no = @sheet_no AND i.combine_sta = @combine_sta
      AND EXISTS (SELECT 1 FROM t_bd_item_combsplit c WHERE c.comb_item_no = d.item_no)

    SELECT b.flow_id, c.item_no, ISNULL(c.item_qty, 1) AS item_qty,
        ISNULL(ci.sale_price, 0) * ISNULL(c.item_qty, 1) AS share_value
    INTO #part
    FROM #bundle b
    INNER JOIN t_bd_item_combsplit c ON c.comb_item_no = b.item_no
    INNER JOIN t_bd_item_info ci ON ci.item_no = c.item_no

    SELECT flow_id, SUM(share_value) AS total_value, COUNT(1) AS parts
    INTO #total
    FROM #part
    GROUP BY flow_id

    INSERT INTO t_wm_sheet_detail (sheet_no, item_no, real_qty, send_qty, large_qty, valid_price, orgi_price, sale_price,
        sub_amt, tax, cost_price, memo, row_id)
    SELECT @target, p.item_no,
        ISNULL(b.real_qty, 0) * p.item_qty,
        ISNULL(b.send_qty, 0) * p.item_qty,
        ISNULL(b.large_qty, 0) * p.item_qty,
        CASE WHEN ISNULL(b.real_qty, 0) * p.item_qty = 0 THEN 0
             ELSE ISNULL(b.sub_amt, 0) * (CASE WHEN t.total_value = 0 THEN 1.0 / t.parts ELSE p.share_value / t.total_value END)
                  / (ISNULL(b.real_qty, 0) * p.item_qty) END,
        ci.sale_price, ci.sale_price,
        ISNULL(b.sub_amt, 0) * (CASE WHEN t.total_value = 0 THEN 1.0 / t.parts ELSE p.share_value / t.total_value END),
        b.tax, dbo.fn_get_avg_cost(p.item_no, @branch_no), b.memo, b.row_id
    FROM #part p
    INNER JOIN #bundle b ON b.flow_id = p.flow_id
    INNER JOIN #total t ON t.flow_id = p.flow_id
    INNER JOIN t_bd_item_info ci ON ci.item_no = p.item_no

    DELETE FROM t_wm_sheet_detail WHERE flow_id IN (SELECT flow_id FROM #bundle)

    DROP TABLE #total
    DROP TABLE #part
    DROP TABLE #bundle
END
GO
