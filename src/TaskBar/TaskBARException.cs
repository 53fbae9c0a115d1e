using System;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for TaskBARExceptiom.
	/// </summary>
	public class TaskBARException : Exception
	{
		/// <summary>
		/// Only a message can be given; there is no constructor that takes an inner exception.
		/// </summary>
		public TaskBARException(string message) : base(message)
		{
		}
	}
}
