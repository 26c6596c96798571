/*
 * Plain record that pairs a product code and category with the changeTo ones, along with region,
 * service group, mechanism and keyword fields. Several of these come as a value plus a display
 * text, such as serviceRegion with regionDisplayName.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
  public class RobotTurnServiceKeywordInfo
  {
    public int id { get; set; }
    public Int64 sid { get; set; }
    public string serviceRegion { get; set; }
    public string regionDisplayName { get; set; }
    public string productCode { get; set; }
    public string productCategory { get; set; }
    public string changeToProductCode { get; set; }
    public string changeToProductCategory { get; set; }
    public string serviceGroupAttribute { get; set; }
    public string serviceGroupAttributeDesc { get; set; }
    public int changeMechanismId { get; set; }
    public string changeMechanismName { get; set; }
    public string serviceGroupKeyword { get; set; }
    public string keyword { get; set; }
  }
}
