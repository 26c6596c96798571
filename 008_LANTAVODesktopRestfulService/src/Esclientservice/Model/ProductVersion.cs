/*
 * Pairs a product code with one version string; both fields are public and are also exposed
 * through properties.
 */
namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
   public class ProductVersion
    {
       public string productCode;
       public string productVersion;

        public string ProductCode
        {
            get
            {
                return productCode;
            }

            set
            {
                productCode = value;
            }
        }

        /// <summary>
        /// Reads and writes the single productVersion string, not a list of versions.
        /// </summary>
        public string ProductVersions
        {
            get
            {
                return productVersion;
            }

            set
            {
                productVersion = value;
            }
        }
    }
}
