/*
 * Schedule class data passed to and from the service: id, name, owning branch number and name,
 * deletion flag and a list of time strings, each held in a backing field behind pass-through
 * accessors.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ScheduleDefineDTO : BaseEntityDTO
    {

        public ScheduleDefineDTO()
        { }

        private Decimal _flow_id;
        private String _class_name;
        private String _branch_no;
        private String _branch_name;
        private String _class_del;
        /// <summary>
        /// Starts null, since the empty constructor sets no defaults, so readers must handle a
        /// missing list.
        /// </summary>
        private List<string> _ui_time;

        public Decimal flow_id
        {
            get => _flow_id;
            set => _flow_id = value;
        }
        public String class_name
        {
            get => _class_name;
            set => _class_name = value;
        }
        public String branch_no
        {
            get => _branch_no;
            set => _branch_no = value;
        }

        public String branch_name
        {
            get => _branch_name;
            set => _branch_name = value;
        }
        public String class_del
        {
            get => _class_del;
            set => _class_del = value;
        }
        public List<string> ui_time
        {
            get => _ui_time;
            set => _ui_time = value;
        }
    }
}
