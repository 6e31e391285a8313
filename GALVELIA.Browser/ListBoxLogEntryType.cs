/*
 * Holds one log entry and formats it two ways. ToLongString puts the parameters into the message
 * template. ToString shows the template as it is, followed by the parameters as a short
 * brace-enclosed list.
 */
using System;
using GALVELIA.Common;

namespace GALVELIA.Browser
{
	class ListBoxLogEntryType
	{
		public MajorEnum Status { get; set; }

		public MinorEnum MinorStatus { get; set; }

		public string Message { get; set; }

		public object[] Paras { get; set; }

		public LoggerResponseEnum Response { get; set; }

		public DateTime DeliveryTime { get; set; }

		public string ToLongString()
		{
			// String.Format throws if the message refers to a placeholder index beyond the length
			// of Paras.
			return string.Format("{0} - {1}.{2} {3}", new object[]
			{
				this.DeliveryTime.ToString("HH:mm:ss"),
				this.Status,
				this.MinorStatus,
				string.Format(this.Message, this.Paras)
			});
		}

		public override string ToString()
		{
			return string.Format("{0} - {1}.{2} {3} {4}", new object[]
			{
				this.DeliveryTime.ToString("HH:mm:ss"),
				this.Status,
				this.MinorStatus,
				this.Message,
				ListBoxLogEntryType.ObjectArrayToString(this.Paras, 60)
			});
		}

		/// <summary>
		/// Joins the parameters with commas inside braces. For example, {"a", 5} gives "{a,5}", and
		/// an empty array gives "{}". When the text before the closing brace is longer than
		/// truncateTo, it is cut to that length and "..." is appended.
		/// </summary>
		private static string ObjectArrayToString(object[] paras, int truncateTo)
		{
			string text = "{";
			string text2 = string.Empty;
			object[] array = paras;
			for (int i = 0; i < array.Length; i++)
			{
				object arg = array[i];
				text = text + text2 + arg;
				text2 = ",";
			}
			if (text.Length > truncateTo)
			{
				text = text.Substring(0, truncateTo) + "...";
			}
			return text + "}";
		}
	}
}
