/*
 * Wraps an inner exception as an LrsException with the same message, so the argument must not be
 * null.
 */
using System;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
	[Serializable]
	public class InsufficientPermissionsCreateTableException : LrsException
	{
		public InsufficientPermissionsCreateTableException(Exception innerException) 
			: base(innerException.Message, innerException)
		{	}
	}
}
