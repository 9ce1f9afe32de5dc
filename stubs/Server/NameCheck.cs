// Replaces the text-sensitivity web API that RenameWindow calls (GET /v2/index.php): plain HTTP on 127.0.0.1,
// the same signature check, and the content scored against the word list SensitiveWords.txt (word<TAB>type).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

sealed class NameCheck : IDisposable
{
	// The secret and id that RenameWindow signs with.
	const string secretKey = "<SECRET_KEY>", secretId = "<SECRET_ID>";
	const string refused = "{\"code\":4100,\"message\":\"authorization failed\"}";

	readonly TcpListener listener;
	readonly string[][] words = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "SensitiveWords.txt"))
		.Select(l => l.TrimEnd('\r').Split('\t')).Where(w => w.Length == 2 && w[0].Length > 0).ToArray();

	NameCheck(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
	}

	public static NameCheck Start(int port)
	{
		var check = new NameCheck(port);
		check.listener.Start();
		new Thread(check.Accept) { IsBackground = true }.Start();
		return check;
	}

	public void Dispose() => listener.Stop();

	void Accept()
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
			Task.Run(() => Serve(client));
		}
	}

	void Serve(TcpClient client)
	{
		using (client)
		{
			try
			{
				var stream = client.GetStream();
				var reader = new StreamReader(stream, Encoding.UTF8);
				string[] request = (reader.ReadLine() ?? "").Split(' ');
				string host = "", line;
				while (!string.IsNullOrEmpty(line = reader.ReadLine()))
					if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
				string body = request.Length == 3 ? Answer(request[0], request[1], host) : null;
				byte[] data = Encoding.UTF8.GetBytes(body ?? "");
				byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {(body == null ? "404 Not Found" : "200 OK")}\r\n" +
					$"Content-Type: application/json; charset=utf-8\r\nContent-Length: {data.Length}\r\nConnection: close\r\n\r\n");
				stream.Write(head);
				stream.Write(data);
			}
			catch (IOException) { }
		}
	}

	string Answer(string method, string target, string host)
	{
		int q = target.IndexOf('?');
		string path = q < 0 ? target : target.Substring(0, q);
		if (method != "GET" || path != "/v2/index.php") return null;
		var args = new Dictionary<string, string>();
		foreach (string pair in target.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int e = pair.IndexOf('=');
			if (q >= 0 && e > 0) args[WebUtility.UrlDecode(pair.Substring(0, e))] = WebUtility.UrlDecode(pair.Substring(e + 1));
		}
		string text = "GET" + host + path + "?" + string.Join("&", args.Where(a => a.Key != "Signature")
			.OrderBy(a => a.Key, Comparer<string>.Create(string.CompareOrdinal)).Select(a => a.Key + "=" + a.Value));
		string signature;
		using (var sha = new HMACSHA1(Encoding.ASCII.GetBytes(secretKey)))
			signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
		if (args.GetValueOrDefault("Signature") != signature || args.GetValueOrDefault("SecretId") != secretId) return refused;
		string content = args.GetValueOrDefault("content", ""), type = args.GetValueOrDefault("type");
		int s = words.Any(w => w[1] == type && content.Contains(w[0], StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
		return $"{{\"code\":0,\"message\":\"\",\"sensitive\":{s},\"nonsensitive\":{1 - s}}}";
	}
}
