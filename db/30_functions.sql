-- The scalar and table-valued functions that the SQL text of the jobs calls (dbo.fn_get_*, dbo.f_get_zjm,
-- dbo.split, fn_split_STR). Name lookups return NULL for an unknown code, so callers' ISNULL(...) applies;
-- prices and quantities return 0 where nothing is found, because callers read them as decimal.
-- Branch prices (t_pc_branch_price) are kept per store: a branch number is looked up as given and then by its
-- first four characters, the store it belongs to.

-- Name of a branch (store or warehouse) by its number.
CREATE FUNCTION [dbo].[fn_get_branch_name](@branch_no varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 branch_name FROM t_bd_branch_info WHERE branch_no = @branch_no)
END
GO

-- Name of an operator by operator number.
CREATE FUNCTION [dbo].[fn_get_oper_name](@oper_id varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 oper_name FROM t_sys_operator WHERE oper_id = @oper_id)
END
GO

-- Name of a member card type (t_rm_vip_type.type_id).
CREATE FUNCTION [dbo].[fn_get_card_type_name](@card_type varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 type_name FROM t_rm_vip_type WHERE type_id = @card_type)
END
GO

-- Name of a supplier or customer; @supcust_flag is 'S' for suppliers, 'C' for customers (NULL: either).
CREATE FUNCTION [dbo].[fn_get_sup_name](@supcust_no varchar(40), @supcust_flag varchar(10))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 sup_name FROM t_bd_supcust_info
            WHERE supcust_no = @supcust_no AND (@supcust_flag IS NULL OR supcust_flag = @supcust_flag))
END
GO

-- Name of an item class by class number (any level: callers pass LEFT(item_clsno, n)).
CREATE FUNCTION [dbo].[fn_get_cls_name](@item_clsno varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = @item_clsno)
END
GO

-- Name of an item brand.
CREATE FUNCTION [dbo].[fn_get_brand_name](@item_brand varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE item_brand = @item_brand)
END
GO

-- Name of an item.
CREATE FUNCTION [dbo].[fn_get_item_name](@item_no varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 item_name FROM t_bd_item_info WHERE item_no = @item_no)
END
GO

-- Name of a member by card id.
CREATE FUNCTION [dbo].[fn_get_vip_name](@card_id varchar(40))
RETURNS nvarchar(200)
AS
BEGIN
    RETURN (SELECT TOP 1 vip_name FROM t_rm_vip_info WHERE card_id = @card_id)
END
GO

-- Name of a sheet type (t_sys_sheet_no) by the trans_no of a stock flow; an unknown type gives the flow's memo,
-- and without one the trans_no itself.
CREATE FUNCTION [dbo].[fn_get_sheet_name](@trans_no varchar(40), @memo nvarchar(500))
RETURNS nvarchar(500)
AS
BEGIN
    DECLARE @name nvarchar(500)
    SELECT TOP 1 @name = sheet_name FROM t_sys_sheet_no WHERE sheet_id = @trans_no
    IF ISNULL(@name, '') = ''
        SET @name = ISNULL(NULLIF(@memo, ''), @trans_no)
    RETURN @name
END
GO

