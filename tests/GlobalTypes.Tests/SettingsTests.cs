/*
 * Saves settings, users and SIP accounts as XML and loads them back, then checks that the loaded
 * values reach the static lists OCM_Users and OCM_SIP_Accounts and their lookups. A second test
 * round-trips objects through BinaryObjectSerialization and shows that a DateTimeFormatInfo is
 * restored while a Hashtable is not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using GlobalTypes.TTS;
using Xunit;

namespace GlobalTypes.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsUsersAndAccountsAreSavedAndLoaded()
        {
            using (var dir = new WorkDir())
            {
                var settings = new Settings { PG_TableName = "campaign_input", IsCarmonaUsed = true, UseAwsTTS = true };
                // The first VoiceProperties constructor argument comes back as Rate, 3 here, after
                // the dictionaries are saved and loaded.
                settings.AwsLangVoice.Add("en-gb", new VoiceProperties(3, 1) { LanguageCode = "en-gb" });
                settings.WinLangVoice.Add("ESPEAK_RU-RU_RU", new VoiceProperties(-2) { LanguageCode = "ru" });
                Assert.True(XmlObjectSerialization.SerializeObjSettings("settings.xml", settings));
                var s = (Settings)XmlObjectSerialization.DeserializeObjSettings("settings.xml", typeof(Settings));
                Assert.Equal("campaign_input", s.PG_TableName);
                Assert.True(s.IsBralerioUsed);
                Assert.Equal(3, s.AwsLangVoice["en-gb"].Rate);
                Assert.Equal("ru", s.WinLangVoice["ESPEAK_RU-RU_RU"].LanguageCode);

                var users = new List<User> { new User { UserGuid = Guid.NewGuid(), Name = "Operator", Login = "op", IsActive = true } };
                Assert.True(XmlObjectSerialization.SerializeObjSettings("ocmusers.xml", users));
                // The loaded list replaces OCM_Users.OcmUsers, the static list that GetUserByLogin
                // and CheckUserExisits search.
                OCM_Users.OcmUsers = (List<User>)XmlObjectSerialization.DeserializeObjSettings("ocmusers.xml", typeof(List<User>));
                Assert.Equal("Operator", OCM_Users.GetUserByLogin("op").Name);
                Assert.True(OCM_Users.CheckUserExisits(users[0].UserGuid));

                var account = new SipAccount
                {
                    accountID = Guid.NewGuid(), AccountName = "Line 1", ID = "101", Password = "pw", Server = "127.0.0.1",
                    ProxyServer = "127.0.0.1:5070", Extension = "101", MultiChannel = true, OptionsAllowed = true, OptionsListenPort = 5090,
                    TransferMode = TransferMode.BlindXfr, RegisterState = RegisterStates.Registered
                };
                Assert.True(XmlObjectSerialization.SerializeObjSettings("ocmsipaccounts.xml", new List<SipAccount> { account }));
                OCM_SIP_Accounts.OcmSipAccounts = (List<SipAccount>)XmlObjectSerialization.DeserializeObjSettings("ocmsipaccounts.xml", typeof(List<SipAccount>));
                SipAccount a = OCM_SIP_Accounts.GetAccountByID(account.accountID);
                Assert.Equal("101", a.Id);
                Assert.Equal(5070, a.ProxyPort);
                Assert.Equal("127.0.0.1", a.ProxyIP.ToString());
                Assert.Equal(5090, a.ListenPort);
                Assert.True(a.IsMultichannel && a.IsOptionsAllowed);
                Assert.Equal(TransferMode.AsteriskBlind, a.TransferMode);
                Assert.Equal(RegisterStates.UNDEFINED, a.RegisterState);   // run-time state is not saved
            }
        }

        [Fact]
        public void Base64ObjectIsReadOnlyWhenItIsOfAnExchangedType()
        {
            object decoded = null;
            // The ru-RU format is serialized and read back, and its short date pattern shows the
            // object arrived whole.
            BinaryObjectSerialization.Deserialization(BinaryObjectSerialization.Serialization(System.Globalization.CultureInfo.GetCultureInfo("ru-RU").DateTimeFormat), ref decoded);
            Assert.Equal("dd.MM.yyyy", ((System.Globalization.DateTimeFormatInfo)decoded).ShortDatePattern);

            decoded = null;
            // For a Hashtable, Deserialization leaves the ref argument null without throwing, so
            // callers must check it for null.
            BinaryObjectSerialization.Deserialization(BinaryObjectSerialization.Serialization(new System.Collections.Hashtable { { "key", "value" } }), ref decoded);
            Assert.Null(decoded);
        }
    }
}
