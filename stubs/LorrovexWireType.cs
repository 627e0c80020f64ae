// Stand-in for the engine's LorrovexWire.LorrovexWireType, which can't be had here.
namespace LorrovexWire;

/// <summary>
/// The engine's cell types.
/// </summary>
public enum LorrovexWireType
{
    Unspecified,
    Int32,
    Utf8String,
    Int64,
    UInt32,
    UInt64,
    Boolean
}
