namespace LANTAVO.Desktop.Domain
{
    /// <summary>
    /// 描述所有Desktop领域的实体类接口
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// 实体类版本号；
        /// 如果实体类的结构有调整，则版本号发生变化；
        /// 用于序列化的版本控制；
        /// </summary>
        string Version { get; set; }
    }
}
