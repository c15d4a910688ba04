/*
 * Builds CSTA requests, sends them and records their outcome. Each request class encodes its
 * arguments as an ASN.1 sequence in the constructor, wraps that sequence with base.EncodeInvoke
 * and keeps the bytes until its public method hands them to base.Reply. Replies come back through
 * the overridden getResult. It sets a result field or a success flag when the matching Result
 * subclass arrives, and, depending on the class, passes every message or only the matching one to
 * base.getResult. The public method then returns whatever getResult had recorded when Reply
 * returned, and the Result classes decode reply TLVs through base.Populate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Request that carries a calling device and a called number; its outcome is the connection
    /// identifier taken from a MakeCallResult.
    /// </summary>
    public class MakeCall : CSTAHandler.Invoke
    {
        private CSTAHandler.ConnectionID callingConnection;
        /// <summary>
        /// Holds the finished invoke bytes from the constructor onward; each call to MakeMakeCall
        /// sends these same bytes unchanged.
        /// </summary>
        private Byte[] encodedMessage;


        public CSTAHandler.DeviceObject callingDevice { get; private set; }
        public CSTAHandler.DeviceObject calledDirectoryNumber { get; private set; }
        public MakeCall(DeviceObject callingDevice, DeviceObject calledDirectoryNumber, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            this.ch = ch;
            
            this.callingDevice = callingDevice;
            this.calledDirectoryNumber = calledDirectoryNumber;

            //build the make call message
            //make Call Argument
            byte[] bCalling = this.callingDevice.ByteArray;
            byte[] bCalled = this.calledDirectoryNumber.ByteArray;
            List<byte[]> makeCallValue = new List<byte[]>() { bCalling, bCalled };
            // EncodeSequence wraps the two already-encoded devices, calling first and called
            // second, and EncodeInvoke below wraps that sequence again, so the result is invoke
            // around sequence around the device encodings.
            this.encodedMessage = UniversalTypes.EncodeSequence(makeCallValue);

            //Invoke class wrap
           
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 10);
        }
        /// <summary>
        /// Makes the make call.
        /// </summary>
        /// <returns>The calling connection.</returns>
        public CSTAHandler.ConnectionID MakeMakeCall()
        {
            // callingConnection is read only after Reply returns; if no MakeCallResult has reached
            // getResult by then, the default null is returned.
            base.Reply(encodedMessage, this.ch,false);


            return callingConnection;
        }

        /// <summary>
        /// The connection is stored before base.getResult runs, the same order MonitorStopArgument
        /// uses; any other message type leaves the field unchanged but is still passed on.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (message is MakeCallResult)
            {
                this.callingConnection = (message as MakeCallResult).callingConnection;
            }

            base.getResult(message);
        }
    }
    /// <summary>
    /// Reply to a make-call request; its only payload is the calling connection.
    /// </summary>
    public class MakeCallResult : Result
    {
        public CSTAHandler.ConnectionID callingConnection;
      
        internal MakeCallResult(List<TLV> tlvList)
        {
            base.Populate (tlvList);
            // The first element of the populated argument is decoded as the connection identifier,
            // so the reply must contain at least one element.
            callingConnection = new ConnectionID(argument.TLVList[0]);
        }  
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Make Call Succeeded\n ConnectionID: CallID" 
                + callingConnection.CallID.CallIDString 
                + " Local Device"
                +callingConnection.LocalDeviceID.Number
                );
        }

    }

   
    public class GenerateDigits : Invoke
    {
        private Byte[] encodedMessage;
        /// <summary>
        /// Starts false and turns true only for a validated GenerateDigitsResult, which is what
        /// MakeGenerateDigits reports.
        /// </summary>
        bool success = false;
        public ConnectionID connectionToSendDigits { get; private set; }
        public String charactersToSend { get; private set; }

        public GenerateDigits(ConnectionID connectionToSendDigits, String charactersToSend, ConnectionHandler ch)
            :
            base(ch)
        {
            this.ch = ch;

            this.connectionToSendDigits = connectionToSendDigits;
            this.charactersToSend = charactersToSend;

            //build the generate digits message

            byte[] bConnectionOfDigits = connectionToSendDigits.encodedByteArray;
            // The characters become an ASN.1 IA5String and are placed in the sequence after the
            // connection bytes.
            byte[] bCharactersToSend = UniversalTypes.EncodeIA5String(charactersToSend);

            List<byte[]> generateTelephoneTonesValue = new List<byte[]>() { bConnectionOfDigits, bCharactersToSend };
            this.encodedMessage = UniversalTypes.EncodeSequence(generateTelephoneTonesValue);

            //Invoke class wrap
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 232);
        }
        /// <summary>
        /// Generate Digits.
        /// </summary>
        /// <returns>True if the digits were generated.</returns>
        public bool MakeGenerateDigits()
        {
            base.Reply(encodedMessage, this.ch,false);
            
            return success;   
        }

       
        /// <summary>
        /// Both Validates and the type test must pass; any other message stops here and never
        /// reaches base.getResult, whereas MakeCall and ParkCall always pass the message on.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (this.Validates(message))
            {
                if (message is CSTAHandler.GenerateDigitsResult)
                {
                    this.success = true;
                    base.getResult(message);
                }
            }
        }

        
    }
    /// <summary>
    /// Reply to a generate-digits request with no fields beyond those Populate fills; its arrival
    /// alone marks success.
    /// </summary>
    internal class GenerateDigitsResult : Result
    {
        internal GenerateDigitsResult(List<TLV> tlvList)
        {
            base.Populate(tlvList);
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Generate Digits Succeeded"
                );
        }
    }


    public class GenerateTelephonyTones : Invoke
    {
        private Byte[] encodedMessage;
        bool success = false;
        public CSTAHandler.ConnectionID connectionToSendTone { get; private set; }
        public CSTAHandler.TelephonyTone toneToSend { get; private set; }


        public GenerateTelephonyTones(CSTAHandler.ConnectionID connectionToSendTone, CSTAHandler.TelephonyTone toneToSend, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            this.ch = ch;

     

            this.connectionToSendTone = connectionToSendTone;
            this.toneToSend = toneToSend;

            //build the generate tone message
            byte[] bConnectionWithTone = connectionToSendTone.encodedByteArray;
            // The cast to byte keeps only the low eight bits of the tone value before EncodeEnum
            // encodes it.
            byte[] bToneToSend = UniversalTypes.EncodeEnum((byte)toneToSend);

            List<byte[]> generateTelephoneTonesValue = new List<byte[]>() { bConnectionWithTone, bToneToSend};
            this.encodedMessage = UniversalTypes.EncodeSequence(generateTelephoneTonesValue);

            //Invoke class wrap
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 233);
        }

        /// <summary>
        /// Generates the telephony tones.
        /// </summary>
        /// <returns>True if worked.</returns>
        public bool MakeGenerateTelephonyTones()
        {
            // This is the only request in the file that passes true as the third Reply argument.
            base.Reply(encodedMessage, this.ch,true);
          
            return success;
           
        }

      

        /// <summary>
        /// Uses the same gate as GenerateDigits: only a validated GenerateTelephonyTonesResult sets
        /// success and reaches base.getResult.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (this.Validates(message))
            {
                if (message is CSTAHandler.GenerateTelephonyTonesResult)
                {
                    this.success = true;
                    base.getResult(message);
                }
            }
        }

       
        
    }
    internal class GenerateTelephonyTonesResult : Result
    {
        internal GenerateTelephonyTonesResult(List<TLV> tlvList)
        {
            base.Populate(tlvList);
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Generate Telephony Tones Succeeded"
                );
        }
    }
        
     /// <summary>
     /// Request that stops the monitor named by a cross-reference ID; StopMonitor reports whether a
     /// MonitorStopResult came back.
     /// </summary>
     public class MonitorStopArgument : Invoke
    {

        private Byte[] encodedMessage;
        public CSTAHandler.MonitorCrossRefID MonitorCrossRefID;
        bool IsStopped = false;

        /// <summary>
        /// Builds no message bytes; it copies the parent request's invokeID into ch and takes the
        /// parent's opcode, so this object carries the same invoke ID and opcode as parentInvoke.
        /// </summary>
        internal MonitorStopArgument(Invoke parentInvoke, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            ch.invokeID = parentInvoke.ch.invokeID;
            this.opcode = parentInvoke.opcode;
        }
        public MonitorStopArgument(CSTAHandler.MonitorCrossRefID monitorCrossRefID, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {


            //Crossrefid - encoded context field (must change tag from 0 to 21)
            byte[] bMonitorCrossRefID = UniversalTypes.EncodeTLV(monitorCrossRefID.MonitorCrossRefByte, TagClass.CONTEXT_SPECIFIC, TagForm.PRIMITIVE, 21);


            // The sequence holds only the retagged cross-reference value.
            List<byte[]> monitorStopValue = new List<byte[]>() { bMonitorCrossRefID };
            this.encodedMessage = UniversalTypes.EncodeSequence(monitorStopValue);

            //Invoke class wrap
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 73);


        }



        /// <summary>
        /// Returns true only if getResult saw a MonitorStopResult before Reply returned; otherwise
        /// the flag stays false.
        /// </summary>
        public bool StopMonitor()
        {
            base.Reply(encodedMessage, this.ch,false);

            return IsStopped;
        }
        internal override void getResult(Message message)
        {
            // The flag is set before the base class releases the waiting caller.
            if (message is MonitorStopResult)
            {
                IsStopped = true;
            }

            base.getResult(message);

        }
    }

    /// <summary>
    /// Reply confirming a monitor stop; it carries nothing beyond what Populate reads.
    /// </summary>
    public class MonitorStopResult : Result
    {
       

        internal MonitorStopResult(List<TLV> tlvList)
        {
            base.Populate(tlvList);

        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Monitor Stopped"
                );
        }
    }
   
    /// <summary>
    /// Request to park a connection at a target device; MakeParkCall returns true when a
    /// ParkCallResult arrives.
    /// </summary>
    public class ParkCall : Invoke
    {
        private Byte[] encodedMessage;
        bool success = false;
        public ConnectionID parking { get; private set; }
        public DeviceObject parkTo { get; private set; }

        public ParkCall(ConnectionID parking, DeviceObject parkTo, ConnectionHandler ch)
            :
            base(ch)
        {
            this.ch = ch;

            this.parking = parking;
            this.parkTo = parkTo;

            byte[] bParking = parking.encodedByteArray;
            // The connection comes from encodedByteArray and the target device from ByteArray, and
            // the sequence keeps them in that order.
            byte[] bparkTo = parkTo.ByteArray;

            List<byte[]> parkCallValue = new List<byte[]>() { bParking, bparkTo };
            this.encodedMessage = UniversalTypes.EncodeSequence(parkCallValue);

            //Invoke class wrap
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 18);
        }

        /// <summary>
        /// Make a ParkCall.
        /// </summary>
        /// <returns>True if the call was parked.</returns>
        public bool MakeParkCall()
        {
            base.Reply(this.encodedMessage, this.ch,false);


            return success;
        }

       
        /// <summary>
        /// Every message is forwarded to base.getResult; only a ParkCallResult sets success first,
        /// and no Validates check is made here.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (message is ParkCallResult)
            {
                this.success = true;
            }

            base.getResult(message);
        }

       
       
    }
    /// <summary>
    /// Reply confirming a park; it has no fields of its own.
    /// </summary>
    public class ParkCallResult : Result
    {

        internal ParkCallResult(List<TLV> tlvList)
        {
            base.Populate(tlvList);
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Park Call Succeeded"
                );
        }
    }
}
