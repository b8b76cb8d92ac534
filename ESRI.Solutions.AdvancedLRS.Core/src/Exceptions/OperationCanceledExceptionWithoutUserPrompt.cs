using System;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
	/// <summary>
	/// Occurs when an operation is cancelled by the user.
	/// </summary>
	[Serializable]
	public class OperationCanceledExceptionWithoutUserPrompt : LrsException
	{
		public OperationCanceledExceptionWithoutUserPrompt(string message)
			: base(message)
		{
		}
	}
}
