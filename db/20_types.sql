-- The table types that the jobs pass as table-valued parameters (SqlDbType.Structured, TypeName = ...).
-- SqlClient binds a DataTable to them by column position, so each column list is in the order in which
-- the callers build their DataTables; the types are those of the detail table the rows belong to.

-- Detail lines of a stock sheet (t_im_sheet_detail) or a store sheet (t_ms_sheet_detail), for pr_insert_im_sheet_detail and pr_insert_ms_sheet_detail.
CREATE TYPE [dbo].[im_sheet_detail] AS TABLE (
    [sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [order_qty] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [large_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [valid_price] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [other3] nvarchar(100) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [num3] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [produce_date] datetime NULL,
    [row_id] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL
);
GO

-- Count lines of a stock-count record (t_im_checkrecord_detail), for pr_insert_im_checkrecord_detail.
CREATE TYPE [dbo].[im_checkrecord_detail] AS TABLE (
    [sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [c_qty] numeric(16,4) NULL,
    [f_qty] numeric(16,4) NULL,
    [m_qty] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [row_id] numeric(16,4) NULL
);
GO

-- Lines of a stock-count sheet (t_im_check_detail), for pr_insert_im_check_detail.
CREATE TYPE [dbo].[im_check_detail] AS TABLE (
    [sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [check_date] datetime NULL,
    [in_price] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [recheck_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [item_barcode] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [valid_date] datetime NULL,
    [stock_qty] numeric(16,4) NULL
);
GO

-- Lines of a price-change sheet (t_pc_price_flow_detail), for pr_insert_pc_price_flow_detail.
CREATE TYPE [dbo].[pc_price_flow_detail] AS TABLE (
    [sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [price_type] varchar(10) NULL,
    [start_date] datetime NULL,
    [end_date] datetime NULL,
    [begin_time] datetime NULL,
    [end_time] datetime NULL,
    [week] varchar(10) NULL,
    [old_price] numeric(16,4) NULL,
    [new_price] numeric(16,4) NULL,
    [discount] numeric(16,4) NULL,
    [buy_qty] numeric(16,4) NULL,
    [limited_qty] numeric(16,4) NULL,
    [stock_qty] numeric(16,4) NULL,
    [dec_rate] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [old_price1] numeric(16,4) NULL,
    [new_price1] numeric(16,4) NULL,
    [old_price2] numeric(16,4) NULL,
    [new_price2] numeric(16,4) NULL,
    [old_price3] numeric(16,4) NULL,
    [new_price3] numeric(16,4) NULL,
    [old_price4] numeric(16,4) NULL,
    [new_price4] numeric(16,4) NULL,
    [old_price5] numeric(16,4) NULL,
    [new_price5] numeric(16,4) NULL,
    [old_price6] numeric(16,4) NULL,
    [new_price6] numeric(16,4) NULL,
    [old_vip1] numeric(16,4) NULL,
    [new_vip1] numeric(16,4) NULL,
    [old_vip2] numeric(16,4) NULL,
    [new_vip2] numeric(16,4) NULL,
    [old_vip3] numeric(16,4) NULL,
    [new_vip3] numeric(16,4) NULL,
    [old_vip4] numeric(16,4) NULL,
    [new_vip4] numeric(16,4) NULL,
    [old_vip5] numeric(16,4) NULL,
    [new_vip5] numeric(16,4) NULL,
    [group_no] varchar(40) NULL,
    [old_base1] numeric(16,4) NULL,
    [new_base1] numeric(16,4) NULL,
    [old_base2] numeric(16,4) NULL,
    [new_base2] numeric(16,4) NULL,
    [old_base3] numeric(16,4) NULL,
    [new_base3] numeric(16,4) NULL,
    [old_base4] numeric(16,4) NULL,
    [new_base4] numeric(16,4) NULL,
    [old_base5] numeric(16,4) NULL,
    [new_base5] numeric(16,4) NULL,
    [old_base6] numeric(16,4) NULL,
    [new_base6] numeric(16,4) NULL,
    [old_base7] numeric(16,4) NULL,
    [new_base7] numeric(16,4) NULL,
    [old_base8] numeric(16,4) NULL,
    [new_base8] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [old_lyrate] numeric(16,4) NULL,
    [new_lyrate] numeric(16,4) NULL
);
GO

-- Changed lines of a wholesale sheet (t_wm_sheet_detail, keyed by flow_id), for pr_update_wm_sheet_detail.
CREATE TYPE [dbo].[wm_sheet_detail] AS TABLE (
    [flow_id] numeric(18,0) NULL,
    [sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [orgi_price] numeric(16,4) NULL,
    [valid_price] numeric(16,4) NULL,
    [order_qty] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [large_qty] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [cost_price] numeric(16,4) NULL,
    [send_qty] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [come_num] numeric(16,4) NULL,
    [memo1] nvarchar(500) NULL,
    [memo2] nvarchar(500) NULL,
    [row_id] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [produce_date] datetime NULL,
    [valid_date] datetime NULL
);
GO
