/*
 * Watches one EVEParameter and, on the configured edge, queues a notification whose body is the
 * content text plus any non-empty info values; a background thread drains that queue and passes
 * each item to msNotificationService. The event handlers only enqueue and the worker only
 * dequeues, so the ConcurrentQueue is the single piece of shared state between them. Properties
 * such as triggedComponent, edge, Users, subject and content must be set before configure, which
 * builds the service and the thread. msNotificationItem is a read-only carrier whose values are
 * fixed by its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;


namespace Notifications
{
	public class widgetFunction
	{
		#region Variables

		/// <summary>
		/// main component
		/// </summary>
		public Logic.Components.EVE.EVEInfo mainComponent
		{
			get { return _mainComponent; }
			set { _mainComponent = value; }
		}

		/// <summary>
		/// Notifications_Base
		/// </summary>
		public Notifications_Plugin.Notifications_Base baseObject
		{
			get { return _baseObject; }
			set { _baseObject = value; }
		}

		/// <summary>
		/// component to capture change
		/// </summary>
		public EVEParameter triggedComponent 
		{
			get { return _triggedComponent; }
			set { _triggedComponent = value; }
		}

		/// <summary>
		/// Users
		/// </summary>
		public List<String> Users
		{
			get { return _users; }
			set 
			{ 
				_users = value;
				// The service exists only after configure; before that only _users is kept, and
				// configure hands it to the service constructor.
				if (_notificationService != null)
				{
					_notificationService.UserList = value;
				}
			}
		}

		/// <summary>
		/// notification's title
		/// </summary>
		public String subject
		{
			get { return _subject; }
			set { _subject = value; }
		}

		/// <summary>
		/// edge when a notification is sent
		/// </summary>
		public String edge
		{
			get { return _edge; }
			set { _edge = value; }
		}

                /// <summary>
		/// Message to send
		/// </summary>
		public String content
		{
			get { return _content; }
			set { _content = value; }
		}

		/// <summary>
		/// Additional info 1
		/// </summary>
		public Logic.Components.EVE.EVEInfo info1
		{
			get { return _info1; }
			set { _info1 = value; }
		}

		/// <summary>
		/// Additional info 2
		/// </summary>
		public Logic.Components.EVE.EVEInfo info2
		{
			get { return _info2; }
			set { _info2 = value; }
		}

		/// <summary>
		/// Additional info 3
		/// </summary>
		public Logic.Components.EVE.EVEInfo info3
		{
			get { return _info3; }
			set { _info3 = value; }
		}

		/// <summary>
		/// Additional info 4
		/// </summary>
		public Logic.Components.EVE.EVEInfo info4
		{
			get { return _info4; }
			set { _info4 = value; }
		}

		#endregion Variables

		#region Private members

		/// <summary>
		/// Stays null until configure runs with a trigger component set.
		/// </summary>
		msNotificationService _notificationService = null;
		Logic.Components.EVE.EVEInfo _mainComponent = null;
		Notifications_Plugin.Notifications_Base _baseObject = null;
		EVEParameter _triggedComponent = null;
		List<String> _users = new List<String>();

		/// <summary>
		/// Filled by the three edge handlers on the event thread and emptied by DequeueNotification
		/// on the worker thread; ConcurrentQueue lets both run without a lock.
		/// </summary>
		System.Collections.Concurrent.ConcurrentQueue<msNotificationItem> _notificationQueue = new System.Collections.Concurrent.ConcurrentQueue<msNotificationItem>();
		syvelinThread thrNotification = null;

		String _edge = "";
		String _subject = "";
		String _content = "";
		Logic.Components.EVE.EVEInfo _info1 = null;
		Logic.Components.EVE.EVEInfo _info2 = null;
		Logic.Components.EVE.EVEInfo _info3 = null;
		Logic.Components.EVE.EVEInfo _info4 = null;

		#endregion Private members

		/// <summary>
		/// Initialize and connect signal capture events
		/// </summary>
		public void configure()
		{
			// Without a trigger component nothing is subscribed, and no service or worker thread
			// is created.
			if (_triggedComponent != null)
			{
				_notificationService = new msNotificationService(_users); //Create notification library

				// The edge text is lower-cased before matching, so "Rising" selects the rising
				// case; any other value subscribes no handler, but the service and worker are
				// still created below.
				switch (edge.ToLower())
				{
					case "rising/falling":
						_triggedComponent.Change += new GarvoTix.Component.ChangingHandler(_triggedComponent_Change);
						break;
					case "rising":
						_triggedComponent.toON += new GarvoTix.Component.ChangingHandler(_triggedComponent_toON);
						break;

					case "falling":
						_triggedComponent.toOFF += new GarvoTix.Component.ChangingHandler(_triggedComponent_toOFF);
						break;
				}

				// Stops a worker from an earlier configure call before starting a new one, so only
				// one consumer reads the queue.
				if (thrNotification != null)
				{
					thrNotification.Stop();
					thrNotification = null;
				}

				thrNotification = new syvelinThread(DequeueNotification);
				thrNotification.Start();
			}
		}

		private void _triggedComponent_toOFF(object sender
											, ComponentChangeEventArgs ca)
		{
			try
			{
				EVEParameter c = (EVEParameter)sender;
				// Without an EVE connection (no oEve) this throws and the catch swallows it, so no
				// notification is queued.
				String licenseID = EVEBase.oEve.licenseID;

				// With an empty license ID, nothing is queued for this edge.
				if (!String.IsNullOrEmpty(licenseID))
				{
					if (c != null)
					{
						// The reference component is the sender's parameterID as text, and the
						// notification profile is left empty.
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", c.parameterID.ToString()));
					}
					else
					{
						// Reached only when sender is null, because casting null succeeds; a
						// sender of another type throws at the cast and is swallowed.
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", ""));
					}
				}
			}
			catch
			{
				//do nothing
			}
		}
		/// <summary>
		/// Same queueing logic as the falling handler, raised on the rising edge.
		/// </summary>
		private void _triggedComponent_toON(object sender
										, ComponentChangeEventArgs ca)
		{
			try
			{
				EVEParameter c = (EVEParameter)sender;
				String licenseID = EVEBase.oEve.licenseID;

				if (!String.IsNullOrEmpty(licenseID))
				{
					if (c != null)
					{
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", c.parameterID.ToString()));
					}
					else
					{
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", ""));
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		private void _triggedComponent_Change(object sender
											, ComponentChangeEventArgs ca)
		{
			try
			{
				EVEParameter c = (EVEParameter)sender;

				// RECUPDATING and INITING changes never produce a notification; every other change
				// type falls through to the queueing below.
				if (ca._msg.changeType == GarvoTix.Component.eChangeType.RECUPDATING) return;
				if (ca._msg.changeType == GarvoTix.Component.eChangeType.INITING) return;

				String licenseID = EVEBase.oEve.licenseID;

				if (!String.IsNullOrEmpty(licenseID))
				{
					if (c != null)
					{
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", c.parameterID.ToString()));
					}
					else
					{
						_notificationQueue.Enqueue(new msNotificationItem(_subject, buildContentString(), licenseID, "", ""));
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		private String buildContentString()
		{
			String returnString = "";

			// For example, content "Door open", info1 "Zone 2", info2 empty and info3 null give
			// "Door open", a newline, then "Zone 2".
			returnString = _content;

			if (_info1 != null && !String.IsNullOrEmpty(_info1.getValueAsString()))
			{
				returnString = returnString + Environment.NewLine + _info1.getValueAsString();
			}

			if (_info2 != null && !String.IsNullOrEmpty(_info2.getValueAsString()))
			{
				returnString = returnString + Environment.NewLine + _info2.getValueAsString();
			}

			if (_info3 != null && !String.IsNullOrEmpty(_info3.getValueAsString()))
			{
				returnString = returnString + Environment.NewLine + _info3.getValueAsString();
			}

			if (_info4 != null && !String.IsNullOrEmpty(_info4.getValueAsString()))
			{
				returnString = returnString + Environment.NewLine + _info4.getValueAsString();
			}

			return returnString;
		}

		/// <summary>
		/// dispatch notification items in the queue
		/// </summary>
		/// <param name="thread"></param>
		private void DequeueNotification(syvelinThread thread)
		{
			do
			{
				// Each pass sends at most one item, and the loop keeps running until
				// WaitForExit(100) returns true.
				if (_notificationQueue.Count > 0)
				{
					msNotificationItem item;
					_notificationQueue.TryDequeue(out item);

					// item is null only when TryDequeue found nothing.
					if (item != null)
						_notificationService.DispatchNotificationToAll(item.Title, item.Message, item.LicenseID, item.NotificationProfile, item.ReferenceCmp);
				}
			} while (!thrNotification.WaitForExit(100));
		}
	}

	/// <summary>
	/// Item to queue for sending notifications
	/// </summary>
	public class msNotificationItem
	{
		/// <summary>
		/// These are set once in the constructor and exposed only through getters.
		/// </summary>
		String _title = "";
		String _message = "";
		String _licenseID = "";
		String _notification_profile = "";
		String _referenceCmp = "";

		public msNotificationItem(String title, String message, String licenseID, String notificationProfile,  String referenceComponent)
		{
			_title = title;
			_message = message;
			_licenseID = licenseID;
			_notification_profile = notificationProfile;
			_referenceCmp = referenceComponent;
		}

		/// <summary>
		/// Notifications subject title
		/// </summary>
		public String Title
		{
			get { return _title; }
		}
		/// <summary>
		/// Message
		/// </summary>
		public String Message
		{
			get { return _message; }
		}

		/// <summary>
		/// License ID from UA
		/// </summary>
		public String LicenseID
		{
			get { return _licenseID;  }
		}

		/// <summary>
		/// Notification profile
		/// </summary>
		public String NotificationProfile
		{
			get { return _notification_profile; }
		}

		/// <summary>
		/// Reference component
		/// </summary>
		public String ReferenceCmp
		{
			get { return _referenceCmp; }
		}
	}
}
