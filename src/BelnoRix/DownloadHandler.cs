#region DownloadEventArgs

namespace BelnoRix {
	/// <summary>
	/// This callback returns a bool, unlike EventDelegate. When several handlers are combined into
	/// one multicast delegate, every handler runs, but the caller only receives the result of the
	/// last one invoked. The results of the earlier handlers are discarded.
	/// </summary>
	public delegate bool DownloadHandler(DownloadInfo info);
}
#endregion
