/*
 * Describes one department employee with ids, name, department, product and role data. It builds a
 * single display string for that employee through ISupportDisplayText.
 */
using LANTAVO.Desktop.Domain.Model;


namespace LANTAVO.Desktop.RestfulService.Account
{
    public class DepartmentUser : ISupportDisplayText
    {
        /// <summary>
        /// 员工ID
        /// </summary>
        public string Userid
        {
            get;
            set;
        }

        /// <summary>
        /// 员工账号
        /// </summary>
        public string Itcode
        {
            get;
            set;
        }


        /// <summary>
        /// 员工代码
        /// </summary>
        public string Workno
        {
            get;
            set;
        }

        /// <summary>
        /// 员工姓名
        /// </summary>
        public string Fullname
        {
            get;
            set;
        }

        /// <summary>
        /// 部门代码
        /// </summary>
        public string Departmentcode
        {
            get;
            set;
        }

        /// <summary>
        /// 部门
        /// </summary>
        public string Department
        {
            get;
            set;
        }

        public string ProductCategory
        {
            get;
            set;
        }

        public string ProductCode
        {
            get;
            set;
        }

        /// <summary>
        /// User Default ProductCode
        /// </summary>
        public string DefaultProductCode { get; set; }

        /// <summary>
        /// User Default ProductCategory
        /// </summary>
        public string DefaultProductCategory { get; set; }


        /// <summary>
        /// RoleCode and RoleName play no part in DisplayText.
        /// </summary>
        public string RoleCode { get; set; }
        public string RoleName { get; set; }

        /// <summary>
        /// Joins the non-blank values in the fixed order work number, IT code, full name, separated
        /// by single spaces. Null, empty and whitespace-only values count as blank and are skipped,
        /// and all three blank gives an empty string. Kept values are returned as stored, without
        /// trimming, so " A01" keeps its leading space. Example: Workno "A01", Itcode "   ",
        /// Fullname "Li". Only the Itcode-blank check matches, so the result is "A01 Li".
        /// </summary>
        public string DisplayText
        {
            get
            {
                string workNoString = Workno;
                string itCodeString = Itcode;
                string fullNameString = Fullname;
                if (string.IsNullOrWhiteSpace(workNoString)
                    && string.IsNullOrWhiteSpace(itCodeString)
                    && string.IsNullOrWhiteSpace(fullNameString)) return string.Empty;
                if (string.IsNullOrWhiteSpace(itCodeString)
                    && string.IsNullOrWhiteSpace(fullNameString)) return workNoString;
                if (string.IsNullOrWhiteSpace(workNoString) && string.IsNullOrWhiteSpace(fullNameString)) return itCodeString;
                if (string.IsNullOrWhiteSpace(workNoString) && string.IsNullOrWhiteSpace(itCodeString)) return fullNameString;
                if (string.IsNullOrWhiteSpace(fullNameString)) return workNoString + " " + itCodeString;
                if (string.IsNullOrWhiteSpace(workNoString)) return itCodeString + " " + fullNameString;
                if (string.IsNullOrWhiteSpace(itCodeString)) return workNoString + " " + fullNameString;
                return workNoString + " " + itCodeString + " " + fullNameString;
            }
        }
    }
}
