/*
 * Declares a shared event delegate type and a static holder of public nested enumerations for
 * modes, statuses, effects, device kinds and ad types; there is no state or logic, so only the
 * member order inside each enum matters.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Timers;
using Ionic.Zip;
using System.Management;
using InternetTime;

namespace BelnoRix
{
	/// <summary>
	/// The shape matches EventHandler, but C# treats delegate types as distinct, so an
	/// EventDelegate instance cannot be assigned to an EventHandler variable or the reverse without
	/// wrapping it.
	/// </summary>
	public delegate void EventDelegate(object from, EventArgs args);

	#region Enums
	/// <summary>
	/// Static, so it cannot be instantiated; each enum is reached as GlobalEnums.eName.
	/// </summary>
	public static class GlobalEnums {
		/// <summary>
		/// Standard is 0, so an unset eClientMode field reads as Standard.
		/// </summary>
		public enum eClientMode {
			Standard,
			MouseExit
		}
		/// <summary>
		/// No member is numbered explicitly, so Initializing is 0 and is what default(eErrorType)
		/// gives; there is no zero "no error" value.
		/// </summary>
		public enum eErrorType {
			Initializing,
			InvalidResolution,
			NoAds,
			NoNetwork,
			UnableConnectToServer,
			Unexpected,
			Closed,
			GPSWork
		};
		public enum eDrawingStatus {
			Suspended,
			Drawing
		}

		public enum eClientStatus {
			None,
			Run,
		}

		public enum eKeyboardTypes {
			None,
			Simple,
			AlphaBet,
			Digit,
			Kids
		}

		public enum eOS {
			None,
			Window,
			Linux,
			Mac,
			CE,
			Iphone,
			Other
		}
		
		public enum ePlayOrders {
			Normal,
			Sequentail,
			Random
		}

		public enum eClientType {
			None,
			ZalnoDorAdClient,
			UCViewer,
			ScreenSaver,
			ScreenSaverPreview,
			BackGroundUCViewer,
			WebBrowserAX
		}

		/// <summary>
		/// Values follow declaration order: None is 0, Random 1, WF_Fading 2. Inserting a member in
		/// the middle shifts every later number, which matters anywhere these values are stored or
		/// compared as integers.
		/// </summary>
		public enum eEffect {
			None,
			Random,
			WF_Fading,
			WF_FadeIn,
			WF_FadeOut,
			WF_ZoomInTopLeft,
			WF_ZoomInButtonRight,
			WF_ZoomInCenter,
			WF_ZoomInCenterHeight,
			WF_ZoomInCenterWidth,
			WF_ZoomInCenterWithLeftRotate,
			WF_ZoomInCenterWithRightRotate,
			WF_ZoomInCenterFromLeftRotate,
			WF_ZoomInCenterFromRightRotate,
			WF_ScrollLeft,
			WF_ScrollRight,
			WF_ScrollUp,
			WF_ScrollDown,
			WF_ScrollUpDown,
			WF_ScrollDownUp,
			WF_ScrollLeftRight,
			WF_ScrollRightLeft,
			WF_Shutter,
			WF_PagingLeft,
			WF_PagingRight,
			WF_ClockRight,
			WF_ClockLeft,
			PS_Disolve,
			PS_CircularBlur,
			PS_CircleStretch,
			PS_Blood,
			PS_BandedSwirl,
			PS_Blinds,
			PS_CircleReveal,
			PS_SmoothSwirlGrid,
			PS_SwirlGrid,
			PS_Swirl,
			PS_Water,
			PS_Wave,
			PS_RadialWiggle,
			PS_RandomCircleReveal,
			PS_RotateCrumble,
			PS_Saturate,
			PS_Shrink,
			PS_SlideIn,
			PS_Ripple,
			PS_LeastBright,
			PS_MostBright,
			PS_PixelateOut,
			PS_DropFade,
			PS_Pixelate,
			PS_Fade,
			PS_LineReveal,
			PS_PixelateIn,
			PS_RadialBlur,
			PS_Crumble,
			FW_Checkerboard,
			FW_DiagonalWipe,
			FW_Dimonds,
			FW_Door,
			FW_Dots,
			FW_DoubleRotateWipe,
			FW_Explosion,
			FW_FadeAndBlur,
			FW_FadeAndGrow,
			FW_Fade,
			FW_Flip,
			FW_HorizonalBlinds,
			FW_HorizonalWipe,
			FW_Melt,
			FW_Roll,
			FW_Rotate,
			FW_RotateWipe,
			FW_Star,
			FW_Translate,
			FW_Page,
			FW_VerticalBlinds,
			FW_VerticalWipe
		}

		public enum eEffectVolume {
			None,
			Random,
			KeepLast,
			FadeOut,
			FadeOutIn,
			Morph,
			Click,
			EffectFile
		}

		public enum eTransitionType {
			None,
			Random,
			TransitionFW,
			Transition3D,
			TransitionPixelShader
		}

		/// <summary>
		/// Loop is 0 and Nothing is 12, so an uninitialised eTypeOfAd is Loop rather than Nothing.
		/// </summary>
		public enum eTypeOfAd {
			Loop,
			CyclicAd,
			Immediate,
			ImdAndLoop,
			Touch,
			GPSImd,
			GPSLoop,
			XMLEventImd,
			XMLEventLoop,
			AudMeasure,
			SubAd,
			Infocell,
			Nothing
		}

		public enum eAdSubStatus {
			None,
			Load,
			Display,
			Refresh,
			Remove,
			Waiting,
			Transition,
			Err
		}

		public enum eGender {
			UnknownGender,
			Male,
			Female
		}

		public enum eAge {
			UnknownAge,
			Child,
			Teenager,
			YoungAdult,
			OlderAdult,
			Senior
		}

		public enum eVideoCapture {
			None,
			DirectShow,
			Leadtool,
			Mplayer,
			VLC,
			Mplayer_Multi,
			Avermedia
		}

		public enum eVideoPlayerType {
			None,
			DirectShow,
			WindowMediaPlayer,
			Mplayer,
			VLC,
			QuickTime
		}

		public enum eGPSDeviceType {
			None,
			Auto,
			Serial,
			Bluetooth,
			Network,
			Virtual,
		}

		public enum eBackgoundType {
			None,
			Image,
			Browser,
			Flash,
		}

		/// <summary>
		/// None is 0, making it the default before any status is assigned.
		/// </summary>
		public enum eStatus {
			None,
			Init,
			Playing,
			Replay,
			Pause,
			Error
		}
	}
	#endregion
}
