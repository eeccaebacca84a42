using System.Collections.Specialized;
using Xunit;

namespace BelnoRix.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingsAreReadFromTheRegistryWithTheirDefaults()
        {
            // InstallPath is restored afterwards because the other tests build their paths from
            // it.
            object installPath = Reg.Get("InstallPath");
            try
            {
                Reg.Set("InstallPath", "/tmp/zd-settings");
                // A trailing separator is appended to the stored path.
                Assert.Equal("/tmp/zd-settings/", Config.InstallPath);
            }
            finally
            {
                Reg.Set("InstallPath", installPath);
            }

            // With the value deleted, the setting falls back to false.
            Reg.Delete("IsStatus");
            Assert.False(Config.IsStatus);
            Reg.Set("IsStatus", 1);
            Assert.True(Config.IsStatus);
            Reg.Delete("IsTouchGoesNextAd");
            Assert.False(Config.IsTouchGoesNextAd);

            // The players are chosen by registry strings, parsed into their enums.
            Reg.Set("mp", "3");
            Reg.Set("vc", "5");
            Assert.Equal(GlobalEnums.eVideoPlayerType.VLC, Config.VideoPlayerType);
            Assert.Equal(GlobalEnums.eVideoCapture.Avermedia, Config.VideoCaptureType);
        }

        [Fact]
        public void NoRegistrySwitchesReturnTheAssignedValue()
        {
            // The registry holds the opposite values, so each assertion shows that the assigned
            // value wins while its switch is on.
            Reg.Set("IsStatus", 1);
            Reg.Set("DisplayID", "17");
            try
            {
                Config.IsStatusNoReg = true;
                Config.IsStatus = false;
                Assert.False(Config.IsStatus);

                Config.RegDisplayIdNoReg = true;
                Config.RegDisplayId = "99";
                Assert.Equal("99", Config.RegDisplayId);

                Config.IsDebugNoReg = Config.IsAnimatedGifNoReg = Config.IsMP4MovieCenterNoReg = true;
                Config.IsDebug = false;
                Config.IsAnimatedGif = Config.IsMP4MovieCenter = true;
                Assert.False(Config.IsDebug);
                Assert.True(Config.IsAnimatedGif);
                Assert.True(Config.IsMP4MovieCenter);

                // Windowed has no switch: an assigned value stands while the registry holds
                // neither IsWindowed nor IsDemo.
                Config.IsWindowed = true;
                Assert.True(Config.IsWindowed);
            }
            finally
            {
                // The values are put back before their switches go off, leaving later tests the
                // registry's view.
                Config.IsDebug = true;
                Config.IsAnimatedGif = Config.IsMP4MovieCenter = Config.IsWindowed = false;
                Config.IsDebugNoReg = Config.IsAnimatedGifNoReg = Config.IsMP4MovieCenterNoReg = false;
                Config.IsStatusNoReg = false;
                Config.RegDisplayIdNoReg = false;
                Reg.Delete("DisplayID");
            }
            // With DisplayID deleted and its switch off, the display id reads "0".
            Assert.Equal("0", Config.RegDisplayId);
        }

        [Fact]
        public void ServerUrlsAreBuiltFromServerUrlOrApplianceAddress()
        {
            object serverUrl = Reg.Get("ServerURL");
            try
            {
                Reg.Set("ServerURL", "127.0.0.1:8080");
                Assert.Equal("http://127.0.0.1:8080/", Config.Url_Server);
                Assert.Equal("http://127.0.0.1:8080/images/db/a.jpg", Config.Url_Media("a.jpg"));
                Assert.Equal("http://127.0.0.1:8080/log/create", Config.Url_Log);

                Reg.Set("DisplayID", "42");
                Assert.Equal("http://127.0.0.1:8080/schedule/42", Config.Url_Schedule);
                Reg.Delete("DisplayID");
                // Without DisplayID, the schedule is asked for by MAC address.
                Assert.Equal("http://127.0.0.1:8080/schedule/" + Config.MacAddress, Config.Url_Schedule);

                Reg.Set("ServerURL", "https://127.0.0.1:8443");
                Assert.Equal("https://127.0.0.1:8443/", Config.Url_Server);
                Reg.Delete("ServerURL");
                // With ServerURL gone, the URLs are built from ApplianceIPAddress.
                Reg.Set("ApplianceIPAddress", "127.0.0.1");
                Assert.Equal("http://127.0.0.1/exes/setup.exe", Config.Url_Executable("setup.exe"));
            }
            finally
            {
                Reg.Delete("ApplianceIPAddress");
                // ServerURL is only put back if it was set, since TestServer normally points it at
                // itself.
                if (serverUrl != null)
                    Reg.Set("ServerURL", serverUrl);
            }
        }

        [Fact]
        public void UpdateConfigTakesOnlyWhatTheScheduleCarries()
        {
            // This sets a known baseline: a 10000 ms retry interval and a VM memory of 1024.
            Help.Configure("bps='0' interval_retryonerror='10000' client_max_vmmemory='1024'");
            Reg.Delete("ClientMaxVM");
            Reg.Set("ClientMaxMemory", 2048);
            try
            {
                // "soon" is not a number, so the retry interval keeps 10000. ClientMaxMemory in
                // the registry (2048) outranks the schedule's 512. With ClientMaxVM deleted, the
                // schedule's 640 is taken. System_Max_Memory, given by neither, reads 80.
                Help.Configure("bps='7' interval_retryonerror='soon' client_max_memory='512' client_max_vmmemory='640'");
                Assert.Equal(7, Config.DownloaderBPS);
                Assert.Equal(10000, Config.Interval_RetryOnError);
                Assert.Equal(2048, Config.Client_Max_Memory);
                Assert.Equal(640, Config.Client_Max_VMMemory);
                Assert.Equal(80, Config.System_Max_Memory);
            }
            finally
            {
                Reg.Delete("ClientMaxMemory");
                Help.Configure("bps='0'");
            }
        }

        [Fact]
        public void WebBrowserClientIsStreamOnly()
        {
            try
            {
                ZalnoDorSettings.ClientType = GlobalEnums.eClientType.WebBrowserAX;
                Assert.True(ZalnoDorSettings.IsStreamOnly);
            }
            finally
            {
                // Both are reset, since the test only shows that setting ClientType turns
                // IsStreamOnly on.
                ZalnoDorSettings.ClientType = GlobalEnums.eClientType.None;
                ZalnoDorSettings.IsStreamOnly = false;
            }
        }

        [Fact]
        public void QueryStringsAreParsedAndBuilt()
        {
            // The leading '?' is dropped and key order kept, and the built string has no '?'.
            NameValueCollection values = Logger.NameValueCollection("?a=1&b=2");
            Assert.Equal(new[] { "a", "b" }, values.AllKeys);
            Assert.Equal("1", values["a"]);
            Assert.Equal("2", values["b"]);
            Assert.Equal("a=1&b=2", Logger.ConstructQueryString(values));
        }
    }
}
