using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using RenleTec.API.Client;
using RenleTec.API.Client.Atom;
using RenleTec.API.Client.Properties;


namespace RenleTec.API.Client {
	/// <summary>
	/// This class represents a connection to a instance of RenleTec service. 
	/// This class encapsulates the choice of AppId, URL of the service, authentication of API users.
	/// </summary>
	public class RenleTecService {
		/// <summary>
		/// apiToken is null until an Authenticate call succeeds and again after Unauthenticate.
		/// Until then, requests carry a null token.
		/// </summary>
		string appId;
		string apiToken;
		Uri baseUri;

		/// <value>
		/// Gets the AppId of this service object
		/// </value>
		public string AppId {
			get {
				return appId;
			}
		}
		
		/// <value>
		/// Gets the API token of this service object
		/// </value>
		public string ApiToken {
			get {
				return apiToken;
			}
		}
		
		/// <value>
		/// Gets the base URL of this service object
		/// </value>
		public Uri BaseUri {
			get {
				return baseUri;
			}
		}
		
		/// <summary>
		/// Static, so setting Proxy or Credentials affects every RenleTecService and every request
		/// in the process.
		/// </summary>
		public static IWebProxy Proxy {
			get {
				return RenleTecHttpRequest.Proxy;
			}
			set {
				RenleTecHttpRequest.Proxy = value;
			}
		}
		
		public static ICredentials Credentials {
			get {
				return RenleTecHttpRequest.Credentials;
			}
			set {
				RenleTecHttpRequest.Credentials = value;
			}
		}
		

		/// <summary>
		/// Creates a service object with a specific appId and service URL.
		/// </summary>
		/// <param name="appId">The AppId of the calling application</param>
		/// <param name="baseUri">The base URL of the service</param>
		public RenleTecService(string appId, Uri baseUri) {
			this.appId = appId;
			this.baseUri = baseUri;
		}

		/// <summary>
		/// Creates a service object with a specific appId. The default
		/// RenleTec service address will be used.
		/// <see cref="RenleTecService(string, Uri)"/>
		/// </summary>
		/// <param name="appId"></param>
		public RenleTecService(string appId) :
			this(appId, new Uri(Settings.Default.DefaultRenleTecURL)) {}

		/////////////////////////////////////
		///
		///  Authentication
		/// 
		/////////////////////////////////////
		public void Authenticate() {
			// Replaces any earlier token without revoking it.
			this.apiToken = Authentication.GetToken(baseUri, appId);
		}

		public void Authenticate(string authKey) {
			this.apiToken = Authentication.GetToken(baseUri, appId, authKey);
		}

		public void Authenticate(string login, string password) {
			this.apiToken = Authentication.GetToken(baseUri, appId, login, password);
		}

		public void Authenticate(string organisation, string login, string password) {
			// Joins the parts as "login@organisation", e.g. "user1" and "org1" give "user1@org1".
			Authenticate(login + "@" + organisation, password);
		}
		public string GetAuthKey(string login, string password) {
			return Authentication.GetAuthKey(baseUri, appId, login, password);
		}
		public string GetAuthKey(string organisation, string login, string password) {
			return GetAuthKey(login + "@" + organisation, password);
		}
		public void Unauthenticate() {
			// Does nothing when no token is held. The token is cleared only after RevokeToken
			// returns, so if that call throws the token is kept.
			if (this.apiToken != null) {
				Authentication.RevokeToken(baseUri, appId, this.apiToken);
				this.apiToken = null;
			}
		}

		/// <summary>
		/// Returns the authenticated user.
		/// </summary>
		/// <returns>A <code>User</code> object that represents the user</returns>
		/// <exception cref="RenleTecServiceException">is thrown if the
		/// <code>User</code> object can't be created.</exception>
		public User GetAuthenticatedUser() {
			// "_me" refers to the user who owns the current token.
			AtomEntry userEntry = this.QueryEntry("users/_me");

			return new User(userEntry);
		}

		/// <summary>
		///  Creates a resource on server using HTTP POST method
		/// </summary>
		/// <param name="path">Supplied as a part of the resource URL</param>
		/// <param name="entry"></param>
		/// <returns>The created entry returned from the server as confirmation.</returns>
		public AtomEntry Create(string path, AtomEntry entry) {
			return Create(path, entry, new QueryOption());
		}
		
		public AtomEntry Create(string path, AtomEntry entry, QueryOption option) {
			// baseUri needs a trailing '/', or its last segment is replaced by "rest/1/...".
			UriBuilder b = new UriBuilder(new Uri(baseUri, "rest/1/" + path));
			// The trailing '&' from QueryOption ends up in the URL. An empty option leaves no
			// query at all.
			b.Query = option.ToString();
			RenleTecHttpRequest req = new RenleTecHttpRequest("POST",
				b.Uri, appId);
			req.ApiToken = apiToken;
			req.SetRequestBody(entry.ToAtomAsString());
			req.ContentType = "application/atom+xml";
			RenleTecHttpResponse rsp = req.GetResponse();
			// Only 201 Created counts as success; any other status throws, even 200.
			if (rsp.StatusCode == HttpStatusCode.Created) {
				return rsp.ResponseAtomEntry;
			} else {
				throw new RenleTecServiceException(rsp.ResponseText);
			}
		}

