/*
 * Keeps in-memory account lists in step with the stored login tables of Storage.Data.Setting.
 * LoadStorage clears and rebuilds three views from the login, resource and resolve tables: a
 * name-keyed map, a sorted favorites list and a sorted list of the rest. The storage methods write
 * or delete rows keyed by account name, and use the map to decide whether old rows exist. They
 * never add to the lists, so callers reload to see new data. The storage methods catch and log
 * their own exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static syvelin.Storage.Data;

namespace syvelin
{
	public class syvelinAccounts : syvelinIAccounts
	{
		/// <summary>
		/// Set only by the second constructor; LoadStorage never reads or clears it.
		/// </summary>
		private List<syvelinIAccount> m_defaultAccount = new List<syvelinIAccount>();
		/// <summary>
		/// Name-keyed index of every loaded account; it decides whether stored rows are deleted
		/// before a write.
		/// </summary>
		private Dictionary<string, syvelinIAccount> m_mapAccounts = new Dictionary<string, syvelinIAccount>();
		private List<syvelinIAccount> m_favoriteAccounts = new List<syvelinIAccount>();
		private List<syvelinIAccount> m_accounts = new List<syvelinIAccount>();

		public syvelinAccounts()
		{
		}
		public syvelinAccounts(List<syvelinIAccount> account)
		{
			this.m_defaultAccount = account;
		}

		public IList<syvelinIAccount> favoriteAccounts
		{
			get
			{
				// Returns the live internal list, which LoadStorage clears and refills.
				return m_favoriteAccounts;
			}
		}
		public IList<syvelinIAccount> accounts
		{
			get
			{
				return m_accounts;
			}
		}
		public IList<syvelinIAccount> allAccounts
		{
			get
			{
				// Builds a new list on each call, favorites first, so changes to it leave the
				// internal lists alone; the account objects themselves are shared.
				IList<syvelinIAccount> lst = new List<syvelinIAccount>(m_favoriteAccounts.Count + m_accounts.Count);
				(lst as List<syvelinIAccount>).AddRange(m_favoriteAccounts);
				(lst as List<syvelinIAccount>).AddRange(m_accounts);
				return lst;
			}
		}

		public List<syvelinIAccount> defaultAccount
		{
			get
			{
				return m_defaultAccount;
			}
		}

		public void SetFavoriteStorage(string accountName, bool isFavorite = true)
		{
			try
			{
				// Only names present at the last load are changed; the in-memory account keeps its
				// isFavorite value and list placement until LoadStorage runs again.
				if (m_mapAccounts.ContainsKey(accountName))
				{
					Setting.SetFavoriteLogin(accountName, isFavorite);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
			}
		}
		public void RemoveStorage(string accountName)
		{
			try
			{
				// Deletes the login, resources and resolve rows for the name, then drops it from
				// the map; the account object stays in favoriteAccounts or accounts.
				if (m_mapAccounts.ContainsKey(accountName))
				{
					Storage.Data.Setting.DeleteLogin(accountName);
					Storage.Data.Setting.DeleteLoginResources(accountName);
					Storage.Data.Setting.DeleteLoginResolve(accountName);
					m_mapAccounts.Remove(accountName);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Appends '*' and recurses once per clash until no loaded account has the name. Example:
		/// with 'Home' and 'Home*' loaded, 'Home' returns 'Home**'. Only accounts in the map are
		/// checked.
		/// </summary>
		public string EnsureNoDuplicateName(string name)
		{
			foreach (var o in m_mapAccounts.Values)
			{
				if (o.name == name)
				{
					return EnsureNoDuplicateName(name+"*");
				}
			}
			return name;
		}
		public void ChangeStorage(syvelinIAccount oldAccount, syvelinIAccount newAccount)
		{
			try
			{
				// Old rows are removed only if the old name was loaded; otherwise the new rows are
				// written next to whatever storage already holds.
				if (m_mapAccounts.ContainsKey(oldAccount.name))
				{
					Storage.Data.Setting.DeleteLogin(oldAccount.name);
					Storage.Data.Setting.DeleteLoginResources(oldAccount.name);
					Storage.Data.Setting.DeleteLoginResolve(oldAccount.name);
					m_mapAccounts.Remove(oldAccount.name);
				}

				// The login row holds the credentials and the favorite flag as 1 or 0, and colors
				// and image go to a separate resources row under the same name. No resolve row is
				// written, so serial and license are not saved.
				Storage.Data.Setting.Login l = new Storage.Data.Setting.Login();
				l.FAVORITE = newAccount.isFavorite ? 1 : 0;
				l.NAME = newAccount.name;
				l.HOST = newAccount.host;
				l.USER = newAccount.user;
				l.PASSWORD = newAccount.password;
				l.NOTIFICATION = newAccount.notification;

				Storage.Data.Setting.SaveLogin(l, false);


				Storage.Data.Setting.LoginResources r = new Storage.Data.Setting.LoginResources();
				r.NAME = newAccount.name;
				r.COLOR = newAccount.color;
				r.COLORNAME = newAccount.colorName;
				r.TEXTURE = null;
				if (newAccount.image != null)
				{
					r.TEXTURE = newAccount.image;
				}
				Setting.SaveLoginResources(r);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
			}
		}

		public void AddStorage(syvelinIAccount newAccount)
		{
			try
			{
				// When this name is already loaded, its rows, including the resolve row, are
				// deleted first and then replaced by the writes below.
				if (m_mapAccounts.ContainsKey(newAccount.name))
				{
					Storage.Data.Setting.DeleteLogin(newAccount.name);
					Storage.Data.Setting.DeleteLoginResources(newAccount.name);
					Storage.Data.Setting.DeleteLoginResolve(newAccount.name);
					m_mapAccounts.Remove(newAccount.name);
				}

				Storage.Data.Setting.Login l = new Storage.Data.Setting.Login();
				l.FAVORITE = newAccount.isFavorite ? 1 : 0;
				l.NAME = newAccount.name;
				l.HOST = newAccount.host;
				l.USER = newAccount.user;
				l.PASSWORD = newAccount.password;
				l.NOTIFICATION = newAccount.notification;
				Setting.SaveLogin(l, false);

				Storage.Data.Setting.LoginResources r = new Storage.Data.Setting.LoginResources();
				r.NAME = newAccount.name;
				r.COLOR = newAccount.color;
				r.COLORNAME = newAccount.colorName;
				r.TEXTURE = null;
				if (newAccount.image != null)
				{
					r.TEXTURE = newAccount.image;
				}
				Storage.Data.Setting.SaveLoginResources(r);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
			}
		}

		public void LoadStorage()
		{
			try
			{
				// The three views are cleared first, so if a later step throws they are left
				// partly filled.
				m_mapAccounts.Clear();
				m_favoriteAccounts.Clear();
				m_accounts.Clear();

				List<Storage.Data.Setting.Login> lstLogins = Storage.Data.Setting.LoadAllLogins();
				List<Storage.Data.Setting.LoginResources> lstResources = Storage.Data.Setting.LoadAllLoginsResources();
				List<Storage.Data.Setting.LoginResolve> lstLoginResolve = Storage.Data.Setting.LoadAllLoginsResolve();

				Dictionary<string, Storage.Data.Setting.Login> mapFav = new Dictionary<string, Storage.Data.Setting.Login>();
				Dictionary<string, Storage.Data.Setting.Login> mapNotFav = new Dictionary<string, Storage.Data.Setting.Login>();
				Dictionary<string, Storage.Data.Setting.LoginResources> mapResources = new Dictionary<string, Storage.Data.Setting.LoginResources>();
				Dictionary<string, Storage.Data.Setting.LoginResolve> mapResolve = new Dictionary<string, Storage.Data.Setting.LoginResolve>();
				List<string> lstFav = new List<string>();
				List<string> lstNotFav = new List<string>();

				for(var i=0;i< lstLogins.Count; i++)
				{
					Storage.Data.Setting.Login l = lstLogins[i];
					// A FAVORITE value above zero counts as a favorite. Dictionary.Add throws on a
					// repeated NAME; the outer catch logs it, and the load stops there.
					if (l.FAVORITE > 0)
					{
						mapFav.Add(l.NAME, l);
						lstFav.Add(l.NAME);
					}
					else
					{
						mapNotFav.Add(l.NAME, l);
						lstNotFav.Add(l.NAME);
					}
				}
				for (var i = 0; i < lstResources.Count; i++)
				{
					Storage.Data.Setting.LoginResources r = lstResources[i];
					mapResources.Add(r.NAME, r);
				}
				for (var i = 0; i < lstLoginResolve.Count; i++)
				{
					Storage.Data.Setting.LoginResolve r = lstLoginResolve[i];
					mapResolve.Add(r.NAME, r);
				}

				// Names sort with the default string comparer, which gives each list its display
				// order.
				lstFav.Sort();
				lstNotFav.Sort();

				for (var i = 0; i < lstFav.Count; i++)
				{
					Storage.Data.Setting.Login l = mapFav[lstFav[i]];
					syvelinAccount account = new syvelinAccount();
					account.name = l.NAME;
					account.host = l.HOST;
					account.user = l.USER;
					account.password = l.PASSWORD;
					account.isFavorite = l.FAVORITE > 0 ? true : false;
					account.notification = l.NOTIFICATION;
					// Accounts with no resources row keep the default colors and a null image.
					if (mapResources.ContainsKey(account.name))
					{
						Storage.Data.Setting.LoginResources r = mapResources[account.name];
						account.color = r.COLOR;
						account.colorName = r.COLORNAME;
						account.image = r.TEXTURE;
					}
					if (mapResolve.ContainsKey(account.name))
					{
						Storage.Data.Setting.LoginResolve r = mapResolve[account.name];
						try
						{
							// The resolve DATA is parsed as JSON, and serial and license are
							// copied when present. A parse failure is logged, and the account is
							// still added.
							Dictionary<string, object> m = syvelinJson.Parse(r.DATA); ;
							if (m != null)
							{
								if (m.ContainsKey("serial"))
								{
									account.serial = m["serial"].ToString();
								}
								if (m.ContainsKey("license"))
								{
									account.license = m["license"].ToString();
								}
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine("Loding resolve data " + r.DATA + "\n" + ex);
						}
					}
					m_favoriteAccounts.Add(account);
					m_mapAccounts.Add(account.name, account);
				}

				// Builds each account the same way as the favorites loop, but fills accounts
				// instead.
				for (var i = 0; i < lstNotFav.Count; i++)
				{
					Storage.Data.Setting.Login l = mapNotFav[lstNotFav[i]];
					syvelinAccount account = new syvelinAccount();
					account.name = l.NAME;
					account.host = l.HOST;
					account.user = l.USER;
					account.password = l.PASSWORD;
					account.isFavorite = l.FAVORITE > 0 ? true : false;
					account.notification = l.NOTIFICATION;
					if (mapResources.ContainsKey(account.name))
					{
						Storage.Data.Setting.LoginResources r = mapResources[account.name];
						account.color = r.COLOR;
						account.colorName = r.COLORNAME;
						account.image = r.TEXTURE;
					}
					if (mapResolve.ContainsKey(account.name))
					{
						Storage.Data.Setting.LoginResolve r = mapResolve[account.name];
						try
						{
							Dictionary<string, object> m = syvelinJson.Parse(r.DATA); ;
							if (m != null)
							{
								if (m.ContainsKey("serial"))
								{
									account.serial = m["serial"].ToString();
								}
								if (m.ContainsKey("license"))
								{
									account.license = m["license"].ToString();
								}
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine("Loding resolve data " + r.DATA + "\n" + ex);
						}
					}

					m_accounts.Add(account);
					m_mapAccounts.Add(account.name, account);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
			}
		}
	}


}
