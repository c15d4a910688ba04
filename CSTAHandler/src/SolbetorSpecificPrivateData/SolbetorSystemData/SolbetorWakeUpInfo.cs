/*
 * Represents a wake-up call setting of hour, minute and schedule, either decoded from a TLV or
 * built from numbers and encoded for sending.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorWakeUpInfo
    {
        public string Hour { get; private set; }
        public string Minute { get; private set; }
        public SolbetorWakeUpSchedule Schedule { get; private set; }
        /// <summary>
        /// Set only by the building constructor; decoded instances leave it null.
        /// </summary>
        internal byte[] EncodedByteArray { get; private set; }


        internal SolbetorWakeUpInfo(TLV tlv)
        {

            // Children are matched by tag: 1 is the schedule, 0 the time, holding hour and minute
            // as strings two levels deeper.
            foreach (TLV i in tlv.TLVList)
            {
                if (i.Tag.TagValue ==1)              Schedule =(SolbetorWakeUpSchedule) UniversalTypes.FromByteArrayToInt(i.TLVList[0].Value);
                if (i.Tag.TagValue == 0)
                {
                    Hour = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].TLVList[0].TLVList[0].Value);
                    Minute = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].TLVList[1].TLVList[0].Value);
                }
            }

        }


        /// <summary>
        /// Hour and Minute keep the unpadded text, while the encoding pads to two digits: hour 7
        /// and minute 5 are stored as "7" and "5" but sent as "07" and "05".
        /// </summary>
        public SolbetorWakeUpInfo(int hour, int minute, SolbetorWakeUpSchedule Schedule)
        {
            Hour = Convert.ToString(hour);
            Minute = Convert.ToString(minute);
            this.Schedule = Schedule;

            byte[] solbetorWakeUpTimeArgs = UniversalTypes.EncodeSequence(new List<byte[]>() {
                                                                                           UniversalTypes.EncodeExplicitTag( UniversalTypes.EncodeIA5String(Convert.ToString(hour).PadLeft(2,'0')) ,0) ,
                                                                                           UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeIA5String(Convert.ToString(minute).PadLeft(2,'0')),1)
                                                                                       });

            // Outer layout: [0] wraps the time sequence of [0] hour and [1] minute, [1] holds the
            // schedule as an enumerated value.
            EncodedByteArray = UniversalTypes.EncodeSequence(new List<byte[]>() {UniversalTypes.EncodeExplicitTag(solbetorWakeUpTimeArgs,0), 
                                                                                                UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeEnum ((byte) Schedule),1)
                                                                                    });

        }

        public string GetDisplayString()
        {
            string displayString = "Schedule:" + Schedule.ToString();
            // With schedule none only "Schedule:none" is returned and the time is left out.
            if (Schedule != SolbetorWakeUpSchedule.none)  displayString= displayString + "; "+ Hour +":" +Minute;
            return displayString;

        }

    }
}
