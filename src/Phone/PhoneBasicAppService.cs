/*
 * Backs the phone screens for new-goods applications, customers, suppliers and the personal menu.
 * A goods application goes through settings-driven number, name and mnemonic generation
 * (AutoCreateNo, GetPLU, getZJMCode), then field and duplicate checks, and becomes a
 * t_bd_appitem_info row with approve_flag "0". Approval copies that row into t_bd_item_info with
 * INSERT…SELECT and sets the flag inside a serializable transaction. Customers and suppliers
 * follow one pattern: defaults, optional auto-numbering against t_bd_supcust_info, format and
 * uniqueness checks, then an insert. Settings come from t_sys_system or SysSettingSrv, operator
 * and branch from GlobalContext.Gvar, and failures surface as false plus the ref err text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Validation failures return false with a message in err. The approval methods roll back and
    /// rethrow database exceptions, while the delete and menu methods roll back and return false.
    /// </summary>
    public class PhoneBasicAppService : BaseAppService
    {
        #region gods
        /// <summary>
        /// Checks stop at the first failure, so err holds a single message. Every application gets
        /// status 1, package ratio 1, sale_flag 0, purchase_spec 1 and stock type B, and a blank
        /// short name is copied from the full name.
        /// </summary>
        public bool SaveGoodApplicate(GoodApplicateDTO entity, ref string err)
        {
            #region copy
            entity.status = "1";
            entity.package_ratio = 1;
            entity.sale_flag = "0";
            entity.purchase_spec = Convert.ToDecimal(1);   //箱数转换为1 
            entity.stock_type = "B";
            entity.item_subname = string.IsNullOrWhiteSpace(entity.item_subname) ? entity.item_name : entity.item_subname;
            // GetSystemValByVarId returns string.Empty for unset settings, so each auto feature
            // stays off unless its setting holds text.
            string autoItemNo = GetSystemValByVarId("bi_auto_itemno_set", "");//自动生成货号设置            
            string autoSubNo = GetSystemValByVarId("bi_auto_subno_set", ""); //自动生成自编码规则
            string autoName = GetSystemValByVarId("bi_auto_name_set", "");//商品名称按品牌类别规则自动生成
            string veryfyPLU = GetSystemValByVarId("verify_plu", ""); //输入货号时启用条形码校验规则
            string itemClsEnd = GetSystemValByVarId("item_cls_end", "0");//系统设置选择末级类别
            bool weightNo = GetSystemValByVarId("weightno_set", "0") == "1";
            // An item number is generated only when the caller left it empty and
            // bi_auto_itemno_set holds a rule. A supplied number is kept, but with verify_plu "1"
            // its last digit is replaced by the EAN check digit.
            if (string.IsNullOrEmpty(entity.item_no) && !string.IsNullOrWhiteSpace(autoItemNo))
            {
                // A class-based rule takes its prefix from the class code, so the class is
                // required before generation.
                if (string.IsNullOrEmpty(entity.item_clsno) && autoItemNo.StartsWith("cls/"))
                {
                    err = "设定了货号按类别为前缀自动生成，请先选择类别！";
                    return false;
                }
                // An empty string from a failed generation passes through ToUpper unchanged and is
                // caught by the blank check below.
                entity.item_no = AutoCreateNo(autoItemNo, entity.item_clsno, "itemno", entity.supplies_no, "").ToUpper();
                if (string.IsNullOrWhiteSpace(entity.item_no))
                {
                    err = "货号自动生成失败！";
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(entity.item_no))
            {
                if (veryfyPLU == "1")//需要进行条形码校验的销码位
                {
                    entity.item_no = GetPLU(entity.item_no);
                }
            }
            // With bi_auto_name_set "1", a missing name becomes the brand name plus the item
            // number. This runs after number generation, so the generated number is already
            // available.
            if (string.IsNullOrEmpty(entity.item_name) && autoName == "1")
            {
                if (string.IsNullOrEmpty(entity.item_brand))
                {
                    err = "设定了品名按品牌+货号自动生成,请先选择品牌！";
                    return false;
                }
                // The name is passed through SIConverter.GetString with 80 and the short name with
                // 20, so both keep within those limits.
                entity.item_name = entity.item_brandname + entity.item_no;
                entity.item_name = SIConverter.GetString(entity.item_name, 80);
                entity.item_subname = SIConverter.GetString(entity.item_name, 20);
                if (string.IsNullOrEmpty(entity.item_name))
                {
                    err = "品名自动生成失败！";
                    return false;
                }
            }
            // A sub number is generated only when it is empty and bi_auto_subno_set holds a rule.
            // Its counter row uses auto_num 2, which keeps it apart from the item-number sequence.
            if (string.IsNullOrEmpty(entity.sub_no) && !string.IsNullOrWhiteSpace(autoSubNo))
            {
                if (autoName.Contains("equalno/"))
                {
                    entity.sub_no = entity.item_no;
                }
                else
                {
                    if (string.IsNullOrEmpty(entity.item_clsno) && autoSubNo.StartsWith("cls/"))
                    {
                        err = "设定了货号按类别为前缀自动生成，请先选择类别！";
                        return false;
                    }
                    entity.sub_no = AutoCreateNo(autoSubNo, entity.item_clsno, "subno", entity.supplies_no, "").ToUpper();
                    if (string.IsNullOrEmpty(entity.sub_no))
                    {
                        err = "自动生成自编码失败！";
                        return false;
                    }
                }
            }
            // Leaf-class rule, active when item_cls_end is "1". A chosen class is rejected if it
            // is at least two characters shorter than the longest class code containing it.
            if (itemClsEnd == "1")//选择类别是否要求选择末级类别
            {
                // Contains matches any class code in which the chosen code appears, so all of its
                // sub-classes are included.
                var clsList = this.Repository.t_bd_item_cls.Where(cls => cls.item_clsno.Contains(entity.item_clsno)).ToList();
                var maxLength = clsList.Select(p => p.item_clsno.Length).Max();
                int len = 0;
                int.TryParse(maxLength.ToString(), out len);
                // Example: choosing "01" while "0101" exists gives 2 ≤ 4−2, which is rejected.
                // Choosing "0101" with nothing longer gives 4 ≤ 2, which is false, so it passes.
                if (entity.item_clsno.Trim().Length <= len - 2)
                {
                    err = "系统设置了只能选择末级类别编码！";
                    return false;
                }
            }

            // item_rem is always recomputed from the name and cut to ten characters, so a mnemonic
            // sent by the caller is replaced.
            string strItemName = getZJMCode(entity.item_name);//名称自动生成助记码
            if (strItemName.Length > 10) strItemName = strItemName.Substring(0, 10);
            entity.item_rem = strItemName;

            // Required-field checks run after generation, so they test the final values rather
            // than what the caller sent.
            if (string.IsNullOrWhiteSpace(entity.item_no))
            {
                err = "货号必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_name))
            {
                err = "品名必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sub_no))
            {
                err = "自编码必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_clsno))
            {
                err = "类别必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_brand))
            {
                err = "品牌必填！";
                return false;
            }
            if (!entity.price.HasValue)
            {
                err = "进价必填！";
                return false;
            }
            // Equal retail and purchase prices pass; only a retail price below the purchase price
            // is rejected.
            if (entity.sale_price.Value < entity.price.Value)
            {
                err = "零售价必须大于进价！";
                return false;
            }
            if (!entity.base_price.HasValue)
            {
                err = "批发价必填！";
                return false;
            }
            // Both tax rates are accepted anywhere from 0 to 1 inclusive.
            if (entity.purchase_tax < 0 || entity.purchase_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (entity.sale_tax < 0 || entity.sale_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.supplies_no))
            {
                err = "供应商不能为空！";
                return false;
            }
            //加入重名校验
            string shItemname = GetSystemValByVarId("bd_repeat_itemname", "");
            // Name uniqueness against live goods is enforced unless bd_repeat_itemname is "1".
            if (shItemname != "1" && Repository.t_bd_item_info.Any(p => p.item_name == entity.item_name))
            {
                err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                return false;
            }
            // 加入货号校验
            if (Repository.t_bd_item_info.Any(p => p.item_no == entity.item_no))
            {
                err = "已存在相同货号的商品";
                return false;
            }

            // With bi_code_repeatabili unset, the lookup returns string.Empty, which is not "1",
            // so sub-number uniqueness is enforced unless the setting is exactly "1".
            if (GetSystemValByVarId("bi_code_repeatabili") != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == entity.sub_no))
            {
                err = "已存在相同自编码的商品";
                return false;
            }

            // Supplier, class and brand must each exist under the exact code given.
            if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supplies_no))
            {
                err = "供应商不存在";
                return false;
            }
            if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == entity.item_clsno))
            {
                err = "类别不存在";
                return false;
            }
            if (!Repository.t_bd_item_brand.Any(p => p.item_brand == entity.item_brand))
            {
                err = "品牌不存在";
                return false;
            }
            // Pending applications (approve_flag "0") also block a repeated item or sub number, so
            // two unapproved requests cannot share one.
            if (Repository.t_bd_appitem_info.Any(p => p.item_no == entity.item_no && p.approve_flag == "0"))
            {
                err = "商品货号" + entity.item_no + "已存在商品申请记录表";
                return false;
            }
            if (Repository.t_bd_appitem_info.Any(p => p.item_subno == entity.sub_no && p.approve_flag == "0"))
            {
                err = "商品自编码" + entity.sub_no + "已存在商品申请记录表";
                return false;
            }
            #region 助记码
            // This block runs only when getZJMCode returned an empty mnemonic. It fills a blank
            // short name and asks dbo.f_get_zjm again, keeping at most ten characters.
            if (string.IsNullOrEmpty(entity.item_rem))
            {
                if (string.IsNullOrWhiteSpace(entity.item_subname))
                {
                    entity.item_subname = SIConverter.GetString(entity.item_name, 20);
                }
                SqlParameter param = new SqlParameter("@item_name", entity.item_name);
                entity.item_rem = Repository.Database.SqlQuery<string>("select top 1 dbo.f_get_zjm(@item_name)sysobjects", param).FirstOrDefault();
                if (entity.item_rem.Length > 10)
                {
                    entity.item_rem = entity.item_rem.Substring(0, 10);
                }
            }
            // 供应商
            entity.item_sup_flag = Repository.Database.SqlQuery<string>("select top 1 sale_way from t_bd_supcust_info where supcust_no = @supcust_no", new SqlParameter("@supcust_no", entity.supplies_no)).FirstOrDefault();

            // The supplier's sale_way and discount are copied onto the application as
            // item_sup_flag and sup_ly_rate. Approval later moves sup_ly_rate into
            // t_bd_item_info.sup_rate.
            entity.sup_ly_rate = Repository.Database.SqlQuery<decimal>("select top 1 discount from t_bd_supcust_info where supcust_no = @supcust_no", new SqlParameter("@supcust_no", entity.supplies_no)).FirstOrDefault();

            //保存商品申请
            var entity1 = new t_bd_appitem_info
            {
                item_no = entity.item_no,
                item_name = entity.item_name,
                item_subno = entity.sub_no,
                item_subname = entity.item_subname,
                item_rem = entity.item_rem,
                item_clsno = entity.item_clsno,
                item_brand = entity.item_brand,
                item_brandname = entity.item_brandname,
                price = entity.price.Value,
                sale_price = entity.sale_price,
                base_price = entity.base_price.Value,
                vip_price = entity.vip_price,//VIP售价
                unit_no = entity.unit_no,
                main_supcust = entity.supplies_no,
                combine_sta = entity.combine_sta,
                status = entity.status,
                purchase_spec = entity.purchase_spec,
                purchase_tax = entity.purchase_tax,
                sale_tax = entity.sale_tax,
                item_picture = entity.pictures,
                sale_flag = entity.sale_flag,
                build_date = DateTime.Now,//创建日
                oper_id = GlobalContext.Gvar.OperId,//操作员
                item_size = entity.item_size,//规格型号
                po_cycle = entity.po_cycle == null ? (int?)null : Convert.ToInt32(entity.po_cycle),//订货周期
                display_flag = "1",//是否显示,1：显示
                approve_flag = "0",//1：已审核
                app_branch_no = GlobalContext.Gvar.LoginBranchNo,//申请店号               
                measure_flag = entity.measure_flag,
                product_area = entity.product_area,
                item_sup_flag = entity.item_sup_flag,//经营方式
                sup_ly_rate = entity.sup_ly_rate,//供应商扣率
                vip_price2 = entity.vip_price2,//VIP2售价
                vip_price3 = entity.vip_price3,
                vip_price4 = entity.vip_price4,
                vip_price5 = entity.vip_price5,
                vip_acc_flag = "1",//计算VIP积分
                scheme_price = 0,//无方案价
                en_gift = "1",//赠送积分
                en_dis = "1",//参与折扣
                change_price = "1",
                item_stock = "1",
            };
            // The new row is pending (approve_flag "0") and belongs to the login branch and
            // current operator. VIP points, gift points, discount participation, price change and
            // stock tracking are switched on, and scheme_price is 0.
            Repository.t_bd_appitem_info.Add(entity1);
            // Save reporting fewer than one written row is treated as a failed save.
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
            #endregion
            #endregion
        }


        /// <summary>
        /// Runs the same defaults, generation and field checks as SaveGoodApplicate but skips the
        /// leaf-class check, the pending-duplicate checks and the supplier lookups. It then
        /// overwrites selected columns of the existing pending row with the same item number.
        /// </summary>
        public bool ModifyGoodApplicate(GoodApplicateDTO entity, ref string err)
        {
            #region copy
            entity.status = "1";
            entity.package_ratio = 1;
            entity.sale_flag = "0";
            entity.purchase_spec = Convert.ToDecimal(1);   //箱数转换为1 
            entity.stock_type = "B";
            entity.item_subname = string.IsNullOrWhiteSpace(entity.item_subname) ? entity.item_name : entity.item_subname;
            string autoItemNo = GetSystemValByVarId("bi_auto_itemno_set", "");//自动生成货号设置            
            string autoSubNo = GetSystemValByVarId("bi_auto_subno_set", ""); //自动生成自编码规则
            string autoName = GetSystemValByVarId("bi_auto_name_set", "");//商品名称按品牌类别规则自动生成
            string veryfyPLU = GetSystemValByVarId("verify_plu", ""); //输入货号时启用条形码校验规则
            bool weightNo = GetSystemValByVarId("weightno_set", "0") == "1";
            // If item_no is empty it is generated afresh, and that new number is the one used to
            // find the pending row below.
            if (string.IsNullOrEmpty(entity.item_no) && !string.IsNullOrWhiteSpace(autoItemNo))
            {
                if (string.IsNullOrEmpty(entity.item_clsno) && autoItemNo.StartsWith("cls/"))
                {
                    err = "设定了货号按类别为前缀自动生成，请先选择类别！";
                    return false;
                }
                entity.item_no = AutoCreateNo(autoItemNo, entity.item_clsno, "itemno", entity.supplies_no, "").ToUpper();
                if (string.IsNullOrWhiteSpace(entity.item_no))
                {
                    err = "货号自动生成失败！";
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(entity.item_no))
            {
                if (veryfyPLU == "1")//需要进行条形码校验的销码位
                {
                    entity.item_no = GetPLU(entity.item_no);
                }
            }
            if (string.IsNullOrEmpty(entity.item_name) && autoName == "1")
            {
                if (string.IsNullOrEmpty(entity.item_brand))
                {
                    err = "设定了品名按品牌+货号自动生成,请先选择品牌！";
                    return false;
                }
                entity.item_name = entity.item_brandname + entity.item_no;
                entity.item_name = SIConverter.GetString(entity.item_name, 80);
                entity.item_subname = SIConverter.GetString(entity.item_name, 20);
                if (string.IsNullOrEmpty(entity.item_name))
                {
                    err = "品名自动生成失败！";
                    return false;
                }
            }
            if (string.IsNullOrEmpty(entity.sub_no) && !string.IsNullOrWhiteSpace(autoSubNo))
            {
                if (autoName.Contains("equalno/"))
                {
                    entity.sub_no = entity.item_no;
                }
                else
                {
                    if (string.IsNullOrEmpty(entity.item_clsno) && autoSubNo.StartsWith("cls/"))
                    {
                        err = "设定了货号按类别为前缀自动生成，请先选择类别！";
                        return false;
                    }
                    entity.sub_no = AutoCreateNo(autoSubNo, entity.item_clsno, "subno", entity.supplies_no, "").ToUpper();
                    if (string.IsNullOrEmpty(entity.sub_no))
                    {
                        err = "自动生成自编码失败！";
                        return false;
                    }
                }
            }
            // The mnemonic is recomputed from the possibly generated name and limited to ten
            // characters, as on save.
            string strItemName = getZJMCode(entity.item_name);//名称自动生成助记码
            if (strItemName.Length > 10) strItemName = strItemName.Substring(0, 10);
            entity.item_rem = strItemName;

            if (string.IsNullOrWhiteSpace(entity.item_no))
            {
                err = "货号必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_name))
            {
                err = "品名必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sub_no))
            {
                err = "自编码必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_clsno))
            {
                err = "类别必填！";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.item_brand))
            {
                err = "品牌必填！";
                return false;
            }
            if (!entity.price.HasValue)
            {
                err = "进价必填！";
                return false;
            }
            if (entity.sale_price.Value < entity.price.Value)
            {
                err = "零售价必须大于进价！";
                return false;
            }
            if (!entity.base_price.HasValue)
            {
                err = "批发价必填！";
                return false;
            }
            if (entity.purchase_tax < 0 || entity.purchase_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (entity.sale_tax < 0 || entity.sale_tax > 1)
            {
                err = "进项税须大于0且小于1！";
                return false;
            }
            if (string.IsNullOrEmpty(entity.supplies_no))
            {
                err = "供应商不能为空！";
                return false;
            }
            //加入重名校验
            string shItemname = GetSystemValByVarId("bd_repeat_itemname", "");
            if (shItemname != "1" && Repository.t_bd_item_info.Any(p => p.item_name == entity.item_name))
            {
                err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                return false;
            }
            // 加入货号校验
            if (Repository.t_bd_item_info.Any(p => p.item_no == entity.item_no))
            {
                // The item number must still be absent from live goods, so an application whose
                // number has since appeared in t_bd_item_info cannot be changed.
                err = "已存在相同货号的商品";
                return false;
            }
            if (GetSystemValByVarId("bi_code_repeatabili") != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == entity.sub_no))
            {
                err = "已存在相同自编码的商品";
                return false;
            }
            if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supplies_no))
            {
                err = "供应商不存在";
                return false;
            }

            if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == entity.item_clsno))
            {
                err = "类别不存在";
                return false;
            }
            if (!Repository.t_bd_item_brand.Any(p => p.item_brand == entity.item_brand))
            {
                err = "品牌不存在";
                return false;
            }
            //保存商品申请
            var entity1 = new t_bd_appitem_info
            {
                item_no = entity.item_no,
                item_name = entity.item_name,
                item_subno = entity.sub_no,
                item_subname = entity.item_subname,
                item_rem = entity.item_rem,
                item_clsno = entity.item_clsno,
                item_brand = entity.item_brand,
                item_brandname = entity.item_brandname,
                price = entity.price.Value,
                sale_price = entity.sale_price,
                base_price = entity.base_price.Value,
                vip_price = entity.vip_price,//VIP售价
                unit_no = entity.unit_no,
                main_supcust = entity.supplies_no,
                item_supcust = entity.supplies_name,
                combine_sta = entity.combine_sta,
                status = entity.status,
                purchase_spec = entity.purchase_spec,
                purchase_tax = entity.purchase_tax,
                sale_tax = entity.sale_tax,
                item_picture = entity.pictures,
                sale_flag = entity.sale_flag,
                build_date = DateTime.Now,//创建日
                oper_id = GlobalContext.Gvar.OperId,//操作员
                item_size = entity.item_size,//规格型号
                po_cycle = entity.po_cycle == null ? (int?)null : Convert.ToInt32(entity.po_cycle),//订货周期
                display_flag = "1",//是否显示,1：显示
                approve_flag = "0",//1：已审核
                app_branch_no = GlobalContext.Gvar.LoginBranchNo,//申请店号               
                measure_flag = entity.measure_flag,
                product_area = entity.product_area,

            };
            // Only the properties in this list are handed to UpdateProperties. build_date,
            // oper_id, approve_flag, app_branch_no and status are set on entity1 but are not
            // listed.
            var list = new List<System.Linq.Expressions.Expression<Func<t_bd_appitem_info, object>>>();
            list.Add(e => e.item_picture);
            list.Add(e => e.item_name);
            list.Add(e => e.item_subno);
            list.Add(e => e.item_subname);
            list.Add(e => e.item_rem);
            list.Add(e => e.item_clsno);
            list.Add(e => e.item_brand);
            list.Add(e => e.item_brandname);
            list.Add(e => e.price);
            list.Add(e => e.sale_price);
            list.Add(e => e.base_price);
            list.Add(e => e.vip_price);
            list.Add(e => e.unit_no);
            list.Add(e => e.main_supcust);
            list.Add(e => e.item_supcust);
            list.Add(e => e.combine_sta);
            list.Add(e => e.purchase_tax);
            list.Add(e => e.sale_tax);
            list.Add(e => e.product_area);
            list.Add(e => e.po_cycle);
            list.Add(e => e.measure_flag);
            list.Add(e => e.item_size);
            // The change needs a pending row with this item number, so an application that is
            // already approved cannot be modified.
            if (!Repository.t_bd_appitem_info.Any(p => p.item_no == entity.item_no && p.approve_flag == "0"))
            {
                err = "原始数据不存在";
                return false;
            }
            // entity1 is a newly built object, not one loaded from the context; UpdateProperties
            // receives it together with the property list.
            Repository.UpdateProperties(entity1, list);
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
            #endregion
        }

        /// <summary>
        /// 删除商品申请
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool DelGoodApplicate(string[] item_no, ref string err)
        {
            // Null or empty input fails at once, so every later use of item_no sees at least one
            // entry.
            if (item_no == null || item_no.Count() <= 0)
            {
                err = string.Format("请选择删除项");
                return false;
            }

            // whereBuilder gathers the conditions that replace {0}; paras holds the parameters
            // those conditions reference.
            StringBuilder whereBuilder = new StringBuilder();
            var paras = new List<SqlParameter>();
            string strSQL = @"SELECT rtrim(item_no)as item_no
                                FROM t_bd_appitem_info 
                                WHERE 'a'='a' and approve_flag = '0' {0}";
            // One parameter per requested number: {"A1","B2"} yields AND item_no in
            // (@item_no0,@item_no1), each a VarChar(40).
            if (item_no != null && item_no.Count() > 0)
            {
                whereBuilder.Append(" AND item_no in (");
                int i = 0;
                foreach (string no in item_no)
                {
                    if (i > 0) whereBuilder.Append(",");
                    whereBuilder.Append("@item_no" + i);
                    paras.Add(new SqlParameter("@item_no" + i, no) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                    i++;
                }
                whereBuilder.Append(")");
            }
            // Grant type "0" keeps applications whose class code starts with a granted
            // two-character code; type "1" filters on brand instead. The grant text goes into the
            // SQL as written, so it must be a valid comma-separated list of literals.
            if (GlobalContext.Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemClsDataGrant))
            {
                whereBuilder.Append(" AND left(item_clsno,2) in (" + GlobalContext.Gvar.ItemClsDataGrant + ") ");
            }
            else if (GlobalContext.Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemBrandDataGrant))
            {
                // brand_one_level_6bit "1" compares the whole brand code; any other value compares
                // only its first two characters.
                string one_level_set = base.SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(one_level_set))
                {
                    whereBuilder.Append("AND item_brand in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
                else
                {
                    whereBuilder.Append("AND left(item_brand,2) in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
            }
            // Branch "0000" may delete any branch's pending applications. Other branches may
            // delete only their own, and a null branch number is sent as an empty string.
            if (GlobalContext.Gvar.LoginBranchNo != "0000")
            {
                whereBuilder.Append("AND app_branch_no = @app_branch_no ");
                paras.Add(new SqlParameter("@app_branch_no", GlobalContext.Gvar.LoginBranchNo ?? string.Empty));
            }
            string sql = string.Format(strSQL, whereBuilder);
            // rtrim lets stored numbers padded with trailing blanks match the requested strings
            // exactly.
            var result = Repository.Database.SqlQuery<string>(sql.ToString(), paras.ToArray()).ToList();
            // All requested numbers must come back. A number listed twice also fails, because SQL
            // returns its row once; nothing is bracketed then, and only the closing message is
            // added. Example: for {A1,B2,C3} where C3 is approved or belongs to another branch,
            // err gets 【C3】 plus the message, after any text it already held.
            if (result == null || result.Count != item_no.Count())
            {
                foreach (string no in item_no)
                {
                    if (result == null)
                    {
                        err += string.Format("【{0}】", no);
                    }
                    else if (!result.Any(x => x.ToString() == no))
                    {
                        err += string.Format("【{0}】", no);
                    }
                }
                err += "货号无权限删除或者已被审核";
                return false;
            }
            // The delete's WHERE carries the same pending-only, item, grant and branch conditions
            // as the check, so it can remove only rows the check counted.
            strSQL = @"delete from t_bd_appitem_info WHERE 'a'='a' and approve_flag = '0' {0} ";
            // paras is rebuilt under the same names to match the parameter references in the
            // delete text.
            paras = new List<SqlParameter>();
            if (item_no != null && item_no.Count() > 0)
            {
                whereBuilder.Append(" AND item_no in (");
                int i = 0;
                foreach (string no in item_no)
                {
                    if (i > 0) whereBuilder.Append(",");
                    whereBuilder.Append("@item_no" + i);
                    paras.Add(new SqlParameter("@item_no" + i, no) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                    i++;
                }
                whereBuilder.Append(")");
            }
            if (GlobalContext.Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemClsDataGrant))
            {
                whereBuilder.Append(" AND left(item_clsno,2) in (" + GlobalContext.Gvar.ItemClsDataGrant + ") ");
            }
            else if (GlobalContext.Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemBrandDataGrant))
            {
                string one_level_set = base.SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(one_level_set))
                {
                    whereBuilder.Append("AND item_brand in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
                else
                {
                    whereBuilder.Append("AND left(item_brand,2) in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
            }
            if (GlobalContext.Gvar.LoginBranchNo != "0000")
            {
                whereBuilder.Append("AND app_branch_no = @app_branch_no ");
                paras.Add(new SqlParameter("@app_branch_no", GlobalContext.Gvar.LoginBranchNo ?? string.Empty));
            }
            sql = string.Format(strSQL, whereBuilder);
            // Serializable transaction; the delete is committed only when the affected-row count
            // equals the number of requested items.
            using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    var dcount = Repository.Database.ExecuteSqlCommand(sql.ToString(), paras.ToArray());
                    if (dcount == item_no.Count())
                    {
                        transaction.Commit();
                        return true;
                    }
                    else
                    {
                        // Returning here skips Commit, and leaving the using block disposes the
                        // uncommitted transaction.
                        err = "删除失败,请刷新页面后重试！";
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Any database error rolls back and returns the same message without
                    // rethrowing.
                    transaction.Rollback();
                    err = "删除失败,请刷新页面后重试！";
                    return false;
                }
            }
        }

        /// <summary>
        /// 商品申请审核
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ApproveGoodApplicate(string item_no, ref string err)
        {
            #region copy
            // The application is looked up by item number whatever its approval flag, so an
            // approved one is reported as approved rather than as missing.
            var query2 = Repository.t_bd_appitem_info.FirstOrDefault(p => p.item_no == item_no);
            if (null == query2)
            {
                err = string.Format("信息不存在");
                return false;
            }
            if (query2.approve_flag == "1")
            {
                err = string.Format("已被审核,无法重复操作");
                return false;
            }
            if (string.IsNullOrEmpty(query2.item_subno))
            {
                err = string.Format("自编码不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(query2.item_clsno))
            {
                err = string.Format("类别不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(query2.item_brand))
            {
                err = string.Format("品牌不能为空");
                return false;
            }
            if (string.IsNullOrEmpty(query2.item_clsno))
            {
                err = string.Format("类别不能为空");
                return false;
            }
            // purchase_spec must be present and greater than zero; both failures share one
            // message.
            if (!query2.purchase_spec.HasValue)
            {
                err = string.Format("箱数转换不能为空");
                return false;
            }
            if (query2.purchase_spec.Value <= 0)
            {
                err = string.Format("箱数转换不能为空");
                return false;
            }
            // Settings here are read through SysSettingSrv with a "0" default. Name uniqueness
            // against live goods applies unless bd_repeat_itemname is "1".
            if (base.SysSettingSrv.GetSystemValByVarId("bd_repeat_itemname", "0", true) != "1" && Repository.t_bd_item_info.Any(p => p.item_name == query2.item_name))
            {
                err = string.Format("新增商品，名称已经存在");
                return false;
            }
            // Leaf-class rule, as on save: a code two or more characters shorter than the longest
            // code containing it is rejected, e.g. "01" when "0101" exists.
            if (base.SysSettingSrv.GetSystemValByVarId("item_cls_end", "0", true) == "1")
            {
                string strItemClsLevel = base.SysSettingSrv.GetSystemValByVarId("item_cls_level", null, true);
                var maxLength = Repository.t_bd_item_cls.Where(p => p.item_clsno.Contains(query2.item_clsno)).Max(p => p.item_clsno.Length);
                if (query2.item_clsno.Length <= maxLength - 2)
                {
                    err = string.Format("系统设置了只能选择末级类别编码");
                    return false;
                }
            }
            // Sub-number uniqueness against live goods applies unless bi_code_repeatabili is "1".
            if (base.SysSettingSrv.GetSystemValByVarId("bi_code_repeatabili", "0", true) != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == query2.item_subno))
            {
                err = string.Format("商品自编码已经存在");
                return false;
            }
            // When bd_need_supplier is anything but "0", a supplier is required and must be a
            // supplier record (supcust_flag "S").
            if (base.SysSettingSrv.GetSystemValByVarId("bd_need_supplier", "0", true) != "0")
            {
                if (string.IsNullOrEmpty(query2.main_supcust))
                {
                    err = string.Format("供应商不能为空");
                    return false;
                }
                if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == query2.main_supcust && p.supcust_flag == "S"))
                {
                    err = string.Format("供应商不存在");
                    return false;
                }
            }
            if (!Repository.t_bd_item_brand.Any(p => p.item_brand == query2.item_brand))
            {
                err = string.Format("品牌不存在");
                return false;
            }
            // The class must exist with item_flag "0", while the brand check above only needs the
            // code to exist.
            if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == query2.item_clsno && p.item_flag == "0"))
            {
                err = string.Format("类别不存在");
                return false;
            }
            // The retail-versus-purchase rule applies only when bi_inprc_saleprc is not "0". Both
            // prices go through SIConverter.TryDec with 0 before comparing, and equal prices pass.
            if (base.SysSettingSrv.GetSystemValByVarId("bi_inprc_saleprc", "0", true) != "0")
            {
                if (SIConverter.TryDec(query2.sale_price, 0) < SIConverter.TryDec(query2.price, 0))
                {
                    err = string.Format("零售价必须大于或等于进价");
                    return false;
                }
            }
            // INSERT…SELECT copies the pending row into t_bd_item_info column by column, with
            // these changes: item_no is right-trimmed, sup_ly_rate fills sup_rate, the applicant's
            // oper_id fills new_oper_id, not_sale_days is '0', and null pro_code1–6 become empty
            // strings. The two column lists must stay in the same order.
            var strSql = new StringBuilder();
            strSql.Append(" insert into t_bd_item_info  ");
            strSql.Append(" (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
            strSql.Append(" item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
            strSql.Append(" po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
            strSql.Append(" purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,  ");
            strSql.Append(" build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
            strSql.Append(" sale_min_price,com_flag,  ");
            strSql.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,  ");
            strSql.Append(" sale_flag,en_gift,valid_days,new_oper_id,modify_oper_id,memo,not_sale_days,vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture) ");
            strSql.Append("  select rtrim(item_no)as item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
            strSql.Append("   item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
            strSql.Append("   po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
            strSql.Append("  purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_ly_rate,item_stock,  ");
            strSql.Append("  build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
            strSql.Append(" sale_min_price,com_flag,  ");
            strSql.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,isnull(pro_code1,''),isnull(pro_code2,''),isnull(pro_code3,''),isnull(pro_code4,''),isnull(pro_code5,''),isnull(pro_code6,''),  ");
            strSql.Append(" sale_flag,en_gift,valid_days,oper_id,modify_oper_id,memo,'0',vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture");
            strSql.Append(" from t_bd_appitem_info");
            // The approve_flag = '0' filter means an application approved in the meantime inserts
            // nothing, and the approval then fails.
            strSql.Append(" where item_no =@item_no and approve_flag = '0' ");
            SqlParameter[] parameters = { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 42) };
            parameters[0].Value = query2.item_no;
            // The insert and the flag change share one serializable transaction and are committed
            // together.
            using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    // Zero rows inserted returns before Commit, so the using block disposes the
                    // transaction uncommitted.
                    if (Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters) <= 0)
                    {
                        err = string.Format("审核失败");
                        return false;
                    }
                    // The flag is set only after the insert, because the INSERT…SELECT picks rows
                    // whose approve_flag is still '0'. Save then persists the change made to
                    // query2.
                    query2.approve_flag = "1";
                    Repository.Save();
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // An error rolls back both writes and is rethrown to the caller.
                    transaction.Rollback();
                    throw ex;
                }
            }
            #endregion
        }

        /// <summary>
        /// 批量审核商品
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ApproveGoodApplicates(string[] item_no, ref string err)
        {
            // Loads every application whose item number is in the array. Numbers that match no row
            // are simply missing from the list and raise no error.
            IList<t_bd_appitem_info> item_info_list;
            IEnumerable<t_bd_appitem_info> itemInfoList = Repository.t_bd_appitem_info.Where(p => item_no.Contains(p.item_no));
            item_info_list = itemInfoList.ToList();
            // All items are validated before anything is written. Already approved, missing sub
            // number and missing class only append to err and go on; from the brand check onward,
            // a failure appends and returns false at once.
            foreach (var item in item_info_list)
            {
                if (null == item)
                {
                    err += string.Format("【{0}】" + "信息不存在", item.item_no);
                }
                else if (item.approve_flag == "1")
                {
                    err += string.Format("【{0}】已被审核,无法重复操作", item.item_no);
                }
                if (string.IsNullOrEmpty(item.item_subno))
                {
                    err += string.Format("【{0}】自编码不能为空", item.item_no);
                }
                if (string.IsNullOrEmpty(item.item_clsno))
                {
                    err += string.Format("【{0}】类别不能为空", item.item_no);
                }
                if (string.IsNullOrEmpty(item.item_brand))
                {
                    err += string.Format("【{0}】品牌不能为空", item.item_no);
                    return false;
                }
                if (string.IsNullOrEmpty(item.item_clsno))
                {
                    err += string.Format("【{0}】类别不能为空", item.item_no);
                    return false;
                }
                if (!item.purchase_spec.HasValue)
                {
                    err += string.Format("【{0}】箱数转换不能为空", item.item_no);
                    return false;
                }
                if (item.purchase_spec.Value <= 0)
                {
                    err += string.Format("【{0}】箱数转换不能为空", item.item_no);
                    return false;
                }
                // Settings are read again for each item in the loop.
                if (base.SysSettingSrv.GetSystemValByVarId("bd_repeat_itemname", "0", true) != "1" && Repository.t_bd_item_info.Any(p => p.item_name == item.item_name))
                {
                    err += string.Format("【{0}】新增商品，名称已经存在", item.item_name);
                    return false;
                }
                if (base.SysSettingSrv.GetSystemValByVarId("item_cls_end", "0", true) == "1")
                {
                    string strItemClsLevel = base.SysSettingSrv.GetSystemValByVarId("item_cls_level", null, true);
                    var maxLength = Repository.t_bd_item_cls.Where(p => p.item_clsno.Contains(item.item_clsno)).Max(p => p.item_clsno.Length);
                    if (item.item_clsno.Length <= maxLength - 2)
                    {
                        err += string.Format("系统设置了只能选择末级类别编码");
                        return false;
                    }
                }
                if (base.SysSettingSrv.GetSystemValByVarId("bi_code_repeatabili", "0", true) != "1" && Repository.t_bd_item_info.Any(p => p.item_subno == item.item_subno))
                {
                    err += string.Format("【{0}】商品自编码已经存在", item.item_subno);
                    return false;
                }
                if (base.SysSettingSrv.GetSystemValByVarId("bd_need_supplier", "0", true) != "0")
                {
                    if (string.IsNullOrEmpty(item.main_supcust))
                    {
                        err += string.Format("【{0}】供应商不能为空", item.item_no);
                        return false;
                    }
                    if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == item.main_supcust && p.supcust_flag == "S"))
                    {
                        err += string.Format("【{0}】供应商不存在", item.item_no);
                        return false;
                    }
                }
                if (!Repository.t_bd_item_brand.Any(p => p.item_brand == item.item_brand))
                {
                    err += string.Format("【{0}】品牌不存在", item.item_no);
                    return false;
                }
                if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == item.item_clsno && p.item_flag == "0"))
                {
                    err += string.Format("【{0}】类别不存在", item.item_no);
                    return false;
                }
                if (base.SysSettingSrv.GetSystemValByVarId("bi_inprc_saleprc", "0", true) != "0")
                {
                    if (SIConverter.TryDec(item.sale_price, 0) < SIConverter.TryDec(item.price, 0))
                    {
                        err += string.Format("【{0}】零售价必须大于或等于进价", item.item_no);
                        return false;
                    }
                }
            }
            // Any text in err ends the call before writing, including text the caller passed in,
            // since err is only appended to above.
            if (!string.IsNullOrWhiteSpace(err))
            {
                return false;
            }
            else
            {
                err = string.Empty;
            }

            // All inserts and flag changes for the batch run in one serializable transaction.
            using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    // Each item gets the same INSERT…SELECT as a single approval, and then its
                    // flag is set and saved.
                    foreach (var item in item_info_list)
                    {
                        var strSql = new StringBuilder();
                        strSql.Append(" insert into t_bd_item_info  ");
                        strSql.Append(" (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
                        strSql.Append(" item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
                        strSql.Append(" po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
                        strSql.Append(" purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,  ");
                        strSql.Append(" build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
                        strSql.Append(" sale_min_price,com_flag,  ");
                        strSql.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,  ");
                        strSql.Append(" sale_flag,en_gift,valid_days,new_oper_id,modify_oper_id,memo,not_sale_days,vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture) ");
                        strSql.Append("  select rtrim(item_no)as item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,  ");
                        strSql.Append("   item_size,product_area,price,base_price,sale_price,scheme_price, combine_sta  ,status,display_flag,  ");
                        strSql.Append("   po_cycle,so_cycle,automin_flag,en_dis,change_price,purchase_tax,sale_tax,  ");
                        strSql.Append("  purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_ly_rate,item_stock,  ");
                        strSql.Append("  build_date,modify_date,stop_date,return_rate,abc,branch_price,item_rem,vip_price,  ");
                        strSql.Append(" sale_min_price,com_flag,  ");
                        strSql.Append(" vip_acc_flag,vip_acc_num,dpfm_type,base_price1,base_price2,base_price3,base_sn_flag,measure_flag,isnull(pro_code1,''),isnull(pro_code2,''),isnull(pro_code3,''),isnull(pro_code4,''),isnull(pro_code5,''),isnull(pro_code6,''),  ");
                        strSql.Append(" sale_flag,en_gift,valid_days,oper_id,modify_oper_id,memo,'0',vip_price2,vip_price3,vip_price4,vip_price5,base_price4,base_price5,base_price6,base_price7,base_price8,item_picture");
                        strSql.Append(" from t_bd_appitem_info");
                        strSql.Append(" where item_no =@item_no and approve_flag = '0' ");
                        SqlParameter[] parameters = { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 42) };
                        parameters[0].Value = item.item_no;
                        // A row that inserts nothing returns before Commit, so items already
                        // handled in this call are not committed either.
                        if (Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters) <= 0)
                        {
                            err = string.Format("审核失败");
                            return false;
                        }
                        item.approve_flag = "1";
                        Repository.Save();
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 保存客户信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveCustomer(SupcustDTO entity, ref string err)
        {
            #region copy
            // check_out_date is kept only for check_out_flag "3" and check_out_day only for "2";
            // otherwise each becomes 30.
            entity.check_out_date = entity.check_out_flag == "3" ? entity.check_out_date : 30;
            entity.check_out_day = entity.check_out_flag == "2" ? entity.check_out_day : 30;
            // The record belongs to the login branch and is marked as a customer (supcust_flag
            // "C") with trans_flag 0.
            entity.branch_grant = GlobalContext.Gvar.LoginBranchNo;
            entity.supcust_flag = "C";
            entity.trans_flag = "0";
            // A blank mnemonic is filled from the name through dbo.f_get_zjm; one supplied by the
            // caller is kept.
            if (string.IsNullOrWhiteSpace(entity.sub_no))//助记符生成
            {
                SqlParameter param = new SqlParameter("@sup_name", entity.sup_name);
                entity.sub_no = Repository.Database.SqlQuery<string>("select top 1 dbo.f_get_zjm(@sup_name)sysobjects", param).FirstOrDefault();
            }
            //自动生成客户编号
            string autoSupSetStr = GetSystemValByVarId("bi_auto_cust_set", "");
            // Auto-numbering is on when bi_auto_cust_set is neither empty nor "0".
            if (autoSupSetStr != "" && autoSupSetStr != "0")
            {
                // An area (supcust_clsno) is required in either auto mode.
                if (string.IsNullOrWhiteSpace(entity.supcust_clsno))
                {
                    err = "自动生成编码模式下区域必填";
                    return false;
                }
                // The '/'-separated segments are mode, prefix text (gd) or class-digit count
                // (cls), step and total length; fewer than four segments throw.
                string[] setStr = autoSupSetStr.Split('/');
                string autoFlg = setStr[0];                 //按区域或类别自增
                string strTrim = setStr[1];                 //前缀补齐内容
                string numTiny = setStr[2];                 //自增步长
                string strMaxLen = setStr[3];               //自增最大长度
                StringBuilder strSql = new StringBuilder();
                // gd: the base is the highest customer code of the configured total length that
                // starts with the caller's supcust_no (an empty one matches all). The digits after
                // the prefix length are increased, and strTrim is put in front.
                if (autoFlg == "gd")   //按区域编码前缀自增
                {
                    strSql.Append("select Max (supcust_no) ");
                    strSql.Append(" FROM t_bd_supcust_info ");
                    strSql.Append("WHERE supcust_flag='C' and supcust_no Like @supcust_no + '%' AND Len ( supcust_no ) = @max_len");
                    var strSupcustNo = Repository.Database.SqlQuery<string>(strSql.ToString(), new SqlParameter("@supcust_no", entity.supcust_no ?? string.Empty), new SqlParameter("@max_len", SIConverter.TryInt(strMaxLen))).FirstOrDefault();
                    int inumTiny = SIConverter.TryInt(numTiny);
                    // Worked example with prefix "KH", step 1, length 6 and highest code "KH0041":
                    // the first try is 41+1 = 42, "KH0042". While the candidate already exists,
                    // the added amount grows by one per pass, trying 43, 44 and so on until a free
                    // code is found.
                    if (strSupcustNo != null)
                    {
                        do
                        {
                            int num = SIConverter.TryInt(strSupcustNo.ToString().Substring(strTrim.Length)) + inumTiny;
                            entity.supcust_no = strTrim + num.ToString().PadLeft(SIConverter.TryInt(strMaxLen) - strTrim.Length, '0');
                            inumTiny++;
                        }
                        while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"));
                    }
                    else
                    {
                        // With no existing code, the first code is the prefix plus 1 padded to the
                        // total length, e.g. "KH0001".
                        entity.supcust_no = strTrim + "1".PadLeft(SIConverter.TryInt(strMaxLen) - strTrim.Length, '0');
                    }
                }
                else if (autoFlg == "cls")   //按类别编码后缀自增
                {
                    // cls: the area code is left-padded with '0' to N characters and then cut to
                    // its first N. With N = 3, area "7" gives "007" and area "0102" gives "010".
                    string strClsNo = entity.supcust_clsno;
                    if (strClsNo.Length < SIConverter.TryInt(strTrim))
                    {
                        strClsNo = strClsNo.PadLeft(SIConverter.TryInt(strTrim), '0');
                    }
                    strClsNo = strClsNo.Substring(0, SIConverter.TryInt(strTrim));
                    strSql.Append("select Max (supcust_no) ");
                    strSql.Append(" FROM t_bd_supcust_info ");
                    strSql.Append("WHERE supcust_flag='C' and supcust_no Like @supcust_no + '%' AND Len ( supcust_no ) = @max_len");
                    var strSupcustNo = Repository.Database.SqlQuery<string>(strSql.ToString(), new SqlParameter("@supcust_no", strClsNo), new SqlParameter("@max_len", SIConverter.TryInt(strMaxLen))).FirstOrDefault();
                    int inumTiny = SIConverter.TryInt(numTiny);
                    if (strSupcustNo != null)
                    {
                        do
                        {
                            // Same search as gd: the number after the first N characters is
                            // increased, and the area digits are put back in front.
                            int num = SIConverter.TryInt(strSupcustNo.ToString().Substring(SIConverter.TryInt(strTrim))) + inumTiny;
                            entity.supcust_no = strClsNo + num.ToString().PadLeft(SIConverter.TryInt(strMaxLen) - SIConverter.TryInt(strTrim), '0');
                            inumTiny++;
                        }
                        while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"));
                    }
                    else
                    {
                        entity.supcust_no = strClsNo + "1".PadLeft(SIConverter.TryInt(strMaxLen) - SIConverter.TryInt(strTrim), '0');
                    }
                }
            }
            // Manual and generated codes alike must be non-blank.
            if (string.IsNullOrWhiteSpace(entity.supcust_no))
            {
                err = "编码必填";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }
            // Mobile numbers are anchored only at the start, so any value beginning with 1 and ten
            // more digits passes, e.g. 13800000000.
            if (!string.IsNullOrWhiteSpace(entity.mobile) && !System.Text.RegularExpressions.Regex.IsMatch(entity.mobile, @"^[1]\d{10}"))
            {
                err = "手机号格式不正确";
                return false;
            }
            // Landline: the first alternative (\d{11}) is not anchored, so any value containing
            // eleven digits in a row passes. Otherwise the whole value must be 7–8 digits,
            // optionally preceded by a 3–4 digit area code and a dash, and optionally followed by
            // a dash and a 1–4 digit extension, e.g. 0571-8888888-12.
            if (!string.IsNullOrWhiteSpace(entity.sup_tel) && !System.Text.RegularExpressions.Regex.IsMatch(entity.sup_tel, @"((\d{11})|^((\d{7,8})|(\d{4}|\d{3})-(\d{7,8})|(\d{4}|\d{3})-(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1})|(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1}))$)"))
            {
                err = "电话号码格式不正确";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }
            //客户扣率不能大于1
            if (entity.discount > 1 || entity.discount <= 0)
            {
                err = "扣率必须大于0且小于等于1";
                return false;
            }
            // Code uniqueness is checked only among customers, so a supplier may hold the same
            // code.
            if (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"))
            {
                err = "已存在相同编码的客户";
                return false;
            }
            // With wm_shop_card "1", a non-blank business licence number must be unique among
            // customers. With bi_cust_repeat_set "1", the name must be unique too.
            if (GetSystemValByVarId("wm_shop_card", "0") == "1" && !string.IsNullOrWhiteSpace(entity.shopcard))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.shopcard == entity.shopcard && p.supcust_flag == "C"))
                {
                    err = "已存在相同的营业执照号";
                    return false;
                }
            }
            if (GetSystemValByVarId("bi_cust_repeat_set", "0") == "1" && !string.IsNullOrWhiteSpace(entity.sup_name))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.sup_name == entity.sup_name && p.supcust_flag == "C"))
                {
                    err = "已存在相同的名称";
                    return false;
                }
            }
            // A salesperson, if given, must be an operator whose status is 正常.
            if (!string.IsNullOrWhiteSpace(entity.oper_id) && !Repository.t_sys_operator.Any(p => p.oper_id == entity.oper_id && p.oper_status == "正常"))
            {
                err = "业务员不存在";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(entity.supcust_clsno))
            {
                // Stored area codes are compared after TrimEnd, so values padded with trailing
                // blanks still match.
                if (!Repository.t_bd_supcust_cls.Any(p => p.supcust_clsno.TrimEnd() == entity.supcust_clsno && p.supcust_flag == "C"))
                {
                    err = "区域不存在";
                    return false;
                }
            }

            // The DTO, with the defaults and generated code set above, is copied field by field
            // into a new t_bd_supcust_info that Save inserts.
            var entity1 = new t_bd_supcust_info
            {
                branch_grant = entity.branch_grant,
                supcust_no = entity.supcust_no,
                sup_name = entity.sup_name,
                sup_man = entity.sup_man,
                mobile = entity.mobile,
                sup_tel = entity.sup_tel,
                sale_way = entity.sale_way,
                credit_amt = entity.credit_amt,
                discount = entity.discount,
                backup_amt = entity.backup_amt,
                check_out_flag = entity.check_out_flag,
                acc_level = entity.acc_level,
                oper_id = entity.oper_id,
                supcust_clsno = entity.supcust_clsno,
                po_cycle = entity.po_cycle,
                sup_acct_back = entity.sup_acct_back,
                sup_acct_no = entity.sup_acct_no,
                shopcard = entity.shopcard,
                sup_type = entity.sup_type,
                pay_flag = entity.pay_flag,
                sup_tax_no = entity.sup_tax_no,
                sup_acct_name = entity.sup_acct_name,
                order_flag = entity.order_flag,
                check_out_date = entity.check_out_date,
                check_out_day = entity.check_out_day,
                supcust_flag = entity.supcust_flag,
                trans_flag = entity.trans_flag,
                sub_no = entity.sub_no,
            };
            Repository.t_bd_supcust_info.Add(entity1);
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
            #endregion
        }

        /// <summary>
        /// 保存供应商信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveSupcust(SupcustDTO entity, ref string err)
        {
            #region copy
            // check_out_date falls back to 30 unless check_out_flag is "3"; check_out_day falls
            // back to 3 unless it is "2".
            entity.check_out_date = entity.check_out_flag == "3" ? entity.check_out_date : 30;
            entity.check_out_day = entity.check_out_flag == "2" ? entity.check_out_day : 3;
            entity.branch_grant = GlobalContext.Gvar.LoginBranchNo;
            entity.supcust_flag = "S";
            entity.trans_flag = "0";
            // The mnemonic is always recomputed from the name, replacing any sub_no sent by the
            // caller.
            SqlParameter param = new SqlParameter("@sup_name", entity.sup_name);
            entity.sub_no = Repository.Database.SqlQuery<string>("select top 1 dbo.f_get_zjm(@sup_name)sysobjects", param).FirstOrDefault();
            //自动生成供应商编号
            string autoSupSetStr = GetSystemValByVarId("bi_auto_sup_set", "");
            // Numbering works as for customers but reads bi_auto_sup_set and searches only
            // supplier codes (supcust_flag "S"); the same example applies.
            if (autoSupSetStr != "" && autoSupSetStr != "0")
            {
                if (string.IsNullOrWhiteSpace(entity.supcust_clsno))
                {
                    err = "自动生成编码模式下区域必填";
                    return false;
                }
                string[] setStr = autoSupSetStr.Split('/');
                string autoFlg = setStr[0];                 //按区域或类别自增
                string strTrim = setStr[1];                 //前缀补齐内容
                string numTiny = setStr[2];                 //自增步长
                string strMaxLen = setStr[3];               //自增最大长度
                StringBuilder strSql = new StringBuilder();
                if (autoFlg == "gd")   //按区域编码前缀自增
                {
                    strSql.Append("select Max (supcust_no) ");
                    strSql.Append(" FROM t_bd_supcust_info ");
                    strSql.Append("WHERE supcust_flag='S' and supcust_no Like @supcust_no + '%' AND Len ( supcust_no ) = @max_len");
                    var strSupcustNo = Repository.Database.SqlQuery<string>(strSql.ToString(), new SqlParameter("@supcust_no", entity.supcust_no ?? string.Empty), new SqlParameter("@max_len", SIConverter.TryInt(strMaxLen))).FirstOrDefault();
                    int inumTiny = SIConverter.TryInt(numTiny);
                    if (strSupcustNo != null)
                    {
                        do
                        {
                            int num = SIConverter.TryInt(strSupcustNo.ToString().Substring(strTrim.Length)) + inumTiny;
                            entity.supcust_no = strTrim + num.ToString().PadLeft(SIConverter.TryInt(strMaxLen) - strTrim.Length, '0');
                            inumTiny++;
                        }
                        while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"));
                    }
                    else
                    {
                        entity.supcust_no = strTrim + "1".PadLeft(SIConverter.TryInt(strMaxLen) - strTrim.Length, '0');
                    }
                }
                else if (autoFlg == "cls")   //按类别编码后缀自增
                {
                    string strClsNo = entity.supcust_clsno;
                    if (strClsNo.Length < SIConverter.TryInt(strTrim))
                    {
                        strClsNo = strClsNo.PadLeft(SIConverter.TryInt(strTrim), '0');
                    }
                    strClsNo = strClsNo.Substring(0, SIConverter.TryInt(strTrim));
                    strSql.Append("select Max (supcust_no) ");
                    strSql.Append(" FROM t_bd_supcust_info ");
                    strSql.Append("WHERE supcust_flag='S' and supcust_no Like @supcust_no + '%' AND Len ( supcust_no ) = @max_len");
                    var strSupcustNo = Repository.Database.SqlQuery<string>(strSql.ToString(), new SqlParameter("@supcust_no", strClsNo), new SqlParameter("@max_len", SIConverter.TryInt(strMaxLen))).FirstOrDefault();
                    int inumTiny = SIConverter.TryInt(numTiny);
                    if (strSupcustNo != null)
                    {
                        do
                        {
                            int num = SIConverter.TryInt(strSupcustNo.ToString().Substring(SIConverter.TryInt(strTrim))) + inumTiny;
                            entity.supcust_no = strClsNo + num.ToString().PadLeft(SIConverter.TryInt(strMaxLen) - SIConverter.TryInt(strTrim), '0');
                            inumTiny++;
                        }
                        while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"));
                    }
                    else
                    {
                        entity.supcust_no = strClsNo + "1".PadLeft(SIConverter.TryInt(strMaxLen) - SIConverter.TryInt(strTrim), '0');
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(entity.supcust_no))
            {
                err = "编码必填";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }
            // Mobile: one or more 1s, then one or more characters from the class [3,4,5,6,7,8],
            // then nine digits, anchored only at the start; 13912345678 matches.
            if (!string.IsNullOrWhiteSpace(entity.mobile) && !System.Text.RegularExpressions.Regex.IsMatch(entity.mobile, @"^[1]+[3,4,5,6,7,8]+\d{9}"))
            {
                err = "手机号格式不正确";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(entity.sup_tel) && !System.Text.RegularExpressions.Regex.IsMatch(entity.sup_tel, @"((\d{11})|^((\d{7,8})|(\d{4}|\d{3})-(\d{7,8})|(\d{4}|\d{3})-(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1})|(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1}))$)"))
            {
                err = "电话号码格式不正确";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }
            //供应商扣率不能大于1
            if (entity.sale_way == "F")
            {
                // The discount range above 0 and up to 1 is enforced only for sale_way "F"; other
                // sale ways accept any discount.
                if (entity.discount > 1 || entity.discount <= 0)
                {
                    err = "联营扣率必须大于0且小于1";
                    return false;
                }
            }
            // Uniqueness of code, licence number and name is checked among suppliers only.
            if (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"))
            {
                err = "已存在相同编码的供应商";
                return false;
            }
            if (GetSystemValByVarId("wm_shop_card", "0") == "1" && !string.IsNullOrWhiteSpace(entity.shopcard))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.shopcard == entity.shopcard && p.supcust_flag == "S"))
                {
                    err = "已存在相同的营业执照号";
                    return false;
                }
            }
            if (GetSystemValByVarId("bi_sup_repeat_set", "0") == "1" && !string.IsNullOrWhiteSpace(entity.sup_name))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.sup_name == entity.sup_name && p.supcust_flag == "S"))
                {
                    err = "已存在相同的名称";
                    return false;
                }
            }
            if (!string.IsNullOrWhiteSpace(entity.oper_id) && !Repository.t_sys_operator.Any(p => p.oper_id == entity.oper_id && p.oper_status == "正常"))
            {
                err = "业务员不存在";
                return false;
            }

            if (!string.IsNullOrWhiteSpace(entity.supcust_clsno))
            {
                if (!Repository.t_bd_supcust_cls.Any(p => p.supcust_clsno.TrimEnd() == entity.supcust_clsno && p.supcust_flag == "S"))
                {
                    err = "区域不存在";
                    return false;
                }
            }
            // Unlike the customer record, credit_amt and pay_flag are not copied from the DTO.
            var entity1 = new t_bd_supcust_info
            {
                branch_grant = entity.branch_grant,
                supcust_no = entity.supcust_no,
                sup_name = entity.sup_name,
                sup_man = entity.sup_man,
                mobile = entity.mobile,
                sup_tel = entity.sup_tel,
                sale_way = entity.sale_way,
                discount = entity.discount,
                backup_amt = entity.backup_amt,
                check_out_flag = entity.check_out_flag,
                acc_level = entity.acc_level,
                oper_id = entity.oper_id,
                supcust_clsno = entity.supcust_clsno,
                po_cycle = entity.po_cycle,
                sup_acct_back = entity.sup_acct_back,
                sup_acct_no = entity.sup_acct_no,
                shopcard = entity.shopcard,
                sup_type = entity.sup_type,
                sup_tax_no = entity.sup_tax_no,
                sup_acct_name = entity.sup_acct_name,
                order_flag = entity.order_flag,
                check_out_date = entity.check_out_date,
                check_out_day = entity.check_out_day,
                supcust_flag = entity.supcust_flag,
                trans_flag = entity.trans_flag,
                sub_no = entity.sub_no,
            };
            Repository.t_bd_supcust_info.Add(entity1);
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            return true;
            #endregion
        }

        /// <summary>
        /// 个人菜单
        /// </summary>
        /// <param name="dtos"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveMenuPersonal(List<MMenuPersonalDTO> dtos, ref string err)
        {
            // Replaces the current operator's personal menu as a whole: delete all of their rows,
            // add one per DTO, then save and commit in one serializable transaction.
            using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    Repository.t_sys_menu_personal.RemoveRange(Repository.t_sys_menu_personal.Where(p => p.oper_id == GlobalContext.Gvar.OperId));
                    // A null or empty list leaves the operator with no personal menu entries.
                    if (dtos != null && dtos.Count > 0)
                    {
                        foreach (var dto in dtos)
                        {
                            // Only menu_id and sort come from the DTO; the owner is always the
                            // logged-in operator.
                            var entity = new t_sys_menu_personal
                            {
                                menu_id = dto.menu_id,
                                sort = dto.sort,
                                oper_id = GlobalContext.Gvar.OperId
                            };
                            Repository.t_sys_menu_personal.Add(entity);
                        }
                    }
                    Repository.Save();
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Failures roll back and return false without setting err.
                    transaction.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// 个人菜单查询
        /// </summary>
        /// <returns></returns>
        public List<MMenuPersonalDTO> QueryMenuPersonal()
        {
            // Returns the current operator's entries ordered by sort. The projection carries only
            // id and menu_id, not the sort value.
            var query = Repository.t_sys_menu_personal.Where(p => p.oper_id == GlobalContext.Gvar.OperId).OrderBy(p => p.sort).Select(p => new MMenuPersonalDTO
            {
                id = p.id,
                menu_id = p.menu_id
            }).ToList();
            return query;
        }
        /// <summary>
        /// 自动生成货号
        /// </summary>
        /// <returns></returns>
        public string CreateItemNo_WeightNo()
        {
            // Finds the lowest zero-padded five-digit number from 00000 to 99998 that is not yet a
            // five-character numeric item_no, e.g. 00002 when 00000 and 00001 exist. 99999 is
            // never tried.
            string sql = @"DECLARE @i INT
                            DECLARE @itemno VARCHAR(50)
                            SET @i=0
                            WHILE @i<99999
                            BEGIN
                            SET @itemno=RIGHT('00000'+CAST(@i  AS varchar(50)),5) 
                            IF EXISTS(SELECT * FROM t_bd_item_info WHERE LEN(item_no)=5 AND ISNUMERIC(item_no)=1 AND item_no=@itemno)
                            SET @i=@i+1
                            ELSE
                            BEGIN
                            select @itemno 
                            RETURN
                            end
                            end";
            // Null when every candidate is taken, since the batch then ends without a SELECT.
            string item_no = Repository.Database.SqlQuery<string>(sql).FirstOrDefault();
            return item_no;
        }
        #endregion
        #region godp
        /// <summary>
        /// 获取系统参数
        /// </summary>
        /// <param name="varId">参数ID</param>
        /// <param name="defaultVal">默认值</param>
        /// <returns></returns>
        private string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            // Reads t_sys_system directly. A missing row or empty value falls back to defaultVal,
            // and a null or empty default becomes string.Empty, so the result is never null.
            var query = Repository.t_sys_system.Where(e => e.sys_var_id == varId).FirstOrDefault();
            if (query != null && !string.IsNullOrEmpty(query.sys_var_value))
                return query.sys_var_value;
            if (string.IsNullOrEmpty(defaultVal))
                return string.Empty;
            return defaultVal;
        }

        /// <summary>
        /// 自动生成编号
        /// </summary>
        private string AutoCreateNo(string strSet, string clsNo, string autoFlg, string supNo, string newAutoFunc)
        {
            // Issues the next item number (autoFlg "itemno") or sub number ("subno") from a
            // '/'-separated rule, where segment 0 picks gd, cls or sup. For gd, segment 1 is a
            // fixed prefix, followed by step, total length and an optional supplier-digit count.
            // For cls and sup, segment 1 is a digit count and segment 2 is not read, followed by
            // step, total length and the optional supplier-digit count.
            StringBuilder strSql = new StringBuilder();
            string[] setStr = strSet.Split('/');
            string createFlg = setStr[0];
            string clsStr = setStr[1];
            string newStr = "";
            if (createFlg == "gd")//区域级生成模式
            {
                string suppositEnd = setStr[2];
                string strNum = setStr[3];
                string strIncrease = setStr.Length > 4 ? SIConverter.TryStr(setStr[4]) : "";
                // A step of "0" or empty becomes 1, and minus signs are removed, so "-3" advances
                // by 3.
                if (suppositEnd == "0" || suppositEnd == "")
                {
                    suppositEnd = "1";
                }
                suppositEnd = suppositEnd.Replace("-", "");//只保留数字部分
                // Supplier digits: right-pad with '0' to the count, then keep that many from the
                // end. With a count of 2, "S1045" gives "45" and "7" gives "70".
                string supNo1 = supNo;
                if (supNo1.Length < SIConverter.TryInt(strIncrease))
                {
                    supNo1 = supNo1.PadRight(SIConverter.TryInt(strIncrease), '0');
                }
                supNo1 = supNo1.Substring(supNo1.Length - SIConverter.TryInt(strIncrease));
                // prefixNo is also the counter key in t_bd_auto_subno, paired with auto_num 1 for
                // item numbers or 2 for sub numbers.
                string prefixNo = clsStr + supNo1;
                if (autoFlg == "itemno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                var parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameters[0].Value = prefixNo;
                var autoNo = Repository.Database.SqlQuery<decimal?>(strSql.ToString(), parameters).FirstOrDefault();
                // isOver is set when the stored counter already has as many digits as remain after
                // the prefix. Only then is an overlong next value cut to its rightmost digits.
                bool isOver = false;
                if (!(SIConverter.TryInt(strNum) < SIConverter.TryInt(prefixNo.Length)))
                {
                    if (autoNo.HasValue && SIConverter.TryInt(autoNo).ToString().Length >= SIConverter.TryInt(strNum) - SIConverter.TryInt(prefixNo.Length))
                        isOver = true;
                }
                // Example: prefix "P01", total 7 and step 1 leave 4 digits. Counter 57 gives 58
                // and "P010058". Counter 9999 gives 10000; isOver holds, so "0000" is kept and
                // "P010000" is returned while 10000 is stored. Counter 300 with step 9800 gives
                // 10100; isOver is false, and the result "P0110100" is eight characters long.
                if (autoNo.HasValue)
                {
                    int autoNo1 = SIConverter.TryInt(autoNo) + SIConverter.TryInt(suppositEnd, 1);
                    int iLen = SIConverter.TryInt(strNum) - SIConverter.TryInt(prefixNo.Length);
                    string strRes = autoNo1.ToString().PadLeft(SIConverter.TryInt(strNum) - prefixNo.Length, '0');
                    if (autoNo1.ToString().Length > iLen)
                        strRes = !isOver ? autoNo1.ToString().PadLeft(SIConverter.TryInt(strNum) - prefixNo.Length, '0') : autoNo1.ToString().Substring(autoNo1.ToString().Length - SIConverter.TryInt(strNum) + prefixNo.Length, SIConverter.TryInt(strNum) - prefixNo.Length);
                    newStr = prefixNo + strRes;
                    strSql.Length = 0;
                    strSql.Append(" UPDATE t_bd_auto_subno SET num1=" + autoNo1 + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        strSql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        strSql.Append(" AND auto_num=2");
                }
                else
                {
                    // With no counter row yet, the number ends in 1 padded to the remaining width,
                    // e.g. "P010001", and a row with num1 = 1 is inserted.
                    newStr = prefixNo + "1".PadLeft(SIConverter.TryInt(strNum) - prefixNo.Length, '0');
                    strSql.Length = 0;
                    if (autoFlg == "itemno")
                        strSql.Append(" INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else
                        strSql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }
                // A counter write that changes no row returns string.Empty, which
                // SaveGoodApplicate and ModifyGoodApplicate report as a generation failure.
                if (strSql.Length > 0)
                {
                    parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) { SqlDbType = System.Data.SqlDbType.VarChar } };
                    parameters[0].Value = prefixNo;
                    if (Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (createFlg == "cls")//类别级生成模式
            {
                // cls: the class code is right-padded with '0' to N (segment 1) and cut to N, then
                // the supplier digits are appended. With N = 4, "01" gives "0100" and "010203"
                // gives "0102".
                string suppositEnd = setStr[3];
                string strNum = setStr[4];
                string strIncrease = setStr.Length > 5 ? SIConverter.TryStr(setStr[5]) : "";
                if (suppositEnd == "0" || suppositEnd == "")
                {
                    suppositEnd = "1";
                }
                suppositEnd = suppositEnd.Replace("-", "");//只保留数字部分
                string clsNo1 = clsNo;
                if (clsNo.Length < SIConverter.TryInt(clsStr))
                {
                    clsNo1 = clsNo1.PadRight(SIConverter.TryInt(clsStr), '0');
                }
                clsNo1 = clsNo1.Substring(0, SIConverter.TryInt(clsStr));
                string supNo1 = supNo;
                if (supNo1.Length < SIConverter.TryInt(strIncrease))
                {
                    supNo1 = supNo1.PadRight(SIConverter.TryInt(strIncrease), '0');
                }
                supNo1 = supNo1.Substring(supNo1.Length - SIConverter.TryInt(strIncrease));
                clsNo1 += supNo1;
                if (autoFlg == "itemno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                var parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameters[0].Value = clsNo1;
                var autoNo = Repository.Database.SqlQuery<decimal?>(strSql.ToString(), parameters).FirstOrDefault();
                bool isOver = false;
                // The counter width here is total length minus N minus the supplier-digit count,
                // all taken from the settings.
                if (!(SIConverter.TryInt(strNum) < SIConverter.TryInt(clsStr) + SIConverter.TryInt(strIncrease)))
                {
                    if (autoNo.HasValue && SIConverter.TryInt(autoNo).ToString().Length >= SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease))
                        isOver = true;
                }
                if (autoNo.HasValue)
                {
                    int autoNo1 = SIConverter.TryInt(autoNo) + SIConverter.TryInt(suppositEnd, 1);
                    int iLen = SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease);
                    string strRes = autoNo1.ToString().PadLeft(iLen, '0');
                    if (autoNo1.ToString().Length > iLen)
                        strRes = !isOver ? autoNo1.ToString().PadLeft(iLen, '0') : autoNo1.ToString().Substring(autoNo1.ToString().Length - iLen, iLen);
                    newStr = clsNo1 + strRes;
                    strSql.Length = 0;
                    strSql.Append(" UPDATE t_bd_auto_subno SET num1=" + autoNo1 + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        strSql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        strSql.Append(" AND auto_num=2");
                }
                else
                {
                    newStr = clsNo1 + "1".PadLeft(SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease), '0');
                    strSql.Length = 0;
                    if (autoFlg == "itemno")
                        strSql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else
                        strSql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }
                if (strSql.Length > 0)
                {
                    parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) { SqlDbType = System.Data.SqlDbType.VarChar } };
                    parameters[0].Value = clsNo1;
                    if (Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (createFlg == "sup")//按供应关系递增
            {
                string suppositEnd = setStr[3];
                string strNum = setStr[4];
                // sup: the supplier number stands in for the class code, so the prefix is its
                // first N characters plus its last supplier digits. clsNo keeps this value for the
                // retry calls below.
                clsNo = supNo;
                string strIncrease = setStr.Length > 5 ? SIConverter.TryStr(setStr[5]) : "";
                if (suppositEnd == "0" || suppositEnd == "")
                {
                    suppositEnd = "1";
                }
                suppositEnd = suppositEnd.Replace("-", "");//只保留数字部分
                string clsNo1 = clsNo;
                if (clsNo.Length < SIConverter.TryInt(clsStr))
                {
                    clsNo1 = clsNo1.PadRight(SIConverter.TryInt(clsStr), '0');
                }
                clsNo1 = clsNo1.Substring(0, SIConverter.TryInt(clsStr));
                string supNo1 = supNo;
                if (supNo1.Length < SIConverter.TryInt(strIncrease))
                {
                    supNo1 = supNo1.PadRight(SIConverter.TryInt(strIncrease), '0');
                }
                supNo1 = supNo1.Substring(supNo1.Length - SIConverter.TryInt(strIncrease));
                clsNo1 += supNo1;
                if (autoFlg == "itemno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    strSql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                var parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameters[0].Value = clsNo1;
                var autoNo = Repository.Database.SqlQuery<decimal?>(strSql.ToString(), parameters).FirstOrDefault();
                bool isOver = false;
                if (!(SIConverter.TryInt(strNum) < SIConverter.TryInt(clsStr) + SIConverter.TryInt(strIncrease)))
                {
                    if (autoNo.HasValue && SIConverter.TryInt(autoNo).ToString().Length >= SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease))
                        isOver = true;
                }
                if (autoNo.HasValue)
                {
                    int autoNo1 = SIConverter.TryInt(autoNo) + SIConverter.TryInt(suppositEnd, 1);
                    int iLen = SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease);
                    string strRes = autoNo1.ToString().PadLeft(iLen, '0');
                    if (autoNo1.ToString().Length > iLen)
                        strRes = !isOver ? autoNo1.ToString().PadLeft(iLen, '0') : autoNo1.ToString().Substring(autoNo1.ToString().Length - iLen, iLen);
                    newStr = clsNo1 + strRes;
                    strSql.Length = 0;
                    strSql.Append(" UPDATE t_bd_auto_subno SET num1=" + autoNo1 + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        strSql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        strSql.Append(" AND auto_num=2");
                }
                else
                {
                    newStr = clsNo1 + "1".PadLeft(SIConverter.TryInt(strNum) - SIConverter.TryInt(clsStr) - SIConverter.TryInt(strIncrease), '0');
                    strSql.Length = 0;
                    if (autoFlg == "itemno")
                        strSql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else
                        strSql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }
                if (strSql.Length > 0)
                {
                    parameters = new[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) { SqlDbType = System.Data.SqlDbType.VarChar } };
                    parameters[0].Value = clsNo1;
                    // The result of the counter write is not checked in this branch.
                    Repository.Database.ExecuteSqlCommand(strSql.ToString(), parameters);
                }
            }
            //检查是否重复
            strSql.Length = 0;
            // Collision probes follow. For item numbers with verify_plu "1", the last digit is
            // first replaced by the EAN check digit, after the counter has already been advanced.
            if (autoFlg == "itemno")
            {
                if (GetSystemValByVarId("verify_plu") == "1")
                {
                    newStr = GetPLU(newStr);
                }
                strSql.Append(" SELECT MAX(item_no) FROM t_bd_item_info WHERE item_no = @item_no ");
            }
            else if (autoFlg == "subno")
            {
                strSql.Append(" SELECT MAX(item_subno) FROM t_bd_item_info WHERE item_subno = @item_no ");
            }
            var paras = new[] { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20) };
            paras[0].Value = newStr;
            // MAX over no matching row yields one NULL, so existNo is non-null only when the
            // candidate is already used.
            string existNo = Repository.Database.SqlQuery<string>(strSql.ToString(), paras).FirstOrDefault();
            if (existNo != null)
            {
                if (existNo.ToString().Length > 0)
                {
                    // newAutoFunc counts retries: "" becomes "1", and each nested call adds one.
                    // Every retry advances the counter again; past 35 the method returns an empty
                    // string.
                    if (string.IsNullOrEmpty(newAutoFunc)) newAutoFunc = "1"; else newAutoFunc = (SIConverter.TryInt(newAutoFunc) + 1).ToString();
                    if (SIConverter.TryInt(newAutoFunc) > 35)
                    {
                        return "";
                    }
                    else
                    {
                        newStr = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                    }
                }
            }
            //检查用于条码的货号是否重复
            strSql.Length = 0;
            // An item number must also not be an existing barcode in t_bd_item_barcode. This probe
            // continues the retry count of the current call.
            if (autoFlg == "itemno")
            {
                strSql.Append(" SELECT MAX(item_barcode) FROM t_bd_item_barcode WHERE item_barcode = @item_no ");
                paras = new[] { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20) };
                paras[0].Value = newStr;
                string existRecord = Repository.Database.SqlQuery<string>(strSql.ToString(), paras).FirstOrDefault();
                if (existRecord != null)
                {
                    if (existRecord.ToString().Length > 0)
                    {
                        if (string.IsNullOrEmpty(newAutoFunc)) newAutoFunc = "1"; else newAutoFunc = (SIConverter.TryInt(newAutoFunc) + 1).ToString();
                        if (SIConverter.TryInt(newAutoFunc) > 35)
                        {
                            return "";
                        }
                        else
                        {
                            newStr = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                        }
                    }
                }
            }
            return newStr;
        }
        /// <summary>
        /// 销码位
        /// </summary>
        private string GetPLU(string itemno)
        {
            // Only 8- or 13-character values are handled; all others return unchanged.
            int i = itemno.Length;
            if (i != 8 && i != 13)
            {
                return itemno;
            }
            try
            {
                // Convert.ToInt64 serves only as a digit test: a non-numeric value throws, and the
                // catch returns it unchanged.
                long a = Convert.ToInt64(itemno);
                if (i > 8) i = 12; else i = 7;
                // The last character is discarded, and the check digit is computed from the
                // remaining 7 or 12 digits.
                itemno = itemno.Substring(0, i);
                int EvenTh = 0;
                int OddTh = 0;
                int nE = 0;
                if (i == 7)
                {
                    // EAN-8: digits 0, 2, 4 and 6 are weighted 3 and digits 1, 3 and 5 are
                    // weighted 1. "1234567" gives 3×16 + 12 = 60.
                    EvenTh += 3 * int.Parse(itemno.Substring(0, 1));
                    for (int j = 1; j <= 3; j++)
                    {
                        EvenTh += 3 * int.Parse(itemno.Substring(2 * j, 1));
                        OddTh += int.Parse(itemno.Substring(2 * j - 1, 1));
                    }
                }
                else //i=12
                {
                    // EAN-13: digits 1, 3, … 11 are weighted 3 and digits 0, 2, … 10 are weighted
                    // 1. "123456789012" gives 3×22 + 26 = 92.
                    for (int k = 1; k <= 6; k++)
                    {
                        EvenTh += 3 * int.Parse(itemno.Substring(2 * k - 1, 1));
                        OddTh += int.Parse(itemno.Substring(2 * k - 2, 1));
                    }
                }
                nE = EvenTh + OddTh;
                // Check digit = 10 minus the last digit of the sum, with 10 written as 0. A sum of
                // 92 gives 8 ("1234567890128"), and 60 gives 0 ("12345670").
                EvenTh = 10 - int.Parse(nE.ToString().Substring(nE.ToString().Length - 1, 1));
                if (EvenTh == 10)
                {
                    itemno += "0";
                }
                else
                {
                    itemno += EvenTh.ToString();
                }
                return itemno;
            }
            catch
            {
                return itemno;
            }
        }
        /// <summary>
        /// 获得名称助记码
        /// </summary>
        /// <param name="strchar"></param>
        /// <returns></returns>
        private string getZJMCode(string strchar)
        {
            // Returns the result of dbo.f_get_zjm for the text, or string.Empty when that result
            // is null or blank. The trailing word sysobjects in the query is only the alias of the
            // result column.
            string syCode = string.Empty;
            string sql = "select top 1 dbo.f_get_zjm(@strchar)sysobjects";
            SqlParameter[] parameters = { new SqlParameter("@strchar", System.Data.SqlDbType.VarChar, 100) };
            parameters[0].Value = strchar;
            string zjm = Repository.Database.SqlQuery<string>(sql, parameters).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(zjm))
            {
                syCode = SIConverter.TryStr(zjm);
            }
            return syCode;
        }
        #endregion
    }
}
