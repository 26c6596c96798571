/*
 * Names the per-user contact-info file for the user config base; the user id given at construction
 * is both reported as UserId and folded into the OldFileName variant.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class ContactInfoConfigService : UserConfigFileService<ContactInfoConfig>, IContactInfoConfigService
    {
        private string _userId;
        public ContactInfoConfigService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"contactInfo.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A null or whitespace id gives contactInfo.xml; id u1 gives contactInfo.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "contactInfo.xml";
                else
                    return "contactInfo." + _userId + ".xml";
            }
        }
    }
}
