/*
 * Tests the TCP interactor on loopback: by host name it should connect, send, receive and
 * disconnect; with nothing listening, Connect and SendData should return false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Solrovan.Tests
{
	public class InteractorTests
	{
		[Fact]
		public void ExchangesDataByHostName()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ProStreamInteractor interactor = new ProStreamInteractor("localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
			Assert.True(interactor.Connect());
			using (TcpClient client = listener.AcceptTcpClient())
			{
				Assert.True(interactor.SendData(Encoding.UTF8.GetBytes("ping")));
				byte[] buffer = new byte[4];
				int read = 0;
				// A stream Read may return fewer bytes than asked, so reading loops until all four
				// arrive.
				while (read < 4)
				{
					read += client.GetStream().Read(buffer, read, 4 - read);
				}
				Assert.Equal("ping", Encoding.UTF8.GetString(buffer));

				client.GetStream().Write(Encoding.UTF8.GetBytes("pong"));
				byte[] answer = interactor.ReceiveData();
				// The answer is expected in a 1024-byte buffer whatever was sent, so only its
				// first four bytes are compared.
				Assert.Equal(1024, answer.Length);
				Assert.Equal("pong", Encoding.UTF8.GetString(answer, 0, 4));
			}
			interactor.Disconnect();
			Assert.False(interactor.IsConnected);
			listener.Stop();
		}

		[Fact]
		public void AnswersFalseWithoutServer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// Stopping the listener frees the port, leaving nothing there to accept the
			// connection.
			listener.Stop();
			ProStreamInteractor interactor = new ProStreamInteractor("127.0.0.1", port);
			Assert.False(interactor.Connect());
			Assert.False(interactor.SendData(new byte[] { 1 }));
		}
	}
}
