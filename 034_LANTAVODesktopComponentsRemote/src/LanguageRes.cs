namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// Keys of the language dictionary (Resources/Language) that the code looks up by name.
    /// </summary>
    public static class LanguageRes
    {
        public enum Resource
        {
            WaitUpload,
            Uploading,
            UploadCompleted,
            UploadFailed,
            UploadERRORMSG
        }
    }
}
