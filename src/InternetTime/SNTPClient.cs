namespace InternetTime {
	using System;
	using System.Net;
	using System.Net.Sockets;

	/// <summary>
	/// Asks TimeServer for the time by SNTP (RFC 4330) on UDP port 123. It never sets the
	/// machine's clock: the caller decides what to do with TimeFromNTP.
	/// </summary>
	public class SNTPClient {
		private const int ReplyTimeout = 3000;
		private const ulong TicksPerSecond = TimeSpan.TicksPerSecond;
		private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Host name or address of the time server</summary>
		public string TimeServer;

		/// <summary>The server's time when its reply arrived</summary>
		public DateTime TimeFromNTP;

		/// <summary>
		/// Sends one client request and reads the reply into TimeFromNTP, as local time when
		/// toLocalTime, else as UTC. No reply in time, or a reply that is not a synchronised
		/// server's answer to this request, throws.
		/// </summary>
		public void Connect(bool toLocalTime) {
			byte[] request = new byte[48];
			// LI 0, version 3, mode client
			request[0] = (3 << 3) | ((int)_Mode.Client + 1);
			DateTime sent = DateTime.UtcNow;
			WriteTimestamp(request, 40, sent);

			byte[] reply;
			DateTime received;
			using (UdpClient client = new UdpClient()) {
				client.Client.ReceiveTimeout = ReplyTimeout;
				client.Connect(TimeServer, 123);
				client.Send(request, request.Length);
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				reply = client.Receive(ref from);
				received = DateTime.UtcNow;
			}

			if (reply.Length < 48)
				throw new Exception("SNTPClient: short reply from " + TimeServer);
			_LeapIndicator leap = (_LeapIndicator)(reply[0] >> 6);
			_Mode mode = (reply[0] & 7) >= 1 && (reply[0] & 7) <= 5 ? (_Mode)((reply[0] & 7) - 1) : _Mode.Unknown;
			_Stratum stratum = reply[1] == 0 ? _Stratum.Unspecified : reply[1] == 1 ? _Stratum.PrimaryReference : reply[1] <= 15 ? _Stratum.SecondaryReference : _Stratum.Reserved;
			// The server copies our transmit time into its originate field.
			for (int i = 0; i < 8; i++)
				if (reply[24 + i] != request[40 + i])
					throw new Exception("SNTPClient: reply from " + TimeServer + " does not answer the request");
			if (leap == _LeapIndicator.Alarm || mode != _Mode.Server || stratum == _Stratum.Unspecified || stratum == _Stratum.Reserved)
				throw new Exception(string.Format("SNTPClient: {0} is not a synchronised server ({1}, {2}, {3})", TimeServer, leap, mode, stratum));

			// offset = ((T2 - T1) + (T3 - T4)) / 2
			TimeSpan offset = TimeSpan.FromTicks(((ReadTimestamp(reply, 32) - sent) + (ReadTimestamp(reply, 40) - received)).Ticks / 2);
			DateTime serverTime = received + offset;
			TimeFromNTP = toLocalTime ? serverTime.ToLocalTime() : serverTime;
		}

		private static DateTime ReadTimestamp(byte[] data, int offset) {
			ulong seconds = 0, fraction = 0;
			for (int i = 0; i < 4; i++) {
				seconds = (seconds << 8) | data[offset + i];
				fraction = (fraction << 8) | data[offset + 4 + i];
			}
			return Epoch.AddTicks((long)(seconds * TicksPerSecond + (fraction * TicksPerSecond >> 32)));
		}

		private static void WriteTimestamp(byte[] data, int offset, DateTime time) {
			ulong ticks = (ulong)(time - Epoch).Ticks;
			ulong seconds = ticks / TicksPerSecond;
			ulong fraction = ((ticks % TicksPerSecond) << 32) / TicksPerSecond;
			for (int i = 3; i >= 0; i--) {
				data[offset + i] = (byte)seconds;
				data[offset + 4 + i] = (byte)fraction;
				seconds >>= 8;
				fraction >>= 8;
			}
		}
	}
}
