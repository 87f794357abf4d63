-- The tables the code reads and writes, as SQL Server holds them: every column that the entities of
-- src/EVMETOR/ESHOP5/Entity map or that the SQL text of the jobs names, with the type the code implies
-- (dates compared with dates are datetime, the day-summary tables keep their day as 'yyyy-MM-dd' text).
-- Keys follow the entities ([Key], [DatabaseGenerated(Identity)]) and, where the SQL text relies on more, the
-- SQL (t_rm_plan_detail holds one row per rule parameter of a line). A value column that an entity does not
-- allow to be NULL gets a default, and so does a quantity or amount that the entities leave out (an insert
-- through EF skips it, and the reports add it up). Loaded into an empty database, in file-name order.

CREATE TABLE [dbo].[mess_t_sys_system] (
    [sys_var_id] varchar(40) NOT NULL,
    [sys_var_value] nvarchar(max) NULL,
    CONSTRAINT [PK_mess_t_sys_system] PRIMARY KEY ([sys_var_id])
);

CREATE TABLE [dbo].[RptABCSaleSummary] (
    [oper_id] varchar(40) NULL,
    [rpttype] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [unit_no] varchar(40) NULL,
    [item_size] varchar(40) NULL,
    [item_clsno] varchar(40) NULL,
    [item_brand] varchar(40) NULL,
    [sale_qty] numeric(16,4) NULL DEFAULT (0),
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [profit_amt] numeric(16,4) NULL DEFAULT (0),
    [amt_rate] numeric(16,4) NULL,
    [all_amt_rate] numeric(16,4) NULL,
    [abc_type] varchar(10) NULL
);

CREATE TABLE [dbo].[RptSalesDayAnalysis] (
    [oper_month] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [qty_1] numeric(16,4) NULL DEFAULT (0),
    [qty_2] numeric(16,4) NULL DEFAULT (0),
    [qty_3] numeric(16,4) NULL DEFAULT (0),
    [qty_4] numeric(16,4) NULL DEFAULT (0),
    [qty_5] numeric(16,4) NULL DEFAULT (0),
    [qty_6] numeric(16,4) NULL DEFAULT (0),
    [qty_7] numeric(16,4) NULL DEFAULT (0),
    [qty_8] numeric(16,4) NULL DEFAULT (0),
    [qty_9] numeric(16,4) NULL DEFAULT (0),
    [qty_10] numeric(16,4) NULL DEFAULT (0),
    [qty_11] numeric(16,4) NULL DEFAULT (0),
    [qty_12] numeric(16,4) NULL DEFAULT (0),
    [qty_13] numeric(16,4) NULL DEFAULT (0),
    [qty_14] numeric(16,4) NULL DEFAULT (0),
    [qty_15] numeric(16,4) NULL DEFAULT (0),
    [qty_16] numeric(16,4) NULL DEFAULT (0),
    [qty_17] numeric(16,4) NULL DEFAULT (0),
    [qty_18] numeric(16,4) NULL DEFAULT (0),
    [qty_19] numeric(16,4) NULL DEFAULT (0),
    [qty_20] numeric(16,4) NULL DEFAULT (0),
    [qty_21] numeric(16,4) NULL DEFAULT (0),
    [qty_22] numeric(16,4) NULL DEFAULT (0),
    [qty_23] numeric(16,4) NULL DEFAULT (0),
    [qty_24] numeric(16,4) NULL DEFAULT (0),
    [qty_25] numeric(16,4) NULL DEFAULT (0),
    [qty_26] numeric(16,4) NULL DEFAULT (0),
    [qty_27] numeric(16,4) NULL DEFAULT (0),
    [qty_28] numeric(16,4) NULL DEFAULT (0),
    [qty_29] numeric(16,4) NULL DEFAULT (0),
    [qty_30] numeric(16,4) NULL DEFAULT (0),
    [qty_31] numeric(16,4) NULL DEFAULT (0),
    [amt_1] numeric(16,4) NULL DEFAULT (0),
    [amt_2] numeric(16,4) NULL DEFAULT (0),
    [amt_3] numeric(16,4) NULL DEFAULT (0),
    [amt_4] numeric(16,4) NULL DEFAULT (0),
    [amt_5] numeric(16,4) NULL DEFAULT (0),
    [amt_6] numeric(16,4) NULL DEFAULT (0),
    [amt_7] numeric(16,4) NULL DEFAULT (0),
    [amt_8] numeric(16,4) NULL DEFAULT (0),
    [amt_9] numeric(16,4) NULL DEFAULT (0),
    [amt_10] numeric(16,4) NULL DEFAULT (0),
    [amt_11] numeric(16,4) NULL DEFAULT (0),
    [amt_12] numeric(16,4) NULL DEFAULT (0),
    [amt_13] numeric(16,4) NULL DEFAULT (0),
    [amt_14] numeric(16,4) NULL DEFAULT (0),
    [amt_15] numeric(16,4) NULL DEFAULT (0),
    [amt_16] numeric(16,4) NULL DEFAULT (0),
    [amt_17] numeric(16,4) NULL DEFAULT (0),
    [amt_18] numeric(16,4) NULL DEFAULT (0),
    [amt_19] numeric(16,4) NULL DEFAULT (0),
    [amt_20] numeric(16,4) NULL DEFAULT (0),
    [amt_21] numeric(16,4) NULL DEFAULT (0),
    [amt_22] numeric(16,4) NULL DEFAULT (0),
    [amt_23] numeric(16,4) NULL DEFAULT (0),
    [amt_24] numeric(16,4) NULL DEFAULT (0),
    [amt_25] numeric(16,4) NULL DEFAULT (0),
    [amt_26] numeric(16,4) NULL DEFAULT (0),
    [amt_27] numeric(16,4) NULL DEFAULT (0),
    [amt_28] numeric(16,4) NULL DEFAULT (0),
    [amt_29] numeric(16,4) NULL DEFAULT (0),
    [amt_30] numeric(16,4) NULL DEFAULT (0),
    [amt_31] numeric(16,4) NULL DEFAULT (0),
    [prof_1] numeric(16,4) NULL,
    [prof_2] numeric(16,4) NULL,
    [prof_3] numeric(16,4) NULL,
    [prof_4] numeric(16,4) NULL,
    [prof_5] numeric(16,4) NULL,
    [prof_6] numeric(16,4) NULL,
    [prof_7] numeric(16,4) NULL,
    [prof_8] numeric(16,4) NULL,
    [prof_9] numeric(16,4) NULL,
    [prof_10] numeric(16,4) NULL,
    [prof_11] numeric(16,4) NULL,
    [prof_12] numeric(16,4) NULL,
    [prof_13] numeric(16,4) NULL,
    [prof_14] numeric(16,4) NULL,
    [prof_15] numeric(16,4) NULL,
    [prof_16] numeric(16,4) NULL,
    [prof_17] numeric(16,4) NULL,
    [prof_18] numeric(16,4) NULL,
    [prof_19] numeric(16,4) NULL,
    [prof_20] numeric(16,4) NULL,
    [prof_21] numeric(16,4) NULL,
    [prof_22] numeric(16,4) NULL,
    [prof_23] numeric(16,4) NULL,
    [prof_24] numeric(16,4) NULL,
    [prof_25] numeric(16,4) NULL,
    [prof_26] numeric(16,4) NULL,
    [prof_27] numeric(16,4) NULL,
    [prof_28] numeric(16,4) NULL,
    [prof_29] numeric(16,4) NULL,
    [prof_30] numeric(16,4) NULL,
    [prof_31] numeric(16,4) NULL
);

CREATE TABLE [dbo].[RptSalesMonthAnalysis] (
    [oper_year] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [qty_1] numeric(16,4) NULL DEFAULT (0),
    [qty_2] numeric(16,4) NULL DEFAULT (0),
    [qty_3] numeric(16,4) NULL DEFAULT (0),
    [qty_4] numeric(16,4) NULL DEFAULT (0),
    [qty_5] numeric(16,4) NULL DEFAULT (0),
    [qty_6] numeric(16,4) NULL DEFAULT (0),
    [qty_7] numeric(16,4) NULL DEFAULT (0),
    [qty_8] numeric(16,4) NULL DEFAULT (0),
    [qty_9] numeric(16,4) NULL DEFAULT (0),
    [qty_10] numeric(16,4) NULL DEFAULT (0),
    [qty_11] numeric(16,4) NULL DEFAULT (0),
    [qty_12] numeric(16,4) NULL DEFAULT (0),
    [amt_1] numeric(16,4) NULL DEFAULT (0),
    [amt_2] numeric(16,4) NULL DEFAULT (0),
    [amt_3] numeric(16,4) NULL DEFAULT (0),
    [amt_4] numeric(16,4) NULL DEFAULT (0),
    [amt_5] numeric(16,4) NULL DEFAULT (0),
    [amt_6] numeric(16,4) NULL DEFAULT (0),
    [amt_7] numeric(16,4) NULL DEFAULT (0),
    [amt_8] numeric(16,4) NULL DEFAULT (0),
    [amt_9] numeric(16,4) NULL DEFAULT (0),
    [amt_10] numeric(16,4) NULL DEFAULT (0),
    [amt_11] numeric(16,4) NULL DEFAULT (0),
    [amt_12] numeric(16,4) NULL DEFAULT (0),
    [prof_1] numeric(16,4) NULL,
    [prof_2] numeric(16,4) NULL,
    [prof_3] numeric(16,4) NULL,
    [prof_4] numeric(16,4) NULL,
    [prof_5] numeric(16,4) NULL,
    [prof_6] numeric(16,4) NULL,
    [prof_7] numeric(16,4) NULL,
    [prof_8] numeric(16,4) NULL,
    [prof_9] numeric(16,4) NULL,
    [prof_10] numeric(16,4) NULL,
    [prof_11] numeric(16,4) NULL,
    [prof_12] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_au_project_detail] (
    [au_id] int NOT NULL,
    [sheet_id] varchar(40) NOT NULL,
    [is_pointed] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_au_project_detail] PRIMARY KEY ([au_id], [sheet_id])
);

CREATE TABLE [dbo].[t_au_project_master] (
    [sheet_id] varchar(40) NOT NULL,
    [amt_type] varchar(10) NULL,
    [is_amt] varchar(10) NULL,
    [is_audited] varchar(10) NULL,
    [max_cnt] int NULL,
    [real_cnt] int NULL,
    [sheet_name] nvarchar(200) NULL,
    [table_name] nvarchar(200) NULL,
    [trans_type] varchar(10) NULL,
    CONSTRAINT [PK_t_au_project_master] PRIMARY KEY ([sheet_id])
);

CREATE TABLE [dbo].[t_au_project_operlist] (
    [au_id] int NOT NULL,
    [sheet_id] varchar(40) NOT NULL,
    [oper_id] varchar(40) NOT NULL,
    [check_amt] numeric(16,4) NULL,
    CONSTRAINT [PK_t_au_project_operlist] PRIMARY KEY ([au_id], [sheet_id], [oper_id])
);

CREATE TABLE [dbo].[t_au_sheet_auditflow] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [au_id] int NOT NULL DEFAULT (0),
    [create_date] datetime NULL,
    [creator] varchar(40) NULL,
    [is_audited] varchar(10) NULL,
    [is_pass] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [sheet_id] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_au_sheet_auditflow] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_au_sheet_master] (
    [sheet_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_bd_appitem_info] (
    [item_no] varchar(40) NOT NULL,
    [app_branch_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [base_price] numeric(16,4) NULL,
    [build_date] datetime NULL,
    [change_price] nvarchar(100) NULL,
    [combine_sta] varchar(10) NULL,
    [display_flag] varchar(10) NULL,
    [en_dis] varchar(10) NULL,
    [en_gift] varchar(10) NULL,
    [item_brand] varchar(40) NULL,
    [item_brandname] nvarchar(200) NULL,
    [item_clsno] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [item_picture] nvarchar(max) NULL,
    [item_rem] nvarchar(500) NULL,
    [item_size] varchar(40) NULL,
    [item_stock] nvarchar(100) NULL,
    [item_subname] nvarchar(200) NULL,
    [item_subno] varchar(40) NULL,
    [item_sup_flag] varchar(10) NULL,
    [item_supcust] varchar(40) NULL,
    [main_supcust] varchar(40) NULL,
    [measure_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [po_cycle] int NULL,
    [price] numeric(16,4) NULL,
    [product_area] nvarchar(100) NULL,
    [purchase_spec] numeric(16,4) NULL,
    [purchase_tax] numeric(16,4) NULL,
    [sale_flag] varchar(10) NULL,
    [sale_price] numeric(16,4) NULL,
    [sale_tax] numeric(16,4) NULL,
    [scheme_price] numeric(16,4) NULL,
    [status] varchar(10) NULL,
    [sup_ly_rate] numeric(16,4) NULL,
    [unit_no] varchar(40) NULL,
    [vip_acc_flag] varchar(10) NULL,
    [vip_price] numeric(16,4) NULL,
    [vip_price2] numeric(16,4) NULL,
    [vip_price3] numeric(16,4) NULL,
    [vip_price4] numeric(16,4) NULL,
    [vip_price5] numeric(16,4) NULL,
    [so_cycle] int NULL,
    [automin_flag] varchar(10) NULL,
    [shipment_spec] numeric(16,4) NULL,
    [modify_date] datetime NULL,
    [stop_date] datetime NULL,
    [return_rate] numeric(16,4) NULL,
    [abc] nvarchar(100) NULL,
    [branch_price] nvarchar(100) NULL,
    [sale_min_price] numeric(16,4) NULL,
    [com_flag] varchar(10) NULL,
    [vip_acc_num] numeric(16,4) NULL DEFAULT (0),
    [dpfm_type] varchar(10) NULL,
    [base_price1] numeric(16,4) NULL,
    [base_price2] numeric(16,4) NULL,
    [base_price3] numeric(16,4) NULL,
    [base_price4] numeric(16,4) NULL,
    [base_price5] numeric(16,4) NULL,
    [base_price6] numeric(16,4) NULL,
    [base_price7] numeric(16,4) NULL,
    [base_price8] numeric(16,4) NULL,
    [base_sn_flag] varchar(10) NULL,
    [pro_code1] nvarchar(100) NULL,
    [pro_code2] nvarchar(100) NULL,
    [pro_code3] nvarchar(100) NULL,
    [pro_code4] nvarchar(100) NULL,
    [pro_code5] nvarchar(100) NULL,
    [pro_code6] nvarchar(100) NULL,
    [valid_days] int NULL,
    [modify_oper_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_bd_appitem_info] PRIMARY KEY ([item_no], [app_branch_no])
);

CREATE TABLE [dbo].[t_bd_appointment_service] (
    [flow_id] numeric(16,4) NOT NULL,
    [service_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [flow_no] numeric(16,4) NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_appointment_service] PRIMARY KEY ([flow_id], [service_id])
);

CREATE TABLE [dbo].[t_bd_appointment_set] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [app_interval] int NOT NULL DEFAULT (0),
    [app_qty] int NOT NULL DEFAULT (0),
    [auto_confirm] nvarchar(100) NULL,
    [better_arrive] int NOT NULL DEFAULT (0),
    [branch_no] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_appointment_set] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_bd_appointment_time] (
    [time_no] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [begin_time] varchar(20) NULL,
    [end_time] varchar(20) NULL,
    [flow_id] numeric(16,4) NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_appointment_time] PRIMARY KEY ([time_no])
);

CREATE TABLE [dbo].[t_bd_appointment_week] (
    [time_no] numeric(16,4) NOT NULL,
    [week_no] numeric(16,4) NOT NULL,
    [week_val] nvarchar(100) NULL,
    CONSTRAINT [PK_t_bd_appointment_week] PRIMARY KEY ([time_no], [week_no])
);

CREATE TABLE [dbo].[t_bd_auto_subno] (
    [auto_num] numeric(16,4) NULL DEFAULT (0),
    [item_clsno] varchar(40) NULL,
    [num1] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_bd_base_classes] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [class_del] nvarchar(100) NULL,
    [class_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_base_classes] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_bd_base_code] (
    [type_no] varchar(40) NOT NULL,
    [code_id] varchar(40) NOT NULL,
    [code_code] varchar(40) NULL,
    [code_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_bd_base_code] PRIMARY KEY ([type_no], [code_id])
);

CREATE TABLE [dbo].[t_bd_basecode_type] (
    [type_no] varchar(40) NOT NULL,
    [type_name] nvarchar(200) NULL,
    [use_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_basecode_type] PRIMARY KEY ([type_no])
);

CREATE TABLE [dbo].[t_bd_branch_area] (
    [branch_clsno] varchar(40) NOT NULL,
    [branch_cls_parent] nvarchar(100) NULL,
    [branch_clsname] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_branch_area] PRIMARY KEY ([branch_clsno])
);

CREATE TABLE [dbo].[t_bd_branch_info] (
    [branch_no] varchar(40) NOT NULL,
    [apply_branch_no] varchar(40) NULL,
    [area_no] varchar(40) NULL,
    [branch_clsno] varchar(40) NULL,
    [branch_header] nvarchar(100) NULL,
    [branch_man] varchar(40) NULL,
    [branch_name] nvarchar(200) NULL,
    [branch_tel] varchar(40) NULL,
    [address] nvarchar(200) NULL,
    [branch_typ] varchar(10) NULL,
    [isBranchPay] varchar(10) NULL,
    [IsClose] varchar(10) NULL,
    [isSupVisible] varchar(10) NULL,
    [trade_type] varchar(10) NULL,
    [comb_item_name] nvarchar(200) NULL,
    [geocode] varchar(40) NULL,
    [isviponly] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [pos_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [prevcost_amt] numeric(16,4) NULL DEFAULT (0),
    [prevmonth_amt] numeric(16,4) NULL DEFAULT (0),
    [prevmonth_profit_rate] numeric(16,4) NULL,
    [prevmonth_profitamt] numeric(16,4) NULL DEFAULT (0),
    [prevmonth_soposamt] numeric(16,4) NULL DEFAULT (0),
    [proportion] numeric(16,4) NULL,
    [sale_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_id] varchar(40) NULL,
    [so_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [thisyear_profit] numeric(16,4) NULL,
    [thisyear_salesum] numeric(16,4) NULL DEFAULT (0),
    [pi_limited] numeric(16,4) NULL,
    [oper_num] int NULL DEFAULT (0),
    [area] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_branch_info] PRIMARY KEY ([branch_no])
);

CREATE TABLE [dbo].[t_bd_branch_info_dx] (
    [branch_no] varchar(40) NOT NULL,
    [apply_branch_no] varchar(40) NULL,
    [branch_header] nvarchar(100) NULL,
    [trade_type] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_branch_info_dx] PRIMARY KEY ([branch_no])
);

CREATE TABLE [dbo].[t_bd_branch_info_his] (
    [branch_no] varchar(40) NOT NULL,
    [branch_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_branch_info_his] PRIMARY KEY ([branch_no])
);

CREATE TABLE [dbo].[t_bd_branch_mainsup] (
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [sup_type] varchar(10) NULL,
    [supcust_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_bd_branch_type] (
    [typ] varchar(10) NOT NULL,
    [typ_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_branch_type] PRIMARY KEY ([typ])
);

CREATE TABLE [dbo].[t_bd_branchcls_sku] (
    [branch_no] varchar(40) NOT NULL,
    [item_clsno] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sku] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_branchcls_sku] PRIMARY KEY ([branch_no], [item_clsno])
);

CREATE TABLE [dbo].[t_bd_class_time] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [begin_time] datetime NULL,
    [end_time] datetime NULL,
    CONSTRAINT [PK_t_bd_class_time] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_bd_item_barcode] (
    [item_no] varchar(40) NOT NULL,
    [item_barcode] varchar(40) NOT NULL,
    [bar_code] varchar(40) NULL,
    [barcode] varchar(40) NULL,
    [item_subno] varchar(40) NULL,
    [mid_bar] varchar(40) NULL,
    [midbarcode] varchar(40) NULL,
    [smallbarcode] varchar(40) NULL,
    [sml_bar] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_item_barcode] PRIMARY KEY ([item_no], [item_barcode])
);

