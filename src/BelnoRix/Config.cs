/*
 * Holds the application's settings in static fields and exposes them through static properties,
 * many of which reread a value under the current user's SOFTWARE\ZalnoDor registry key on each get
 * and cache it in the backing field. Where a getter checks IsNoRegistryMode or its own ...NoReg
 * flag and either is true, it skips the registry and returns the field as it stands, which is its
 * initializer or whatever a setter stored. Timing and memory limits come instead from
 * UpdateConfig, which copies attributes of a schedule XmlElement into the interval fields, with
 * registry overrides for the two client memory limits. MacAddress settles a machine address on
 * first use, through WMI or Util.GetMacAddress, and records it as DefaultMAC. The Url_* members
 * build server URLs on top of Url_Server, which recomputes its base from the registry on each
 * call. Every registry read sits in a try block whose catch falls back to a value chosen per
 * property.
 */
using System;
using System.Management;
using System.Collections;
using System.Xml;
using System.IO;
using Microsoft.Win32;

namespace BelnoRix
{
    /// <summary>
    /// config
    /// all static
    /// </summary>
    public class Config
    {
        #region static members
        /// <summary>
        /// Last display ID resolved by RegDisplayId or assigned to it; returned as is, without the
        /// "0" substitution, whenever registry reading is off for that property.
        /// </summary>
        private static string _RegDisplayId = "";
        /// <summary>
        /// When true, RegDisplayId returns _RegDisplayId without touching the registry, the same
        /// effect IsNoRegistryMode has; the other ...NoReg flags below work the same way for their
        /// own properties.
        /// </summary>
        public static bool RegDisplayIdNoReg = false;
        private static string _XMLDisplayId = "";
        /// <summary>
        /// Returned as stored only in no-registry mode; otherwise every InstallPath get overwrites
        /// it from the registry or the built-in default.
        /// </summary>
        private static string _InstallPath = "";
        private static int _Installed_Flash_Version = 0;
        private static string _Installed_IE_Version = "";
        /// <summary>
        /// Global switch checked by many getters, including InstallPath, AdTestingDuration,
        /// Url_Server and those paired with a ...NoReg flag; getters without the check, such as
        /// Sync, LogoPath or IsTouchGoesNextAd, read the registry regardless.
        /// </summary>
        private static Boolean _IsNoRegistryMode = false;
        /// <summary>
        /// Used until an "mp" registry value is read, and kept when that value is absent or reading
        /// fails.
        /// </summary>
        private static GlobalEnums.eVideoPlayerType _VideoPlayerType = GlobalEnums.eVideoPlayerType.DirectShow;
        /// <summary>
        /// Used until a "vc" registry value is read, and kept when that value is absent or reading
        /// fails.
        /// </summary>
        private static GlobalEnums.eVideoCapture _VideoCaptureType = GlobalEnums.eVideoCapture.Mplayer;
        /// <summary>
        /// Gates both VideoPlayerType and VideoCaptureType, so setting it stops both registry reads
        /// at once.
        /// </summary>
        public static Boolean IsVideoPlayerTypeNoReg = false;
        private static bool _IsSmartThreadPool = true;
        public static bool IsSmartThreadPoolNoReg = false;
        private static bool _IsAllowResolutionChange = true;
        public static bool IsAllowResolutionChangeNoReg = false;
        private static bool _IsAllowMasterVolumeChange = true;
        public static bool IsAllowMasterVolumeChangeNoReg = false;
        private static bool _IsTouchGoesNextAd = false;
        private static bool _IsDiagnose = true;
        public static bool IsDiagnoseNoReg = false;
        private static bool _IsInfo = true;
        public static bool IsInfoNoReg = false;
        private static bool _IsStatus = false;
        public static bool IsStatusNoReg = false;
        private static bool _IsDiagnosticScreen = false;
        public static Boolean IsDiagnosticScreenNoReg = false;
        private static bool _IsSetWorkingSetSize = true;
        private static bool _IsOffline = false;
        public static bool IsOfflineNoReg = false;
        private static bool _IsLogUpload = true;
        public static bool IsLogUploadNoReg = false;
        private static bool _IsLogError = false;
        public static bool IsLogErrorNoReg = false;
        private static bool _IsForceOpen = false;
        public static bool IsForceOpenNoReg = false;
        private static bool _IsScreenshot = true;
        /// <summary>
        /// Starts true, unlike every other ...NoReg flag here, so IsScreenshot ignores the registry
        /// and returns its stored value until this flag is cleared.
        /// </summary>
        public static bool IsScreenshotNoReg = true;
        private static bool _IsNotChangeTimeZone = false;
        private static bool _IsMostTop = true;
        public static bool IsMostTopNoReg = false;
        /// <summary>
        /// While true, IsMostTop stops reading the registry and returns the stored _IsMostTop, so a
        /// value given to its setter sticks.
        /// </summary>
        private static bool _IsHotKeyF9Pressed = false;
        private static bool _IsFlashBrowser = false;
        private static bool _IsDirectShowLoopBack = false;
        private static bool _IsFlashLoopBack = false;
        private static Boolean _IsDebug = true;
        public static Boolean IsDebugNoReg = false;
        private static bool _IsHideCursor = false;
        public static bool IsHideCursorNoReg = false;
        private static bool _IsDetectIfWebsiteUp = false;
        private static bool _IsErrorWindowPatch = true;
        private static bool _IsHideTaskbar = false;
        /// <summary>
        /// Written by IsWindowed when it falls through to the IsDemo registry value; no getter in
        /// this class returns it directly.
        /// </summary>
        private static bool _IsDemo = false;
        public static bool _IsDisplayOpen = false;
        private static bool _IsAnimatedGif = false;
        public static bool IsAnimatedGifNoReg = false;
        private static bool _IsNoNetworkPlayAd = false;
        public static bool IsNoNetworkPlayAdNoReg = false;
        /// <summary>
        /// Declared without an initializer, so it starts false; the same holds for
        /// _IsDownloadMplayer below.
        /// </summary>
        private static bool _IsMP4MovieCenter;
        public static bool IsMP4MovieCenterNoReg = false;
        private static bool _IsDownloadMplayer;
        public static bool IsDownloadMplayerNoReg = false;
        private static bool _IsWindowed = false;
        /// <summary>
        /// Copy of Path.DirectorySeparatorChar used to build the default InstallPath and to make
        /// sure it ends with a separator.
        /// </summary>
        public static char DirectorySeparatorChar = Path.DirectorySeparatorChar;
        /// <summary>
        /// Cache for Sync: while it is empty the getter rereads the registry, and once a non-empty
        /// value is stored it is returned with no further reads.
        /// </summary>
        private static string _Sync = "";
        /// <summary>
        /// Rewritten on every Url_Server get unless registry use is off, so a value from the setter
        /// survives only in no-registry mode or with Url_ServerNoReg set.
        /// </summary>
        private static string _Url_Server = "";
        private static string _LogoPath = "";
        public static Boolean Url_ServerNoReg = false;

