// Stand-in for the client-agent library's DBConfig (no registry serves it): the content of db.cfg, written and read as XML.
using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    public class DBConfig
    {
        public DBConfig()
        {
            DBConnectSettings = new Collection<DBConnectSetting>();
        }

        public Collection<DBConnectSetting> DBConnectSettings { get; set; }
    }

    /// <summary>How the client agent reaches one product's database server.</summary>
    public class DBConnectSetting
    {
        public DBConnectSetting()
        {
        }

        public DBConnectSetting(string serverName, bool isIntegratedSecurity, string productCode, string productName,
                                string account, string password, string commonDBName, string commonTableName, DBType dbType)
        {
            ServerName = serverName;
            IsIntegratedSecurity = isIntegratedSecurity;
            ProductCode = productCode;
            ProductName = productName;
            Account = account;
            Password = password;
            CommonDBName = commonDBName;
            CommonTableName = commonTableName;
            DBType = dbType;
        }

        public string ServerName { get; set; }
        public bool IsIntegratedSecurity { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string CommonDBName { get; set; }
        public string CommonTableName { get; set; }
        public DBType DBType { get; set; }
    }

    /// <summary>Database provider of a product's database server.</summary>
    public enum DBType
    {
        SQLServer = 0
    }
}
