// Stand-in for the game's server: an HTTP server on 127.0.0.1 keeping a ledger per profile id
// (funds, fires per vehicle and in total, owned items, vehicles and store products, the ad token,
// the stats serial and the last save), in a file that a later start reads back. Every reply is
// worked out from the request and the ledger; prices, fires and the ad value come from the game's
// own catalogue (Catalogue).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace FesServer
{
	/// <summary>What the server reads from the game's catalogue.</summary>
	public class Catalogue
	{
		public Func<int, int> ItemPrice;
		public Func<int, int> VehiclePrice;
		/// <summary>Category and top level of a fire site, by its number.</summary>
		public Func<int, (int category, int level)> Fire;
		public int StartVehicle;
		public int AdValue;
		public float FuelPrice;
	}

	public class Ledger
	{
		public int Funds;
		public int TotalFires;
		public Dictionary<int, int> VehicleFires = new Dictionary<int, int>();
		public Dictionary<int, int> Mileage = new Dictionary<int, int>();
		public List<int> Items = new List<int>();
		public List<string> Iaps = new List<string>();
		public string Token = "";
		public int Serial;
		public string Save;
	}

	public class GameServer
	{
		static readonly DateTime Epoch = new DateTime(2017, 11, 1);
		readonly Catalogue _cat;
		readonly Dictionary<string, Ledger> _ledgers = new Dictionary<string, Ledger>();
		static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { IncludeFields = true };
		string _file;
		HttpListener _listener;

		public GameServer(Catalogue catalogue) { _cat = catalogue; }

		public Ledger GetLedger(string id)
		{
			lock (_ledgers)
			{
				Ledger l;
				if (!_ledgers.TryGetValue(id, out l))
				{
					l = new Ledger();
					l.VehicleFires[_cat.StartVehicle] = 0;
					_ledgers[id] = l;
				}
				return l;
			}
		}

		/// <summary>Keeps the ledgers in the file from now on, starting from what it holds.</summary>
		public void Open(string file)
		{
			lock (_ledgers)
			{
				_file = file;
				_ledgers.Clear();
				if (File.Exists(file))
					foreach (var p in JsonSerializer.Deserialize<Dictionary<string, Ledger>>(File.ReadAllText(file), FileOptions)) _ledgers[p.Key] = p.Value;
			}
		}

		/// <summary>Listens on 127.0.0.1 at the port (0: a free one) and returns the base URL.</summary>
		public string Start(int port)
		{
			if (port == 0)
			{
				var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			string url = "http://127.0.0.1:" + port + "/";
			_listener = new HttpListener();
			_listener.Prefixes.Add(url);
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			return url;
		}

		public void Stop() { _listener.Close(); }

		void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = _listener.GetContext(); }
				catch (Exception) { return; }
				string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
				Dictionary<string, object> reply;
				try
				{
					JsonElement args = JsonDocument.Parse(string.IsNullOrEmpty(body) ? "{}" : body).RootElement;
					lock (_ledgers)
					{
						reply = Handle(ctx.Request.Url.AbsolutePath, args);
						if (_file != null) File.WriteAllText(_file, JsonSerializer.Serialize(_ledgers, FileOptions));
					}
				}
				catch (Exception e)
				{
					reply = Error("errRequest " + e.Message);
				}
				reply["time"] = (int)(DateTime.UtcNow - Epoch).TotalSeconds;
				byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}

		static Dictionary<string, object> Error(string code) { return new Dictionary<string, object> { { "error", code } }; }

		static int Int(JsonElement a, string key)
		{
			JsonElement v;
			if (!a.TryGetProperty(key, out v)) return 0;
			return v.ValueKind == JsonValueKind.Number ? (int)Math.Round(v.GetDouble()) : int.Parse(v.GetString());
		}

		static string Str(JsonElement a, string key)
		{
			JsonElement v;
			return a.TryGetProperty(key, out v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString()) : null;
		}

		static bool Bool(JsonElement a, string key)
		{
			JsonElement v;
			return a.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.True;
		}

		Dictionary<string, object> Handle(string path, JsonElement a)
		{
			string id = Str(a, "id");
			if (string.IsNullOrEmpty(id)) return Error("errNoProfile");
			Ledger l = GetLedger(id);
			var r = new Dictionary<string, object>();
			switch (path)
			{
				case "/buyitem/":
				{
					int item = Int(a, "itemid");
					int price = _cat.ItemPrice(item);
					if (price < 0) return Error("errNoItem");
					if (price > l.Funds) return Error("errNoFunds");
					l.Funds -= price;
					if (!l.Items.Contains(item)) l.Items.Add(item);
					r["itemid"] = item;
					break;
				}
				case "/buyvehicle/":
				{
					int v = Int(a, "itemid");
					int price = _cat.VehiclePrice(v);
					if (price < 0) return Error("errNoItem");
					if (l.VehicleFires.ContainsKey(v)) return Error("errOwned");
					if (price > l.Funds) return Error("errNoFunds");
					l.Funds -= price;
					l.VehicleFires[v] = 0;
					r["itemid"] = v;
					break;
				}
				case "/sellvehicle/":
				{
					int v = Int(a, "itemid");
					if (!l.VehicleFires.ContainsKey(v)) return Error("errNoItem");
					l.VehicleFires.Remove(v);
					l.Funds += Math.Max(0, _cat.VehiclePrice(v)) / 2;
					r["itemid"] = v;
					break;
				}
				case "/ad/":
				case "/pay/":
				{
					string token = Str(a, "token") ?? "";
					// An empty token is a new sign-in; only a wrong one is refused.
					if (token != "" && token != l.Token) return Error("errToken");
					if (path == "/pay/")
					{
						int amount = Int(a, "amount");
						if (amount > l.Funds) return Error("errNoFunds");
						l.Funds -= amount;
					}
					else if (!Bool(a, "consume"))
						l.Funds += a.TryGetProperty("amount", out _) ? Int(a, "amount") : _cat.AdValue;
					l.Token = Guid.NewGuid().ToString("N");
					r["token"] = l.Token;
					break;
				}
				case "/buyfuel/":
				{
					int amount = Int(a, "amount");
					if (Bool(a, "funds"))
					{
						int price = (int)Math.Ceiling(amount / 1000.0 * _cat.FuelPrice);
						if (price > l.Funds) return Error("errNoFunds");
						l.Funds -= price;
					}
					r["amount"] = amount;
					break;
				}
				case "/fire/":
				{
					var fire = _cat.Fire(Int(a, "nr"));
					int v = Int(a, "vid");
					if (!l.VehicleFires.ContainsKey(v)) return Error("errNoVehicle");
					l.Funds += 250 * fire.category + 100 * fire.level;
					l.VehicleFires[v]++;
					l.TotalFires++;
					r["fires"] = l.VehicleFires[v];
					r["total_fires"] = l.TotalFires;
					break;
				}
				case "/devadd/":
				{
					int v = Int(a, "vid");
					int fires = Int(a, "fires");
					l.VehicleFires[v] = (l.VehicleFires.TryGetValue(v, out int f) ? f : 0) + fires;
					l.TotalFires += fires;
					l.Funds += Int(a, "funds");
					r["fires"] = l.VehicleFires[v];
					r["total_fires"] = l.TotalFires;
					break;
				}
				case "/offer/":
				{
					int type = Int(a, "type");
					if (type == 1) l.Funds += _cat.AdValue;
					r["type"] = type;
					break;
				}
				case "/stats/":
				{
					if (Int(a, "serial") != l.Serial) return Error("errSerial");
					JsonElement stats;
					if (a.TryGetProperty("stats", out stats))
					{
						int v = Int(stats, "vehicle");
						if (!l.VehicleFires.ContainsKey(v)) return Error("errNoVehicle");
						l.Mileage[v] = (l.Mileage.TryGetValue(v, out int m) ? m : 0) + Int(stats, "distance");
					}
					if (Str(a, "save") != null) l.Save = Str(a, "save");
					l.Serial++;
					r["serial"] = l.Serial;
					break;
				}
				case "/iap/":
				{
					string iap = Str(a, "iapid");
					string receipt = Str(a, "receipt");
					if (string.IsNullOrEmpty(receipt) || !receipt.Contains("\"" + iap + "\"")) return Error("errIAPReceipt");
					l.Iaps.Add(iap);
					l.Funds += Coins(iap);
					r["iapid"] = iap;
					Owned(l, r);
					break;
				}
				case "/refundiap/":
				{
					string iap = Str(a, "iapid");
					if (!l.Iaps.Remove(iap)) return Error("errNoItem");
					l.Funds = Math.Max(0, l.Funds - Coins(iap));
					Owned(l, r);
					r["iap"] = l.Iaps.ToList();
					break;
				}
				default:
					return Error("errUnknown");
			}
			r["funds"] = l.Funds;
			return r;
		}

		/// <summary>The coins of a coin pack, from its product id ("....5k" is 5000).</summary>
		static int Coins(string iap)
		{
			string last = iap.Substring(iap.LastIndexOf('.') + 1);
			int k;
			return last.EndsWith("k") && int.TryParse(last.TrimEnd('k'), out k) ? k * 1000 : 0;
		}

		static void Owned(Ledger l, Dictionary<string, object> r)
		{
			r["items"] = l.Items.ToList();
			r["vehicles"] = l.VehicleFires.Select(p => new List<int> { p.Key, p.Value, l.Mileage.TryGetValue(p.Key, out int m) ? m : 0 }).ToList();
		}
	}
}
