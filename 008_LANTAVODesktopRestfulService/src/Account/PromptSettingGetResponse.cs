/*
 * Response extending ResponseBase whose virtual serviceGroupPromptSetting property reads and
 * writes the public _serviceGroupPromptSetting field. Both names therefore refer to the same list,
 * which starts empty.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class PromptSettingGetResponse : ResponseBase
    {
        public List<ServiceGroup_PromptSetting> _serviceGroupPromptSetting;

        public PromptSettingGetResponse()
        {
            _serviceGroupPromptSetting = new List<ServiceGroup_PromptSetting>();
        }

        public virtual List<ServiceGroup_PromptSetting> serviceGroupPromptSetting
        {
            get { return _serviceGroupPromptSetting; }
            set { _serviceGroupPromptSetting = value; }
        }
    }
}
