/*
 * xUnit tests for WireCellCodec and WireSpecCodec: round trips of cells, rows and batches, spec
 * decoding, and the failures that a bad cell causes. Results are unwrapped through Ok and Failed,
 * which assert the outcome via IsSuccess. BadCell is the shared cell that always fails to decode,
 * with the code "NXS_WIRE". Seek builds a new two-binding index seek on every call, so tests can
 * change it without affecting each other.
 */
using Lorrovex.Nexus.Wire.Codecs;
using Lorrovex.Nexus.Wire.V1;
using LorrovexDb;
using LorrovexWire;
using Robotico.Result;
using System.Collections.Immutable;
using Xunit;

namespace Lorrovex.Nexus.Wire.Codecs.Tests;

public class WireCodecTests
{
    /// <summary>
    /// Covers every LorrovexWireType except Unspecified. It includes extreme values (long.MinValue,
    /// uint.MaxValue, ulong.MaxValue), both booleans, a non-ASCII string and a typed Int64 null, so
    /// it checks that a null keeps its type.
    /// </summary>
    private static readonly LorrovexCellValue[] EveryType =
    [
        LorrovexCellValue.Int32(-7),
        LorrovexCellValue.Int64(long.MinValue),
        LorrovexCellValue.UInt32(uint.MaxValue),
        LorrovexCellValue.UInt64(ulong.MaxValue),
        LorrovexCellValue.Boolean(true),
        LorrovexCellValue.Boolean(false),
        LorrovexCellValue.Utf8String("héllo"),
        LorrovexCellValue.NullOf(LorrovexWireType.Int64)
    ];

    /// <summary>
    /// Unspecified type with IsNull left false; each decode of this cell fails with code
    /// "NXS_WIRE".
    /// </summary>
    private static readonly WireCell BadCell = new() { WireType = WireType.Unspecified };

    [Fact]
    public void Cells_RoundTripEveryTypeAndTypedNull()
    {
        foreach (var cell in EveryType)
        {
            // Record equality compares both the wire type and the payload, so each must survive
            // the round trip.
            Assert.Equal(cell, Ok(WireCellCodec.Decode(WireCellCodec.Encode(cell))));
        }
    }

    [Fact]
    public void Cells_UnspecifiedTypeFailsUnlessNull()
    {
        var error = Failed(WireCellCodec.Decode(BadCell));
        Assert.Equal("NXS_WIRE", error.Code);
        Assert.Equal("NXS_WIRE: unspecified wire cell type", error.Message);

        // A cell with IsNull set and no type decodes to a null of type Unspecified, so the null
        // check comes before the type check.
        var typedNull = Ok(WireCellCodec.Decode(new WireCell { IsNull = true }));
        Assert.Equal(LorrovexCellValue.NullOf(LorrovexWireType.Unspecified), typedNull);
    }

    [Fact]
    public void Rows_RoundTripAndFailOnFirstBadCell()
    {
        var row = new LorrovexRowRecord("Order", [.. EveryType]);
        var wire = WireCellCodec.EncodeRow(row);
        var decoded = Ok(WireCellCodec.DecodeRow(wire));
        Assert.Equal("Order", decoded.LogicalTypeName);
        Assert.Equal(EveryType, decoded.Cells);

        // Placed after a valid first cell, the bad cell still fails the whole row, and the row
        // result carries the cell's error code.
        wire.Cells.Insert(1, BadCell);
        Assert.Equal("NXS_WIRE", Failed(WireCellCodec.DecodeRow(wire)).Code);
        // An empty cell list decodes to an empty success, not a failure.
        Assert.Empty(Ok(WireCellCodec.DecodeCells([])));
    }

    [Fact]
    public void EncodeRowsInto_AppendsInOrder()
    {
        var existing = new WireRow { LogicalTypeName = "Existing" };
        var target = new List<WireRow> { existing };
        // Rows are appended after the existing entry; the list is not cleared.
        WireCellCodec.EncodeRowsInto([Row("A"), Row("B")], target);
        Assert.Equal(["Existing", "A", "B"], target.Select(r => r.LogicalTypeName));
        Assert.Same(existing, target[0]);
    }

    [Fact]
    public void EncodeBatches_IsLazyAndKeepsOrder()
    {
        var read = 0;
        IEnumerable<LorrovexRowBatch> Source()
        {
            read++;
            yield return new LorrovexRowBatch([Row("A"), Row("B")]);
            // An empty batch still yields a wire batch, one with no rows.
            yield return new LorrovexRowBatch([]);
        }

        var batches = WireSpecCodec.EncodeBatches(Source());
        Assert.Equal(0, read);
        var wire = batches.ToList();
        Assert.Equal(2, wire.Count);
        Assert.Equal(["A", "B"], wire[0].Rows.Select(r => r.LogicalTypeName));
        Assert.Empty(wire[1].Rows);
    }

    [Fact]
    public void RowCountSpec_DecodesSeekFilterAndOptions()
    {
        var spec = Ok(WireSpecCodec.DecodeRowCountSpec(new WireRowCountSpec
        {
            IndexSeek = Seek(),
            Filter = new WireRowFilterSpec { FieldOrdinal = 3, Value = Wire(LorrovexCellValue.Utf8String("x")) },
            Options = new WireRowCountOptions { AllowFullTableScan = true, MaxCostRows = 0 }
        }));
        Assert.Equal(2, spec.IndexSeek!.EqualityPrefix.Length);
        Assert.Equal(new LorrovexRowFilterSpec(3, LorrovexCellValue.Utf8String("x")), spec.Filter);
        Assert.Equal(new LorrovexRowCountOptions(true, 0), spec.Options);

        var bare = Ok(WireSpecCodec.DecodeRowCountSpec(new WireRowCountSpec { Options = new WireRowCountOptions() }));
        Assert.Null(bare.IndexSeek);
        Assert.Null(bare.Filter);
        Assert.Null(bare.Options.MaxCostRows);
        Assert.Equal(default, Ok(WireSpecCodec.DecodeRowCountSpec(new WireRowCountSpec())).Options);
    }

