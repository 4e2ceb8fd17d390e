// Stand-in for the game's web server: an HttpListener on 127.0.0.1 serving the remote config (baloot.xml), the /?module=... JSON modules the scripts call, and a blank picture for every image path (Facebook's /ID/picture too).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace GameServer
{
	internal class Web
	{
		// A 1x1 transparent PNG.
		private static readonly byte[] blankPicture = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		public readonly string Origin;
		private readonly StandInServer server;
		private readonly HttpListener listener = new HttpListener();
		private readonly HashSet<string> processedReceipts = new HashSet<string>();
		private int nextOwnedId = 1000;

		public Web(StandInServer server, int port)
		{
			this.server = server;
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Origin = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Origin + "/");
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Engine.Log("[server] web error: " + e);
					try
					{
						Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			string module = HttpUtility.ParseQueryString(context.Request.Url.Query)["module"];
			Form form = Form.Read(context.Request);
			if (path == "/baloot.xml" || path == "/baloot_pre/baloot.xml")
			{
				server.Record("web GET " + path);
				lock (server.Sync)
					Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(RemoteConfig()));
			}
			else if (!string.IsNullOrEmpty(module))
			{
				server.Record("web " + module + " " + StandInServer.Json(form.Printable()));
				if (server.Failing.Contains(module))
				{
					Reply(context, 500, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><body>Internal Server Error</body></html>"));
					return;
				}
				string answer;
				lock (server.Sync)
					answer = module == "onboarding" ? server.Onboarding.Replace("{web}", Origin) : StandInServer.Json(Module(module, form));
				Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer));
			}
			else if (new[] { ".png", ".jpg", ".jpeg" }.Contains(Path.GetExtension(path).ToLowerInvariant()) || path.EndsWith("/picture"))
			{
				server.Record("web GET " + path);
				Reply(context, 200, "image/png", blankPicture);
			}
			else
			{
				server.Record("web GET " + path + " (not found)");
				Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
			}
		}

		private static void Reply(HttpListenerContext context, int status, string type, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		// ---- baloot.xml ----

		private string RemoteConfig()
		{
			Settings settings = server.Settings;
			XElement root = new XElement("baloot",
				new XElement("settings", new XElement("default", new XElement("sms", settings.Sms ? "1" : "0"))),
				new XElement("version", new XElement("default", settings.Version)));
			if (!string.IsNullOrEmpty(settings.DownMessage))
				root.Add(new XElement("down", new XElement("default", settings.DownMessage)));
			Maintenance maintenance = settings.Maintenance;
			if (maintenance != null)
			{
				XElement block = new XElement("maintenance");
				if (maintenance.DownTimeString != null)
					block.Add(new XElement("downTimeString", maintenance.DownTimeString));
				block.Add(new XElement("shutdownDatetime", maintenance.ShutdownDatetime.ToString("yyyy-MM-dd HH:mm:ss")));
				if (maintenance.ShutdownMessage != null)
					block.Add(new XElement("shutdownMessage", maintenance.ShutdownMessage));
				if (maintenance.Servers != null && maintenance.Servers.Count > 0)
					block.Add(new XElement("servers", maintenance.Servers.Select(s => new XElement("server", s))));
				root.Add(block);
			}
			root.Add(new XElement("languageConstantsUrl", Origin + "/lang/constants.json"));
			root.Add(new XElement("config", new XElement("servers", settings.Servers.Select(s => new XElement("server",
				new XElement("id", s.Id), new XElement("name", s.Name),
				new XElement("users", s.Offline ? string.Empty : s.Users.ToString()), new XElement("maxusers", s.MaxUsers),
				new XElement("ip", "127.0.0.1"), new XElement("port", s.Port), new XElement("zone", s.Zone),
				new XElement("defaultRoom", s.DefaultRoom), new XElement("xtName", s.XtName),
				new XElement("xtZoneName", s.XtZoneName), new XElement("xtScript", s.XtScript))))));
			return new XDeclaration("1.0", "utf-8", null) + "\n" + root;
		}

		// ---- the modules ----

		private Dictionary<string, object> Module(string module, Form form)
		{
			Account account = server.Accounts.FirstOrDefault(a => StandInServer.Same(a.Email, form["email"]));
			bool signedIn = account != null && account.Password == form["password"];
			switch (module)
			{
				case "jregister":
					return Register(form);
				case "forgot_password":
					if (account == null)
						return Failed("This e-mail is not registered.");
					if (string.IsNullOrEmpty(account.RecoveryCode))
						account.RecoveryCode = new System.Random().Next(100000, 1000000).ToString();
					Engine.Log("[server] recovery code for " + account.Email + ": " + account.RecoveryCode);
					return Done();
				case "jchange_password":
					return ChangePassword(account, form);
				case "jsubscribe":
					int days;
					if (account == null)
						return Failed("This e-mail is not registered.", "error_code", "2");
					if (!server.Settings.SubscriptionCodes.TryGetValue(form["code"].Trim(), out days))
						return Failed("Invalid subscription code", "error_code", "1");
					account.DailyDays += days;
					account.SubscriptionStatus = "subscribed";
					return Done("error_code", "0", "days", days.ToString());
				case "mobile_payment_validate2":
					if (account == null)
						return Failed("This e-mail is not registered.", "error_code", 3);
					return BuyRealItem(account, form["transaction_receipt"], null);
				case "report_bug":
					if (string.IsNullOrWhiteSpace(form["description"]))
						return Failed("Please describe the problem.");
					return Done("email", form["user_email"] != string.Empty ? form["user_email"] : form["user_name"]);
			}
			if (!signedIn)
				return Failed("Wrong e-mail or password.", "error_code", 1);
			switch (module)
			{
				case "get_inventory":
					return Inventory(account);
				case "buy_item":
					return BuyItem(account, form);
				case "make_item_default":
					OwnedItem chosen = account.Owned.FirstOrDefault(o => o.Id.ToString() == form["user_item_id"]);
					if (chosen == null)
						return Failed("item_not_found");
					int type = TypeOf(chosen.ItemId);
					foreach (OwnedItem owned in account.Owned.Where(o => TypeOf(o.ItemId) == type))
						owned.IsDefault = owned == chosen;
					return Inventory(account);
				case "reset_default_card":
					foreach (OwnedItem owned in account.Owned.Where(o => TypeOf(o.ItemId) == 1))
						owned.IsDefault = false;
					return Inventory(account);
				case "buy_real_item":
					return BuyRealItem(account, form["receipt"], form["item_id"]);
				case "jsave_avatar":
					account.HasAvatar = true;
					account.AvatarVersion = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					string id = account.Id.ToString();
					return Done("avatar_path", "avatars/" + string.Join("/", id.PadLeft(4, '0').Substring(0, 4).ToCharArray()) + "/" + id + ".jpg?t=" + account.AvatarVersion);
				case "get_referral_id":
					if (string.IsNullOrEmpty(account.ReferralId))
						account.ReferralId = "R" + account.Id;
					return Done("referral_id", account.ReferralId);
				case "report_referrer":
					Account referrer = server.Accounts.FirstOrDefault(a => a != account && a.ReferralId == form["referral_id"]);
					if (referrer == null || account.ReferredBy != null)
						return Failed("invalid referral id");
					account.ReferredBy = referrer.ReferralId;
					referrer.Referrals.Add(new Referral { IsNew = true, RewardType = 0, Amount = 3 * 24 * 60 * 60 });
					return Done();
				case "get_referral_history":
					return Done("history", server.Accounts.Where(a => a.ReferredBy != null && a.ReferredBy == account.ReferralId).Select(a => a.Name).ToList());
			}
			return Failed("Unknown module " + module + ".");
		}

		private Dictionary<string, object> Register(Form form)
		{
			string email = form["__E_email"].Trim(), password = form["__P_password"], login = form["__F_login"].Trim();
			if (email == string.Empty)
				return Failed("Please enter your e-mail.");
			if (server.Accounts.Any(a => StandInServer.Same(a.Email, email) || StandInServer.Same(a.Login, email)))
				return Failed("This e-mail is already registered.");
			if (login != string.Empty && server.Accounts.Any(a => StandInServer.Same(a.Login, login) || StandInServer.Same(a.Email, login)))
				return Failed("This login is already taken.");
			if (password == string.Empty)
				return Failed("Please enter a password.");
			if (password != form["__X_password2"])
				return Failed("Password confirmation is not correct.");
			server.Accounts.Add(new Account {
				Id = server.Accounts.Count == 0 ? 1001 : server.Accounts.Max(a => a.Id) + 1,
				Email = email, Login = login != string.Empty ? login : null, Password = password,
				Name = login != string.Empty ? login : email.Split('@')[0]
			});
			return Done();
		}

		private static Dictionary<string, object> ChangePassword(Account account, Form form)
		{
			if (account == null)
				return Failed("This e-mail is not registered.");
			if (form.Has("current_password") && form["current_password"] != account.Password)
				return Failed("wrong_current_password");
			if (form.Has("confirmation") && (string.IsNullOrEmpty(account.RecoveryCode) || form["confirmation"].Trim() != account.RecoveryCode))
				return Failed("The recovery code is not correct.");
			if (!form.Has("current_password") && !form.Has("confirmation"))
				return Failed("wrong_current_password");
			if (form["password"].Length < 6)
				return Failed("Please enter at least 6 characters.");
			account.Password = form["password"];
			if (form.Has("confirmation"))
				account.RecoveryCode = null;
			return Done();
		}

		private Dictionary<string, object> Inventory(Account account)
		{
			// No error_message: the store's callers take the key, even empty, for a failure.
			Dictionary<string, object> answer = Zone.Obj("error", 0, "aces", account.Aces);
			answer["owned_items"] = account.Owned.Select(o => Zone.Obj("id", o.Id, "item_id", o.ItemId, "type", TypeOf(o.ItemId),
				"is_default", o.IsDefault, "is_expired", o.IsExpired)).ToList();
			answer["categories"] = server.Store.Categories;
			return answer;
		}

		private int TypeOf(int itemId)
		{
			Category category = server.CategoryOf(itemId);
			return category != null ? category.Type : -1;
		}

		// Aces pay for the item once, or once per recipient (gifts); a gift is not kept, anything else is owned.
		private Dictionary<string, object> BuyItem(Account account, Form form)
		{
			int itemId;
			int.TryParse(form["item_id"], out itemId);
			StoreItem item = server.FindItem(itemId);
			if (item == null)
				return Failed("item_not_found");
			List<string> recipients = form.All("recipient[]");
			int price = item.VirtualPrice * Math.Max(1, recipients.Count);
			int type = TypeOf(itemId);
			if (type != 6 && account.Owned.Any(o => o.ItemId == itemId && !o.IsExpired))
				return Failed(type == 1 ? "this_card_is_already_purchased" : "item_already_owned");
			if (account.Aces < price)
				return Failed("not_enough_aces");
			account.Aces -= price;
			if (type != 6)
				account.Owned.Add(new OwnedItem { Id = Math.Max(nextOwnedId++, account.Owned.Count == 0 ? 0 : account.Owned.Max(o => o.Id) + 1), ItemId = itemId });
			if (type == 3)
				account.RoomThemeDays = Math.Max(account.RoomThemeDays, item.Duration > 0 ? (int)(item.Duration / 86400) : 30);
			Dictionary<string, object> answer = Inventory(account);
			if (recipients.Count > 0)
				answer["recipients"] = recipients.Select(r => { int id; return int.TryParse(r, out id) ? id : 0; }).Where(id => id != 0).ToList();
			return answer;
		}

		// A receipt only counts when the billing stand-in issued it for a paid purchase, and only once; a subscription adds its product's days.
		private Dictionary<string, object> BuyRealItem(Account account, string receipt, string productId)
		{
			string paidFor = StandInBilling.ProductOf(receipt);
			if (paidFor == null)
				return Failed("The purchase could not be verified", "error_code", 1);
			if (!processedReceipts.Add(receipt))
				return Failed("This purchase was already processed", "error_code", 2);
			if (productId == null)
			{
				account.DailyDays += server.Settings.SubscriptionProducts[paidFor];
				account.SubscriptionStatus = "subscribed";
				return Done("error_code", 0);
			}
			StoreItem pack = server.Store.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.ProductIdGlobal == productId);
			if (pack == null)
				return Failed("item_not_found", "error_code", 3);
			account.Aces += pack.Amount;
			Dictionary<string, object> answer = Inventory(account);
			answer["error_code"] = 0;
			return answer;
		}

		private static Dictionary<string, object> Done(params object[] pairs)
		{
			return Answer(Zone.Obj("error", 0, "error_message", string.Empty), pairs);
		}

		private static Dictionary<string, object> Failed(string message, params object[] pairs)
		{
			return Answer(Zone.Obj("error", 1, "error_message", message), pairs);
		}

		private static Dictionary<string, object> Answer(Dictionary<string, object> answer, object[] pairs)
		{
			foreach (KeyValuePair<string, object> pair in Zone.Obj(pairs))
				answer[pair.Key] = pair.Value;
			return answer;
		}
	}

	// The fields of a request: its query, and a url-encoded or multipart form body (file parts kept as their size).
	internal class Form
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public string this[string name]
		{
			get { return fields.Where(f => f.Key == name).Select(f => f.Value).FirstOrDefault() ?? string.Empty; }
		}

		public bool Has(string name)
		{
			return fields.Any(f => f.Key == name);
		}

		public List<string> All(string name)
		{
			return fields.Where(f => f.Key == name).Select(f => f.Value).ToList();
		}

		public Dictionary<string, object> Printable()
		{
			Dictionary<string, object> printable = new Dictionary<string, object>();
			foreach (IGrouping<string, string> group in fields.GroupBy(f => f.Key, f => f.Value))
				printable[group.Key] = group.Count() == 1 ? (object)group.First() : group.ToList();
			return printable;
		}

		public static Form Read(HttpListenerRequest request)
		{
			Form form = new Form();
			if (!request.HasEntityBody)
				return form;
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string type = request.ContentType ?? string.Empty;
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				form.ReadMultipart(body, Parameter(type, "boundary"));
			else
			{
				foreach (string pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = pair.Split(new[] { '=' }, 2);
					form.fields.Add(new KeyValuePair<string, string>(HttpUtility.UrlDecode(parts[0]), parts.Length > 1 ? HttpUtility.UrlDecode(parts[1]) : string.Empty));
				}
			}
			return form;
		}

		private void ReadMultipart(byte[] body, string boundary)
		{
			if (string.IsNullOrEmpty(boundary))
				return;
			// Latin-1 keeps one char per byte, so offsets in the text are offsets in the body.
			string text = Encoding.Latin1.GetString(body);
			string[] parts = text.Split(new[] { "--" + boundary }, StringSplitOptions.None);
			foreach (string part in parts)
			{
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (split < 0)
					continue;
				string headers = part.Substring(0, split);
				string content = part.Substring(split + 4);
				if (content.EndsWith("\r\n"))
					content = content.Substring(0, content.Length - 2);
				string disposition = headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
					.FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
				string name = Parameter(disposition, "name");
				if (name == null)
					continue;
				bool file = Parameter(disposition, "filename") != null;
				string value = file ? "<" + content.Length + " bytes>" : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(content));
				fields.Add(new KeyValuePair<string, string>(name, value));
			}
		}

		// A parameter of a header value (name=value or name="value"), or null.
		private static string Parameter(string header, string name)
		{
			foreach (string piece in header.Split(';'))
			{
				string[] pair = piece.Trim().Split(new[] { '=' }, 2);
				if (pair.Length == 2 && pair[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
					return pair[1].Trim().Trim('"');
			}
			return null;
		}
	}
}
