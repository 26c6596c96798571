/*
 * Holds one tinyapp category as an id, a name and a __Version__ counter, each behind a plain
 * get/set property with no checks.
 */
namespace LANTAVO.Desktop.RestfulService.Tinyapp
{
    public class TinyappCategory
    {
        private int tinyappCategoryId;
        private string tinyappCategoryName;
        private long __version__;

        public int TinyappCategoryId
        {
            get { return tinyappCategoryId; }
            set { tinyappCategoryId = value; }
        }

        public string TinyappCategoryName
        {
            get { return tinyappCategoryName; }
            set { tinyappCategoryName = value; }
        }

        /// <summary>
        /// A long counter kept alongside the id, separate from any tinyapp version string.
        /// </summary>
        public long __Version__
        {
            get { return __version__; }
            set { __version__ = value; }
        }

    }
}
