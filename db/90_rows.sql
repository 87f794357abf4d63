-- The rows the program reads without a fallback, and nothing else (no demo data, no licence values).
-- TradeVersions (the trade edition): Adm/AuditBaseSetAppService.cs dereferences this row without a null check.
-- Its value is the default the settings service (Domain/Admin SysSettingService.TradeVersions) uses for a
-- missing row, so both readers see the same edition.
INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('TradeVersions', 'TradeVersions', '1');
