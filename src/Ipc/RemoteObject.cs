/*
 * Defines a marshal-by-reference object that holds a list of messages (sender name, version,
 * timestamp, enable flag and a key-value dictionary) plus creation and last-update times stored as
 * longs.
 */
using System;
using System.Collections.Generic;

namespace Ipc
{
	[Serializable]
	public class RemoteObject : MarshalByRefObject
	{
		[Serializable]
		public class Message
		{
			public Message()
			{
				this.dic = new Dictionary<string, object>();
			}

			public string SenderName;
			public int SenderVer;
			public long Dt;
			public bool Enable;
			public Dictionary<string, object> dic;
		}

		public List<Message> ListMessage;
		public long lastUpdateTime;
		public long CreatedTime;

		public RemoteObject()
		{
			// ToBinary packs the local time and its kind into one long.
			this.CreatedTime = DateTime.Now.ToBinary();
			this.ListMessage = new List<Message>();
		}

		public override object InitializeLifetimeService()
		{
			//通信が切れても制限時間切れにしない
			return null;
		}
	}
}
