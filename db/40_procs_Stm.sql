-- Stored procedures of the stock jobs (src/Stm): the lines of the stock sheets (t_im_sheet_detail,
-- table type im_sheet_detail) and of the pre-count sheets (t_im_checkrecord_detail, table type
-- im_checkrecord_detail), handed in as a table when GetExistProc finds the procedure.

-- Writes the lines of a stock sheet (loss JO, transfer-out OO ...) handed in as a table.
CREATE PROCEDURE [dbo].[pr_insert_im_sheet_detail] @detail [dbo].[im_sheet_detail] READONLY
AS
BEGIN
    INSERT INTO t_im_sheet_detail (sheet_no, item_no, order_qty, real_qty, large_qty, orgi_price, valid_price, sub_amt,
        sale_price, tax, valid_date, other1, other2, other3, num1, num2, num3, memo, produce_date, row_id, item_barcode)
    SELECT sheet_no, item_no, order_qty, real_qty, large_qty, orgi_price, valid_price, sub_amt,
        sale_price, tax, valid_date, other1, other2, other3, num1, num2, num3, memo, produce_date, row_id, item_barcode
    FROM @detail
END
GO

-- Writes the lines of a pre-count sheet handed in as a table.
CREATE PROCEDURE [dbo].[pr_insert_im_checkrecord_detail] @detail [dbo].[im_checkrecord_detail] READONLY
AS
BEGIN
    INSERT INTO t_im_checkrecord_detail (sheet_no, item_no, c_qty, f_qty, m_qty, item_barcode, row_id)
    SELECT sheet_no, item_no, c_qty, f_qty, m_qty, item_barcode, row_id
    FROM @detail
END
GO

-- Starts the stock-take @as_checkno of the branch @as_branch (PDAppService.SaveCheckNo). The items it
-- covers are the stock items (item_stock '1') of its range: @range '1' the items, '2' the classes (by
-- prefix) and '3' the brands named in the comma-separated list (@as_itemclsno for items and classes,
-- @as_itembrand for brands); any other range covers every stock item. For each it keeps the stock the
-- stock-take begins with (t_im_check_bak, which the count sheets of the stock-take compare with) and
-- writes a stock-take line (t_im_check_sum): that stock, not yet counted, at the branch's average cost
-- (else the item's purchase price) and sale price (else the item's).
CREATE PROCEDURE [dbo].[pr_im_check_init] @as_checkno varchar(30), @range varchar(30), @as_branch varchar(30),
    @as_itemclsno varchar(max), @as_itembrand varchar(max)
AS
BEGIN
    DECLARE @codes TABLE (code varchar(4000))
    INSERT INTO @codes (code)
    SELECT LTRIM(RTRIM(col)) FROM dbo.split(CASE WHEN @range = '3' THEN ISNULL(@as_itembrand, '') ELSE ISNULL(@as_itemclsno, '') END, ',')
    WHERE LTRIM(RTRIM(col)) <> ''

    SELECT i.item_no INTO #check_items
    FROM t_bd_item_info i
    WHERE i.item_stock = '1'
      AND (ISNULL(@range, '') NOT IN ('1', '2', '3')
           OR (@range = '1' AND i.item_no IN (SELECT code FROM @codes))
           OR (@range = '2' AND EXISTS (SELECT 1 FROM @codes c WHERE i.item_clsno LIKE c.code + '%'))
           OR (@range = '3' AND i.item_brand IN (SELECT code FROM @codes)))

    INSERT INTO t_im_check_bak (sheet_no, branch_no, item_no, stock_qty)
    SELECT @as_checkno, @as_branch, t.item_no, ISNULL(s.stock_qty, 0)
    FROM #check_items t
    LEFT JOIN t_im_branch_stock s ON s.branch_no = @as_branch AND s.item_no = t.item_no

    INSERT INTO t_im_check_sum (sheet_no, branch_no, item_no, stock_qty, in_price, sale_price, process_status, row_id)
    SELECT @as_checkno, @as_branch, i.item_no, ISNULL(s.stock_qty, 0), ISNULL(s.avg_cost, i.price),
        ISNULL(p.sale_price, i.sale_price), '0', ROW_NUMBER() OVER (ORDER BY i.item_no)
    FROM #check_items t
    INNER JOIN t_bd_item_info i ON i.item_no = t.item_no
    LEFT JOIN t_im_branch_stock s ON s.branch_no = @as_branch AND s.item_no = i.item_no
    LEFT JOIN t_pc_branch_price p ON p.branch_no = LEFT(@as_branch, 4) AND p.item_no = i.item_no

    DROP TABLE #check_items
END
GO
