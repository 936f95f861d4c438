/*
 * Runs a full-screen Android activity that listens on TCP port 1234 and shows each image a
 * connected client sends. OnAccept keeps one client at a time, closing any earlier one, and starts
 * an asynchronous read of an 8-byte header. OnReceiveHeader then reads the payload synchronously,
 * decodes it as a bitmap, posts it to the ImageView on the UI thread and starts the next header
 * read. A one-second timer, started on accept, closes and clears the client once IsConnected
 * reports it gone. The client socket, header buffer and bitmap are shared across callbacks under
 * lock(this).
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace RemoteDC
{
	[Activity (Label = "RemoteDC", MainLauncher = true, Icon = "@drawable/icon", Theme = "@android:style/Theme.NoTitleBar.Fullscreen")]
	public class Main : Activity
	{
		int port = 1234;
		Socket serverSocket, clientSocket;
		/// <summary>
		/// Bytes 0-3 must be "Joy ", and bytes 4-7 give the payload length, least significant byte
		/// first.
		/// </summary>
		byte[] header = new byte[8];
		ImageView imageView;
		Bitmap bm;
		Timer clientPollTimer;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
			
			SetContentView (Resource.Layout.Main);
			imageView = FindViewById<ImageView> (Resource.Id.imageView);
			HideStatusBar ();
			
			InitTcp ();
		}
		
		void HideStatusBar ()
		{
			View view = FindViewById (Resource.Id.imageView);			
			IntPtr methodId = JNIEnv.GetMethodID (view.Class.Handle, "setSystemUiVisibility", "(I)V");
			
			int SYSTEM_UI_FLAG_LOW_PROFILE     = 0x00000001;
			int SYSTEM_UI_FLAG_HIDE_NAVIGATION = 0x00000002;
			int SYSTEM_UI_FLAG_FULLSCREEN      = 0x00000400;
			
			JNIEnv.CallVoidMethod (view.Handle, methodId,
					new JValue (SYSTEM_UI_FLAG_LOW_PROFILE |
					            SYSTEM_UI_FLAG_HIDE_NAVIGATION |
					            SYSTEM_UI_FLAG_FULLSCREEN));
		}
		
		void InitTcp ()
		{
			// The Infinite due time keeps the timer idle until OnAccept calls Change(0, 1000).
			// After dropping a dead client, the timer sets itself idle again.
			clientPollTimer = new Timer ((state) => {
				lock (this) {
					if (clientSocket != null && !clientSocket.IsConnected ()) {
						clientSocket.Close ();
						clientSocket = null;
						clientPollTimer.Change (Timeout.Infinite, 1000);
					}
				}
			}, this, Timeout.Infinite, 1000);
			
			try {
				serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				
				IPEndPoint localEP = new IPEndPoint (IPAddress.Any, port);
				
				serverSocket.Bind (localEP);
				// Allows a backlog of one pending connection.
				serverSocket.Listen (1);
				serverSocket.BeginAccept (new AsyncCallback (OnAccept), null);
			} catch (Exception exception) {
				System.Console.WriteLine ("@ ListenForClient" + exception.Message);
			}
		}
		
		void OnAccept (IAsyncResult ar)
		{
			try {
				Socket socket = serverSocket.EndAccept (ar);
				lock (this) {
					if (clientSocket != null)
						clientSocket.Close ();
					clientSocket = socket;
				}
				// Accepting again lets a later connection replace this client.
				serverSocket.BeginAccept (new AsyncCallback (OnAccept), null);
				socket.BeginReceive (header, 0, header.Length, SocketFlags.None, new AsyncCallback (OnReceiveHeader), socket);
				clientPollTimer.Change (0, 1000);
			} catch (Exception exception) {
				System.Console.WriteLine (exception.Message);
			}
		}
		
		void OnReceiveHeader (IAsyncResult ar)
		{
			Socket clientSocket = (Socket) ar.AsyncState;
			lock (this) {
			try {
				// EndReceive may return fewer than 8 bytes, so the rest is read synchronously. A
				// zero-byte read, meaning the peer closed, ends the loop early.
				for (int read = clientSocket.EndReceive (ar), count = read; read > 0 && count < header.Length; count += read)
					read = clientSocket.Receive (header, count, header.Length - count, SocketFlags.None);
				if (header [0] == 'J' && header [1] == 'o' && header [2] == 'y' && header [3] == ' ') {
					// For example, bytes 4-7 of 0x10, 0x27, 0, 0 give 16 + 39*256 = 10000.
					int length = (header [4] + (header [5] << 8) + (header [6] << 16) + (header [7] << 24));
					using (MemoryStream stream = new MemoryStream ()) {
						byte[] chunk = new byte[8192];
						int offset = 0;
						
						// Each pass reads at most 8192 bytes or whatever remains, and the loop
						// gives up after 20000 passes. A disconnect returns without starting
						// another read.
						for (int busy=0; busy < 20000 && offset < length; busy++) {
							if (clientSocket != null && clientSocket.IsConnected ()) {
								int read = clientSocket.Receive (chunk, 0, Math.Min (chunk.Length, length - offset), SocketFlags.None);
								stream.Write (chunk, 0, read);
								offset += read;
							} else {
								return;
							}
						}
						
						// A short payload is not decoded, and the old bitmap is disposed only when
						// a new one replaces it.
						if (offset == length) {
							stream.Position = 0;
							
							if (bm != null) {
								bm.Dispose ();
							}
							
							bm = BitmapFactory.DecodeStream (stream);
							
							RunOnUiThread (() => {
								imageView.SetImageBitmap (bm);
							});
						}
						
						if (clientSocket != null && clientSocket.IsConnected ()) {
							clientSocket.BeginReceive (header, 0, header.Length, SocketFlags.None, new AsyncCallback (OnReceiveHeader), clientSocket);
						}
					}
				} else if (clientSocket != null && clientSocket.IsConnected ()) {
					// A header without the magic is dropped, and the next 8 bytes are read as a
					// new header.
					clientSocket.BeginReceive (header, 0, header.Length, SocketFlags.None, new AsyncCallback (OnReceiveHeader), clientSocket);
				}
			} catch (Exception exception) {
				System.Console.WriteLine (exception.Message);
				
				if (clientSocket != null && clientSocket.IsConnected ()) {
					clientSocket.BeginReceive (header, 0, header.Length, SocketFlags.None, new AsyncCallback (OnReceiveHeader), clientSocket);
				}
			}
				
			}
		}
	}
	
	static class SocketExtensions
	{
		public static bool IsConnected (this Socket socket)
		{
			try {
				// Poll reporting the socket readable while no bytes are available means the peer
				// closed. Any exception also counts as disconnected.
				return !(socket.Poll (1, SelectMode.SelectRead) && socket.Available == 0);
			} catch (Exception) {
				return false;
			}
		}
	}
}
