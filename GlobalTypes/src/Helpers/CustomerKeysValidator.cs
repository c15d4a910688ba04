/*
 * Loads user-id-to-key pairs from a customerKeys.txt file in the application's base directory and
 * answers key validation requests raised through IvrGlobalEvents. The constructor and
 * UpdateCustomerKeys each build a fresh dictionary from the file. The handler that the constructor
 * registers compares entered phone keys against that dictionary. Only the constructor subscribes,
 * so reloading replaces the data without adding another handler.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GlobalTypes.Helpers
{
    public class CustomerKeysValidator
    {
        public Dictionary<string, string> CustomerKeys { get; set; }

        public CustomerKeysValidator()
        {
            CustomerKeys = new Dictionary<string, string>();
            // A missing file leaves the dictionary empty, which makes every validation return
            // false.
            if (System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customerKeys.txt")))
            {
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customerKeys.txt"),Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // Lines without a comma are skipped. For a line such as "u1,123,x" the key
                        // is "u1" and the value "123", and any further fields are ignored.
                        if (line.Contains(","))
                        {
                            // When an id appears on more than one line, the first line wins.
                            if (!CustomerKeys.ContainsKey(line.Split(',')[0]))
                            {
                                CustomerKeys.Add(line.Split(',')[0],line.Split(',')[1]);
                            }
                        }
                    }
                }
            }
            IvrGlobalEvents.EventFileValidationRequested += HandleEventValidationRequested;
        }

        public void UpdateCustomerKeys()
        {
            // The old dictionary is replaced rather than cleared, so entries removed from the file
            // disappear after a reload.
            CustomerKeys = new Dictionary<string, string>();
            if (System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customerKeys.txt")))
            {
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customerKeys.txt"), Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (line.Contains(","))
                        {
                            if (!CustomerKeys.ContainsKey(line.Split(',')[0]))
                            {
                                CustomerKeys.Add(line.Split(',')[0],line.Split(',')[1]);
                            }
                        }
                    }
                }
            }
        }

        private bool HandleEventValidationRequested(System.Collections.Generic.List<PhoneKey> enteredKeys, string userid)
        {
            if (CustomerKeys.Count == 0)
            {
                return false;
            }
            else
            {
                // An unknown user id falls through to false.
                if (CustomerKeys.ContainsKey(userid))
                {
                    string keysString = IvrAction.KeyListToString(enteredKeys);
                    string realKey=string.Empty;
                    foreach (var key in enteredKeys)
                    {
                        realKey += PhoneKeyConvertor.PhoneKeyToString(key);
                    }
                    // The converted keys are joined in entry order and every "#" is stripped, so
                    // an entry whose keys convert to "12#" matches a stored value of "12".
                    realKey = realKey.Replace("#", "");

                    if (CustomerKeys[userid] == realKey)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
