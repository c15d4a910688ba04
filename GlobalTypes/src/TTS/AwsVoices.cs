/*
 * Fetches the Amazon Polly voice list for given keys and region and reports it through
 * EventVoicesReceived. Subscribers receive the list on success or null on any failure, so they
 * must handle null.
 */
using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using System;
using System.Collections.Generic;

namespace GlobalTypes.TTS
{
    public class AwsVoices
    {
        public List<Voice> voices;
        public delegate void VoicesReceivedHandler(List<Voice> voices);
        public event VoicesReceivedHandler EventVoicesReceived;

        public AwsVoices(Configurations.AppSettings.Settings settings)
        {
            // Starts empty, so voices is never null before a fetch.
            this.voices = new List<Voice>();
        }

        public void PopulateVoices(string akey, string skey, RegionEndpoint regionalEndpoint)
        {
            try
            {
                using (AmazonPollyClient client = new AmazonPollyClient(akey, skey, regionalEndpoint))
                {
                    DescribeVoicesRequest dvr = new DescribeVoicesRequest();
                    DescribeVoicesResponse dvResult = client.DescribeVoices(dvr);
                    // Replaces the list only on success; a failed fetch keeps the previous one.
                    this.voices = dvResult.Voices;

                    EventVoicesReceived?.Invoke(this.voices);
                }

            }
            catch (Exception) 
            {
                EventVoicesReceived?.Invoke(null);
            }
        }
    }
}
