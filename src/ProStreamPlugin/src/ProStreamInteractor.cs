/*
 * Wraps one TCP connection to a ProStream server: Connect opens it, SendData and ReceiveData use
 * it, and Disconnect closes it. ConnSocket stays null until a connect succeeds and is reset to
 * null on Disconnect, so IsConnected gates every send and receive. Connecting first treats Host as
 * a literal IP address, then falls back to DNS and tries each resolved address. Failures go to the
 * debug log instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Solrovan.Sys;

namespace Solrovan
{
	/// <summary>
	/// Класс для работы с ProStream-ом
	/// </summary>
	public class ProStreamInteractor
	{
		private String Host;
		private int Port;
		private Socket ConnSocket;
		
		public ProStreamInteractor(String host, int port)
		{
			this.Host = host;
			this.Port = port;
		}

		/// <summary>
		/// Соединение с сервером
		/// </summary>
		public bool Connect()
		{
			// Calling Connect again while connected reuses the open socket instead of opening a
			// second one.
			if (IsConnected)
			{
				return true;
			}
			
			ConnSocket = ConnectSocket();
			
			return IsConnected;
		}

		public bool IsConnected
		{
			// Socket.Connected reflects the last completed operation, so this can stay true after
			// the peer has gone until a send or receive fails.
			get{return (null != ConnSocket) && (ConnSocket.Connected);}
		}

		public void Disconnect()
		{
			if (null != ConnSocket)
			{
				// The field is cleared after closing so a later Connect builds a new socket.
				ConnSocket.Shutdown(SocketShutdown.Both);
				ConnSocket.Close();
				ConnSocket = null;
			}
		}

		private Socket ConnectSocket()
		{
			Socket s = null;
			String strExResultMessage = String.Empty;

			try
			{
				// IPAddress.Parse throws for a host name, which lands in the catch and leads to
				// the DNS path below.
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(this.Host), this.Port);

				//create new Socket
				Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				//connect the socket
				socket.Connect(endPoint);
				if (socket.Connected)
				{
					s = socket;
				}
			}
			catch (Exception ex)
			{
				strExResultMessage += String.Format("ConnectSocket Exception. {0}\n", ex.Message);
			}
						
			//log any exceptions
			if (!String.IsNullOrEmpty(strExResultMessage))
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "Connect", strExResultMessage,
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
			}
			
			//if connected successfully, return socket
			if (s != null)
			{
				return s;
			}
			
			IPHostEntry hostEntry = null;

			// Get host related information.
			try
			{
				hostEntry = Dns.GetHostEntry(this.Host);
			}
			catch
			{
			}

			if(null == hostEntry)
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "Connect", 
					"Can`t resolve a host name or IP address to IPHostEntry instance",
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
					
				return null;
			}
			
			// Цикл попыток подключиться с каждым IP-адресом, присвоенным хосту		
			strExResultMessage = String.Empty;
			// Addresses are tried in the order DNS returned them; the first that connects is kept.
			foreach (IPAddress address in hostEntry.AddressList)
			{
				IPEndPoint ipe = new IPEndPoint(address, this.Port);
				Socket tempSocket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				
				try
				{
					tempSocket.Connect(ipe);
				}
				catch (Exception ex)
				{
					strExResultMessage += String.Format("ConnectSocket Exception. {0}\n", ex.Message);
				}

				if (tempSocket.Connected)
				{
					s = tempSocket;
					// Clearing the message on success keeps earlier failed addresses out of the
					// log.
					strExResultMessage = String.Empty;
					break;
				}
			}
			
			//log any exceptions
			if (!String.IsNullOrEmpty(strExResultMessage))
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "Connect", strExResultMessage,
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
			}
			
			return s;
		}


		/// <summary>
		/// Посылает данные серверу
		/// </summary>
		/// <returns>true при успешном обмене, иначе false</returns>
		public bool SendData(byte[] buffer)
		{
			if (!IsConnected)
			{
				return false;
			}

			// Передаем данные серверу
			try
			{
				ConnSocket.Send(buffer);
			}
			catch (Exception ex)
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "SendData", ex.Message,
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
				return false;
			}

			return true;
		}
		
		public byte[] ReceiveData()
		{
			// The same 1024-byte buffer is returned when not connected or when Receive throws, so
			// callers then get zeros; the number of bytes received is not reported.
			byte[] buffer = new byte[1024];
			
			if (!IsConnected)
			{
				return buffer;
			}
			
			// Ожидаем ответ
			try
			{
				ConnSocket.Receive(buffer);
			}
			catch (Exception ex)
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "ReceiveData", ex.Message,
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
			}
			
			return buffer;
		}
	}
}