CREATE TABLE [dbo].[t_bd_item_bom_detail] (
    [bom_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [comb_item_no] varchar(40) NULL,
    [cost_price] numeric(16,4) NULL,
    [item_qty] numeric(16,4) NULL,
    [loserate] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [unit_qty] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_item_bom_detail] PRIMARY KEY ([bom_no], [item_no])
);

CREATE TABLE [dbo].[t_bd_item_bom_master] (
    [bom_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_bd_item_bom_master] PRIMARY KEY ([bom_no])
);

CREATE TABLE [dbo].[t_bd_item_brand] (
    [item_brand] varchar(40) NOT NULL,
    [area_no] varchar(40) NULL,
    [branch_grant] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [brand_code] varchar(40) NULL,
    [brand_name] nvarchar(200) NULL,
    [brand_parent] nvarchar(100) NULL,
    [item_brandname] nvarchar(200) NULL,
    [licence_type] varchar(10) NULL,
    [samecost_amt] numeric(16,4) NULL DEFAULT (0),
    [samemonth_profit_rate] numeric(16,4) NULL,
    [samemonth_profitamt] numeric(16,4) NULL DEFAULT (0),
    [samemonth_qty] numeric(16,4) NULL DEFAULT (0),
    [samemonth_soposamt] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_item_brand] PRIMARY KEY ([item_brand])
);

CREATE TABLE [dbo].[t_bd_item_cls] (
    [item_clsno] varchar(40) NOT NULL,
    [cls_name] nvarchar(200) NULL,
    [cls_no] varchar(40) NULL,
    [cls_parent] nvarchar(100) NULL,
    [item_clsname] nvarchar(200) NULL,
    [item_flag] varchar(10) NULL,
    [samecost_amt] numeric(16,4) NULL DEFAULT (0),
    [samemonth_profit_rate] numeric(16,4) NULL,
    [samemonth_profitamt] numeric(16,4) NULL DEFAULT (0),
    [samemonth_qty] numeric(16,4) NULL DEFAULT (0),
    [samemonth_soposamt] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_item_cls] PRIMARY KEY ([item_clsno])
);

CREATE TABLE [dbo].[t_bd_item_combsplit] (
    [comb_item_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [item_qty] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_item_combsplit] PRIMARY KEY ([comb_item_no], [item_no])
);

CREATE TABLE [dbo].[t_bd_item_element] (
    [branch_no] varchar(40) NULL,
    [comb_item_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [item_qty] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_bd_item_info] (
    [item_no] varchar(40) NOT NULL,
    [base_price] numeric(16,4) NULL,
    [box_conn_qty] nvarchar(100) NULL,
    [branch_price] nvarchar(100) NULL,
    [combine_sta] varchar(10) NULL,
    [day_clean] nvarchar(100) NULL,
    [direct] nvarchar(100) NULL,
    [is_check_quality_user] int NULL,
    [item_age] nvarchar(100) NULL,
    [item_brand] varchar(40) NULL,
    [item_class] varchar(40) NULL,
    [item_clsno] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [item_order] int NULL,
    [item_rem] nvarchar(500) NULL,
    [item_size] varchar(40) NULL,
    [item_stock] nvarchar(100) NULL,
    [item_subname] nvarchar(200) NULL,
    [item_subno] varchar(40) NULL,
    [item_sup_flag] varchar(10) NULL,
    [item_supcust] varchar(40) NULL,
    [main_supcust] varchar(40) NULL,
    [measure_flag] varchar(10) NULL,
    [package_ratio] int NULL,
    [price] numeric(16,4) NOT NULL DEFAULT (0),
    [product_area] nvarchar(100) NULL,
    [purchase_spec] numeric(16,4) NULL,
    [purchase_tax] numeric(16,4) NULL,
    [rights_flag] varchar(10) NULL,
    [sale_flag] varchar(10) NULL,
    [sale_min_price] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [status] varchar(10) NULL,
    [stock_type] varchar(10) NULL,
    [try_flag] varchar(10) NULL,
    [unit_no] varchar(40) NULL,
    [valid_days] numeric(16,4) NULL,
    [vip_price] numeric(16,4) NULL,
    [amt_all] numeric(16,4) NULL,
    [avg_notsend_profit_amt] numeric(16,4) NULL DEFAULT (0),
    [base_price1] numeric(16,4) NULL,
    [base_price2] numeric(16,4) NULL,
    [base_price3] numeric(16,4) NULL,
    [base_price4] numeric(16,4) NULL,
    [base_price5] numeric(16,4) NULL,
    [base_price6] numeric(16,4) NULL,
    [base_price7] numeric(16,4) NULL,
    [base_price8] numeric(16,4) NULL,
    [branch_clsname] nvarchar(200) NULL,
    [build_date] datetime NULL,
    [certbags_price] numeric(16,4) NULL,
    [change_price] nvarchar(100) NULL,
    [d_branch_no] varchar(40) NULL,
    [en_dis] varchar(10) NULL,
    [en_gift] varchar(10) NULL,
    [item_brandname] nvarchar(200) NULL,
    [item_day_clear] nvarchar(100) NULL,
    [item_englishname] nvarchar(200) NULL,
    [item_intax_no] varchar(40) NULL,
    [item_picture] nvarchar(max) NULL,
    [modify_date] datetime NULL,
    [modify_oper_id] varchar(40) NULL,
    [new_oper_id] varchar(40) NULL,
    [not_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [not_sale_days] int NULL,
    [not_tax_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_amt_all] numeric(16,4) NULL,
    [pos_qty_all] numeric(16,4) NULL,
    [pro_code1] nvarchar(100) NULL,
    [pro_code2] nvarchar(100) NULL,
    [pro_code3] nvarchar(100) NULL,
    [pro_code4] nvarchar(100) NULL,
    [pro_code5] nvarchar(100) NULL,
    [pro_code6] nvarchar(100) NULL,
    [pro_code7] nvarchar(100) NULL,
    [pro_code8] nvarchar(100) NULL,
    [pro_code9] nvarchar(100) NULL,
    [profit_all] numeric(16,4) NULL,
    [qty_all] numeric(16,4) NULL,
    [return_rate] numeric(16,4) NULL,
    [sale_tax] numeric(16,4) NULL,
    [sale_way] varchar(10) NULL,
    [scheme_price] numeric(16,4) NULL,
    [send_amt] numeric(16,4) NULL DEFAULT (0),
    [send_qty] numeric(16,4) NULL DEFAULT (0),
    [sheet_no] varchar(40) NULL,
    [shipment_spec] numeric(16,4) NULL,
    [so_amt_all] numeric(16,4) NULL,
    [so_notsend_amt] numeric(16,4) NULL DEFAULT (0),
    [so_notsend_qty] numeric(16,4) NULL DEFAULT (0),
    [so_qty_all] numeric(16,4) NULL,
    [sup_ly_rate] numeric(16,4) NULL,
    [sup_rate] numeric(16,4) NULL,
    [supcust_name] nvarchar(200) NULL,
    [supcust_no] varchar(40) NULL,
    [thiscost_amt] numeric(16,4) NULL DEFAULT (0),
    [thismonth_amt] numeric(16,4) NULL DEFAULT (0),
    [thismonth_profit_rate] numeric(16,4) NULL,
    [thismonth_profitamt] numeric(16,4) NULL DEFAULT (0),
    [thismonth_qty] numeric(16,4) NULL DEFAULT (0),
    [thismonth_soposamt] numeric(16,4) NULL DEFAULT (0),
    [travel_flag] varchar(10) NULL,
    [used_days] int NULL,
    [valid_date] datetime NULL,
    [vip_acc_flag] varchar(10) NULL,
    [vip_acc_num] numeric(16,4) NULL DEFAULT (0),
    [vip_price2] numeric(16,4) NULL,
    [vip_price3] numeric(16,4) NULL,
    [vip_price4] numeric(16,4) NULL,
    [vip_price5] numeric(16,4) NULL,
    [work_date] datetime NULL,
    [display_flag] varchar(10) NULL,
    [po_cycle] int NULL,
    [so_cycle] int NULL,
    [automin_flag] varchar(10) NULL,
    [stop_date] datetime NULL,
    [abc] nvarchar(100) NULL,
    [com_flag] varchar(10) NULL,
    [dpfm_type] varchar(10) NULL,
    [base_sn_flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [SeasonalGoods] char(1) NULL DEFAULT ('0'),
    CONSTRAINT [PK_t_bd_item_info] PRIMARY KEY ([item_no])
);

CREATE TABLE [dbo].[t_bd_item_location] (
    [branch_no] varchar(40) NOT NULL,
    [location_no] varchar(40) NOT NULL,
    [area_no] varchar(40) NULL,
    [location_typ] varchar(10) NULL,
    [location_x_no] varchar(40) NULL,
    [location_y_no] varchar(40) NULL,
    [location_z_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_bd_item_location] PRIMARY KEY ([branch_no], [location_no])
);

CREATE TABLE [dbo].[t_bd_item_place] (
    [branch_no] varchar(40) NOT NULL,
    [place_no] varchar(40) NOT NULL,
    [parent_place] nvarchar(100) NULL,
    [place_name] nvarchar(200) NULL,
    [status] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_item_place] PRIMARY KEY ([branch_no], [place_no])
);

CREATE TABLE [dbo].[t_bd_item_self] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [status] varchar(10) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_item_self] PRIMARY KEY ([branch_no], [item_no])
);

CREATE TABLE [dbo].[t_bd_item_typ] (
    [typ_code] varchar(40) NOT NULL,
    [typ_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_item_typ] PRIMARY KEY ([typ_code])
);

CREATE TABLE [dbo].[t_bd_item_update_flow] (
    [flag] varchar(10) NULL,
    [item_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [new_itemno] varchar(40) NULL,
    [old_itemno] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_bd_licence_info] (
    [sheet_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [item_barcode] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [licence] nvarchar(100) NULL,
    CONSTRAINT [PK_t_bd_licence_info] PRIMARY KEY ([sheet_no], [item_no], [item_barcode])
);

CREATE TABLE [dbo].[t_bd_licence_type] (
    [type_name] nvarchar(200) NULL,
    [type_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_bd_pallet_type] (
    [color_code] varchar(40) NULL,
    [color_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_bd_parameter_setting] (
    [setting_no] varchar(40) NOT NULL,
    [setting_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_parameter_setting] PRIMARY KEY ([setting_no])
);

CREATE TABLE [dbo].[t_bd_parampro_detail] (
    [pro_id] int NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [rev1] nvarchar(100) NULL,
    CONSTRAINT [PK_t_bd_parampro_detail] PRIMARY KEY ([pro_id], [item_no])
);

CREATE TABLE [dbo].[t_bd_paramset_master] (
    [pro_id] int IDENTITY(1,1) NOT NULL,
    [creationtime] datetime NOT NULL DEFAULT (getdate()),
    [flag] varchar(10) NULL,
    [pro_type] varchar(10) NULL,
    [setting_no] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_paramset_master] PRIMARY KEY ([pro_id])
);

CREATE TABLE [dbo].[t_bd_pay_type] (
    [pay_code] varchar(40) NOT NULL,
    [pay_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_pay_type] PRIMARY KEY ([pay_code])
);

CREATE TABLE [dbo].[t_bd_payment_info] (
    [pay_way] varchar(10) NOT NULL,
    [acc_flag] varchar(10) NULL,
    [jf_flag] varchar(10) NULL,
    [jk_flag] varchar(10) NULL,
    [pay_flag] varchar(10) NULL,
    [pay_memo] nvarchar(500) NULL,
    [pay_name] nvarchar(200) NULL,
    [rate] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_payment_info] PRIMARY KEY ([pay_way])
);

CREATE TABLE [dbo].[t_bd_phone_pitures] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [name] nvarchar(200) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pitures_path] nvarchar(max) NULL,
    [position] nvarchar(100) NULL,
    [sort] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_phone_pitures] PRIMARY KEY ([Id])
);

CREATE TABLE [dbo].[t_bd_price_typ] (
    [price_typ] varchar(10) NOT NULL,
    [price_typ_name] nvarchar(200) NULL,
    [use_flag] bit NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_bd_price_typ] PRIMARY KEY ([price_typ])
);

CREATE TABLE [dbo].[t_bd_province_info] (
    [province_no] varchar(40) NOT NULL,
    [province_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_province_info] PRIMARY KEY ([province_no])
);

CREATE TABLE [dbo].[t_bd_sale_typ] (
    [sale_typ_code] varchar(40) NOT NULL,
    [app_range] nvarchar(100) NULL,
    [sale_typ_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_sale_typ] PRIMARY KEY ([sale_typ_code])
);

CREATE TABLE [dbo].[t_bd_scale_info] (
    [scale_code] varchar(40) NOT NULL,
    [bartype] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [ip_addr] nvarchar(200) NULL,
    [oper_date] datetime NULL,
    [port] int NOT NULL DEFAULT (0),
    [scale_name] nvarchar(200) NULL,
    [status] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_scale_info] PRIMARY KEY ([scale_code])
);

CREATE TABLE [dbo].[t_bd_scale_transfer_flow] (
    [id] int IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [department_no] varchar(40) NULL,
    [down_date] datetime NULL,
    [down_flag] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [scale_code] varchar(40) NULL,
    [scale_type] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_scale_transfer_flow] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_bd_selfpurchase_detail] (
    [sp_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [sup_rate] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_selfpurchase_detail] PRIMARY KEY ([sp_no], [item_no])
);

CREATE TABLE [dbo].[t_bd_selfpurchase_master] (
    [sp_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_date] datetime NULL,
    [confirm_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sp_memo] nvarchar(500) NULL,
    [supcust_no] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_selfpurchase_master] PRIMARY KEY ([sp_no])
);

CREATE TABLE [dbo].[t_bd_service_branch] (
    [service_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_bd_service_branch] PRIMARY KEY ([service_id], [branch_no])
);

CREATE TABLE [dbo].[t_bd_service_group] (
    [group_id] varchar(40) NOT NULL,
    [group_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_service_group] PRIMARY KEY ([group_id])
);

CREATE TABLE [dbo].[t_bd_service_info] (
    [service_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [group_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [service_name] nvarchar(200) NULL,
    [service_pic] nvarchar(max) NULL,
    [service_status] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_service_info] PRIMARY KEY ([service_id])
);

CREATE TABLE [dbo].[t_bd_service_item] (
    [item_no] varchar(40) NOT NULL,
    [item_unit] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_service_item] PRIMARY KEY ([item_no])
);

CREATE TABLE [dbo].[t_bd_supcust_cls] (
    [supcust_clsno] varchar(40) NOT NULL,
    [supcust_cls_parent] nvarchar(100) NULL,
    [supcust_clsname] nvarchar(200) NULL,
    [supcust_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_supcust_cls] PRIMARY KEY ([supcust_clsno])
);

CREATE TABLE [dbo].[t_bd_supcust_info] (
    [supcust_no] varchar(40) NOT NULL,
    [acc_level] varchar(10) NULL,
    [backup_amt] numeric(16,4) NULL,
    [branch_grant] varchar(40) NULL,
    [check_out_date] int NOT NULL DEFAULT (0),
    [check_out_day] int NOT NULL DEFAULT (0),
    [check_out_flag] varchar(10) NULL,
    [credit_amt] numeric(16,4) NULL,
    [discount] numeric(16,4) NULL,
    [IS_CUST] bit NOT NULL DEFAULT (0),
    [mobile] varchar(40) NULL,
    [oper_id] varchar(40) NULL,
    [order_flag] varchar(10) NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [pay_flag] varchar(10) NULL,
    [po_cycle] int NULL,
    [py_code] varchar(40) NULL,
    [sale_way] varchar(10) NULL,
    [sale_way_name] nvarchar(200) NULL,
    [shopcard] varchar(40) NULL,
    [sub_no] varchar(40) NULL,
    [sup_acct_back] nvarchar(100) NULL,
    [sup_acct_name] nvarchar(200) NULL,
    [sup_acct_no] varchar(40) NULL,
    [sup_addr] nvarchar(200) NULL,
    [sup_fax] varchar(40) NULL,
    [sup_man] varchar(40) NULL,
    [sup_name] nvarchar(200) NULL,
    [sup_tax_no] varchar(40) NULL,
    [sup_tel] varchar(40) NULL,
    [sup_type] varchar(10) NULL,
    [supcust_clsno] varchar(40) NULL,
    [supcust_flag] varchar(10) NULL,
    [trans_flag] varchar(10) NULL,
    [vip_bind_type] varchar(10) NULL,
    [autocreate_flag] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_supcust_info] PRIMARY KEY ([supcust_no])
);

CREATE TABLE [dbo].[t_bd_supcust_item] (
    [supcust_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [Branch_no] varchar(40) NOT NULL,
    [appointed_price] numeric(16,4) NULL,
    [bottom_price] numeric(16,4) NULL,
    [last_price] numeric(16,4) NULL,
    [supcust_flag] varchar(10) NULL,
    [top_price] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_supcust_item] PRIMARY KEY ([supcust_no], [item_no], [Branch_no])
);

CREATE TABLE [dbo].[t_bd_technician_cla] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [cla_date] datetime NULL,
    [cla_week] varchar(10) NULL,
    [class_id] numeric(16,4) NULL,
    [technician_no] varchar(40) NULL,
    [time_stamp] timestamp NULL,
    CONSTRAINT [PK_t_bd_technician_cla] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_bd_technician_classes] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [technician_no] varchar(40) NULL,
    [we_fri] int NULL,
    [we_mon] int NULL,
    [we_sat] int NULL,
    [we_sun] int NULL,
    [we_thur] int NULL,
    [we_tues] int NULL,
    [we_wed] int NULL,
    [time_stamp] timestamp NULL,
    CONSTRAINT [PK_t_bd_technician_classes] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_bd_technician_grade] (
    [grade_no] varchar(40) NOT NULL,
    [grade_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_bd_technician_grade] PRIMARY KEY ([grade_no])
);

CREATE TABLE [dbo].[t_bd_technician_info] (
    [technician_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [deduct_amt] numeric(16,4) NULL,
    [grade] varchar(10) NULL,
    [job] nvarchar(100) NULL,
    [memo] nvarchar(500) NULL,
    [mobile] varchar(40) NULL,
    [sex] varchar(10) NULL,
    [technician_name] nvarchar(200) NULL,
    [technician_pic] nvarchar(max) NULL,
    CONSTRAINT [PK_t_bd_technician_info] PRIMARY KEY ([technician_no])
);

CREATE TABLE [dbo].[t_bd_technician_service] (
    [technician_no] varchar(40) NOT NULL,
    [service_id] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_bd_technician_service] PRIMARY KEY ([technician_no], [service_id])
);

CREATE TABLE [dbo].[t_bd_trans_typ] (
    [trans_no] varchar(40) NOT NULL,
    [is_oil] varchar(10) NULL,
    [seq_no] varchar(40) NULL,
    [trans_name] nvarchar(200) NULL,
    [deliver_place] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_trans_typ] PRIMARY KEY ([trans_no])
);

CREATE TABLE [dbo].[t_bd_travel_agency] (
    [agency_no] varchar(40) NOT NULL,
    [address] nvarchar(200) NULL,
    [agency_cls_no] varchar(40) NULL,
    [agency_name] nvarchar(200) NULL,
    [bank_address] nvarchar(200) NULL,
    [bank_cardno] varchar(40) NULL,
    [bank_name] nvarchar(200) NULL,
    [contact_person] nvarchar(100) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [parent_agency] nvarchar(100) NULL,
    [pay_way] varchar(10) NULL,
    [phone] varchar(40) NULL,
    [province_no] varchar(40) NULL,
    CONSTRAINT [PK_t_bd_travel_agency] PRIMARY KEY ([agency_no])
);

