using System;
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    /// <summary>
    /// One input of a get-variable action: which value is passed, whether it is chosen, and the
    /// keys or time it carries.
    /// </summary>
    [Serializable]
    public class InputParameter
    {
        public InputParameters Name { get; set; }
        public bool IsSelected { get; set; }
        public List<PhoneKey> CollectedKeys { get; set; }
        public DateTime Datetime { get; set; }
    }
}
