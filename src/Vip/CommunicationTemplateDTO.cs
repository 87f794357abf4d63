/*
 * Holds seven template values as a plain data object derived from BaseEntityDTO. Each property
 * only reads or writes its private backing field, with no validation or conversion, so callers
 * decide which values are acceptable.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CommunicationTemplateDTO : EVMETOR.ESHOP5.Application.Core.BaseEntityDTO
    {
        private string _model_no;
        public string model_no { get { return this._model_no; } set { this._model_no = value; } }
        private string _model_name;
        public string model_name { get { return this._model_name; } set { this._model_name = value; } }
        private string _memo;
        public string memo { get { return this._memo; } set { this._memo = value; } }
        private string _talk_type;
        public string talk_type { get { return this._talk_type; } set { this._talk_type = value; } }
        /// <summary>
        /// This value is nullable, so an unset value stays null and is distinct from zero. No range
        /// is enforced, so negative numbers are stored as given.
        /// </summary>
        private int? _valid_days;
        public int? valid_days { get { return this._valid_days; } set { this._valid_days = value; } }
        private string _status;
        public string status { get { return this._status; } set { this._status = value; } }
        private string _talk_content;
        public string talk_content { get { return this._talk_content; } set { this._talk_content = value; } }
    }
}
