// Stand-in for the Solrovan host program: it loads the plug-in, hands it the settings file and plays the player,
// one line of standard input a playing element (TYPE|ARTIST|TITLE), until the input ends.
using System;
using System.Collections.Generic;
using System.IO;
using Solrovan.Events;
using Solrovan.Plugins;
using Solrovan.Sys;

namespace Solrovan.Host
{
	public class Site : IPluginSite
	{
		public String UniqueId
		{
			get{return "ProStreamPlugin";}
		}
	}

	/// <summary>
	/// The player: sends PROGRESS to each end point that asked for it
	/// </summary>
	public class Player : IEventEndPoint
	{
		private String Name;
		private List<String> Listeners = new List<String>();
		private MediaType PlayingType;
		private String PlayingArtist;
		private String PlayingTitle;

		public Player(String name)
		{
			this.Name = name;
		}

		public String EventEndPointName
		{
			get{return this.Name;}
		}

		public bool OnAcceptEvent(IEvent evt)
		{
			return evt.Type == "ASK_NOTIFY";
		}

		public IEvent OnEvent(IEvent evt)
		{
			Console.WriteLine("ASK_NOTIFY from {0}", evt.Sender);
			lock (this.Listeners)
			{
				if (!this.Listeners.Contains(evt.Sender))
				{
					this.Listeners.Add(evt.Sender);
				}
				this.Notify(evt.Sender);
			}
			return null;
		}

		public void Play(MediaType type, String artist, String title)
		{
			lock (this.Listeners)
			{
				this.PlayingType = type;
				this.PlayingArtist = artist;
				this.PlayingTitle = title;
				foreach (String listener in this.Listeners)
				{
					this.Notify(listener);
				}
			}
		}

		private void Notify(String receiver)
		{
			if (null == this.PlayingTitle)
			{
				return;
			}
			IEvent evt = EventManager.CreateDigiEvent();
			evt.Sender = this.Name;
			evt.Receiver = receiver;
			IValueContainer progress = evt.AddNode("PROGRESS");
			progress.SetValue("ELEMS", 1);
			IValueContainer media = progress.AddNode("ELEM_0");
			media.SetValue("NAME", this.PlayingTitle);
			media.SetValue("ARTIST", this.PlayingArtist);
			media.SetValue("ELEM_TYPE", (int)this.PlayingType);
			EventManager.FireEvent(evt);
		}
	}

	public static class Program
	{
		public static void Main(String[] args)
		{
			ProStreamPlugin plugin = new ProStreamPlugin();
			plugin.SetSite(new Site());
			String playerName = String.Empty;
			foreach (String line in File.ReadAllLines(args[0]))
			{
				String[] setting = line.Split(new Char[] { '=' }, 2);
				if (2 == setting.Length)
				{
					plugin.ProcessConfig(setting);
					if ("player" == setting[0].ToLower())
					{
						playerName = setting[1];
					}
				}
			}

			Player player = new Player(playerName);
			IEventServerConnection connection = EventManager.Connect(player, "Player");
			plugin.ConfigFinished();

			String input;
			while (null != (input = Console.ReadLine()))
			{
				String[] parts = input.Split(new Char[] { '|' }, 3);
				MediaType type;
				if (3 != parts.Length || !Enum.TryParse("MEDIA_" + parts[0].Trim(), true, out type))
				{
					Console.WriteLine("Skipped; the form is TYPE|ARTIST|TITLE, TYPE one of MUSIC, JINGLE, COMMERCIAL, PROGRAM, NEWS, UNDEFINED");
					continue;
				}
				player.Play(type, parts[1], parts[2]);
			}

			plugin.Shutdown();
			connection.Disconnect();
		}
	}
}
