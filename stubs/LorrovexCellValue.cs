// Stand-in for the engine's LorrovexDb.LorrovexCellValue, which can't be had here: a typed cell,
// with value equality.
using LorrovexWire;

namespace LorrovexDb;

/// <summary>
/// One typed cell; a null cell keeps its type.
/// </summary>
public sealed record LorrovexCellValue
{
    private readonly object? value;

    private LorrovexCellValue(LorrovexWireType wireType, object? value)
    {
        WireType = wireType;
        this.value = value;
    }

    public LorrovexWireType WireType { get; }

    public bool IsNull => value is null;

    public static LorrovexCellValue Int32(int value) => new(LorrovexWireType.Int32, value);

    public static LorrovexCellValue Int64(long value) => new(LorrovexWireType.Int64, value);

    public static LorrovexCellValue UInt32(uint value) => new(LorrovexWireType.UInt32, value);

    public static LorrovexCellValue UInt64(ulong value) => new(LorrovexWireType.UInt64, value);

    public static LorrovexCellValue Boolean(bool value) => new(LorrovexWireType.Boolean, value);

    public static LorrovexCellValue Utf8String(string value) => new(LorrovexWireType.Utf8String, value);

    public static LorrovexCellValue NullOf(LorrovexWireType wireType) => new(wireType, null);

    public int GetInt32() => Get<int>(LorrovexWireType.Int32);

    public long GetInt64() => Get<long>(LorrovexWireType.Int64);

    public uint GetUInt32() => Get<uint>(LorrovexWireType.UInt32);

    public ulong GetUInt64() => Get<ulong>(LorrovexWireType.UInt64);

    public string GetUtf8String() => Get<string>(LorrovexWireType.Utf8String);

    public override string ToString() => IsNull ? $"{WireType} null" : $"{WireType} {value}";

    /// <summary>
    /// Throws on a null cell or a cell of another type.
    /// </summary>
    private T Get<T>(LorrovexWireType expected)
    {
        if (value is null || WireType != expected)
        {
            throw new InvalidOperationException($"The cell is {this}, not {expected}.");
        }

        return (T)value;
    }
}
