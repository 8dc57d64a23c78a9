/*
 * Wraps the polygraph reports web API in one disposable client: each method serializes a request
 * with Newtonsoft.Json, sends it through a shared HttpClient whose base address is BaseUrl, and
 * unwraps the JSON reply, mostly from an ApiResponse envelope's Data. LoginAsync posts the email,
 * password and secret and returns a LoginResponse; most other calls take an AuthDetails whose
 * AccessToken goes out as a bearer header on each request. UploadFileToS3Async alone uses its own
 * client, to PUT a local file to a presigned URL such as those GetPresignedUrlsAsync returns. Most
 * methods log, then rethrow HttpRequestException, TaskCanceledException and JsonException wrapped
 * in a plain Exception, so non-success statuses raised as HttpRequestException inside the try also
 * reach callers wrapped.
 */
using CPSProUI.PolygraphReports.Models;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CPSProUI.PolygraphReports
{
	/// <summary>
	/// Holds one HttpClient for its whole lifetime, so create it once, reuse it for many calls and
	/// dispose it when done; per-call state lives only in the AuthDetails passed in.
	/// </summary>
	public class ApiClient : IDisposable
	{
		private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

		public readonly bool DevMode = false;

		/// <summary>
		/// The service address; the environment setting PRINONIA_POLYGRAPHREPORTS_URL points it
		/// elsewhere (e.g. a local server).
		/// </summary>
		public readonly string BaseUrl = Environment.GetEnvironmentVariable("PRINONIA_POLYGRAPHREPORTS_URL") ?? "https://app.polygraphreports.com/";
		/// <summary>
		/// Shared by every API method except UploadFileToS3Async; its base address, 30 second
		/// timeout and Accept header are fixed in the constructor and apply to every request it
		/// sends.
		/// </summary>
		private readonly HttpClient _httpClient;

		/// <summary>
		/// Sent as the Secret field in the body of every login request, and of every registration
		/// request that supplies no secret.
		/// </summary>
		private const string ApiKey = "YOUR_API_SECRET";

		public ApiClient()
		{
			_httpClient = new HttpClient
			{
				BaseAddress = new Uri(BaseUrl),
				Timeout = TimeSpan.FromSeconds(30)
			};
			// Default headers go on every request through this client; Authorization is
			// deliberately not set here but per message, so one client can serve calls made with
			// different AuthDetails.
			_httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
		}

		/// <summary>
		/// mfaCode is optional: with null the MfaCode field is serialized as null, and the server's
		/// reply decides whether a second attempt with a code is needed (see the MFA branch below).
		/// </summary>
		public async Task<LoginResponse> LoginAsync(string email, string password, string mfaCode = null)
		{
			var request = new LoginRequest
			{
				Email = email,
				Password = password,
				Secret = ApiKey,
				MfaCode = mfaCode
			};

			var json = JsonConvert.SerializeObject(request);
			var content = new StringContent(json, Encoding.UTF8, "application/json");

			try
			{
				logger.Debug("Executing Login request at {0} for {1}{2}", BaseUrl, email, (mfaCode == null ? "" : " (with MFA code)"));
				var response = await _httpClient.PostAsync($"{"/api/v1/login"}", content);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{

					// A success body is read as an ApiResponse envelope and only its Data is
					// returned; result.User must be present for the log line that follows.
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<LoginResponse>>(responseContent);
					LoginResponse result = apiResponse.Data;
					logger.Debug("Successfully logged in at {0}: UserName={1}, Email={2}{3}", BaseUrl, result.User.Name, result.User.Email, (mfaCode == null ? "" : " (with MFA code)"));
					return result;
				}

				// Any non-success status is read as an ErrorResponse, and its Error text, compared
				// exactly and case-sensitively, picks the exception; a non-JSON error body makes
				// the deserializer throw and ends in the JsonException branch instead.
				var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseContent);

				if (errorResponse.Error == "Unauthorized")
				{
					// Example: Error "Unauthorized" with Message "Invalid MFA code" throws
					// MFACodeRequiredException whether or not a code was sent, only the log
					// wording differs; Error "Unauthorized" with Message "Wrong password" throws
					// UnauthorizedAccessException. The "Invalid MFA" match ignores case.
					if (!string.IsNullOrEmpty(errorResponse.Message) && errorResponse.Message.IndexOf("Invalid MFA", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						if (request.MfaCode == null)
						{
							logger.Info("Login request at {0} rejected for {1} because Multi-Factor Authentication is enabled", BaseUrl, email);
						}
						else
						{
							logger.Info("Login request at {0} rejected for {1} because the provided Multi-Factor Authentication does not match", BaseUrl, email);
						}
						throw new MFACodeRequiredException(errorResponse.Message); // got unauthorized for invalid mfa
					}
					else
					{
						logger.Warn("Login request at {0} failed for {1}: {2}", BaseUrl, email, errorResponse.Message);
						// UnauthorizedAccessException is not one of the caught types below, so
						// callers receive it as is.
						throw new UnauthorizedAccessException(errorResponse.Message);
					}
				}

				if (errorResponse.Error == "Validation Error")
				{
					logger.Warn("Login request at {0} failed for {1}: {2}", BaseUrl, email, errorResponse.Message);
					throw new InvalidInputException(errorResponse.Message);
				}

				// Any other Error value lands here, and the catch just below turns it into an
				// Exception whose message starts "Network error during login:", even though the
				// request itself reached the server.
				throw new HttpRequestException(errorResponse.Message);
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Login request at {0} failed for {1}", BaseUrl, email);
				throw new Exception($"Network error during login: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Login request at {0} timed out for {1}", BaseUrl, email);
				throw new TimeoutException("Login request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Login request at {0} failed for {1}", BaseUrl, email);
				throw new Exception("Failed to parse login response", ex);
			}
		}

		/// <summary>
		/// A null secret falls back to ApiKey, but an empty string is sent as given. Unlike
		/// LoginAsync, the success body is deserialized straight into RegisterUserResponse with no
		/// ApiResponse envelope.
		/// </summary>
		public async Task<RegisterUserResponse> RegisterAsync(string name, string email, string password, string clientName, string secret = null)
		{

			var request = new RegisterUserRequest
			{
				Name = name,
				Email = email,
				Password = password,
				ClientName = clientName,
				Secret = secret ?? ApiKey
			};

			var json = JsonConvert.SerializeObject(request);
			var content = new StringContent(json, Encoding.UTF8, "application/json");
			try
			{
				logger.Debug("Executing register account request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Post, "/api/v1/register");
				message.Content = content;
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					logger.Info("Successfully registered new account for {1} at {0}", BaseUrl, email);
					return JsonConvert.DeserializeObject<RegisterUserResponse>(responseContent);
				}

				// Every non-success status, including 401, is raised here and wrapped by the catch
				// below, with the status code and raw body in the message.
				throw new HttpRequestException($"Registration failed: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Register account request at {0} failed for {1}", BaseUrl, email);
				throw new Exception($"Network error during registration: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Register account request at {0} timed out for {1}", BaseUrl, email);
				throw new Exception("Registration request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Register account request at {0} failed for {1}", BaseUrl, email);
				throw new Exception("Failed to parse registration response", ex);
			}
		}

		/// <summary>
		/// Returns the ReportTemplates list from the envelope's Data; 401 and 403 become
		/// UnauthorizedAccessException carrying the reason phrase, which passes the catch clauses
		/// unchanged.
		/// </summary>
		public async Task<List<Template>> GetTemplatesAsync(AuthDetails authDetails)
		{
			try
			{
				logger.Debug("Executing get templates request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Get, "/api/v1/report-templates");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<ReportTemplatesList>>(responseContent);
					List<Template> result = apiResponse.Data.ReportTemplates;
					logger.Info("Successfully retrieved {1} report templates from {0}", BaseUrl, result.Count);
					return result;
				}

				if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
				{
					throw new UnauthorizedAccessException(response.ReasonPhrase);
				}

				throw new HttpRequestException($"Failed to get templates: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Get templates request at {0} failed", BaseUrl);
				throw new Exception($"Network error while fetching templates: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Get templates request at {0} timed out", BaseUrl);
				throw new Exception("Get templates request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Get templates request at {0} failed", BaseUrl);
				throw new Exception("Failed to parse templates response", ex);
			}
		}

		/// <summary>
		/// Convenience overload that only builds the CreateReportRequest and delegates to the
		/// overload below.
		/// </summary>
		public Task<Report> CreateReportAsync(AuthDetails authDetails, string name, int reportTemplateId, bool enhancedTranscription)
		{
			return CreateReportAsync(authDetails, new CreateReportRequest()
			{
				Name = name,
				ReportTemplateId = reportTemplateId,
				EnhancedTranscription = enhancedTranscription
			});
		}
		/// <summary>
		/// The request object is serialized as given; on success the created Report from Data is
		/// returned, and its Name and Id are logged.
		/// </summary>
		public async Task<Report> CreateReportAsync(AuthDetails authDetails, CreateReportRequest request)
		{

			var json = JsonConvert.SerializeObject(request);
			var content = new StringContent(json, Encoding.UTF8, "application/json");
			try
			{
				logger.Debug("Executing create report request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Post, "/api/v1/reports/create");
				message.Content = content;
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<Report>>(responseContent);
					logger.Info("Successfully created new report {1} with id {2} at {0}", BaseUrl, apiResponse.Data.Name, apiResponse.Data.Id);
					return apiResponse.Data;
				}

				var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseContent);

				// Only an exact "Insufficient Credits" error gets its own exception; any other
				// failure body is reported with the status code and raw text.
				if (errorResponse.Error == "Insufficient Credits")
				{
					logger.Warn("Cannot create report: insufficient credits");
					throw new InsufficientCreditsException(errorResponse.Message);
				}

				throw new HttpRequestException($"Failed to create report: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Create report request at {0} failed", BaseUrl);
				throw new Exception($"Network error while creating report: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Create report request at {0} timedout", BaseUrl);
				throw new Exception("Create report request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Create report request at {0} failed", BaseUrl);
				throw new Exception("Failed to parse create report response", ex);
			}
		}

		/// <summary>
		/// Reads the current Report for reportId, whose Status and StatusMessage are logged;
		/// callers that wait for processing call this repeatedly, as nothing here polls or waits.
		/// </summary>
		public async Task<Report> GetReportStatusAsync(AuthDetails authDetails, int reportId)
		{
			try
			{
				logger.Debug("Executing get report status request at {0} (for report {1})", BaseUrl, reportId);
				var message = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/reports/{reportId}/status");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<Report>>(responseContent);
					logger.Info("Successfully executed get report status request at {0} for report {1}: Status {2} ({3})", BaseUrl, reportId, apiResponse.Data.Status, apiResponse.Data.StatusMessage);
					return apiResponse.Data;
				}

				throw new HttpRequestException($"Failed to get report status: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to get report status at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Network error while getting report status: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to get report status at {0} timed out for report {1}", BaseUrl, reportId);
				throw new Exception("Get report status request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to get report status at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception("Failed to parse report status response", ex);
			}
		}

		/// <summary>
		/// Sent as a POST to the delete path. It returns true on success and throws on every
		/// failure, so it never returns false. The success body is parsed only for the log line, so
		/// a success reply that is not valid JSON still ends in the parse exception.
		/// </summary>
		public async Task<bool> DeleteReportAsync(AuthDetails authDetails, int reportId)
		{
			try
			{
				logger.Debug("Executing request to delete report {0} (for report {1})", BaseUrl, reportId);
				var message = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/reports/{reportId}/delete");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<object>>(responseContent);
					logger.Info("Successfully executed request to delete report {0} for report {1}: Status {2} ({3})", BaseUrl, reportId, apiResponse.Message);
					return true;
				}

				throw new HttpRequestException($"Failed to delete report: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to delete report at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Network error while deleting report: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to delete report at {0} timed out for report {1}", BaseUrl, reportId);
				throw new Exception("Delete report timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to delete report at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception("Failed to parse delete report response", ex);
			}
		}

		/// <summary>
		/// A POST with no body; the Report from the envelope is returned, and the server's reply
		/// alone decides whether the report was ready to start.
		/// </summary>
		public async Task<Report> StartProcessingReportAsync(AuthDetails authDetails, int reportId)
		{
			try
			{
				logger.Debug("Executing start processing report request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/reports/{reportId}/start-processing");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<Report>>(responseContent);
					logger.Info("Successfully started processing report {1} at {0}", BaseUrl, reportId);
					return apiResponse.Data;
				}

				throw new HttpRequestException($"Failed to start processing report: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to get start processing report at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Network error while starting to process report: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to get start processing report at {0} timed out for report {1}", BaseUrl, reportId);
				throw new Exception("Start processing report request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to get start processing report at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Failed to parse response", ex);
			}
		}

		public async Task<Report> GetPresignedUrlsAsync(AuthDetails authDetails, int reportId, List<SourceDocumentUploadInfo> documents)
		{
			// The anonymous object serializes as {"Documents":[...]}, with the property name kept
			// as written.
			var request = new { Documents = documents };

			var json = JsonConvert.SerializeObject(request);
			var content = new StringContent(json, Encoding.UTF8, "application/json");

			try
			{
				logger.Debug("Executing create presigned urls request at {0} (for report {1}): {2}", BaseUrl, reportId, json);
				var message = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/reports/{reportId}/upload-documents");
				message.Content = content;
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<GetPresignedUrlsData>>(responseContent);
					logger.Info("Successfully generated presigned urls at {0} (for report {1})", BaseUrl, reportId);
					// Builds a partial Report from the reply: only Status, StatusMessage and
					// Documents are set, and each SourceDocument carries just the server's Id and
					// the UploadUrl; every other field keeps its default value.
					return new Report()
					{
						Status = apiResponse.Data.ReportStatus,
						StatusMessage = apiResponse.Data.ReportStatusMessage,
						Documents = (from pu in apiResponse.Data.PresignedUrls
									 select new SourceDocument()
									 {
										 Id = pu.SourceDocumentId,
										 PresignedUrl = pu.UploadUrl
									 }).ToList()

					};
				}

				throw new HttpRequestException($"Failed to get upload URLs: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to get presigned URLs at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Network error while getting upload URLs: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to get presigned URLs at {0} timed out for report {1}", BaseUrl, reportId);
				throw new Exception($"Upload documents request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to get presigned URLs at {0} failed for report {1}", BaseUrl, reportId);
				throw new Exception($"Failed to parse upload documents response", ex);
			}
		}

		/// <summary>
		/// Uses a separate HttpClient with no base address and no Authorization header, so
		/// presignedUrl must be absolute and carry its own signature. The progress callback and
		/// cancellation token are handed only to ProgressableStreamContent.
		/// </summary>
		public async Task UploadFileToS3Async(string presignedUrl, string filePath, string contentType, Action<long, long> progressCallback = null, CancellationToken cancellationToken = default)
		{
			try
			{
				var fileInfo = new FileInfo(filePath);

				// The file stream stays open until the PUT finishes because the content reads from
				// it while sending; the using blocks close the client and then the file.
				using (var fileStream = File.OpenRead(filePath))
				{
					// This content will report progress via callback and respect cancellation
					var streamContent = new ProgressableStreamContent(fileStream, progressCallback, cancellationToken, 4194304);

					streamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
					// Sets Content-Length from the file size on disk, so the PUT declares its full
					// length up front instead of relying on the stream.
					streamContent.Headers.ContentLength = fileInfo.Length;

					// Use a longer timeout for potentially large file uploads
					using (var httpClient = new HttpClient())
					{
						// The upload client's 30 minute timeout is independent of the 30 second
						// timeout on the shared API client.
						httpClient.Timeout = TimeSpan.FromMinutes(30);

						logger.Info("Uploading {0} (with contentType: {1}) to S3, with a timeout of 30 minutes", filePath, contentType);
						var response = await httpClient.PutAsync(presignedUrl, streamContent);

						// On failure the error body is read only to put it in the message; the
						// catch-all below wraps this and every other error, including a missing
						// file, with the prefix "Error uploading file to S3:".
						if (!response.IsSuccessStatusCode)
						{
							var errorContent = await response.Content.ReadAsStringAsync();
							throw new HttpRequestException($"Failed to upload file to S3: {response.StatusCode} - {errorContent}");
						}
					}
					logger.Info("Successfully uploaded {0} (with contentType: {1}) to S3", filePath, contentType);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error uploading {0} (with contentType: {1}) to S3", filePath, contentType);
				throw new Exception($"Error uploading file to S3: {ex.Message}", ex);
			}
		}

		/// <summary>
		/// Exchanges the access token for a login URL; only Url is returned, while ExpiresAt is
		/// logged and then dropped, so callers cannot see when the link expires.
		/// </summary>
		public async Task<string> GetLoginUrlAsync(AuthDetails authDetails)
		{
			try
			{
				logger.Debug("Executing get login link request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Post, "/api/v1/login-link");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<LoginLink>>(responseContent);
					logger.Debug("Successfully retrieved login link at {0} (expires {1})", BaseUrl, apiResponse.Data.ExpiresAt);
					return apiResponse.Data.Url;
				}

				throw new HttpRequestException($"Failed to get report status: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to get login link for {0} failed", BaseUrl);
				throw new Exception($"Network error while getting report status: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to get login link for {0} timed out", BaseUrl);
				throw new Exception("Get report status request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to get login link for {0} failed", BaseUrl);
				throw new Exception("Failed to parse report status response", ex);
			}
		}

		public async Task<byte[]> DownloadReport(AuthDetails authDetails, int reportId, string format = "pdf")
		{
			// Checked before the try and compared case-sensitively, so "PDF" is rejected with an
			// ArgumentException before any request is sent; a valid value becomes the last path
			// segment, e.g. report 42 as docx goes to /api/v1/reports/42/download/docx.
			if (format != "pdf" && format != "docx")
			{
				throw new ArgumentException("Unsupported format (mut be 'pdf' or 'docx')");
			}
			try
			{
				logger.Debug("Executing request to download report {1} from {0}", BaseUrl, reportId);
				var message = new HttpRequestMessage(HttpMethod.Get, $"/api/v1/reports/{reportId}/download/{format}");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				// The body is read as raw bytes and, on success, returned unchanged as the file
				// content.
				var responseContent = await response.Content.ReadAsByteArrayAsync();

				if (response.IsSuccessStatusCode)
				{
					logger.Info("Successfully downloaded report {1} from {0} ({2} bytes)", BaseUrl, reportId, responseContent.Length);
					return responseContent;
				}

				throw new HttpRequestException($"Failed to download report: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to download report {1} from {0} failed", BaseUrl, reportId);
				throw new Exception($"Network error while getting report status: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to download report {1} from {0} timed out", BaseUrl, reportId);
				throw new Exception("Get report status request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to download report {1} from {0} failed", BaseUrl, reportId);
				throw new Exception("Failed to parse report status response", ex);
			}
		}

		/// <summary>
		/// Same pattern as GetTemplatesAsync: Data is returned on success, and 401 or 403 become
		/// UnauthorizedAccessException. User may be null, which the ?. in the log line allows.
		/// </summary>
		public async Task<UserProfile> GetProfileAsync(AuthDetails authDetails)
		{
			try
			{
				logger.Debug("Executing get user profile request at {0}", BaseUrl);
				var message = new HttpRequestMessage(HttpMethod.Get, "/api/v1/profile");
				message.Headers.Add("Authorization", "Bearer " + authDetails.AccessToken);
				var response = await _httpClient.SendAsync(message);
				var responseContent = await response.Content.ReadAsStringAsync();

				if (response.IsSuccessStatusCode)
				{
					var apiResponse = JsonConvert.DeserializeObject<ApiResponse<UserProfile>>(responseContent);
					logger.Info("Successfully executed get user profile request at {0}: {1} -> credits: {2}", BaseUrl, apiResponse.Data.User?.Email, apiResponse.Data.Credits);
					return apiResponse.Data;
				}

				if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
				{
					throw new UnauthorizedAccessException(response.ReasonPhrase);
				}

				throw new HttpRequestException($"Failed to get user profile: {response.StatusCode} - {responseContent}");
			}
			catch (HttpRequestException ex)
			{
				logger.Error(ex, "Request to get user profile at {0} failed", BaseUrl);
				throw new Exception($"Network error while getting user profile: {ex.Message}", ex);
			}
			catch (TaskCanceledException ex)
			{
				logger.Error(ex, "Request to get user profile at {0} timed out", BaseUrl);
				throw new Exception("Get user profile request timed out", ex);
			}
			catch (JsonException ex)
			{
				logger.Error(ex, "Request to get user profile at {0} failed", BaseUrl);
				throw new Exception("Failed to parse user profile response", ex);
			}
		}

		/// <summary>
		/// Disposes only the shared client; after this, calls that use it fail, while
		/// UploadFileToS3Async still works because it creates its own client.
		/// </summary>
		public void Dispose()
		{
			_httpClient?.Dispose();
		}
	}

}
