/*
 * Plain holder for a customer's code, service code, name and product code. Each property reads and
 * writes its own private field with no checks.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    using System;

    public class Customer
    {
        /// <summary>
        /// Every field starts as null and stays null until a caller assigns a value.
        /// </summary>
        private String customerCode;
        private String customerServiceCode;
        private String customerName;

        private String productCode;

        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }


        public String CustomerCode
        {
            get { return customerCode; }
            set { customerCode = value; }
        }

        public String CustomerServiceCode
        {
            get { return customerServiceCode; }
            set { customerServiceCode = value; }
        }

        public String CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }
    }
}