-- A price column of an item at a branch: the value in the branch's own price row, else in its store's row,
-- else the item's own price. @price_name names the column: price (purchase), sale_price, vip_price,
-- vip_price2..5, base_price (wholesale), base_price1..8, scheme_price. Unknown names give NULL.
CREATE FUNCTION [dbo].[fn_get_branch_price](@item_no varchar(40), @price_name varchar(40), @branch_no varchar(40))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @price numeric(16,4)
    SELECT TOP 1 @price = p.price
    FROM (SELECT branch_no, CASE @price_name
                 WHEN 'price' THEN price WHEN 'sale_price' THEN sale_price WHEN 'vip_price' THEN vip_price
                 WHEN 'vip_price2' THEN vip_price2 WHEN 'vip_price3' THEN vip_price3 WHEN 'vip_price4' THEN vip_price4
                 WHEN 'vip_price5' THEN vip_price5 WHEN 'base_price' THEN base_price WHEN 'base_price1' THEN base_price1
                 WHEN 'base_price2' THEN base_price2 WHEN 'base_price3' THEN base_price3 WHEN 'base_price4' THEN base_price4
                 WHEN 'base_price5' THEN base_price5 WHEN 'base_price6' THEN base_price6 WHEN 'base_price7' THEN base_price7
                 WHEN 'base_price8' THEN base_price8 WHEN 'scheme_price' THEN scheme_price END AS price
          FROM t_pc_branch_price
          WHERE item_no = @item_no AND (branch_no = @branch_no OR branch_no = LEFT(@branch_no, 4))) AS p
    WHERE p.price IS NOT NULL
    ORDER BY LEN(p.branch_no) DESC
    IF @price IS NULL
        SELECT @price = CASE @price_name
                WHEN 'price' THEN price WHEN 'sale_price' THEN sale_price WHEN 'vip_price' THEN vip_price
                WHEN 'vip_price2' THEN vip_price2 WHEN 'vip_price3' THEN vip_price3 WHEN 'vip_price4' THEN vip_price4
                WHEN 'vip_price5' THEN vip_price5 WHEN 'base_price' THEN base_price WHEN 'base_price1' THEN base_price1
                WHEN 'base_price2' THEN base_price2 WHEN 'base_price3' THEN base_price3 WHEN 'base_price4' THEN base_price4
                WHEN 'base_price5' THEN base_price5 WHEN 'base_price6' THEN base_price6 WHEN 'base_price7' THEN base_price7
                WHEN 'base_price8' THEN base_price8 WHEN 'scheme_price' THEN scheme_price END
        FROM t_bd_item_info WHERE item_no = @item_no
    RETURN @price
END
GO

-- A price column of an item for a branch of the given trade type (the branch's trade_type, passed by the
-- caller); the price follows the branch price rule of fn_get_branch_price.
CREATE FUNCTION [dbo].[fn_get_item_price](@item_no varchar(40), @price_name varchar(40), @branch_no varchar(40), @trade_type varchar(10))
RETURNS numeric(16,4)
AS
BEGIN
    RETURN dbo.fn_get_branch_price(@item_no, @price_name, @branch_no)
END
GO

-- Sale price of an item at a branch.
CREATE FUNCTION [dbo].[fn_get_sale_price](@item_no varchar(40), @branch_no varchar(40))
RETURNS numeric(16,4)
AS
BEGIN
    RETURN ISNULL(dbo.fn_get_branch_price(@item_no, 'sale_price', @branch_no), 0)
END
GO

-- A flag of an item at a branch (@flag_name 'sale_flag'): the branch price row's value, else the item's.
CREATE FUNCTION [dbo].[fn_get_item_saleflag](@item_no varchar(40), @flag_name varchar(40), @branch_no varchar(40))
RETURNS varchar(10)
AS
BEGIN
    DECLARE @flag varchar(10)
    IF @flag_name = 'sale_flag'
    BEGIN
        SELECT TOP 1 @flag = sale_flag FROM t_pc_branch_price
        WHERE item_no = @item_no AND (branch_no = @branch_no OR branch_no = LEFT(@branch_no, 4)) AND ISNULL(sale_flag, '') <> ''
        ORDER BY LEN(branch_no) DESC
        IF @flag IS NULL
            SELECT @flag = sale_flag FROM t_bd_item_info WHERE item_no = @item_no
    END
    RETURN @flag
END
GO

-- Moving average cost of an item at a branch (t_im_branch_stock.avg_cost of the branch, else of its store);
-- an item without a cost there is valued at its purchase price.
CREATE FUNCTION [dbo].[fn_get_avg_cost](@item_no varchar(40), @branch_no varchar(40))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @cost numeric(16,4)
    SELECT TOP 1 @cost = avg_cost FROM t_im_branch_stock
    WHERE item_no = @item_no AND (branch_no = @branch_no OR branch_no = LEFT(@branch_no, 4)) AND avg_cost IS NOT NULL
    ORDER BY LEN(branch_no) DESC
    IF @cost IS NULL
        SET @cost = dbo.fn_get_branch_price(@item_no, 'price', @branch_no)
    RETURN ISNULL(@cost, 0)
END
GO

