/*
 * Contract for reading and writing one config object of type T, either locally or remotely.
 */
namespace LANTAVO.Desktop.Core.Services.File
{
    public interface IConfigFileService<T> where T : class
    {
        string FileName { get; }
        T Read();
        T ReadLocal();
        T ReadRemote();

        void Write(T t);
        void WriteLocal(T t);
        void WriteRemote(T t);
    }
}
