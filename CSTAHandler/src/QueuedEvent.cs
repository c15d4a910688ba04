/*
 * Decodes a queued event report into typed fields and renders it as text. The constructor calls
 * Populate and then dispatches each child of argument on its context tag value. Unlisted tags are
 * ignored, and a repeated tag keeps the last value. Tag 1 carries two different things and is
 * split by its encoding form. GetMessageDescription formats the stored fields and writes the
 * optional devices only when they were present.
 */
using System.Collections.Generic;
using ASN1;


namespace CSTAHandler
{
    public class QueuedEvent : CSTAEventReportArgument
   {
       public ConnectionID queuedConnection { get; private set; }

       public DeviceObject queue { get; private set; }
       public DeviceObject callingDevice { get; private set; }

       public DeviceObject CalledDevice { get; private set; }

       public DeviceObject lastRedirectionDevice { get; private set; }

       /// <summary>
       /// Defaults to 0 when no primitive tag 1 arrives, so a count of 0 cannot be told apart from
       /// a missing count.
       /// </summary>
       public int callsInFront { get; private set; }

       public LocalConnectionState localConnectionState { get; private set; }

       public EventCause eventCause { get; private set; }

       public DeviceObject networkCallingDevice { get; private set; }
       public DeviceObject networkCalledDevice { get; private set; }
       public DeviceObject associatedCallingDevice { get; private set; }
       public DeviceObject associatedCalledDevice { get; private set; }

       internal QueuedEvent(List<TLV> tlvList, ConnectionHandler ch)
           : base(ch)
       {
           Populate(tlvList);


           foreach (TLV t in argument.TLVList)
           {
               switch (t.Tag.TagValue)
               {

                   // Tag 1 is shared. A primitive element is the integer count of calls ahead, and
                   // a constructed one is the calling device. For example, a primitive element
                   // whose value decodes to 3 sets callsInFront to 3 and leaves callingDevice
                   // null.
                   case 1:

                       if (t.Tag.TagForm == TagForm.Primitive)
                       {
                           callsInFront = UniversalTypes.FromByteArrayToInt(t.Value);
                       }
                       else
                           callingDevice = new DeviceObject(t);
                       break;
                   case 2:

                       CalledDevice = new DeviceObject(t);
                       break;

                   case 3:

                       queue = new DeviceObject(t);
                       break;

                   case 4:

                       lastRedirectionDevice = new DeviceObject(t);
                       break;

                   case 5:

                       associatedCallingDevice = new DeviceObject(t);
                       break;

                   case 6:

                       associatedCalledDevice = new DeviceObject(t);
                       break;

                   case 7:

                       networkCallingDevice = new DeviceObject(t);
                       break;

                   case 8:

                       networkCalledDevice = new DeviceObject(t);
                       break;

                   case 11:
                       
                       // Reads the connection by position, from the first child of the first
                       // argument element, rather than from t.
                       queuedConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                       break;
                   case 14:

                       localConnectionState = new LocalConnectionState(t);
                       break;

                   case 10:

                       eventCause = new EventCause(t);
                       break;
  
               }
           }
       }

       /// <summary>
       /// queuedConnection, queue, callingDevice and eventCause are used
       /// without null checks; callsInFront reads 0 when tag 1 was constructed or absent.
       /// </summary>
       public override string GetMessageDescription()
       {
           
           string s = string.Format(base.GetMessageDescription() + "\n Queued Event:(" + argument.TLVList.Count.ToString()+ ")" 
               +"\n      Queued ConnectionID: CallID:"+ queuedConnection.CallID.CallIDString 
               + ", Local device: " + queuedConnection.LocalDeviceID.Number
               +"\n      Queue device:"+queue.Number
               +"\n      CallingDevice:"+ callingDevice.Number
               +"\n      Calls in Front:"+callsInFront.ToString());

           if(CalledDevice!=null)           
               s += string.Format("\n     Called Device:" + CalledDevice.Number);

           if (lastRedirectionDevice != null)
               s += string.Format("\n     Last Redirecion Device:" + lastRedirectionDevice.Number);

           // The null-conditional operator makes this line end in an empty value when no state was
           // decoded, instead of throwing. The line label is still written.
           s += string.Format("\n     Local Connection State: " + localConnectionState?.State.ToString());
           s += string.Format("\n     Event Cause:" + eventCause.Cause.ToString());

           if (associatedCallingDevice != null)
               s += string.Format("\n     Associated Calling Device:" + associatedCallingDevice.Number);

           if (associatedCalledDevice != null)
               s += string.Format("\n     Associated Called Device:" + associatedCalledDevice.Number);

           if (networkCallingDevice != null)
               s += string.Format("\n     Network Calling Device:" + networkCallingDevice.Number);

           if (networkCalledDevice != null)
               s += string.Format("\n     Network Called Device:" + networkCalledDevice.Number);

           return s;
       }

   }
}
