using System;
using System.IO;

/// <summary>
/// Decoder of the hidden resources that <see cref="ResourceAccess"/> reads. Those resources are
/// not part of this source, so there is nothing to decode.
/// </summary>
internal static class w
{
	internal static Stream dm(Stream stream)
	{
		throw new NotSupportedException("The hidden resources are not part of this source.");
	}
}
