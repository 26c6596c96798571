/*
 * Carries the fields of an ERP user registration as a plain mutable object: every member is a
 * string property that reads and writes its own private field with no checks or conversion.
 * Properties that are never set stay null, so whatever fills or reads the object has to handle
 * missing values. The class itself never ties one field to another.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ERPUserRegisterRequest
    {
        private string erpUserName;
        /// <summary>
        /// ERPUserName is kept apart from UserName further down; the two properties share no
        /// storage, so setting one leaves the other unchanged.
        /// </summary>
        public string ERPUserName
        {
            get { return erpUserName; }
            set { erpUserName = value; }
        }
        private string telephone;
        /// <summary>
        /// Telephone and Cellphone are separate strings; nothing here copies one into the other or
        /// checks their format.
        /// </summary>
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }
        private string productCode;
        /// <summary>
        /// ProductCode, ProductCategory and ProductVersion are held as free text, and no value is
        /// checked against a list.
        /// </summary>
        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }
        private string productCategory;
        public string ProductCategory
        {
            get { return productCategory; }
            set { productCategory = value; }
        }
        private string productVersion;
        public string ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }
        private string accountSet;
        public string AccountSet
        {
            get { return accountSet; }
            set { accountSet = value; }
        }
        private string customerCode;
        public string CustomerCode
        {
            get { return customerCode; }
            set { customerCode = value; }
        }
        private string userName;
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        private string nickName;
        public string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }
        private string cellphone;
        public string Cellphone
        {
            get { return cellphone; }
            set { cellphone = value; }
        }
        private string password;
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// PasswordNew is stored beside Password in its own field; the class does not compare or
        /// combine the two.
        /// </summary>
        private string passwordNew;
        public string PasswordNew
        {
            get { return passwordNew; }
            set { passwordNew = value; }
        }
        private string mail;
        public string Mail
        {
            get { return mail; }
            set { mail = value; }
        }
        private string licenseCode;
        public string LicenseCode
        {
            get { return licenseCode; }
            set { licenseCode = value; }
        }
        private string language;
        public string Language
        {
            get { return language; }
            set { language = value; }
        }
        private string serviceRegion;
        public string ServiceRegion
        {
            get { return serviceRegion; }
            set { serviceRegion = value; }
        }
        private string timeZone;
        public string TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }
        /// <summary>
        /// Both job competency ids are strings, not numbers, so any id format passes through
        /// unchanged.
        /// </summary>
        private string jobCompetencyId;
        public string JobCompetencyId
        {
            get { return jobCompetencyId; }
            set { jobCompetencyId = value; }
        }
        private string jobCompetencyOfInterestId;
        public string JobCompetencyOfInterestId
        {
            get { return jobCompetencyOfInterestId; }
            set { jobCompetencyOfInterestId = value; }
        }
    }
}
