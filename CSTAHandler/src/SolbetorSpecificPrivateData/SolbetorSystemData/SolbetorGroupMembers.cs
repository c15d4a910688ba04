/*
 * Turns a byte array into a list of 1-based member numbers, one per set bit. It skips the first
 * byte and reads the rest most significant bit first.
 */
using System;
using System.Collections.Generic;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorGroupMembers
    {
        public List<int> memberList
        {
            get;
            private set;
        }
        internal SolbetorGroupMembers(byte[] byteArray)
        {
            memberList = new List<int>();
            string memberBits = "";
            // Example: bytes 0x00 and 0xA0 skip the 0x00, give bits 10100000, and yield members 1
            // and 3. The display text is then "Members:1,3," with the trailing comma and a
            // newline.
            for (int i = 1; i < byteArray.Length; i++)
            {
                memberBits += Convert.ToString(byteArray[i], 2).PadLeft(8, '0');
            }

            for (int i = 0; i < memberBits.Length; i++)
            {
                if (memberBits[i] == '1')
                    memberList.Add(i + 1);
            }
        }

        public string GetDisplayString()
        {
            string str = "Members:";
            foreach (int item in memberList)
            {
                str += item.ToString() + ",";
            }
            str += "\n";
            return str;
        }
    }

}
