namespace RenleTec.API.Client {
	public enum PublicAccessRight {
		Private = 0,
		PublicReadOnly = 1,
		PublicReadWrite = 2,
		PublicReadProtectedWrite = 3,
		ProtectedReadOnly = 4,
		ProtectedReadWrite = 5,
	}
}
