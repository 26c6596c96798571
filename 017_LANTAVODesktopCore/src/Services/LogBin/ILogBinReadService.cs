namespace LANTAVO.Desktop.Core.Services.LogBin
{
    public interface ILogBinReadService
    {
        /// <summary>
        /// Try pattern: check the result before using e10LogBin.
        /// </summary>
        bool TryParseLogBin(string fileName, out LogBin e10LogBin);
    }
}