-- Special price of an item at a store today: the lowest price of the approved special-price promotions
-- (t_rm_plan_master.rule_no 'PS') that are running now, on today's weekday (week mask, Monday first), for all
-- customers, at the store or at every store, with the item's line not stopped. 0 when there is none.
CREATE FUNCTION [dbo].[fn_get_spec_price](@item_no varchar(40), @branch_no varchar(40))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @price numeric(16,4), @day int
    SET @day = DATEDIFF(day, '19000101', GETDATE()) % 7 + 1
    SELECT @price = MIN(CONVERT(numeric(16,4), r.rule_val))
    FROM t_rm_plan_master m
    INNER JOIN t_rm_plan_detail i ON i.plan_no = m.plan_no AND i.rule_para LIKE 'ITEM%' AND i.rule_val = @item_no
    INNER JOIN t_rm_plan_detail r ON r.plan_no = i.plan_no AND r.row_id = i.row_id AND r.rule_para LIKE 'R%'
    WHERE m.rule_no = 'PS' AND m.approve_flag = '1'
      AND m.begin_date <= GETDATE() AND m.end_date >= GETDATE()
      AND (ISNULL(m.week, '') = '' OR SUBSTRING(m.week, @day, 1) = '1')
      AND (m.vip_type IS NULL OR m.vip_type LIKE '%ALL%' OR m.vip_type = '无')
      AND ISNULL(i.stop_flag, '0') <> '1'
      AND (NOT EXISTS (SELECT 1 FROM t_rm_plan_branch b WHERE b.plan_no = m.plan_no)
           OR EXISTS (SELECT 1 FROM t_rm_plan_branch b WHERE b.plan_no = m.plan_no AND b.branch_no IN (LEFT(@branch_no, 4), @branch_no)))
    RETURN ISNULL(@price, 0)
END
GO

-- Price of an item at a branch by price type: '0' purchase price, '1' wholesale price, '2' sale price,
-- '3' cost (moving average), 'X' the special price running now (the sale price when there is none);
-- any other type gives the sale price.
CREATE FUNCTION [dbo].[fn_get_item_price_base](@item_no varchar(40), @branch_no varchar(40), @price_type varchar(10))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @price numeric(16,4)
    IF @price_type = '0'
        SET @price = dbo.fn_get_branch_price(@item_no, 'price', @branch_no)
    ELSE IF @price_type = '1'
        SET @price = dbo.fn_get_branch_price(@item_no, 'base_price', @branch_no)
    ELSE IF @price_type = '3'
        SET @price = dbo.fn_get_avg_cost(@item_no, @branch_no)
    ELSE
    BEGIN
        IF @price_type = 'X'
            SET @price = NULLIF(dbo.fn_get_spec_price(@item_no, @branch_no), 0)
        IF @price IS NULL
            SET @price = dbo.fn_get_branch_price(@item_no, 'sale_price', @branch_no)
    END
    RETURN ISNULL(@price, 0)
END
GO

-- Tax rate of an item: @tax_type '1' the purchase (input) tax, otherwise the sale (output) tax. The item's rates
-- are passed in by the caller; a missing one is read from the item. Branch and date are the caller's context
-- (no branch- or date-bound rates are kept).
CREATE FUNCTION [dbo].[fn_get_item_tax](@item_no varchar(40), @branch_no varchar(40), @date varchar(30), @tax_type varchar(10),
    @purchase_tax numeric(16,4), @sale_tax numeric(16,4))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @tax numeric(16,4)
    SET @tax = CASE WHEN @tax_type = '1' THEN @purchase_tax ELSE @sale_tax END
    IF @tax IS NULL
        SELECT @tax = CASE WHEN @tax_type = '1' THEN purchase_tax ELSE sale_tax END
        FROM t_bd_item_info WHERE item_no = @item_no
    RETURN ISNULL(@tax, 0)
END
GO

-- Stock of an item over the branches matching @like_branch_no (a LIKE pattern, e.g. '0001%'); rows bound to
-- another supplier are left out.
CREATE FUNCTION [dbo].[fn_get_stock_qty2](@like_branch_no varchar(40), @item_no varchar(40), @supcust_no varchar(40))
RETURNS numeric(16,4)
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(stock_qty), 0) FROM t_im_branch_stock
            WHERE branch_no LIKE @like_branch_no AND item_no = @item_no
              AND (@supcust_no IS NULL OR ISNULL(supcust_no, '') = '' OR supcust_no = @supcust_no))
END
GO

