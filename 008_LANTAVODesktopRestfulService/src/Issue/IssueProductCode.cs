/*
 * Defines three display items: a product code with its category, an ERP program and an ERP system.
 * Each formats itself for a list through ToString as the code followed by the name. The rule is
 * the same in all three: a blank name yields the code alone, and a blank name and code yield an
 * empty string.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueProductCode
    {
        public string ProductCode { get; set; }
        public string ProductCategory { get; set; }
        /// <summary>
        /// Example: ProductCode "P01" with category "Finance" gives "P01 Finance", while a
        /// whitespace-only category with code "P01" gives "P01".
        /// </summary>
        public override string ToString()
        {
            string code = ProductCode;
            string name = ProductCategory;
            if (string.IsNullOrWhiteSpace(ProductCategory))
            {
                if (!string.IsNullOrWhiteSpace(code))
                {
                    return code;
                }
                return string.Empty;
            }
            return code + " " + name;
        }
    }

    public class ErpProgramData
    {
        public string ProgramCode { get; set; }
        public string ProgramName { get; set; }
        public string ProductCode { get; set; }
		/// <summary>
		/// ERP系统代码
		/// </summary>
		public string ErpSystemCode { get; set; }
        public override string ToString()
        {
            string name = ProgramName;
            string code = ProgramCode;
            // When the name is present but the code is null, concatenation treats null as empty,
            // so the result starts with a space, for example " Sales".
            if (string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(code))
                {
                    return code;
                }
                return string.Empty;
            }
            return code + " " + name;
        }
    }

	public class ErpSystemCodeData
	{
		public string ErpSystemCode { get; set; }
		public string ErpSystemName { get; set; }
		public string ProductCode { get; set; }

        public string level { get; set; }
        public override string ToString()
        {
            string name = ErpSystemName;
            string code = ErpSystemCode;
            if (string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(code))
                {
                    return code;
                }
                return string.Empty;
            }
            return code + " " + name;
        } 
	}
}
