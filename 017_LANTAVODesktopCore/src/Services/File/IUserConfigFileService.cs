/*
 * Adds per-user reads and writes keyed by userId, plus bulk reads, to the config contract; T must
 * derive from ConfigFile<T> and have a parameterless constructor.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Core.Services.File
{
    public interface IUserConfigFileService<T> : IConfigFileService<T> where T : ConfigFile<T>, new()
    {
        T Read(string userId);

        void Write(T t, string userId);
        void WriteLocal(T t, string userId);
        void WriteRemote(T t, string userId);

        List<T> ReadAll();
        List<T> ReadLocalAll();
        List<T> ReadRemoteAll();
    }
}