		/// <summary>
		/// Update a representation on the REST server using HTTP PUT method
		/// </summary>
		/// <param name="path"></param>
		/// <param name="entry"></param>
		/// <returns>The updated entry returned from the server as confirmation.</returns>
		public AtomEntry Update(string path, AtomEntry entry) {
			return Update(path, entry, new QueryOption());
		}
		public AtomEntry Update(string path, AtomEntry entry, QueryOption option) {
			UriBuilder builder = new UriBuilder(new Uri(baseUri, "rest/1/" + path));
			builder.Query = option.ToString();
			RenleTecHttpRequest request = new RenleTecHttpRequest("PUT",
				builder.Uri, appId);
			request.ApiToken = apiToken;
			request.SetRequestBody(entry.ToAtomAsString());
			request.ContentType = "application/atom+xml";
			RenleTecHttpResponse response = request.GetResponse();
			// Unlike Create, success here is 200 OK.
			if (response.StatusCode == HttpStatusCode.OK) {
				return response.ResponseAtomEntry;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}

		/// <summary>
		/// Query an ATOM entry from the server using HTTP GET method.
		/// </summary>
		/// <remarks>
		/// The returned entry object is only one of the possibly
		/// multiple entries in the response message. The entry
		/// that is returned is always the first entry in the
		/// response.
		/// </remarks>
		/// <param name="path">Supplied as part of the URL</param>
		public AtomEntry QueryEntry(string path) {
			return QueryEntry(path, new QueryOption());
		}
		public AtomEntry QueryEntry(string path, QueryOption option) {
			AtomFeed feed = this.Query(path, option);

			// Only the first entry is returned and any later ones are dropped. An empty feed makes
			// this index fail.
			return feed.Entries[0];
		}
		
		/// <summary>
		/// Query an ATOM feed from the server using HTTP GET method.
		/// </summary>
		public AtomFeed Query(string path) {
			return this.Query(path, new QueryOption());
		}
		public AtomFeed Query(string path, QueryOption option) {
			UriBuilder builder = new UriBuilder(new Uri(baseUri, "rest/1/" + path));
			builder.Query = option.ToString();
			RenleTecHttpRequest request = new RenleTecHttpRequest("GET",
				builder.Uri, this.appId);
			request.ApiToken = this.ApiToken;
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == HttpStatusCode.OK) {
				return response.ResponseAtomFeed;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}



		/// <summary>
		/// Delete or invalidate a resource on server using HTTP DELETE method.
		/// The returned value may be different for different resources.
		/// </summary>
		/// <param name="path">Supplied as a part of the resource URL</param>
		/// <returns>A confirmation entry from the server that confirms the operation.
		/// </returns>
		public AtomEntry Delete(string path) {
			return Delete(path, new QueryOption());
		}
		public AtomEntry Delete(string path, QueryOption option) {
			UriBuilder builder = new UriBuilder(new Uri(baseUri, "rest/1/" + path));
			builder.Query = option.ToString();
			RenleTecHttpRequest request = new RenleTecHttpRequest("DELETE",
				builder.Uri, this.appId);
			request.ApiToken = this.ApiToken;
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == HttpStatusCode.OK) {
				return response.ResponseAtomEntry;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}

		public RenleTecHttpResponse CallAction(string actionPath,
			Dictionary<string, string> parameters) {
			UriBuilder builder = new UriBuilder(new Uri(baseUri, "rest/1/action/" + actionPath));
			// The caller's dictionary is used directly as the query and is not copied.
			QueryOption option = new QueryOption(parameters);
			builder.Query = option.ToString();
			RenleTecHttpRequest request = new RenleTecHttpRequest("GET",
				builder.Uri, this.appId);
			request.ApiToken = this.ApiToken;
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == HttpStatusCode.OK) {
				// The response is returned still open. The caller owns it and should Close it, as
				// the other paths here do.
				return response;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}			
		}

		/// <summary>
		/// Creates a spreadsheet inside a workspace.
		/// </summary>
		/// <param name="workspacePath">
		/// The URL path of the workspace of the desired spreadsheet is to be created in.
		/// </param>
		/// <param name="spreadsheetName">
		/// The name of the spreadsheet. If there already exists a spreadsheet
		/// with the same name, and exception is thrown.
		/// </param>
		/// <param name="note">
		/// The spreadsheet note for the spreadsheet.
		/// </param>
		/// <param name="right">
		/// An enum constant of type PublicAccessRight that the
		/// the newly created spreadsheet should have.
		/// </param>
		/// <returns>
		/// A <code>Spreadsheet</code> object that represents the newly created spreadsheet.
		/// </returns>
		public Spreadsheet CreateSpreadsheet(string workspacePath,
			string spreadsheetName, string note, PublicAccessRight right) {
			AtomEntry atomEntry = new AtomEntry();
			atomEntry.SetValue("spreadsheet-name", spreadsheetName);
			atomEntry.SetValue("note", note);
			// The access right must be written into the entry before it is posted.
			Spreadsheet.SetPublicAccessRightInAtomEntry(atomEntry, right);
			// workspacePath is appended after "spreadsheets/", so "org1/ws1" posts to
			// "rest/1/spreadsheets/org1/ws1".
			return new Spreadsheet(this, this.Create("spreadsheets/" + workspacePath,
				atomEntry));
		}
		
