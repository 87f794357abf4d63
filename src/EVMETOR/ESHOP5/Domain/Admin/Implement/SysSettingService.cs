/*
 * Reads and writes system settings kept as text in t_sys_system, with typed readers for common
 * settings. A read goes either straight to the table or through HttpRuntime.Cache. The cache keeps
 * the stored text, or "" for a missing row, with no expiry, and defaults are applied per call
 * after that. Each write saves the row and then removes the cached entries, so the next cached
 * read reloads from the table.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The system settings of t_sys_system. Cached values live in the web cache under their
    /// sys_var_id, the key the setting pages remove when they change a value.
    /// </summary>
    public class SysSettingService : ISysSettingService
    {
        public string GetSystemValByVarId(string varId, string defaultVal = null, bool isCache = false)
        {
            // isCache chooses the cached or the direct read. The default applies to both null and
            // empty, so a stored "" reads as the default; with no default the result is "", never
            // null.
            string value = isCache ? ReadCached(varId) : ReadStored(varId);
            if (!string.IsNullOrEmpty(value))
                return value;
            return defaultVal ?? string.Empty;
        }

        public bool ShowSysVarId(string varId)
        {
            // True only when the value equals BoolConsts.True exactly, and a missing setting reads
            // as BoolConsts.False. The read bypasses the cache, so each call queries the table.
            return GetSystemValByVarId(varId, BoolConsts.False) == BoolConsts.True;
        }

        public bool SetSystemValByVarId(string varId, string value)
        {
            // A missing row is created with an empty name; otherwise its value is overwritten. A
            // null value is stored as "".
            using (var repository = new EvmetorRepository())
            {
                t_sys_system row = repository.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
                if (row == null)
                {
                    row = new t_sys_system { sys_var_id = varId, sys_var_name = string.Empty };
                    repository.t_sys_system.Add(row);
                }
                row.sys_var_value = value ?? string.Empty;
                // SaveChanges counts written rows, so writing the same value again can report
                // false; the cache is cleared either way.
                bool written = repository.SaveChanges() > 0;
                ForgetCached(varId);
                return written;
            }
        }

        public bool UpdateSystemValByVarId(string varId, string value)
        {
            using (var repository = new EvmetorRepository())
            {
                t_sys_system row = repository.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
                // Unlike SetSystemValByVarId, a missing row is not created, and false is returned
                // without touching the cache.
                if (row == null)
                    return false;
                row.sys_var_value = value ?? string.Empty;
                bool written = repository.SaveChanges() > 0;
                ForgetCached(varId);
                return written;
            }
        }

        public bool UpdateOrAddSystemValByVarId(t_sys_system model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            using (var repository = new EvmetorRepository())
            {
                t_sys_system row = repository.t_sys_system.FirstOrDefault(e => e.sys_var_id == model.sys_var_id);
                if (row == null)
                {
                    row = new t_sys_system { sys_var_id = model.sys_var_id };
                    repository.t_sys_system.Add(row);
                }
                row.sys_var_value = model.sys_var_value ?? string.Empty;
                // A null name in the model keeps the stored name, and a new row then gets "".
                // is_changed and sys_ver_flag are copied only when given.
                row.sys_var_name = model.sys_var_name ?? row.sys_var_name ?? string.Empty;
                if (model.is_changed != null) row.is_changed = model.is_changed;
                if (model.sys_ver_flag != null) row.sys_ver_flag = model.sys_ver_flag;
                bool written = repository.SaveChanges() > 0;
                ForgetCached(model.sys_var_id);
                return written;
            }
        }

        public bool TaxShow()
        {
            return ShowSysVarId("tax_show");
        }

        public string TradeVersions()
        {
            return GetSystemValByVarId("TradeVersions", "1", true);
        }

        public int ReportQueryDayRange()
        {
            // Zero when the setting is missing or not a whole number.
            return ReadInt("rpt_query_day_range", 0);
        }

        public int SheetQueryDayRange()
        {
            return ReadInt("sheet_query_day_range", 0);
        }

        public int PopPageSizeSet()
        {
            return ReadInt("pop_pagesize_set", 200);
        }

        public bool IsItemExactMatch()
        {
            return ShowSysVarId("isItemExactMatch");
        }

        public bool SupcustAsyncVip()
        {
            return ShowSysVarId("supcust_async_vip");
        }

        public bool UsePriceDataAuthorization()
        {
            return ShowSysVarId("price_data_grant");
        }

        public bool ItemBatch()
        {
            return ShowSysVarId("item_batch");
        }

        public bool IsProCodeOpen()
        {
            return ShowSysVarId("pro_code_open");
        }

        public double PrintDetailFontSize()
        {
            double size;
            string value = GetSystemValByVarId("print_detail_font_size", "9", true);
            // Parsed with the invariant culture, so "10.5" reads as 10.5 under any server culture.
            // An unparsable, zero or negative size gives 9.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0 ? size : 9d;
        }

        public bool PrintableAfterApprove()
        {
            return ShowSysVarId("print_after_approve");
        }

        public bool PromptApproveAfterSave()
        {
            return ShowSysVarId("prompt_approve_after_save");
        }

        public int ItemNoSetting()
        {
            // Reads item_no_width with default 1; the next three width settings work the same way.
            return ReadInt("item_no_width", 1);
        }

        public int ItemNameSetting()
        {
            return ReadInt("item_name_width", 1);
        }

        public int ItemSizeSetting()
        {
            return ReadInt("item_size_width", 1);
        }

        public int ItemSubnoSetting()
        {
            return ReadInt("item_subno_width", 1);
        }

        public string GetDateFormat()
        {
            // Format strings come back as stored, through the cache, with these defaults when the
            // value is missing or empty.
            return GetSystemValByVarId("date_format", "yyyy-MM-dd", true);
        }

        public string GetQtyFormat()
        {
            return GetSystemValByVarId("qty_format", "0.00", true);
        }

        public string GetAmountFormat()
        {
            return GetSystemValByVarId("amount_format", "0.00", true);
        }

        public string GetPriceFormat()
        {
            return GetSystemValByVarId("price_format", "0.00", true);
        }

        public string GetRateFormat()
        {
            return GetSystemValByVarId("rate_format", "0.00", true);
        }

        /// <summary>
        /// An integer setting; the default also replaces a value that is not a whole number.
        /// </summary>
        private int ReadInt(string varId, int defaultVal)
        {
            int value;
            // GetSystemValByVarId returns a string here, so Trim has a value to work on. " 30 "
            // reads as 30, while "3x" and a missing row give defaultVal.
            return int.TryParse(GetSystemValByVarId(varId, null, true).Trim(), out value) ? value : defaultVal;
        }

        private static string ReadStored(string varId)
        {
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_system.Where(e => e.sys_var_id == varId)
                    .Select(e => e.sys_var_value).FirstOrDefault();
            }
        }

        /// <summary>
        /// The stored value through the web cache. A missing row is cached as "", so the default
        /// is applied per call and not kept.
        /// </summary>
        private static string ReadCached(string varId)
        {
            // An empty or null key skips the cache and reads the table directly.
            if (string.IsNullOrEmpty(varId))
                return ReadStored(varId);
            string cached = HttpRuntime.Cache[varId] as string;
            // A cached "" is returned as is, so a missing setting costs one query per key until
            // its cache entry is removed.
            if (cached != null)
                return cached;
            string value = ReadStored(varId) ?? string.Empty;
            // Inserted with no expiry: the value stays until ForgetCached removes it or the cache
            // drops it on its own.
            HttpRuntime.Cache.Insert(varId, value);
            return value;
        }

        private static void ForgetCached(string varId)
        {
            if (string.IsNullOrEmpty(varId))
                return;
            HttpRuntime.Cache.Remove(varId);
            // Both the plain key and its "Model_" prefixed key are removed, so an entry cached
            // under either is reloaded on its next read.
            HttpRuntime.Cache.Remove("Model_" + varId);
        }
    }
}
