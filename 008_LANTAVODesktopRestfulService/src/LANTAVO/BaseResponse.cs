/*
 * Holds a numeric status, its text description and a robot instruction payload in one response
 * object.
 */
using System;
using LANTAVO.Desktop.RestfulService.Robot.Model;

namespace LANTAVO
.Desktop.RestfulService
{
    public class BaseResponse
    {
        public Int32 status { get; set; }

        public String statusDescription { get; set; }

        public RobotInstructionInfo response { get; set; }
    }
}
