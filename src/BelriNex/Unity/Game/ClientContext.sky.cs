/*
 * Client network context tied to the UI engine: it runs delayed actions through the engine's
 * queue, renders notification text, and schedules or cancels device notifications through the
 * UTNotifications manager. The constructor hooks Update to the engine's update event. It then sets
 * up local or remote notification handling depending on Local.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Common.Nexus;
using Common.Objects;
using Unity.Net;
using Unity.GameEngine;
using Unity.Utils;
using Debug = UnityEngine.Debug;
using Client.Net;
using Common.Geometry;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;


namespace BelriNex.Unity.Game
{
	internal sealed class ClientContext : ClientContextBase, BelriNex.Client.Net.IClientContext
	{
		private readonly UiEngine _uiEngine;

		public ClientContext(
            UiEngine uiEngine, 
            LogMaker.Factory logFactory, 
            IEnumerable<string> endpoints, 
            bool isEditor, 
            bool isDebug, 
            string rootKey, 
            IEnumerable<KeyValuePair<int,string>> portProtocolPairs, 
            bool https)  
            : base(logFactory, endpoints, 
                portProtocolPairs, 
                https)
		{
			_uiEngine = uiEngine;

            IsEditor = isEditor;
            IsDebug = isDebug;
            RootKey = rootKey;

			_uiEngine.OnUpdate += Update;

			if (Local)
				NotificationUtils.InitLocal();
			else
				NotificationUtils.InitHerald();

		}

        public bool IsEditor { get; private set; }
        public bool IsDebug  { get; private set; }
        public string RootKey { get; private set; }
        public int Platform { get { return (int)GamePlatform.Current; } }

        public override void Enqueue(Action action, TimeSpan delay)
		{
			_uiEngine.Enqueue(action, delay);
		}

		public override string Render(INotification notification)
		{
			return NotificationUtils.Text(notification);
		}

        /// <summary>
        /// True only outside the editor on one of the four listed store platforms.
        /// </summary>
        public override bool Local
		{
			get
			{
				return !global::Unity.Utils.Platform.Editor && (GamePlatform.Google || GamePlatform.Samsung || GamePlatform.Amazon || GamePlatform.Ios);
			}
		}

	    public override string Add(int id, DateTime when, string text)
		{
            // пуши на Андроид работают сразу. при этом работают только при НесвернутойИгре
            // пуши на iPhone сразу никогда не срабатывают. Пуши для СвернутойИгры (мы проверяем это в AppDelegate.mm) 
            //  групируются по приложению. 
		    if ( UnityEngine.Application.isEditor || Share.IsEditor)
		        return string.Empty;
		    
		    // On iPhone a notification with the same id is cancelled first, so rescheduling
		    // replaces it.
		    if (global::Unity.Utils.Platform.IPhone)
                Remove(id);        

            // Split types 0–2 pick that profile directly. Types 3 and 4 give notification types
            // 12–15 the third profile and others the first or second. Any other value picks one at
            // random. The notification type is the id's top byte; e.g. id 0x0D000005 gives 13.
            int splitType = SplitUtils.SplitNotifications();
			int notificationType = id >> 24;
			string profile;
			
			if (splitType < 3)
				profile = NotificationProfiles[splitType];
			else if (splitType == 3)
				profile = notificationType < 12 || notificationType > 15 ? NotificationProfiles[0] : NotificationProfiles[2];
			else if (splitType == 4)
				profile = notificationType < 12 || notificationType > 15 ? NotificationProfiles[1] : NotificationProfiles[2];
			else
				profile = NotificationProfiles[global::Common.Nexus.Random.Next(NotificationProfiles.Length)];

			// Server time is converted to client time, then to local time; the title is left null
			// on iPhone.
			UTNotifications.Manager.Instance.ScheduleNotification(Share.Client.ServerToClientTime(when).ToLocalTime(),
				global::Unity.Utils.Platform.IPhone ? null : "Sky Clash", text, id, null, profile);

            return string.Empty;
		}
		/// <summary>
		/// Cancels by id outside the editor; Add relies on it to replace iPhone notifications.
		/// </summary>
		public override void Remove(int id)
		{
			if (!UnityEngine.Application.isEditor)
				UTNotifications.Manager.Instance.CancelNotification(id);
		}

		private static readonly string[] NotificationProfiles = 
		{ 
		           "skyclash_notification",
			   "skyclash_notification_gun",
			   "skyclash_notification_enemy",
		};

		/// <summary>
		/// Hides shown notifications only when Local handling is active.
		/// </summary>
		public void HideNotifications()
        {
            if (Local)
                NotificationUtils.HideAll();
        }

	}
}
