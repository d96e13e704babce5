/*
 * Abstract base holding a message text, its details and a date.
 */
using System;

namespace MsgBoxEx
{
	public abstract class MsgBoxExDelegate
	{
		public string Message { get; set; }
		public string Details { get; set; }
		public DateTime MessageDate { get; set; }
	}
}
