// Stand-in for the Unity engine: legacy networking (Network, NetworkView, RPCs, Network.Instantiate)
// between processes over TCP. Own code, written from the callers in src/ and Unity's documentation.
// The server is player 0 and the hub: a client's messages go to the server, which runs those meant
// for it and passes the rest on to the other clients. Sockets are read on background threads; the
// messages are handled on the main thread in Network.Poll, at the start of each frame, in the order
// they were sent.
// Protocol: each message is an int32 length, then a kind byte and its fields: Welcome (player id),
// Spawn (prefab name, view id, position, rotation, group) or Call (mode, view id, method name,
// argument count, then the arguments, each with a type tag).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, All }
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
	public enum NetworkConnectionError { NoError, ConnectionFailed, AlreadyConnectedToAnotherServer, CreateSocketOrThreadFailure }
	public enum NetworkDisconnection { LostConnection, Disconnected }
	public enum ConnectionTesterStatus { Undetermined }

	public struct NetworkPlayer
	{
		internal int id;
		internal NetworkPlayer(int id) { this.id = id; }
		// Where the peer is, as far as this peer knows (a client knows only the server and itself).
		public string ipAddress { get { IPEndPoint e = Network.EndPointOf(id); return e == null ? "0.0.0.0" : e.Address.ToString(); } }
		public int port { get { IPEndPoint e = Network.EndPointOf(id); return e == null ? 0 : e.Port; } }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	// Number 0 is unassigned; scene views count 1, 2, 3... owned by the server; Network.Instantiate
	// numbers its views from 1000 up, owned by the peer that made them.
	public struct NetworkViewID
	{
		internal int id;
		internal int ownerId;
		internal NetworkViewID(int ownerId, int id) { this.ownerId = ownerId; this.id = id; }
		public static NetworkViewID unassigned { get { return new NetworkViewID(); } }
		public NetworkPlayer owner { get { return new NetworkPlayer(ownerId); } }
		public bool isMine { get { return Network.IsMine(ownerId); } }
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id && a.ownerId == b.ownerId; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
		public override bool Equals(object o) { return o is NetworkViewID && (NetworkViewID)o == this; }
		public override int GetHashCode() { return ownerId * 100003 ^ id; }
		public override string ToString() { return "ViewID " + ownerId + " " + id; }
	}

	public struct NetworkMessageInfo { }

	public class BitStream
	{
		public void Serialize(ref float value) { }
	}

	public class NetworkView : Behaviour
	{
		[NonSerialized] NetworkViewID id;
		internal static List<NetworkView> all = new List<NetworkView>();
		internal static int sceneViews;

		public NetworkViewID viewID { get { return id; } set { id = value; } }
		public NetworkPlayer owner { get { return id.owner; } }
		public bool isMine { get { return id.isMine; } }

		// A view added to a scene object gets the next scene id; a copy made by Instantiate keeps an
		// unassigned one until someone sets it (Network.Instantiate does).
		internal override void OnAttached(bool copying)
		{
			all.Add(this);
			if (!copying && gameObject.inScene) id = new NetworkViewID(0, ++sceneViews);
		}

		public void RPC(string name, RPCMode mode, params object[] args) { Network.SendRPC(this, name, mode, args ?? new object[] { null }); }

		// The live view with that id; null for the unassigned id.
		public static NetworkView Find(NetworkViewID viewID)
		{
			all.RemoveAll(v => v.destroyed);
			if (viewID.id == 0) return null;
			foreach (NetworkView v in all)
				if (v.id == viewID && !v.destroyRequested && v.gameObject.inScene) return v;
			return null;
		}
	}

	public static class Network
	{
		public static bool useNat;

		const byte Welcome = 1, Spawn = 2, Call = 3;
		enum Kind { Accepted, Connected, Failed, Data, Closed }

		// One TCP link: on the server one for each client, on a client the one to the server.
		class Link
		{
			internal TcpClient tcp;
			internal NetworkStream stream;
			internal IPEndPoint remote, local;
			internal int player = -1;
			internal int session;
			readonly object sendLock = new object();

			internal Link(TcpClient tcp, int session)
			{
				this.tcp = tcp;
				this.session = session;
				tcp.NoDelay = true;
				stream = tcp.GetStream();
				remote = Plain(tcp.Client.RemoteEndPoint);
				local = Plain(tcp.Client.LocalEndPoint);
			}

			internal void Send(byte[] frame)
			{
				lock (sendLock)
				{
					try { stream.Write(frame, 0, frame.Length); }
					catch (Exception) { Close(); }
				}
			}

			internal void Close()
			{
				try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
				try { tcp.Close(); } catch (Exception) { }
			}
		}

		class Event
		{
			internal Kind kind;
			internal Link link;
			internal byte[] data;
			internal int session;
			internal Event(Kind kind, Link link, byte[] data, int session) { this.kind = kind; this.link = link; this.data = data; this.session = session; }
		}

		static NetworkPeerType type = NetworkPeerType.Disconnected;
		static int me;
		static int nextViewNumber = 1000;
		static int nextPlayer = 1;
		static int maxConnections;
		// Bumped whenever the peer starts or stops, so events from old sockets are ignored.
		static int session;
		static TcpListener listener;
		static Link server;
		static List<Link> clients = new List<Link>();
		// On the server: every Network.Instantiate so far, sent to each client that joins later.
		static List<byte[]> buffered = new List<byte[]>();
		static Dictionary<int, IPEndPoint> endPoints = new Dictionary<int, IPEndPoint>();
		static ConcurrentQueue<Event> incoming = new ConcurrentQueue<Event>();
		// Unity messages to send at the next Poll, so they come after the call that caused them.
		static List<object[]> pending = new List<object[]>();
		static Dictionary<string, MethodInfo> rpcMethods = new Dictionary<string, MethodInfo>();

		static Network()
		{
			// Closing the sockets lets the other side notice at once that this process is gone.
			AppDomain.CurrentDomain.ProcessExit += delegate { try { CloseAll(); } catch (Exception) { } };
		}

		public static bool isServer { get { return type == NetworkPeerType.Server; } }
		public static bool isClient { get { return type == NetworkPeerType.Client; } }
		public static NetworkPeerType peerType { get { return type; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(me); } }
		static bool connected { get { return type == NetworkPeerType.Server || type == NetworkPeerType.Client; } }

		internal static bool IsMine(int ownerId) { return !connected || ownerId == me; }

		internal static IPEndPoint EndPointOf(int id) { IPEndPoint e; return endPoints.TryGetValue(id, out e) ? e : null; }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort)
		{
			if (type != NetworkPeerType.Disconnected)
			{
				Debug.LogError("Network.InitializeServer: this peer is already " + type);
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			}
			TcpListener l;
			try { l = TcpListener.Create(listenPort); l.Start(); }
			catch (Exception e)
			{
				Debug.LogError("Network.InitializeServer: cannot listen on port " + listenPort + ": " + e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			Reset();
			listener = l;
			type = NetworkPeerType.Server;
			maxConnections = connections;
			endPoints[0] = new IPEndPoint(IPAddress.Loopback, listenPort);
			int s = session;
			Background(delegate { Accept(l, s); });
			pending.Add(new object[] { "OnServerInitialized" });
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string ip, int remotePort)
		{
			if (type != NetworkPeerType.Disconnected)
			{
				Debug.LogError("Network.Connect: this peer is already " + type);
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			}
			Reset();
			type = NetworkPeerType.Connecting;
			int s = session;
			Background(delegate
			{
				TcpClient tcp = new TcpClient();
				Link link = null;
				try { if (tcp.ConnectAsync(ip, remotePort).Wait(TimeSpan.FromSeconds(10))) link = new Link(tcp, s); }
				catch (Exception) { }
				if (link == null)
				{
					tcp.Close();
					incoming.Enqueue(new Event(Kind.Failed, null, null, s));
					return;
				}
				incoming.Enqueue(new Event(Kind.Connected, link, null, s));
				Read(link);
			});
			return NetworkConnectionError.NoError;
		}

		// Closes every connection. A server or connected client gets OnDisconnectedFromServer.
		public static void Disconnect()
		{
			bool was = connected;
			Reset();
			if (was) pending.Add(new object[] { "OnDisconnectedFromServer", NetworkDisconnection.Disconnected });
		}

		static void Reset()
		{
			CloseAll();
			session++;
			type = NetworkPeerType.Disconnected;
			me = 0;
			listener = null;
			server = null;
			clients.Clear();
			buffered.Clear();
			endPoints.Clear();
		}

		static void CloseAll()
		{
			try { if (listener != null) listener.Stop(); } catch (Exception) { }
			if (server != null) server.Close();
			foreach (Link c in clients.ToArray()) c.Close();
		}

		// Made here at once and on every other peer, the views owned by this peer.
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			if (!connected)
			{
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			GameObject source = prefab as GameObject ?? ((Component)prefab).gameObject;
			NetworkViewID first = new NetworkViewID(me, nextViewNumber);
			BinaryWriter w = Begin(Spawn);
			w.Write(source.name);
			WriteID(w, first);
			WriteArg(w, position);
			WriteArg(w, rotation);
			w.Write(group);
			byte[] frame = End(w);
			if (isServer) { buffered.Add(frame); Relay(frame, null); }
			else server.Send(frame);
			Object copy = Object.Instantiate(prefab, position, rotation);
			nextViewNumber += AssignViews(copy as GameObject ?? ((Component)copy).gameObject, first);
			return copy;
		}

		// Numbers the views of a Network.Instantiate copy in hierarchy order from the first id.
		static int AssignViews(GameObject root, NetworkViewID first)
		{
			List<NetworkView> views = new List<NetworkView>();
			CollectViews(root, views);
			for (int i = 0; i < views.Count; i++) views[i].viewID = new NetworkViewID(first.ownerId, first.id + i);
			return Math.Max(1, views.Count);
		}

		static void CollectViews(GameObject go, List<NetworkView> views)
		{
			foreach (Component c in go.components) if (c is NetworkView && !c.destroyed) views.Add((NetworkView)c);
			foreach (Transform child in go.transform.children) CollectViews(child.gameObject, views);
		}

		internal static void SendRPC(NetworkView view, string name, RPCMode mode, object[] args)
		{
			if (!connected)
			{
				Debug.LogError("Can't send RPC function '" + name + "' since no connection was started");
				return;
			}
			bool serverHere = mode == RPCMode.Server && isServer;
			BinaryWriter w = Begin(Call);
			w.Write((byte)mode);
			WriteID(w, view.viewID);
			w.Write(name);
			w.Write(args.Length);
			foreach (object a in args)
				if (!WriteArg(w, a)) { Debug.LogError("RPC " + name + ": cannot send an argument of type " + a.GetType().Name); return; }
			byte[] frame = End(w);
			// Sent before it runs here, so whatever the method sends in turn arrives after it.
			if (!serverHere)
			{
				if (view.viewID.id == 0) Debug.LogError("RPC " + name + " not sent: " + view.gameObject.name + " has no view id");
				else if (isServer) Relay(frame, null);
				else server.Send(frame);
			}
			if (mode == RPCMode.All || serverHere) Run(view, name, args);
		}

		static void Relay(byte[] frame, Link except)
		{
			foreach (Link c in clients.ToArray()) if (c != except) c.Send(frame);
		}

		// Calls the [RPC] method of that name and argument count on a script of the view's object.
		static void Run(NetworkView view, string name, object[] args)
		{
			foreach (Component comp in view.gameObject.components.ToArray())
			{
				MonoBehaviour b = comp as MonoBehaviour;
				if (b == null || b.destroyed) continue;
				MethodInfo m = FindRPC(b.GetType(), name, args.Length);
				if (m == null) continue;
				try { m.Invoke(b, args); }
				catch (TargetInvocationException e) { Debug.LogError(e.InnerException.GetType().Name + " in RPC " + b.GetType().Name + "." + name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace); }
				catch (ArgumentException e) { Debug.LogError("RPC " + b.GetType().Name + "." + name + ": wrong arguments: " + e.Message); }
				return;
			}
			Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + view.gameObject.name + "'");
		}

		static MethodInfo FindRPC(Type type, string name, int argCount)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + argCount;
			MethodInfo found;
			if (rpcMethods.TryGetValue(key, out found)) return found;
			found = Engine.FindMethod(type, name, argCount, true);
			rpcMethods[key] = found;
			return found;
		}

		// Called by Engine.Frame at the start of each frame: sends the pending Unity messages, then
		// handles what arrived, in order.
		internal static void Poll()
		{
			List<object[]> now = pending;
			pending = new List<object[]>();
			foreach (object[] m in now) Message((string)m[0], m.Length > 1 ? m[1] : null);
			int count = incoming.Count;
			Event e;
			while (count-- > 0 && incoming.TryDequeue(out e))
			{
				if (e.session != session)
				{
					if (e.link != null) e.link.Close();
					continue;
				}
				try { Handle(e); }
				catch (Exception x) { Debug.LogError("Network: " + x.GetType().Name + " handling a message: " + x.Message + "\n" + x.StackTrace); }
			}
		}

		// Sends a Unity message to every script (Engine.Call also finds a method that leaves the
		// argument out).
		static void Message(string name, object arg)
		{
			if (arg != null) Engine.SendToAll(name, arg);
			else Engine.SendToAll(name);
		}

		// Forgets the connections and the view numbers, for Engine.Reset.
		internal static void Clear()
		{
			Reset();
			pending.Clear();
			nextViewNumber = 1000;
			NetworkView.sceneViews = 0;
			NetworkView.all.Clear();
		}

		static void Handle(Event e)
		{
			Link c = e.link;
			switch (e.kind)
			{
				case Kind.Accepted:
					if (!isServer) { c.Close(); return; }
					if (clients.Count >= maxConnections) { Debug.Log("Network: refused " + c.remote + ": the server is full"); c.Close(); return; }
					c.player = nextPlayer++;
					clients.Add(c);
					endPoints[c.player] = c.remote;
					BinaryWriter w = Begin(Welcome);
					w.Write(c.player);
					c.Send(End(w));
					foreach (byte[] frame in buffered) c.Send(frame);
					Message("OnPlayerConnected", new NetworkPlayer(c.player));
					break;
				case Kind.Connected:
					if (type == NetworkPeerType.Connecting) server = c;
					else c.Close();
					break;
				case Kind.Failed:
					if (type != NetworkPeerType.Connecting) return;
					Reset();
					Message("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
					break;
				case Kind.Closed:
					if (isServer && clients.Remove(c)) Message("OnPlayerDisconnected", new NetworkPlayer(c.player));
					else if (c == server)
					{
						bool was = isClient;
						Reset();
						if (was) Message("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
						else Message("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
					}
					break;
				case Kind.Data:
					Receive(c, e.data);
					break;
			}
		}

		static void Receive(Link c, byte[] data)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(data, 4, data.Length - 4));
			byte kind = r.ReadByte();
			if (kind == Welcome)
			{
				if (c != server || type != NetworkPeerType.Connecting) return;
				me = r.ReadInt32();
				type = NetworkPeerType.Client;
				endPoints[0] = c.remote;
				endPoints[me] = c.local;
				Message("OnConnectedToServer", null);
			}
			else if (kind == Spawn)
			{
				if (isServer)
				{
					// Passed on first, so the other clients have the object before anything the
					// server sends about it.
					buffered.Add(data);
					Relay(data, c);
				}
				string prefabName = r.ReadString();
				NetworkViewID id = ReadID(r);
				Vector3 position = (Vector3)ReadArg(r);
				Quaternion rotation = (Quaternion)ReadArg(r);
				GameObject prefab = FindPrefab(prefabName);
				if (prefab == null) Debug.Log("Network.Instantiate: no prefab named " + prefabName + " here; " + id + " not made");
				else AssignViews((GameObject)Object.Instantiate(prefab, position, rotation), id);
			}
			else if (kind == Call)
			{
				RPCMode mode = (RPCMode)r.ReadByte();
				if (isServer && mode != RPCMode.Server) Relay(data, c);
				NetworkViewID id = ReadID(r);
				string name = r.ReadString();
				object[] args = new object[r.ReadInt32()];
				for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
				NetworkView view = NetworkView.Find(id);
				if (view == null) Debug.Log("Network: RPC " + name + " dropped: no view with " + id + " here");
				else Run(view, name, args);
			}
		}

		static GameObject FindPrefab(string name)
		{
			foreach (GameObject go in Engine.gameObjects)
				if (go.isPrefab && !go.destroyed && go.name == name) return go;
			return null;
		}

		// Background work: accepting clients and reading sockets.

		static void Background(ThreadStart work) { Thread t = new Thread(work); t.IsBackground = true; t.Start(); }

		static void Accept(TcpListener l, int s)
		{
			while (true)
			{
				Link c;
				TcpClient t = null;
				try { t = l.AcceptTcpClient(); c = new Link(t, s); }
				catch (Exception)
				{
					// The listener stopped, or a client went away while being accepted.
					if (t != null) t.Close();
					if (s != Volatile.Read(ref session)) return;
					Thread.Sleep(10);
					continue;
				}
				incoming.Enqueue(new Event(Kind.Accepted, c, null, s));
				Background(delegate { Read(c); });
			}
		}

		// Queues each message (with its length prefix) until the socket closes.
		static void Read(Link c)
		{
			try
			{
				byte[] head = new byte[4];
				while (true)
				{
					c.stream.ReadExactly(head, 0, 4);
					int n = BitConverter.ToInt32(head, 0);
					if (n < 1 || n > (1 << 26)) break;
					byte[] data = new byte[n + 4];
					Array.Copy(head, data, 4);
					c.stream.ReadExactly(data, 4, n);
					incoming.Enqueue(new Event(Kind.Data, c, data, c.session));
				}
			}
			catch (Exception) { }
			c.Close();
			incoming.Enqueue(new Event(Kind.Closed, c, null, c.session));
		}

		// Encoding.

		// A message: its length (filled in by End), then its kind.
		static BinaryWriter Begin(byte kind) { BinaryWriter w = new BinaryWriter(new MemoryStream()); w.Write(0); w.Write(kind); return w; }

		static byte[] End(BinaryWriter w)
		{
			byte[] b = ((MemoryStream)w.BaseStream).ToArray();
			BitConverter.GetBytes(b.Length - 4).CopyTo(b, 0);
			return b;
		}

		static void WriteID(BinaryWriter w, NetworkViewID id) { w.Write(id.ownerId); w.Write(id.id); }
		static NetworkViewID ReadID(BinaryReader r) { int owner = r.ReadInt32(); return new NetworkViewID(owner, r.ReadInt32()); }

		static bool WriteArg(BinaryWriter w, object a)
		{
			if (a == null) w.Write((byte)0);
			else if (a is int) { w.Write((byte)1); w.Write((int)a); }
			else if (a is float) { w.Write((byte)2); w.Write((float)a); }
			else if (a is string) { w.Write((byte)3); w.Write((string)a); }
			else if (a is bool) { w.Write((byte)4); w.Write((bool)a); }
			else if (a is NetworkViewID) { w.Write((byte)5); WriteID(w, (NetworkViewID)a); }
			else if (a is Vector3) { Vector3 v = (Vector3)a; w.Write((byte)6); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
			else if (a is Quaternion) { Quaternion q = (Quaternion)a; w.Write((byte)7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
			else if (a is NetworkPlayer) { w.Write((byte)8); w.Write(((NetworkPlayer)a).id); }
			else return false;
			return true;
		}

		static object ReadArg(BinaryReader r)
		{
			switch (r.ReadByte())
			{
				case 0: return null;
				case 1: return r.ReadInt32();
				case 2: return r.ReadSingle();
				case 3: return r.ReadString();
				case 4: return r.ReadBoolean();
				case 5: return ReadID(r);
				case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 8: return new NetworkPlayer(r.ReadInt32());
				default: throw new InvalidDataException("unknown argument type");
			}
		}

		static IPEndPoint Plain(EndPoint e)
		{
			IPEndPoint ip = (IPEndPoint)e;
			return ip.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(ip.Address.MapToIPv4(), ip.Port) : ip;
		}
	}
}
