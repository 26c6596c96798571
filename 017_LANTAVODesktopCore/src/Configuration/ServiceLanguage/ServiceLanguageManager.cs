/*
 * Keeps one lazily created instance that caches the service-language configuration for the
 * service's current user. When that configuration is loaded, every selected product language is
 * indexed in a dictionary under a "region-productCode" key. Most reads first compare the service's
 * current user id with the id the cache was loaded for, and they reload the cache when the two
 * differ. UpdateConfig changes or adds an entry through that dictionary and then writes the whole
 * configuration back through the service.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Core.Configuration.ServiceLanguage
{
    public class ServiceLanguageManager
    {
        /// <summary>
        /// Lock used only for the double-checked creation of _instance in Instance.
        /// </summary>
        private static readonly object _lockerObj = new object();
        private static ServiceLanguageManager _instance;
        /// <summary>
        /// Rebuilt by CreateDic each time the configuration loads. The values are the same objects
        /// held in the configuration's lists, so a change made through the dictionary is a change
        /// to the configuration that gets written.
        /// </summary>
        private ConcurrentDictionary<string, SelectedProductLanguageInfo> _dic;
        /// <summary>
        /// User id that the cached _serviceLanguageConfig was read for. CurrentIsChange compares
        /// against it.
        /// </summary>
        private string _currentConfigUserId;
        private IServiceLanguageConfigService _serviceLanguageConfigSrv;
        private ServiceLanguageConfig _serviceLanguageConfig;

        private ServiceLanguageManager() { }

        /// <summary>
        /// 单例对象
        /// </summary>
        public static ServiceLanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockerObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ServiceLanguageManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private IServiceLanguageConfigService ServiceLanguageConfigSrv
        {
            // The service is created on first use and then reused.
            get { return _serviceLanguageConfigSrv ?? (_serviceLanguageConfigSrv = new ServiceLanguageConfigService()); }
        }

        public ServiceLanguageConfig ServiceLanguageConfig
        {
            get
            {
                // When nothing is cached, the config is read for the service's current user, the
                // lookup dictionary is rebuilt, and that user id is recorded. After that the
                // cached copy is returned without further checks.
                var config = _serviceLanguageConfig;
                if (config == null)
                {
                    var srv = ServiceLanguageConfigSrv;
                    var userId = srv.CurrentUserId;
                    _serviceLanguageConfig = config = srv.Read(userId);

                    CreateDic(config);

                    _currentConfigUserId = userId;
                }

                return config;
            }
        }

        private bool CurrentIsChange(IServiceLanguageConfigService serviceLanguageConfigSrv)
        {
            // A null service also counts as a change. Otherwise this is a plain string comparison
            // of user ids.
            return serviceLanguageConfigSrv == null || serviceLanguageConfigSrv.CurrentUserId != _currentConfigUserId;
        }

        private void CheckCurrentIsChange()
        {
            // Dropping the cache when the user differs makes the following property access reload
            // the config and rebuild _dic for the new user.
            if (CurrentIsChange(ServiceLanguageConfigSrv))
                _serviceLanguageConfig = null;
            var _ = ServiceLanguageConfig;
        }

        private void CreateDic(ServiceLanguageConfig config)
        {
            var dic = new ConcurrentDictionary<string, SelectedProductLanguageInfo>();

            foreach (var item in config.ServiceLanguageInfoList)
            {
                var serviceRegion = item.ServiceRegion;
                foreach (var productLanguage in item.SelectedProductLanguageList)
                {
                    // TryAdd keeps the first entry when the same region and product code appear
                    // more than once, and later duplicates are not indexed.
                    dic.TryAdd(GetKey(serviceRegion, productLanguage.ProductCode), productLanguage);
                }
            }

            _dic = dic;
        }

        private string GetKey(string serviceRegion, string productCode)
        {
            // For example, region "CN" with product "P1" gives the key "CN-P1".
            return serviceRegion + "-" + productCode;
        }

        public void Write()
        {
            // Write does not check for a user change. It writes whatever config is cached, loading
            // one only if none is cached.
            var _ = ServiceLanguageConfigSrv;
            var config = ServiceLanguageConfig;
            WriteCore(config);
        }

        /// <summary>
        /// Both arguments are optional. A null service or a null config falls back to the cached
        /// service or config.
        /// </summary>
        private void WriteCore(ServiceLanguageConfig config, IServiceLanguageConfigService serviceLanguageConfigSrv = null)
        {
            if (serviceLanguageConfigSrv == null)
                serviceLanguageConfigSrv = ServiceLanguageConfigSrv;

            if (config == null)
                config = ServiceLanguageConfig;

            serviceLanguageConfigSrv.Write(config);
        }

        public void UpdateConfig(string serviceRegion, string productCode, string language)
        {
            // The service is taken before the user check so that the same instance is used for the
            // final write.
            var serviceLanguageConfigSrv = ServiceLanguageConfigSrv;
            CheckCurrentIsChange();
            var config = this.ServiceLanguageConfig;
            var infoList = config.ServiceLanguageInfoList;
            // When the key is new, a new ServiceLanguageInfo holding only this product is appended
            // to the list, even if the region already has an item. When the key exists, only
            // Language is changed on the shared object.
            _dic.AddOrUpdate(GetKey(serviceRegion, productCode), x =>
            {
                var item = new ServiceLanguageInfo() { ServiceRegion = serviceRegion };
                var selected = new SelectedProductLanguageInfo() { ProductCode = productCode, Language = language };
                item.SelectedProductLanguageList.Add(selected);
                infoList.Add(item);
                return selected;
            },
            (x, y) =>
            {
                y.Language = language;
                return y;
            });

            // The whole configuration is persisted, not just the changed entry.
            WriteCore(config, serviceLanguageConfigSrv);
        }

        public bool IsServiceLanguageExist(string serviceRegion, string productCode)
        {
            var exist = TryGetSelectedProductLanguageInfo(serviceRegion, productCode, out var info, false);
            // True only when an entry exists and its Language is not null, empty or whitespace.
            return exist && !string.IsNullOrWhiteSpace(info.Language);
        }

        /// <summary>
        /// 尝试获取具体产品的语言
        /// </summary>
        /// <param name="serviceRegion"></param>
        /// <param name="productCode"></param>
        /// <param name="info"></param>
        /// <param name="isReload"></param>
        /// <returns></returns>
        public bool TryGetSelectedProductLanguageInfo(string serviceRegion, string productCode, out SelectedProductLanguageInfo info, bool isReload = false)
        {
            // With isReload the config is read again no matter which user is current. Otherwise it
            // is reread only when the user has changed.
            if (isReload)
            {
                _serviceLanguageConfig = null;
                var _ = ServiceLanguageConfig;
            }
            else
            {
                CheckCurrentIsChange();
            }

            return _dic.TryGetValue(GetKey(serviceRegion, productCode), out info);
        }


        public string GetServiceLanguage(string serviceRegion, string productCode, bool isReload = false)
        {
            // Returns an empty string when there is no entry. A stored Language is returned as it
            // is, even if blank.
            if (!TryGetSelectedProductLanguageInfo(serviceRegion, productCode, out var info, isReload))
                return string.Empty;

            return info.Language;
        }
    }
}
