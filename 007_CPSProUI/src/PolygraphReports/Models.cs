/*
 * Data carried between the polygraph report dialogs and the report web service: the signed-in
 * account, login and registration requests and answers, templates, reports with their source
 * documents, and upload URLs. Three exception types carry only a message. SourceDocumentUploadItem
 * is the one bindable type: each upload row raises change notifications so the dialog follows its
 * file, state and progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace CPSProUI.PolygraphReports.Models
{
	/// <summary>The signed-in account as the dialogs pass it from step to step.</summary>
	public class AuthDetails
	{
		public string AccountName { get; set; }
		public string AccessToken { get; set; }
		/// <summary>
		/// Absolute time at which AccessToken stops being usable.
		/// </summary>
		public DateTime TokenExpiration { get; set; }
		public int CreditsAvailable { get; set; }
	}

	/// <summary>Envelope of every successful answer but registration.</summary>
	public class ApiResponse<T>
	{
		public T Data { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// Body of an unsuccessful answer: an error code or name plus readable text.
	/// </summary>
	public class ErrorResponse
	{
		public string Error { get; set; }
		public string Message { get; set; }
	}

	public class LoginRequest
	{
		public string Email { get; set; }
		public string Password { get; set; }
		public string Secret { get; set; }
		public string MfaCode { get; set; }
	}

	public class User
	{
		public string Name { get; set; }
		public string Email { get; set; }
	}

	public class LoginResponse
	{
		public string AccessToken { get; set; }
		/// <summary>Seconds from now until the token expires.</summary>
		public int ExpiresIn { get; set; }
		public User User { get; set; }
	}

	public class LoginLink
	{
		public string Url { get; set; }
		public DateTime ExpiresAt { get; set; }
	}

	public class RegisterUserRequest
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string ClientName { get; set; }
		public string Secret { get; set; }
	}

	public class RegisterUserResponse
	{
		public string Message { get; set; }
		public User User { get; set; }
	}

	public class UserProfile
	{
		public User User { get; set; }
		public int Credits { get; set; }
	}

	public class Template
	{
		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Returning Name lets a list or combo box without an item template show the template's
		/// name.
		/// </summary>
		public override string ToString() { return Name; }
	}

	public class ReportTemplatesList
	{
		public List<Template> ReportTemplates { get; set; }
	}

	public class CreateReportRequest
	{
		public string Name { get; set; }
		public int ReportTemplateId { get; set; }
		public bool EnhancedTranscription { get; set; }
	}

	/// <summary>A source document the report needs (or may take) before processing.</summary>
	public class SourceDocument
	{
		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>"audio", "video", "pdf", ...</summary>
		public string GeneralFileType { get; set; }
		public bool IsRequired { get; set; }
		public string PresignedUrl { get; set; }
	}

	public class Report
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Status { get; set; }
		public string StatusMessage { get; set; }
		public List<SourceDocument> Documents { get; set; }
	}

	public class SourceDocumentUploadInfo
	{
		public int DocumentId { get; set; }
		public string Filename { get; set; }
		public string ContentType { get; set; }
	}

	/// <summary>
	/// Pairs one source document's Id with the URL its file is uploaded to.
	/// </summary>
	public class PresignedUrl
	{
		public int SourceDocumentId { get; set; }
		public string UploadUrl { get; set; }
	}

	/// <summary>
	/// Together with the URLs, the report's status as it stood when the URLs were issued.
	/// </summary>
	public class GetPresignedUrlsData
	{
		public string ReportStatus { get; set; }
		public string ReportStatusMessage { get; set; }
		public List<PresignedUrl> PresignedUrls { get; set; }
	}

	/// <summary>
	/// Each exception carries only a message, for the caller to show.
	/// </summary>
	public class MFACodeRequiredException : Exception
	{
		public MFACodeRequiredException(string message) : base(message) { }
	}

	public class InvalidInputException : Exception
	{
		public InvalidInputException(string message) : base(message) { }
	}

	public class InsufficientCreditsException : Exception
	{
		public InsufficientCreditsException(string message) : base(message) { }
	}

	/// <summary>One row of the upload dialog: a requested document, the file chosen for it and its upload state.</summary>
	public class SourceDocumentUploadItem : INotifyPropertyChanged
	{
		private string _selectedFilePath;
		private string _uploadStatus;
		private bool _isUploading;
		private double _uploadProgress;

		public event PropertyChangedEventHandler PropertyChanged;

		public int DocumentId { get; set; }
		public string DocumentName { get; set; }
		public string GeneralFileType { get; set; }
		public bool IsRequired { get; set; }
		/// <summary>
		/// Each row has its own source, so one upload can be cancelled without touching the others.
		/// </summary>
		public CancellationTokenSource CancellationTokenSource { get; set; }

		public string SelectedFilePath
		{
			get { return _selectedFilePath; }
			// FileName and HasFile are derived from the path, so all three notifications are
			// raised on every change.
			set { _selectedFilePath = value; OnPropertyChanged(nameof(SelectedFilePath)); OnPropertyChanged(nameof(FileName)); OnPropertyChanged(nameof(HasFile)); }
		}

		/// <summary>
		/// Null when no file is chosen; otherwise the name without its folder.
		/// </summary>
		public string FileName { get { return string.IsNullOrEmpty(_selectedFilePath) ? null : System.IO.Path.GetFileName(_selectedFilePath); } }

		public bool HasFile { get { return !string.IsNullOrEmpty(_selectedFilePath); } }

		public string UploadStatus
		{
			get { return _uploadStatus; }
			set { _uploadStatus = value; OnPropertyChanged(nameof(UploadStatus)); }
		}

		public bool IsUploading
		{
			get { return _isUploading; }
			set { _isUploading = value; OnPropertyChanged(nameof(IsUploading)); }
		}

		public double UploadProgress
		{
			get { return _uploadProgress; }
			set { _uploadProgress = value; OnPropertyChanged(nameof(UploadProgress)); }
		}

		private void OnPropertyChanged(string name)
		{
			// Does nothing when no one has subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