		public Spreadsheet CreateSpreadsheet(string workspacePath,
			string spreadsheetName, string note) {
			// Defaults to Private access.
			return CreateSpreadsheet(workspacePath, spreadsheetName, note, 
				PublicAccessRight.Private);
		}
		
		public Spreadsheet ImportSpreadsheet(string workspacePath, string spreadsheetName,
			string contentType, Stream stream) {
			// No query is sent. The name goes in the Slug header and the file goes in the body
			// with the caller's content type.
			UriBuilder builder = new UriBuilder(new Uri(baseUri,
				"rest/1/spreadsheets/" + workspacePath));
			RenleTecHttpRequest request = new RenleTecHttpRequest("POST",
				builder.Uri, appId);
			request.ApiToken = apiToken;
			request.ContentType = contentType;
			request.SetRequestBody(stream);
			request.Headers["Slug"] = spreadsheetName;
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == HttpStatusCode.Created) {
				return new Spreadsheet(this, response.ResponseAtomEntry);
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}

		public Spreadsheet GetSpreadsheet(string spreadsheetPath) {
			AtomEntry atomEntry = this.QueryEntry("spreadsheets/" + spreadsheetPath);
			return new Spreadsheet(this, atomEntry);
		}
		
		public Spreadsheet DeleteSpreadsheet(string spreadsheetPath) {
			// Wraps the confirmation entry returned by the DELETE.
			AtomEntry atomEntry = this.Delete("spreadsheets/" + spreadsheetPath);
			return new Spreadsheet(this, atomEntry);
		}
		
		/// <summary>
		/// Lists every spreadsheet. ListActiveSpreadsheet adds filter=active, and
		/// ListPublicSpreadsheet uses the public-spreadsheets path instead.
		/// </summary>
		public List<Spreadsheet> ListSpreadsheet(string workspacePath) {
			AtomFeed feed = this.Query("spreadsheets/" + workspacePath);
			List<Spreadsheet> result = new List<Spreadsheet>();
			foreach (AtomEntry atomEntry in feed.Entries) {
				result.Add(new Spreadsheet(this, atomEntry));
			}
			return result;
		}

		public List<Spreadsheet> ListActiveSpreadsheet(string workspacePath) {
			QueryOption option = new QueryOption();
			// Sent as "filter=active&".
			option["filter"] = "active";

			AtomFeed feed = Query("spreadsheets/" + workspacePath, option);

			List<Spreadsheet> result = new List<Spreadsheet>();
			foreach (AtomEntry atomEntry in feed.Entries) {
				result.Add(new Spreadsheet(this, atomEntry));
			}
			return result;
		}

		public List<Spreadsheet> ListPublicSpreadsheet(string workspacePath) {
			AtomFeed feed = Query("public-spreadsheets/" + workspacePath);
			List<Spreadsheet> result = new List<Spreadsheet>();
			foreach (AtomEntry atomEntry in feed.Entries) {
				result.Add(new Spreadsheet(this, atomEntry));
			}
			return result;
		}

		public List<Workspace> ListMyWorkspace() {
			// Uses "_me", so it lists the workspaces of the current token's user.
			AtomFeed feed = Query("workspaces/_me");
			List<Workspace> result = new List<Workspace>();
			foreach (AtomEntry atomEntry in feed.Entries) {
				result.Add(new Workspace(atomEntry));
			}
			return result;
		}

		public void UnlockSpreadsheet(string spreadsheetPath, string password) {
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			// Only the spreadsheet path goes in the query.
			parameters["spreadsheet"] = spreadsheetPath;
			UriBuilder builder = new UriBuilder(new Uri(baseUri, "rest/1/action/spreadsheets/unlock-password"));
			builder.Query = new QueryOption(parameters).ToString();
			RenleTecHttpRequest request = new RenleTecHttpRequest("POST", builder.Uri, appId);
			request.ApiToken = apiToken;
			// The password goes in the body of a POST, so it stays out of the URL.
			request.ContentType = "application/x-www-form-urlencoded";
			request.SetRequestBody("password=" + HttpUtility.UrlEncode(password));
			RenleTecHttpResponse response = request.GetResponse();
			// Success returns nothing, so the response is simply closed.
			if (response.StatusCode != HttpStatusCode.OK) {
				throw new RenleTecServiceException(response.ResponseText);
			}
			response.Close();
		}
	}
}
