/*
 * Builds the column list a client grid shows for a grid flag. It takes the default rows from
 * ColsDefaultSetting, runs them through a set of adjusting steps, then orders the rows and
 * converts them to GridColumnDTO objects. The steps are: sheet-specific spec, operator rights,
 * item property columns, the operator's saved customisation and a special-customer hook. The load
 * methods differ only in which steps run and in what order. GetGridColumnsDynamic instead creates
 * one or two quantity columns for each branch returned by QueryBranch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Col;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Sys.Implement;
using EVMETOR.ESHOP5.Domain.Sys.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;


namespace EVMETOR.ESHOP5.Application
{
    public partial class GridCommonAppService : BaseAppService
    {
        /// <summary>
        /// Supplies the on/off switches and titles for the nine pro_code property columns.
        /// </summary>
        private IItemSettingService _itemSetSrv;
        /// <summary>
        /// Supplies the switches and titles for the ten annex_property columns.
        /// </summary>
        private IVipSettingService _vipSetSrv;

        /// <summary>
        /// Both fields are filled here, and the property-column steps call them without a null
        /// check.
        /// </summary>
        public GridCommonAppService()
        {
            this._itemSetSrv = new ItemSettingService();
            this._vipSetSrv = new VipSettingService();
        }

        /// <summary>
        /// 创建GridColumn配置行
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        private t_sys_grid_column_setting CreateColumnSetting(GridColumnDTO dto, string operId)
        {
            // Stores hidden and sortable as "1" only when the nullable DTO value is true; false
            // and null both give "0". Only the user-editable settings are copied, so align,
            // formatter and similar values are left unset on the row.
            return new t_sys_grid_column_setting
            {
                field = dto.field,
                flag = dto.flag,
                hidden = dto.hidden == true ? "1" : "0",
                orderIndex = dto.orderIndex,
                sortable = dto.sortable == true ? "1" : "0",
                title = dto.title,
                width = dto.width,
                operId = operId,
                isPrint=dto.isPrint
            };
        }

        /// <summary>
        /// 根据传入的标记加载Grid
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadGridColumns(string gridFlag, string sheetType, string operId)
        {
            // Returns an empty list, not null, when the grid flag has no default rows.
            List<GridColumnDTO> ops = new List<GridColumnDTO>();

            try
            {
                // ColsDefaultSetting.Clone is called once to test for default rows and again to
                // get the list that the steps below modify.
                if (ColsDefaultSetting.Clone(gridFlag).Count() > 0)
                {
                    // Step order matters. Spec and rights run first, and the rights step fills
                    // blank flags from the first row. The property columns are added before
                    // customisation, so the operator's saved width, order and visibility also
                    // apply to those added columns.
                    var cols = ColsDefaultSetting.Clone(gridFlag);

                    //设置Grid按局部特征添加的专门样式，如过滤数据等
                    DealGridColumnSpec(gridFlag, sheetType, cols);
                    // 按照权限处理针对Grid的处理
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, cols);
                    // 处理商品附加属性相关列
                    DealItemAdditionalProps(gridFlag, cols);
                    // 处理Grid的自定义配置
                    CustomizeColumns(gridFlag, operId, cols);
                    //特殊客户扩展处理
                    SpecialCustomerExtendHelper.DealColumns2SpecialCustomer(new object[] { cols, gridFlag, sheetType, operId });
                    // Sorting comes after customisation, so saved orderIndex values decide the
                    // final order. The added property columns sit at 881 to 889 and 901 to 910
                    // unless a saved row moves them.
                    var _cols = cols.OrderBy(p => p.orderIndex).ToList();

                    List<GridColumnDTO> dtos = ConvertGridColumns(_cols);
                    if (dtos != null && dtos.Count > 0)
                        ops.AddRange(dtos);
                }
                return ops;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #region 供下发按钮动态生成表头使用
        /// <summary>
        /// 供下发按钮动态生成表头使用
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="num"></param>
        /// <param name="branch_clsNo"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic, int num, string branch_clsNo = "")
        {            
            // Returns null for a missing or empty dictionary, but an empty list when no branch
            // qualifies, so callers can get two different empty results.
            if (dic == null || dic.Count <= 0) return null;

            // Each value is read only when its key exists and is non-null, and missing values stay
            // null. isArea is parsed with TryBool and defaults to false.
            string loginBranchNo = (dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null) ? dic["loginBranchNo"].ToString() : null;
            string loginTradeType = (dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null) ? dic["loginTradeType"].ToString() : null;
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null ? dic["isArea"].ToString().TryBool() : false;
            string areaNo = (dic.ContainsKey("areaNo") && dic["areaNo"] != null) ? dic["areaNo"].ToString() : null;
            string currentOperId = (dic.ContainsKey("currentOperId") && dic["currentOperId"] != null) ? dic["currentOperId"].ToString() : null;
            
            // branch_clsNo is passed through unchanged; an empty value means QueryBranch applies
            // no branch-class filter.
            List<BranchDTO> dtos = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branch_clsNo);
          
            if (dtos == null || dtos.Count <= 0) return new List<GridColumnDTO>();

            var cols = new List<GridColumnDTO>();

            // The dy_stop_box setting (default "0") chooses the layout. "1" gives one column per
            // branch, and any other value gives a quantity column plus a box column per branch.
            bool dy_stop_box ="1".Equals(_sysSetSrv.GetSystemValByVarId("dy_stop_box", "0",true));

            if (dy_stop_box)
            {
                dtos.ForEach(p =>
                {                    
                    // num is the caller's last used order index and is increased before each
                    // column is created. For example, num 10 with branches A and B gives order
                    // indexes 11 and 12 in this mode.
                    num = num + 1;
                    // The field name is "dynamic" followed by the branch id, which keeps each
                    // branch's field distinct.
                    cols.Add(new GridColumnDTO()
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name,
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden= false,
                        checkbox= false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            }
            else
            {
                // In two-column mode, num 10 with branches A and B gives 11 (A quantity), 12 (A
                // boxes), 13 (B quantity) and 14 (B boxes).
                dtos.ForEach(p =>
                {
                    num = num + 1;
                    cols.Add(new GridColumnDTO()
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name + "要货数量",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,                        
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });

                    num = num + 1;
                    // The box column uses the "dynamic_box" prefix, so its field differs from the
                    // same branch's quantity field.
                    cols.Add(new GridColumnDTO()
                    {
                        flag = "RptBranchDY",
                        field = "dynamic_box" + p.id,
                        title = p.name + "要货箱数",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            }

            return cols;
        }
        #endregion

        #region 加载单据默认列设置
        /// <summary>
        /// 根据传入的标记加载单据默认列设置
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadDefaultGridColumns(string gridFlag, string sheetType, string operId, Dictionary<string, object> dic)
        {
            // Returns the default layout. No saved operator settings are applied and no sort is
            // done, so rows keep the order in which the defaults and the added columns were built.
            List<GridColumnDTO> ops = new List<GridColumnDTO>();

            try
            {
                if (ColsDefaultSetting.Clone(gridFlag).Count() > 0)
                {
                    // Property columns are added before the spec and rights steps here, the
                    // reverse of LoadGridColumns, so those steps receive a list that already
                    // includes the extra columns.
                    var cols = ColsDefaultSetting.Clone(gridFlag);

                    // 处理商品附加属性相关列
                    DealItemAdditionalProps(gridFlag, cols);

                    //设置Grid按局部特征添加的专门样式，如过滤数据等
                    DealGridColumnSpec(gridFlag, sheetType, cols);

                    // 按照权限处理针对Grid的处理
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, cols);

                    //特殊客户扩展处理
                    SpecialCustomerExtendHelper.DealColumns2SpecialCustomer(new object[] { cols, gridFlag, sheetType, operId });

                    List<GridColumnDTO> dtos = ConvertGridColumns(cols);
                    if (dtos != null && dtos.Count > 0)
                        ops.AddRange(dtos);
                }
                return ops;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 供需求中心 需求申请 功能使用 
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <returns></returns>
        public virtual List<GridColumnDTO> LoadAllDefaultGridColumns(string gridFlag, string sheetType)
        {
            // Uses the fixed operator id "1001" for the rights step and passes no dictionary.
            return LoadDefaultGridColumns(gridFlag, sheetType, "1001", null);
        }
        #endregion

        #region 根据Flag记载用户自定义的Grid列设置
        /// <summary>
        /// 根据Flag记载用户自定义的Grid列设置
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        public virtual List<GridColumnDTO> LoadGridColumns(string gridFlag, string operId)
        {
            // No sheet type is available here, so only the property-column and saved-customisation
            // steps run, and the result is not sorted.
            List<GridColumnDTO> ops = new List<GridColumnDTO>();

            try
            {
                if (ColsDefaultSetting.Clone(gridFlag).Count() > 0)
                {
                    var cols = ColsDefaultSetting.Clone(gridFlag);
                    //1 处理商品附加属性相关列
                    DealItemAdditionalProps(gridFlag, cols);
                    //2 处理Grid的自定义配置
                    CustomizeColumns(gridFlag, operId, cols);

                    List<GridColumnDTO> dtos = ConvertGridColumns(cols);
                    if (dtos != null && dtos.Count > 0)
                        ops.AddRange(dtos);
                }
                return ops;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 处理用户自定义Grid列

        /// <summary>
        /// Applies only to SelectItemGrid. Each of four item columns takes a system setting: 0
        /// removes the column, a value above 1 becomes its width, and 1 or less (but not 0) keeps
        /// the default width. For example, an item name setting of 200 gives item_name width 200.
        /// </summary>
        private void DealSystemSetting(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            if (gridFlag != "SelectItemGrid") return;


            #region  商品选择Grid

            // All four columns are looked up before any removal, and each Remove takes out the
            // exact row that was found.
            int itemNoSetting = base.SysSettingSrv.ItemNoSetting();
            var itemNo = cols.FirstOrDefault(p => p.field == "item_no");

            int itemNameSetting = base.SysSettingSrv.ItemNameSetting();
            var itemName = cols.FirstOrDefault(p => p.field == "item_name");

            int itemSizeSetting = base.SysSettingSrv.ItemSizeSetting();
            var itemSize = cols.FirstOrDefault(p => p.field == "item_size");

            int itemSubnoSetting = base.SysSettingSrv.ItemSubnoSetting();
            var itemSubno = cols.FirstOrDefault(p => p.field == "item_subno");

            if (itemNo != null)
            {
                if (itemNoSetting == 0)
                {
                    cols.Remove(itemNo);
                }
                else if (itemNoSetting > 1)
                {
                    itemNo.width = itemNoSetting;
                }
            }
            if (itemSize != null)
            {
                if (itemSizeSetting == 0)
                {
                    cols.Remove(itemSize);
                }
                else if (itemSizeSetting > 1)
                {
                    itemSize.width = itemSizeSetting;
                }
            }
            if (itemSubno != null)
            {
                if (itemSubnoSetting == 0)
                {
                    cols.Remove(itemSubno);
                }
                else if (itemSubnoSetting > 1)
                {
                    itemSubno.width = itemSubnoSetting;
                }
            }

            if (itemName != null)
            {
                if (itemNameSetting == 0)
                {
                    cols.Remove(itemName);
                }
                else if (itemNameSetting > 1)
                {
                    itemName.width = itemNameSetting;
                }
            }

            #endregion
        }

        /// <summary>
        /// Does nothing when the factory has no rights controller for this flag and sheet type.
        /// </summary>
        private void DealColumnsWithOperRights(string gridFlag, string operId, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            var ctrl = GridColumnGrantCtrlFactory.CreateGridColumnCtrl(gridFlag, sheetType);
            if (ctrl == null) return;
            ctrl.DealColumnsWithOperRights(operId, cols);

            //处理必要的数据
            var flag = !string.IsNullOrEmpty(cols[0].flag) ? cols[0].flag.Trim() : "";
            // Rows added by the controller may have no flag, so each blank flag is filled with the
            // first row's trimmed flag. cols[0] is read without a check, so the list must still
            // hold at least one row after the controller runs.
            if (!string.IsNullOrWhiteSpace(flag))
            {
                cols.ForEach(r =>
                {
                    if (string.IsNullOrWhiteSpace(r.flag))
                    {
                        r.flag = flag;
                    }
                });
            }
        }

        /// <summary>
        /// 进行数据的转换
        /// </summary>
        /// <param name="cols"></param>
        /// <returns></returns>
        public List<GridColumnDTO> ConvertGridColumns(List<t_sys_grid_column_setting> cols)
        {
            // Turns stored strings back into booleans. Only the exact string "1" counts as true,
            // so "0", empty and null all give false for checkbox, hidden, sortable and editable.
            List<GridColumnDTO> dtos = new List<GridColumnDTO>();

            foreach (var r in cols)
            {
                var dto = new GridColumnDTO
                {
                    align = r.align,
                    checkbox = r.checkbox == "1",
                    editor = r.editor,
                    field = r.field,
                    flag = r.flag,
                    formatter = r.formatter,
                    halign = r.halign,
                    hidden = r.hidden == "1",
                    orderIndex = r.orderIndex,
                    sortable = r.sortable == "1",
                    editable = r.editable == "1",
                    styler = r.styler,
                    isPrint=r.isPrint,
                    title = r.title,
                    width = r.width
                };

                dtos.Add(dto);
            }
            return dtos;
        }

        /// <summary>
        /// 设置表列的特殊属性
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <param name="cols"></param>
        private void DealGridColumnSpec(string gridFlag, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            // A null spec leaves the default columns unchanged.
            var spec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            if (spec == null) return;
            spec.Spec(cols);
        }
        #endregion
    }

}
