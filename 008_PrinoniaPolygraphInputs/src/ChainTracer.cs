using System.Text;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Class to aid in tracing the call chain of an input source chain
	/// whereby it is not otherwise evident what input has what type.
	/// </summary>
	public class ChainTracer
	{
		private string mLabel;

        private System.IO.Stream mOutStream;
		private Encoding mEncoding;

		private bool mIsEnabled;

		/// <summary>
		/// The returned tracer starts disabled and records nothing; the source and label are not
		/// kept.
		/// </summary>
		public static ChainTracer TraceInputChain(InputSource lastSource, string label)
		{
			return new ChainTracer(lastSource, label);
		}


		private ChainTracer(InputSource lastSource, string lbl)
		{
			IsEnabled = false;
		}

		public bool IsEnabled
		{
			get
			{
				return mIsEnabled;
			}
            set
			{
				mIsEnabled = value;
			}
		}

		/// <summary>
		/// Has no body, so tracing produces no output whether or not it is enabled.
		/// </summary>
		private void OnTrace(InputSource instance, double _in, double _out)
		{
		}
	}
}
