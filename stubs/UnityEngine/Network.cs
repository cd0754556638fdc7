// Stand-in for the Unity engine's legacy network, with no remote peer: this peer becomes the server
// or connects, and the engine's answers come as messages on the next frame; an RPC reaches the
// [RPC] methods on this peer's own view only. No master server is reachable. Written from the
// scripts' calls; not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError, ConnectionFailed }
	public enum MasterServerEvent { HostListReceived }

	public struct NetworkPlayer {
		int index;
		string ip;
		public NetworkPlayer(int index, string ipAddress) { this.index = index; ip = ipAddress; }
		public string ipAddress { get { return ip; } }
		public override string ToString() { return index.ToString(); }
	}

	public struct NetworkMessageInfo {
		public double timestamp;
		public NetworkPlayer sender;
	}

	public class HostData {
		public string gameType;
		public string gameName;
		public string[] ip;
		public int port;
		public int connectedPlayers;
		public int playerLimit;
		public bool passwordProtected;
		public bool useNat;
	}

	public static class Network {
		public static bool isServer;
		public static bool isMessageQueueRunning = true;
		public static string natFacilitatorIP = "";
		public static int natFacilitatorPort;
		public static string lastConnectAddress;
		public static int maxConnections;
		static readonly List<KeyValuePair<string, object[]>> messages = new List<KeyValuePair<string, object[]>>();

		public static NetworkPlayer player { get { return new NetworkPlayer(0, "127.0.0.1"); } }
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
		public static double time { get { return Time.time; } }

		public static NetworkConnectionError InitializeServer(int connections, int port, bool useNat) {
			isServer = true;
			maxConnections = connections;
			messages.Add(new KeyValuePair<string, object[]>("OnServerInitialized", new object[0]));
			return NetworkConnectionError.NoError;
		}
		public static NetworkConnectionError Connect(string ip, int port) {
			lastConnectAddress = ip + ":" + port;
			messages.Add(new KeyValuePair<string, object[]>("OnConnectedToServer", new object[0]));
			return NetworkConnectionError.NoError;
		}
		public static NetworkConnectionError Connect(HostData host) { return Connect(host.ip[0], host.port); }
		public static void Disconnect() { isServer = false; }
		public static bool HavePublicAddress() { return false; }
		public static void SetSendingEnabled(int group, bool enabled) { }
		public static void RemoveRPCs(NetworkPlayer p) { }
		public static void DestroyPlayerObjects(NetworkPlayer p) { }
		public static int GetLastPing(NetworkPlayer p) { return 0; }
		public static int GetAveragePing(NetworkPlayer p) { return 0; }

		// The engine's answers reach the scripts on the frame after the call.
		internal static void Pump() {
			var now = messages.ToArray();
			messages.Clear();
			foreach (var m in now) Engine.SendToAll(m.Key, m.Value);
		}
		internal static void Reset() {
			isServer = false; isMessageQueueRunning = true; messages.Clear(); lastConnectAddress = null; maxConnections = 0;
		}
	}

	public class NetworkView : Behaviour {
		public void RPC(string name, RPCMode mode, params object[] args) {
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer)) Deliver(name, args);
		}
		public void RPC(string name, NetworkPlayer target, params object[] args) {
			if (target.ToString() == Network.player.ToString()) Deliver(name, args);
		}

		// Calls the [RPC] method of that name on every script of this object.
		void Deliver(string name, object[] args) {
			foreach (Component c in gameObject.components.ToArray()) {
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = Engine.Find(c.GetType(), name, args.Length);
				object[] call = args;
				if (m == null) {
					m = Engine.Find(c.GetType(), name, args.Length + 1);
					if (m == null) continue;
					call = new object[args.Length + 1];
					args.CopyTo(call, 0);
					call[args.Length] = new NetworkMessageInfo { timestamp = Network.time, sender = Network.player };
				}
				if (m.GetCustomAttribute<RPC>() == null) continue;
				m.Invoke(c, call);
			}
		}
	}

	// No master server is reachable: registering and asking do nothing, the host list is empty.
	public static class MasterServer {
		public static string ipAddress = "";
		public static int port;
		public static void RegisterHost(string type, string name) { }
		public static void UnregisterHost() { }
		public static void RequestHostList(string type) { }
		public static HostData[] PollHostList() { return new HostData[0]; }
	}
}
