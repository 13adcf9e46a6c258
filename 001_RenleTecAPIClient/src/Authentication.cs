using System;
using System.Web;
using RenleTec.API.Client;

namespace RenleTec.API.Client {
	/// <summary>
	/// Static helpers for the auth/ endpoints. Each call builds its own request relative to baseUri
	/// and keeps no state.
	/// </summary>
	public class Authentication {
		/// <summary>
		/// Gets the temporary API token that can be used without
		/// authenticating the user. However, many functions will
		/// be unavailable to use when this token is used.
		/// </summary>
		/// <param name="baseUri">The base URI of the RenleTec API Server</param>
		/// <param name="appId">The application identity of the calling application</param>
		/// <returns>The temporary API token in form of a string</returns>
		public static string GetToken(Uri baseUri, string appId) {
			RenleTecHttpRequest request = new RenleTecHttpRequest(
				"GET", new Uri(baseUri, "auth/get-token"), appId);
			RenleTecHttpResponse response = request.GetResponse();
			// Any status other than 200 becomes a RenleTecServiceException. Its constructor
			// expects the body to start with a three-digit code and one separator character.
			if (response.StatusCode == System.Net.HttpStatusCode.OK) {
				return response.ResponseText;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}

		/// <summary>
		/// Gets the permanent API token using an auth key. This
		/// is the recommended method to authenticate API users
		/// from external applications.
		/// </summary>
		/// <param name="baseUri">The base URI of the RenleTec service</param>
		/// <param name="appId">The application identity of the calling application</param>
		/// <param name="authKey">The authentication key of the user</param>
		/// <returns>The permanent API token in form of a string. The token will persist
		/// until the user explicitly revokes it or resets
		/// the authentication key.</returns>
		public static string GetToken(Uri baseUri, string appId, string authKey) {
			RenleTecHttpRequest request = new RenleTecHttpRequest(
				"POST", new Uri(baseUri, "auth/get-token"), appId);
			request.ContentType = "application/x-www-form-urlencoded";
			// The key is URL-encoded so characters such as '&' or '=' inside it cannot split the
			// form field.
			request.SetRequestBody("auth=" + HttpUtility.UrlEncode(authKey));
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == System.Net.HttpStatusCode.OK) {
				return response.ResponseText;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}
		
		/// <summary>
		/// Gets the permanent API token using a login name and a password.
		/// </summary>
		/// <param name="baseUri">The base URI of the RenleTec API Service</param>
		/// <param name="appId">The application identity of the calling application</param>
		/// <param name="login">The login name in form of user@organisation</param>
		/// <param name="password">The password of the user</param>
		/// <returns>The permanent API token</returns>
		public static string GetToken(Uri baseUri, string appId, string login, string password) {
			RenleTecHttpRequest request = new RenleTecHttpRequest(
				"POST", new Uri(baseUri, "auth/get-token"), appId);
			request.ContentType = "application/x-www-form-urlencoded";
			// Both fields are URL-encoded. An unencoded '&' in the password would end the field
			// early.
			request.SetRequestBody("login=" + HttpUtility.UrlEncode(login) + "&password=" + HttpUtility.UrlEncode(password));
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == System.Net.HttpStatusCode.OK) {
				return response.ResponseText;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}
		/// <summary>
		/// Sends the same form body as the login-and-password GetToken, but to auth/get-auth-key,
		/// and returns the key text.
		/// </summary>
		public static string GetAuthKey(Uri baseUri, string appId, string login, string password) {
			RenleTecHttpRequest request = new RenleTecHttpRequest(
				"POST", new Uri(baseUri, "auth/get-auth-key"), appId);
			request.ContentType = "application/x-www-form-urlencoded";
			request.SetRequestBody("login=" + HttpUtility.UrlEncode(login) + "&password=" + HttpUtility.UrlEncode(password));
			RenleTecHttpResponse response = request.GetResponse();
			if (response.StatusCode == System.Net.HttpStatusCode.OK) {
				return response.ResponseText;
			} else {
				throw new RenleTecServiceException(response.ResponseText);
			}
		}		
		/// <summary>
		/// Joins the parts into the "login@organisation" form. For example, login "user1" and
		/// organisation "org1" give "user1@org1".
		/// </summary>
		public static string GetToken(Uri baseUri, string appId,
			string organisation, string login, string password) {
			return GetToken(baseUri, appId, login + "@" + organisation, password);
		}

		/// <summary>
		/// The response is closed without its status being checked, so a failed revoke raises no
		/// error here.
		/// </summary>
		public static void RevokeToken(Uri baseUri, string appId, string apiToken) {
			RenleTecHttpRequest request = new RenleTecHttpRequest(
				"GET", new Uri(baseUri, "auth/revoke-token"), appId);
			// The token being revoked is sent as the request's API token, not in the query or the
			// body.
			request.ApiToken = apiToken;
			request.GetResponse().Close();
		}
	}
}
