/*
 * COM-interop enum numbering three e-mail slots, where EMail_Min and EMail_Max alias the first and
 * last values.
 */
using System;
using System.Runtime.InteropServices;

namespace AcoSDK
{
	[Guid("00000036-0000-000F-1000-000AC0BA1001")]
	[TypeIdentifier("00000001-0000-000f-1000-000ac0ba1001", "AcoSDK.EMailType")]
	public enum EMailType
	{
		EMail_Min = 1,
		EMail_One = 1,
		EMail_Two = 2,
		EMail_Three = 3,
		EMail_Max = 3
	}
}
