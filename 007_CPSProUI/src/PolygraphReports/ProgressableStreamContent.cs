/*
 * Lets an HTTP request body be written from a stream in fixed-size chunks, calling a callback with
 * (bytes sent, total length) after each chunk, and passing the cancellation token to every read
 * and write.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CPSProUI.PolygraphReports
{
	/// <summary>
	/// Sends a stream in chunks of bufferSize, reporting (bytes sent, total bytes) after each
	/// chunk and stopping when the token is cancelled.
	/// </summary>
	public class ProgressableStreamContent : HttpContent
	{
		private readonly Stream _content;
		private readonly Action<long, long> _progress;
		private readonly CancellationToken _cancellationToken;
		private readonly int _bufferSize;

		public ProgressableStreamContent(Stream content, Action<long, long> progress, CancellationToken cancellationToken, int bufferSize)
		{
			_content = content;
			_progress = progress;
			_cancellationToken = cancellationToken;
			_bufferSize = bufferSize;
		}

		protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
		{
			var buffer = new byte[_bufferSize];
			long total = _content.Length, sent = 0;
			int read;
			// Reads from the stream's current position until ReadAsync returns 0. Example: 10,000
			// bytes with a 4,096 buffer report 4,096, 8,192 and 10,000.
			while ((read = await _content.ReadAsync(buffer, 0, buffer.Length, _cancellationToken)) > 0)
			{
				await stream.WriteAsync(buffer, 0, read, _cancellationToken);
				sent += read;
				_progress?.Invoke(sent, total);
			}
		}

		/// <summary>
		/// Reporting the stream's full length lets HttpClient send a Content-Length header.
		/// </summary>
		protected override bool TryComputeLength(out long length)
		{
			length = _content.Length;
			return true;
		}
	}
}
