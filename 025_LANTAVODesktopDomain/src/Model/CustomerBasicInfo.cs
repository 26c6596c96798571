/*
 * Holds a customer's service, contract and product state, plus the identity of the logged-in staff
 * member, as a serializable object of stored values only. Every property is a virtual pass-through
 * to a private field except ProductInfo, which is guarded so it never reads as null. Nothing here
 * computes the status flags from the dates; callers set each one.
 */
using System;

namespace LANTAVO.Desktop.Domain.Model
{
    /// <summary>
    /// Binary serialization needs every field type to be serializable; ProductInfo carries the same
    /// attribute and the other fields are strings and bools.
    /// </summary>
    [Serializable]
    public class CustomerBasicInfo
    {
        public virtual string CustomerServiceCode  //服务编码
        {
            set { customerServiceCode = value; }
            get { return customerServiceCode; }
        }
        public virtual string ServiceStaffWorkNo  //当前登录用户工号
        {
            get { return serviceStaffWorkNo; }
            set { serviceStaffWorkNo = value; }
        }
        public virtual string ServiceStaffName //当前登录用户姓名
        {
            get { return serviceStaffName; }
            set { serviceStaffName = value; }
        }
        public virtual string ServiceStaffId //当前登录用户id
        {
            get { return serviceStaffId; }
            set { serviceStaffId = value; }
        }

        public virtual ProductInfo ProductInfo   //产品信息 code产品编码 type出 租/购买 category产品版本 area区域面积 isTrial是否试用
        {
            // Creates an empty ProductInfo on first read when the field is null, so callers can
            // write ProductInfo.ProductCode without a null check.
            get {
                if (productInfo==null)
                {
                    productInfo=new ProductInfo();  
                }
                  return productInfo; }
            set
            {
                // Assigning null stores a fresh ProductInfo instead, whose strings are empty, area
                // 0 and flags false, so clearing the product never leaves null behind.
                if (value == null)
                {
                    productInfo=new ProductInfo();
                }
                else
                {
                    productInfo = value;  
                }
                
            }
        }
        /// <summary>
        /// Kept as raw text with no parsing; IsOutOfDate and IsOutOfDateSoon below are not derived
        /// from it and must be set on their own.
        /// </summary>
        public virtual string ExprityDate  //到期时间
        {
            get { return exprityDate; }
            set { exprityDate = value; }
        }
        public virtual bool IsActived //是否激活
        {
            get { return isActived; }
            set { isActived = value; }
        }
        public virtual bool IsOutOfDate  //是否过期
        {
            get { return isOutOfDate; }
            set { isOutOfDate = value; }
        }
        public virtual bool IsOutOfDateSoon  //是否快到期
        {
            get { return isOutOfDateSoon; }
            set { isOutOfDateSoon = value; }
        }
        public virtual string ContractState   //合同状态
        {
            get { return contractState; }
            set { contractState = value; }
        }

             
        public virtual bool IsExperience //是否体验服务
        {
            get { return isExperience; }
            set { isExperience = value; }
        }

        /// <summary>
        /// Also plain text, independent of IsExperience; nothing here checks that the two agree.
        /// </summary>
        public virtual string ExperienceDate //体验结束时间
        {
            get { return experienceDate; }
            set { experienceDate = value; }
        }

        public virtual string Sale //销售人员
        {
            get { return sale; }
            set { sale = value; }
        }
        public virtual string Cust_level //客户等级
        {
            get { return cust_level; }
            set { cust_level = value; }
        }

        #region

        private string customerServiceCode; //服务编码

        private string serviceStaffWorkNo; //当前登录用户工号
        private string serviceStaffName; //当前登录用户姓名
        private string serviceStaffId; //当前登录用户id

        private ProductInfo productInfo; //产品信息 productCode产品编码 type出 租/购买 category产品版本 area区域面积 isTrial是否试用
        private string exprityDate;    //到期时间
        private bool isActived;     //是否激活
        private bool isOutOfDate;    //是否过期
        private bool isOutOfDateSoon; //是否快到期
        private string contractState; //合同状态

        private bool isExperience; //是否体验服务
        private string experienceDate; //体验结束时间
        private string sale; //销售人员
        private string cust_level; //客户等级
        
        #endregion
    }
}
