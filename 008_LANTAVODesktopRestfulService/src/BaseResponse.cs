namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// Lower-case property names match the JSON keys of the user service; renaming them would break
    /// deserialization.
    /// </summary>
    public class BaseResponseV2
    {
        public int status { get; set; }
        public string statusDescription { get; set; }
        public object response { get; set; }
    }

    /// <summary>
    /// Typed form of BaseResponseV2; GetInnerZentelixIP and GetInnerZentelixServiceCode read status
    /// 200 as success.
    /// </summary>
    public class BaseResponse<T>
    {
        public int status { get; set; }
        public string statusDescription { get; set; }
        public T response { get; set; }
    }

}
