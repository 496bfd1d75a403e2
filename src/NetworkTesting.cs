/*
 * Exercises a UdpKit socket as a server or a client that exchange random ints. Awake builds the
 * socket and starts a server when a BuildType text resource reads "Server"; otherwise UI buttons
 * start, join or disconnect. Each frame Update has a started server broadcast a new random value,
 * then drains socket events, tracking connections and passing received values to OnObjectReceived.
 * That method shows each value and, on the server, rebroadcasts it. demoSerializer turns the ints
 * into length-prefixed byte arrays on the wire.
 */
using UnityEngine;
using UnityEngine.UI;
using UdpKit;
using System.Collections;
using System.Collections.Generic;

public class NetworkTesting : MonoBehaviour {

	public InputField ipTextField;
	
	private UdpSocket socket;

	public Text dataText;
	/// <summary>
	/// Null means no role is chosen, true means server and false means client; SendData, Update and
	/// OnObjectReceived branch on it.
	/// </summary>
	private bool? isServer;
	private List<UdpConnection> clients;
	private UdpConnection clientConnection;
	private int port = 20000;

	public Text logText;

	public void OnStartServerButton() {
		
		StartServer();
	}

	public void OnJoinAsClientButton() {
		
		Connect();
	}

	public void OnDisconnectButton() {
		
		LogStuff ("Disconnecting");

		// The socket object is kept after closing; StartServer and Connect create a new one only
		// when its state reads Shutdown.
		socket.Close ();

		clientConnection = null;
		clients.Clear ();
		isServer = null;

		LogStuff ("Dsiconnected");
	}


	public void OnSendDataButton() {
		int newData = UnityEngine.Random.Range (1, 2048);
		SendData (newData);
	}

	public class demoSerializer : UdpSerializer {
		public override bool Pack(UdpStream stream, ref object o)
		{
			// Send is only given ints here, so the cast assumes a boxed int.
			int data = (int)o;
			byte[] byteData = NetworkSerializer.sInt (data);

			// The byte count goes first so Unpack can size its buffer before reading.
			stream.WriteInt (byteData.Length);
			stream.WriteByteArray (byteData);

			return true;
		}

		public override bool Unpack(UdpStream stream, ref object o)
		{
			int length = stream.ReadInt();
			// CanRead is given bits, hence length * 8; capping length at int.MaxValue / 8 keeps
			// that product from overflowing, so 4 bytes need 32 readable bits.
			if (length < 0 || length > int.MaxValue / 8 || !stream.CanRead(length * 8)) {
				return false;
			}
			byte[] buffer = new byte[length];

			stream.ReadByteArray(buffer);

			o = NetworkSerializer.dInt(buffer);

			return true;
		}
	}

	private void SendData(int newData) {
		
		// A client sends only after a Connect event has set clientConnection.
		if(isServer == true) {
			dataText.text = newData.ToString();
			for(int i = 0; i < clients.Count; i++) {
				clients[i].Send (newData);
			}
		}
		else if(isServer == false && clientConnection != null) {
			clientConnection.Send (newData);
		}
	}

	private void StartServer() {
		if(socket.State == UdpSocketState.Started) {
			return;
		}

		if(socket.State == UdpSocketState.Shutdown) {
			InitializeSocket ();
		}

		isServer = true;
		// In the editor the server binds to the typed address on port 20000; builds read both
		// address and port from config.
		string ip = ipTextField.text + ":" + port;

		if(!Application.isEditor) {
			ip = ConfigManager.ReadString ("Server", "IP") + ":" + ConfigManager.Read ("Server", "Port");
		}
		LogStuff ("Starting server at " + ip);

		var localEP = UdpEndPoint.Parse (ip);
		socket.Start (localEP);
		LogStuff ("Server started");
	}

	private void Connect() {
		if(socket.State == UdpSocketState.Started) {
			return;
		}

		if(socket.State == UdpSocketState.Shutdown) {
			InitializeSocket ();
		}

		isServer = false;
		string ip = ipTextField.text + ":" + port;

		LogStuff ("Connecting to server at " + ip);

		var remoteEP = UdpEndPoint.Parse (ip);
		// The client binds any local endpoint first, and this log line prints before Update sees
		// the Connect event.
		socket.Start (UdpEndPoint.Any);
		socket.Connect (remoteEP);
		LogStuff ("Connected to server");
	}

