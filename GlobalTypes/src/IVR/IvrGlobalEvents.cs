/*
 * Static hooks that let the IVR ask a subscriber to validate the keys a user entered, against a
 * database or against a file. Each raise method returns the handler's answer, or false when
 * nothing is subscribed; with several subscribers, the last handler's result is returned.
 */
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    public class IvrGlobalEvents
    {
        public static event DbValidationRequestHandler EventDbValidationRequested;

        public static bool OnEventDB_ValidationRequested(List<PhoneKey> enteredKeys, string userid)
        {
            if (EventDbValidationRequested != null)
                return EventDbValidationRequested(enteredKeys, userid);

            return false;
        }

        public static event FileValidationRequestHandler EventFileValidationRequested;

        public static bool OnEventFileValidationRequested(List<PhoneKey> enteredKeys, string userid)
        {
            if (EventFileValidationRequested != null)
                return EventFileValidationRequested(enteredKeys, userid);

            return false;
        }
    }
}
