using System;
using System.IO;

/// <summary>
/// Decoder of the hidden resources that <see cref="ConstantTables"/> and <see cref="StringResources"/>
/// read. Those resources are not part of this source, so there is nothing to decode.
/// </summary>
internal static class ao
{
    internal static Stream lp(Stream stream)
    {
        throw new NotSupportedException("The hidden resources are not part of this source.");
    }
}
