/*
 * Holds one tinyapp label as an id, a name and a __Version__ counter, each behind a plain get/set
 * property with no validation.
 */
namespace LANTAVO.Desktop.RestfulService.Tinyapp
{
    public class TinyappLabel
    {
        private int tinyappLabelId;
        private string tinyappLabelName;
        private long __version__;

        public int TinyappLabelId
        {
            get { return tinyappLabelId; }
            set { tinyappLabelId = value; }
        }

        public string TinyappLabelName
        {
            get { return tinyappLabelName; }
            set { tinyappLabelName = value; }
        }

        public long __Version__
        {
            get { return __version__; }
            set { __version__ = value; }
        }
    }
}
