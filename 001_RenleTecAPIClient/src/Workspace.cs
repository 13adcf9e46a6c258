/*
 * Wraps a workspace Atom entry, either one received from the server or one built locally from an
 * organisation and a workspace name, and reads those two fields back.
 */
using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client {
	/// <summary>
	/// A class that represents an RenleTec workspace
	/// </summary>
	public class Workspace : RenleTecEntity {
		public Workspace(string organisationName, string workspaceName)
			: base(new AtomEntry("workspaces", organisationName + "/" + workspaceName)) {
			atomEntry.SetValue("organisation", organisationName);
			atomEntry.SetValue("workspace", workspaceName);
		}

		public Workspace(AtomEntry workspaceEntry) : base(workspaceEntry) {}
		
		public string Organisation {
			get {
				return GetValue("organisation");
			}
		}
		
		public string WorkspaceName {
			get {
				return GetValue("workspace");
			}
		}
	}
}
