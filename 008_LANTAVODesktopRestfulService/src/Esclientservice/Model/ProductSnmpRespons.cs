/*
 * Carries the product list returned by GetActivatedProduct, on top of ResponseBase.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    /// <summary>
    /// Snmp产品列表获取时用的信息
    /// </summary>
    public class ProductSnmpRespons : ResponseBase
    {
        /// <summary>
        /// Snmp产品列表
        /// </summary>
        public List<Product> productList;
        /// <summary>
        /// This property is private, so outside code reaches the list only through the public field
        /// productList; the property reads and writes that same field.
        /// </summary>
        private List<Product> ProductList
        {
            get
            {
                return productList;
            }
            set
            {
                productList = value;
            }
        }
    }
}
