/*
 * Decodes request messages that shape queries (row-count specs, index seeks, filters, bulk-delete
 * predicates and stream options) into database spec types, and encodes row batches for sending.
 * Every cell value inside a spec goes through WireCellCodec.Decode, and the first failure becomes
 * this codec's error. Optional numeric limits become null only when the wire value is zero and its
 * presence flag is unset, so an explicit zero survives.
 */
using LorrovexDb;
using Robotico.Result;
using System.Collections.Immutable;

namespace Lorrovex.Nexus.Wire.Codecs;

/// <summary>
/// Option, filter, seek, and predicate codecs.
/// </summary>
public static class WireSpecCodec
{
    /// <summary>
    /// Decodes the seek before the filter, so a bad seek value is the one reported when both are
    /// bad. A missing options message gives default options.
    /// </summary>
    public static Result<LorrovexRowCountSpec> DecodeRowCountSpec(global::Lorrovex.Nexus.Wire.V1.WireRowCountSpec wire)
    {
        LorrovexIndexSeekSpec? indexSeek = null;
        if (wire.IndexSeek is not null)
        {
            var seekDecoded = DecodeIndexSeek(wire.IndexSeek);
            if (!seekDecoded.IsSuccess(out var value, out var error))
            {
                return Abstractions.NexusResult.Fail<LorrovexRowCountSpec>(error!);
            }

            indexSeek = value;
        }

        LorrovexRowFilterSpec? filter = null;
        if (wire.Filter is not null)
        {
            var filterDecoded = DecodeFilter(wire.Filter);
            if (!filterDecoded.IsSuccess(out var value, out var error))
            {
                return Abstractions.NexusResult.Fail<LorrovexRowCountSpec>(error!);
            }

            filter = value;
        }

        var options = wire.Options is null
            ? default
            : new LorrovexRowCountOptions(
                AllowFullTableScan: wire.Options.AllowFullTableScan,
                MaxCostRows: wire.Options.MaxCostRows == 0 && !wire.Options.HasMaxCostRows
                    ? null
                    : wire.Options.MaxCostRows);

        return Result.Success(new LorrovexRowCountSpec(indexSeek, filter, options));
    }

    /// <summary>
    /// Works as a lazy iterator: no batch is read or encoded until the result is enumerated, and
    /// each input batch becomes exactly one wire batch.
    /// </summary>
    public static IEnumerable<global::Lorrovex.Nexus.Wire.V1.WireRowBatch> EncodeBatches(IEnumerable<LorrovexRowBatch> batches)
    {
        foreach (var batch in batches)
        {
            var wire = new global::Lorrovex.Nexus.Wire.V1.WireRowBatch();
            foreach (var row in batch.Rows)
            {
                wire.Rows.Add(WireCellCodec.EncodeRow(row));
            }

            yield return wire;
        }
    }

    public static Result<LorrovexRowStreamOptions> DecodeStreamOptions(global::Lorrovex.Nexus.Wire.V1.WireRowStreamOptions wire)
    {
        try
        {
            // Zero rows or bytes per batch falls back to 1024 rows and 4194304 bytes.
            // MaxBufferedBatches passes through unchanged, and MaxCostRows is set only when its
            // presence flag is.
            var options = new LorrovexRowStreamOptions(
                MaxRowsPerBatch: wire.MaxRowsPerBatch == 0 ? 1024 : wire.MaxRowsPerBatch,
                MaxBytesPerBatch: wire.MaxBytesPerBatch == 0 ? 4194304 : wire.MaxBytesPerBatch,
                MaxBufferedBatches: wire.MaxBufferedBatches,
                MaxCostRows: wire.HasMaxCostRows ? wire.MaxCostRows : null);

            return Result.Success(options);
        }
        catch (ArgumentOutOfRangeException exception)
        {
            return Abstractions.NexusResult.Fail<LorrovexRowStreamOptions>(exception.Message, "NXS_WIRE");
        }
    }

    /// <summary>
    /// An absent filter is a success carrying null, not an error.
    /// </summary>
    public static Result<LorrovexRowFilterSpec?> DecodeOptionalFilter(global::Lorrovex.Nexus.Wire.V1.WireRowFilterSpec? wire)
    {
        if (wire is null)
        {
            return Result.Success<LorrovexRowFilterSpec?>(null);
        }

        var decoded = DecodeFilter(wire);
        if (!decoded.IsSuccess(out var value, out var error))
        {
            return Abstractions.NexusResult.Fail<LorrovexRowFilterSpec?>(error!);
        }

        return Result.Success<LorrovexRowFilterSpec?>(value);
    }

    public static Result<LorrovexIndexSeekSpec> DecodeIndexSeek(global::Lorrovex.Nexus.Wire.V1.WireIndexSeekSpec wire)
    {
        // Capacity is preset to the prefix length, bindings keep wire order, and each field
        // ordinal is cast to ushort.
        var builder = ImmutableArray.CreateBuilder<LorrovexIndexEqualityBinding>(wire.EqualityPrefix.Count);
        foreach (var wireBinding in wire.EqualityPrefix)
        {
            var value = WireCellCodec.Decode(wireBinding.Value);
            if (!value.IsSuccess(out var cell, out var error))
            {
                return Abstractions.NexusResult.Fail<LorrovexIndexSeekSpec>(error!);
            }

            builder.Add(new LorrovexIndexEqualityBinding((ushort)wireBinding.FieldOrdinal, cell!));
        }

        // Uses the same presence rule as the row-count cost limit: zero without HasMaxRows means
        // no limit.
        int? maxRows = wire.MaxRows == 0 && !wire.HasMaxRows
            ? null
            : wire.MaxRows;

        return Result.Success(new LorrovexIndexSeekSpec(builder.ToImmutable(), maxRows));
    }

    /// <summary>
    /// Decodes the single compared value first, and a failure there ends the decode before the type
    /// name and ordinal are used.
    /// </summary>
    public static Result<LorrovexBulkDeletePredicate> DecodeBulkDeletePredicate(global::Lorrovex.Nexus.Wire.V1.WireBulkDeletePredicate wire)
    {
        var value = WireCellCodec.Decode(wire.Value);
        if (!value.IsSuccess(out var cell, out var error))
        {
            return Abstractions.NexusResult.Fail<LorrovexBulkDeletePredicate>(error!);
        }

        return Result.Success(new LorrovexBulkDeletePredicate(
            wire.LogicalTypeName,
            (ushort)wire.FieldOrdinal,
            cell!));
    }

    /// <summary>
    /// Only DecodeRowCountSpec and DecodeOptionalFilter reach this method, and it pairs a field
    /// ordinal with one decoded cell.
    /// </summary>
    private static Result<LorrovexRowFilterSpec> DecodeFilter(global::Lorrovex.Nexus.Wire.V1.WireRowFilterSpec wire)
    {
        var value = WireCellCodec.Decode(wire.Value);
        if (!value.IsSuccess(out var cell, out var error))
        {
            return Abstractions.NexusResult.Fail<LorrovexRowFilterSpec>(error!);
        }

        return Result.Success(new LorrovexRowFilterSpec((ushort)wire.FieldOrdinal, cell!));
    }
}
