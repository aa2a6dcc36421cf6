/*
 * Writes a list into a SerializationInfo as a count entry followed by one entry per element, and
 * reads it back by the same key scheme. Both calls must use the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace dorvevia
{
	class Serialize
	{
		public static void SerializeList<T>(SerializationInfo info, List<T> list, string name)
		{
			info.AddValue(name + "_num", list.Count, typeof(int));
			for (int i = 0; i < list.Count; i++)
			{
				// For the name "pts" the keys are "pts_num", "pts_0", "pts_1" and so on.
				info.AddValue(name + "_" + i.ToString(), list[i], typeof(T));
			}
		}
		public static List<T> DeserializeList<T>(SerializationInfo info, string name)
		{
			List<T> list = new List<T>();
			int num = (int)info.GetValue(name + "_num", typeof(int));
			for(int i = 0; i < num; i++)
			{
				list.Add((T)info.GetValue(name + "_" + i.ToString(), typeof(T)));
			}
			return list;
		}
	}
}
