using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client {
	/// <summary>
	/// A class that represents an RenleTec user
	/// </summary>
	public class User : RenleTecEntity {
		/// <summary>
		/// Login and Organisation together make the "login@organisation" name used by
		/// Authentication.GetToken.
		/// </summary>
		public User(AtomEntry userEntry) : base(userEntry) {}

		/// <summary>
		/// Gets the organisation of the user
		/// </summary>
		public string Organisation {
			get {
				return GetValue("organisation");
			}
		}
		
		/// <summary>
		/// Gets the login name of the user
		/// </summary>
		public string Login {
			get {
				return GetValue("login");
			}
		}
	}
}
