/*
 * Checks that the licence core stays unactivated after ClearRegistry, for the fixed key given to
 * ActivateKey, and for values written straight into the registry: GetLicenses returns null and
 * actState reads NOT_ACTIVATED. The tests share the keys software\CSvc1 and software\WinCarSvc1
 * under LocalMachine, so each clears them before or after use.
 */
using Microsoft.Win32;
using Xunit;

namespace lcra.Tests
{
    // The licence stays in force: with nothing valid stored, and for any key, the check refuses.
    public class LicenceRefusedTests
    {
        // The format the service accepts as a start argument (hex groups split by '-'); made up.
        private const string MadeUpKey = "0a1b2c3d-4e5f6a7b-8c9d0e1f-2a3b4c5d-6e7f8a9b-0c1d2e3f-4a5b6c7d";

        [Fact]
        public void EmptyRegistryIsNotActivated()
        {
            var core = new Core("SyroNix", Core.GetMachineCode());
            // ClearRegistry must report success, leaving nothing stored.
            Assert.True(core.ClearRegistry("", null, null));

            Assert.Null(core.GetLicenses());
            Assert.Equal("NOT_ACTIVATED", core.actState);
        }

        [Fact]
        public void MadeUpKeyIsRefusedAndNothingIsStored()
        {
            var core = new Core("SyroNix", Core.GetMachineCode());
            core.ClearRegistry("", null, null);

            // ActivateKey returns null for this key, and no CSvc1 key is created.
            Assert.Null(core.ActivateKey(MadeUpKey, null, null, ""));
            Assert.Equal("NOT_ACTIVATED", core.actState);
            Assert.Null(Registry.LocalMachine.OpenSubKey("software\\CSvc1"));
            Assert.Null(core.GetLicenses());
        }

        [Fact]
        public void MadeUpStoredLicenceIsRefusedAndCleared()
        {
            var core = new Core("SyroNix", Core.GetMachineCode());
            // Both values are written straight into the registry, as if stored by an earlier
            // activation.
            using (var lic = Registry.LocalMachine.CreateSubKey("software\\CSvc1"))
                lic.SetValue("rkey", MadeUpKey);
            using (var act = Registry.LocalMachine.CreateSubKey("software\\WinCarSvc1"))
                act.SetValue("A", "00112233445566778899aabbccddeeff738000");
            try
            {
                Assert.Null(core.GetLicenses());
                Assert.Equal("NOT_ACTIVATED", core.actState);
            }
            finally
            {
                // Clearing in finally keeps these values from reaching other tests; both keys must
                // then be gone.
                Assert.True(core.ClearRegistry("", null, null));
            }
            Assert.Null(Registry.LocalMachine.OpenSubKey("software\\CSvc1"));
            Assert.Null(Registry.LocalMachine.OpenSubKey("software\\WinCarSvc1"));
        }
    }
}
