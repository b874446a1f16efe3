/*
 * Tests the plug-in through the stub event server, with the test class acting as both the host
 * site and the player end point. Start configures the plug-in as the host does. Play fires a
 * host-shaped PROGRESS event addressed to the plug-in's unique id, and a loopback listener
 * receives what the plug-in forwards as nowplaying XML. The second test checks that the plug-in
 * asks the player for PROGRESS notifications.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Solrovan.Events;
using Solrovan.Plugins;
using Solrovan.Sys;
using Xunit;

namespace Solrovan.Tests
{
	public class PluginTests : IPluginSite, IEventEndPoint
	{
		private String Name;
		private IEvent Asked;
		private ManualResetEventSlim AskArrived = new ManualResetEventSlim();

		public String UniqueId
		{
			get{return this.Name;}
		}

		public String EventEndPointName
		{
			// Start passes this name as the player setting, and the ASK_NOTIFY event is expected
			// to be sent to it.
			get{return "Player" + this.Name;}
		}

		public bool OnAcceptEvent(IEvent evt)
		{
			return true;
		}

		public IEvent OnEvent(IEvent evt)
		{
			this.Asked = evt;
			this.AskArrived.Set();
			return null;
		}

		/// <summary>
		/// Starts the plug-in as the host does
		/// </summary>
		private ProStreamPlugin Start(String name, String port)
		{
			this.Name = name;
			ProStreamPlugin plugin = new ProStreamPlugin();
			plugin.SetSite(this);
			plugin.ProcessConfig(new String[] { "ip", "127.0.0.1" });
			plugin.ProcessConfig(new String[] { "PORT", port });
			plugin.ProcessConfig(new String[] { "player", this.EventEndPointName });
			// The list has mixed case, an unknown name and an empty entry; MUSIC and NEWS are
			// expected to pass and JINGLE is not.
			plugin.ProcessConfig(new String[] { "metadata_elems", "music,FOO,,News" });
			plugin.ProcessConfig(new String[] { "unknown", "1" });
			plugin.ConfigFinished();
			return plugin;
		}

		private void Play(String sender, MediaType type, String title, String artist)
		{
			IEvent evt = EventManager.CreateDigiEvent();
			evt.Sender = sender;
			evt.Receiver = this.Name;
			IValueContainer progress = evt.AddNode("PROGRESS");
			progress.SetValue("ELEMS", 1);
			IValueContainer media = progress.AddNode("ELEM_0");
			media.SetValue("NAME", title);
			media.SetValue("ARTIST", artist);
			media.SetValue("ELEM_TYPE", (int)type);
			EventManager.FireEvent(evt);
		}

		private static String Receive(TcpListener listener)
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				// ReadToEnd returns only when the plug-in closes the connection, so each forwarded
				// element is expected on a connection of its own.
				return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
			}
		}

		[Fact]
		public void ForwardsListedNewElementsFromThePlayer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ProStreamPlugin plugin = this.Start("Forwarding", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			String player = this.EventEndPointName;

			this.Play(player, MediaType.MEDIA_MUSIC, "Песня", "Artist & Co");
			Assert.Equal("<?xml version=\"1.0\" ?><nowplaying><ARTIST><![CDATA[Artist & Co]]></ARTIST>"
				+ "<TITLE><![CDATA[Песня]]></TITLE></nowplaying>", Receive(listener));

			// A repeat of the same element, an unlisted type and an element from another sender
			// are all expected to open no connection.
			this.Play(player, MediaType.MEDIA_MUSIC, "Песня", "Artist & Co");
			this.Play(player, MediaType.MEDIA_JINGLE, "Jingle", "Station");
			this.Play("OtherPlayer", MediaType.MEDIA_MUSIC, "Other", "Other");
			Assert.False(listener.Pending());

			this.Play(player, MediaType.MEDIA_NEWS, "News", "Desk");
			Assert.Contains("<TITLE><![CDATA[News]]></TITLE>", Receive(listener));

			plugin.Shutdown();
			// After Shutdown nothing more is expected to be forwarded.
			this.Play(player, MediaType.MEDIA_MUSIC, "After", "Shutdown");
			Assert.False(listener.Pending());
			listener.Stop();
		}

		[Fact]
		public void AsksThePlayerForProgress()
		{
			ProStreamPlugin plugin = this.Start("Asking", "not a number");
			// The stub drops events for end points not yet connected, so the ask must arrive after
			// this Connect, within the 15-second wait.
			IEventServerConnection connection = EventManager.Connect(this, "test");
			try
			{
				Assert.True(this.AskArrived.Wait(TimeSpan.FromSeconds(15)));
			}
			finally
			{
				plugin.Shutdown();
				connection.Disconnect();
			}
			Assert.Equal("Asking", this.Asked.Sender);
			Assert.Equal("ASK_NOTIFY", this.Asked.Type);
			Assert.Equal("PROGRESS", this.Asked.GetValue("NOTIFY_NAME"));
			Assert.Equal(20000, this.Asked.GetValue("NOTIFY_MS"));
			Assert.Equal(1, this.Asked.GetValue("NOTIFY_DIRECT"));
		}
	}
}
