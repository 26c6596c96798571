using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
  /// <summary>
  /// Reply from the Tuling chat API. code is a string, so compare it as text, not as a number.
  /// </summary>
  public class TulingResponseBody
  {

    /// <summary>
    /// 返回编码
    /// </summary>
    public string code { get; set; }
    /// <summary>
    /// 文本
    /// </summary>
    public string text { get; set; }

  }
}
