/*
 * Collects ProStream settings and hands them to a ProStreamPluginManager. ProcessConfig stores one
 * key/value line at a time, and ConfigFinished converts the port, then creates and activates the
 * manager, so SetSite must come first and Shutdown only works after ConfigFinished.
 */
using System;
using System.Collections.Generic;
using Solrovan.Plugins;
using Solrovan.Sys;

namespace Solrovan
{
	public class ProStreamPlugin : IBasePlugin, IConfigMember
	{
		private IPluginSite PluginSite;
		private String DeviceIpAddress;
		private String DevicePort;
		private String PlayerId;
		/// <summary>
		/// Filled only from metadata_elems lines; the manager forwards metadata only for types in
		/// this list.
		/// </summary>
		private List<MediaType> metadataTypes = new List<MediaType>();
		private ProStreamPluginManager PluginManager;

		public ProStreamPlugin()
		{
		}

		#region IBasePlugin
		public void SetSite(IPluginSite environment)
		{
			PluginSite = environment;
		}

		public void Shutdown()
		{
			PluginManager.Deactivate();
			PluginSite = null;
		}
		#endregion

		#region IConfigMember
		public bool ProcessConfig(String[] strings)
		{
			// strings[0] is the key, matched case-insensitively, and strings[1] is its value;
			// unknown keys are ignored and true is returned regardless.
			switch (strings[0].ToLower())
			{
				case "ip":
				{
					this.DeviceIpAddress = strings[1];
					break;
				}
				case "port":
				{
					this.DevicePort = strings[1];
					break;
				}
				case "player":
				{
					this.PlayerId = strings[1];
					break;
				}
				case "metadata_elems":
				{
					// Example: "Music, news" splits into "Music" and " news"; the first maps to
					// MEDIA_MUSIC, while the second keeps its leading space, matches no case and
					// is dropped.
					String[] metadataElemsTypes = strings[1].Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (String metadataElemType in metadataElemsTypes)
					{
						switch (metadataElemType.ToUpper())
						{
							case "UNDEFINED":
							{
								metadataTypes.Add(MediaType.MEDIA_UNDEFINED);
								break;
							}
							case "COMMERCIALS":
							{
								metadataTypes.Add(MediaType.MEDIA_COMMERCIAL);
								break;
							}
							case "JINGLES":
							{
								metadataTypes.Add(MediaType.MEDIA_JINGLE);
								break;
							}
							case "MUSIC":
							{
								metadataTypes.Add(MediaType.MEDIA_MUSIC);
								break;
							}
							case "PROGRAM":
							{
								metadataTypes.Add(MediaType.MEDIA_PROGRAM);
								break;
							}
							case "NEWS":
							{
								metadataTypes.Add(MediaType.MEDIA_NEWS);
								break;
							}
							default:
							{
								break;
							}
						}
					}
					break;
				}
				default:
				{
					break;
				}
			}

			return true;
		}

		public void ConfigFinished()
		{
			int port = 0;

			try
			{
				// A non-numeric port is logged and leaves port at 0, and a missing one converts to
				// 0; either way the manager is still created.
				port = Convert.ToInt32(this.DevicePort);
			}
			catch (Exception ex)
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "ProcessConfig", ex.Message, 
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
			}
			
			// The site's UniqueId becomes the manager's event endpoint name.
			PluginManager = new ProStreamPluginManager(this.PluginSite.UniqueId, this.DeviceIpAddress, 
				port, this.PlayerId, this.metadataTypes);
			PluginManager.Activate();		
		}
		#endregion
	}
}
