/*
 * Exercises the networking layer on loopback: two UdpCommHandler instances exchange a datagram,
 * and a TcpServer and TcpCommHandler exchange length-prefixed messages. It also checks that the
 * server drops idle or cut-off connections and how ThreadQueue's Dequeue blocks. Fixed ports 15601
 * to 15603 are used, and handlers are released in finally blocks so a failed test does not keep a
 * port busy.
 */
using System;
using System.Net;
using System.Threading;
using FenviVo.Events;
using FenviVo.Net;
using FenviVo.Threading;
using Xunit;

namespace FenviVo.Tests
{
	public class NetTests
	{
		[Fact]
		public void UdpHandlersExchangeADatagram()
		{
			UdpCommHandler a = new UdpCommHandler(15601);
			UdpCommHandler b = new UdpCommHandler(15602);
			NetEventArgs got = null;
			ManualResetEvent received = new ManualResetEvent(false);
			// The handler runs on the receiver's side, so the test waits on the event before
			// reading got.
			b.NetEventHandler += delegate(object s, NetEventArgs e) { got = e; received.Set(); };
			Assert.True(a.Init());
			Assert.True(b.Init());
			try
			{
				Assert.True(a.SendTo(new byte[] {1, 2, 3}, new IPEndPoint(IPAddress.Loopback, 15602)));
				Assert.True(received.WaitOne(5000));
				Assert.Equal(new byte[] {1, 2, 3}, got.Data);
				Assert.Equal(15601, got.RemoteEndPoint.Port);
				// This handler was given only a local port and has no peer, so Send without an
				// address returns false.
				Assert.False(a.Send(new byte[] {1}));
			}
			finally
			{
				a.UnInit();
				b.UnInit();
			}
		}

		[Fact]
		public void TcpServerAndClientExchangeFramedMessages()
		{
			TcpServer server = new TcpServer(15603);
			// A short time to live lets the idle removal below happen within its ten-second wait.
			server.CommHandlerTimeToLive = TimeSpan.FromSeconds(2);
			NetEventArgs atServer = null, atClient = null;
			ManualResetEvent serverGot = new ManualResetEvent(false), clientGot = new ManualResetEvent(false), removed = new ManualResetEvent(false);
			server.NetEventHandler += delegate(object s, NetEventArgs e) { atServer = e; serverGot.Set(); };
			server.InternalEventHandler += delegate(object s, InternalEventArgs e)
			{
				if(e.Type == InternalEventArgs.eType.tClientHandlerRemoved) removed.Set();
			};
			Assert.True(server.Init());
			// The server starts listening on its own thread: connect once it does.
			TcpCommHandler client = null;
			// Up to 50 tries 100 ms apart, about five seconds in all.
			for(int i = 0; i < 50 && client == null; i++)
			{
				TcpCommHandler c = new TcpCommHandler(new IPEndPoint(server.LocalEndPoint.Address, 15603));
				c.NetEventHandler += delegate(object s, NetEventArgs e) { atClient = e; clientGot.Set(); };
				if(c.Init())
					client = c;
				else
					Thread.Sleep(100);
			}
			try
			{
				Assert.NotNull(client);
				// The message is larger than 65535 bytes, and the seeded Random makes its content
				// the same on every run.
				byte[] big = new byte[70000];
				new Random(1).NextBytes(big);
				Assert.True(client.Send(big));
				Assert.True(serverGot.WaitOne(5000));
				Assert.Equal(big, atServer.Data);

				// The server finds its handler by the client's remote endpoint, as reported in the
				// received event.
				CommHandler handler = server.GetCommHandler(atServer.RemoteEndPoint);
				Assert.NotNull(handler);
				Assert.Equal(1, server.ConnectedClients);
				Assert.True(handler.Send(new byte[] {9, 8}));
				Assert.True(clientGot.WaitOne(5000));
				Assert.Equal(new byte[] {9, 8}, atClient.Data);

				// Idle past its time to live, the server's handler removes itself.
				Assert.True(removed.WaitOne(10000));
				Assert.Null(server.GetCommHandler(atServer.RemoteEndPoint));

				// A length split over two segments still frames its message; a message cut short by
				// the client's close is not passed on, and the handler goes at once.
				server.CommHandlerTimeToLive = TimeSpan.MaxValue;
				serverGot.Reset();
				using(System.Net.Sockets.TcpClient raw = new System.Net.Sockets.TcpClient())
				{
					// NoDelay makes each small write go out at once, so the split below really
					// reaches the server in parts.
					raw.NoDelay = true;
					raw.Connect(server.LocalEndPoint);
					System.Net.Sockets.NetworkStream stream = raw.GetStream();
					// The four-byte length of 3 is sent in two halves with a pause between them.
					// The server must join the halves before it reads the three-byte body.
					stream.Write(BitConverter.GetBytes(3), 0, 2);
					Thread.Sleep(300);
					stream.Write(BitConverter.GetBytes(3), 2, 2);
					stream.Write(new byte[] {1, 2, 3}, 0, 3);
					Assert.True(serverGot.WaitOne(5000));
					Assert.Equal(new byte[] {1, 2, 3}, atServer.Data);
					serverGot.Reset();
					// Ten bytes are announced but only three are sent before the using block
					// closes the socket.
					stream.Write(BitConverter.GetBytes(10), 0, 4);
					stream.Write(new byte[] {4, 5, 6}, 0, 3);
				}
				// The length prefix has already announced 10 bytes, so the three written bytes are
				// only part of a message. The time to live is MaxValue, so a count of zero shows
				// that closing the connection, not idling, removed the handler.
				Program.WaitFor(() => server.ConnectedClients == 0);
				Assert.False(serverGot.WaitOne(500));

				// A second server on the same port fails Init and says why.
				TcpServer second = new TcpServer(15603);
				ErrorEventArgs error = null;
				second.ErrorEventHandler += delegate(object s, ErrorEventArgs e) { error = e; };
				Assert.False(second.Init());
				Assert.Equal(ErrorEventArgs.eType.tTcpSocketError, error.Type);
			}
			finally
			{
				if(client != null)
					client.UnInit();
				server.UnInit();
			}
		}

		[Fact]
		public void ThreadQueueBlocksUntilEnqueueAndEndsOnQuit()
		{
			// Dequeue is called below on a second thread and blocks there.
			ThreadQueue queue = new ThreadQueue(Thread.CurrentThread);
			int changes = 0;
			queue.CountChanged += delegate { changes++; };
			ThreadMessage got = null;
			bool result = false;
			Thread t = new Thread(delegate() { result = queue.Dequeue(out got); });
			t.Start();
			// The join timing out shows that Dequeue is still blocked on the empty queue.
			Assert.False(t.Join(200));
			queue.Enqueue(new ThreadMessage(1001));
			Assert.True(t.Join(5000));
			Assert.True(result);
			Assert.Equal(1001u, got.ID);
			// CountChanged fires once for the enqueue and once for the dequeue, which gives 2.
			Assert.Equal(2, changes);

			queue.Enqueue(new ThreadMessage(ThreadMessage.TM_QUIT));
			Assert.Equal(1, queue.Count);
			// TM_QUIT makes Dequeue return false, yet the message is still taken off the queue.
			Assert.False(queue.Dequeue(out got));
			Assert.Equal(0, queue.Count);
		}
	}
}
