namespace InternetTime {
	using System.Net.Sockets;

	/// <summary>Leap Indicator, 2bits</summary>
	public enum _LeapIndicator {
		/// <summary>No warning</summary>
		NoWarning,
		/// <summary>Last minute has 61 seconds</summary>
		LastMinute61,
		/// <summary>Last minute has 59 seconds</summary>
		LastMinute59,
		/// <summary>Alarm Condition (clock not synchronized)</summary>
		Alarm
	}

	/// <summary>Association mode</summary>
	public enum _Mode {
		/// <summary>Symmetric--active</summary>
		SymmetricActive,
		/// <summary>Symmetric--passive</summary>
		SymmetricPassive,
		/// <summary>Client</summary>
		Client,
		/// <summary>Server</summary>
		Server,
		/// <summary>Broadcast</summary>
		Broadcast,
		/// <summary>Unknown</summary>
		Unknown
	}

	/// <summary>Stratum, 8bits</summary>
	public enum _Stratum {
		/// <summary>Unspecified</summary>
		Unspecified,
		/// <summary>Primary reference clock</summary>
		PrimaryReference,
		/// <summary>Secondary reference clock</summary>
		SecondaryReference,
		/// <summary>Reserved</summary>
		Reserved,
	}
}
