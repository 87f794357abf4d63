/*
 * Handles phone-side goods applications by running raw SQL through Repository.Database. It removes
 * pending applications, finds a free five-digit item number, issues prefixed item or sub numbers
 * from the counter table t_bd_auto_subno, adds an EAN check digit and fetches a name mnemonic from
 * dbo.f_get_zjm. AutoCreateNo does most of the work. It reads and advances the counter for its
 * prefix, optionally passes the result through GetPLU, then looks for the candidate in
 * t_bd_item_info and t_bd_item_barcode and calls itself again when it is taken. DelGoodApplicate
 * uses the login branch and data-grant lists in GlobalContext.Gvar to limit what it may count and
 * delete.
 */
using EVMETOR.ESHOP5.Application.CheckDetail.Dtos;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Price.Dtos;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.ProgIDHelper;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core.Dtos;
using EVMETOR.ESHOP5.Domain.Dtos;
using EVMETOR.ESHOP5.Domain.Dtos.SysSetting;
using EVMETOR.ESHOP5.Domain.Phone;
using EVMETOR.ESHOP5.Domain.Publish;
using EVMETOR.ESHOP5.Domain.Repositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Intec;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.PublicComponent.PYFind;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.UI;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 手机端自定义 如扫描 商品操作
    /// </summary>
    public class PhoneBasicAppService : BaseAppService
    {
        #region 删除商品
        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool DelGoodApplicate(string[] item_no, ref string err)
        {

            // Null or empty input fails at once with a prompt to choose items, so every later use
            // of item_no sees at least one entry.
            if (item_no == null || item_no.Count() <= 0)
            {
                err = string.Format("请选择删除项");
                return false;
            }
            // sb collects the extra WHERE conditions that replace {0} in the SQL text; parameters
            // holds the SqlParameter objects those conditions refer to.
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();

            //验证删除项是否在审核通过列表内
            string VertifySql = @"SELECT rtrim(item_no)as item_no
                                FROM t_bd_appitem_info 
                                WHERE 'a'='a' and approve_flag = '0' {0}";

            // Each requested number gets its own parameter. For {"A1","B2"} the clause reads AND
            // item_no in (@item_no0,@item_no1), with two VarChar(40) values.
            if (item_no != null && item_no.Count() > 0)
            {
                sb.Append(" AND item_no in (");
                int i = 0;
                foreach (var p in item_no)
                {
                    if (i > 0) sb.Append(",");
                    sb.Append("@item_no" + i.ToString());
                    parameters.Add(new SqlParameter("@item_no" + i.ToString(), p) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                    i++;
                }
                sb.Append(")");
            }
            // Data-grant filter. With grant type "0", only rows whose class code starts with a
            // granted two-character code qualify; with type "1" the brand is matched instead. The
            // grant list text is pasted into the IN list as it stands, so it must already be a
            // comma-separated list of SQL literals.
            if (GlobalContext.Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemClsDataGrant))
            {
                sb.Append(" AND left(item_clsno,2) in (" + GlobalContext.Gvar.ItemClsDataGrant + ") ");
            }
            else if (GlobalContext.Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemBrandDataGrant))
            {
                // When brand_one_level_6bit is "1" the whole item_brand is compared. Any other
                // value, including the "0" default, compares only the first two characters.
                string _brandLevel = SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(_brandLevel))
                {
                    sb.Append("AND item_brand in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
                else
                {
                    sb.Append("AND left(item_brand,2) in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
            }

            // Branch "0000" is exempt and sees applications from every branch. Any other login
            // branch only reaches the rows where it is the applying branch.
            if (GlobalContext.Gvar.LoginBranchNo != "0000")
            {
                sb.Append("AND app_branch_no = @app_branch_no ");
                // A null branch number is sent as DBNull.Value rather than as a null reference.
                parameters.Add(new SqlParameter("@app_branch_no", (object)GlobalContext.Gvar.LoginBranchNo ?? DBNull.Value));
            }
            // The built conditions follow the fixed approve_flag = '0' filter, so only pending
            // applications are counted.
            string getSql = string.Format(VertifySql, sb);
            // rtrim in the SELECT strips trailing blanks from stored numbers, so they compare
            // exactly with the requested strings below.
            List<string> result = Repository.Database.SqlQuery<string>(getSql.ToString(), parameters.ToArray()).ToList();
            // Every requested number must come back, and this is tested by comparing counts. A
            // number listed twice also fails, because SQL returns its row only once; in that case
            // no number is bracketed and err gets only the closing message. Example: for
            // {A1,B2,C3} where C3 is already approved, two rows return and err gets 【C3】 followed
            // by the message. err is appended to, so text already in it stays in front.
            if (result == null || result.Count() != item_no.Count())
            {
                foreach (var a in item_no)
                {
                    if (result == null)
                    {
                        err += string.Format("【{0}】", a);
                    }
                    else
                    {
                        if (!result.Any(p => p.ToString() == a))
                        {
                            err += string.Format("【{0}】", a);
                        }
                    }
                }
                err += "货号无权限删除或者已被审核";
                return false;
            }
            // The delete uses sb, so its WHERE carries the same pending-only, item, grant and
            // branch conditions that the check counted against.
            VertifySql = "delete from t_bd_appitem_info WHERE 'a'='a' and approve_flag = '0' {0} ";

            // The parameter list is rebuilt under the same names, because the delete text refers
            // to @item_noN and @app_branch_no again.
            parameters = new List<SqlParameter>();
            if (item_no != null && item_no.Count() > 0)
            {
                sb.Append(" AND item_no in (");
                int i = 0;
                foreach (var p in item_no)
                {
                    if (i > 0) sb.Append(",");
                    sb.Append("@item_no" + i.ToString());
                    parameters.Add(new SqlParameter("@item_no" + i.ToString(), p) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                    i++;
                }
                sb.Append(")");
            }
            if (GlobalContext.Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemClsDataGrant))
            {
                sb.Append(" AND left(item_clsno,2) in (" + GlobalContext.Gvar.ItemClsDataGrant + ") ");
            }
            else if (GlobalContext.Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(GlobalContext.Gvar.ItemBrandDataGrant))
            {
                string _brandLevel = SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(_brandLevel))
                {
                    sb.Append("AND item_brand in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
                else
                {
                    sb.Append("AND left(item_brand,2) in (" + GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
            }

            if (GlobalContext.Gvar.LoginBranchNo != "0000")
            {
                sb.Append("AND app_branch_no = @app_branch_no ");
                parameters.Add(new SqlParameter("@app_branch_no", (object)GlobalContext.Gvar.LoginBranchNo ?? DBNull.Value));
            }
            getSql = string.Format(VertifySql, sb);

            //事务开始
            var trans = Repository.Database.BeginTransaction(IsolationLevel.Serializable);
            // The delete runs inside a serializable transaction. It is committed only when the
            // affected-row count equals the number of requested items.
            try
            {
                int nu = Repository.Database.ExecuteSqlCommand(getSql.ToString(), parameters.ToArray());
                // A count mismatch returns false before Commit, so the transaction is left
                // uncommitted for the finally block to dispose.
                if (nu != item_no.Count())
                {
                    err = "删除失败,请刷新页面后重试！";
                    return false;
                }
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                // Any SQL error rolls back and reports the same refresh-and-retry message. The
                // exception itself is not passed on.
                trans.Rollback();
                err = "删除失败,请刷新页面后重试！";
                return false;
            }
            finally {
                // finally runs on every path, including the early returns inside try.
                if (trans != null)
                {
                    //无论如何，最终释放数据库连接
                    trans.Dispose();
                }
            }
        }
        #endregion

        #region 自动生成流水号
        /// <summary>
        ///自动生成流水号
        /// </summary>
        /// <returns></returns>
        public string CreateItemNo_WeightNo()
        {
            // The T-SQL walks @i upward from 0, zero-pads it to five characters and selects the
            // first value that is not already a five-character numeric item_no. Example: with
            // 00000 and 00001 taken it returns 00002. Only 00000 to 99998 are tried, and if all
            // are taken the batch ends without a SELECT.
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

            // FirstOrDefault gives null when the loop found no free number.
            string newNo = Repository.Database.SqlQuery<string>(sql).FirstOrDefault();
            return newNo;
        }
        #endregion

        #region 自动创建货号
        /// <summary>
        /// 自动生成货号/副码算法优化
        ///* strSet,自动生成规则参数,如果是gd规则编码两种格式eg:a-b-c-d  eg:a-b-c-d-e,如果是数字说明规则是cls或者副码 
        ///*	clsNo,自动生成货号时需要传进来分类编码
        ///*	autoFlg,指明是货号还是副码
        ///*	supNo,供应商编码 为了支持副码规则！
        ///*  newAutoFlg 为了防止自动生成的编号为重复编号，需要重新生成，但是系统改动过大，没一定的思路，这里比较简单粗暴
        ///*  从后向前取供应商编码
        /// </summary>
        /// <param name="strSet"></param>
        /// <param name="clsNo"></param>
        /// <param name="autoFlg"></param>
        /// <param name="supNo"></param>
        /// <returns></returns>
        private string AutoCreateNo(string strSet, string clsNo, string autoFlg, string supNo, string newAutoFunc)
        {
            // paramters and querySql are reused in turn for the counter read, the counter write
            // and the later collision probes.
            SqlParameter[] paramters;
            StringBuilder querySql = new StringBuilder();

            // strSet is split on '/', and segment 0 picks the rule. For "gd" the segments are a
            // fixed prefix, step, total length and an optional supplier-digit count. For "cls" and
            // "sup" they are a prefix digit count, a segment that is not read, step, total length
            // and an optional supplier-digit count. Too few segments throw
            // IndexOutOfRangeException.
            string[] arrStr = strSet.Split('/');
            string ruleType = arrStr[0];
            string allNo = arrStr[1];

            string newNo = ""; //返回新货号值
            // gd: the new number is the fixed prefix, then supplier digits, then a zero-padded
            // counter.
            if (ruleType == "gd") //固定货号前缀的规则
            {
                string deciNumStr = arrStr[2];
                string beginNum = arrStr[3];
                string supBitStr = (arrStr.Length > 4) ? SIConverter.TryStr(arrStr[4]) : ""; //供应商取码位数
                //参数异常 货号增量步长
                if (deciNumStr == "0" || deciNumStr == "")
                {
                    // A step of "0" or empty becomes 1, and the Replace below drops minus signs,
                    // so a step of "-2" advances by 2.
                    deciNumStr = "1";
                }
                deciNumStr = deciNumStr.Replace("-", "");//增量小于0的情形
                //根据供应商取码位数，按照从后往前顺序取出需要截取的供应商编码
                string vSupNo = supNo;
                // Supplier digits are taken from the right end after right-padding with '0'. With
                // a count of 3, supNo "S10234" gives "234" and supNo "5" gives "500". With a count
                // of 0, Substring(Length) yields an empty string and no supplier digits are added.
                if (vSupNo.Length < SIConverter.TryInt(supBitStr))
                {
                    vSupNo = vSupNo.PadRight(SIConverter.TryInt(supBitStr), '0');
                }
                vSupNo = vSupNo.Substring(vSupNo.Length - SIConverter.TryInt(supBitStr));
                allNo += vSupNo;

                // The counter row is keyed by the full prefix plus auto_num 1 for item numbers or
                // 2 for sub numbers. Each prefix therefore keeps a separate sequence for each
                // kind.
                if (autoFlg == "itemno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 50) };
                paramters[0].Value = allNo;
                // num1 is the last counter value issued for this prefix; null means no counter row
                // exists yet.
                decimal? num1 = Repository.Database.SqlQuery<decimal?>(querySql.ToString(), paramters).FirstOrDefault();

                // isNeed records that the stored counter already fills every digit left after the
                // prefix. Only then is an overlong next value cut down to its rightmost digits.
                bool isNeed = false;//余量不足
                //增加参数后的流水码长度必须小于总长度
                if (SIConverter.TryInt(beginNum) >= SIConverter.TryInt(allNo.Length))
                {
                    // The width left for the counter is the total length minus the prefix length,
                    // which already includes the supplier digits.
                    if (num1 != null && SIConverter.TryInt(num1).ToString().Length >= SIConverter.TryInt(beginNum) - SIConverter.TryInt(allNo.Length))
                        isNeed = true; /*需要截取流水码*/
                }

                // Worked example: prefix "AB", total length 6 and step 1 leave 4 counter digits.
                // num1 41 gives 42 and "AB0042". num1 9999 gives 10000; 9999 already has 4 digits,
                // so isNeed is true, the last four digits "0000" are kept and "AB0000" is
                // returned, while 10000 is stored.
                if (num1 != null)
                {
                    int num = SIConverter.TryInt(num1) + SIConverter.TryInt(deciNumStr, 1);
                    int _neednum = SIConverter.TryInt(beginNum) - SIConverter.TryInt(allNo.Length);
                    string _sheng = num.ToString().PadLeft(_neednum, '0');
                    // When isNeed is false, an overlong value is kept whole. For example, num1 500
                    // with step 9600 gives 10100 and the seven-character "AB10100".
                    if (num.ToString().Length > _neednum)
                        _sheng = (!isNeed) ? num.ToString().PadLeft(SIConverter.TryInt(beginNum) - allNo.Length, '0') :
                        num.ToString().Substring(num.ToString().Length - SIConverter.TryInt(beginNum) + allNo.Length, SIConverter.TryInt(beginNum) - allNo.Length);
                    newNo = allNo + _sheng;
                    querySql.Length = 0;
                    // The new counter value is written into the SQL text as a plain number; the
                    // prefix still goes in through @item_clsno.
                    querySql.Append(" UPDATE t_bd_auto_subno SET num1=" + num.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        querySql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        querySql.Append(" AND auto_num=2");
                }
                else
                {
                    // First use of a prefix: the number ends in 1, padded to the remaining width
                    // (for example "AB0001"), and a counter row starting at 1 is inserted.
                    newNo = allNo + "1".PadLeft(SIConverter.TryInt(beginNum) - allNo.Length, '0');
                    querySql.Length = 0;
                    if (autoFlg == "itemno") querySql.Append(" INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else querySql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }

                // If the counter write affects no row, the method returns an empty string, and the
                // callers report that as a generation failure.
                if (querySql.Length > 0)
                {
                    paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 20) };
                    paramters[0].Value = allNo;
                    if (Repository.Database.ExecuteSqlCommand(querySql.ToString(), paramters) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (ruleType == "cls")
            {
                // cls: the prefix is the class code cut to N characters (N from segment 1),
                // right-padded with '0' when shorter, followed by the supplier digits. With N = 4,
                // class "0102" stays "0102" and class "01" becomes "0100".
                string clsNoSetStr = arrStr[1];
                //分类编码参数进行拼凑。参数异常pad补充 不够的补0
                string deciNumStr = arrStr[3];
                string beginNum = arrStr[4];

                string supBitStr = (arrStr.Length > 5) ? SIConverter.TryStr(arrStr[5]) : "";//供应商取码位数
                //参数异常 货号增量步长
                if (deciNumStr == "0" || deciNumStr == "")
                {
                    deciNumStr = "1";
                }
                deciNumStr = deciNumStr.Replace("-", "");//增量小于0的情形
                //根据分类参数位数(clsNoSetStr) 进行切取分类编码
                string newClsNo = clsNo;
                // Padding comes before the Substring, so a class code shorter than N cannot make
                // the cut fail.
                if (clsNo.Length < SIConverter.TryInt(clsNoSetStr))
                {
                	newClsNo = newClsNo.PadRight(SIConverter.TryInt(clsNoSetStr), '0');
                }
                newClsNo = newClsNo.Substring(0, SIConverter.TryInt(clsNoSetStr));

                //根据供应商取码位数，按照从后往前顺序取出需要截取的供应商编码
                string vSupNo = supNo;
                if (vSupNo.Length < SIConverter.TryInt(supBitStr))
                {
                    vSupNo = vSupNo.PadRight(SIConverter.TryInt(supBitStr), '0');
                }
                vSupNo = vSupNo.Substring(vSupNo.Length - SIConverter.TryInt(supBitStr));
                newClsNo += vSupNo;

                if (autoFlg == "itemno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 50) };
                paramters[0].Value = newClsNo;
                decimal? num1 = Repository.Database.SqlQuery<decimal?>(querySql.ToString(), paramters).FirstOrDefault();

                // Here the counter width is the total length minus the class digits minus the
                // supplier digits, all taken from the settings. isNeed and the cut then work as in
                // the gd branch.
                bool isNeed = false;//余量不足
                //增加参数后的流水码长度必须小于总长度
                if (SIConverter.TryInt(beginNum) >= (SIConverter.TryInt(clsNoSetStr) + SIConverter.TryInt(supBitStr)))
                {
                    if (num1 != null && SIConverter.TryInt(num1).ToString().Length >= SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr))
                        isNeed = true; /*需要截取流水码*/
                }
                if (num1 != null)
                {
                    int num = SIConverter.TryInt(num1) + SIConverter.TryInt(deciNumStr, 1);
                    int _needNum = SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr);
                    string _shengNo = num.ToString().PadLeft(_needNum, '0');
                    if (num.ToString().Length > _needNum)
                        _shengNo = (!isNeed) ? num.ToString().PadLeft(_needNum, '0') :
                           num.ToString().Substring(num.ToString().Length - _needNum, _needNum);
                    newNo = newClsNo + _shengNo;
                    querySql.Length = 0;
                    querySql.Append(" UPDATE t_bd_auto_subno SET num1=" + num.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        querySql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        querySql.Append(" AND auto_num=2");
                }
                else
                {
                    newNo = newClsNo + "1".PadLeft(SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr), '0');
                    querySql.Length = 0;
                    if (autoFlg == "itemno") querySql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else querySql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }
                if (querySql.Length > 0)
                {
                    paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 20) };
                    paramters[0].Value = newClsNo;
                    if (Repository.Database.ExecuteSqlCommand(querySql.ToString(), paramters) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (ruleType == "sup")
            {
                // sup: like cls, except that the supplier number replaces the class code. The
                // prefix is the first N supplier characters followed by the last supplier digits.
                string clsNoSetStr = arrStr[1];
                //分类编码参数进行拼凑。参数异常pad补充 不够的补0
                string deciNumStr = arrStr[3];
                string beginNum = arrStr[4];
                // clsNo is overwritten with supNo, and the retry calls below pass that value on as
                // the class code.
                clsNo = supNo;
                string supBitStr = (arrStr.Length > 5) ? SIConverter.TryStr(arrStr[5]) : "";//供应商取码位数
                //参数异常 货号增量步长
                if (deciNumStr == "0" || deciNumStr == "")
                {
                    deciNumStr = "1";
                }
                deciNumStr = deciNumStr.Replace("-", "");//增量小于0的情形
                //根据分类参数位数(clsNoSetStr) 进行切取分类编码
                string newClsNo = clsNo;
                if (clsNo.Length < SIConverter.TryInt(clsNoSetStr))
                {
                    newClsNo = newClsNo.PadRight(SIConverter.TryInt(clsNoSetStr), '0');
                }
                newClsNo = newClsNo.Substring(0, SIConverter.TryInt(clsNoSetStr));

                //根据供应商取码位数，按照从后往前顺序取出需要截取的供应商编码
                string vSupNo = supNo;
                if (vSupNo.Length < SIConverter.TryInt(supBitStr))
                {
                    vSupNo = vSupNo.PadRight(SIConverter.TryInt(supBitStr), '0');
                }
                vSupNo = vSupNo.Substring(vSupNo.Length - SIConverter.TryInt(supBitStr));
                newClsNo += vSupNo;

                if (autoFlg == "itemno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    querySql.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 50) };
                paramters[0].Value = newClsNo;
                decimal? num1 = Repository.Database.SqlQuery<decimal?>(querySql.ToString(), paramters).FirstOrDefault();

                bool isNeed = false;//余量不足
                //增加参数后的流水码长度必须小于总长度
                if (SIConverter.TryInt(beginNum) >= (SIConverter.TryInt(clsNoSetStr) + SIConverter.TryInt(supBitStr)))
                {
                    if (num1 != null && SIConverter.TryInt(num1).ToString().Length >= SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr))
                        isNeed = true; /*需要截取流水码*/
                }
                if (num1 != null)
                {
                    int num = SIConverter.TryInt(num1) + SIConverter.TryInt(deciNumStr, 1);
                    int _needNum = SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr);
                    string _shengNo = num.ToString().PadLeft(_needNum, '0');
                    if (num.ToString().Length > _needNum)
                        _shengNo = (!isNeed) ? num.ToString().PadLeft(_needNum, '0') :
                           num.ToString().Substring(num.ToString().Length - _needNum, _needNum);
                    newNo = newClsNo + _shengNo;
                    querySql.Length = 0;
                    querySql.Append(" UPDATE t_bd_auto_subno SET num1=" + num.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                        querySql.Append(" AND auto_num=1");
                    else if (autoFlg == "subno")
                        querySql.Append(" AND auto_num=2");
                }
                else
                {
                    newNo = newClsNo + "1".PadLeft(SIConverter.TryInt(beginNum) - SIConverter.TryInt(clsNoSetStr) - SIConverter.TryInt(supBitStr), '0');
                    querySql.Length = 0;
                    if (autoFlg == "itemno") querySql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    else querySql.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                }
                // Unlike gd and cls, this branch does not stop when the counter write changes no
                // row.
                if (querySql.Length > 0)
                {
                    paramters = new SqlParameter[] { new SqlParameter("@item_clsno", SqlDbType.VarChar, 20) };
                    paramters[0].Value = newClsNo;
                    Repository.Database.ExecuteSqlCommand(querySql.ToString(), paramters);
                }
            }
            // Collision probes follow every branch. For item numbers with verify_plu "1", the last
            // digit is first replaced by an EAN check digit, after the counter has already been
            // advanced.
            querySql.Length = 0;
            if (autoFlg == "itemno")
            {
                if (GetSystemValByVarId("verify_plu", null) == "1")
                {
                    newNo = GetPLU(newNo);
                }
                querySql.Append(" SELECT MAX(item_no) FROM t_bd_item_info WHERE item_no = @item_no ");
            }
            else if (autoFlg == "subno")
            {
                querySql.Append(" SELECT MAX(item_subno) FROM t_bd_item_info WHERE item_subno = @item_no ");
            }
            paramters = new SqlParameter[] { new SqlParameter("@item_no", SqlDbType.VarChar, 20) };
            paramters[0].Value = newNo;
            // MAX over no matching rows returns a single NULL, so num2 is non-null only when the
            // candidate already exists.
            string num2 = Repository.Database.SqlQuery<string>(querySql.ToString(), paramters).FirstOrDefault();
            if (num2 != null)
            {
                if (num2.ToString().Length > 0)
                {
                    // newAutoFunc counts retries: "" becomes "1", and each nested call adds one.
                    // Every retry advances the counter again. Once the count passes 35, the method
                    // gives up with an empty string.
                    if (string.IsNullOrEmpty(newAutoFunc)) newAutoFunc = "1";
                    else newAutoFunc = (SIConverter.TryInt(newAutoFunc) + 1).ToString();
                    if (SIConverter.TryInt(newAutoFunc) <= 35)
                    {
                        newNo = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            querySql.Length = 0;
            // An item number must also not be an existing barcode in t_bd_item_barcode. A hit
            // retries under the same limit and continues this call's retry count.
            if (autoFlg == "itemno")
            {
                querySql.Append(" SELECT MAX(item_barcode) FROM t_bd_item_barcode WHERE item_barcode = @item_no ");
                paramters = new SqlParameter[] { new SqlParameter("@item_no", SqlDbType.VarChar, 20) };
                paramters[0].Value = newNo;
                string num3 = Repository.Database.SqlQuery<string>(querySql.ToString(), paramters).FirstOrDefault();
                if (num3 != null)
                {
                    if (num3.ToString().Length > 0)
                    {
                        if (string.IsNullOrEmpty(newAutoFunc)) newAutoFunc = "1";
                        else newAutoFunc = (SIConverter.TryInt(newAutoFunc) + 1).ToString();
                        if (SIConverter.TryInt(newAutoFunc) <= 35)
                        {
                            newNo = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }
            return newNo;
        }
        #endregion

        /// <summary>
        /// PLU验证
        /// </summary>
        /// <param name="itemno"></param>
        /// <returns></returns>
        private string GetPLU(string itemno)
        {
            // Only 8- and 13-character values are touched; any other length comes back unchanged.
            int itemlen = itemno.Length;
            if (itemlen != 8 && itemlen != 13)
                return itemno;
            try
            {
                // Convert.ToInt64 works only as a digit test. A non-numeric value throws, and the
                // catch returns it unchanged.
                Int64 newitemno = Convert.ToInt64(itemno);
                if (itemlen > 8)
                    itemlen = 12;
                else
                    itemlen = 7;
                // The last character is dropped and replaced with a computed EAN check digit, so a
                // wrong check digit already present is overwritten.
                itemno = itemno.Substring(0, itemlen);
                int temp = 0;
                int temp2 = 0;
                int temp3 = 0;
                // 前7码为奇数位，前12码为偶数位
                if (itemlen == 7)
                {
                    // EAN-8
                    temp += 3 * int.Parse(itemno.Substring(0, 1));
                    // EAN-8: digits at positions 0, 2, 4 and 6 are weighted 3, and positions 1, 3
                    // and 5 are weighted 1. Example "1234567x": 3×(1+3+5+7)=48 plus 2+4+6=12 gives
                    // 60.
                    for (int i = 1; i <= 3; i++)
                    {
                        temp += 3 * int.Parse(itemno.Substring(2 * i, 1));
                        temp2 += int.Parse(itemno.Substring(2 * i - 1, 1));
                    }
                }
                else
                {
                    // EAN-13
                    for (int i = 1; i <= 6; i++)
                    {
                        // EAN-13: positions 1, 3, … 11 are weighted 3 and positions 0, 2, … 10 are
                        // weighted 1. Example "123456789012x": 3×(2+4+6+8+0+2)=66 plus
                        // 1+3+5+7+9+1=26 gives 92.
                        temp += 3 * int.Parse(itemno.Substring(2 * i - 1, 1));
                        temp2 += int.Parse(itemno.Substring(2 * i - 2, 1));
                    }
                }
                // 奇数位求和数值 + 偶数位数加权和数值
                temp3 = temp + temp2;

                // 计算校验码
                temp = 10 - int.Parse(temp3.ToString().Substring(temp3.ToString().Length - 1, 1));
                // The check digit is 10 minus the last digit of the sum, with 10 written as 0. A
                // sum of 92 gives 8, so "1234567890120" becomes "1234567890128". A sum of 60 gives
                // 10, so the EAN-8 example becomes "12345670".
                if (temp == 10)
                {
                    itemno = itemno + "0";
                }
                else
                {
                    itemno = itemno + temp.ToString();
                }
                return itemno;
            }
            catch
            {
                return itemno;
            }
        }

        #region  获取汉字助记码
        /// <summary>
        /// 获取汉字助记码
        /// </summary>
        private string getZJMCode(string strchar)
        {
            // Starts empty, so a null or blank function result comes back as string.Empty, never
            // null.
            string zjmStr = string.Empty;
            // The query has no FROM clause. The trailing word sysobjects is only the alias of the
            // single result column.
            string query = "select top 1 dbo.f_get_zjm(@strchar)sysobjects";
            SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@strchar", SqlDbType.VarChar,100)};
            parameters[0].Value = strchar;

            string value = Repository.Database.SqlQuery<string>(query, parameters).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(value))
            {
                zjmStr = SIConverter.TryStr(value);
            }

            return zjmStr;
        }
        #endregion
    }
}
