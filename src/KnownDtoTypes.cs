using System;
using BelnoFen.Launcher.Core.MasterServer.DTO;

/// <summary>
/// The ItemDTO subtypes the XML serializer must know to write and read catalog items.
/// </summary>
internal static class KnownDtoTypes
{
    public static readonly Type[] Types = { typeof(GameDTO), typeof(DlcDTO) };
}
