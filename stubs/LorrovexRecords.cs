// Stand-ins for the engine's LorrovexDb row and spec records, which can't be had here.
using System.Collections.Immutable;

namespace LorrovexDb;

public sealed record LorrovexRowRecord(string LogicalTypeName, ImmutableArray<LorrovexCellValue> Cells);

public sealed record LorrovexRowBatch(ImmutableArray<LorrovexRowRecord> Rows);

public sealed record LorrovexRowFilterSpec(ushort FieldOrdinal, LorrovexCellValue Value);

public sealed record LorrovexIndexEqualityBinding(ushort FieldOrdinal, LorrovexCellValue Value);

public sealed record LorrovexIndexSeekSpec(ImmutableArray<LorrovexIndexEqualityBinding> EqualityPrefix, int? MaxRows);

public readonly record struct LorrovexRowCountOptions(bool AllowFullTableScan, int? MaxCostRows);

public sealed record LorrovexRowCountSpec(LorrovexIndexSeekSpec? IndexSeek, LorrovexRowFilterSpec? Filter, LorrovexRowCountOptions Options);

public sealed record LorrovexBulkDeletePredicate(string LogicalTypeName, ushort FieldOrdinal, LorrovexCellValue Value);

/// <summary>
/// Batch limits for a row stream; every count must be positive and MaxCostRows not negative.
/// </summary>
public sealed record LorrovexRowStreamOptions
{
    public LorrovexRowStreamOptions(int MaxRowsPerBatch, int MaxBytesPerBatch, int MaxBufferedBatches, int? MaxCostRows)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MaxRowsPerBatch);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MaxBytesPerBatch);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MaxBufferedBatches);
        if (MaxCostRows is int maxCostRows)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(maxCostRows, nameof(MaxCostRows));
        }

        this.MaxRowsPerBatch = MaxRowsPerBatch;
        this.MaxBytesPerBatch = MaxBytesPerBatch;
        this.MaxBufferedBatches = MaxBufferedBatches;
        this.MaxCostRows = MaxCostRows;
    }

    public int MaxRowsPerBatch { get; }

    public int MaxBytesPerBatch { get; }

    public int MaxBufferedBatches { get; }

    public int? MaxCostRows { get; }
}