CREATE TABLE [dbo].[t_bd_travel_agency_cls] (
    [agency_cls_no] varchar(40) NOT NULL,
    [agency_cls_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [parent_cls_no] varchar(40) NULL,
    [return_rate] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_travel_agency_cls] PRIMARY KEY ([agency_cls_no])
);

CREATE TABLE [dbo].[t_bd_travel_defaultset] (
    [info_type] varchar(10) NOT NULL,
    [default_type] varchar(10) NOT NULL,
    [default_val] nvarchar(100) NULL,
    CONSTRAINT [PK_t_bd_travel_defaultset] PRIMARY KEY ([info_type], [default_type])
);

CREATE TABLE [dbo].[t_bd_travel_driver] (
    [driver_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [company] nvarchar(100) NULL,
    [driver_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [phone] varchar(40) NULL,
    [sex] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_travel_driver] PRIMARY KEY ([driver_no])
);

CREATE TABLE [dbo].[t_bd_travel_guide] (
    [guide_no] varchar(40) NOT NULL,
    [bank_address] nvarchar(200) NULL,
    [bank_cardno] varchar(40) NULL,
    [bank_name] nvarchar(200) NULL,
    [branch_no] varchar(40) NULL,
    [guide_cls_no] varchar(40) NULL,
    [guide_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pay_way] varchar(10) NULL,
    [phone] varchar(40) NULL,
    [sale_discount] numeric(16,4) NULL,
    [sex] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_travel_guide] PRIMARY KEY ([guide_no])
);

CREATE TABLE [dbo].[t_bd_travel_guide_cls] (
    [guide_cls_no] varchar(40) NOT NULL,
    [guide_cls_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [return_rate] numeric(16,4) NULL,
    CONSTRAINT [PK_t_bd_travel_guide_cls] PRIMARY KEY ([guide_cls_no])
);

CREATE TABLE [dbo].[t_bd_travel_guideagency] (
    [guide_no] varchar(40) NOT NULL,
    [agency_no] varchar(40) NOT NULL,
    [is_locate] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_travel_guideagency] PRIMARY KEY ([guide_no], [agency_no])
);

CREATE TABLE [dbo].[t_bd_travel_narrator] (
    [narrator_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [company] nvarchar(100) NULL,
    [memo] nvarchar(500) NULL,
    [narrator_name] nvarchar(200) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [phone] varchar(40) NULL,
    [sex] varchar(10) NULL,
    CONSTRAINT [PK_t_bd_travel_narrator] PRIMARY KEY ([narrator_no])
);

CREATE TABLE [dbo].[t_bd_tv_show_group] (
    [group_id] numeric(16,4) NOT NULL,
    [group_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_tv_show_group] PRIMARY KEY ([group_id])
);

CREATE TABLE [dbo].[t_bd_tv_show_item] (
    [group_id] numeric(16,4) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_bd_tv_show_item] PRIMARY KEY ([group_id], [item_no])
);

CREATE TABLE [dbo].[t_bd_vip_tag] (
    [tag_id] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [tag_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_bd_vip_tag] PRIMARY KEY ([tag_id])
);

CREATE TABLE [dbo].[t_cl_beautician_info] (
    [beautician_no] varchar(40) NOT NULL,
    [beautician_name] nvarchar(200) NULL,
    [branch_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [status] varchar(10) NULL,
    [type_no] varchar(40) NULL,
    CONSTRAINT [PK_t_cl_beautician_info] PRIMARY KEY ([beautician_no])
);

CREATE TABLE [dbo].[t_cl_beautician_type] (
    [type_no] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [type_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_cl_beautician_type] PRIMARY KEY ([type_no])
);

CREATE TABLE [dbo].[t_cl_service_type] (
    [type_no] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [type_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_cl_service_type] PRIMARY KEY ([type_no])
);

CREATE TABLE [dbo].[t_custom_payanalysis] (
    [branch_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [create_date] datetime NULL,
    [begin_date] datetime NULL,
    [end_date] datetime NULL,
    [sale_amount] numeric(16,4) NULL DEFAULT (0),
    [prefer_amount] numeric(16,4) NULL DEFAULT (0),
    [pay_amount] numeric(16,4) NULL DEFAULT (0),
    [pos_qty] int NULL DEFAULT (0),
    [pay_amount_10] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_custom_scheme_detail] (
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] varchar(10) NULL,
    [real_qty] numeric(16,4) NULL DEFAULT (0),
    [sheet_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    [scheme_settle_amt] numeric(16,4) NULL DEFAULT (0),
    [scheme_dif_amt] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_da_branch_daysum] (
    [branch_no] varchar(40) NULL,
    [oper_date] varchar(10) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_qty] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_da_branch_kd] (
    [branch_no] varchar(40) NULL,
    [oper_date] varchar(10) NULL,
    [kd_sale] numeric(16,4) NULL,
    [kd_send] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_da_jxc_daysum] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [oper_date] varchar(40) NOT NULL,
    [pos_qty] numeric(16,4) NULL,
    [pos_ret_qty] numeric(16,4) NULL,
    [pos_send_qty] numeric(16,4) NULL,
    [so_qty] numeric(16,4) NULL,
    [avg_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [avg_profit_amt] numeric(16,4) NULL DEFAULT (0),
    [branch_clsname] nvarchar(200) NULL,
    [branch_clsno] varchar(40) NULL,
    [cost_change_amt] numeric(16,4) NULL DEFAULT (0),
    [cost_price] numeric(16,4) NULL,
    [di_amt] numeric(16,4) NULL DEFAULT (0),
    [di_qty] numeric(16,4) NULL DEFAULT (0),
    [do_amt] numeric(16,4) NULL DEFAULT (0),
    [do_qty] numeric(16,4) NULL DEFAULT (0),
    [init_amt] numeric(16,4) NULL DEFAULT (0),
    [init_amt2] numeric(16,4) NULL DEFAULT (0),
    [init_qty] numeric(16,4) NULL DEFAULT (0),
    [item_sup_flag] varchar(10) NULL,
    [kb_amt2] numeric(16,4) NULL DEFAULT (0),
    [main_sup] varchar(40) NULL,
    [mi_amt] numeric(16,4) NULL DEFAULT (0),
    [mi_qty] numeric(16,4) NULL DEFAULT (0),
    [mo_amt] numeric(16,4) NULL DEFAULT (0),
    [mo_qty] numeric(16,4) NULL DEFAULT (0),
    [offline_flag] varchar(10) NULL,
    [oo_amt] numeric(16,4) NULL DEFAULT (0),
    [oo_qty] numeric(16,4) NULL DEFAULT (0),
    [pi_amt] numeric(16,4) NULL DEFAULT (0),
    [pi_qty] numeric(16,4) NULL DEFAULT (0),
    [pos] nvarchar(100) NULL,
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_dct_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_send_amt] numeric(16,4) NULL DEFAULT (0),
    [profit] numeric(16,4) NULL,
    [purchase_tax] numeric(16,4) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [sale_tax] numeric(16,4) NULL,
    [settle_amt] numeric(16,4) NULL DEFAULT (0),
    [settle_amt2] numeric(16,4) NULL DEFAULT (0),
    [settle_qty] numeric(16,4) NULL DEFAULT (0),
    [so] nvarchar(100) NULL,
    [so_amt] numeric(16,4) NULL DEFAULT (0),
    [sup_ly_rate] numeric(16,4) NULL,
    [com_flag] varchar(10) NULL,
    [dc_amt] numeric(16,4) NULL DEFAULT (0),
    [dc_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_da_jxc_daysum] PRIMARY KEY ([branch_no], [item_no], [oper_date])
);

