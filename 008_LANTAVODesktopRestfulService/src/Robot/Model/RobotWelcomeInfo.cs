/*
 * Plain record holding welcome text for a product and region: one unsuffixed pair, plus a plain
 * and an HTML variant for each suffix CN, TW, US, VN and TH. No code here chooses a variant, and
 * lang and langStr are only stored strings.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
  public class RobotWelcomeInfo
  {
    public int id { get; set; }
    public Int64 sid { get; set; }
    public string serviceRegion { get; set; }
    public string serviceRegionName { get; set; }
    public string productCode { get; set; }
    public string productCategory { get; set; }
    public string welcomeDesc { get; set; }
    public string welcomeHtmlDesc { get; set; }
    public string welcomeCN { get; set; }
    public string welcomeHtmlCN { get; set; }
    public string welcomeTW { get; set; }
    public string welcomeHtmlTW { get; set; }
    public string welcomeUS { get; set; }
    public string welcomeHtmlUS { get; set; }
    public string welcomeVN { get; set; }
    public string welcomeHtmlVN { get; set; }
    public string welcomeTH { get; set; }
    public string welcomeHtmlTH { get; set; }
    public string langStr { get; set; }
    public string lang { get; set; }
  }
}
