/*
 * Holds one product's issue category code and description, and builds display strings from them.
 * The derived properties are recomputed from ProductCode, IssueClassification and
 * IssueClassificationDesc on every read, so they always reflect the current stored values.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueClassificationData
    {
        /// <summary>
        /// 产品编码(产品OID)
        /// </summary>
        public string ProductCode { set; get; }

        /// <summary>
        /// 问题单类别编码
        /// </summary>
        public string IssueClassification { set; get; }

        /// <summary>
        /// 问题单类别描述
        /// </summary>
        public string IssueClassificationDesc { set; get; }

        /// <summary>
        /// 类别编码“：”类别描述（用于显示）
        /// </summary>
        public string IssueClassificationDisplayDesc    
        {
            get
            {
                // With code "A1" and description "Login" this gives "A1:Login"; a null part
                // becomes empty text.
                return IssueClassification + ":" + IssueClassificationDesc;
            }
            set
            {
                value = IssueClassification + ":" + IssueClassificationDesc;
            }
        }

        /// <summary>
        /// 产品编码---类别编码“：”类别描述（用于显示）
        /// </summary>
        public string IssueClassificationDisplayDesc_productCode
        {
            get
            {
                // With product "P1" this reads "P1-A1:Login".
                return ProductCode + "-" + IssueClassification + ":" + IssueClassificationDesc;
            }
            set
            {
                value = ProductCode + "-" + IssueClassification + ":" + IssueClassificationDesc;
            }
        }

        /// <summary>
        /// 产品编码---类别编码
        /// </summary>
        public string IssueClassificationCode_productCode
        {
            get
            {
                // Gives "P1-A1", the product-scoped key without the description.
                return ProductCode + "-" + IssueClassification;
            }
            set
            {
                value = ProductCode + "-" + IssueClassification;
            }
        }

        /// <summary>
        /// 重写使显示名称为 类别描述-类别代号
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string desc = IssueClassificationDesc;
            string code = IssueClassification;
            // Without a description, this falls back to the bare code, or to empty text when the
            // code is blank too.
            if (string.IsNullOrWhiteSpace(desc))
            {
                if (!string.IsNullOrWhiteSpace(code))
                    return code;

                return string.Empty;
            }
            // Uses a space rather than a colon, as in "A1 Login".
            return code + " " + desc;
        }
    }
}
