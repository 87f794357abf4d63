/*
 * Sends a text message to each member of a batch through one of four configured SMS suppliers and
 * records the outcome. The constructor loads the supplier, credentials and base URL from system
 * settings once. Send(SMSInfo) appends the signature and uses replaceContent to fill each member's
 * placeholders. It then builds a supplier-specific query URL and hands it to Send(string), which
 * calls the supplier over HTTP and turns the reply into a code that the message-flow business
 * object checks. Failed members are collected, and for two suppliers InsertNewLog writes one flow
 * row for each member with a mobile; the supplier name held in sendSucpust steers every branch.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 短信发送方法类
    /// </summary>
    public class SMSAppService:ISMS
    {
        /// <summary>
        /// Settings are read only here or by a later explicit GetSetInfo call, so an instance keeps
        /// the supplier and credentials that were current when it was created.
        /// </summary>
        public SMSAppService()
        {
            _sysSetSrv = new SysSettingService();
            _rep = new EvmetorRepository();
            _mfb = new MSMessFlowBll();

            GetSetInfo();
        }

        /// <summary>
        /// 发送短信方法入口
        /// </summary>
        /// <param name="info">短信信息实体</param>
        /// <param name="msg">返回消息</param>
        /// <returns>发送成功返回true，否则返回false</returns>
        public bool Send(SMSInfo info, out string msg)
        {
            msg = string.Empty;

            //加【】，用友类的有双字节限制短信字数
            if (!string.IsNullOrEmpty(info.Loan))
            {
                // Only the supplier that answers in XML gets full-width brackets around the
                // signature; every other setting gets ASCII ones, e.g. a Loan of " Shop " becomes
                // "[Shop]".
                if (sendSucpust.Equals("久宁短信"))
                {
                    info.Loan = "【" + info.Loan.Trim() + "】";
                }
                else
                {
                    info.Loan = "[" + info.Loan.Trim() + "]";
                }
            }
           
            // Full-width brackets in the body become ASCII before the signature is appended, so
            // only the signature can keep full-width ones. Both info.Loan and info.Content are
            // overwritten on the caller's object, which holds the final text after the call.
            info.Content = info.Content.Replace('【', '[').Replace('】', ']') + info.Loan;

            string resultUrl = string.Empty; 
            string phoneNumber = string.Empty;
            string notSend = string.Empty;
            // The members whose send failed.
            List<SMSVipInfo> failed = new List<SMSVipInfo>();
            
            for (int i = 0; i < info.Vips.Count; i++)
            {
                SMSVipInfo vip = info.Vips[i];

                // phoneNumber holds the message text with this member's placeholders filled, not a
                // number; it goes into the content parameter, while the number comes from
                // vip.Mobile.
                phoneNumber = replaceContent(info.Content, vip.CardId);

                
                #region 用已知的公司发送短信，其它公司暂时未知

                // A member with an empty mobile is skipped, neither sent nor logged, and the
                // batch goes on.
                try
                {
                    //吉信通
                    if (sendSucpust.Equals("吉信通") && !string.IsNullOrEmpty(vip.Mobile))
                    {
                        // linkRef is used verbatim as the prefix, so the stored setting must
                        // already end where the query string starts. Every value here is
                        // URL-encoded as GB2312, and time is sent empty.
                        resultUrl = linkRef + "id=" + HttpUtility.UrlEncode(userId, Encoding.GetEncoding("gb2312"))
                                     + "&pwd=" + HttpUtility.UrlEncode(userPwd, Encoding.GetEncoding("gb2312"))
                                     + "&to=" + HttpUtility.UrlEncode(vip.Mobile, Encoding.GetEncoding("gb2312"))
                                     + "&content=" + HttpUtility.UrlEncode(phoneNumber, Encoding.GetEncoding("gb2312"))
                                     + "&time=";
                        // Every supplier records a failed send for the member.
                        if (!Send(resultUrl))
                        {
                            notSend = "1";
                            failed.Add(vip);
                        }
                    }
                    else if (sendSucpust.Equals("久宁短信") && !string.IsNullOrEmpty(vip.Mobile))
                    {
                        // The password sent is not userPwd itself but the MD5 of the UTF-8 bytes
                        // of userId followed by userPwd. BitConverter writes it as uppercase hex
                        // pairs joined by dashes, and removing the dashes leaves 32 hex digits;
                        // all parameters here are encoded as UTF-8.
                        MD5 md5 = new MD5CryptoServiceProvider();
                        byte[] resultMd5 = md5.ComputeHash(Encoding.UTF8.GetBytes(userId + userPwd));
                        string pass = BitConverter.ToString(resultMd5).Replace("-", "");
                        resultUrl = linkRef + "sn=" + HttpUtility.UrlEncode(userId, Encoding.GetEncoding("utf-8"))
                                     + "&pwd=" + HttpUtility.UrlEncode(pass , Encoding.GetEncoding("utf-8"))
                                     + "&mobile=" + HttpUtility.UrlEncode(vip.Mobile, Encoding.GetEncoding("utf-8"))
                                     + "&content=" + HttpUtility.UrlEncode(phoneNumber, Encoding.GetEncoding("utf-8"))
                                     + "&ext=&stime=&rrid=&msgfmt=";
                        if (!Send(resultUrl))
                        {
                            notSend = "1";
                            failed.Add(vip);
                        }
                    }
                    //三三得玖
                    else if (sendSucpust.Equals("三三得玖") && !string.IsNullOrEmpty(vip.Mobile))
                    {
                        // The user name is linkID and userId joined by a colon, and only the
                        // content is URL-encoded (GB2312); password and mobile go in raw.
                        resultUrl = linkRef + "username=" + linkID + ":" + userId + "&password=" + userPwd
                                     + "&from=001" + "&to=" + vip.Mobile 
                                     + "&content=" + HttpUtility.UrlEncode(phoneNumber, Encoding.GetEncoding("gb2312")) 
                                     + "&presendTime=";
                        if (!Send(resultUrl))
                        {
                            notSend = "1";
                            failed.Add(vip);
                        }
                    }
                    //快易通（行云）
                    else if (sendSucpust.Equals("快易通") && !string.IsNullOrEmpty(vip.Mobile))
                    {
                        // Same parameter names as the GB2312 id/pwd branch above, but only the
                        // content is encoded.
                        resultUrl = linkRef + "id=" + userId + "&pwd=" + userPwd
                                     + "&to=" + vip.Mobile 
                                     + "&content=" + HttpUtility.UrlEncode(phoneNumber, Encoding.GetEncoding("gb2312")) 
                                     + "&time=";
                        if (!Send(resultUrl))
                        {
                            notSend = "1";
                            failed.Add(vip);
                        }
                    }
                    else if (string.IsNullOrEmpty(vip.Mobile))
                    {
                        continue;
                    }
                    else
                    {
                        // Any other supplier value ends the whole batch at the first member with a
                        // mobile: members already sent stay sent, nothing is logged and the failed
                        // list is dropped.
                        msg = "请到<短信设置>功能中设置连接网址参数！";
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Send(string) catches its own errors, so this mostly catches failures in
                    // replaceContent or URL building; the batch stops there and nothing is logged.
                    msg = "发送失败，请检查网络连接是否通畅！";
                    return false;
                }
                #endregion
            }

            // Only these two suppliers are logged; after a failure each member is logged as "0"
            // or "1" by its own result.
            if (sendSucpust.Equals("吉信通") || sendSucpust.Equals("久宁短信"))
            {
                if (notSend == "1")
                {
                    // The "0" given here applies only to members in failed; see InsertNewLog.
                    InsertNewLog("0", info, failed);
                    msg = "短信部分发送失败：检测到服务器无法访问公网，此短信将会写到短信发送队列，由短信自动发送工具发送！";
                    return false;
                }
                else
                {
                    InsertNewLog("1", info);
                    return true;
                }
            }
              
            // Other suppliers report a failure when any send failed.
            if (notSend == "1")
            {
                msg = "短信部分发送失败，请检查网络连接是否通畅！";
                return false;
            }
            return true; 
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="url">连接网址</param>
        /// <returns>发送成功返回true，否则返回false</returns>
        public bool Send(string url)
        {
            // Stays 0 when the colon-prefixed supplier's reply starts with neither prefix, and 0
            // is then the code that gets checked.
            int result = 0;

            try
            {
                #region //吉信通，短信提示出错时无法正常显示，直接返回失败
                if (sendSucpust == "吉信通")
                {
                    // This supplier gets a POST with a 5-second timeout. Its body is the whole
                    // URL, host included, as GBK bytes, while the same URL with its query also
                    // serves as the request address.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = 5000;
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = Encoding.GetEncoding("GBK").GetBytes(url.ToString()).Length;
                    Stream myRequestStream = request.GetRequestStream();
                    myRequestStream.Write(Encoding.GetEncoding("GBK").GetBytes(url.ToString()), 0, Encoding.GetEncoding("GBK").GetBytes(url.ToString()).Length);
                    myRequestStream.Close();

                    //获取HTTPWebResponse（HTTP响应的类）

                    WebResponse response = request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream);
                    string result1 = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    response.Close();
                    // Only the text before the first '/' counts and it must parse as an integer or
                    // the send fails; a reply "100/..." yields result 100 for the check at the
                    // end.
                    string[] stringarr = result1.Split('/');
                    if (!int.TryParse(stringarr[0], out result))
                    {
                        return false;
                    }
                }
                #endregion

                #region //正常短信公司只需处理在url的返回的错误码
                else
                {
                    // The XML-answering supplier is called with a plain GET.
                    if (sendSucpust == "久宁短信")
                    {
                        //短信发送
                        WebRequest myRequest = WebRequest.Create(url);
                        WebResponse myResponse = myRequest.GetResponse();
                        Stream stream = myResponse.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                       
                        string result2 = "";
                        //解析xml
                        System.Xml.XmlDocument mydoc = new System.Xml.XmlDocument();
                        // With no resolver, LoadXml does not fetch external DTDs or entities that
                        // the reply refers to.
                        mydoc.XmlResolver = null;
                        mydoc.LoadXml(reader.ReadToEnd());

                        if (mydoc.HasChildNodes)
                        {
                            // Only the document's direct children are examined, so the code is the
                            // text of a top-level element named string; without one, result2 stays
                            // empty and that empty code is what getErrMsg judges.
                            System.Xml.XmlNodeList nodelist = mydoc.ChildNodes;
                            //处理根节点
                            foreach (System.Xml.XmlNode node in nodelist)
                            {
                                if (node.Name == "string")
                                {
                                    result2 = node.InnerText;
                                }
                            }
                        }
                        stream.Close();
                        reader.Close();

                        // This branch uses the string overload of getErrMsg and returns here,
                        // never reaching the integer check at the end.
                        if (string.IsNullOrEmpty(_mfb.getErrMsg(result2, sendSucpust)))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //三三得玖
                        WebRequest myRequest = WebRequest.Create(url);
                        WebResponse myResponse = myRequest.GetResponse();
                        Stream stream = myResponse.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        string result1 = reader.ReadToEnd();
                        reader.Close();
                        myResponse.Close();
                        // Example: "OK:12345" splits to a single item, matches "OK:" and is mapped
                        // to code 200, which is then checked like any numeric code.
                        string[] stringarr = result1.Split('/');
                        if (sendSucpust == "三三得玖")
                        {
                            if (stringarr[0].StartsWith("ERROR:"))
                            {
                                return false;
                            }
                            else if (stringarr[0].StartsWith("OK:"))
                            {
                                result = 200;
                            }
                        }
                        else
                        {
                            // Remaining suppliers reply with a leading integer, parsed as in the
                            // POST branch.
                            if (!int.TryParse(stringarr[0], out result))
                            {
                                return false;
                            }
                        }
                    }
                }

                #endregion

                // An empty or null message from getErrMsg for this code and supplier means
                // success; any text means failure.
                string strErr = _mfb.getErrMsg(result, sendSucpust);
                if (string.IsNullOrEmpty(strErr))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                // Timeouts, HTTP errors and malformed XML all end here as a plain failure for this
                // one member.
                return false;
            }
        }

        /// <summary>
        /// 获取设置信息
        /// </summary>
        public void GetSetInfo()
        {
            // The first four settings pass null as the second argument and the last two pass an
            // empty string; linkID is read by only one supplier branch.
            sendSucpust = _sysSetSrv.GetSystemValByVarId("mess_supplier", null, true);//供应商
            userId = _sysSetSrv.GetSystemValByVarId("link_net_user", null, true);//用户名
            userPwd = _sysSetSrv.GetSystemValByVarId("link_net_pass", null, true);//密码
            userEnd = _sysSetSrv.GetSystemValByVarId("link_net_messname", null, true);//短信结尾
            linkID = _sysSetSrv.GetSystemValByVarId("link_net_id", "", true);//帐号
            linkRef = _sysSetSrv.GetSystemValByVarId("link_net_ref", "", true);//连接网址
        }

        /// <summary>
        /// 替换内容
        /// </summary>
        /// <param name="content"></param>
        /// <param name="card_id"></param>
        /// <returns></returns>
        public string replaceContent(string content, string card_id)
        {
            //#cust
            string strSql = string.Empty;
            // Each placeholder found costs its own query on t_rm_vip_info by card_id, which is
            // passed for {0}. If no row matches, #cust and #sex stay in the text as typed, while
            // #vip_grade is always replaced or removed.
            if (content.Contains("#cust"))
            {
                strSql = "select vip_name from t_rm_vip_info where card_id = {0}";
                IEnumerable<string> names = _rep.Database.SqlQuery<string>(strSql, card_id);
                if (names.Count() > 0)
                {
                    content = content.Replace("#cust", names.First());
                }
            }

            //#sex
            if (content.Contains("#sex"))
            {
                strSql = "select vip_sex from t_rm_vip_info where card_id = {0}";
                IEnumerable<string> sexs = _rep.Database.SqlQuery<string>(strSql, card_id);
                if (sexs.Count() > 0)
                {
                    // A stored sex of 男 gives 先生, and any other value, including null, gives 女士;
                    // so "#cust#sex, hi" for such a member yields "<name>先生, hi".
                    if ("男".Equals(sexs.First())) content = content.Replace("#sex", "先生");
                    else content = content.Replace("#sex", "女士");
                }
            }

            //#vip_grade
            if (content.Contains("#vip_grade"))
            {
                // The left join keeps the member when the card type has no type row, and isnull
                // turns the missing name into an empty string, which the check below treats like
                // no row.
                strSql = @"select isnull(b.[type_name],'') as vip_grade  from t_rm_vip_info a left join t_rm_vip_type b on a.card_type=b.[type_id] 
                        where  a.card_id={0} ";
                IEnumerable<string> vip_grades = _rep.Database.SqlQuery<string>(strSql, card_id);
                if (vip_grades.Count() > 0 && (!string.IsNullOrEmpty(vip_grades.First())))
                {
                    content = content.Replace("#vip_grade", vip_grades.First());
                }
                else
                {
                    content = content.Replace("#vip_grade", string.Empty);
                }
            }
            return content;
        }

        /// <summary>
        /// 新增短信日志
        /// </summary>
        /// <param name="region">短信发送布尔值</param>
        /// <param name="info">短信信息实体</param>
        public void InsertNewLog(string region,SMSInfo info, List<SMSVipInfo> failed = null)
        {
            // Members without a mobile are skipped, matching the members that Send never tried.
            foreach (var vip in info.Vips.Where(v => !string.IsNullOrEmpty(v.Mobile)))
            {
                t_ms_mess_flow model = new t_ms_mess_flow();
                model.memo = info.Title;

                // The body is rendered again for each member, so the placeholder queries that Send
                // already ran are repeated.
                model.mess = replaceContent(info.Content, vip.CardId) ;

                model.mobile = vip.Mobile;
                // "1" marks a message as sent and "0" as queued for the later resend named in the
                // failure message. With a failed list, only its members get region; the others "1".
                model.region = failed == null || failed.Contains(vip) ? region : "1";
                model.send_date = Convert.ToDateTime(DateTime.Now);
                model.oper_date = Convert.ToDateTime(DateTime.Now);
                model.oper_id = info.OperId;
                model.cust_name = vip.VipName;
                model.card_id = vip.CardId;

                _rep.t_ms_mess_flow.Add(model);
                // Save runs after each Add, so every member is committed on its own; an exception
                // part-way leaves the earlier rows saved.
                _rep.Save();
            }
        }

        #region 属性

        ISysSettingService _sysSetSrv;
        EvmetorRepository _rep;
        MSMessFlowBll _mfb;
        /// <summary>
        /// Supplier name from mess_supplier; every supplier branch in both Send overloads compares
        /// against it.
        /// </summary>
        string sendSucpust = "";
        string userId = "";
        string userPwd = "";
        string userEnd = "";
        string linkID = "";
        /// <summary>
        /// Base URL that each supplier's query string is appended to.
        /// </summary>
        string linkRef = "";
#endregion
    }
}
