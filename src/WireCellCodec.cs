/*
 * Converts between database cell values and their generated wire messages, one cell at a time or
 * as whole rows. Encode and Decode pair each cell type with a payload field: signed values and
 * booleans go in I64, and unsigned values go in U64. The two MapWireType overloads translate the
 * type tag in each direction. The row and batch helpers loop over the per-cell methods, and on the
 * decoding side they stop at the first cell that fails and pass its error up unchanged.
 */
using LorrovexDb;
using LorrovexWire;
using Robotico.Result;
using System.Collections.Immutable;

namespace Lorrovex.Nexus.Wire.Codecs;

/// <summary>
/// Public codec for typed cells and row batches.
/// </summary>
public static class WireCellCodec
{
    /// <summary>
    /// Sets the null flag and the type tag on every result. A payload field is filled only for
    /// non-null cells of a listed type, so any other type yields a message tagged Unspecified with
    /// no payload.
    /// </summary>
    public static global::Lorrovex.Nexus.Wire.V1.WireCell Encode(LorrovexCellValue cell)
    {
        var wire = new global::Lorrovex.Nexus.Wire.V1.WireCell
        {
            IsNull = cell.IsNull,
            WireType = MapWireType(cell.WireType)
        };

        // Null cells carry no payload, and Decode rebuilds them from the type tag alone.
        if (cell.IsNull)
        {
            return wire;
        }

        switch (cell.WireType)
        {
            case LorrovexWireType.Int32:
                // Int32 widens into the shared signed 64-bit field, so -5 travels as I64 = -5 and
                // Decode narrows it back to an int.
                wire.I64 = cell.GetInt32();
                break;
            case LorrovexWireType.Utf8String:
                wire.Utf8String = cell.GetUtf8String();
                break;
            case LorrovexWireType.Boolean:
                // Booleans travel as 1 or 0 in I64, and Decode reads any nonzero value as true.
                wire.I64 = cell == LorrovexCellValue.Boolean(true)
                    ? 1
                    : 0;
                break;
            case LorrovexWireType.Int64:
            case LorrovexWireType.UInt32:
            case LorrovexWireType.UInt64:
                PopulateNumericPayload(cell, wire);
                break;
        }

        return wire;
    }

    /// <summary>
    /// Maps the tag back before looking at the payload, so a null cell succeeds as a typed null for
    /// any tag, Unspecified included. Non-null cells read the field Encode wrote for their type,
    /// and a non-null Unspecified cell fails with the NXS_WIRE code.
    /// </summary>
    public static Result<LorrovexCellValue> Decode(global::Lorrovex.Nexus.Wire.V1.WireCell wire)
    {
        var wireType = MapWireType(wire.WireType);

        if (wire.IsNull)
        {
            return Result.Success(LorrovexCellValue.NullOf(wireType));
        }

        // A missing string payload decodes as the empty string rather than failing.
        return wireType switch
        {
            LorrovexWireType.Int32 => Result.Success(LorrovexCellValue.Int32((int)wire.I64)),
            LorrovexWireType.Int64 => Result.Success(LorrovexCellValue.Int64(wire.I64)),
            LorrovexWireType.UInt32 => Result.Success(LorrovexCellValue.UInt32((uint)wire.U64)),
            LorrovexWireType.UInt64 => Result.Success(LorrovexCellValue.UInt64(wire.U64)),
            LorrovexWireType.Boolean => Result.Success(LorrovexCellValue.Boolean(wire.I64 != 0)),
            LorrovexWireType.Utf8String => Result.Success(LorrovexCellValue.Utf8String(wire.Utf8String ?? string.Empty)),
            LorrovexWireType.Unspecified => Abstractions.NexusResult.Fail<LorrovexCellValue>("NXS_WIRE: unspecified wire cell type", "NXS_WIRE"),
            _ => Abstractions.NexusResult.Fail<LorrovexCellValue>($"NXS_WIRE: unsupported wire cell type {wireType}", "NXS_WIRE")
        };
    }

    public static global::Lorrovex.Nexus.Wire.V1.WireRow EncodeRow(LorrovexRowRecord row)
    {
        var wire = new global::Lorrovex.Nexus.Wire.V1.WireRow
        {
            LogicalTypeName = row.LogicalTypeName
        };

        foreach (var cell in row.Cells)
        {
            wire.Cells.Add(Encode(cell));
        }

        return wire;
    }

