// Stands in for ExitGames.Client.Photon.PhotonPeer: one TCP connection to the stand-in room relay, one JSON message a line. A reader thread hands
// each arriving message to the main thread (Engine.Post); a request waits (real time, up to 5 s) until the relay's answer is queued, so,
// like a WWW request, its outcome is seen on the next frame and runs repeat.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public abstract class PhotonPeer
	{
		private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);
		private readonly object _lock = new object();
		private TcpClient _client;
		private StreamWriter _writer;
		// Counts connections; whatever a closed connection left in the main-thread queue is dropped.
		private int _generation;
		private PeerStateValue _peerState = PeerStateValue.Disconnected;
		private string[] _awaitedOps;
		private bool _awaitedArrived;

		public string ServerAddress { get; set; }

		public PeerStateValue PeerState
		{
			get { return _peerState; }
		}

		public bool SendOutgoingCommands()
		{
			lock (_lock)
			{
				if (_writer == null) return false;
				try
				{
					_writer.Flush();
				}
				catch (IOException)
				{
				}
				return true;
			}
		}

		// Connects to "host:port"; false when nothing answers there.
		protected bool Connect(string address)
		{
			if (_peerState != PeerStateValue.Disconnected) return false;
			ServerAddress = address;
			TcpClient client = new TcpClient();
			try
			{
				int colon = address.LastIndexOf(':');
				if (!client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).Wait(ReplyTimeout))
				{
					throw new TimeoutException("no answer from " + address);
				}
			}
			catch (Exception)
			{
				client.Dispose();
				return false;
			}
			int generation;
			lock (_lock)
			{
				generation = ++_generation;
				_client = client;
				_writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
			}
			_peerState = PeerStateValue.Connected;
			Thread thread = new Thread(() => Read(client, generation));
			thread.IsBackground = true;
			thread.Name = "Photon stand-in peer";
			thread.Start();
			return true;
		}

		protected void Send(JsonObject message)
		{
			lock (_lock)
			{
				if (_writer == null) return;
				try
				{
					_writer.Write(message.ToJsonString());
					_writer.Write('\n');
					_writer.Flush();
				}
				catch (IOException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		// Sends a request and waits until one of the answers named has arrived (or the connection ends).
		protected void SendAndAwait(JsonObject message, params string[] replyOps)
		{
			lock (_lock)
			{
				_awaitedOps = replyOps;
				_awaitedArrived = false;
			}
			Send(message);
			lock (_lock)
			{
				DateTime end = DateTime.UtcNow + ReplyTimeout;
				while (!_awaitedArrived && _writer != null && DateTime.UtcNow < end)
				{
					Monitor.Wait(_lock, end - DateTime.UtcNow);
				}
				_awaitedOps = null;
			}
		}

		protected void Close()
		{
			lock (_lock)
			{
				_generation++;
				_writer = null;
				if (_client != null)
				{
					_client.Dispose();
					_client = null;
				}
				Monitor.PulseAll(_lock);
			}
			_peerState = PeerStateValue.Disconnected;
		}

		protected abstract void OnMessage(JsonObject message);

		protected abstract void OnConnectionLost();

		private void Read(TcpClient client, int generation)
		{
			try
			{
				StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					JsonObject message = JsonNode.Parse(line).AsObject();
					PostIfCurrent(generation, () => OnMessage(message));
					Arrived((string)message["op"]);
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			PostIfCurrent(generation, () =>
			{
				Close();
				OnConnectionLost();
			});
			Arrived(null);
		}

		private void Arrived(string op)
		{
			lock (_lock)
			{
				if (_awaitedOps != null && (op == null || Array.IndexOf(_awaitedOps, op) >= 0))
				{
					_awaitedArrived = true;
					Monitor.PulseAll(_lock);
				}
			}
		}

		private void PostIfCurrent(int generation, Action action)
		{
			Engine.Post(() =>
			{
				if (generation == _generation)
				{
					action();
				}
			});
		}
	}
}
