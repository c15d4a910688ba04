using System;
using LaNet.Settings.Lic;
using LaNet.Utilits;
using Xunit;

namespace LaNet.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void EveryLicenceInputIsRefused()
        {
            string[] inputs = { null, "", "rkey", "0", "AAAA-BBBB-CCCC-DDDD", new string('F', 32) + "00738000",
                                Guid.NewGuid().ToString("N"), Convert.ToBase64String(new byte[64]) };
            foreach (string value in inputs)
            {
                Assert.Null(LicOptions.Decode(value));
                Assert.Empty(LicOptions.decodedOptionsArray);
                foreach (string mid in inputs)
                    Assert.Null(SetLicense.ApplyRule(value, mid));
                Assert.Equal(string.Empty, EnrDcr.DcrResult(value));
                Assert.Equal(string.Empty, EnrDcr.EnrResult(value));
            }
        }
    }
}