-- The stock item that a sold item is converted to: the parent of a conversion bundle (t_bd_item_combsplit whose
-- parent has combine_sta '4') when the item is one of its parts, else the item itself.
CREATE FUNCTION [dbo].[fn_get_conver_item](@item_no varchar(40))
RETURNS varchar(40)
AS
BEGIN
    DECLARE @parent varchar(40)
    SELECT TOP 1 @parent = c.comb_item_no
    FROM t_bd_item_combsplit c INNER JOIN t_bd_item_info i ON i.item_no = c.comb_item_no
    WHERE c.item_no = @item_no AND i.combine_sta = '4'
    ORDER BY c.comb_item_no
    RETURN ISNULL(@parent, @item_no)
END
GO

-- Whether an item counted on a partial stock count lies outside the count's range: '1' when it does (an extra
-- item), '0' when the range covers it. The range is the sheet's oper_range ('0' whole store, '1' items,
-- '2' classes, '3' brands) with the comma-separated codes of @check_cls (classes match by prefix).
-- NULL when the sheet is unknown.
CREATE FUNCTION [dbo].[fn_get_many_checksum](@sheet_no varchar(40), @check_cls varchar(4000), @item_no varchar(40))
RETURNS varchar(1)
AS
BEGIN
    DECLARE @range varchar(10), @item_clsno varchar(40), @item_brand varchar(40), @code varchar(40), @pos int, @list varchar(4000)
    SELECT @range = ISNULL(oper_range, '0') FROM t_im_check_init WHERE sheet_no = @sheet_no
    IF @range IS NULL
        RETURN NULL
    IF @range NOT IN ('1', '2', '3')
        RETURN '0'
    SELECT @item_clsno = item_clsno, @item_brand = item_brand FROM t_bd_item_info WHERE item_no = @item_no
    SET @list = ISNULL(@check_cls, '')
    IF RIGHT(@list, 1) <> ','
        SET @list = @list + ','
    WHILE LEN(@list) > 0
    BEGIN
        SET @pos = CHARINDEX(',', @list)
        SET @code = LTRIM(RTRIM(LEFT(@list, @pos - 1)))
        SET @list = SUBSTRING(@list, @pos + 1, 4000)
        IF @code <> ''
        BEGIN
            IF @range = '1' AND @code = @item_no
                RETURN '0'
            IF @range = '2' AND LEFT(@item_clsno, LEN(@code)) = @code
                RETURN '0'
            IF @range = '3' AND @code = @item_brand
                RETURN '0'
        END
    END
    RETURN '1'
END
GO

-- Begin or end of the day of @date: @flag 0 gives 00:00:00.000, 1 gives 23:59:59.997 (the last datetime of the
-- day, for BETWEEN).
CREATE FUNCTION [dbo].[fn_get_time](@date datetime, @flag int)
RETURNS datetime
AS
BEGIN
    DECLARE @day datetime
    SET @day = CONVERT(datetime, CONVERT(varchar(10), @date, 120), 120)
    IF @flag = 1
        SET @day = DATEADD(millisecond, -3, DATEADD(day, 1, @day))
    RETURN @day
END
GO

