using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.Widget;
using Xunit;

namespace RemoteDC.Tests
{
	// One activity for all, as port 1234 stays bound.
	public class MainTests
	{
		static ImageView view;

		static MainTests ()
		{
			view = Start ().FindViewById<ImageView> (Resource.Id.imageView);
		}

		static Main Start ()
		{
			Main main = new Main ();
			main.PerformCreate (null);
			return main;
		}

		static byte[] Frame (byte[] image)
		{
			// A frame is the ASCII header "Joy ", the image length as a 4-byte int in host byte
			// order, then the image bytes.
			return Encoding.ASCII.GetBytes ("Joy ").Concat (BitConverter.GetBytes (image.Length)).Concat (image).ToArray ();
		}

		// a black 24-bit BMP
		static byte[] Frame (int width, int height)
		{
			// Each row of 3-byte pixels is padded to a multiple of 4 bytes: width 2 gives 6 bytes,
			// padded to 8, so height 3 gives 24.
			int size = (width * 3 + 3) / 4 * 4 * height;
			MemoryStream stream = new MemoryStream ();
			BinaryWriter writer = new BinaryWriter (stream);
			writer.Write ((short) 0x4d42);
			writer.Write (54 + size);
			writer.Write (0);
			// Pixels start after the 14-byte file header and the 40-byte info header.
			writer.Write (54);
			writer.Write (40);
			writer.Write (width);
			writer.Write (height);
			writer.Write (0x180001); // 1 plane, 24 bits
			// The 24 zero bytes finish the info header, and the zero pixels make the image black.
			writer.Write (new byte[24 + size]);
			return Frame (stream.ToArray ());
		}

		static void WaitFor (Func<bool> shown)
		{
			// This polls up to 100 times at 50 ms, about 5 seconds, before the assertion fails.
			for (int i = 0; i < 100 && !shown (); i++)
				Thread.Sleep (50);
			Assert.True (shown ());
		}

		static bool Shows (int width, int height)
		{
			Bitmap bm = view.Bitmap;
			return bm != null && bm.Width == width && bm.Height == height;
		}

		static void Send (Action<Stream> frames)
		{
			using (TcpClient client = new TcpClient ("127.0.0.1", 1234)) {
				frames (client.GetStream ());
				// Closing our side and then reading 0 bytes means the server has closed the
				// connection; the timeout makes a server that never closes fail the test instead
				// of hanging it.
				client.Client.Shutdown (SocketShutdown.Send);
				client.ReceiveTimeout = 5000;
				Assert.Equal (0, client.Client.Receive (new byte[1]));
			}
		}

		[Fact]
		public void StartHidesBarsAndGoesOnWhenPortIsTaken ()
		{
			Assert.Equal (0x403, view.SystemUiVisibility);
			StringWriter output = new StringWriter ();
			Console.SetOut (output);
			Assert.NotNull (Start ().FindViewById<ImageView> (Resource.Id.imageView));
			Assert.Contains ("@ ListenForClient", output.ToString ());
		}

		[Fact]
		public void ShowsFramesInTurnAndDisposesTheOld ()
		{
			Send (stream => {
				stream.Write (Encoding.ASCII.GetBytes ("Joy"));
				Thread.Sleep (100);
				// The header arrives in two writes, so the first 3 bytes are skipped here.
				stream.Write (Frame (2, 3).Skip (3).ToArray ());
				WaitFor (() => Shows (2, 3));
				Bitmap first = view.Bitmap;
				// a frame of several reads, the next one right behind it
				stream.Write (Frame (100, 90).Concat (Frame (3, 2)).ToArray ());
				WaitFor (() => Shows (3, 2));
				// A zero handle means the old bitmap was disposed.
				Assert.Equal (IntPtr.Zero, first.Handle);
			});
		}

		[Fact]
		public void SkipsOtherHeadersAndShowsNoImageAsEmpty ()
		{
			Send (stream => {
				stream.Write (Encoding.ASCII.GetBytes ("Moo 1234"));
				stream.Write (Frame (7, 1));
				WaitFor (() => Shows (7, 1));
				// Three bytes do not decode to an image, so the view is left without a bitmap.
				stream.Write (Frame (new byte[3]));
				WaitFor (() => view.Bitmap == null);
			});
		}

		[Fact]
		public void ShowsTheNextClientAfterOneLeft ()
		{
			TcpClient first = new TcpClient ("127.0.0.1", 1234);
			Send (stream => {
				stream.Write (Frame (2, 2));
				WaitFor (() => Shows (2, 2));
				first.Close ();
				stream.Write (Frame (4, 4));
				WaitFor (() => Shows (4, 4));
			});
			Send (stream => stream.Write (Frame (6, 5)));
			WaitFor (() => Shows (6, 5));
		}
	}
}
