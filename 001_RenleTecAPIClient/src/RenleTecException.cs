/*
 * Maps the service's numeric error codes to an enum, and carries that code alongside the message
 * on an exception.
 */
using System;

namespace RenleTec.API.Client {
	public enum RenleTecServiceExceptionType {
		InvalidApiToken = 101,
		InvalidAppId = 102,
		Unauthenticated = 103,
		PermissionDenied = 104,
		InvalidLogin = 105,
		InvalidAuthKey = 106,

		UnsupportedOperation = 301,
		UnsupportedRepresentationType = 302,
		InvalidName = 311,
		NameConflict = 312,
		XMLParsingError = 313,
		GeneralInputError = 399,
		ResourceNotFound = 404,
		InternalServerError = 999,
	}

	public class RenleTecServiceException : Exception {
		RenleTecServiceExceptionType type;

		public RenleTecServiceExceptionType Type {
			get {
				return type;
			}
			set {
				type = value;
			}
		}

		internal RenleTecServiceException() : base() {}

		/// <summary>
		/// Expects a three-digit code, one separator, then text. For "104 Permission denied", Type
		/// becomes PermissionDenied and Message becomes "Permission denied". Shorter or non-numeric
		/// input throws from Substring or Int32.Parse.
		/// </summary>
		internal RenleTecServiceException(string message) :
			base(message.Substring(4)) {
			string typeString = message.Substring(0, 3);
			this.Type = (RenleTecServiceExceptionType) (Int32.Parse(typeString));
		}

		internal RenleTecServiceException(string message, Exception innerException) :
			base(message.Substring(4), innerException) {
			string typeString = message.Substring(0, 3);
			this.Type = (RenleTecServiceExceptionType) (Int32.Parse(typeString));
		}		
	}
}
