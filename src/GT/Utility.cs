/*
 * Shared text helpers: a fixed capture file revision of 3, and FormatString. FormatString looks up
 * a text by numeric id with GetString and fills its placeholders with String.Format, which throws
 * FormatException if the text refers to more arguments than were given.
 */
using System;
using System.Runtime.InteropServices;

namespace GT {
	public partial class Utility : IDisposable {

		public static UInt32 GetCaptureFileRevision() {
            return 3;
		}

        public static String FormatString(Int32 id, params object[] args) { return String.Format(GetString(id), args); }

		#region [ Implementation ]
		private Utility() {
		}

		// Singleton instance
		private static readonly Utility m_utility = new Utility();

		public static Utility Instance { get { return m_utility; } }


		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
		{
			if (managed == false)
				GC.SuppressFinalize(this);
		}

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		#endregion
	}
}