        /// <summary>
        /// Stays -1 until a numeric AdTestingDuration value is read from the registry or assigned
        /// through the setter.
        /// </summary>
        private static Int32 _AdTestingDuration = -1;
        /// <summary>
        /// Defaults written as multiples of 1000; UpdateConfig replaces most of them from XML
        /// attributes, and none of these is read from the registry.
        /// </summary>
        private static Int32 _Interval_AdWindow_ReadSchedule = 15 * 1000;
        private static Int32 _Interval_Download_Download = 5 * 1000;
        private static Int32 _Interval_Download_Maintain = 5 * 1000;
        private static Int32 _Interval_LauncherWindow_Download = 15 * 1000;
        private static Int32 _Interval_LauncherWindow_Launch = 1 * 1000;
        private static Int32 _Interval_Logger_Upload = 30 * 1000;
        private static Int32 _Interval_RetryOnError = 10 * 1000;
        private static Int32 _Interval_StatusWindow_UpdateStatus = 5 * 1000;
        private static Int32 _Interval_AdImmediate = 5 * 1000;
        private static Int32 _Interval_TimeSyncer_Send = 3 * 1000;
        private static Int32 _Interval_TimeSyncer_NTPTimer = 5 * 1000;
        private static Int32 _Interval_Maintance_Section = 45 * 1000;
        private static Int32 _DownloaderBPS = 0; //0=pull as fast as possible

        /// <summary>
        /// Defaults until UpdateConfig runs; for the two client limits a ClientMaxMemory or
        /// ClientMaxVM registry DWORD takes priority over the XML attribute.
        /// </summary>
        private static Int32 _Client_Max_Memory = 1024;
        private static Int32 _Client_Max_VMMemory = 1024;
        private static Int32 _System_Max_Memory = 80;
        #endregion
        #region basic getters and setters
        /// <summary>
        /// Plain stored value with no registry read; Url_Infocell appends it to the server base
        /// URL.
        /// </summary>
        public static String XMLDisplayId
        {
            get
            {
                return _XMLDisplayId;
            }
            set
            {
                _XMLDisplayId = value;
            }
        }
        /// <summary>
        /// Stored exactly as given; nothing in this class fills it.
        /// </summary>
        public static int Installed_Flash_Version
        {
            get
            {
                return _Installed_Flash_Version;
            }
            set
            {
                _Installed_Flash_Version = value;
            }
        }
        public static String Installed_IE_Version
        {
            get
            {
                return _Installed_IE_Version;
            }
            set
            {
                _Installed_IE_Version = value;
            }
        }
        /// <summary>
        /// Affects only later getter calls; values already cached in backing fields are kept and
        /// are then returned as they stand.
        /// </summary>
        public static bool IsNoRegistryMode
        {
            get
            {
                return _IsNoRegistryMode;
            }
            set
            {
                _IsNoRegistryMode = value;
            }
        }
        #endregion
        #region registry config

