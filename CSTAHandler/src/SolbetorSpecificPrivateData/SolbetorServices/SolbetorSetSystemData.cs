/*
 * Encodes one system-data setting per instance into the inherited SolbetorSystemDataArgs, and the
 * encoding is finished when the constructor returns. Each constructor builds its payload in Args
 * and then calls SetSolbetorSystemDataArgs with an outer type. Type 0 covers system-wide settings.
 * Type 1 is mostly per-device settings, sent as a sequence of the device under [1] and the value
 * under [2][n]. Type 3 covers ACD queue settings. Each constructor also fills printSentMessage for
 * GetSentMessageDescription. After a reply, getResult sets Completed once a successful
 * EscapeServiceResult arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;
using ASN1;
using CSTAHandler.Protocol;
using CSTAHandler;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices
{
    /// <summary>
    /// Builds one set-system-data request; each constructor chooses the setting by the explicit tag
    /// it wraps around its payload and by the outer type passed to SetSolbetorSystemDataArgs.
    /// </summary>
    public class SolbetorSetSystemData : SolbetorSystemData.SolbetorSystemData
    {
        /// <summary>
        /// Holds the payload as it is wrapped layer by layer; the final form is copied into
        /// SolbetorSystemDataArgs.
        /// </summary>
        private byte[] Args;
        /// <summary>
        /// Human-readable summary of the setting, built by the constructor and appended by
        /// GetSentMessageDescription.
        /// </summary>
        private string printSentMessage;
        /// <summary>
        /// Starts false, and only getResult sets it to true; nothing in this class ever resets it.
        /// </summary>
        public bool Completed = false;
        /// <summary>
        /// Each entry's encodedMessage is kept in list order. An empty list encodes an empty
        /// sequence with a count of 0, and a null list throws at the foreach.
        /// </summary>
        public SolbetorSetSystemData(List<SolbetorSpeedDial> speedDialList, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> SpeedDialList = new List<byte[]>();

            foreach (SolbetorSpeedDial S in speedDialList)
                SpeedDialList.Add(S.encodedMessage);

            Args = UniversalTypes.EncodeSequence(SpeedDialList);
            Args = UniversalTypes.EncodeExplicitTag(Args, 0);

            // Speed dial ends up as sequence, then [0], then outer type [0], then a universal
            // primitive TLV with tag 1.
            SetSolbetorSystemDataArgs(0);

            printSentMessage = "SpeedDial(" + speedDialList.Count.ToString() + ")";
        }
        /// <summary>
        /// Day/night entries follow the same path as speed dial but sit under inner tag [1].
        /// </summary>
        public SolbetorSetSystemData(List<SolbetorSystemData.SolbetorDayNightMode> DayNightMode, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> NightModeList = new List<byte[]>();
            foreach (SolbetorDayNightMode d in DayNightMode)
                NightModeList.Add(d.EncodedByteArray);

            Args = UniversalTypes.EncodeSequence(NightModeList);
            Args = UniversalTypes.EncodeExplicitTag(Args, 1);

            SetSolbetorSystemDataArgs(0);
            printSentMessage = "DayNightMode(" + DayNightMode.Count.ToString() + ")";
        }
        public SolbetorSetSystemData(DateTime time, ConnectionHandler ch)
            : base(ch)
        {
            // The GeneralizedTime encoding goes straight under [2], with no enclosing sequence.
            Args = UniversalTypes.EncodeExplicitTag(new GeneralizedTime(time).EncodedByteArray, 2);
            SetSolbetorSystemDataArgs(0);

            // Fields are not zero-padded, so a time of 14:05 prints as "14:5".
            printSentMessage = "Time:" + time.Year.ToString() + "/" + time.Month.ToString() + "/" + time.Day.ToString() + " " + time.Hour.ToString() + ":" + time.Minute.ToString();
        }
        public SolbetorSetSystemData(SolbetorSystemData.SolbetorChangeExtNo changeExtNo, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> args = new List<byte[]>
            {
                changeExtNo.DeviceID.ByteArray,
                UniversalTypes.EncodeIA5String(changeExtNo.newExtNo)
            };

            // A two-element sequence of the device bytes and the new number as an IA5 string,
            // tagged [3].
            Args = UniversalTypes.EncodeSequence(args);
            Args = UniversalTypes.EncodeExplicitTag(Args, 3);

            SetSolbetorSystemDataArgs(0);

            printSentMessage = "ChangeNumber:Device:" + changeExtNo.DeviceID.Number + "-" + changeExtNo.newExtNo;
        }
        public SolbetorSetSystemData(SolbetorSystemData.SolbetorChangeName changeExtName, ConnectionHandler ch)
            : base(ch)
        {
            // The new name is an octet string given its own [0] tag inside the sequence; the whole
            // sequence is tagged [4].
            List<byte[]> args = new List<byte[]>
            {
                changeExtName.DeviceID.ByteArray,
                UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeOctetString(changeExtName.newName),0)
            };

            Args = UniversalTypes.EncodeSequence(args);
            Args = UniversalTypes.EncodeExplicitTag(Args, 4);

            SetSolbetorSystemDataArgs(0);

            printSentMessage = "ChangeNumber:Device:" + changeExtName.DeviceID.Number + "-" + changeExtName.newName;
        }
        /// <summary>
        /// Chosen over the Boolean and DateTime overloads purely by argument type. The raw IA5
        /// string sits under [5] with no sequence.
        /// </summary>
        public SolbetorSetSystemData(string name, ConnectionHandler ch)
            : base(ch)
        {
            Args = UniversalTypes.EncodeIA5String(name);
            Args = UniversalTypes.EncodeExplicitTag(Args, 5);
            SetSolbetorSystemDataArgs(0);

            printSentMessage = "ChangePBXName:" + name;
        }
        public SolbetorSetSystemData(SolbetorSystemData.SolbetorDistributionMethod DistributionMethod, ConnectionHandler ch)
            : base(ch)
        {
            // The distribution type enum is cast to a byte before encoding; the sequence goes
            // under [7].
            List<byte[]> args = new List<byte[]>
            {
                DistributionMethod.DeviceID.ByteArray,
                UniversalTypes.EncodeEnum((byte)DistributionMethod.Type)
            };

            Args = UniversalTypes.EncodeSequence(args);
            Args = UniversalTypes.EncodeExplicitTag(Args, 7);

            SetSolbetorSystemDataArgs(0);

            printSentMessage = "ICDGroup:" + DistributionMethod.DeviceID.Number + "-" + DistributionMethod.Type.ToString();
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, SolbetorSystemData.SolbetorWakeUpInfo WakeUpInfo, ConnectionHandler ch)
            : base(ch)
        {
            // The device goes under [1]. The wake-up info is wrapped twice, first in [0] and then
            // in [2], giving the [2][0] value slot of the per-device layout.
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                    WakeUpInfo.EncodedByteArray,
                        0)
                    ,2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "SetWakeUp:" + DeviceID.Number + "-" + WakeUpInfo.Hour + ":" + WakeUpInfo.Minute + " " +
                               WakeUpInfo.Schedule.ToString();
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, SolbetorDeviceLock DeviceLock, ConnectionHandler ch)
            : base(ch)
        {
            // The lock enum is cast to a byte and placed at [2][1].
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray, 1),
                UniversalTypes.EncodeExplicitTag(
                    UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeEnum((byte) DeviceLock), 1), 2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "RemoteLock:" + DeviceID.Number + "-" + DeviceLock.ToString();
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, string AbsentMessage, ConnectionHandler ch)
            : base(ch)
        {
            // The absent message is wrapped three times: octet string, [0], [3], then [2].
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                    UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeExplicitTag(
                            UniversalTypes.EncodeOctetString(AbsentMessage), 0), 3),
                            2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "AbsentMessage:" + DeviceID.Number + "-" + AbsentMessage;
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, ConnectionHandler ch)
            : base(ch)
        {
            // The value is an encoded null at [2][4], so the tag alone selects the action.
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeNull(), 4), 2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "Password Clear:" + DeviceID.Number;
        }

        /// <summary>
        /// Overload resolution picks this constructor for an int argument, such as the literal 205,
        /// while a byte variable selects the COS overload. The number is sent as its decimal text,
        /// for example "205", at [2][5].
        /// </summary>
        public SolbetorSetSystemData(DeviceObject DeviceID, int Number, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeIA5String(Convert.ToString(Number)), 5), 2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "ExtentionNumberChange:" + DeviceID.Number + "-" + Number.ToString();
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, SolbetorSystemData.SolbetorExtName Name, ConnectionHandler ch)
            : base(ch)
        {
            // The name's own encoding goes at [2][6].
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        Name.EncodedByteArray, 6), 2)
                    
                    

            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "ExtentionNameChange:" + DeviceID.Number + "-" + Name.Name;
        }
        public SolbetorSetSystemData(DeviceObject DeviceID, byte COS, ConnectionHandler ch)
            : base(ch)
        {
            // COS is encoded as an integer at [2][7].
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeInteger(COS), 7), 2)
                    
                    

            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "ExtentionCOSChange:" + DeviceID.Number + "-" + COS.ToString();
        }
        public SolbetorSetSystemData(DeviceObject ExtentionDevice, DeviceObject GroupDevice, bool Join, ConnectionHandler ch)
            : base(ch)
        {
            // Join selects the inner tag: true gives 8 and false gives 9, with the group device as
            // the value.
            int callType = Join ? 8 : 9;

            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(ExtentionDevice.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        GroupDevice.ByteArray, callType), 2)
            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "ICDjoin/leave:ExtentionDevice:" + ExtentionDevice.Number + "GroupDevice:" +
                               GroupDevice.Number + "Join:" + Join.ToString();
        }

        public SolbetorSetSystemData(DeviceObject DeviceID, bool InService, ConnectionHandler ch)
            : base(ch)
        {
            // The service state is a boolean at [2][10].
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeBool(InService), 10), 2)
                    
                    

            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "InService:Deivce:" + DeviceID.Number + "InService:" + InService.ToString();
        }

        /// <summary>
        /// Takes its payload directly rather than through the device/value sequence; it uses outer
        /// type 1.
        /// </summary>
        public SolbetorSetSystemData(Boolean ProgrammingEventOn, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeBool(ProgrammingEventOn)
            };
			// Passes only the first three bytes of EncodeBool's output. If that output were
			// shorter, this line would throw IndexOutOfRangeException. This overload ignores Args
			// and tags the given bytes directly.
			SetSolbetorSystemDataArgs(1, new byte[]{args[0][0], args[0][1], args[0][2]});
            printSentMessage = "SetProgarmmingEventOn:" + ProgrammingEventOn.ToString();
        }

        public SolbetorSetSystemData(DeviceObject DeviceID, List<SolbetorSystemData.SolbetorFcoKeyInfo> FCoKeyList, ConnectionHandler ch)
            : base(ch)
        {
            // Key encodings are kept in list order and sent as one sequence at [2][11]. An empty
            // list sends an empty sequence.
            List<byte[]> KeyListBytes = new List<byte[]>();

            foreach (SolbetorSystemData.SolbetorFcoKeyInfo i in FCoKeyList)
                KeyListBytes.Add(i.EncodedByteArray);

            List<byte[]> args = new List<byte[]>
            {
                UniversalTypes.EncodeExplicitTag(DeviceID.ByteArray,1),
                UniversalTypes.EncodeExplicitTag(
                UniversalTypes.EncodeExplicitTag(
                        UniversalTypes.EncodeSequence(KeyListBytes), 11), 2)

            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(1);
            printSentMessage = "FcoKey:Deivce:" + DeviceID.Number + "(" + FCoKeyList.Count().ToString() + ")";
        }

        /// <summary>
        /// CTIWaitTime of -1 sends ACDMode as a boolean; any other value sends the wait time and
        /// ACDMode is not encoded. For example, (dev, true, -1) gives {device, true}, and (dev,
        /// false, 30) gives {device, 30}. Unlike type 1, the device is not wrapped in [1].
        /// </summary>
        public SolbetorSetSystemData(DeviceObject DeviceID, bool ACDMode, int CTIWaitTime, ConnectionHandler ch)
            : base(ch)
        {
            byte[] arg;
            string printStr;
            if (CTIWaitTime == -1)
            {
                arg = UniversalTypes.EncodeBool(ACDMode);
                printStr = "ACDMode:" + ACDMode.ToString();
            }
            else
            {
                arg = UniversalTypes.EncodeInteger(CTIWaitTime);
                printStr = "WaitTime" + CTIWaitTime.ToString();
            }


            List<byte[]> args = new List<byte[]>
            {

                DeviceID.ByteArray,
                arg


            };

            Args = UniversalTypes.EncodeSequence(args);
            SetSolbetorSystemDataArgs(3);
            printSentMessage = "ACDQueue:Deivce:" + DeviceID.Number + printStr;

        }

        /// <summary>
        /// Appends this request's summary to the base description.
        /// </summary>
        public override String GetSentMessageDescription()
        {
            return String.Format(base.GetSentMessageDescription() + "\n SolbetorSetSystemData:\n " + printSentMessage);
        }

        /// <summary>
        /// Args must already hold the payload. It is overwritten with its explicitly tagged form,
        /// and that form is then wrapped in a universal primitive TLV with tag 1. For the time
        /// constructor, for example, this gives time, then [2], then [0], then tag 1.
        /// </summary>
        private void SetSolbetorSystemDataArgs(int type)
        {
            Args = UniversalTypes.EncodeExplicitTag(Args, type);
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV(Args, TagClass.UNIVERSAL, TagForm.Primitive, 1);
        }
		
		/// <summary>
		/// Same as the other overload, but the given bytes replace whatever Args held before
		/// tagging.
		/// </summary>
		private void SetSolbetorSystemDataArgs(int type, byte[] kmeargs)
        {
			Args = UniversalTypes.EncodeExplicitTag(kmeargs, type);
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV(Args, TagClass.UNIVERSAL, TagForm.Primitive, 1);
        }

        /// <summary>
        /// base.getResult runs first so that success reflects this reply. Completed flips to true
        /// only for a successful EscapeServiceResult; other message types leave it unchanged.
        /// </summary>
        internal override void getResult(Message message)
        {
            base.getResult(message);
            if (message is EscapeServiceResult)
            {
                if (success)
                    Completed = true;
            }
        }
    }
}
