/*
 * Records one user action as plain settable properties: its time, the user and their IP address,
 * the action taken and the items it affected.
 */
using System;
using System.Collections.Generic;

namespace GlobalTypes.Queue
{
    public class UserAction
    {
        public DateTime Timestamp { get; set; }
        public string User { get; set; }
        public string UserIp { get; set; }
        public string Action { get; set; }
        public string AffectedItems { get; set; }
        public UserAction()
        { }
    }
}
