/*
 * Turns an AWS region code string into the SDK's RegionEndpoint, which is read afterwards from the
 * Endpoint property. Matching is exact and case-sensitive, so "US-EAST-1", a padded string, an
 * unlisted code or null matches no case and leaves Endpoint null.
 */
using Amazon;

namespace GlobalTypes.TTS
{
    public class AwsEndpoint
    {
        /// <summary>
        /// Settable, so a caller can replace the mapped endpoint after construction.
        /// </summary>
        public RegionEndpoint Endpoint { get; set; }

        /// <summary>
        /// Only this constructor assigns Endpoint here, with no default case and no exception for
        /// an unknown code.
        /// </summary>
        public AwsEndpoint(string awsEndpoint)
        {
            // Switching on a null string selects no case rather than throwing.
            switch ( awsEndpoint )
            {
                case "us-east-1":
                    Endpoint = RegionEndpoint.USEast1;
                    break;
                case "us-west-1":
                    Endpoint = RegionEndpoint.USWest1;
                    break;
                case "us-west-2":
                    Endpoint = RegionEndpoint.USWest2;
                    break;
                case "ap-east-1":
                    Endpoint = RegionEndpoint.USEast1;
                    break;
                case "ap-south-1":
                    Endpoint = RegionEndpoint.APSouth1;
                    break;
                case "ap-northeast-1":
                    Endpoint = RegionEndpoint.APNortheast1;
                    break;
                case "ap-northeast-2":
                    Endpoint = RegionEndpoint.APNortheast2;
                    break;
                case "ap-southeast-1":
                    Endpoint = RegionEndpoint.APSoutheast1;
                    break;
                case "ap-southeast-2":
                    Endpoint = RegionEndpoint.APSoutheast2;
                    break;
                case "cn-northwest-1":
                    Endpoint = RegionEndpoint.CNNorthWest1;
                    break;
                case "ca-central-1":
                    Endpoint = RegionEndpoint.CACentral1;
                    break;
                case "eu-central-1":
                    Endpoint = RegionEndpoint.EUCentral1;
                    break;
                case "eu-west-1":
                    Endpoint = RegionEndpoint.EUWest1;
                    break;
                case "eu-west-2":
                    Endpoint = RegionEndpoint.EUWest2;
                    break;
                case "eu-west-3":
                    Endpoint = RegionEndpoint.EUWest3;
                    break;
                case "sa-east-1":
                    Endpoint = RegionEndpoint.SAEast1;
                    break;
                // Listing order does not matter, since every case label is a distinct constant
                // string.
                case "us-east-2":
                    Endpoint = RegionEndpoint.USEast2;
                    break;
            }
        }
    }
}
