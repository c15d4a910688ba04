/*
 * Models the reply messages of the protocol: Reject for rejected invocations, and Result with its
 * subclasses for successful ones. Result.Populate pulls the invoke ID, the operation code and an
 * optional result argument out of a decoded list. Decode reads the same operation code to choose
 * which Result subclass to construct, and each subclass constructor then runs Populate on the list
 * itself. EncodeResult goes the other way, building a result from an invoke ID, an operation code
 * and an already encoded argument, and handing the bytes to EncodeMessage.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Reads tlvList[0] as the invoke ID and tlvList[1] as the problem code. Both must be present,
    /// or the indexing throws.
    /// </summary>
    public class Reject : Message
    {
        public int InvokeID { get; protected set; }

        private TLV problemTLV;

        /// <summary>
        /// Holds the integer problem code cast to RejectProblem. A code with no matching enum
        /// member is kept as a bare number and prints as that number.
        /// </summary>
        public RejectProblem rejectProblem;

        internal Reject(List<TLV> tlvList)
        {
            InvokeID = UniversalTypes.FromByteArrayToInt(tlvList[0].Value);

            problemTLV = tlvList[1];

            rejectProblem = (RejectProblem)UniversalTypes.FromByteArrayToInt(problemTLV.Value);

        }

        public override string GetMessageDescription()
        {
            return string.Format("Reject PDU\n {0} \nReject problem:{1}", base.GetMessageDescription(), rejectProblem);
        }
    }


    public class Result : Message
    {
        public int InvokeID { get; protected set; }

        /// <summary>
        /// Public and writable. Populate sets it from the first child of tlvList[1].
        /// </summary>
        public int opcode;

        /// <summary>
        /// Stays null when the result sequence carries only the operation code.
        /// </summary>
        internal TLV argument;

        /// <summary>
        /// Parameterless so that subclasses can construct first and then call Populate with their
        /// list.
        /// </summary>
        internal Result()
        {

        }

        /// <summary>
        /// Expects tlvList[0] to be the invoke ID and tlvList[1] to hold the opcode and an optional
        /// result argument; without the argument, argument is left null.
        /// </summary>
        internal override void Populate(List<TLV> tlvList)
        {
            base.Populate(tlvList);

            InvokeID = UniversalTypes.FromByteArrayToInt(tlvList[0].Value);

            opcode = UniversalTypes.FromByteArrayToInt(tlvList[1].TLVList[0].Value);

            // The count check covers a result sequence that holds only the operation code. The
            // null check skips a second slot that is present but null.
            if (tlvList[1].TLVList.Count > 1 && tlvList[1].TLVList[1] != null)
                argument = tlvList[1].TLVList[1];


        }

        /// <summary>
        /// Reads the operation code the same way Populate does and maps it to a subclass, which
        /// receives the whole list and decodes it itself. For example, an operation code of 274
        /// yields a SetDisplayResult, which is what SetDisplay.getResult tests for. Codes with no
        /// case fall to UnknownResult, so an unrecognised reply still produces a message instead of
        /// throwing. Only the escape service result receives the ConnectionHandler. Nothing from
        /// this instance is read.
        /// </summary>
        internal Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            Message response;
            
            int op = UniversalTypes.FromByteArrayToInt(tlvList[1].TLVList[0].Value);

            switch (op)
            {
                case 1:
                    response = new AlternateCallResult(tlvList);
                    break;

                case 2:
                    response = new AnswerCallResult(tlvList);
                    break;

                case 5:
                    response = new ClearConnectionResult(tlvList);
                    break;
                case 6:
                    response = new ConferenceCallResult(tlvList);
                    break;

                case 7:
                    response = new ConsutationCallResult(tlvList);
                    break;
                case 9:
                    response = new HoldCallResult(tlvList);
                    break;

                case 10:
                    response = new MakeCallResult(tlvList);
                    break;

                case 14:
                    response = new RetrieveCallResult(tlvList);
                    break;
                case 16:
                    response = new TransferCallResult(tlvList);
                    break;

                case 18:
                    response = new ParkCallResult(tlvList);
                    break;

                case 51://Escape Services
                    response = new EscapeServiceResult(tlvList, ch);
                    break;

                case 71:
                    response = new MonitorStartResult(tlvList);
                    break;

                case 73:
                    response = new MonitorStopResult(tlvList);
                    break;

                case 74:
                    response = new SnapshotDeviceResult(tlvList);
                    break;

                case 204:
                    response = new GetSwithcingFunctionDevicesResult(tlvList);
                    break;

                case 215:
                    response = new CallBackCallRelatedResult(tlvList);
                    break;

                case 216:
                    response = new CallBackMessageResult(tlvList);
                    break;

                case 218:
                    response = new DeflectCallResult(tlvList);
                    break;

                case 219:
                    response = new DialDigitsResult(tlvList);
                    break;
                case 220:
                    response = new DirectPickupCallResult(tlvList);
                    break;
                case 222:
                    response = new IntrudeCallResult(tlvList);
                    break;
                case 232:
                    response = new GenerateDigitsResult(tlvList);
                    break;

                case 233:
                    response = new GenerateTelephonyTonesResult(tlvList);
                    break;

                case 260:
                    response = new ButtonPressResult(tlvList);
                    break;

                case 267:
                    response = new GetMessageWaitingIndicatorResult(tlvList);
                    break;

                case 269:
                    response = new GetMicrophoneMuteResult(tlvList);
                    break;

                case 272:
                    response = new GetSpeakerVolumeResult(tlvList);
                    break;

                case 274:
                    response = new SetDisplayResult(tlvList);
                    break;

                case 276:
                    response = new SetLampModeResult(tlvList);
                    break;

                case 279:
                    response = new SetMicrophoneMuteResult(tlvList);
                    break;

                case 280:
                    response = new SetRingerStatusResult(tlvList);
                    break;

                case 282:
                    response = new SetSpeakerVolumeResult(tlvList);
                    break;

                case 301:
                    response = new SetCallBackMessageResult(tlvList);
                    break;

                case 302:
                    response = new CancelCallBackResult(tlvList);
                    break;

                case 303:
                    response = new CancelCallBackMessageResult(tlvList);
                    break;

                case 304:
                    response = new GetAgentStateResult(tlvList);
                    break;

                case 305:
                    response = new GetAutoAnswerResult(tlvList);
                    break;

                case 306:
                    response = new GetAutoWorkModeResult(tlvList);
                    break;

                case 309:
                    response = new GetForwardingResult(tlvList);
                    break;
                case 312:
                    response = new SetAgentStateResult(tlvList);
                    break;
                case 313:
                    response = new SetAutoAnswerResult(tlvList);
                    break;

                case 314:
                    response = new SetAutoWorkModeResult(tlvList);
                    break;

                case 315:
                    response = new SetCallerIDStatusResult(tlvList);
                    break;

                case 317:
                    response = new SetForwardingResult(tlvList);
                    break;

                case 347:
                    response = new StartDataCollectionResult(tlvList);
                    break;

                case 348:
                    response = new StopDataCollectionResult(tlvList);
                    break;

                case 363:
                    response = new StartCDRTransmissionResult(tlvList);
                    break;

                case 364:
                    response = new StopCDRTransmissionResult(tlvList);
                    break;

                default:
                    response = new UnknownResult(tlvList);
                    break;

            }

            return response;


        }
        public override string GetMessageDescription()
        {
            // Shows the decoded invoke ID and opcode after the base description. Both read 0 if
            // Populate has not run.
            return string.Format("{0}(Result)InvokeID:{1};opcode:{2}", base.GetMessageDescription(), InvokeID, opcode);
        }


        /// <summary>
        /// Encodes the invoke ID as a universal primitive element with tag 2, the ASN.1 INTEGER
        /// tag, and the operation code the same way. The operation code and resultArgument are
        /// wrapped in one sequence, and the invoke ID is placed directly in front of it. This
        /// mirrors the layout Populate reads: tlvList[0] is the invoke ID, and tlvList[1] holds the
        /// operation code followed by the argument.
        /// </summary>
        internal byte[] EncodeResult(byte[] resultArgument, int invokeID, int opcode)
        {
            byte[] invokeIDByteArray = UniversalTypes.EncodeTLV(
                UniversalTypes.FromIntToByteArray(invokeID), TagClass.Universal, TagForm.Primitive, 2);

            byte[] opCodeByteArray = UniversalTypes.EncodeTLV(
                UniversalTypes.FromIntToByteArray(opcode), TagClass.Universal, TagForm.Primitive, 2);

            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(opCodeByteArray);
            sequenceList.Add(resultArgument);

            byte[] sequence = UniversalTypes.EncodeSequence(sequenceList);

            // The buffer is sized exactly to the two parts, and the two copies fill it back to
            // back with no gap.
            byte[] resultByteArray = new byte[invokeIDByteArray.Length + sequence.Length];

            Array.Copy(invokeIDByteArray, 0, resultByteArray, 0, invokeIDByteArray.Length);

            Array.Copy(sequence, 0, resultByteArray, invokeIDByteArray.Length, sequence.Length);
            return EncodeMessage(resultByteArray, true);


        }

    }
}
