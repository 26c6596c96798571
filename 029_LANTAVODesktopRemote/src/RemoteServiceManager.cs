using System.Collections.Concurrent;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Remote
{
    /// <summary>
    /// One remote service per peer user id for the whole process. The engine follows the session's
    /// area: the NN screen-share engine (RemoteControl) in the CN area, VNC everywhere else.
    /// </summary>
    public class RemoteServiceManager
    {
        private static readonly RemoteServiceManager _instance = new RemoteServiceManager();

        private RemoteServiceManager()
        {
            CacheRemote = new ConcurrentDictionary<string, IRemoteService>();
        }

        public static RemoteServiceManager GetInstance()
        {
            return _instance;
        }

        public ConcurrentDictionary<string, IRemoteService> CacheRemote { get; private set; }

        /// <summary>
        /// The service kept for userId, made on first request.
        /// </summary>
        public IRemoteService GetRemoteService(string userId)
        {
            return CacheRemote.GetOrAdd(userId, id => UserSession.Current.IsCNArea ? new RemoteControl() : new VNCRemoteControl());
        }

        /// <summary>
        /// Stops the service kept for userId and forgets it.
        /// </summary>
        public void RemoveRemote(string userId)
        {
            IRemoteService remote;
            if (CacheRemote.TryRemove(userId, out remote))
            {
                remote.Stop();
            }
        }
    }
}
