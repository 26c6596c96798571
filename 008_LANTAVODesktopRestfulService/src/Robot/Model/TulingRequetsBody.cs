using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
  /// <summary>
  /// Request body for the Tuling chat API. Lower-case names are the JSON field names sent on the
  /// wire.
  /// </summary>
  public class TulingRequetsBody
  {
    /// <summary>
    /// 图灵的AI Key
    /// </summary>
    public string key { get; set; }
    /// <summary>
    /// 输入内容
    /// </summary>
    public string info { get; set; }
    /// <summary>
    /// 定位，城市
    /// </summary>
    public string loc { get; set; }
    /// <summary>
    /// 用户名，最好唯一标识
    /// </summary>
    public string userid { get; set; }
  }
}
