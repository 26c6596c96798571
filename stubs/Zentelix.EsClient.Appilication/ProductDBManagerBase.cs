// Stand-in for the client-agent library's product database managers (no registry serves it).
// CheckDBConnection really opens a SQL Server connection with System.Data.SqlClient. Which common
// database and table identify each product belongs to the library and is not known here, so no
// product has a manager: TryGetDBManager finds none.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Zentelix.EsClient.Appilication
{
    public interface IProductDBManager
    {
        string CommonDBName { get; }
        string CommonDBTableName { get; }

        bool CheckCommonDBExist(string serverName, bool integratedSecurity, out List<string> dbList,
                                string account, string password, bool includeCompanyDB);
    }

    public abstract class ProductDBManagerBase
    {
        public static bool TryGetDBManager(string productCode, out IProductDBManager manager)
        {
            manager = null;
            return false;
        }

        public static bool CheckDBConnection(string serverName, bool integratedSecurity, out string errorMsg,
                                             string account = null, string password = null)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName ?? string.Empty,
                InitialCatalog = "master",
                IntegratedSecurity = integratedSecurity,
                ConnectTimeout = 5
            };

            if (!integratedSecurity)
            {
                builder.UserID = account ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }

            try
            {
                using (var connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }

                errorMsg = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }
    }
}
