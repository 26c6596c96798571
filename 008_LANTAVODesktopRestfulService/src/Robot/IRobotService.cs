/*
 * Sends one message synchronously and returns a plain string.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Robot
{
    public interface IRobotService
    {
        String SendMessage(string sendContent);
    }
}