        #region RegDisplayId
        /// <summary>
        /// Gets the registry display ID.
        /// </summary>
        /// <value>The registry display ID.</value>
        public static String RegDisplayId
        {
            // Rereads DisplayID on each get and caches it; an absent, empty or unreadable value
            // yields "0", which Url_Schedule answers by using MacAddress instead.
            get
            {
                String value = null;
                try
                {
                    // With registry reading off, the cached value is returned before the "0"
                    // fallback below can apply.
                    if (_IsNoRegistryMode == false && RegDisplayIdNoReg == false)
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // A missing ZalnoDor key makes OpenSubKey return null. The exception
                            // from calling GetValue on it is swallowed, which leaves value null.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DisplayID") != null)
                                value = key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DisplayID").ToString();
                        }
                    }
                    else
                    {
                        return _RegDisplayId;
                    }
                }
                catch
                {
                }
                // Example: a DisplayID stored as DWORD 12 gives "12" through ToString; an empty
                // string value or a missing key gives "0".
                String newDisplayId = (value != null && value.Length > 0) ? value : "0";
                _RegDisplayId = newDisplayId;
                return newDisplayId;
            }
            // The assigned value is only returned while registry reading is off for this property;
            // the next registry-reading get overwrites it.
            set
            {
                _RegDisplayId = value;
            }
        }
        #endregion
        #region InstallPath
        public static String InstallPath
        {
            get
            {
                String value = null;
                // In no-registry mode the stored _InstallPath is returned exactly as assigned,
                // with no trailing-separator fix.
                if (_IsNoRegistryMode == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("InstallPath") != null)
                                value = key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("InstallPath").ToString();
                        }
                    }
                    catch
                    {
                    }
                    // Falls back to an ads folder at the root of drive C when InstallPath is
                    // absent, empty, unreadable or the ZalnoDor key is missing.
                    _InstallPath = (value != null && value.Length > 0) ? value : "C:" + DirectorySeparatorChar + "ads" + DirectorySeparatorChar;
                    // Guarantees a trailing separator so callers can append file names directly; a
                    // stored D:\media becomes D:\media\ while D:\media\ is left as it is.
                    if (_InstallPath.EndsWith(DirectorySeparatorChar.ToString()) == false)
                        _InstallPath = _InstallPath + DirectorySeparatorChar;
                }
                return _InstallPath;
            }
            set
            {
                // Survives only in no-registry mode, since any other get replaces it; no trailing
                // separator is added here.
                _InstallPath = value;
            }
        }
        #endregion
        #region IsAllowResolutionChange
        public static bool IsAllowResolutionChange
        {
            get
            {
                if (_IsNoRegistryMode == false && IsAllowResolutionChangeNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // Pattern shared by the boolean getters below: a DWORD of exactly 1
                            // reads as true and any other number as false, while a value of
                            // another type makes the int cast throw and the catch leaves the field
                            // unchanged.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAllowResolutionChange") != null)
                                return _IsAllowResolutionChange = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAllowResolutionChange") == 1);
                        }
                    }
                    catch
                    {
                    }
                }
                return _IsAllowResolutionChange;
            }
            set
            {
                _IsAllowResolutionChange = value;
            }
        }
        #endregion
        public static bool IsAllowMasterVolumeChange
        {
            get
            {
                // Same read as IsAllowResolutionChange, against the IsAllowMasterVolumeChange
                // value and gated by its own NoReg flag; with no value the initial true stands.
                if (_IsNoRegistryMode == false && IsAllowMasterVolumeChangeNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAllowMasterVolumeChange") != null)
                                return _IsAllowMasterVolumeChange = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAllowMasterVolumeChange") == 1);
                        }
                    }
                    catch
                    {
                    }
                }
                return _IsAllowMasterVolumeChange;
            }
            set
            {
                _IsAllowMasterVolumeChange = value;
            }
        }
        #region AdTestingDuration
        public static System.Int32 AdTestingDuration
        {
            get
            {

                // No ...NoReg flag here; only IsNoRegistryMode stops the read.
                if (_IsNoRegistryMode == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // The value is turned to text and parsed, so both a DWORD 30 and the
                            // string "30" give 30; non-numeric text throws in Int32.Parse and the
                            // previous value, initially -1, is returned.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("AdTestingDuration") != null)
                                return _AdTestingDuration = Int32.Parse(key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("AdTestingDuration", "-1").ToString());
                        }
                    }
                    catch
                    {
                    }
                }
                return _AdTestingDuration;
            }
            set
            {
                _AdTestingDuration = value;
            }
        }
        #endregion
        #region IsTouchGoesNextAd
        public static bool IsTouchGoesNextAd
        {
            get
            {
                // Read-only and not gated by any flag: it consults the registry on every get even
                // in no-registry mode, returning the last value read, initially false, when the
                // value is absent or unreadable.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsTouchGoesNextAd") != null)
                            return _IsTouchGoesNextAd = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsTouchGoesNextAd") == 1);
                    }
                }
                catch
                {
                }
                return _IsTouchGoesNextAd;
            }
        }
        #endregion
        #region IsDebug
        public static bool IsDebug
        {
            get
            {
                // Gated by IsNoRegistryMode and IsDebugNoReg; a successful read of the IsDebug
                // DWORD replaces whatever the setter stored.
                if (_IsNoRegistryMode == false && IsDebugNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDebug") != null)
                                return _IsDebug = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDebug") == 1);
                        }
                    }
                    catch { }
                }
                // Whenever the value is absent, unreadable or registry reading is off, the last
                // read or assigned value stands, which starts as true.
                return _IsDebug;
            }
            set { _IsDebug = value; }
        }
        #endregion
        #region IsDiagnose
        public static bool IsDiagnose
        {
            get
            {
                if (_IsNoRegistryMode == false && IsDiagnoseNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // The registry value is named IsDiag, not IsDiagnose.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDiag") != null)
                                return _IsDiagnose = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDiag") == 1);
                        }
                    }
                    catch
                    {
                        // A missing ZalnoDor key or a non-DWORD value lands here and stores true,
                        // overriding any earlier setter value; an absent value instead keeps the
                        // stored one.
                        return _IsDiagnose = true;
                    }
                }
                return _IsDiagnose;
            }
            set { _IsDiagnose = value; }
        }
        #endregion
        #region IsInfo
        public static bool IsInfo
        {
            get
            {
                if (_IsNoRegistryMode == false && IsInfoNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsInfo") != null)
                                return _IsInfo = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsInfo") == 1);
                        }
                    }
                    catch
                    {
                        // Any read failure stores and returns true; an absent value keeps the
                        // stored one, which starts true.
                        return _IsInfo = true;
                    }
                }
                return _IsInfo;
            }
            set { _IsInfo = value; }
        }
        #endregion
        #region IsOffline
        public static bool IsOffline
        {
            get
            {
                if (_IsNoRegistryMode == false && IsOfflineNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsOffline") != null)
                                return _IsOffline = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsOffline") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure forces false into the field, so a missing key clears an
                        // offline state set earlier through the setter.
                        return _IsOffline = false;
                    }
                }
                return _IsOffline;
            }
            set { _IsOffline = value; }
        }
        #endregion
        #region Sync
        public static string Sync
        {
            get
            {
                try
                {
                    // No IsNoRegistryMode check. The string cast throws for a non-string value,
                    // leaving _Sync empty so the next get tries the registry again.
                    if (_Sync == "")
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("Sync") != null)
                                return _Sync = (string)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("Sync");
                        }
                    }
                }
                catch 
                {
                }
                return _Sync;
            }
        }
        #endregion
        #region LogoPath
        public static string LogoPath
        {
            get
            {
                // Rereads on every get with no no-registry check; a missing key or non-string
                // value returns the last value read, which starts empty.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("LogoPath") != null)
                            return _LogoPath = (string)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("LogoPath");
                    }
                }
                catch 
                {
                }
                return _LogoPath;
            }
        }
        #endregion
        #region IsForceOpen
        public static bool IsForceOpen
        {
            get
            {
                if (_IsNoRegistryMode == false && IsForceOpenNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsForceOpen") != null)
                                return _IsForceOpen = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsForceOpen") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure stores false; an absent value keeps the stored one.
                        return _IsForceOpen = false;
                    }
                }
                return _IsForceOpen;
            }
            set { _IsForceOpen = value; }
        }
        #endregion
        #region IsScreenshot
        public static bool IsScreenshot
        {
            get
            {
                // Skipped by default because IsScreenshotNoReg starts true; clearing that flag
                // lets the IsScreenshot DWORD take effect.
                if (_IsNoRegistryMode == false && IsScreenshotNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsScreenshot") != null)
                                return _IsScreenshot = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsScreenshot") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure stores and returns true.
                        return _IsScreenshot = true;
                    }
                }
                return _IsScreenshot;
            }
            set { _IsScreenshot = value; }
        }
        #endregion
        #region IsNotChangeTimeZone
        public static bool IsNotChangeTimeZone
        {
            get
            {
                // Not gated by IsNoRegistryMode or any NoReg flag. A read failure stores false,
                // while an absent value keeps the stored one, so a setter value survives only
                // while the key exists without this value.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsNotChangeTimeZone") != null)
                            return _IsNotChangeTimeZone = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsNotChangeTimeZone") == 1);
                    }
                }
                catch
                {
                    return _IsNotChangeTimeZone = false;
                }
                return _IsNotChangeTimeZone;
            }
            set { _IsNotChangeTimeZone = value; }
        }
        #endregion
        #region IsMostTop
        public static bool IsMostTop
        {
            get
            {
                try
                {
                    // Once IsHotKeyF9Pressed is true the registry is no longer read and the stored
                    // topmost value is returned as it stands.
                    if (_IsHotKeyF9Pressed == false && _IsNoRegistryMode == false && IsMostTopNoReg == false)
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsMostTop") != null)
                                return _IsMostTop = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsMostTop") == 1);
                        }
                    }
                    return _IsMostTop;
                }
                catch
                {
                    // A read failure stores true, so a missing key restores topmost even after the
                    // setter cleared it.
                    return _IsMostTop = true;
                }
            }
            set { _IsMostTop = value; }
        }
        #endregion
        #region IsHotKeyF9Pressed
        public static bool IsHotKeyF9Pressed
        {
            // Only flips the gate used by IsMostTop; no other getter here consults it.
            get
            {
                return _IsHotKeyF9Pressed;
            }
            set { _IsHotKeyF9Pressed = value; }
        }
        #endregion
        #region IsHideCursor
        public static bool IsHideCursor
        {
            get
            {
                // Returns the stored flag without reading the registry; it reflects the registry
                // only after IsHideCursorReg has run, since both share _IsHideCursor.
                return _IsHideCursor;
            }
            set { _IsHideCursor = value; }
        }
        public static bool IsHideCursorReg
        {
            get
            {
                if (_IsNoRegistryMode == false && IsHideCursorNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsHideCursor") != null)
                                return _IsHideCursor = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsHideCursor") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure stores true, which the plain IsHideCursor getter then
                        // also returns.
                        return _IsHideCursor = true;
                    }
                }
                return _IsHideCursor;
            }
            set { _IsHideCursor = value; }
        }

        #endregion
        #region IsNoNetworkPlayAd
        public static bool IsNoNetworkPlayAd
        {
            get
            {
                if (_IsNoRegistryMode == false && IsNoNetworkPlayAdNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsNoNetworkPlayAd") != null)
                                return _IsNoNetworkPlayAd = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsNoNetworkPlayAd") == 1);
                        }
                    }
                    catch { }
                    // When reading is allowed but the value is absent or unreadable, false is
                    // returned without touching the field, so the stored value is only seen while
                    // registry reading is off.
                    return false;
                }
                return _IsNoNetworkPlayAd;
            }
            set { _IsNoNetworkPlayAd = value; }
        }
        #endregion
        #region IsDirectShowLoopBack
        public static bool IsDirectShowLoopBack
        {
            get
            {
                // Read-only and ungated; an absent or unreadable value returns false, and the
                // field is written only on a successful read and is not returned by this getter.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDirectShowLoopBack") != null)
                            return _IsDirectShowLoopBack = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDirectShowLoopBack") == 1);
                    }
                }
                catch { }
                return false;
            }
        }
        #endregion
        #region IsFlashLoopBack
        public static bool IsFlashLoopBack
        {
            get
            {
                // Same shape as IsDirectShowLoopBack, except that an absent or unreadable value
                // yields true.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue
                            ("IsFlashLoopBack") != null)
                            return _IsFlashLoopBack = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsFlashLoopBack") == 1);
                    }
                }
                catch { }
                return true;
            }
        }
        #endregion
        #region IsFlashBrowser
        public static bool IsFlashBrowser
        {
            get
            {
                // Same shape as IsDirectShowLoopBack: an absent or unreadable value yields false.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue
                            ("IsFlashBrowser") != null)
                            return _IsFlashBrowser = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsFlashBrowser") == 1);
                    }
                }
                catch { }
                return false;
            }
        }
        #endregion
        #region IsSmartThreadPool
        public static bool IsSmartThreadPool
        {
            get
            {
                if (_IsNoRegistryMode == false && IsSmartThreadPoolNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // The registry value is named IsSTP. Both an absent value and a read
                            // error return the stored flag, which starts true.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsSTP") != null)
                                return _IsSmartThreadPool = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsSTP") == 1);
                        }
                    }
                    catch
                    {
                        return _IsSmartThreadPool;
                    }
                }
                return _IsSmartThreadPool;
            }
            set { _IsSmartThreadPool = value; }
        }
        #endregion
        #region IsDiagnosticScreen
        public static bool IsDiagnosticScreen
        {
            get
            {
                // An absent or unreadable value keeps the stored flag, which starts false.
                if (_IsNoRegistryMode == false && IsDiagnosticScreenNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDiagnosticScreen") != null)
                                return _IsDiagnosticScreen = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDiagnosticScreen") == 1);
                        }
                    }
                    catch { }
                }
                return _IsDiagnosticScreen;
            }
            set { _IsDiagnosticScreen = value; }
        }
        #endregion
        #region IsStatus
        public static bool IsStatus
        {
            get
            {
                // An absent or unreadable value keeps the stored flag, which starts false.
                if (_IsNoRegistryMode == false && IsStatusNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsStatus") != null)
                                return _IsStatus = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsStatus") == 1);
                        }
                    }
                    catch { }
                }
                return _IsStatus;
            }
            set { _IsStatus = value; }
        }
        #endregion
        #region VideoCapture
        public static GlobalEnums.eVideoCapture VideoCaptureType
        {
            get
            {
                // Gated by IsVideoPlayerTypeNoReg, the same flag VideoPlayerType uses.
                if (_IsNoRegistryMode == false && IsVideoPlayerTypeNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("vc") != null)
                            {
                                // video capture type is set
                                switch (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("vc", "1").ToString())
                                {
                                    // The value is compared as text, so a DWORD 3 and the string
                                    // "3" both select DirectShow; an unmatched value such as 9
                                    // falls to Mplayer.
                                    case "0":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.None;
                                        break;
                                    case "1":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.Leadtool;
                                        break;
                                    case "2":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.VLC;
                                        break;
                                    case "3":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.DirectShow;
                                        break;
                                    case "4":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.Mplayer;
                                        break;
                                    case "5":
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.Avermedia;
                                        break;
                                    default:
                                        _VideoCaptureType = GlobalEnums.eVideoCapture.Mplayer;
                                        break;
                                }
                                // The recognised or defaulted type is cached, so later gets with
                                // registry reading off return it.
                                return _VideoCaptureType;
                            }
                        }
                    }
                    catch { }
                }
                return _VideoCaptureType;
            }
            set { _VideoCaptureType = value; }
        }
        #endregion
        #region VideoPlayerType
        public static GlobalEnums.eVideoPlayerType VideoPlayerType
        {
            get
            {
                if (_IsNoRegistryMode == false && IsVideoPlayerTypeNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("mp") != null)
                            {
                                // media player is set
                                switch (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("mp", "1").ToString())
                                {
                                    // Example: mp as DWORD 2 gives WindowMediaPlayer; anything
                                    // outside "0" to "5" selects DirectShow, which is also the
                                    // initial value.
                                    case "0":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.None;
                                        break;
                                    case "1":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.DirectShow;
                                        break;
                                    case "2":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.WindowMediaPlayer;
                                        break;
                                    case "3":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.VLC;
                                        break;
                                    case "4":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.Mplayer;
                                        break;
                                    case "5":
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.QuickTime;
                                        break;
                                    default:
                                        _VideoPlayerType = GlobalEnums.eVideoPlayerType.DirectShow;
                                        break;
                                }
                                return _VideoPlayerType;
                            }
                        }
                    }
                    catch { }
                }
                return _VideoPlayerType;
            }
            set { _VideoPlayerType = value; }
        }
        #endregion
        #region IsSetWorkingSetSize
        public static bool IsSetWorkingSetSize
        {
            get
            {
                // Ungated by any flag; an absent or unreadable value keeps the stored flag, which
                // starts true and can be changed by the setter.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsSetWorkingSetSize") != null)
                            return _IsSetWorkingSetSize = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsSetWorkingSetSize") == 1);
                    }
                }
                catch { }
                return _IsSetWorkingSetSize;
            }
            set { _IsSetWorkingSetSize = value; }
        }
        #endregion
        
        #region IsAnimatedGif
        public static bool IsAnimatedGif
        {
            get
            {
                if (_IsNoRegistryMode == false && IsAnimatedGifNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAnimatedGif") != null)
                                return _IsAnimatedGif = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsAnimatedGif") == 1);
                        }
                    }
                    catch { }
                }
                // Once registry reading is off or the value is absent, the last read or assigned
                // value stands.
                return _IsAnimatedGif;
            }
            set { _IsAnimatedGif = value; }
        }
        #endregion
        #region IsMP4MovieCenter
        public static bool IsMP4MovieCenter
        {
            get
            {
                if (_IsNoRegistryMode == false && IsMP4MovieCenterNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // The registry value is named IsMP4MovieCenter3D. An absent or
                            // unreadable value keeps the stored flag, which starts false.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsMP4MovieCenter3D") != null)
                                return _IsMP4MovieCenter = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsMP4MovieCenter3D") == 1);
                        }
                    }
                    catch { }
                }
                return _IsMP4MovieCenter;
            }
            set { _IsMP4MovieCenter = value; }
        }
        #endregion
        #region IsHideTaskbar
        public static bool IsHideTaskbar
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsHideTaskbar") != null)
                            return _IsHideTaskbar = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsHideTaskbar") == 1);
                    }
                }
                catch { }
                // An absent or unreadable value stores false, so no earlier value carries over and
                // the result depends only on the registry DWORD.
                return _IsHideTaskbar = false;
            }
        }
        #endregion
        #region IsErrorWindowPatch
        public static bool IsErrorWindowPatch
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsErrorWindowPatch") != null)
                            return _IsErrorWindowPatch = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsErrorWindowPatch") == 1);
                    }
                }
                catch { }
                // An absent or unreadable value stores and returns true.
                return _IsErrorWindowPatch = true;
            }
        }
        #endregion
        #region IsDetectIfWebsiteUp
        public static bool IsDetectIfWebsiteUp
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        // Reads the value named DetectIfWebsiteUp; an absent or unreadable value
                        // stores false.
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DetectIfWebsiteUp") != null)
                            return _IsDetectIfWebsiteUp = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DetectIfWebsiteUp") == 1);
                    }
                }
                catch { }
                return _IsDetectIfWebsiteUp = false;
            }
        }
        #endregion
        #region IsLogUpload
        public static bool IsLogUpload
        {
            get
            {
                if (_IsNoRegistryMode == false && IsLogUploadNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsLogUpload") != null)
                                return _IsLogUpload = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsLogUpload") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure stores true; an absent value keeps the stored one, which
                        // starts true.
                        return _IsLogUpload = true;
                    }
                }
                return _IsLogUpload;
            }
            set { _IsLogUpload = value; }
        }
        #endregion
        #region IsLogError
        public static bool IsLogError
        {
            get
            {
                if (_IsNoRegistryMode == false && IsLogErrorNoReg == false)
                {
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsLogError") != null)
                                return _IsLogError = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsLogError") == 1);
                        }
                    }
                    catch
                    {
                        // A read failure stores true even though the initial value is false; an
                        // absent value keeps false until something sets it.
                        return _IsLogError = true;
                    }
                }
                return _IsLogError;
            }
            set { _IsLogError = value; }
        }
        #endregion
        #region IsDownloadMplayer
        public static bool IsDownloadMplayer
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        // Reads the value named DownloadMplayer with no gating flag; an absent or
                        // unreadable value stores and returns true.
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DownloadMplayer") != null)
                            return _IsDownloadMplayer = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DownloadMplayer") == 1);
                    }
                }
                catch { }
                return _IsDownloadMplayer = true;
            }
        }
        #endregion
        #region IsWindowed
        /// <summary>
        /// IsWindowed takes precedence. If it is absent, IsDemo is returned in its place, and when
        /// neither is present the last read or assigned windowed value stands.
        /// </summary>
        public static bool IsWindowed
        {
            get
            {
                // check windowed mode
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsWindowed") != null)
                            return _IsWindowed = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsWindowed") == 1);
                    }
                }
                catch { }

                // check demo mode
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        // This branch returns the IsDemo result and stores it in _IsDemo, leaving
                        // _IsWindowed untouched.
                        if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDemo") != null)
                            return _IsDemo = ((int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("IsDemo") == 1);
                    }
                }
                catch { }

                return _IsWindowed;
            }
            set { _IsWindowed = value; }
        }
        #endregion
        #endregion

        #region Interval
        /// <summary>
        /// The interval getters are read-only; UpdateConfig is the only code here that changes
        /// their fields.
        /// </summary>
        public static Int32 Interval_AdWindow_ReadSchedule
        {
            get
            {
                return _Interval_AdWindow_ReadSchedule;
            }
        }
        public static Int32 Interval_Download_Download
        {
            get
            {
                return _Interval_Download_Download;
            }
        }
        public static Int32 Interval_Download_Maintain
        {
            get
            {
                return _Interval_Download_Maintain;
            }
        }
        public static Int32 Interval_LauncherWindow_Download
        {
            get
            {
                return _Interval_LauncherWindow_Download;
            }
        }
        public static Int32 Interval_LauncherWindow_Launch
        {
            get
            {
                return _Interval_LauncherWindow_Launch;
            }
        }
        public static Int32 Interval_Logger_Upload
        {
            get
            {
                return _Interval_Logger_Upload;
            }
        }
        public static Int32 Interval_RetryOnError
        {
            get
            {
                return _Interval_RetryOnError;
            }
        }
        public static Int32 Interval_StatusWindow_UpdateStatus
        {
            get
            {
                return _Interval_StatusWindow_UpdateStatus;
            }
        }
        public static Int32 Interval_AdImmediate
        {
            get
            {
                return _Interval_AdImmediate;
            }
        }
        public static Int32 Interval_TimeSyncer_Send
        {
            get
            {
                return _Interval_TimeSyncer_Send;
            }
        }
        public static Int32 Interval_TimeSyncer_NTPTimer
        {
            get
            {
                return _Interval_TimeSyncer_NTPTimer;
            }
        }
        public static Int32 Interval_Maintance_Section
        {
            get
            {
                return  _Interval_Maintance_Section;
            }
        }

        /// <summary>
        /// Gets the downloader BPS.
        /// </summary>
        /// <value>The downloader BPS.</value>
        public static Int32 DownloaderBPS { 
            // Set from the bps attribute by UpdateConfig or directly through this setter.
            get 
            { 
                return _DownloaderBPS; 
            } 
            set 
            { 
                _DownloaderBPS = value; 
            } 
        }

        /// <summary>
        /// Installed memory as KB.
        /// </summary>
        /// <value>The client max memory.</value>
        public static Int32 Client_Max_Memory
        {
            // Read-only; UpdateConfig fills it from the ClientMaxMemory registry DWORD or, failing
            // that, the client_max_memory attribute.
            get
            {
                return _Client_Max_Memory;
            }
        }


        /// <summary>
        /// In KB
        /// </summary>
        /// <value>The client max VM memory.</value>
        public static Int32 Client_Max_VMMemory
        {
            // Read-only; UpdateConfig fills it from the ClientMaxVM registry DWORD or, failing
            // that, the client_max_vmmemory attribute.
            get
            {
                return _Client_Max_VMMemory;
            }
        }

        /// <summary>
        /// In percent
        /// </summary>
        public static Int32 System_Max_Memory
        {
            get
            {
                // Read-only; UpdateConfig fills it from the system_max_memory attribute, with 80
                // until then.
                return _System_Max_Memory;
            }
        }

        /// <summary>
        /// update config via schedule
        /// </summary>
        /// <param name="info"></param>
        [System.Diagnostics.DebuggerStepThrough]
        public static void UpdateConfig(XmlElement info)
        {
            // info must be non-null, because this access is outside every try. Each attribute
            // below has its own try, so a missing attribute (a null indexer result, then a
            // NullReferenceException on Value) or a non-numeric one leaves only that field at its
            // previous value.
            XmlAttributeCollection infoAttrs = info.Attributes;
            try
            {
                // Example: bps="0" sets 0, while bps="fast" fails to parse and the earlier rate
                // stays.
                _DownloaderBPS = Int32.Parse(infoAttrs["bps"].Value);
            }
            catch
            {
            }
            try
            {
                // Attribute names match exactly, case included; interval_AdImmediate below is the
                // only name with capitals.
                _Interval_AdWindow_ReadSchedule = Int32.Parse(infoAttrs["interval_adwindow_readschedule"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_Download_Download = Int32.Parse(infoAttrs["interval_download_download"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_Download_Maintain = Int32.Parse(infoAttrs["interval_download_maintain"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_LauncherWindow_Download = Int32.Parse(infoAttrs["interval_launcherwindow_download"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_LauncherWindow_Launch = Int32.Parse(infoAttrs["interval_launcherwindow_launch"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_Logger_Upload = Int32.Parse(infoAttrs["interval_logger_upload"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_RetryOnError = Int32.Parse(infoAttrs["interval_retryonerror"].Value);
            }
            catch
            {
            }
            try
            {
                // The attribute is named interval_status_updatestatus, not after the property.
                _Interval_StatusWindow_UpdateStatus = Int32.Parse(infoAttrs["interval_status_updatestatus"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_AdImmediate = Int32.Parse(infoAttrs["interval_AdImmediate"].Value);
            }
            catch
            {
            }
            try
            {
                _Interval_TimeSyncer_Send = Int32.Parse(infoAttrs["interval_timesyncer_send"].Value);
            }
            catch
            {
            }
            try
            {
                // The registry DWORD takes priority, so ClientMaxMemory = 2048 wins over
                // client_max_memory="512". A non-DWORD value makes the cast throw, which also
                // skips the attribute and keeps the previous limit.
                using (RegistryKey key = Registry.CurrentUser)
                {
                    if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ClientMaxMemory") != null)
                    {
                        _Client_Max_Memory = (int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ClientMaxMemory");
                    }
                    else
                    {
                        _Client_Max_Memory = Int32.Parse(infoAttrs["client_max_memory"].Value);
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Same priority rule for the VM limit: ClientMaxVM in the registry, else
                // client_max_vmmemory from the XML.
                using (RegistryKey key = Registry.CurrentUser)
                {
                    if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ClientMaxVM") != null)
                    {
                        _Client_Max_VMMemory = (int)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ClientMaxVM");
                    }
                    else
                    {
                        _Client_Max_VMMemory = Int32.Parse(infoAttrs["client_max_vmmemory"].Value);
                    }
                }
            }
            catch
            {
            }
            try
            {
                _System_Max_Memory = Int32.Parse(infoAttrs["system_max_memory"].Value);
            }
            catch
            {
            }

            try
            {
                // The attribute is spelled interval_maintance_section, matching the field.
                _Interval_Maintance_Section = Int32.Parse(infoAttrs["interval_maintance_section"].Value);
            }
            catch
            {
            }

        }
        #endregion

        #region MAC Address
        /// <summary>
        /// Set during the first MacAddress resolution, to the first IP-enabled adapter WMI reports
        /// or to Util.GetMacAddress's result.
        /// </summary>
        private static String _MacAddressOrigianl = null;
        /// <summary>
        /// the original mac address (as reported by network adapters install directly to the system)
        /// </summary>
        public static string MacAddressOrigianl
        {
            get
            {
                // Does not start resolution: it stays null until MacAddress has been read at least
                // once.
                return _MacAddressOrigianl;
            }
        }
        /// <summary>
        /// Resolved address: DefaultMAC when it matches an adapter, otherwise the original address.
        /// </summary>
        private static String _MacAddress = null;
        /// <summary>
        /// the mac address supplied by the registry DefaultMAC option
        /// </summary>
        public static string MacAddress 
        { 
            get 
            {
                // Resolution is skipped once either field is set, so the outcome of the first
                // resolution is returned on every later get.
                if (_MacAddress != null
                    || _MacAddressOrigianl != null) 
                    return _MacAddress;

                // reg check
                String defaultMAC = "";
                try
                {
                    using (RegistryKey key = Registry.CurrentUser)
                    {
                        // DefaultMAC is the preferred address; a missing key or non-string value
                        // leaves it empty, which later selects the original address.
                        defaultMAC = (string)key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("DefaultMAC", "");
                    }
                }
                catch 
                { 
                }

                bool isFound = false;

                // get macId
                try
                {
                    // try wmi
                    ArrayList allMacIds = new ArrayList();
                    // WMI query over all adapter configurations; only IP-enabled ones with a MAC
                    // are collected, in enumeration order.
                    ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                    foreach (ManagementObject objMO in objSearcher.Get())
                    {
                        if ((bool)objMO["IPEnabled"] && objMO["MacAddress"] != null)
                        {
                            allMacIds.Add(objMO["MacAddress"].ToString());
                            // Exact string comparison with DefaultMAC; on a match the loop stops,
                            // so the list holds adapters only up to the match.
                            if (defaultMAC == objMO["MacAddress"].ToString())
                            {
                                isFound = true;
                                break;
                            }
                        }
                    }
                    // The first collected adapter becomes the original address even when
                    // DefaultMAC matched a later one; an empty list throws to reach the fallback
                    // below.
                    if (allMacIds.Count > 0)
                    {
                        // take first mac id
                        _MacAddressOrigianl = allMacIds[0].ToString();
                    }
                    else
                    {
                        // no mac id
                        throw new Exception("new search");
                    }
                }
                catch 
                {
                    // Any WMI failure, including a null IPEnabled cast or an empty list, is
                    // handled by Util.GetMacAddress, which also sets isFound through its out
                    // parameter.
                    _MacAddressOrigianl = Util.GetMacAddress(defaultMAC, out isFound);
                }

                // DefaultMAC is used only when non-empty and confirmed present; otherwise the
                // original address is adopted and written back, so a DefaultMAC naming no present
                // adapter is replaced by the first adapter's address.
                if (defaultMAC == null || defaultMAC == String.Empty 
                    // if the default mac addresss isn't found in the list of adapters, use the original mac address
                    || !isFound)
                { 
                    // save distinct mac id
                    if (_MacAddress == null || _MacAddress == "")
                        _MacAddress = _MacAddressOrigianl;
                    
                    // This write is outside any try. A missing ZalnoDor key is created; a failed
                    // write throws out of the getter.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ZalnoDor"))
                    {
                        key.SetValue("DefaultMAC", _MacAddressOrigianl);
                    }
                }
                else
                {
                    // DefaultMAC matched an adapter, so it wins even when it is not the first one.
                    _MacAddress = defaultMAC;
                }
                return _MacAddress;
            }
        }
        #endregion

        #region MulticastAddress
        /// <summary>
        /// Fixed values with no registry or XML override.
        /// </summary>
        public static string MulticastAddress
        {
            get
            {
                return "230.0.0.1";
            }
        }
        #endregion
        #region MulticastPort
        public static int MulticastPort {
            get
            {
                return 7000;
            }
        }
        #endregion
        
        #region URL
        /// <summary>
        /// this has a side effect - ApplianceIPAddress setting!
        /// </summary>
        public static string Url_Executable(string fileName)
        {
            // Each call recomputes the base through Url_Server; fileName is appended as given,
            // e.g. player.exe gives the base followed by exes/player.exe.
            return Url_Server + "exes/" + fileName;
        }

        /// <summary>
        /// this has a side effect - ApplianceIPAddress setting!
        /// </summary>
        public static string Url_Log
        {
            get
            {
                // Appends the log endpoint path to a base that Url_Server guarantees ends in a
                // slash.
                return Url_Server + "log/create";
            }
        }

        /// <summary>
        /// this has a side effect - ApplianceIPAddress setting!
        /// </summary>
        public static string Url_Media(string fileName)
        {
            // Appends images/db/ and the file name as given to the server base.
            return Url_Server + "images/db/" + fileName;
        }

        /// <summary>
        /// this has a side effect - ApplianceIPAddress setting!
        /// </summary>
        public static string Url_Schedule
        {
            get
            {
                // RegDisplayId is read twice, each time from the registry; a display ID of "0"
                // switches to MacAddress, which may resolve and write DefaultMAC on first use.
                // Example: DisplayID 12 gives schedule/12.
                return RegDisplayId == "0" ? Url_Server + "schedule/" + MacAddress : Url_Server + "schedule/" + RegDisplayId;

            }
        }
        public static string Url_Infocell
        {
            get
            {
                // Uses the stored XMLDisplayId, which nothing in this class reads from the
                // registry.
                return Url_Server + "mobile/" + XMLDisplayId;
            }
        }

        /// <summary>
        /// get from registry
        /// </summary>
        static public string Url_Server
        {
            get
            {
                // With registry reading on, the base URL is recomputed on every call; otherwise
                // the stored value, possibly from the setter, is returned.
                if (_IsNoRegistryMode == false && Url_ServerNoReg == false)
                {
                    String value = null;
                    try
                    {
                        using (RegistryKey key = Registry.CurrentUser)
                        {
                            // ServerURL wins; the as cast turns a non-string value into null, so a
                            // DWORD here falls through to ApplianceIPAddress.
                            if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ServerURL") != null)
                                value = key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ServerURL") as String;
                        }
                    }
                    catch
                    {
                    }
                    // ApplianceIPAddress is only consulted when ServerURL is absent, unreadable or
                    // not a string.
                    if (value == null)
                    {
                        try
                        {
                            using (RegistryKey key = Registry.CurrentUser)
                            {
                                if (key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ApplianceIPAddress") != null)
                                    value = key.OpenSubKey("SOFTWARE\\ZalnoDor").GetValue("ApplianceIPAddress") as String;
                            }
                        }
                        catch
                        {
                        }
                    }
                    String scheme = "";
                    // simple way
                    if (value != null && value.Length>0 && value.IndexOf("://") == -1)
                        scheme = "http://";

                    // An empty or missing value selects a fixed default base URL.
                    _Url_Server = (value != null && value.Length > 0) ? scheme + value.TrimEnd(new char[] { '/' }) + "/" : "http://cloud.signage.example/";
                }
                return _Url_Server;
            }
            set
            {
                // Guarantees the trailing slash the Url_* builders rely on; a null value throws
                // here.
                if (value.EndsWith("/") == false)
                    value += "/";
                _Url_Server = value;
            }
        }
        #endregion
    }
}