CREATE TABLE [dbo].[t_da_jxc_month] (
    [avg_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [avg_profit_amt] numeric(16,4) NULL DEFAULT (0),
    [branch_no] varchar(40) NULL,
    [code] varchar(40) NULL,
    [code_type] varchar(10) NULL,
    [cost_change_amt] numeric(16,4) NULL DEFAULT (0),
    [cost_price] numeric(16,4) NULL,
    [init_amt] numeric(16,4) NULL DEFAULT (0),
    [init_amt2] numeric(16,4) NULL DEFAULT (0),
    [init_qty] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [kb_amt2] numeric(16,4) NULL DEFAULT (0),
    [mi_amt] numeric(16,4) NULL DEFAULT (0),
    [mi_qty] numeric(16,4) NULL DEFAULT (0),
    [mo_amt] numeric(16,4) NULL DEFAULT (0),
    [mo_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [mo_qty] numeric(16,4) NULL DEFAULT (0),
    [oo_amt] numeric(16,4) NULL DEFAULT (0),
    [oo_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [oo_qty] numeric(16,4) NULL DEFAULT (0),
    [oper_date] varchar(10) NULL,
    [pi_amt] numeric(16,4) NULL DEFAULT (0),
    [pi_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_price] numeric(16,4) NULL,
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    [settle_amt] numeric(16,4) NULL DEFAULT (0),
    [settle_amt2] numeric(16,4) NULL DEFAULT (0),
    [settle_qty] numeric(16,4) NULL DEFAULT (0),
    [so_amt] numeric(16,4) NULL DEFAULT (0),
    [so_qty] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_da_jxc_week] (
    [avg_cost_amt] numeric(16,4) NULL DEFAULT (0),
    [avg_profit_amt] numeric(16,4) NULL DEFAULT (0),
    [branch_no] varchar(40) NULL,
    [cost_change_amt] numeric(16,4) NULL DEFAULT (0),
    [cost_price] numeric(16,4) NULL,
    [di_amt] numeric(16,4) NULL DEFAULT (0),
    [di_qty] numeric(16,4) NULL DEFAULT (0),
    [do_amt] numeric(16,4) NULL DEFAULT (0),
    [do_qty] numeric(16,4) NULL DEFAULT (0),
    [end_date] datetime NULL,
    [init_amt] numeric(16,4) NULL DEFAULT (0),
    [init_amt2] numeric(16,4) NULL DEFAULT (0),
    [init_qty] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [kb_amt2] numeric(16,4) NULL DEFAULT (0),
    [mi_amt] numeric(16,4) NULL DEFAULT (0),
    [mi_qty] numeric(16,4) NULL DEFAULT (0),
    [mo_amt] numeric(16,4) NULL DEFAULT (0),
    [mo_qty] numeric(16,4) NULL DEFAULT (0),
    [oo_amt] numeric(16,4) NULL DEFAULT (0),
    [oo_qty] numeric(16,4) NULL DEFAULT (0),
    [oper_date] datetime NULL,
    [pi_amt] numeric(16,4) NULL DEFAULT (0),
    [pi_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_send_qty] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [settle_amt] numeric(16,4) NULL DEFAULT (0),
    [settle_amt2] numeric(16,4) NULL DEFAULT (0),
    [settle_qty] numeric(16,4) NULL DEFAULT (0),
    [so_amt] numeric(16,4) NULL DEFAULT (0),
    [so_qty] numeric(16,4) NULL DEFAULT (0),
    [start_date] datetime NULL
);

CREATE TABLE [dbo].[t_da_rebate_flow] (
    [branch_no] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [flowoper_date] datetime NULL,
    [profit_amt] numeric(16,4) NULL DEFAULT (0),
    [bigreg_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [reg_amt] numeric(16,4) NULL DEFAULT (0),
    [branch_amt] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_da_sale_target] (
    [code_id] varchar(40) NULL,
    [codename] nvarchar(200) NULL,
    [monthamt] numeric(16,4) NULL DEFAULT (0),
    [plan_type] varchar(10) NULL,
    [profit_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [targetamt] numeric(16,4) NULL DEFAULT (0),
    [targetprofit_amt] numeric(16,4) NULL DEFAULT (0),
    [time_type] varchar(10) NULL,
    [year_month] varchar(10) NULL,
    [yearamt] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_da_saleman_daysum] (
    [branch_no] varchar(40) NULL,
    [cost_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] varchar(10) NULL,
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_dct_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_send_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_send_qty] numeric(16,4) NULL DEFAULT (0),
    [sale_id] varchar(40) NULL
);

CREATE TABLE [dbo].[t_da_saleman_deduct_flow] (
    [branch_no] varchar(40) NULL,
    [cost_price] numeric(16,4) NULL,
    [deduct_amt] numeric(16,4) NULL DEFAULT (0),
    [deduct_qty] numeric(16,4) NULL DEFAULT (0),
    [deduct_type] varchar(10) NULL,
    [flow_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_qty] numeric(16,4) NULL DEFAULT (0),
    [pos_send_qty] numeric(16,4) NULL DEFAULT (0),
    [profit_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_id] varchar(40) NULL,
    [sale_man] varchar(40) NULL
);

CREATE TABLE [dbo].[t_da_sell_aim] (
    [branch_no] varchar(40) NULL,
    [year_month] varchar(10) NULL,
    [flag] int NULL DEFAULT (0),
    [month_aim] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_dm_sheet_branch] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_dm_sheet_branch] PRIMARY KEY ([sheet_no], [branch_no])
);

CREATE TABLE [dbo].[t_dm_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [limit_qty] numeric(16,4) NOT NULL DEFAULT (0),
    [old_saleprice] numeric(16,4) NULL,
    [pre_saleqty] numeric(16,4) NOT NULL DEFAULT (0),
    [rate_flag] varchar(10) NULL,
    [spec_saleprice] numeric(16,4) NOT NULL DEFAULT (0),
    [sup_rate] numeric(16,4) NOT NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_dm_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_dm_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [end_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [pf_sheetno] varchar(40) NULL,
    [start_date] datetime NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_dm_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_cash_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [fee_amount] numeric(16,4) NULL DEFAULT (0),
    [fee_code] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [item_brand] varchar(40) NULL,
    [item_clsno] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_cash_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_cash_master] (
    [sheet_no] varchar(40) NOT NULL,
    [account_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [coin_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [inout_flag] int NULL,
    [memo] nvarchar(500) NULL,
    [order_man] varchar(40) NULL,
    [pay_date] datetime NULL,
    [pay_way] varchar(10) NULL,
    [sheet_amount] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [item_sup_flag] varchar(10) NULL,
    [main_sup] varchar(40) NULL,
    [pos_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_fm_cash_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_charge_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [charge_no] varchar(40) NULL,
    [remark] nvarchar(500) NULL,
    [row_id] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_charge_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_charge_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_branch] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [inout_flag] int NOT NULL DEFAULT (0),
    [is_fl] varchar(10) NULL,
    [is_internal] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [pay_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_charge_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_internal_flow] (
    [already_amt] numeric(16,4) NULL DEFAULT (0),
    [should_amt] numeric(16,4) NULL DEFAULT (0),
    [supcust_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [ys_amt] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_fm_rebate_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [item_no] varchar(40) NULL,
    [rebate_rate] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [type_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_rebate_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_rebate_flow] (
    [branch_no] varchar(40) NULL,
    [flow_status] varchar(10) NULL,
    [gf_sheet_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [rebate_amt] numeric(16,4) NULL DEFAULT (0),
    [sheet_amt] numeric(16,4) NULL DEFAULT (0),
    [ys_sheet_no] varchar(40) NULL,
    [flow_id] numeric(18,0) NULL,
    [im_flow_id] numeric(18,0) NULL,
    [im_sheet_no] varchar(40) NULL,
    [rebate_rate] int NULL,
    [gf_type_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_fm_rebate_master] (
    [sheet_no] varchar(40) NOT NULL,
    [begin_date] datetime NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_branch] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [end_date] datetime NULL,
    [inout_flag] int NULL,
    [is_internal] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [modified_date] datetime NULL,
    [modified_id] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [pay_way] varchar(10) NULL,
    [scheme_name] nvarchar(200) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_rebate_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_recpay_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [chr_selected] nvarchar(100) NULL,
    [coin_no] varchar(40) NULL,
    [discount] numeric(16,4) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [other3] nvarchar(100) NULL,
    [other_amt] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [sheet_amt_native] numeric(16,4) NULL,
    [voucher_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_recpay_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_recpay_dz_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [acc_date] datetime NULL,
    [al_qty] numeric(16,4) NULL,
    [batch_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [cur_qty] numeric(16,4) NULL,
    [dx_qty] numeric(16,4) NULL,
    [flow_no] numeric(16,4) NULL,
    [in_oper_date] datetime NULL,
    [in_price] numeric(16,4) NULL,
    [in_trans_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [out_amt] numeric(16,4) NULL,
    [out_price] numeric(16,4) NULL,
    [out_qty] numeric(16,4) NULL,
    [paid_flag] varchar(10) NULL,
    [row_id] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_recpay_dz_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_recpay_flow] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [acc_date] datetime NULL,
    [acc_type] varchar(10) NULL,
    [already_amt] numeric(16,4) NULL,
    [already_amt2] int NULL,
    [branch_no] varchar(40) NULL,
    [check_flag] varchar(10) NULL,
    [coin_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [other_amt] numeric(16,4) NULL,
    [pay_type] int NOT NULL DEFAULT (0),
    [pay_way] varchar(10) NULL,
    [sale_way] varchar(10) NULL,
    [settle_flag] varchar(10) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [should_amt] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [tax_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [paid_sheetno] varchar(40) NULL,
    [should_amt2] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_fm_recpay_flow] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_recpay_ft_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [card_id] varchar(40) NULL,
    [chr_selected] nvarchar(100) NULL,
    [giftcert_no] varchar(40) NULL,
    [p_flowid] numeric(16,4) NOT NULL DEFAULT (0),
    [preferential_amt] numeric(16,4) NOT NULL DEFAULT (0),
    [share_amt] numeric(16,4) NOT NULL DEFAULT (0),
    [share_rate] numeric(16,4) NOT NULL DEFAULT (0),
    [share_type] varchar(10) NULL,
    [voucher_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_recpay_ft_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_recpay_ft_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [pay_way] varchar(10) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_recpay_ft_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_recpay_gx_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [get_amt] numeric(16,4) NULL,
    [get_amt_sub1] int NOT NULL DEFAULT (0),
    [get_amt_sub2] int NOT NULL DEFAULT (0),
    [get_amt_sub3] int NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [notax_amt] numeric(16,4) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [pay_way] varchar(10) NULL,
    [settle_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [spare_amt] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [sup_no] varchar(40) NULL,
    [tax_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [withtax_amt] numeric(16,4) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_recpay_gx_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_recpay_ly_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [ac_amount] numeric(16,4) NULL,
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [oper_date] datetime NULL,
    [other1] nvarchar(100) NULL,
    [row_id] numeric(16,4) NULL,
    [sale_amount] numeric(16,4) NULL,
    [sale_qty] numeric(16,4) NULL,
    [sup_ly_amount] numeric(16,4) NULL,
    [sup_ly_rate] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_fm_recpay_ly_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_fm_recpay_ly_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [end_date] datetime NULL,
    [get_amt] numeric(16,4) NULL,
    [get_amt_sub1] int NOT NULL DEFAULT (0),
    [get_amt_sub2] int NOT NULL DEFAULT (0),
    [get_amt_sub3] int NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [notax_amt] numeric(16,4) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [other2] nvarchar(100) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [start_date] datetime NULL,
    [sub_amt] numeric(16,4) NULL,
    [sum_amount] numeric(16,4) NULL,
    [sup_no] varchar(40) NULL,
    [tax_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [withtax_amt] numeric(16,4) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_recpay_ly_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_fm_recpay_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [flag_post] nvarchar(100) NULL,
    [is_bysheet] varchar(10) NULL,
    [is_internal] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [other3] nvarchar(100) NULL,
    [pay_way] varchar(10) NULL,
    [settle_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_fm_recpay_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_autoplan_set] (
    [branch_no] varchar(40) NOT NULL,
    [item_clsno] varchar(40) NOT NULL,
    [friday] nvarchar(100) NULL,
    [monday] nvarchar(100) NULL,
    [saturday] nvarchar(100) NULL,
    [sunday] nvarchar(100) NULL,
    [thursday] nvarchar(100) NULL,
    [tuesday] nvarchar(100) NULL,
    [wednesday] nvarchar(100) NULL,
    CONSTRAINT [PK_t_im_autoplan_set] PRIMARY KEY ([branch_no], [item_clsno])
);

CREATE TABLE [dbo].[t_im_barcode_stock] (
    [branch_no] varchar(40) NOT NULL,
    [item_barcode] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [produce_date] datetime NULL,
    [stock_qty] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    CONSTRAINT [PK_t_im_barcode_stock] PRIMARY KEY ([branch_no], [item_barcode], [item_no])
);

CREATE TABLE [dbo].[t_im_batch] (
    [batch_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [al_qty] numeric(16,4) NULL,
    [dx_qty] numeric(16,4) NULL,
    [flow_id] numeric(16,4) NOT NULL DEFAULT (0),
    [in_qty] numeric(16,4) NULL,
    [oo_amt] numeric(16,4) NULL,
    [oo_qty] numeric(16,4) NULL,
    [oper_date] datetime NULL,
    [out_amt] numeric(16,4) NULL,
    [out_qty] numeric(16,4) NULL,
    [paid_flag] varchar(10) NULL,
    [ro_amt] numeric(16,4) NULL,
    [ro_qty] numeric(16,4) NULL,
    [sale_amt] numeric(16,4) NULL,
    [sale_qty] numeric(16,4) NULL,
    [sale_way] varchar(10) NULL,
    [settle_qty] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [in_price] numeric(16,4) NULL,
    CONSTRAINT [PK_t_im_batch] PRIMARY KEY ([batch_no], [branch_no], [item_no])
);

CREATE TABLE [dbo].[t_im_batch_out] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [al_qty] numeric(16,4) NULL,
    [batch_no] varchar(40) NULL,
    [dx_qty] numeric(16,4) NULL,
    [in_branch_no] varchar(40) NULL,
    [in_trans_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [out_amt] numeric(16,4) NULL,
    [out_qty] numeric(16,4) NULL,
    [paid_flag] varchar(10) NULL,
    [sale_way] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_batch_out] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_batch_suspend] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [out_amt] numeric(16,4) NULL,
    [out_qty] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_batch_suspend] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_branch_stock] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [stock_qty] numeric(16,4) NULL,
    [avg_cost] numeric(16,4) NULL,
    [branch_flag] varchar(10) NULL,
    [cost_amt] numeric(16,4) NULL DEFAULT (0),
    [flow_id] numeric(16,4) NULL,
    [oper_date] datetime NULL,
    [sup_rate] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_branch_stock] PRIMARY KEY ([branch_no], [item_no])
);

CREATE TABLE [dbo].[t_im_check_bak] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [sheet_no] varchar(40) NOT NULL,
    [stock_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_im_check_bak] PRIMARY KEY ([sheet_no], [branch_no], [item_no])
);

CREATE TABLE [dbo].[t_im_check_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [check_date] datetime NULL,
    [in_price] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [produce_date] datetime NULL,
    [real_qty] numeric(16,4) NULL,
    [recheck_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [stock_qty] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_check_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_check_init] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [check_cls] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_range] nvarchar(100) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_im_check_init] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_check_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [check_cls] varchar(40) NULL,
    [check_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_range] nvarchar(100) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_im_check_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_check_sum] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [check_qty] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [process_status] varchar(10) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [balance_qty] numeric(16,4) NULL DEFAULT (0),
    [branch_no] varchar(40) NULL,
    [in_price] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [stock_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_im_check_sum] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_checkrecord_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [c_qty] numeric(16,4) NULL,
    [f_qty] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [m_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_checkrecord_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_checkrecord_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [check_id] varchar(40) NULL,
    [is_quote] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [num2] numeric(16,4) NULL,
    [order_status] varchar(10) NULL,
    [shelf_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_im_checkrecord_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_comb_split_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [hide_qty] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [price] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_comb_split_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_comb_split_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [confirmFlag] varchar(10) NULL,
    [db_no] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [price] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [qty] numeric(16,4) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [valid_date] datetime NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_im_comb_split_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_deliverygoodsbatch_detail] (
    [branch_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [sheet_dono] varchar(40) NULL
);

CREATE TABLE [dbo].[t_im_divisionofgoods_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [barcode_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [bt_qty] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_divisionofgoods_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_divisionofgoods_master] (
    [barcode_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [status] varchar(10) NULL,
    CONSTRAINT [PK_t_im_divisionofgoods_master] PRIMARY KEY ([barcode_no])
);

CREATE TABLE [dbo].[t_im_flow] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [batch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [cost_price] numeric(16,4) NULL,
    [db_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pre_qnty] numeric(16,4) NULL,
    [price] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [sale_way] varchar(10) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [brand_rate] numeric(16,4) NULL,
    [cls_rate] numeric(16,4) NULL,
    [combine_sta] varchar(10) NULL,
    [inprice] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [order_man] varchar(40) NULL,
    [pay_flag] varchar(10) NULL,
    [produce_date] datetime NULL,
    [profit_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_date] datetime NULL,
    [sheet_item] varchar(40) NULL,
    [sup_ly_rate] numeric(16,4) NULL,
    [sup_sale_way] varchar(10) NULL,
    [valid_date] datetime NULL,
    CONSTRAINT [PK_t_im_flow] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_item_sn] (
    [item_sn] varchar(40) NOT NULL,
    [item_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [oper_date] datetime NULL
);

CREATE TABLE [dbo].[t_im_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [barcode] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [large_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [num3] numeric(16,4) NULL,
    [order_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [other3] nvarchar(100) NULL,
    [price] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [qty] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [recive_qty] numeric(16,4) NULL,
    [rowid] varchar(40) NULL,
    [s_qty] numeric(16,4) NULL,
    [s_scale] nvarchar(100) NULL,
    [s_unit_no] varchar(40) NULL,
    [sale_price] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [valid_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_im_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_im_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [area_appr_date] datetime NULL,
    [area_appr_flag] varchar(10) NULL,
    [area_appr_man] varchar(40) NULL,
    [audit_status] varchar(10) NULL,
    [check_flag] varchar(10) NULL,
    [d_branch_no] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [md_flag] varchar(10) NULL,
    [order_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [other_appr_date] datetime NULL,
    [other_appr_flag] varchar(10) NULL,
    [other_appr_man] varchar(40) NULL,
    [package_list] nvarchar(max) NULL,
    [pay_date] datetime NULL,
    [reason_no] nvarchar(500) NULL,
    [sale_way] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [in_flag] varchar(10) NULL,
    [sum_amt] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_im_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_im_stock_target] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [place_no] varchar(40) NULL,
    [display_flag] varchar(10) NULL,
    [flow_id] numeric(16,4) NULL,
    [max_qty] numeric(16,4) NULL DEFAULT (0),
    [min_qty] numeric(16,4) NULL DEFAULT (0),
    [place_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_im_stock_target] PRIMARY KEY ([branch_no], [item_no])
);

CREATE TABLE [dbo].[t_is_payment_detail] (
    [Trans_no] varchar(40) NOT NULL,
    [Df_Price] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [other1] nvarchar(100) NULL,
    [Pay_way] varchar(10) NULL,
    [ret_amount_flag] varchar(10) NULL,
    [Trans_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_is_payment_detail] PRIMARY KEY ([Trans_no])
);

CREATE TABLE [dbo].[t_jh_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [d_branch_no] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [large_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [order_qty] numeric(16,4) NULL,
    [org_real_qty] numeric(16,4) NULL,
    [package_no] varchar(40) NULL,
    [produce_date] datetime NULL,
    [real_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [voucher_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_jh_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_jh_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [allocate_way] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [order_man] varchar(40) NULL,
    [sheet_num] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [voucher_list] nvarchar(max) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_jh_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_kb_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [kb_amt] numeric(16,4) NULL,
    [kb_qty] numeric(16,4) NULL,
    [new_price] numeric(16,4) NULL,
    [old_price] numeric(16,4) NULL,
    [price_balance] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_kb_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_kb_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [kb_type] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_kb_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_ms_comm_used] (
    [id] int IDENTITY(1,1) NOT NULL,
    [mess_content] nvarchar(500) NULL,
    [mess_title] nvarchar(200) NULL,
    [mess_type] varchar(10) NULL,
    CONSTRAINT [PK_t_ms_comm_used] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_ms_mess_flow] (
    [mobile] varchar(40) NOT NULL,
    [send_date] datetime NOT NULL,
    [card_id] varchar(40) NULL,
    [cust_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [mess] nvarchar(100) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [region] nvarchar(100) NULL,
    CONSTRAINT [PK_t_ms_mess_flow] PRIMARY KEY ([mobile], [send_date])
);

CREATE TABLE [dbo].[t_ms_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [bom_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [large_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [order_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [real_qty] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [valid_date] datetime NULL,
    CONSTRAINT [PK_t_ms_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_ms_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [bom_branch_no] varchar(40) NULL,
    [com_item_qty] numeric(16,4) NULL,
    [comb_item_no] varchar(40) NULL,
    [d_branch_no] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [order_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [pay_date] datetime NULL,
    [price] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL,
    [trans_flag] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [deptno] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    CONSTRAINT [PK_t_ms_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_order_bill_weixin] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [sheet_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [deal_type] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [pay_type] int NULL,
    [paystatus] varchar(10) NULL,
    [price] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL DEFAULT (0),
    [source_id] varchar(40) NULL,
    [IsDownload] varchar(10) NULL,
    [order_person] nvarchar(100) NULL,
    [address] nvarchar(500) NULL,
    [mobile] varchar(40) NULL,
    [sale_man] varchar(40) NULL,
    [pick_mode] varchar(10) NULL,
    [discount] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_order_bill_weixin] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pc_branch_price] (
    [branch_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [price] numeric(16,4) NULL,
    [price_type] varchar(10) NULL,
    [sale_flag] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [base_price] numeric(16,4) NULL,
    [base_price1] numeric(16,4) NULL,
    [base_price2] numeric(16,4) NULL,
    [base_price3] numeric(16,4) NULL,
    [base_price4] numeric(16,4) NULL,
    [base_price5] numeric(16,4) NULL,
    [base_price6] numeric(16,4) NULL,
    [base_price7] numeric(16,4) NULL,
    [base_price8] numeric(16,4) NULL,
    [cost_price] numeric(16,4) NULL,
    [last_pmdate] datetime NULL,
    [sale_price] numeric(16,4) NULL,
    [scheme_price] numeric(16,4) NULL,
    [sup_rate] numeric(16,4) NULL,
    [vip_price] numeric(16,4) NULL,
    [vip_price2] numeric(16,4) NULL,
    [vip_price3] numeric(16,4) NULL,
    [vip_price4] numeric(16,4) NULL,
    [vip_price5] numeric(16,4) NULL,
    CONSTRAINT [PK_t_pc_branch_price] PRIMARY KEY ([branch_no], [item_no])
);

CREATE TABLE [dbo].[t_pc_price_auto_branch] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_pc_price_auto_branch] PRIMARY KEY ([sheet_no], [branch_no])
);

CREATE TABLE [dbo].[t_pc_price_auto_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [baseprice_type] varchar(10) NULL,
    [compute_sign] nvarchar(100) NULL,
    [compute_val] numeric(16,4) NOT NULL DEFAULT (0),
    [dec_num] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [lastnum_type] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_code] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [price_type] varchar(10) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_pc_price_auto_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pc_price_auto_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_clsno] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [memo] nvarchar(500) NULL,
    [oper_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [start_date] datetime NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_pc_price_auto_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_pc_price_flow_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [begin_time] datetime NULL,
    [buy_qty] numeric(16,4) NULL,
    [dec_rate] numeric(16,4) NULL,
    [discount] numeric(16,4) NULL,
    [end_date] datetime NULL,
    [end_time] datetime NULL,
    [group_no] varchar(40) NULL,
    [limited_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [new_base1] numeric(16,4) NULL,
    [new_base2] numeric(16,4) NULL,
    [new_base3] numeric(16,4) NULL,
    [new_base4] numeric(16,4) NULL,
    [new_base5] numeric(16,4) NULL,
    [new_base6] numeric(16,4) NULL,
    [new_base7] numeric(16,4) NULL,
    [new_base8] numeric(16,4) NULL,
    [new_lyrate] numeric(16,4) NULL,
    [new_price] numeric(16,4) NULL,
    [new_price1] numeric(16,4) NULL,
    [new_price2] numeric(16,4) NULL,
    [new_price3] numeric(16,4) NULL,
    [new_price4] numeric(16,4) NULL,
    [new_price5] numeric(16,4) NULL,
    [new_price6] numeric(16,4) NULL,
    [new_vip1] numeric(16,4) NULL,
    [new_vip2] numeric(16,4) NULL,
    [new_vip3] numeric(16,4) NULL,
    [new_vip4] numeric(16,4) NULL,
    [new_vip5] numeric(16,4) NULL,
    [old_base1] numeric(16,4) NULL,
    [old_base2] numeric(16,4) NULL,
    [old_base3] numeric(16,4) NULL,
    [old_base4] numeric(16,4) NULL,
    [old_base5] numeric(16,4) NULL,
    [old_base6] numeric(16,4) NULL,
    [old_base7] numeric(16,4) NULL,
    [old_base8] numeric(16,4) NULL,
    [old_lyrate] numeric(16,4) NULL,
    [old_price] numeric(16,4) NULL,
    [old_price1] numeric(16,4) NULL,
    [old_price2] numeric(16,4) NULL,
    [old_price3] numeric(16,4) NULL,
    [old_price4] numeric(16,4) NULL,
    [old_price5] numeric(16,4) NULL,
    [old_price6] numeric(16,4) NULL,
    [old_vip1] numeric(16,4) NULL,
    [old_vip2] numeric(16,4) NULL,
    [old_vip3] numeric(16,4) NULL,
    [old_vip4] numeric(16,4) NULL,
    [old_vip5] numeric(16,4) NULL,
    [price_type] varchar(10) NULL,
    [real_qty] numeric(16,4) NULL,
    [start_date] datetime NULL,
    [stock_qty] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [week] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_pc_price_flow_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pc_price_flow_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_list] nvarchar(max) NULL,
    [import_flag] varchar(10) NULL,
    [price_list] nvarchar(max) NULL,
    [valid_date] datetime NULL,
    [valid_flag] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_pc_price_flow_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_pd_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [diff_price] numeric(16,4) NULL,
    [plan_scheme_price] numeric(16,4) NULL,
    [scheme_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_pd_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pd_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [branch_list] nvarchar(max) NULL,
    [end_date] datetime NULL,
    [order_status] varchar(10) NULL,
    [start_date] datetime NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_pd_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_pf_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [new_price] numeric(16,4) NULL,
    [old_price] numeric(16,4) NULL,
    [old_saleprice] numeric(16,4) NULL,
    [spec_saleprice] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_pf_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pf_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [branch_list] nvarchar(max) NULL,
    [dm_flag] varchar(10) NULL,
    [end_date] datetime NULL,
    [order_status] varchar(10) NULL,
    [start_date] datetime NULL,
    [supcust_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_pf_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_pm_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [adjust_num2] numeric(16,4) NULL,
    [balance_price] numeric(16,4) NULL,
    [calc_qty] numeric(16,4) NULL,
    [coef_adjust] numeric(16,4) NULL,
    [com_rate] numeric(16,4) NULL,
    [come_num] numeric(16,4) NULL,
    [cost_money] numeric(16,4) NULL,
    [date1] datetime NULL,
    [date2] datetime NULL,
    [date7] datetime NULL,
    [date8] datetime NULL,
    [img_name] nvarchar(200) NULL,
    [incoming_num] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [large_qty] numeric(16,4) NULL,
    [licence_info] nvarchar(100) NULL,
    [memo] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [num10] numeric(16,4) NULL,
    [num11] numeric(16,4) NULL,
    [num12] numeric(16,4) NULL,
    [num13] numeric(16,4) NULL,
    [num14] numeric(16,4) NULL,
    [num15] numeric(16,4) NULL,
    [num16] numeric(16,4) NULL,
    [num17] numeric(16,4) NULL,
    [num18] numeric(16,4) NULL,
    [num19] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [num20] numeric(16,4) NULL,
    [num3] numeric(16,4) NULL,
    [num4] numeric(16,4) NULL,
    [num5] numeric(16,4) NULL,
    [num6] numeric(16,4) NULL,
    [num7] numeric(16,4) NULL,
    [num8] numeric(16,4) NULL,
    [num9] numeric(16,4) NULL,
    [order_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [package_ratio] numeric(16,4) NULL,
    [price1] numeric(16,4) NULL,
    [price2] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [profit_rate] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [ref_pri] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [send_qty] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [valid_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [licence] nvarchar(100) NULL,
    CONSTRAINT [PK_t_pm_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_pm_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [d_branch_no] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [modified_date] datetime NULL,
    [modified_id] varchar(40) NULL,
    [order_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [paid_amt] numeric(16,4) NULL,
    [pay_date] datetime NULL,
    [sale_way] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [valid_date] datetime NULL,
    [voucher_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [in_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_pm_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_pm_sheet_master_dx] (
    [sheet_no] varchar(40) NOT NULL,
    [supcust_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    CONSTRAINT [PK_t_pm_sheet_master_dx] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_balance_info] (
    [item_no] varchar(40) NOT NULL,
    [id] nvarchar(200) NULL,
    [weighing] nvarchar(200) NULL,
    [usedate] nvarchar(200) NULL,
    [unit] nvarchar(200) NULL,
    [tare] numeric(16,4) NULL,
    [packtype] nvarchar(200) NULL,
    [packweight] numeric(16,4) NULL,
    [packerror] nvarchar(200) NULL,
    [account] nvarchar(200) NULL,
    [other1] nvarchar(200) NULL,
    [other2] nvarchar(200) NULL,
    [other3] nvarchar(200) NULL,
    [other4] nvarchar(200) NULL,
    [other5] nvarchar(200) NULL,
    [other6] nvarchar(200) NULL,
    [other7] nvarchar(200) NULL,
    [other8] nvarchar(200) NULL,
    [depart_no] nvarchar(200) NULL,
    CONSTRAINT [PK_t_rm_balance_info] PRIMARY KEY ([item_no])
);

CREATE TABLE [dbo].[t_rm_certificate_detail] (
    [giftcert_no] varchar(40) NOT NULL,
    [branchno] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [count] int NOT NULL DEFAULT (0),
    [faceamt] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [gift_money] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [oper_id] varchar(40) NULL,
    [operdate] datetime NULL,
    [quantity] numeric(16,4) NULL,
    [send_branch] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_certificate_detail] PRIMARY KEY ([giftcert_no])
);

CREATE TABLE [dbo].[t_rm_daysum] (
    [branch_no] varchar(40) NULL,
    [dct_amount] numeric(16,4) NULL DEFAULT (0),
    [giv_amt] numeric(16,4) NULL DEFAULT (0),
    [giv_qty] numeric(16,4) NULL DEFAULT (0),
    [item_brand] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] varchar(10) NULL,
    [quantity] numeric(16,4) NULL,
    [ret_amt] numeric(16,4) NULL DEFAULT (0),
    [ret_qty] numeric(16,4) NULL DEFAULT (0),
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_qty] numeric(16,4) NULL DEFAULT (0),
    [saleamount] numeric(16,4) NULL DEFAULT (0),
    [saleamount_m] numeric(16,4) NULL DEFAULT (0),
    [saleamount_s] numeric(16,4) NULL DEFAULT (0),
    [saleamount_y] numeric(16,4) NULL DEFAULT (0),
    [salecount] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_rm_delivery_staff] (
    [id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [is_use] bit NOT NULL DEFAULT (0),
    [name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_rm_delivery_staff] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_rm_gift_certificate] (
    [giftcert_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NULL,
    [controlflag] varchar(10) NULL,
    [gift_money] numeric(16,4) NULL,
    [gift_type] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_id] varchar(40) NULL,
    [pay_branch] varchar(40) NULL,
    [pay_date] datetime NULL,
    [pay_oper] varchar(40) NULL,
    [quantity] int NULL,
    [status] varchar(10) NULL,
    [begin_date] datetime NULL,
    [card_id] varchar(40) NULL,
    [end_date] datetime NULL,
    [flow_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [plan_no] varchar(40) NULL,
    [putcount] int NULL DEFAULT (0),
    [sale_id] varchar(40) NULL,
    [send_branch] varchar(40) NULL,
    [send_flowno] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_gift_certificate] PRIMARY KEY ([giftcert_no])
);

CREATE TABLE [dbo].[t_rm_giftcert_baseinfo] (
    [cert_code] varchar(40) NOT NULL,
    [begin_date] datetime NULL,
    [cert_amt] numeric(16,4) NULL,
    [cert_type] varchar(10) NULL,
    [end_date] datetime NULL,
    [limit_sendbranch] varchar(40) NULL,
    [limitget_all] int NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [send_status] varchar(10) NULL,
    [validity_type] varchar(10) NULL,
    [cert_clsno] varchar(40) NULL,
    [share_type] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_giftcert_baseinfo] PRIMARY KEY ([cert_code])
);

CREATE TABLE [dbo].[t_rm_giftcert_genset] (
    [cert_code] varchar(40) NOT NULL,
    [gen_type] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_giftcert_genset] PRIMARY KEY ([cert_code])
);

CREATE TABLE [dbo].[t_rm_giftcert_preferentialflow] (
    [flow_no] varchar(40) NOT NULL,
    [flow_id] int NOT NULL,
    [giftcert_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [preferential_amt] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_rm_giftcert_preferentialflow] PRIMARY KEY ([flow_no], [flow_id], [giftcert_no])
);

CREATE TABLE [dbo].[t_rm_giftcert_sendbranch] (
    [cert_code] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_rm_giftcert_sendbranch] PRIMARY KEY ([cert_code], [branch_no])
);

CREATE TABLE [dbo].[t_rm_giftcert_shareset] (
    [cert_code] varchar(40) NULL,
    [share_rate] numeric(16,4) NULL,
    [supcust_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_giftcert_usebranch] (
    [branch_no] varchar(40) NULL,
    [cert_code] varchar(40) NULL,
    [share_rate] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_rm_giftgoodsvip] (
    [card_id] varchar(40) NULL,
    [gift_flag] varchar(10) NULL,
    [gift_nums] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [plan_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_gzcustomer] (
    [branch_no] varchar(40) NULL,
    [cust_man] varchar(40) NULL,
    [cust_name] nvarchar(200) NULL,
    [cust_tel] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pay_amt] numeric(16,4) NULL DEFAULT (0),
    [pay_date] datetime NULL,
    [pay_flag] varchar(10) NULL,
    [pay_no] varchar(40) NULL,
    [pay_oper] varchar(40) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [temp_cust_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_gzcustomer_payflow] (
    [flow_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [pay_amount] numeric(16,4) NULL DEFAULT (0),
    [pay_no] varchar(40) NULL,
    [pay_way] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_gzcustomer_temp] (
    [temp_cust_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [cust_addr] nvarchar(200) NULL,
    [cust_man] varchar(40) NULL,
    [cust_name] nvarchar(200) NULL,
    [cust_other1] nvarchar(100) NULL,
    [cust_other2] nvarchar(100) NULL,
    [cust_tel] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_gzcustomer_temp] PRIMARY KEY ([temp_cust_no])
);

CREATE TABLE [dbo].[t_rm_month_sale] (
    [code] varchar(40) NULL,
    [code_type] varchar(10) NULL,
    [oper_date] varchar(10) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_rm_operator_log] (
    [branch_no] varchar(40) NULL,
    [cashier_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_type] varchar(10) NULL,
    [money] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_rm_order_saleflow] (
    [branch_no] varchar(40) NULL,
    [cust_addr] nvarchar(200) NULL,
    [cust_name] nvarchar(200) NULL,
    [cust_no] varchar(40) NULL,
    [cust_tel] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_id] varchar(40) NULL,
    [order_amt] numeric(16,4) NULL DEFAULT (0),
    [other1] nvarchar(100) NULL,
    [other2] nvarchar(100) NULL,
    [out_date] datetime NULL,
    [sale_man] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [flow_id] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [sale_amount] numeric(16,4) NULL DEFAULT (0),
    [sale_money] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [sale_qnty] numeric(16,4) NULL DEFAULT (0),
    [sell_way] varchar(10) NULL,
    [source_price] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_rm_payflow] (
    [flow_no] varchar(40) NOT NULL,
    [flow_id] numeric(16,4) NOT NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [coin_no] varchar(40) NULL,
    [coin_rate] numeric(16,4) NULL,
    [com_flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pay_amount] numeric(16,4) NULL,
    [pay_card] varchar(40) NULL,
    [pay_flag] varchar(10) NULL,
    [pay_way] varchar(10) NULL,
    [sale_amount] numeric(16,4) NULL,
    [sale_man] varchar(40) NULL,
    [sell_way] varchar(10) NULL,
    [shift_no] varchar(40) NULL,
    [voucher_no] varchar(40) NULL,
    [cashier_no] varchar(40) NULL,
    [com_no] varchar(40) NULL,
    [orderno] varchar(40) NULL,
    [other1] nvarchar(100) NULL,
    [rdm_no] varchar(40) NULL,
    [record_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_payflow] PRIMARY KEY ([flow_no], [flow_id])
);

CREATE TABLE [dbo].[t_rm_payflow_his] (
    [flow_id] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [oper_id] varchar(40) NULL,
    [pay_way] varchar(10) NULL,
    [sale_amount] numeric(16,4) NULL DEFAULT (0),
    [sell_way] varchar(10) NULL,
    [voucher_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_payin_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [amount] int NOT NULL DEFAULT (0),
    [casher_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [par_value] numeric(16,4) NULL,
    [pay_way] varchar(10) NULL,
    [rate] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_payin_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_payin_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [ccard] numeric(16,4) NULL,
    [cheque] numeric(16,4) NULL,
    [com_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [create_branch] varchar(40) NULL,
    [create_date] datetime NULL,
    [create_operid] varchar(40) NULL,
    [fcard] numeric(16,4) NULL,
    [gcert] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [num2] numeric(16,4) NULL,
    [oncd] numeric(16,4) NULL,
    [opay] numeric(16,4) NULL,
    [payin_date] datetime NULL,
    [selldate] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [posid] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_payin_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_plan_branch] (
    [plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_rm_plan_branch] PRIMARY KEY ([plan_no], [branch_no])
);

CREATE TABLE [dbo].[t_rm_plan_detail] (
    [plan_no] varchar(40) NOT NULL,
    [row_id] numeric(16,4) NOT NULL,
    [rule_para] nvarchar(100) NOT NULL,
    [rule_val] nvarchar(100) NULL,
    [stop_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_plan_detail] PRIMARY KEY ([plan_no], [row_id], [rule_para])
);

CREATE TABLE [dbo].[t_rm_plan_flow] (
    [amt] numeric(16,4) NULL DEFAULT (0),
    [begin_date] datetime NULL,
    [begin_time] datetime NULL,
    [brand_no] varchar(40) NULL,
    [cls_no] varchar(40) NULL,
    [end_date] datetime NULL,
    [end_time] datetime NULL,
    [ex_amt] numeric(16,4) NULL DEFAULT (0),
    [group_no] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [limit] nvarchar(100) NULL,
    [limit_vip] nvarchar(100) NULL,
    [plan_desc] nvarchar(100) NULL,
    [plan_name] nvarchar(200) NULL,
    [plan_no] varchar(40) NULL,
    [price] numeric(16,4) NULL,
    [qty] numeric(16,4) NULL DEFAULT (0),
    [range_flag] varchar(10) NULL,
    [rate] numeric(16,4) NULL,
    [rule_no] varchar(40) NULL,
    [sale_price] numeric(16,4) NULL,
    [week] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_branch] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [range_flag] varchar(10) NULL,
    [rule_no] varchar(40) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    [week] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_rm_plan_rule] (
    [rule_no] varchar(40) NOT NULL,
    [range_flag] varchar(10) NULL,
    [rule_describe] nvarchar(500) NULL,
    CONSTRAINT [PK_t_rm_plan_rule] PRIMARY KEY ([rule_no])
);

CREATE TABLE [dbo].[t_rm_pos_account] (
    [cashier_id] varchar(40) NULL,
    [end_time] datetime NULL,
    [oper_date] datetime NULL,
    [start_time] datetime NULL
);

CREATE TABLE [dbo].[t_rm_rebate_branch] (
    [rebate_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_rm_rebate_branch] PRIMARY KEY ([rebate_no], [branch_no])
);

CREATE TABLE [dbo].[t_rm_rebate_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [bigReg_rate] numeric(16,4) NULL,
    [branch_rate] numeric(16,4) NULL,
    [chr_selected] nvarchar(100) NULL,
    [obj_no] varchar(40) NULL,
    [obj_type] varchar(10) NULL,
    [rebate_no] varchar(40) NULL,
    [reg_rate] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_rebate_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_rebate_master] (
    [sheet_no] varchar(40) NULL,
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [rebate_memo] nvarchar(500) NULL,
    [rebate_name] nvarchar(200) NULL,
    [rebate_no] varchar(40) NOT NULL,
    [rebate_type] varchar(10) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_rm_rebate_master] PRIMARY KEY ([rebate_no])
);

CREATE TABLE [dbo].[t_rm_record_sheet] (
    [record_no] varchar(40) NOT NULL,
    [person_num] int NULL,
    [recept_date] datetime NULL,
    [reception_no] varchar(40) NULL,
    [status] varchar(10) NULL,
    [agency_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [driver_no] varchar(40) NULL,
    [narrator_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_record_sheet] PRIMARY KEY ([record_no])
);

CREATE TABLE [dbo].[t_rm_record_sheet_guide] (
    [record_no] varchar(40) NOT NULL,
    [guide_no] varchar(40) NOT NULL,
    [other_fee] numeric(16,4) NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_rm_record_sheet_guide] PRIMARY KEY ([record_no], [guide_no])
);

CREATE TABLE [dbo].[t_rm_record_sheetflow] (
    [record_no] varchar(40) NOT NULL,
    [code_type] varchar(10) NOT NULL,
    [code_no] varchar(40) NOT NULL,
    [com_flag] varchar(10) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_record_sheetflow] PRIMARY KEY ([record_no], [code_type], [code_no])
);

CREATE TABLE [dbo].[t_rm_saleflow] (
    [flow_no] varchar(40) NOT NULL,
    [flow_id] numeric(16,4) NOT NULL,
    [card_id] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [approve_flag] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_name] nvarchar(200) NULL,
    [branch_no] varchar(40) NULL,
    [brand_rate] numeric(16,4) NULL,
    [card_no] varchar(40) NULL,
    [cls_rate] numeric(16,4) NULL,
    [cost_price] numeric(16,4) NULL,
    [giftcert_no] varchar(40) NULL,
    [in_price] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_sn] varchar(40) NULL,
    [maf_add_price] numeric(16,4) NULL,
    [maf_price_memo] nvarchar(500) NULL,
    [memo] nvarchar(500) NULL,
    [onesale_saleamt] numeric(16,4) NULL DEFAULT (0),
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [plan_name] nvarchar(200) NULL,
    [plan_no] varchar(40) NULL,
    [pre_amt] numeric(16,4) NULL DEFAULT (0),
    [produce_date] datetime NULL,
    [real_amt] numeric(16,4) NULL DEFAULT (0),
    [record_no] varchar(40) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_id] varchar(40) NULL,
    [sale_man] varchar(40) NULL,
    [sale_money] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [sale_qnty] numeric(16,4) NULL DEFAULT (0),
    [saleamt] numeric(16,4) NULL DEFAULT (0),
    [section_id] varchar(40) NULL,
    [sell_way] varchar(10) NULL,
    [send_type] varchar(10) NULL,
    [shift_no] varchar(40) NULL,
    [source_amt] numeric(16,4) NULL DEFAULT (0),
    [source_price] numeric(16,4) NULL,
    [spec_flag] varchar(10) NULL,
    [suit_flag] varchar(10) NULL,
    [valid_date] datetime NULL,
    [sale_rate] numeric(16,4) NULL,
    [item_rate] numeric(16,4) NULL,
    [dpfm_type] varchar(10) NULL,
    [pref_amt] numeric(16,4) NULL DEFAULT (0),
    [com_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_saleflow] PRIMARY KEY ([flow_no], [flow_id])
);

CREATE TABLE [dbo].[t_rm_saleflow_his] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [flow_id] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [plan_no] varchar(40) NULL,
    [produce_date] datetime NULL,
    [sale_man] varchar(40) NULL,
    [sale_money] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [sale_qnty] numeric(16,4) NULL DEFAULT (0),
    [sell_way] varchar(10) NULL,
    [source_price] numeric(16,4) NULL,
    [spec_flag] varchar(10) NULL,
    [valid_date] datetime NULL
);

CREATE TABLE [dbo].[t_rm_saleman] (
    [sale_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [sale_name] nvarchar(200) NULL,
    [sale_status] varchar(10) NULL,
    [item_no] varchar(40) NULL,
    [return_rate] numeric(16,4) NULL,
    CONSTRAINT [PK_t_rm_saleman] PRIMARY KEY ([sale_id])
);

CREATE TABLE [dbo].[t_rm_tax_ticket] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [amount] numeric(16,4) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [checker] varchar(40) NULL,
    [destroy] nvarchar(100) NULL,
    [destroy_date] datetime NULL,
    [item_nos] nvarchar(max) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [payer] varchar(40) NULL,
    [printed_times] int NULL,
    [sale_flow_no] varchar(40) NULL,
    [sale_man] varchar(40) NULL,
    [saler_account] nvarchar(100) NULL,
    [saler_addr] nvarchar(200) NULL,
    [saler_bank] nvarchar(100) NULL,
    [saler_tel] varchar(40) NULL,
    [ticket_category] nvarchar(100) NULL,
    [ticket_code] varchar(40) NULL,
    [ticket_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_tax_ticket] PRIMARY KEY ([Id])
);

CREATE TABLE [dbo].[t_rm_tdm_master] (
    [set_no] varchar(40) NOT NULL,
    [supcust_no] nvarchar(200) NULL,
    [branch_no] nvarchar(200) NULL,
    [is_calc] nvarchar(200) NULL,
    CONSTRAINT [PK_t_rm_tdm_master] PRIMARY KEY ([set_no])
);

CREATE TABLE [dbo].[t_rm_tdm_detail] (
    [set_no] varchar(40) NOT NULL,
    [row_id] int NOT NULL,
    CONSTRAINT [PK_t_rm_tdm_detail] PRIMARY KEY ([set_no], [row_id])
);

CREATE TABLE [dbo].[t_rm_technician_flow] (
    [deduct_amt] numeric(16,4) NULL DEFAULT (0),
    [oper_date] datetime NULL,
    [server_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    [technician_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_tend_luggage_info] (
    [branch_no] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [cust_name] nvarchar(200) NULL,
    [cust_tel] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [limit_qty] numeric(16,4) NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [other2] nvarchar(100) NULL,
    [real_qty] numeric(16,4) NULL DEFAULT (0),
    [sale_man] varchar(40) NULL,
    [sale_price] numeric(16,4) NULL,
    [sell_way] varchar(10) NULL,
    [item_sn] varchar(40) NULL,
    [stock_flag] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_tend_vip_conver_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [begin_date] datetime NULL,
    [comments] nvarchar(500) NULL,
    [end_date] datetime NULL,
    [item_no] varchar(40) NULL,
    [num1] numeric(16,4) NULL,
    [old_amt] numeric(16,4) NULL,
    [old_qty] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_tend_vip_conver_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_tend_vip_conver_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [com_flag] varchar(10) NULL,
    [comments] nvarchar(500) NULL,
    [confirm_man] varchar(40) NULL,
    [ori_item_no] varchar(40) NULL,
    [ori_qty] numeric(16,4) NULL,
    [pay_way] varchar(10) NULL,
    [sale_man_id] varchar(40) NULL,
    [sale_price] numeric(16,4) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_rm_tend_vip_conver_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_tend_vip_info] (
    [card_id] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [begin_date] datetime NULL,
    [end_date] datetime NULL,
    [limit_qty] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    CONSTRAINT [PK_t_rm_tend_vip_info] PRIMARY KEY ([card_id], [item_no])
);

CREATE TABLE [dbo].[t_rm_tend_vip_item_info] (
    [card_type] varchar(10) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [sale_price] numeric(16,4) NULL,
    CONSTRAINT [PK_t_rm_tend_vip_item_info] PRIMARY KEY ([card_type], [item_no])
);

CREATE TABLE [dbo].[t_rm_travel_reception] (
    [reception_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_travel_reception] PRIMARY KEY ([reception_no])
);

CREATE TABLE [dbo].[t_rm_travelagency_deductset] (
    [agency_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [cls_rate] numeric(16,4) NULL,
    [item_clsno] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_acclist] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [acc_num] numeric(16,4) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_type] varchar(10) NULL,
    [db_flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [ope_date] datetime NULL,
    [oper_des] nvarchar(200) NULL,
    [oper_id] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [remain_acc] numeric(16,4) NULL,
    [card_status] varchar(10) NULL,
    [flow_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [sale_amount] numeric(16,4) NULL DEFAULT (0),
    [sale_id] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vip_acclist] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_vip_acclist_his] (
    [acc_num] numeric(16,4) NULL DEFAULT (0),
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_type] varchar(10) NULL,
    [db_flag] varchar(10) NULL,
    [flow_id] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [ope_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_des] nvarchar(200) NULL,
    [oper_id] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [remain_acc] numeric(16,4) NULL,
    [sale_amount] numeric(16,4) NULL DEFAULT (0),
    [sale_man] varchar(40) NULL,
    [sale_money] numeric(16,4) NULL DEFAULT (0),
    [sale_price] numeric(16,4) NULL,
    [sale_qnty] numeric(16,4) NULL DEFAULT (0),
    [sell_way] varchar(10) NULL,
    [source_price] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_rm_vip_appointment] (
    [appointment_date] datetime NULL,
    [arrive_oper_id] varchar(40) NULL,
    [begin_date] varchar(20) NULL,
    [branch_no] varchar(40) NULL,
    [cancel_oper_id] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [check_oper_id] varchar(40) NULL,
    [end_date] varchar(20) NULL,
    [oper_id] varchar(40) NULL,
    [server_no] varchar(40) NULL,
    [technician_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_delivery_time] (
    [plan_id] int NOT NULL,
    [delivery_time] datetime NOT NULL,
    CONSTRAINT [PK_t_rm_vip_delivery_time] PRIMARY KEY ([plan_id], [delivery_time])
);

CREATE TABLE [dbo].[t_rm_vip_fq] (
    [card_id] varchar(40) NOT NULL,
    [plan_no] varchar(40) NOT NULL,
    [acc_qty] numeric(16,4) NULL,
    [dec_qty] numeric(16,4) NULL,
    [gaway_qty] numeric(16,4) NULL,
    [gift_qty] numeric(16,4) NULL,
    [oper_date] datetime NULL,
    [re_gift_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_rm_vip_fq] PRIMARY KEY ([card_id], [plan_no])
);

CREATE TABLE [dbo].[t_rm_vip_good_flow] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [flow_id] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [item_num] int NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    [vip_cash] numeric(16,4) NULL,
    [vip_num] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_rm_vip_info] (
    [card_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_status] varchar(10) NULL,
    [card_type] varchar(10) NULL,
    [compute_flag] varchar(10) NULL,
    [consum_amt] numeric(16,4) NULL,
    [consum_count] int NULL,
    [consume_amt] numeric(16,4) NULL,
    [consume_amt_cash] numeric(16,4) NULL,
    [consume_amt_gift] numeric(16,4) NULL,
    [deposit_amt] numeric(16,4) NULL,
    [freeze_flag] bit NOT NULL DEFAULT (0),
    [freeze_intg] numeric(16,4) NULL,
    [id_card_no] varchar(40) NULL,
    [mobile] varchar(40) NULL,
    [modify_date] datetime NULL,
    [modify_oper] varchar(40) NULL,
    [openid] varchar(40) NULL,
    [oper_date] datetime NULL,
    [point] numeric(16,4) NULL,
    [present_intg] numeric(16,4) NULL,
    [residual_amt] nvarchar(100) NULL,
    [sale_id] varchar(40) NULL,
    [sav_end_date] datetime NULL,
    [sav_start_date] datetime NULL,
    [save_amt] numeric(16,4) NULL,
    [use_num] numeric(16,4) NULL,
    [vip_card_no] varchar(40) NULL,
    [vip_code] varchar(40) NULL,
    [vip_date] datetime NULL,
    [vip_end_date] datetime NULL,
    [vip_name] nvarchar(200) NULL,
    [vip_sex] varchar(10) NULL,
    [vip_start_date] datetime NULL,
    [vip_tel] varchar(40) NULL,
    [acc_num] numeric(16,4) NULL DEFAULT (0),
    [annex_property1] nvarchar(100) NULL,
    [annex_property10] nvarchar(100) NULL,
    [annex_property2] nvarchar(100) NULL,
    [annex_property3] nvarchar(100) NULL,
    [annex_property4] nvarchar(100) NULL,
    [annex_property5] nvarchar(100) NULL,
    [annex_property6] nvarchar(100) NULL,
    [annex_property7] nvarchar(100) NULL,
    [annex_property8] nvarchar(100) NULL,
    [annex_property9] nvarchar(100) NULL,
    [birthday] datetime NULL,
    [bth_flag] varchar(10) NULL,
    [dec_num] numeric(16,4) NULL DEFAULT (0),
    [father_card] varchar(40) NULL,
    [isviponly] varchar(10) NULL,
    [live_place] nvarchar(200) NULL,
    [marriage] nvarchar(100) NULL,
    [memo] nvarchar(500) NULL,
    [now_acc_num] numeric(16,4) NULL DEFAULT (0),
    [oper_id] varchar(40) NULL,
    [referrer_id] varchar(40) NULL,
    [vip_add] nvarchar(200) NULL,
    [vip_creditamt] numeric(16,4) NULL DEFAULT (0),
    [vip_email] nvarchar(100) NULL,
    [vip_intent] nvarchar(100) NULL,
    [vip_spec_date1] datetime NULL,
    [vip_spec_date2] datetime NULL,
    [vip_spec_date3] datetime NULL,
    [vip_tax] nvarchar(100) NULL,
    [vip_work] nvarchar(200) NULL,
    [vip_zip] nvarchar(100) NULL,
    [vip_zjm] varchar(40) NULL,
    [source_card_id] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vip_info] PRIMARY KEY ([card_id])
);

CREATE TABLE [dbo].[t_rm_vip_info_spec_mombaby] (
    [card_id] varchar(40) NOT NULL,
    [baby_birthday] datetime NULL,
    [baby_name] nvarchar(200) NULL,
    [baby_sex] varchar(10) NULL,
    [baby_zjm] varchar(40) NULL,
    [birth_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [diaper_brand] varchar(40) NULL,
    [first_milk] nvarchar(100) NULL,
    [mother_name] nvarchar(200) NULL,
    [new_vip_bind_num] numeric(16,4) NULL DEFAULT (0),
    [onesale_retamt] numeric(16,4) NULL DEFAULT (0),
    [pre_birthdate] datetime NULL,
    [second_milk] nvarchar(100) NULL,
    [section_id] varchar(40) NULL,
    [third_milk] nvarchar(100) NULL,
    CONSTRAINT [PK_t_rm_vip_info_spec_mombaby] PRIMARY KEY ([card_id])
);

CREATE TABLE [dbo].[t_rm_vip_info_tag] (
    [card_id] varchar(40) NOT NULL,
    [tag_id] varchar(40) NOT NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vip_info_tag] PRIMARY KEY ([card_id], [tag_id])
);

CREATE TABLE [dbo].[t_rm_vip_manualgrade_record] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [new_cardtype] varchar(10) NULL,
    [old_cardtype] varchar(10) NULL,
    [oper_date] datetime NULL,
    [oper_des] nvarchar(200) NULL,
    [oper_id] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_notdelivery_week] (
    [plan_id] int NOT NULL,
    [notdelivery_week] varchar(10) NOT NULL,
    CONSTRAINT [PK_t_rm_vip_notdelivery_week] PRIMARY KEY ([plan_id], [notdelivery_week])
);

CREATE TABLE [dbo].[t_rm_vip_operlist] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_type] varchar(10) NULL,
    [new_cardno] varchar(40) NULL,
    [ope_date] datetime NULL,
    [oper_des] nvarchar(200) NULL,
    [oper_id] varchar(40) NULL,
    [oper_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_vip_packageinfo] (
    [package_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [consum_amt] numeric(16,4) NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [pack_way] varchar(10) NULL,
    [package_id] varchar(40) NULL,
    [package_name] nvarchar(200) NULL,
    [sale_amt] numeric(16,4) NOT NULL DEFAULT (0),
    [stop_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_vip_packageinfo] PRIMARY KEY ([package_no])
);

CREATE TABLE [dbo].[t_rm_vip_packageinfo_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [consum_amt] numeric(16,4) NULL,
    [default_valid_date] datetime NULL,
    [original_consum_amt] numeric(16,4) NULL,
    [package_no] varchar(40) NULL,
    [server_no] varchar(40) NULL,
    [server_qty] numeric(16,4) NULL,
    CONSTRAINT [PK_t_rm_vip_packageinfo_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_vip_plus] (
    [plus_no] varchar(40) NOT NULL,
    [demo_flag] varchar(10) NULL,
    [dpfm_type] varchar(10) NULL,
    [flow_id] numeric(16,4) NOT NULL DEFAULT (0),
    [limit_consume] numeric(16,4) NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [plus_name] nvarchar(200) NULL,
    [return_rate] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NOT NULL DEFAULT (0),
    [source_price] numeric(16,4) NULL,
    [stop_flag] varchar(10) NULL,
    [valid_days] int NOT NULL DEFAULT (0),
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_vip_plus] PRIMARY KEY ([plus_no])
);

CREATE TABLE [dbo].[t_rm_vip_plus_gift_set] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [gift_date] int NOT NULL DEFAULT (0),
    [gift_no] varchar(40) NULL,
    [gift_qty] numeric(16,4) NULL,
    [gift_type] int NOT NULL DEFAULT (0),
    [plan_type] int NOT NULL DEFAULT (0),
    [plus_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vip_plus_gift_set] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_vip_plusdetail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [memo] nvarchar(500) NULL,
    [plus_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vip_plusdetail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_vip_plusflow] (
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_type] varchar(10) NULL,
    [end_date] datetime NULL,
    [flow_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [plus_no] varchar(40) NULL,
    [real_amt] numeric(16,4) NULL DEFAULT (0),
    [return_amt] numeric(16,4) NULL DEFAULT (0),
    [return_flowno] varchar(40) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_man] varchar(40) NULL,
    [sell_way] varchar(10) NULL
);

-- The items plus members pay a plus price for, as approved member plus-price plans (t_rm_vip_plusmaster, PL)
-- give them (procedure pr_vip_plus_iteminfo_update): one row per plan and item while the plan is in force.
CREATE TABLE [dbo].[t_rm_vip_plus_iteminfo] (
    [sheet_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [plus_price] numeric(16,4) NULL,
    [start_date] datetime NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    CONSTRAINT [PK_t_rm_vip_plus_iteminfo] PRIMARY KEY ([sheet_no], [item_no])
);

CREATE TABLE [dbo].[t_rm_vip_plusinfo] (
    [limit_consume] numeric(16,4) NULL,
    [plus_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [stop_flag] varchar(10) NULL,
    [end_date] datetime NULL,
    [begin_date] datetime NULL
);

CREATE TABLE [dbo].[t_rm_vip_plusmaster] (
    [sheet_no] varchar(40) NOT NULL,
    [end_date] datetime NULL,
    [plan_name] nvarchar(200) NULL,
    [start_date] datetime NULL,
    [stop_date] datetime NULL,
    [stop_flag] varchar(10) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_rm_vip_plusmaster] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_vip_rebate] (
    [flow_no] varchar(40) NOT NULL,
    [card_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [send_amt] numeric(16,4) NULL,
    [send_cnt] int NULL,
    [send_date] datetime NULL,
    [send_flag] varchar(10) NULL,
    [voucher_no] varchar(40) NULL,
    [inverse_flag] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_vip_reserve_milk_plan] (
    [id] int IDENTITY(1,1) NOT NULL,
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [continuity_delivery_days] int NULL,
    [delivery_days] int NULL,
    [delivery_once_quantity] numeric(16,4) NULL,
    [delivery_type] varchar(10) NULL,
    [end_date] datetime NULL,
    [interval_days] int NULL,
    [item_no] varchar(40) NULL,
    [item_quantity] int NULL,
    [left_quantity] int NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [plan_qty] numeric(16,4) NULL,
    [plan_state] varchar(10) NULL,
    [real_qty] numeric(16,4) NULL,
    [sale_id] varchar(40) NULL,
    [sheet_flag] varchar(10) NULL,
    [total_price] numeric(16,4) NULL,
    [unit_price] numeric(16,4) NULL,
    [used_quantity] int NULL,
    CONSTRAINT [PK_t_rm_vip_reserve_milk_plan] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_rm_vip_saleman_flow] (
    [card_id] varchar(40) NULL,
    [old_saleid] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sale_id] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_savelist] (
    [flow_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [card_no] varchar(40) NULL,
    [card_type] varchar(10) NULL,
    [com_flag] varchar(10) NULL,
    [consum_amt] numeric(16,4) NULL,
    [db_flag] int NOT NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [ope_date] datetime NULL,
    [oper_des] nvarchar(200) NULL,
    [oper_id] varchar(40) NULL,
    [oper_type] varchar(10) NULL,
    [pay_num] numeric(16,4) NULL,
    [real_amt] numeric(16,4) NULL,
    [remain_amt] numeric(16,4) NULL,
    [sale_qty] numeric(16,4) NULL,
    [send_amt] numeric(16,4) NULL,
    [flow_id] numeric(16,4) NULL,
    [gwqamt] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [specsav_flag] varchar(10) NULL,
    [trade_type] varchar(10) NULL,
    [new_cardno] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_savelist_his] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [db_flag] int NOT NULL DEFAULT (0),
    [consum_amt] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_rm_vip_saveset] (
    [acc_type] varchar(10) NULL,
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [end_date] datetime NULL,
    [send_acc] numeric(16,4) NULL,
    [send_amt] numeric(16,4) NULL DEFAULT (0),
    [send_cnt] numeric(16,4) NULL DEFAULT (0),
    [start_amt] numeric(16,4) NULL DEFAULT (0),
    [viptype_list] nvarchar(max) NULL
);

CREATE TABLE [dbo].[t_rm_vip_specsav] (
    [acc_num] numeric(16,4) NULL DEFAULT (0),
    [card_id] varchar(40) NULL,
    [check_flag] varchar(10) NULL,
    [check_items] varchar(40) NULL,
    [dec_num] numeric(16,4) NULL DEFAULT (0),
    [last_date] datetime NULL,
    [last_num] numeric(16,4) NULL DEFAULT (0),
    [real_num] numeric(16,4) NULL DEFAULT (0),
    [savelist_flowno] varchar(40) NULL,
    [value_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_vip_speprice_branch] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_rm_vip_speprice_branch] PRIMARY KEY ([sheet_no], [branch_no])
);

CREATE TABLE [dbo].[t_rm_vip_speprice_detail] (
    [sheet_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [sale_price] numeric(16,4) NULL,
    [Size2] nvarchar(100) NULL,
    [vip_sheet_qty] numeric(16,4) NULL,
    CONSTRAINT [PK_t_rm_vip_speprice_detail] PRIMARY KEY ([sheet_no], [item_no])
);

CREATE TABLE [dbo].[t_rm_vip_speprice_master] (
    [sheet_no] varchar(40) NOT NULL,
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [day_limit_qty] numeric(16,4) NULL,
    [end_date] datetime NULL,
    [mode_type] varchar(10) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [sheet_memo] nvarchar(500) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [total_limit_qty] numeric(16,4) NULL,
    [vip_limit_qty] numeric(16,4) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_vip_speprice_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_vip_speprice_saleflow] (
    [flow_no] varchar(40) NOT NULL,
    [sheet_no] varchar(40) NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [card_id] varchar(40) NULL,
    [qty] numeric(16,4) NULL,
    [sale_date] datetime NULL,
    CONSTRAINT [PK_t_rm_vip_speprice_saleflow] PRIMARY KEY ([flow_no], [sheet_no], [item_no])
);

CREATE TABLE [dbo].[t_rm_vip_stored] (
    [approve_date] datetime NULL,
    [approve_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [cust_name] nvarchar(200) NULL,
    [cust_no] varchar(40) NULL,
    [deduct_amt] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [pay_way] varchar(10) NULL,
    [pos_amt] numeric(16,4) NULL DEFAULT (0),
    [pos_ret_amt] numeric(16,4) NULL DEFAULT (0),
    [real_money] numeric(16,4) NULL DEFAULT (0),
    [ret_amt] numeric(16,4) NULL DEFAULT (0),
    [ret_num] int NULL DEFAULT (0),
    [sale_man] varchar(40) NULL,
    [send_num] int NULL DEFAULT (0),
    [server_no] varchar(40) NULL,
    [server_type_code] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    [so_amt] numeric(16,4) NULL DEFAULT (0),
    [tel_no] varchar(40) NULL,
    [tot_money] numeric(16,4) NULL DEFAULT (0),
    [tot_num] int NULL DEFAULT (0),
    [valid_date] datetime NULL
);

CREATE TABLE [dbo].[t_rm_vip_stored_saleflow] (
    [approve_date] datetime NULL,
    [approve_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [consume_amt] numeric(16,4) NULL DEFAULT (0),
    [consume_count] int NULL DEFAULT (0),
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sale_man] varchar(40) NULL,
    [sale_way] varchar(10) NULL,
    [server_no] varchar(40) NULL,
    [sheet_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_stored_usebranch] (
    [server_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_storedinfo] (
    [server_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [consum_amt] numeric(16,4) NULL,
    [consum_count] int NULL,
    [server_id] varchar(40) NULL,
    [server_name] nvarchar(200) NULL,
    [stop_flag] varchar(10) NULL,
    [stored_flag] varchar(10) NULL,
    [valid_days] int NULL,
    [memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_rm_vip_storedinfo] PRIMARY KEY ([server_no])
);

CREATE TABLE [dbo].[t_rm_vip_type] (
    [type_id] varchar(40) NOT NULL,
    [branch_clsno] varchar(40) NULL,
    [discount] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [replenish] nvarchar(100) NULL,
    [type_code] varchar(40) NULL,
    [type_name] nvarchar(200) NULL,
    [vip_typ_code] varchar(40) NULL,
    [vip_typ_name] nvarchar(200) NULL,
    [saving_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_vip_type] PRIMARY KEY ([type_id])
);

CREATE TABLE [dbo].[t_rm_vip_visit] (
    [branch_no] varchar(40) NULL,
    [buy_emporium] nvarchar(100) NULL,
    [card_id] varchar(40) NULL,
    [satisfaction_degree] nvarchar(100) NULL,
    [visit_content] nvarchar(500) NULL,
    [visit_date] datetime NULL,
    [visit_id] varchar(40) NULL,
    [visit_oper_id] varchar(40) NULL,
    [visit_status] varchar(10) NULL,
    [visit_subjectno] varchar(40) NULL,
    [visit_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_rm_vip_visit_detail] (
    [visit_detail] nvarchar(100) NULL,
    [visit_subjectno] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vip_visit_master] (
    [visit_subjectno] varchar(40) NOT NULL,
    [visit_subject] nvarchar(200) NULL,
    CONSTRAINT [PK_t_rm_vip_visit_master] PRIMARY KEY ([visit_subjectno])
);

CREATE TABLE [dbo].[t_rm_vipcumalativefullgift_info] (
    [card_id] varchar(40) NULL,
    [get_branchno] varchar(40) NULL,
    [get_nums] numeric(16,4) NULL DEFAULT (0),
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sheet_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_rm_vipcumalativefullgift_master] (
    [sheet_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [buy_qty] numeric(16,4) NULL,
    [end_date] datetime NULL,
    [gift_qty] numeric(16,4) NULL,
    [oper_branch] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [p_approve_flag] varchar(10) NULL,
    [sheet_memo] nvarchar(500) NULL,
    CONSTRAINT [PK_t_rm_vipcumalativefullgift_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_vipmmzs_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [card_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [real_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_rm_vipmmzs_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_rm_vipmmzs_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [plan_no] varchar(40) NULL,
    [sheet_qty] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_rm_vipmmzs_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_rm_vipsave_branch] (
    [plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_rm_vipsave_branch] PRIMARY KEY ([plan_no], [branch_no])
);

CREATE TABLE [dbo].[t_rm_vipsave_plan] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_name] nvarchar(200) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_rm_vipsave_plan] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_rm_vipsave_sendamt] (
    [plan_no] varchar(40) NOT NULL,
    [save_amt] numeric(16,4) NOT NULL,
    [send_amt] numeric(16,4) NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_rm_vipsave_sendamt] PRIMARY KEY ([plan_no], [save_amt])
);

CREATE TABLE [dbo].[t_rm_vipstoragecard_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [plan_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_rm_vipstoragecard_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_rm_vipupgrade_record] (
    [card_id] varchar(40) NULL,
    [new_cardtype] varchar(10) NULL,
    [old_cardtype] varchar(10) NULL,
    [oper_date] datetime NULL,
    [upgrade_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_sys_batch_breakpoint] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [oper_date] datetime NULL,
    [status] varchar(10) NULL,
    CONSTRAINT [PK_t_sys_batch_breakpoint] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_sys_branch_option] (
    [branch_no] varchar(40) NOT NULL,
    [sys_var_id] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_branch_option] PRIMARY KEY ([branch_no], [sys_var_id])
);

CREATE TABLE [dbo].[t_sys_customer] (
    [name] nvarchar(200) NOT NULL,
    CONSTRAINT [PK_t_sys_customer] PRIMARY KEY ([name])
);

CREATE TABLE [dbo].[t_sys_grid_column_setting] (
    [operId] varchar(40) NOT NULL,
    [field] varchar(100) NOT NULL,
    [align] nvarchar(100) NULL,
    [checkbox] nvarchar(100) NULL,
    [editable] nvarchar(100) NULL,
    [editor] nvarchar(500) NULL,
    [flag] varchar(100) NOT NULL,
    [formatter] nvarchar(500) NULL,
    [halign] nvarchar(100) NULL,
    [hidden] nvarchar(100) NULL,
    [isPrint] varchar(10) NULL,
    [orderIndex] int NULL,
    [sortable] nvarchar(100) NULL,
    [styler] nvarchar(500) NULL,
    [title] nvarchar(200) NULL,
    [width] int NULL,
    CONSTRAINT [PK_t_sys_grid_column_setting] PRIMARY KEY ([flag], [operId], [field])
);

-- Print templates: the columns saved for a print template (temp_no) of a print page (page_id).
CREATE TABLE [dbo].[t_sys_print_template_column] (
    [temp_no] numeric(16,4) NOT NULL,
    [page_id] varchar(40) NOT NULL,
    [field] varchar(100) NOT NULL,
    [title] nvarchar(200) NULL,
    [width] int NULL,
    [align] nvarchar(100) NULL,
    [halign] nvarchar(100) NULL,
    [formatter] nvarchar(500) NULL,
    [hidden] bit NOT NULL DEFAULT (0),
    [orderIndex] int NULL,
    CONSTRAINT [PK_t_sys_print_template_column] PRIMARY KEY ([temp_no], [page_id], [field])
);

CREATE TABLE [dbo].[t_sys_mac] (
    [mac_addr] nvarchar(200) NOT NULL,
    [approval_flag] int NOT NULL DEFAULT (0),
    [computer_name] nvarchar(200) NULL,
    [create_time] datetime NULL,
    [last_update_time] datetime NULL,
    [oper_id] varchar(40) NULL,
    [remark] nvarchar(500) NULL,
    CONSTRAINT [PK_t_sys_mac] PRIMARY KEY ([mac_addr])
);

CREATE TABLE [dbo].[t_sys_menu] (
    [menu_id] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [menu_code] varchar(40) NULL,
    [menu_name] nvarchar(200) NULL,
    [menu_order] int NULL,
    [menu_type] varchar(10) NULL,
    [open_parameter] nvarchar(max) NULL,
    [open_type] varchar(10) NULL,
    [m_order] nvarchar(200) NULL,
    CONSTRAINT [PK_t_sys_menu] PRIMARY KEY ([menu_id])
);

CREATE TABLE [dbo].[t_sys_menu_grant] (
    [menu_id] varchar(40) NULL
);

CREATE TABLE [dbo].[t_sys_menu_personal] (
    [id] int IDENTITY(1,1) NOT NULL,
    [menu_id] varchar(40) NULL,
    [oper_id] varchar(40) NULL,
    [sort] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_sys_menu_personal] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_sys_menu_usual] (
    [oper_id] varchar(40) NOT NULL,
    [menu_id] varchar(40) NOT NULL,
    [use_num] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_sys_menu_usual] PRIMARY KEY ([oper_id], [menu_id])
);

CREATE TABLE [dbo].[t_sys_oper_branch_data_grant] (
    [oper_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_oper_branch_data_grant] PRIMARY KEY ([oper_id], [branch_no])
);

CREATE TABLE [dbo].[t_sys_oper_data_grant] (
    [oper_id] varchar(40) NOT NULL,
    [data_type] varchar(10) NOT NULL,
    [data_no] varchar(40) NOT NULL,
    [data_grant] varchar(40) NULL,
    CONSTRAINT [PK_t_sys_oper_data_grant] PRIMARY KEY ([oper_id], [data_type], [data_no])
);

CREATE TABLE [dbo].[t_sys_oper_desktop] (
    [oper_id] varchar(40) NOT NULL,
    [menu_id] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_oper_desktop] PRIMARY KEY ([oper_id], [menu_id])
);

CREATE TABLE [dbo].[t_sys_oper_roles] (
    [oper_id] varchar(40) NOT NULL,
    [role_id] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_oper_roles] PRIMARY KEY ([oper_id], [role_id])
);

CREATE TABLE [dbo].[t_sys_oper_supcust] (
    [oper_id] varchar(40) NOT NULL,
    [supcust_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_oper_supcust] PRIMARY KEY ([oper_id], [supcust_no])
);

CREATE TABLE [dbo].[t_sys_oper_web] (
    [web_id] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_oper_web] PRIMARY KEY ([web_id])
);

CREATE TABLE [dbo].[t_sys_operator] (
    [oper_id] varchar(40) NOT NULL,
    [area_no] varchar(40) NULL,
    [audit_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [buyer_flag] varchar(10) NULL,
    [cashier_flag] varchar(10) NULL,
    [Decision_Flag] varchar(10) NULL,
    [get_licesence_flag] varchar(10) NULL,
    [home_data_flag] varchar(10) NULL,
    [mobile] varchar(40) NULL,
    [openid] varchar(40) NULL,
    [oper_name] nvarchar(200) NULL,
    [oper_pw] varchar(40) NULL,
    [oper_status] varchar(10) NULL,
    [other_stock_flag] varchar(10) NULL,
    [price_grant] varchar(40) NULL,
    [salesman_flag] varchar(10) NULL,
    [stock_flag] varchar(10) NULL,
    [sup_grant_flag] varchar(10) NULL,
    [technician_flag] varchar(10) NULL,
    [technician_no] varchar(40) NULL,
    [last_time] datetime NULL,
    CONSTRAINT [PK_t_sys_operator] PRIMARY KEY ([oper_id])
);

CREATE TABLE [dbo].[t_sys_operator_log] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_no] varchar(40) NULL,
    [computer_name] nvarchar(200) NULL,
    [description] nvarchar(500) NULL,
    [memo] nvarchar(500) NULL,
    [modify_type] varchar(10) NULL,
    [modify_values] nvarchar(max) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [table_name] nvarchar(200) NULL,
    [trans_no] varchar(40) NULL,
    CONSTRAINT [PK_t_sys_operator_log] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_sys_operator_mac] (
    [oper_id] varchar(40) NOT NULL,
    [mac_addr] nvarchar(200) NOT NULL,
    CONSTRAINT [PK_t_sys_operator_mac] PRIMARY KEY ([oper_id], [mac_addr])
);

CREATE TABLE [dbo].[t_sys_passenger_flow] (
    [branch_no] varchar(40) NULL,
    [currentdate] datetime NULL,
    [passenger_num] int NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_sys_pos_status] (
    [pos_id] varchar(40) NOT NULL,
    [pos_desc] nvarchar(100) NULL,
    CONSTRAINT [PK_t_sys_pos_status] PRIMARY KEY ([pos_id])
);

CREATE TABLE [dbo].[t_sys_role] (
    [role_id] varchar(40) NOT NULL,
    [branch] varchar(40) NULL,
    CONSTRAINT [PK_t_sys_role] PRIMARY KEY ([role_id])
);

CREATE TABLE [dbo].[t_sys_role_grant] (
    [role_id] varchar(40) NOT NULL,
    [menu_id] varchar(40) NOT NULL,
    [grant0] varchar(40) NULL,
    [grant1] varchar(40) NULL,
    [grant2] varchar(40) NULL,
    [grant3] varchar(40) NULL,
    [grant4] varchar(40) NULL,
    [grant5] varchar(40) NULL,
    [grant6] varchar(40) NULL,
    [grant7] varchar(40) NULL,
    [grant8] varchar(40) NULL,
    [grant9] varchar(40) NULL,
    [grant12] varchar(40) NULL,
    CONSTRAINT [PK_t_sys_role_grant] PRIMARY KEY ([role_id], [menu_id])
);

CREATE TABLE [dbo].[t_sys_saving_grant] (
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [end_date] datetime NULL,
    [grant_amt] numeric(16,4) NULL DEFAULT (0),
    [grant_type] varchar(10) NULL
);

CREATE TABLE [dbo].[t_sys_sheet_no] (
    [sheet_id] varchar(40) NOT NULL,
    [sheet_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_sys_sheet_no] PRIMARY KEY ([sheet_id])
);

CREATE TABLE [dbo].[t_sys_sheet_referinfolist] (
    [refer_no] varchar(40) NOT NULL,
    [field] nvarchar(100) NULL,
    [refer_name] nvarchar(200) NULL,
    [refer_type] varchar(10) NULL,
    CONSTRAINT [PK_t_sys_sheet_referinfolist] PRIMARY KEY ([refer_no])
);

CREATE TABLE [dbo].[t_sys_sheet_referinfomenuset] (
    [menu_id] varchar(40) NOT NULL,
    [refer_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_sys_sheet_referinfomenuset] PRIMARY KEY ([menu_id], [refer_no])
);

CREATE TABLE [dbo].[t_sys_sheet_referinfooperset] (
    [oper_id] varchar(40) NOT NULL,
    [menu_id] varchar(40) NOT NULL,
    [refer_no] varchar(40) NOT NULL,
    [oper_date] datetime NULL,
    CONSTRAINT [PK_t_sys_sheet_referinfooperset] PRIMARY KEY ([oper_id], [menu_id], [refer_no])
);

CREATE TABLE [dbo].[t_sys_sheetno_flow] (
    [branch_no] varchar(40) NOT NULL,
    [sheet_id] varchar(10) NOT NULL,
    [sheet_value] int NULL,
    CONSTRAINT [PK_t_sys_sheetno_flow] PRIMARY KEY ([sheet_id], [branch_no])
);

CREATE TABLE [dbo].[t_sys_system] (
    [sys_var_id] varchar(40) NOT NULL,
    [is_changed] varchar(10) NULL,
    [sys_var_name] nvarchar(200) NULL,
    [sys_var_value] nvarchar(max) NULL,
    [sys_ver_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_sys_system] PRIMARY KEY ([sys_var_id])
);

CREATE TABLE [dbo].[t_sys_webuser] (
    [web_id] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [index_flag] varchar(10) NULL,
    [login_branch] varchar(40) NULL,
    [login_itme] datetime NULL,
    [login_report] nvarchar(100) NULL,
    [login_sheet] nvarchar(100) NULL,
    [login_supcust] varchar(40) NULL,
    [login_wholesale] nvarchar(100) NULL,
    [report_flag] varchar(10) NULL,
    [sheet_branch] varchar(40) NULL,
    [sheet_flag] varchar(10) NULL,
    [supcust_flag] varchar(10) NULL,
    [user_ip] varchar(40) NULL,
    [valid_date] datetime NULL,
    [web_name] nvarchar(200) NULL,
    [web_pwd] varchar(40) NULL,
    [web_status] varchar(10) NULL,
    [wholesale_flag] varchar(10) NULL,
    CONSTRAINT [PK_t_sys_webuser] PRIMARY KEY ([web_id])
);

CREATE TABLE [dbo].[t_vf_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [charge_no] varchar(40) NULL,
    [fee_amount] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_vf_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vf_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [confirm_date] datetime NULL,
    [confirm_id] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [order_man] varchar(40) NULL,
    [pay_date] datetime NULL,
    [pay_way] varchar(10) NULL,
    [sheet_amt] numeric(16,4) NULL,
    [trans_no] varchar(40) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_vf_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_vip_allocation_flow] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [card_id] varchar(40) NULL,
    [new_oper_id] varchar(40) NULL,
    [old_oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_allocation_flow] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_baby_section_set] (
    [section_id] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [preg_type] varchar(10) NULL,
    [section_end] int NULL,
    [section_name] nvarchar(200) NULL,
    [section_start] int NULL,
    [time_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_baby_section_set] PRIMARY KEY ([section_id])
);

CREATE TABLE [dbo].[t_vip_bd_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_bd_plan_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_bd_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [chk_acc] varchar(10) NULL,
    [chk_amt] numeric(16,4) NULL,
    [chk_cert] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [send_acc] nvarchar(100) NULL,
    [send_amt] numeric(16,4) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_bd_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_birthday_plan_branch] (
    [plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_vip_birthday_plan_branch] PRIMARY KEY ([plan_no], [branch_no])
);

CREATE TABLE [dbo].[t_vip_birthday_plan_detail] (
    [plan_no] varchar(40) NOT NULL,
    [code_no] varchar(40) NOT NULL,
    [plan_type] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_vip_birthday_plan_detail] PRIMARY KEY ([plan_no], [code_no])
);

CREATE TABLE [dbo].[t_vip_birthday_plan_flow] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [plan_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_vip_birthday_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] int NOT NULL DEFAULT (0),
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [day_type] varchar(10) NULL,
    [discount_value] numeric(16,4) NULL,
    [end_date] datetime NULL,
    [max_num] numeric(16,4) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [plan_type] int NOT NULL DEFAULT (0),
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    [weeks] nvarchar(100) NULL,
    CONSTRAINT [PK_t_vip_birthday_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_bs_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [time_guid] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [pre_day] int NOT NULL DEFAULT (0),
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_bs_plan_cert] PRIMARY KEY ([plan_no], [time_guid], [cert_code])
);

CREATE TABLE [dbo].[t_vip_bs_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [cal_type] int NOT NULL DEFAULT (0),
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NOT NULL DEFAULT (getdate()),
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_bs_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_bs_plan_time] (
    [time_guid] varchar(40) NOT NULL,
    [birth_days] int NOT NULL DEFAULT (0),
    [birth_range] nvarchar(100) NULL,
    [plan_no] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_bs_plan_time] PRIMARY KEY ([time_guid])
);

CREATE TABLE [dbo].[t_vip_certbags_flow] (
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [certbags_id] varchar(40) NULL,
    [certbags_price] numeric(16,4) NULL,
    [flow_no] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sale_num] int NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_vip_certbags_set] (
    [certbags_id] varchar(40) NOT NULL,
    [certbags_name] nvarchar(200) NULL,
    [certbags_price] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [status] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_certbags_set] PRIMARY KEY ([certbags_id])
);

CREATE TABLE [dbo].[t_vip_certbags_set_detail] (
    [certbags_id] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [cert_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_certbags_set_detail] PRIMARY KEY ([certbags_id], [cert_code])
);

CREATE TABLE [dbo].[t_vip_certbags_usebranch] (
    [certbags_id] varchar(40) NOT NULL,
    [use_branch_no] varchar(10) NOT NULL,
    CONSTRAINT [PK_t_vip_certbags_usebranch] PRIMARY KEY ([certbags_id], [use_branch_no])
);

CREATE TABLE [dbo].[t_vip_fa_plan_detail] (
    [plan_no] varchar(40) NOT NULL,
    [code_no] varchar(40) NOT NULL,
    [push_amt] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_fa_plan_detail] PRIMARY KEY ([plan_no], [code_no])
);

CREATE TABLE [dbo].[t_vip_fa_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [push_type] varchar(10) NULL,
    [push_way] varchar(10) NULL,
    [share_cardid_flag] varchar(10) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_fa_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_fa_plan_result] (
    [flow_no] varchar(40) NOT NULL,
    [fa_date] datetime NULL,
    [Fa_status] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [card_id] varchar(40) NULL,
    [deduct_amt] numeric(16,4) NULL DEFAULT (0),
    [deduct_rate] numeric(16,4) NULL,
    [fa_flow_no] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [plan_no] varchar(40) NULL,
    [referer_id] varchar(40) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_qty] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_vip_fa_plan_result] PRIMARY KEY ([flow_no])
);

CREATE TABLE [dbo].[t_vip_gt_model] (
    [model_no] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [model_name] nvarchar(200) NULL,
    [status] varchar(10) NULL,
    [talk_content] nvarchar(500) NULL,
    [talk_type] varchar(10) NULL,
    [valid_days] int NULL,
    CONSTRAINT [PK_t_vip_gt_model] PRIMARY KEY ([model_no])
);

CREATE TABLE [dbo].[t_vip_gt_plan_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [card_id] varchar(40) NULL,
    [plan_no] varchar(40) NULL,
    [talk_status] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_gt_plan_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_gt_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [finish_date] datetime NULL,
    [mk_no] varchar(40) NULL,
    [model_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_name] nvarchar(200) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [talk_content] nvarchar(500) NULL,
    CONSTRAINT [PK_t_vip_gt_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_init_member_type] (
    [type_id] varchar(40) NULL,
    [branch_no] varchar(40) NOT NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_init_member_type] PRIMARY KEY ([branch_no])
);

CREATE TABLE [dbo].[t_vip_jd_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_jd_plan_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_jd_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NOT NULL DEFAULT (getdate()),
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_jd_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_ls_plan_branch] (
    [plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_vip_ls_plan_branch] PRIMARY KEY ([plan_no], [branch_no])
);

CREATE TABLE [dbo].[t_vip_ls_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [branch_flag] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [usedcert_num] numeric(16,4) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_ls_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_ls_send_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_ls_send_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_ls_statistics_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_vip_ls_statistics_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_marketing_group_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [filter_no] varchar(40) NULL,
    [group_no] numeric(16,4) NOT NULL DEFAULT (0),
    [type] varchar(10) NULL,
    [value_amt_from] nvarchar(100) NULL,
    [value_amt_to] nvarchar(100) NULL,
    [value_list] nvarchar(max) NULL,
    [value_num_from] nvarchar(100) NULL,
    [value_num_to] nvarchar(100) NULL,
    [value_text_from] nvarchar(100) NULL,
    [value_text_to] nvarchar(100) NULL,
    CONSTRAINT [PK_t_vip_marketing_group_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_marketing_group_items] (
    [filter_no] varchar(40) NOT NULL,
    [brief_desc] nvarchar(100) NULL,
    [category] nvarchar(100) NULL,
    [english_name] nvarchar(200) NULL,
    [filter_name] nvarchar(200) NULL,
    [memo] nvarchar(500) NULL,
    [sequence] nvarchar(100) NULL,
    CONSTRAINT [PK_t_vip_marketing_group_items] PRIMARY KEY ([filter_no])
);

CREATE TABLE [dbo].[t_vip_marketing_group_master] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [brief_desc] nvarchar(100) NULL,
    [english_name] nvarchar(200) NULL,
    [group_name] nvarchar(200) NULL,
    [group_type] varchar(10) NULL,
    [modify_date] datetime NULL,
    [modify_id] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_marketing_group_master] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_marketing_group_vip] (
    [group_no] numeric(16,4) NOT NULL,
    [task_date] datetime NULL,
    [vip_count] int NULL,
    CONSTRAINT [PK_t_vip_marketing_group_vip] PRIMARY KEY ([group_no])
);

CREATE TABLE [dbo].[t_vip_mk_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [oper_date] datetime NULL,
    [plan_name] nvarchar(200) NULL,
    [branch_flag] varchar(10) NULL,
    [send_begin_date] datetime NULL,
    [send_end_date] datetime NULL,
    [send_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_mk_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_mk_plan_vip] (
    [card_id] varchar(40) NULL,
    [plan_no] varchar(40) NULL
);

CREATE TABLE [dbo].[t_vip_normal_cert] (
    [card_type] varchar(10) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    [send_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_normal_cert] PRIMARY KEY ([card_type], [cert_code])
);

CREATE TABLE [dbo].[t_vip_normal_marketingset] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [Birth_acc_num] numeric(16,4) NULL,
    [Birth_amt] numeric(16,4) NULL,
    [Birth_chk_acc] nvarchar(100) NULL,
    [Birth_chk_amt] numeric(16,4) NULL,
    [Birth_chk_giftcert] nvarchar(100) NULL,
    [Birth_gift_type] varchar(10) NULL,
    [Birth_send_day] nvarchar(100) NULL,
    [Birth_send_qty] numeric(16,4) NULL,
    [card_type] varchar(10) NULL,
    [New_acc_num] numeric(16,4) NULL,
    [New_amt] numeric(16,4) NULL,
    [New_chk_acc] nvarchar(100) NULL,
    [New_chk_amt] numeric(16,4) NULL,
    [New_chk_giftcert] nvarchar(100) NULL,
    [New_gift_type] varchar(10) NULL,
    [New_send_qty] numeric(16,4) NULL,
    [Oper_date] datetime NULL,
    [Oper_id] varchar(40) NULL,
    [Recom_acc_num] numeric(16,4) NULL,
    [Recom_amt] numeric(16,4) NULL,
    [Recom_chk_acc] nvarchar(100) NULL,
    [Recom_chk_amt] numeric(16,4) NULL,
    [Recom_chk_giftcert] nvarchar(100) NULL,
    [Recom_gift_type] varchar(10) NULL,
    [Recom_send_qty] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_normal_marketingset] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_pj_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_pj_plan_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_pj_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [chk_acc] varchar(10) NULL,
    [chk_amt] numeric(16,4) NULL,
    [chk_cert] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [send_acc] nvarchar(100) NULL,
    [send_amt] numeric(16,4) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_pj_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_repurchase_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_repurchase_plan_cert] PRIMARY KEY ([plan_no], [cert_code])
);

-- The members a repurchase plan has rewarded (one row a member and plan): the sale that made the plan's number of
-- purchases, and the number under which the rewards were given (pr_vip_repurchase_plan_flow_proc).
CREATE TABLE [dbo].[t_vip_repurchase_plan_flow] (
    [plan_no] varchar(40) NOT NULL,
    [card_id] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    [flow_no] varchar(40) NULL,
    [oper_date] datetime NULL,
    [send_no] varchar(40) NULL,
    [send_date] datetime NULL,
    CONSTRAINT [PK_t_vip_repurchase_plan_flow] PRIMARY KEY ([plan_no], [card_id])
);

CREATE TABLE [dbo].[t_vip_repurchase_plan_jc] (
    [plan_no] varchar(40) NOT NULL,
    [jc_plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_repurchase_plan_jc] PRIMARY KEY ([plan_no], [jc_plan_no])
);

CREATE TABLE [dbo].[t_vip_repurchase_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [branch_list] nvarchar(max) NULL,
    [chk_acc] varchar(10) NULL,
    [chk_amt] numeric(16,4) NULL,
    [chk_cert] varchar(10) NULL,
    [chk_jc] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [purchase_num] numeric(16,4) NULL,
    [send_acc] nvarchar(100) NULL,
    [send_amt] numeric(16,4) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_repurchase_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_saleman_deduct_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [deduct_no] varchar(40) NULL,
    [deduct_rate] numeric(16,4) NULL,
    [end_goal] nvarchar(100) NULL,
    [flag] varchar(10) NULL,
    [sale_id] varchar(40) NULL,
    [start_goal] nvarchar(100) NULL,
    CONSTRAINT [PK_t_vip_saleman_deduct_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_saleman_deduct_result] (
    [current_sum] numeric(16,4) NULL DEFAULT (0),
    [deduct_amt] numeric(16,4) NULL DEFAULT (0),
    [deduct_no] varchar(40) NULL,
    [deduct_num] numeric(16,4) NULL DEFAULT (0),
    [deduct_rate] numeric(16,4) NULL,
    [end_goal] numeric(16,4) NULL,
    [ladder_flag] varchar(10) NULL,
    [month_date] varchar(10) NULL,
    [sale_id] varchar(40) NULL,
    [saleplan_flag] varchar(10) NULL,
    [saleplan_id] varchar(40) NULL,
    [start_goal] numeric(16,4) NULL
);

CREATE TABLE [dbo].[t_vip_saleman_deduct_set] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [deduct_no] varchar(40) NULL,
    [deduct_way] varchar(10) NULL,
    [flag] varchar(10) NULL,
    [ladder_flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [min_sale] nvarchar(100) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [sale_id] varchar(40) NULL,
    [saleplan_flag] varchar(10) NULL,
    [saleplan_id] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_saleman_deduct_set] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_saleman_deduct_type] (
    [deduct_no] varchar(40) NOT NULL,
    [deduct_name] nvarchar(200) NULL,
    [deduct_way] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_saleman_deduct_type] PRIMARY KEY ([deduct_no])
);

CREATE TABLE [dbo].[t_vip_saleman_plan] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [allsale_amt] numeric(16,4) NULL,
    [allsale_amt_n] nvarchar(100) NULL,
    [allsale_amt_o] nvarchar(100) NULL,
    [allsale_qty] numeric(16,4) NULL,
    [allsale_qty_n] nvarchar(100) NULL,
    [allsale_qty_o] nvarchar(100) NULL,
    [avg_price] numeric(16,4) NULL,
    [avg_price_n] nvarchar(100) NULL,
    [avg_price_o] nvarchar(100) NULL,
    [flag] varchar(10) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_id] varchar(40) NULL,
    [ret_qty] numeric(16,4) NULL,
    [ret_qty_n] nvarchar(100) NULL,
    [ret_qty_o] nvarchar(100) NULL,
    [sale_amt] numeric(16,4) NULL,
    [sale_amt_n] nvarchar(100) NULL,
    [sale_amt_o] nvarchar(100) NULL,
    [sale_id] varchar(40) NULL,
    [sale_qty] numeric(16,4) NULL,
    [sale_qty_n] nvarchar(100) NULL,
    [sale_qty_o] nvarchar(100) NULL,
    [vip_qty] numeric(16,4) NULL,
    [vip_qty_n] nvarchar(100) NULL,
    [vip_qty_o] nvarchar(100) NULL,
    [yf_qty] numeric(16,4) NULL,
    [yf_qty_n] nvarchar(100) NULL,
    [yf_qty_o] nvarchar(100) NULL,
    CONSTRAINT [PK_t_vip_saleman_plan] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_saleman_target] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [branch_name] nvarchar(200) NULL,
    [branch_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [modify_date] datetime NULL,
    [modify_id] varchar(40) NULL,
    [plan_time] nvarchar(100) NULL,
    [plan_type] varchar(10) NULL,
    [project_name] nvarchar(200) NULL,
    [project_no] varchar(40) NULL,
    [sale_id] varchar(40) NULL,
    [sale_name] nvarchar(200) NULL,
    [time_type] varchar(10) NULL,
    [total_money] numeric(16,4) NULL,
    [total_profit] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_saleman_target] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_ta_flow_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [card_id] varchar(40) NULL,
    [sheet_no] varchar(40) NULL,
    [talk_date] datetime NULL,
    [talk_result] nvarchar(100) NULL,
    [talk_status] varchar(10) NULL,
    [talk_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_ta_flow_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_vip_ta_flow_master] (
    [sheet_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_no] varchar(40) NULL,
    [sale_id] varchar(40) NULL,
    CONSTRAINT [PK_t_vip_ta_flow_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_vip_ws_plan_cert] (
    [plan_no] varchar(40) NOT NULL,
    [cert_code] varchar(40) NOT NULL,
    [send_num] numeric(16,4) NULL,
    CONSTRAINT [PK_t_vip_ws_plan_cert] PRIMARY KEY ([plan_no], [cert_code])
);

CREATE TABLE [dbo].[t_vip_ws_plan_items] (
    [project_no] varchar(40) NOT NULL,
    [project_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_vip_ws_plan_items] PRIMARY KEY ([project_no])
);

CREATE TABLE [dbo].[t_vip_ws_plan_master] (
    [plan_no] varchar(40) NOT NULL,
    [approve_flag] varchar(10) NULL,
    [begin_date] datetime NULL,
    [chk_acc] varchar(10) NULL,
    [chk_amt] numeric(16,4) NULL,
    [chk_cert] varchar(10) NULL,
    [chk_stored] varchar(10) NULL,
    [confirm_date] datetime NULL,
    [confirm_man] varchar(40) NULL,
    [end_date] datetime NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [plan_memo] nvarchar(500) NULL,
    [plan_name] nvarchar(200) NULL,
    [send_acc] nvarchar(100) NULL,
    [send_amt] numeric(16,4) NULL,
    [send_type] varchar(10) NULL,
    [stop_date] datetime NULL,
    [stop_man] varchar(40) NULL,
    [vip_type] varchar(10) NULL,
    CONSTRAINT [PK_t_vip_ws_plan_master] PRIMARY KEY ([plan_no])
);

CREATE TABLE [dbo].[t_vip_ws_plan_project] (
    [plan_no] varchar(40) NOT NULL,
    [project_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_vip_ws_plan_project] PRIMARY KEY ([plan_no], [project_no])
);

CREATE TABLE [dbo].[t_vip_ws_plan_stored] (
    [plan_no] varchar(40) NOT NULL,
    [branch_no] varchar(40) NOT NULL,
    [server_no] varchar(40) NOT NULL,
    CONSTRAINT [PK_t_vip_ws_plan_stored] PRIMARY KEY ([plan_no], [branch_no], [server_no])
);

CREATE TABLE [dbo].[t_wm_express] (
    [Id] bigint IDENTITY(1,1) NOT NULL,
    [express_name] nvarchar(200) NULL,
    [express_no] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [sheet_no] varchar(40) NULL,
    CONSTRAINT [PK_t_wm_express] PRIMARY KEY ([Id])
);

CREATE TABLE [dbo].[t_wm_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [avg_amt] numeric(16,4) NULL,
    [bar_type] varchar(10) NULL,
    [batch_no] varchar(40) NULL,
    [box_qty] numeric(16,4) NULL,
    [brand_no] varchar(40) NULL,
    [bulk_qty] numeric(16,4) NULL,
    [come_num] numeric(16,4) NULL,
    [cost_flag] varchar(10) NULL,
    [cost_price] numeric(16,4) NULL,
    [discounted_amt] numeric(16,4) NULL,
    [disp_no] varchar(40) NULL,
    [ibs_reason] nvarchar(500) NULL,
    [in_tax] numeric(16,4) NULL,
    [item_bar] varchar(40) NULL,
    [item_barcode] varchar(40) NULL,
    [item_name] nvarchar(200) NULL,
    [large_qty] numeric(16,4) NULL,
    [line_no] varchar(40) NULL,
    [make_int_date] datetime NULL,
    [memo] nvarchar(500) NULL,
    [memo1] nvarchar(500) NULL,
    [memo2] nvarchar(500) NULL,
    [net_tax_rate] numeric(16,4) NULL,
    [num1] numeric(16,4) NULL,
    [order_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [out_tax] numeric(16,4) NULL,
    [overdue_int_date] datetime NULL,
    [overdue_int_date_d] nvarchar(100) NULL,
    [overdue_int_date_m] nvarchar(100) NULL,
    [overdue_int_date_V] nvarchar(100) NULL,
    [package_ratio] numeric(16,4) NULL,
    [price_flag] varchar(10) NULL,
    [produce_date] datetime NULL,
    [profit_per] numeric(16,4) NULL,
    [real_qty] numeric(16,4) NULL,
    [reason_code] nvarchar(500) NULL,
    [require_qty] numeric(16,4) NULL,
    [retail_amt] numeric(16,4) NULL,
    [retail_net_amt] numeric(16,4) NULL,
    [retail_net_price] numeric(16,4) NULL,
    [retail_price] numeric(16,4) NULL,
    [retail_tax] numeric(16,4) NULL,
    [retail_tax_rate] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [send_qty] numeric(16,4) NULL,
    [sheet_type] varchar(10) NULL,
    [shelf_loc] nvarchar(100) NULL,
    [status] varchar(10) NULL,
    [store_cost] numeric(16,4) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [tax_no] varchar(40) NULL,
    [trans_no] varchar(40) NULL,
    [unit] varchar(40) NULL,
    [valid_date] datetime NULL,
    [valid_price] numeric(16,4) NULL,
    [vat_no] varchar(40) NULL,
    [wm_amt] numeric(16,4) NULL,
    [wm_cost] numeric(16,4) NULL,
    [wm_net_amt] numeric(16,4) NULL,
    [wm_net_cost] numeric(16,4) NULL,
    [wm_net_price] numeric(16,4) NULL,
    [wm_price] numeric(16,4) NULL,
    [wm_tax_rate] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [branch_name] nvarchar(200) NULL,
    [sale_amt] numeric(16,4) NULL DEFAULT (0),
    [sale_qnty] numeric(16,4) NULL DEFAULT (0),
    [source_amt] numeric(16,4) NULL DEFAULT (0),
    CONSTRAINT [PK_t_wm_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_wm_sheet_detail_extension] (
    [flow_id] numeric(16,4) NOT NULL,
    [area_id] varchar(40) NULL,
    [area_name] nvarchar(200) NULL,
    [delivery_time] datetime NULL,
    [delivery_time_name] nvarchar(200) NULL,
    [is_paid] bit NOT NULL DEFAULT (0),
    [plan_id] int NULL,
    [vip_address] nvarchar(200) NULL,
    [vip_card_id] varchar(40) NULL,
    [vip_name] nvarchar(200) NULL,
    CONSTRAINT [PK_t_wm_sheet_detail_extension] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_wm_sheet_detail_origin] (
    [flow_id] numeric(16,4) NOT NULL,
    [come_num] numeric(16,4) NULL,
    [cost_price] numeric(16,4) NULL,
    [item_barcode] varchar(40) NULL,
    [item_no] varchar(40) NULL,
    [large_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [memo1] nvarchar(500) NULL,
    [memo2] nvarchar(500) NULL,
    [num1] numeric(16,4) NULL,
    [order_qty] numeric(16,4) NULL,
    [orgi_price] numeric(16,4) NULL,
    [package_ratio] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [real_qty] numeric(16,4) NULL,
    [row_id] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [send_qty] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [valid_price] numeric(16,4) NULL,
    CONSTRAINT [PK_t_wm_sheet_detail_origin] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_wm_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [audit_status] varchar(10) NULL,
    [car_id] varchar(40) NULL,
    [db_no] varchar(40) NULL,
    [delivery_date] datetime NULL,
    [dis_amt] numeric(16,4) NULL,
    [discount] numeric(16,4) NULL,
    [modified_date] datetime NULL,
    [modified_id] varchar(40) NULL,
    [order_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [other] nvarchar(100) NULL,
    [other1] nvarchar(100) NULL,
    [paid_amt] numeric(16,4) NULL,
    [pay_date] datetime NULL,
    [pay_way] varchar(10) NULL,
    [SeasonalOrder] nvarchar(100) NULL,
    [supcust_no] varchar(40) NULL,
    [valid_date] datetime NULL,
    [voucher_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    [delivery_status] varchar(10) NULL,
    CONSTRAINT [PK_t_wm_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[t_wx_lottery_draw_info] (
    [id] bigint NOT NULL,
    [award_id] bigint NULL,
    [award_id2] bigint NULL,
    [award_id3] bigint NULL,
    [award_id4] bigint NULL,
    [award_id5] bigint NULL,
    [award_id6] bigint NULL,
    [award_name] nvarchar(200) NULL,
    [endtime] datetime NULL,
    [fullmoney] numeric(16,4) NULL,
    [fullmoney2] numeric(16,4) NULL,
    [fullmoney3] numeric(16,4) NULL,
    [fullmoney4] numeric(16,4) NULL,
    [fullmoney5] numeric(16,4) NULL,
    [fullmoney6] numeric(16,4) NULL,
    [num] numeric(16,4) NOT NULL DEFAULT (0),
    [num2] numeric(16,4) NULL,
    [num3] numeric(16,4) NULL,
    [num4] numeric(16,4) NULL,
    [num5] numeric(16,4) NULL,
    [num6] numeric(16,4) NULL,
    [onlineoroffline] int NOT NULL DEFAULT (0),
    [shopid] varchar(40) NULL,
    [starttime] datetime NULL,
    [typeflag] int NOT NULL DEFAULT (0),
    [useflag] varchar(10) NULL,
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    CONSTRAINT [PK_t_wx_lottery_draw_info] PRIMARY KEY ([id])
);

CREATE TABLE [dbo].[t_wx_lottery_draw_info_temp] (
    [flow_no] varchar(40) NOT NULL,
    [card_id] varchar(40) NOT NULL,
    [oper_date] datetime NULL,
    [sale_amount] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_t_wx_lottery_draw_info_temp] PRIMARY KEY ([flow_no], [card_id])
);

CREATE TABLE [dbo].[t_wx_relevance_info] (
    [awardorder_id] bigint NOT NULL,
    [item_no] varchar(40) NOT NULL,
    [shopid] varchar(40) NULL,
    CONSTRAINT [PK_t_wx_relevance_info] PRIMARY KEY ([awardorder_id], [item_no])
);

CREATE TABLE [dbo].[t_wxsf_pay_list] (
    [orderno] varchar(40) NULL,
    [paymodename] nvarchar(200) NULL,
    [amount] numeric(16,4) NULL DEFAULT (0)
);

CREATE TABLE [dbo].[t_zm_sheet_detail] (
    [flow_id] numeric(18,0) IDENTITY(1,1) NOT NULL,
    [item_barcode] varchar(40) NULL,
    [large_qty] numeric(16,4) NULL,
    [memo] nvarchar(500) NULL,
    [orgi_price] numeric(16,4) NULL,
    [package_ratio] numeric(16,4) NULL,
    [produce_date] datetime NULL,
    [real_qty] numeric(16,4) NULL,
    [sale_price] numeric(16,4) NULL,
    [sale_total] nvarchar(100) NULL,
    [send_amt] numeric(16,4) NULL,
    [send_qty] numeric(16,4) NULL,
    [stock_type] varchar(10) NULL,
    [sub_amt] numeric(16,4) NULL,
    [tax] numeric(16,4) NULL,
    [valid_date] datetime NULL,
    [valid_price] numeric(16,4) NULL,
    [item_no] varchar(40) NULL,
    [row_id] numeric(16,4) NULL,
    [sheet_no] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    CONSTRAINT [PK_t_zm_sheet_detail] PRIMARY KEY ([flow_id])
);

CREATE TABLE [dbo].[t_zm_sheet_master] (
    [sheet_no] varchar(40) NOT NULL,
    [db_no] varchar(40) NULL,
    [modified_date] datetime NULL,
    [modified_id] varchar(40) NULL,
    [order_man] varchar(40) NULL,
    [order_status] varchar(10) NULL,
    [out_branch_no] varchar(40) NULL,
    [sp_flag] varchar(10) NULL,
    [supcust_no] varchar(40) NULL,
    [valid_date] datetime NULL,
    [voucher_no] varchar(40) NULL,
    [branch_flag] varchar(10) NULL,
    [branch_no] varchar(40) NULL,
    [confirm_man] varchar(40) NULL,
    [memo] nvarchar(500) NULL,
    [trans_no] varchar(40) NULL,
    [work_date] datetime NULL,
    [sheet_amt] numeric(16,4) NULL,
    [time_stamp] timestamp NULL,
    [approve_flag] varchar(10) NULL,
    [oper_id] varchar(40) NULL,
    [oper_date] datetime NULL,
    [print_num] int NULL,
    CONSTRAINT [PK_t_zm_sheet_master] PRIMARY KEY ([sheet_no])
);

CREATE TABLE [dbo].[waimai_order_detail] (
    [orderno] varchar(40) NOT NULL,
    [ch_dishno] varchar(40) NOT NULL,
    [num_num] numeric(16,4) NULL,
    [num_price] numeric(16,4) NULL,
    CONSTRAINT [PK_waimai_order_detail] PRIMARY KEY ([orderno], [ch_dishno])
);

CREATE TABLE [dbo].[waimai_order_master] (
    [orderno] varchar(40) NOT NULL,
    [ch_billno] varchar(40) NULL,
    [ch_state] varchar(10) NULL,
    [ch_branchno] varchar(40) NULL,
    [contact] nvarchar(100) NULL,
    [mobile] varchar(40) NULL,
    [dt_operdate] datetime NULL,
    [vch_operID] varchar(40) NULL,
    [diningtime] datetime NULL,
    [ch_memberno] varchar(40) NULL,
    [vch_address] nvarchar(200) NULL,
    [back_reason] nvarchar(200) NULL,
    [vch_memo] nvarchar(500) NULL,
    [ch_payflag] varchar(10) NULL,
    [ch_paymode] nvarchar(100) NULL,
    [ch_payno] varchar(40) NULL,
    [note] nvarchar(500) NULL,
    CONSTRAINT [PK_waimai_order_master] PRIMARY KEY ([orderno])
);

CREATE TABLE [dbo].[waimai_order_refund] (
    [OrderId] varchar(40) NULL
);

CREATE TABLE [dbo].[wxasf_order_detail] (
    [orderno] varchar(40) NULL
);

CREATE TABLE [dbo].[wxasf_order_master] (
    [orderno] varchar(40) NULL,
    [branch_no] varchar(40) NULL,
    [pay_type] varchar(10) NULL,
    [tot_amt] numeric(16,4) NULL DEFAULT (0),
    [check_status] varchar(10) NULL,
    [operdate] datetime NULL,
    [paystatus] int NULL
);

CREATE TABLE [dbo].[wxsf_order_master] (
    [orderno] varchar(40) NULL,
    [pay_type] varchar(10) NULL
);

CREATE TABLE [dbo].[wxsf_vip_sale_evaluate] (
    [orderno] varchar(40) NULL,
    [order_date] datetime NULL,
    [branch_no] varchar(40) NULL,
    [openid] varchar(40) NULL,
    [score_sve] int NULL,
    [score_env] int NULL,
    [adultscontent] nvarchar(500) NULL,
    [oper_date] datetime NULL,
    [oper_man] varchar(40) NULL,
    [opertel] varchar(40) NULL
);