-- Mnemonic code (zjm) of a name: the upper-case first letter of each Chinese character's pinyin, letters and
-- digits kept (upper case), anything else dropped; e.g. N'苹果A1' gives 'PGA1'. A Chinese character takes the
-- letter of the nearest first-syllable character at or below it in the pinyin order of the Chinese_PRC collation.
CREATE FUNCTION [dbo].[f_get_zjm](@str nvarchar(500))
RETURNS varchar(500)
AS
BEGIN
    DECLARE @zjm varchar(500), @c nchar(1), @l varchar(1), @i int
    SET @zjm = ''
    SET @i = 1
    WHILE @i <= LEN(@str)
    BEGIN
        SET @c = SUBSTRING(@str, @i, 1)
        SET @l = NULL
        IF UNICODE(@c) BETWEEN 19968 AND 40869
        BEGIN
            SELECT TOP 1 @l = b.l
            FROM (VALUES ('A', N'啊'), ('A', N'阿'), ('A', N'锕'),
                         ('B', N'八'), ('B', N'巴'), ('B', N'扒'), ('B', N'叭'), ('B', N'吧'), ('B', N'芭'), ('B', N'疤'), ('B', N'笆'), ('B', N'捌'), ('B', N'粑'),
                         ('C', N'擦'), ('C', N'嚓'),
                         ('D', N'搭'), ('D', N'答'), ('D', N'耷'), ('D', N'哒'), ('D', N'嗒'), ('D', N'褡'),
                         ('E', N'婀'), ('E', N'屙'), ('E', N'俄'), ('E', N'娥'), ('E', N'峨'), ('E', N'鹅'), ('E', N'蛾'), ('E', N'额'), ('E', N'讹'),
                         ('F', N'发'),
                         ('G', N'旮'), ('G', N'伽'), ('G', N'嘎'), ('G', N'噶'),
                         ('H', N'哈'), ('H', N'铪'),
                         ('J', N'几'), ('J', N'讥'), ('J', N'击'), ('J', N'叽'), ('J', N'饥'), ('J', N'机'), ('J', N'肌'), ('J', N'鸡'), ('J', N'积'), ('J', N'基'), ('J', N'激'),
                         ('K', N'咔'), ('K', N'喀'), ('K', N'咖'),
                         ('L', N'垃'), ('L', N'拉'), ('L', N'啦'), ('L', N'邋'),
                         ('M', N'妈'), ('M', N'嬷'), ('M', N'麻'), ('M', N'蟆'),
                         ('N', N'拿'), ('N', N'哪'), ('N', N'镎'),
                         ('O', N'噢'), ('O', N'哦'), ('O', N'喔'),
                         ('P', N'趴'), ('P', N'啪'), ('P', N'葩'),
                         ('Q', N'七'), ('Q', N'妻'), ('Q', N'柒'), ('Q', N'凄'), ('Q', N'栖'), ('Q', N'戚'), ('Q', N'期'), ('Q', N'欺'), ('Q', N'漆'),
                         ('R', N'然'), ('R', N'燃'), ('R', N'髯'), ('R', N'蚺'),
                         ('S', N'仨'), ('S', N'撒'), ('S', N'洒'),
                         ('T', N'他'), ('T', N'她'), ('T', N'它'), ('T', N'趿'), ('T', N'铊'), ('T', N'塌'), ('T', N'溻'), ('T', N'踏'),
                         ('W', N'哇'), ('W', N'挖'), ('W', N'洼'), ('W', N'娲'), ('W', N'蛙'),
                         ('X', N'夕'), ('X', N'汐'), ('X', N'西'), ('X', N'吸'), ('X', N'希'), ('X', N'昔'), ('X', N'析'), ('X', N'息'), ('X', N'悉'), ('X', N'惜'), ('X', N'稀'), ('X', N'溪'), ('X', N'锡'), ('X', N'熙'), ('X', N'嘻'), ('X', N'膝'),
                         ('Y', N'丫'), ('Y', N'压'), ('Y', N'呀'), ('Y', N'押'), ('Y', N'鸦'), ('Y', N'桠'), ('Y', N'鸭'),
                         ('Z', N'匝'), ('Z', N'咂'), ('Z', N'扎'), ('Z', N'哳')) AS b(l, w)
            WHERE b.w <= @c COLLATE Chinese_PRC_CI_AS
            ORDER BY b.w COLLATE Chinese_PRC_CI_AS DESC
            SET @zjm = @zjm + ISNULL(@l, 'A')
        END
        ELSE IF @c LIKE '[A-Za-z0-9]'
            SET @zjm = @zjm + UPPER(@c)
        SET @i = @i + 1
    END
    RETURN @zjm
END
GO

-- The items of a separated list, one row each in column col; empty items are left out
-- (so '01,02,' gives '01' and '02').
CREATE FUNCTION [dbo].[split](@str varchar(8000), @separator varchar(10))
RETURNS @items TABLE (col varchar(4000))
AS
BEGIN
    DECLARE @pos int, @item varchar(4000)
    WHILE LEN(@str) > 0
    BEGIN
        SET @pos = CHARINDEX(@separator, @str)
        IF @pos = 0
        BEGIN
            SET @item = @str
            SET @str = ''
        END
        ELSE
        BEGIN
            SET @item = LEFT(@str, @pos - 1)
            SET @str = SUBSTRING(@str, @pos + LEN(@separator), 8000)
        END
        IF @item <> ''
            INSERT INTO @items (col) VALUES (@item)
    END
    RETURN
END
GO

-- The same list split as dbo.split, under the name the member reports call (without a schema).
CREATE FUNCTION [dbo].[fn_split_STR](@str varchar(8000), @separator varchar(10))
RETURNS @items TABLE (col varchar(4000))
AS
BEGIN
    INSERT INTO @items (col) SELECT col FROM dbo.split(@str, @separator)
    RETURN
END
GO
