using System.Collections.Generic;

namespace syvelin
{
	/// <summary>
	/// The public members of syvelinAccount.
	/// </summary>
	public interface syvelinIAccount
	{
		string name { get; set; }
		string host { get; set; }
		string user { get; set; }
		string password { get; set; }
		bool isFavorite { get; set; }
		string color { get; set; }
		string colorName { get; set; }
		byte[] image { get; set; }
		string serial { get; set; }
		string license { get; set; }
		string notification { get; set; }
	}

	/// <summary>
	/// The public members of syvelinAccounts.
	/// </summary>
	public interface syvelinIAccounts
	{
		IList<syvelinIAccount> favoriteAccounts { get; }
		IList<syvelinIAccount> accounts { get; }
		IList<syvelinIAccount> allAccounts { get; }
		List<syvelinIAccount> defaultAccount { get; }
		void SetFavoriteStorage(string accountName, bool isFavorite = true);
		void RemoveStorage(string accountName);
		string EnsureNoDuplicateName(string name);
		void ChangeStorage(syvelinIAccount oldAccount, syvelinIAccount newAccount);
		void AddStorage(syvelinIAccount newAccount);
		void LoadStorage();
	}
}

namespace syvelin
{
	/// <summary>
	/// The public members of syvelinRecorder (the older copy of Eden.SceneRecorder).
	/// </summary>
	public interface syvelinIRecorder
	{
		bool isRecording { get; }
		uint pid { get; }
		void Start(uint pid);
		void Stop();
		void Add(uint uid, string strValue);
		string ToLogicString();
		void Clear();
	}
}
