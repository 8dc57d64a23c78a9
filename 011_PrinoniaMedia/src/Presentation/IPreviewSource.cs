using System.Windows;
using System.Windows.Controls;

namespace Prinonia.Media.Presentation {
	/// <summary>
	/// Describes a generic source that outputs video.
	/// </summary>
	public interface IPreviewSource {
		/// <summary>
		/// Called by PreviewHost when the PreviewWindow is resized.
		/// Derived classes can handle this event to update their preview surface.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		void OnPreviewResized(PreviewWindow wnd,int width,int height);

		/// <summary>
		/// Called by Preview when the video element is detached.
		/// </summary>
		void OnPreviewDetached(PreviewWindow wnd);
	}
}
