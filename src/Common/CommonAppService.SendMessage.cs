/*
 * Sends SMS messages through one of two HTTP gateways chosen by a system-settings row, and also
 * holds small helpers: a JSON summary of settings, a mobile-binding check, cert-bag queries,
 * byte-length string helpers and a raw SQL query for PX sheets. SendMessageByJxt reads the
 * "mess_supplier" row and dispatches to SendMessageByJN or SendMessageByJxt1. Each of those reads
 * the gateway URL, account, password and signature from t_sys_system rows, builds a GET query
 * string and reads the reply through getErrMsgByJN or getErrMsg. Every settings read goes through
 * the shared Repository, and the class keeps no state of its own between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Text;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Entity;
using System.IO;
using System.Net;
using System.Data.SqlClient;
using System.Data;
using Gma.QrCodeNet.Encoding;
using System.Drawing;
using Newtonsoft.Json;
using System.Web;
using EVMETOR.ISHOP4.BLL.Controllers;
using System.Xml;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 发短信（有判断）
        /// </summary>
        /// <returns></returns>
        public bool SendMessageByJxt(string content, string tel, out string errorMessage)
        {
            // flag starts true, so when no "mess_supplier" row exists the method returns true with
            // an empty errorMessage and sends nothing.
            bool flag = true;

            try
            {
                errorMessage = "";
                // Only the first matching row is used; any further row with the same key is
                // ignored.
                var ent = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));
                t_sys_system sys = ent.FirstOrDefault();//短信服务商
                if (sys != null)
                {
                    string messageSupplier = sys.sys_var_value;
                    // The stored value must equal one of the two literal supplier names exactly;
                    // any other value, including one with extra spaces, falls through to the "not
                    // found" error.
                    if (messageSupplier.Equals("吉信通"))
                    {
                        flag = SendMessageByJxt1(messageSupplier, content, tel, out errorMessage);
                    }
                    else if (messageSupplier.Equals("久宁短信"))
                    {
                        flag = SendMessageByJN(messageSupplier, content, tel, out errorMessage);
                    }
                    else
                    {
                        errorMessage = "未找到对应短信接口";
                        flag = false;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is rethrown, so the caller gets the exception and not a false
                // result.
                flag = false;
                throw;
            }
            return flag;
        }

        #region 久宁短信

        /// <summary>
        /// 发短信
        /// </summary>
        /// <param name="messageSend">短信服务商名称</param>
        /// <param name="content">短信内容</param>
        /// <param name="tel">手机号</param>
        /// <param name="errorMessage">短信发送错误信息</param>
        /// <returns></returns>
        public bool SendMessageByJN(string messageSend, string content, string tel, out string errorMessage)
        {
            // The checks run in the order content, phone, supplier name; the first one that fails
            // sets errorMessage and returns false before any database or network access.
            if (string.IsNullOrEmpty(content))
            {
                errorMessage = "发送内容不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(tel))
            {
                errorMessage = "手机号不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(messageSend))
            {
                errorMessage = "短信服务商不能为空，请到<后台管理系统》短信设置>功能中设置连接网址参数！";
                return false;
            }
            //发短信
            var ent = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));
            // All four settings rows are required: if FirstOrDefault returns null for any of them,
            // reading sys_var_value below throws, and nothing here catches it.
            t_sys_system sys = ent.FirstOrDefault();
            var entConnCount = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));//短信账号
            var entConnPass = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));//短信密码
            var entConnName = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));//短信签名
            // sysConnPass holds the link_net_user row and sysConnCount holds the link_net_pass
            // row, so userID below is the account and pwd is the password.
            t_sys_system sysConnPass = entConnCount.FirstOrDefault();
            t_sys_system sysConnCount = entConnPass.FirstOrDefault();
            t_sys_system sysConnName = entConnName.FirstOrDefault();
            string userID = sysConnPass.sys_var_value; //用户名
            string pwd = sysConnCount.sys_var_value; //密码
            // The signature is wrapped in full-width brackets and appended at the end; content
            // "Hi" with signature "Shop" is sent as "Hi【Shop】".
            string SignName = "【" + sysConnName.sys_var_value + "】";
            string messSend = sys.sys_var_value;
            // Full-width brackets in the body become ASCII ones before the signature is added, so
            // the signature's pair is the only full-width pair in the sent text.
            content = content.Replace('【', '[').Replace('】', ']');
            content = content + SignName;
            string dataUrl = "";     //URL地址
            //短信发送平台 为久宁
            //计算pwd(账号密码的32位MD5)
            string md5UserPass = GetMd5(userID + pwd).ToUpper();
            // rrid is a 16-character string of random digits; Next(0,9) excludes 9, so each digit
            // is 0 to 8. The success check below compares the reply with this value.
            string rrid = "";
            Random rd = new Random();
            for(int i=0; i<16; i++)
            {
                rrid += rd.Next(0,9);
            }
            // The stored link_net_ref value is used as the URL prefix unchanged, so it must
            // already end in "?" or "&" for "sn=" to attach as a parameter; values are UTF-8
            // URL-encoded, rrid is digits only, and ext, stime and msgfmt are sent empty.
            dataUrl = messSend + "sn=" + HttpUtility.UrlEncode(userID, Encoding.GetEncoding("utf-8"))
                    + "&pwd=" + HttpUtility.UrlEncode(md5UserPass, Encoding.GetEncoding("utf-8"))
                    + "&mobile=" + HttpUtility.UrlEncode(tel, Encoding.GetEncoding("utf-8"))
                    + "&content=" + HttpUtility.UrlEncode(content, Encoding.GetEncoding("utf-8"))
                    + "&ext=&stime=&rrid=" + rrid+ "&msgfmt=";

            // GetResponse performs a synchronous request; network and HTTP errors throw
            // WebException, which propagates to the caller.
            WebRequest wReq = WebRequest.Create(dataUrl);
            //响应信息
            WebResponse wResp = wReq.GetResponse();
            Stream stream = wResp.GetResponseStream();
            if (stream != null)
            {
                //响应信息流
                StreamReader reader = new StreamReader(stream);
                string result = "";
                // With XmlResolver set to null the parser does not fetch external resources while
                // loading the reply.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(reader.ReadToEnd());
                // Only the document's direct children are scanned for an element named "string",
                // so result stays "" when the reply's root has another name.
                if (doc.HasChildNodes)
                {
                    foreach (XmlNode node in doc.ChildNodes)
                    {
                        if (node.Name == "string")
                        {
                            result = node.InnerText;
                        }
                    }
                }
                stream.Close();
                reader.Close();
                // Success requires exact equality with the submitted rrid; any other reply,
                // including an empty one, is a failure described by getErrMsgByJN.
                if (result == rrid)//返回结果与提交时的ID相同为发送成功，否则发送失败
                {
                    errorMessage = "短信发送成功！";
                    return true;
                }
                else
                {
                    // An empty result maps to an empty description, so the message then reads
                    // "短信发送失败：！".
                    errorMessage = "短信发送失败：" + getErrMsgByJN(result) + "！";
                    return false;
                }
            }
            else
            {
                errorMessage = "短信发送失败！";
                return false;
            }

        }
        /// <summary>
        /// 久宁返回结果所对应的错误信息
        /// </summary>
        /// <param name="result">返回值</param>
        /// <returns></returns>
        private string getErrMsgByJN(string result)
        {
            string errMsg = string.Empty;
            // Codes are matched as exact strings, so an unlisted code or one with surrounding
            // whitespace gets the default network-problem text.
            switch (result)
            {
                case "":
                    errMsg = "";
                    break;
                case "-2":
                    errMsg = "帐号/密码不正确";
                    break;
                case "-4":
                    errMsg = "余额不足支持本次发送";
                    break;
                case "-5":
                    errMsg = "数据格式错误";
                    break;
                case "-6":
                    errMsg = "参数有误";
                    break;
                case "-7":
                    errMsg = "权限受限";
                    break;
                case "-8":
                    errMsg = "流量控制错误";
                    break;
                case "-9":
                    errMsg = "扩展码权限错误";
                    break;
                case "-10":
                    errMsg = "内容长度长";
                    break;
                case "-11":
                    errMsg = "内部数据库错误";
                    break;
                case "-12":
                    errMsg = "序列号状态错误";
                    break;
                case "-14":
                    errMsg = "服务器写文件失败";
                    break;
                case "-17":
                    errMsg = "没有权限";
                    break;
                case "-19":
                    errMsg = "禁止同时使用多个接口地址";
                    break;
                case "-20":
                    errMsg = "相同手机号，相同内容重复提交";
                    break;
                case "-22":
                    errMsg = "Ip鉴权失败";
                    break;
                case "-23":
                    errMsg = "缓存无此序列号信息";
                    break;
                case "-601":
                    errMsg = "序列号为空，参数错误";
                    break;
                case "-602":
                    errMsg = "序列号格式错误，参数错误";
                    break;
                case "-603":
                    errMsg = "密码为空，参数错误";
                    break;
                case "-604":
                    errMsg = "手机号码为空，参数错误";
                    break;
                case "-605":
                    errMsg = "内容为空，参数错误";
                    break;
                case "-606":
                    errMsg = "ext长度大于9，参数错误";
                    break;
                case "-607":
                    errMsg = "参数错误 扩展码非数字";
                    break;
                case "-608":
                    errMsg = "参数错误 定时时间非日期格式";
                    break;
                case "-609":
                    errMsg = "rrid长度大于18,参数错误";
                    break;
                case "-610":
                    errMsg = "参数错误 rrid非数字";
                    break;
                case "-611":
                    errMsg = "参数错误 内容编码不符合规范";
                    break;
                case "-623":
                    errMsg = "手机个数与内容个数不匹配";
                    break;
                case "-624":
                    errMsg = "扩展个数与手机个数数";
                    break;
                case "-625":
                    errMsg = "定时时间个数与手机个数数不匹配";
                    break;
                case "-626":
                    errMsg = "rrid个数与手机个数数不匹配";
                    break;
                default:
                    errMsg = "可能是网络问题";
                    break;
            }
            return errMsg;
        }
        /// <summary>
        /// 使用MD5加密字符串
        /// </summary>
        /// <param name="source">原始字符串</param>
        /// <returns>MD5加密后的字符串</returns>
        public string GetMd5(string source)
        {
            try
            {
                // ComputeHash runs over the UTF-8 bytes; BitConverter.ToString gives uppercase
                // pairs joined by dashes, e.g. bytes 0x0F,0xA1 give "0F-A1", and removing the
                // dashes leaves a 32-character hex string.
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] bytOut = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                string strOut = BitConverter.ToString(bytOut).Replace("-", "");  // 去除"-";
                return strOut;
            }
            catch (Exception)
            {
                // Any exception, such as a null source, yields "0" instead of propagating.
                return "0";
            }
        }
        #endregion

        #region 吉信通

        /// <summary>
        /// 发短信
        /// </summary>
        /// <param name="messageSend">短信服务商名称</param>
        /// <param name="content">短信内容</param>
        /// <param name="tel">手机号</param>
        /// <param name="errorMessage">短信发送错误信息</param>
        /// <returns></returns>
        public bool SendMessageByJxt1(string messageSend, string content, string tel, out string errorMessage)
        {
            // Validation matches SendMessageByJN: content, then phone, then supplier name, each
            // returning false before any database or network access.
            if (string.IsNullOrEmpty(content))
            {
                errorMessage = "发送内容不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(tel))
            {
                errorMessage = "手机号不能为空！";
                return false;
            }
            if (string.IsNullOrEmpty(messageSend))
            {
                errorMessage = "短信服务商不能为空，请到<后台管理系统》短信设置>功能中设置连接网址参数！";
                return false;
            }
            //发短信
            var ent = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));

            t_sys_system sys = ent.FirstOrDefault();
            var entConnCount = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));//吉信通账号
            var entConnPass = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));//吉信通密码
            var entConnName = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));//短信签名
            t_sys_system sysConnPass = entConnCount.FirstOrDefault();
            t_sys_system sysConnCount = entConnPass.FirstOrDefault();
            t_sys_system sysConnName = entConnName.FirstOrDefault();
            string userID = sysConnPass.sys_var_value; //用户名
            string pwd = sysConnCount.sys_var_value; //密码
            // This gateway's signature uses ASCII square brackets, and the body is otherwise sent
            // unchanged.
            string SignName = "[" + sysConnName.sys_var_value + "]";
            string messSend = sys.sys_var_value;
            content = content + SignName;
            string dataUrl = "";     //URL地址


            // Parameters are URL-encoded as GB2312 here, the password is sent as stored without
            // hashing, and time is sent empty; the prefix must already end in "?" or "&".
            dataUrl = messSend + "id=" + HttpUtility.UrlEncode(userID, Encoding.GetEncoding("gb2312"))
                    + "&pwd=" + HttpUtility.UrlEncode(pwd, Encoding.GetEncoding("gb2312"))
                    + "&to=" + HttpUtility.UrlEncode(tel, Encoding.GetEncoding("gb2312"))
                    + "&content=" + HttpUtility.UrlEncode(content, Encoding.GetEncoding("gb2312"))
                    + "&time=";

            //声明一个WebRequest对象
            WebRequest wReq = WebRequest.Create(dataUrl);
            //响应信息
            WebResponse wResp = wReq.GetResponse();
            Stream stream = wResp.GetResponseStream();
            if (stream != null)
            {
                //响应信息流
                StreamReader reader = new StreamReader(stream);
                // The reply is plain text whose first '/'-separated segment is the status, e.g.
                // "000/123" splits into "000" and "123"; Split always returns at least one
                // element, so index 0 exists even for an empty reply.
                string result = reader.ReadToEnd();
                string[] returnstrings = result.Split('/');
                stream.Close();
                reader.Close();

                // The raw reply is logged before it is interpreted, whatever its status.
                Logger.Info("  返回结果：" + result);

                if (returnstrings[0] != "000")
                {
                    // Any first segment other than "000" is a failure; its converted code is
                    // described by getErrMsg.
                    errorMessage = "短信发送失败：" + getErrMsg(SIString.TryInt(returnstrings[0])) + "！";
                    return false;
                }
                else
                {
                    // For "000", success is reported only when getErrMsg returns an empty string,
                    // which it does for code 0; any other code gives a failure with its text.
                    string strRescode = getErrMsg(SIString.TryInt(returnstrings[0]));
                    if (string.IsNullOrEmpty(strRescode))
                    {
                        errorMessage = "短信发送成功！";
                        return true;
                    }
                    else
                    {
                        errorMessage = "短信发送失败！" + strRescode;
                        return false;
                    }
                }
            }
            else
            {
                errorMessage = "短信发送失败，发生无返回值！";
                return false;
            }

        }

        private string getErrMsg(int result)
        {
            string errMsg = string.Empty;

            // 0 maps to an empty string, which SendMessageByJxt1 treats as success; numbers not
            // listed get the default network-problem text.
            switch (result)
            {
                case 0:
                    errMsg = "";
                    break;
                case -1:
                    errMsg = "当前账号余额不足";
                    break;
                case -2:
                    errMsg = "当前用户ID错误";
                    break;
                case -3:
                    errMsg = "当前密码错误";
                    break;

                case -4:
                    errMsg = "参数不够或参数内容的类型错误";
                    break;
                case -5:
                    errMsg = "手机号码格式不对";
                    break;
                case -6:
                    errMsg = "短信内容编码不对";
                    break;
                case -7:
                    errMsg = "短信内容含有敏感字符";
                    break;
                case -8:
                    errMsg = "无接收数据";
                    break;
                case -9:
                    errMsg = "系统维护中..";
                    break;
                case -10:
                    errMsg = "手机号码数量超长（100个/次 超100个请自行做循环）";
                    break;
                case -11:
                    errMsg = "短信内容超长（70个字符）";
                    break;
                case -12:
                    errMsg = "其它错误";
                    break;
                case -110:
                    errMsg = "IP被限制";
                    break;
                default:
                    errMsg = "可能是网络问题";
                    break;
            }
            return errMsg;
        }
        #endregion



        public string AutoPagload()
        {
            // These defaults are returned whenever the matching settings row is missing.
            string tradeVersions = "1";
            string isAccessible = "0";
            string isFaceUse = "0";

            var ent = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("vafunc_19"));
            t_sys_system sys = ent.FirstOrDefault();

            // isAccessible depends only on whether a "vafunc_19" row exists, not on its value.
            if (sys != null)
            {
                isAccessible = "1";
            }

            var ent1 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("is_UseFace"));
            t_sys_system sys1 = ent1.FirstOrDefault();

            if (sys1 != null)
            {
                isFaceUse = sys1.sys_var_value;
            }

            var ent2 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("TradeVersions"));
            t_sys_system sys2 = ent2.FirstOrDefault();

            if (sys2 != null)
            {
                tradeVersions = sys2.sys_var_value;
            }

            // Values are inserted verbatim between quotes; with no rows present the result is
            // {"tradeVersions":"1","isAccessible":"0","isFaceUse":"0"}.
            string result = "{\"tradeVersions\":\"" + tradeVersions + "\",\"isAccessible\":\"" + isAccessible + "\",\"isFaceUse\":\"" + isFaceUse + "\"}";

            return result;
        }

        public bool IsBindMobile(string phone)
        {            
            var vipOpenIds = from t1 in Repository.t_rm_vip_info
                    where (t1.mobile.Equals(phone) && !string.IsNullOrEmpty(t1.openid))
                    select t1.openid;
            // This half does not filter by phone, so any operator with Decision_Flag "1" and an
            // openid makes the method return true for every phone number.
            var operatorOpenIds = from t2 in Repository.t_sys_operator
                    where (t2.Decision_Flag.Equals("1") && !string.IsNullOrEmpty(t2.openid))
                    select t2.openid;
            // Union removes duplicates, and the whole query runs once at FirstOrDefault; with no
            // openid on either side the result is null and the method returns false.
            var qc=vipOpenIds.Union(operatorOpenIds);
            var result = qc.FirstOrDefault();
            if (!string.IsNullOrEmpty(result))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 会员账户卷包查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<CertBagDTO> QueryCertBagById(string id)
        {
            // A null id throws on Trim, and a blank id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            //公共查询条件
            var queries = new List<Expression<Func<t_vip_certbags_set, bool>>>();

            // Contains is a substring match, so id "01" also matches "A015"; unlike QueryCertBags,
            // status is not filtered.
            queries.Add(t => t.certbags_id.Contains(id.Trim()));

            var tEntities = Repository.t_vip_certbags_set.Select(o => o);
            // Each expression in the list narrows the query with another Where, so all of them
            // must hold.
            foreach (Expression<Func<t_vip_certbags_set, bool>> query in queries)
            {
                tEntities = tEntities.Where(query);
            }
            // Results are ordered by certbags_id and projected to CertBagDTO inside the query, so
            // only the three mapped fields are read.
            var result = tEntities.OrderBy(e => e.certbags_id)
                .Select<t_vip_certbags_set, CertBagDTO>(e => new CertBagDTO
                     {
                         id = e.certbags_id ,
                         name = e.certbags_name ,
                         price = e.certbags_price
                    });
            return result.ToList();
        }


        public List<CertBagDTO> QueryCertBags(string query, int? pageIndex, int? pageSize, out int total)
        {
            //公共查询条件
            var queries = new List<Expression<Func<t_vip_certbags_set, bool>>>();
            // A null query throws on Trim; a blank one adds no text filter, leaving only the
            // status condition.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Matches rows whose id or name contains the trimmed search text.
                queries.Add(e => e.certbags_id.Contains(query.Trim()) ||
                                 e.certbags_name.Contains(query.Trim()));
            }
            // Only rows with status "0" are returned, whatever the search text.
            queries.Add(e => "0".Equals(e.status));

            // Ordering by certbags_id, paging and the total count are handed to Repository.Query
            // with these conditions.
            var entities = Repository.Query<t_vip_certbags_set, string>(queries, e => e.certbags_id, true, pageIndex, pageSize, out total);
            var result = entities
                .Select<t_vip_certbags_set, CertBagDTO>(e => new CertBagDTO
                {
                    id = e.certbags_id,
                    name = e.certbags_name,
                    price = e.certbags_price
                });
            return result.ToList();
        }

        public int StrLength(string inputString)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            int tempLen = 0;
            // ASCIIEncoding turns each non-ASCII character into '?' (63), which counts 2 and every
            // other byte counts 1; "ab中" gives 4, and a literal '?' in the input also counts 2.
            byte[] s = ascii.GetBytes(inputString);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == 63)
                    tempLen += 2;
                else
                    tempLen += 1;
            }
            return tempLen;
        }

        public string SubStr(string toSub, int startIndex, int length)
        {
            // Encoding.Default is the system's ANSI code page, so startIndex and length are byte
            // offsets, not character offsets; a range past the end throws
            // ArgumentOutOfRangeException.
            byte[] bytes = Encoding.Default.GetBytes(toSub);
            string result = Encoding.Default.GetString(bytes, startIndex, length);
            return result;
        }
        /// <summary>
        /// 查询已审核的PX单
        /// </summary>
        /// <returns></returns>
        public List<PXOrderDTO> MQueryPxSheet(Dictionary<string, string> dic)
        {
            List<PXOrderDTO> results = new List<PXOrderDTO>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select sheet_no from t_pc_price_flow_master where trans_no='PX' AND approve_flag='1' ");
            // A missing "searchVal" key throws KeyNotFoundException, while a null value becomes
            // "".
            string searchVal = dic["searchVal"] == null ? "" : dic["searchVal"].ToString();
            // Style 120 gives "yyyy-mm-dd hh:mi:ss" and nvarchar(10) keeps only the date, so
            // sheets dated up to and including today pass, e.g. "2020-01-05" <= "2020-01-06".
            strSql.Append("and CONVERT(nvarchar(10),oper_date,120)<=CONVERT(nvarchar(10),GETDATE(),120) ");
            if (!string.IsNullOrEmpty(searchVal))
            {
                // Emptiness is checked before trimming, so "  " adds the clause and the pattern
                // "%%" then matches every sheet.
                strSql.Append(" and sheet_no like @searchVal ");
            }
            strSql.Append(" order by sheet_no desc ");
            //准备参数
            List<SqlParameter> paraValues = new List<SqlParameter>();
            // The parameter is added even when the LIKE clause is absent, where it is simply
            // unreferenced.
            paraValues.Add(new SqlParameter("@searchVal", "%" + searchVal.Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            // SqlQuery maps the sheet_no column to the PXOrderDTO property of the same name.
            results = Repository.Database.SqlQuery<PXOrderDTO>(strSql.ToString(), paraValues.ToArray()).ToList();
            return results;
        }
    }
}
