namespace LANTAVO.Desktop.Core.Services.LogBin
{
    public interface ILogBinReadService
    {
        /// <summary>
        /// Try pattern: check the result before using logBin.
        /// </summary>
        bool TryParseLogBin(string fileName, out LogBin logBin);
    }
}
