/*
 * Defines a request that sends second-level function-key rows for a branch, plus the rm_function
 * row type it carries. The branch appears twice: once as branchNo on the request, and again as
 * branch_no on each row. Nothing here reconciles the two, so the rows may name different branches
 * than the request. All members are plain stored strings or the list, with no checks on ids, key
 * bindings or flags.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// RmFunctionKeyRequest
    /// </summary>
    public class RmFunctionKeyRequest : ApiRequest
    {
        private List<rm_function> _rm_function;

        private string _branchNo;

        /// <summary>
        /// Null until assigned, and duplicate func_id or pos_key values are not rejected here.
        /// </summary>
        public List<rm_function> listFunctionkey
        {
            get
            {
                return this._rm_function;
            }
            set
            {
                this._rm_function = value;
            }
        }


        /// <summary>
        /// branchNo
        /// </summary>
        public string branchNo
        {
            // Request-level branch, set independently of the per-row branch_no values.
            get
            {
                return this._branchNo;
            }
            set
            {
                this._branchNo = value;
            }
        }
    }

    /// <summary>
    /// 二级功能键表
    /// </summary>
    public class rm_function
    {
        /// <summary>
        /// One function-key row. Every field is a string, including type and flag, so no
        /// enumeration limits their values.
        /// </summary>
        private string _func_id;
        private string _func_name;
        private string _func_udname;
        private string _pos_key;
        private string _flag;
        private string _type;
        private string _memo;
        private string _other1;

        private string _branch_no;

        /// <summary>
        /// 功能代码
        /// </summary>
        public string func_id
        {
            get
            {
                return _func_id;
            }
            set
            {
                _func_id = value;
            }
        }
        /// <summary>
        /// 功能名称
        /// </summary>
        public string func_name
        {
            // Stored independently of func_udname, which is a separate string field.
            get
            {
                return _func_name;
            }
            set
            {
                _func_name = value;
            }
        }

        /// <summary>
        /// 心摘
        /// </summary>
        public string func_udname
        {
            get
            {
                return _func_udname;
            }
            set
            {
                _func_udname = value;
            }
        }


        /// <summary>
        /// 快捷键
        /// </summary>
        public string pos_key
        {
            // The key binding is free text. Two rows can carry the same key without any error from
            // this class.
            get
            {
                return _pos_key;
            }
            set
            {
                _pos_key = value;
            }
        }

        /// <summary>
        /// 备用功能键标志
        /// </summary>
        public string flag
        {
            // A string flag whose allowed values are not set in this class.
            get
            {
                return _flag;
            }
            set
            {
                _flag = value;
            }
        }
        /// <summary>
        /// 功能类型
        /// </summary>
        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
            }
        }
        /// <summary>
        /// 其他
        /// </summary>
        public string other1
        {
            // Generic extra field stored as given. Its content is up to the sender.
            get
            {
                return _other1;
            }
            set
            {
                _other1 = value;
            }
        }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no
        {
            // Per-row branch that can differ from the enclosing request's branchNo, since neither
            // is checked against the other.
            get
            {
                return this._branch_no;
            }
            set
            {
                this._branch_no = value;
            }
        }
    }
}
