using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The system settings, one row of t_sys_system per sys_var_id. A setting that is missing or
    /// empty reads as the default the caller passes, or as the default named on each accessor.
    /// </summary>
    public interface ISysSettingService
    {
        /// <summary>
        /// The stored value of the setting; defaultVal (or "" when that is null) when the row is
        /// missing or its value is empty. With isCache the stored value is kept in the web cache
        /// under the sys_var_id and read from there the next time.
        /// </summary>
        string GetSystemValByVarId(string varId, string defaultVal = null, bool isCache = false);

        /// <summary>
        /// Whether the switch is on, that is whether its value is "1".
        /// </summary>
        bool ShowSysVarId(string varId);

        /// <summary>
        /// Stores the value, adding the row when it is missing.
        /// </summary>
        bool SetSystemValByVarId(string varId, string value);

        /// <summary>
        /// Changes the value of an existing row; false when there is no such row.
        /// </summary>
        bool UpdateSystemValByVarId(string varId, string value);

        /// <summary>
        /// Stores the whole row: changes value, name and flags of an existing row or adds it.
        /// </summary>
        bool UpdateOrAddSystemValByVarId(t_sys_system model);

        /// <summary>含税显示: tax is worked out per branch and date (tax_show, default off).</summary>
        bool TaxShow();

        /// <summary>行业版本 (TradeVersions, default "1").</summary>
        string TradeVersions();

        /// <summary>报表最大查询天数, 0 for no limit (rpt_query_day_range, default 0).</summary>
        int ReportQueryDayRange();

        /// <summary>单据查询默认天数, 0 for no limit (sheet_query_day_range, default 0).</summary>
        int SheetQueryDayRange();

        /// <summary>弹出框每次显示记录数 (pop_pagesize_set, default 200).</summary>
        int PopPageSizeSet();

        /// <summary>商品编码精确匹配 (isItemExactMatch, default off).</summary>
        bool IsItemExactMatch();

        /// <summary>供应商与会员同步 (supcust_async_vip, default off).</summary>
        bool SupcustAsyncVip();

        /// <summary>启用商品数据授权 (price_data_grant, default off).</summary>
        bool UsePriceDataAuthorization();

        /// <summary>启用商品批次管理 (item_batch, default off).</summary>
        bool ItemBatch();

        /// <summary>启用自编码 (pro_code_open, default off).</summary>
        bool IsProCodeOpen();

        /// <summary>单据明细打印字号 (print_detail_font_size, default 9).</summary>
        double PrintDetailFontSize();

        /// <summary>审核后才可打印 (print_after_approve, default off).</summary>
        bool PrintableAfterApprove();

        /// <summary>保存后提示审核 (prompt_approve_after_save, default off).</summary>
        bool PromptApproveAfterSave();

        /// <summary>Width of the item_no column of the item selection grid: 0 hides it, 1 keeps the grid's width (item_no_width, default 1).</summary>
        int ItemNoSetting();

        /// <summary>Width of the item_name column, same rule (item_name_width, default 1).</summary>
        int ItemNameSetting();

        /// <summary>Width of the item_size column, same rule (item_size_width, default 1).</summary>
        int ItemSizeSetting();

        /// <summary>Width of the item_subno column, same rule (item_subno_width, default 1).</summary>
        int ItemSubnoSetting();

        /// <summary>日期格式 (date_format, default "yyyy-MM-dd").</summary>
        string GetDateFormat();

        /// <summary>数量格式 (qty_format, default "0.00").</summary>
        string GetQtyFormat();

        /// <summary>金额格式 (amount_format, default "0.00").</summary>
        string GetAmountFormat();

        /// <summary>单价格式 (price_format, default "0.00").</summary>
        string GetPriceFormat();

        /// <summary>比率格式 (rate_format, default "0.00").</summary>
        string GetRateFormat();
    }
}
