using System;
using System.Collections.Generic;
using System.Linq;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    /// <summary>
    /// Publish the revision number of System Data whenever System Data is updated
    /// with a SOLBETOR provider.
    /// </summary>
    public class SolbetorSystemDataRevisionEntity : CSTAEventReportArgument
    {
        /// <summary>
        /// Temporary list to hold the decoded TLVs for the recieved event.
        /// </summary>
        private List<TLV> args;

        /// <summary>
        /// The hex code, mapping the source of the the event
        /// </summary>
        public string SystemDataRevisionOctetString { get; private set; }

        /// <summary>
        /// The raw byte array or the event
        /// </summary>
        public byte[] ByteArray { get; private set; }
        

        /// <summary>
        /// Decodes the event received from the server.
        /// </summary>
        internal SolbetorSystemDataRevisionEntity(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            // Populate sets argument, which is read on the next line.
            Populate(tlvList);

            args = argument.TLVList;
            // The octet string and ByteArray both come from the same TLV, so they describe the
            // same bytes in the same order.
            SystemDataRevisionOctetString = UniversalTypes.GetOctetString(args[0].TLVList[0].TLVList[0].Value);
            ByteArray = args[0].TLVList[0].TLVList[0].Value;

        }

        /// <summary>
        /// This builds the entity from raw revision bytes that do not come from a received event;
        /// args stays null in that case.
        /// </summary>
        internal SolbetorSystemDataRevisionEntity(Byte[] byteArray, ConnectionHandler ch) :
            base(ch)
        {
            ByteArray = byteArray;
            SystemDataRevisionOctetString = UniversalTypes.GetOctetString(ByteArray);
        }

        /// <summary>
        /// Names of the system data records, in the order in which they appear in the revision record.
        /// </summary>
        private string[] names = new string[]{
                                             "featureList"
                                            ,"trunkGroup"
                                            ,"extensionGroup"
                                            ,"pickupGroup"
                                            ,"pagingGroup"
                                            ,"incomingGroup"
                                            ,"vmGroup"
                                            ,"trkGMember"
                                            ,"extGMember"
                                            ,"incomGMember"
                                            ,"vmGMember"
                                            ,"speedDial"
                                            ,"broadcastGroup"
                                            ,"broadcastGMember"
                                            ,"externalSens"
                                            ,"pdn"
                                            ,"none"
                                            ,"none"
        };

        /// <summary>
        /// Return a string with all details about the event.
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            string details = string.Format(base.GetMessageDescription() + "\n System Data Revision Record Event:()"
                                            + "\n     Revision Record String: \n");
            return details + GetPrintedDetails();
        }

        /// <summary>
        /// Prints the System Data Revision in groups of four values,
        /// followed by the same bytes in hex format with the record names.
        /// </summary>
        /// <returns></returns>
        public string GetPrintedDetails()
        {
            // The value is split on single spaces, so every byte must give exactly one token or
            // the columns stop lining up with ByteArray.
            string[] arrayStr = SystemDataRevisionOctetString.Split(' ');

            string print = "\r\n";
            string bytePrint = "\r\n";

            int conter = 0;

            // The loop reads four tokens and four bytes per pass; a length that is not a multiple
            // of four goes out of range on the last pass.
            for (int i = 0; i < arrayStr.Length; i += 4)
            {
                print += string.Format(arrayStr[i].PadLeft(3,' ') + "  "
                                        + arrayStr[i+1].PadLeft(5,' ') + "  "
                                        + arrayStr[i+2].PadLeft(7,' ') + "  "
                                        + arrayStr[i+3].PadLeft(7,' ') + "\n");
               

                // Each row is the record index, its name and the same four bytes in two-digit hex,
                // e.g. row 1 is "trunkGroup" and bytes 4 to 7.
                bytePrint +=  conter.ToString().PadRight(3,' ') + "   " 
                            + names[conter].PadRight(35,' ') + ByteArray[i].ToString("X2")
                            + ByteArray[i+1].ToString("X2").PadLeft(8,' ')
                            + ByteArray[i+2].ToString("X2").PadLeft(8,' ')
                            + ByteArray[i + 3].ToString("X2").PadLeft(8,' ') + "\r\n";
                conter++;
            }
            return print + "\r\nHex format:\r\n" + bytePrint;
        }
    }
}
