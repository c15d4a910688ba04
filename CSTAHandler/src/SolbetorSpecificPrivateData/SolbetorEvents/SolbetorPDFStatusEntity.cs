/*
 * Decodes a private event carrying a target device, an originating device and an on/off status,
 * read in that order from the first argument element.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorPDFStatusEntity : SolbetorPrivateEvent
    {
        List<TLV> args;
        public DeviceObject TargetDevice { get; private set; }
        public DeviceObject OriginatedDevice { get; private set; }
        public Boolean Status { get; private set; }

        /// <summary>
        /// Leaves all three properties unset; only the list-taking constructor decodes them.
        /// </summary>
        public SolbetorPDFStatusEntity(ConnectionHandler ch)
            : base(ch)
        {
        }
        internal SolbetorPDFStatusEntity(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            args = argument.TLVList[0].TLVList;
            TargetDevice = new DeviceObject(args[0],false);
            OriginatedDevice = new DeviceObject(args[1],false);
            // Any nonzero first byte counts as true.
            Status = (args[2].Value[0] == 0x00) ? false : true;
        }

    }
}
