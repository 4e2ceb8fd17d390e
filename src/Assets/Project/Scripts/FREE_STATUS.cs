/*
 * Maps the server's integer codes 0 to 3 onto the four statuses, in the enum's declaration order.
 */
using System;

public enum FREE_STATUS
{
	BUSY,
	FREE,
	WAITING_NOT_APPROVED,
	WAITING_APPROVED
}

public static class FREE_STATUSMethods
{
	public static FREE_STATUS fromIntRepresentation(int intStatus)
	{
		switch (intStatus) {
		case 0: return FREE_STATUS.BUSY;
		case 1: return FREE_STATUS.FREE;
		case 2: return FREE_STATUS.WAITING_NOT_APPROVED;
		case 3: return FREE_STATUS.WAITING_APPROVED;
		// Any other code, such as 4 or -1, throws instead of defaulting.
		default: throw new ArgumentException("incorrect value " + intStatus, "intStatus");
		}
	}
}