	void Awake () {

		//in game, set the resolution to something smaller
		if(!Application.isEditor) {
			StartCoroutine (SetResolutionRoutine ());
		}

		clients = new List<UdpConnection> ();
		InitializeSocket ();

		TextAsset buildTypeAsset = Resources.Load ("BuildType", typeof(TextAsset)) as TextAsset;
		if(buildTypeAsset != null && buildTypeAsset.text == "Server") {
			StartServer ();
		}
			
	}

	void InitializeSocket() {
		socket = UdpSocket.Create<UdpPlatformManaged, demoSerializer>(new UdpConfig());
	}
		
	void Update () {
		if (socket == null)
			return;

		// A started server sends a fresh value every frame, so clients receive a steady stream.
		if(socket.State == UdpSocketState.Started) {
			if(isServer == true) {
				int newData = UnityEngine.Random.Range (1, 2045548);
				SendData (newData);
			}
		}
			
		UdpEvent evnt;
		// Poll is repeated until no queued event is left.
		while (socket.Poll(out evnt)) {

			switch (evnt.EventType) {
			case UdpEventType.Connect:

				if(isServer == true) {
					LogStuff ("Client connect from " + evnt.Connection.RemoteEndPoint);
					// The client list grows on Connect and shrinks on Disconnect events, and
					// SendData broadcasts to whatever it holds.
					clients.Add (evnt.Connection);
				}
				else if(isServer == false) {
					clientConnection = evnt.Connection;
					LogStuff ("Connected to server");
				}

				break;
			case UdpEventType.ObjectSent:
				LogStuff ("Object sent");
				break;
			case UdpEventType.ObjectDelivered:
				LogStuff ("Object delivered");
				break;
			case UdpEventType.ObjectReceived:
				LogStuff ("Object received");
				OnObjectReceived (evnt.Object);
				break;
			case UdpEventType.ConnectFailed:
				LogStuff ("Connection failed");
				break;
			case UdpEventType.ConnectRefused:
				LogStuff ("Connection refused");
				break;
			case UdpEventType.ConnectRequest:
				LogStuff("Connection request");
				break;
			case UdpEventType.Disconnect:
				if(isServer == true) {
					LogStuff ("Client disconnected " + evnt.Connection.RemoteEndPoint);
					clients.Remove (evnt.Connection);
				}
				else if(isServer == false) {
					clientConnection = null;
					LogStuff ("Disconnected from server");
				}
				break;
			case UdpEventType.ObjectLost:
				LogStuff ("object lost");
				break;
			case UdpEventType.ObjectRejected:
				LogStuff ("object rejected");
				break;
			case UdpEventType.ObjectSendFailed:
				LogStuff ("object send failed");
				break;
			case UdpEventType.SocketStartupFailed:
				LogStuff ("socket startup failed");
				break;
			case UdpEventType.SocketStarted:
				LogStuff("socket started");
				break;
			}
		}
	}

	IEnumerator SetResolutionRoutine() {
		int newX = 800;
		int newY = 400;
		bool hasFinishedChanging = false;

		while(!hasFinishedChanging) {
			
			Vector2 currentResolution = new Vector2 (Screen.width, Screen.height);
			Vector2 desiredResolution = new Vector2 (newX, newY);

			// Every three seconds the windowed 800x400 resolution is requested again until the
			// screen reports it.
			if(!Screen.fullScreen && currentResolution == desiredResolution) {
				hasFinishedChanging = true;
			}
			else {
				Screen.SetResolution (newX, newY, false);
				yield return new WaitForSeconds (3f);
			}
		
	}

	}

	void LogStuff(string newLog) {
		Debug.Log (newLog);
		logText.text += "\n" + newLog;
	}

	void OnObjectReceived(object newObj) {
		int data = (int)newObj;

		dataText.text = data.ToString();
		if(isServer == true) {
			// The server echoes each received value to all clients, including the one that sent
			// it.
			SendData (data);
		}

		LogStuff ("newData: " + data);
	}
}
