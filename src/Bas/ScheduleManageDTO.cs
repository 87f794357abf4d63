/*
 * Row shape for one technician's class on one day, returned by LoadTechnicianClass and accepted by
 * the save methods. Ids and date are nullable because the week query's left join also returns
 * technicians without entries. A null or zero flow_id leads to an insert.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ScheduleManageDTO
    {
        private Decimal? _flow_id;
        private String _technician_no;
        private DateTime? _cla_date;
        private decimal? _class_id;
        private String _class_name;
        private String _cla_week;
        private String _technician_name;
        /// <summary>
        /// Copied unchanged onto the entity by CreateEntity.
        /// </summary>
        private byte[] _time_stamp;
        public decimal? flow_id { get { return _flow_id; } set { _flow_id = value; } }
        public String technician_no { get { return _technician_no; } set { _technician_no = value; } }
        public DateTime? cla_date { get { return _cla_date; } set { _cla_date = value; } }
        public decimal? class_id { get { return _class_id; } set { _class_id = value; } }
        public String class_name { get { return _class_name; } set { _class_name = value; } }
        public String cla_week { get { return _cla_week; } set { _cla_week = value; } }
        public String technician_name { get { return _technician_name; } set { _technician_name = value; } }
        public byte[] time_stamp { get { return _time_stamp; } set { _time_stamp = value; } }
    }
}