    [Fact]
    public void RowCountSpec_FailsOnBadSeekOrFilterCell()
    {
        var seek = Seek();
        // Only the second binding is bad, so this shows that bindings after the first are decoded
        // too.
        seek.EqualityPrefix[1].Value = BadCell;
        Assert.Equal("NXS_WIRE", Failed(WireSpecCodec.DecodeRowCountSpec(new WireRowCountSpec { IndexSeek = seek })).Code);

        var filter = new WireRowFilterSpec { Value = BadCell };
        Assert.Equal("NXS_WIRE", Failed(WireSpecCodec.DecodeRowCountSpec(new WireRowCountSpec { Filter = filter })).Code);
    }

    [Fact]
    public void StreamOptions_ZeroTakesDefaultsAndInvalidFails()
    {
        var options = Ok(WireSpecCodec.DecodeStreamOptions(new WireRowStreamOptions { MaxBufferedBatches = 4 }));
        // The zero MaxRowsPerBatch and MaxBytesPerBatch take 1024 and 4194304, and an unset
        // MaxCostRows stays null.
        Assert.Equal(new LorrovexRowStreamOptions(1024, 4194304, 4, null), options);

        var sentZero = Ok(WireSpecCodec.DecodeStreamOptions(new WireRowStreamOptions { MaxBufferedBatches = 4, MaxCostRows = 0 }));
        Assert.Equal(0, sentZero.MaxCostRows);

        // MaxBufferedBatches has no default: zero fails. A negative MaxCostRows fails with a
        // message that names the field.
        Assert.Equal("NXS_WIRE", Failed(WireSpecCodec.DecodeStreamOptions(new WireRowStreamOptions())).Code);
        var negative = new WireRowStreamOptions { MaxBufferedBatches = 4, MaxCostRows = -1 };
        Assert.Contains("MaxCostRows", Failed(WireSpecCodec.DecodeStreamOptions(negative)).Message);
    }

    [Fact]
    public void OptionalFilter_NullIsSuccessAndBadCellFails()
    {
        // A missing filter is a success holding null, not a failure.
        Assert.Null(Ok(WireSpecCodec.DecodeOptionalFilter(null)));
        var filter = new WireRowFilterSpec { FieldOrdinal = 2, Value = Wire(LorrovexCellValue.Int32(5)) };
        Assert.Equal(new LorrovexRowFilterSpec(2, LorrovexCellValue.Int32(5)), Ok(WireSpecCodec.DecodeOptionalFilter(filter)));
        Assert.Equal("NXS_WIRE", Failed(WireSpecCodec.DecodeOptionalFilter(new WireRowFilterSpec { Value = BadCell })).Code);
    }

    [Fact]
    public void IndexSeek_KeepsBindingOrderAndMaxRowsPresence()
    {
        var seek = Ok(WireSpecCodec.DecodeIndexSeek(Seek()));
        Assert.Equal<LorrovexIndexEqualityBinding>(
            [new LorrovexIndexEqualityBinding(1, LorrovexCellValue.Int64(9)), new LorrovexIndexEqualityBinding(4, LorrovexCellValue.Boolean(true))],
            seek.EqualityPrefix);
        Assert.Null(seek.MaxRows);

        var sentZero = Seek();
        sentZero.MaxRows = 0;
        Assert.Equal(0, Ok(WireSpecCodec.DecodeIndexSeek(sentZero)).MaxRows);
    }

    [Fact]
    public void BulkDeletePredicate_DecodesAndFailsOnBadCell()
    {
        var wire = new WireBulkDeletePredicate { LogicalTypeName = "Order", FieldOrdinal = 6, Value = Wire(LorrovexCellValue.UInt64(8)) };
        Assert.Equal(new LorrovexBulkDeletePredicate("Order", 6, LorrovexCellValue.UInt64(8)), Ok(WireSpecCodec.DecodeBulkDeletePredicate(wire)));

        wire.Value = BadCell;
        Assert.Equal("NXS_WIRE", Failed(WireSpecCodec.DecodeBulkDeletePredicate(wire)).Code);
    }

    private static LorrovexRowRecord Row(string name) => new(name, [LorrovexCellValue.Int32(1)]);

    private static WireCell Wire(LorrovexCellValue cell) => WireCellCodec.Encode(cell);

    /// <summary>
    /// Two bindings, on ordinals 1 and 4, in that order, with MaxRows left unset.
    /// </summary>
    private static WireIndexSeekSpec Seek() => new()
    {
        EqualityPrefix =
        {
            new WireIndexEqualityBinding { FieldOrdinal = 1, Value = Wire(LorrovexCellValue.Int64(9)) },
            new WireIndexEqualityBinding { FieldOrdinal = 4, Value = Wire(LorrovexCellValue.Boolean(true)) }
        }
    };

    private static T Ok<T>(Result<T> result)
    {
        // The error's message becomes the assertion message, so a test that fails shows why the
        // decode failed.
        Assert.True(result.IsSuccess(out var value, out var error), error?.Message);
        return value!;
    }

    private static Error Failed<T>(Result<T> result)
    {
        // Returns the error so callers can check its Code or Message.
        Assert.False(result.IsSuccess(out _, out var error));
        return error!;
    }
}