    /// <summary>
    /// Rebuilds the row under its logical type name, or returns the first cell error instead of a
    /// partial row.
    /// </summary>
    public static Result<LorrovexRowRecord> DecodeRow(global::Lorrovex.Nexus.Wire.V1.WireRow wire)
    {
        var cells = DecodeCells(wire.Cells);
        if (!cells.IsSuccess(out var cellArray, out var error))
        {
            return Abstractions.NexusResult.Fail<LorrovexRowRecord>(error!);
        }

        return Result.Success(new LorrovexRowRecord(wire.LogicalTypeName, cellArray));
    }

    /// <summary>
    /// Throws on a null sequence, and an empty sequence yields an empty array. Decoding halts at
    /// the first failing cell, and the cells already built are dropped.
    /// </summary>
    public static Result<ImmutableArray<LorrovexCellValue>> DecodeCells(IEnumerable<global::Lorrovex.Nexus.Wire.V1.WireCell> cells)
    {
        ArgumentNullException.ThrowIfNull(cells);

        var builder = ImmutableArray.CreateBuilder<LorrovexCellValue>();
        foreach (var wireCell in cells)
        {
            var decoded = Decode(wireCell);
            if (!decoded.IsSuccess(out var cell, out var error))
            {
                return Abstractions.NexusResult.Fail<ImmutableArray<LorrovexCellValue>>(error!);
            }

            builder.Add(cell!);
        }

        return Result.Success(builder.ToImmutable());
    }

    /// <summary>
    /// Appends one wire row per record in input order and does not clear target, so rows already in
    /// it stay ahead of the new ones.
    /// </summary>
    public static void EncodeRowsInto(IEnumerable<LorrovexRowRecord> rows, ICollection<global::Lorrovex.Nexus.Wire.V1.WireRow> target)
    {
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(target);

        foreach (var row in rows)
        {
            target.Add(EncodeRow(row));
        }
    }

    /// <summary>
    /// Holds the three wide numeric cases that Encode delegates: Int64 uses the signed field, and
    /// UInt32 widens into U64 alongside UInt64.
    /// </summary>
    private static void PopulateNumericPayload(LorrovexCellValue cell, global::Lorrovex.Nexus.Wire.V1.WireCell wire)
    {
        switch (cell.WireType)
        {
            case LorrovexWireType.Int64:
                wire.I64 = cell.GetInt64();
                break;
            case LorrovexWireType.UInt32:
                wire.U64 = cell.GetUInt32();
                break;
            case LorrovexWireType.UInt64:
                wire.U64 = cell.GetUInt64();
                break;
        }
    }

    /// <summary>
    /// Any database type without an arm here is sent as Unspecified.
    /// </summary>
    private static global::Lorrovex.Nexus.Wire.V1.WireType MapWireType(LorrovexWireType wireType) => wireType switch
    {
        LorrovexWireType.Int32 => global::Lorrovex.Nexus.Wire.V1.WireType.Int32,
        LorrovexWireType.Utf8String => global::Lorrovex.Nexus.Wire.V1.WireType.Utf8String,
        LorrovexWireType.Int64 => global::Lorrovex.Nexus.Wire.V1.WireType.Int64,
        LorrovexWireType.UInt32 => global::Lorrovex.Nexus.Wire.V1.WireType.Uint32,
        LorrovexWireType.UInt64 => global::Lorrovex.Nexus.Wire.V1.WireType.Uint64,
        LorrovexWireType.Boolean => global::Lorrovex.Nexus.Wire.V1.WireType.Bool,
        _ => global::Lorrovex.Nexus.Wire.V1.WireType.Unspecified
    };

    /// <summary>
    /// Inverse of the other overload. Unknown wire tags become Unspecified, which Decode rejects
    /// for non-null cells.
    /// </summary>
    private static LorrovexWireType MapWireType(global::Lorrovex.Nexus.Wire.V1.WireType wireType) => wireType switch
    {
        global::Lorrovex.Nexus.Wire.V1.WireType.Int32 => LorrovexWireType.Int32,
        global::Lorrovex.Nexus.Wire.V1.WireType.Utf8String => LorrovexWireType.Utf8String,
        global::Lorrovex.Nexus.Wire.V1.WireType.Int64 => LorrovexWireType.Int64,
        global::Lorrovex.Nexus.Wire.V1.WireType.Uint32 => LorrovexWireType.UInt32,
        global::Lorrovex.Nexus.Wire.V1.WireType.Uint64 => LorrovexWireType.UInt64,
        global::Lorrovex.Nexus.Wire.V1.WireType.Bool => LorrovexWireType.Boolean,
        _ => LorrovexWireType.Unspecified
    };
}
