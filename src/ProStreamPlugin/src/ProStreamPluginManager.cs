/*
 * Turns player progress events into ProStream now-playing updates. Activate registers this object
 * as an event endpoint and starts a timer that periodically asks the player for PROGRESS
 * notifications. OnEvent reads the first reported element, and when its type is configured and its
 * name or artist has changed, it stores them and sends them over a fresh TCP connection as a small
 * XML document. ElementTitle and ElementArtist hold the last forwarded pair.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using Solrovan.Events;
using Solrovan.Sys;

namespace Solrovan
{
	public class ProStreamPluginManager : IEventEndPoint
	{
		private IEventServerConnection EventSubscription;
		private String PluginId;
		private String IpAddress;
		private int Port;
		private String PlayerId;
		/// <summary>
		/// Last forwarded title and artist; both start null, so the first matching element always
		/// triggers a send.
		/// </summary>
		private String ElementTitle;
		private String ElementArtist;
		private List<MediaType> mediaTypes; 
		private System.Timers.Timer TimerNotify;
		
		public ProStreamPluginManager(String pluginId, String ipAddress, int port, String playerId,
			List<MediaType> metadataTypes)
		{
			this.PluginId = pluginId;
			this.IpAddress = ipAddress;
			this.Port = port;
			this.PlayerId = playerId;
			this.mediaTypes = metadataTypes;
		}
		
		public void Activate()
		{
			this.EventSubscription = EventManager.Connect(this, "ProStreamPluginManagerThread");
			
			// The interval is 10000 ms, and the timer keeps firing, so the request is repeated
			// every 10 seconds.
			TimerNotify = new System.Timers.Timer(10000d);
	        TimerNotify.Elapsed += OnTimerNotifyTick;
	        TimerNotify.Start();
		}
		
		public void Deactivate()
		{
			// Activate must have run, since it creates both the timer and the subscription.
			TimerNotify.Stop();
			this.EventSubscription.Disconnect();
			this.EventSubscription = null;
		}

		private void OnTimerNotifyTick(System.Object source, System.Timers.ElapsedEventArgs e)
		{
			this.SendAskNotify();
		}
		
		private void SendAskNotify()
		{
			IEvent evt = EventManager.CreateDigiEvent();
			evt.Sender = this.EventEndPointName;
			evt.Type = "ASK_NOTIFY";
			evt.Receiver = this.PlayerId;
			
			evt.SetValue("NOTIFY_NAME", "PROGRESS");
			evt.SetValue("NOTIFY_MS", 20000);
			evt.SetValue("NOTIFY_DIRECT", 1);
			EventManager.FireEvent(evt);
		}
		
		/// <summary>
		/// Отправка метаданных
		/// </summary>
		private void SendMetadataToProStream()
		{	
			// A new connection is opened and closed for every update; nothing is kept between
			// calls.
			ProStreamInteractor interactor = new ProStreamInteractor(this.IpAddress, this.Port);
			if (!interactor.Connect())
			{
				DebugLog.DoDbgLog("ProStreamPlugin", "SendMetadataToProStream", "Could not connected with ProStream",
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
				return;
			}

			//Создаем запрос для отправки
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("<?xml version=\"1.0\" ?>");
			strBuilder.Append("<nowplaying>");
			// CDATA lets artist and title carry characters such as < and & without escaping.
			strBuilder.AppendFormat("<ARTIST><![CDATA[{0}]]></ARTIST>", ElementArtist);
			strBuilder.AppendFormat("<TITLE><![CDATA[{0}]]></TITLE>", ElementTitle);
			strBuilder.Append("</nowplaying>");
			//Конвертируем его в массив байтов
			byte[] xmlData = Encoding.UTF8.GetBytes(strBuilder.ToString());

			// A failed send is only logged; OnEvent has already stored the pair, so the same
			// element is not sent again.
			if (!interactor.SendData(xmlData))
			{				
				DebugLog.DoDbgLog("ProStreamPlugin", "SendMetadataToProStream", "SendData return false",
					EVT_LOG_TYPE.EVT_LOG_ADVANCED_DEBUG);
			}
			
			interactor.Disconnect();
		}
		
		#region IEventEndPoint
		public String EventEndPointName
		{
			get{return this.PluginId;}
		}

		public bool OnAcceptEvent(IEvent evt)
		{
			// Every event is accepted here; filtering happens in OnEvent.
			return true;
		}

        public IEvent OnEvent(IEvent evt)
        {
            // Events this endpoint sent itself are ignored.
            if (evt.Sender == this.EventEndPointName)
            {
            	return null;
            }
            //Если получили инфу от плеера
            if (evt.Sender == this.PlayerId)
            {
                IValueContainer progress = evt.FindNode("PROGRESS");
                if (null == progress)
                {
					return null;
                }
                
                // ELEMS gives the element count; zero means there is no element to read.
                int elems = Convert.ToInt32(progress.GetValue("ELEMS"));
                if(0 == elems)
                {
                	return null;
                }
                
                // Only ELEM_0 is examined.
                IValueContainer media = progress.FindNode("ELEM_0");
                if (null == media)
                {
					return null;
                }

                String strName = Convert.ToString(media.GetValue("NAME"));
                String strArtist = Convert.ToString(media.GetValue("ARTIST"));
                // ELEM_TYPE is an integer cast directly to MediaType.
                MediaType typeElem = (MediaType)Convert.ToInt32(media.GetValue("ELEM_TYPE"));

                // Отправляем инфу, если тип элемента входит в заданный список
                if (!mediaTypes.Contains(typeElem))
                {
                	return null;
                }
                
                // И если это новый элемент
                if (strName != this.ElementTitle || strArtist != this.ElementArtist)
                {
	                this.ElementTitle = strName;
	                this.ElementArtist = strArtist;
	                this.SendMetadataToProStream();
                }
            }

            // No reply event is ever returned.
            return null;
        }
		#endregion
	}
}
