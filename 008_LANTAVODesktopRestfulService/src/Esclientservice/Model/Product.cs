/*
 * Describes one product by code, category and name, plus its versions as a list of ProductVersion
 * objects. GetActivatedProduct receives a list of these inside ProductSnmpRespons.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    public class Product
    { 
        string productCode;
        string productCategory;
        string productName;
        /// <summary>
        /// Null until assigned, since no constructor creates it, so readers must check for null
        /// before iterating.
        /// </summary>
        List<ProductVersion> productVersions;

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

        public string ProductCategory
        {
            get
            {
                return productCategory;
            }

            set
            {
                productCategory = value;
            }
        }

        public string ProductName
        {
            get
            {
                return productName;
            }

            set
            {
                productName = value;
            }
        }

        public List<ProductVersion> ProductVersions
        {
            get
            {
                return productVersions;
            }

            set
            {
                productVersions = value;
            }
        }
    }
}
