/*
 * Builds one batch of two "Order" rows, encodes it with WireSpecCodec.EncodeBatches, turns each
 * wire batch into bytes and parses them back with the protobuf parser, then decodes and prints
 * each row. It then decodes a row-count spec and a set of stream options, and shows a failed cell
 * decode. Each step reads its result through IsSuccess, which returns false when the result
 * carries an Error.
 */
using Google.Protobuf;
using Lorrovex.Nexus.Wire.Codecs;
using Lorrovex.Nexus.Wire.V1;
using LorrovexDb;
using LorrovexWire;

// Rows go out as wire batches, cross the wire as bytes, and come back.
var batch = new LorrovexRowBatch(
[
    new LorrovexRowRecord("Order", [LorrovexCellValue.Int64(1001), LorrovexCellValue.Utf8String("pens"), LorrovexCellValue.Boolean(true)]),
    new LorrovexRowRecord("Order", [LorrovexCellValue.Int64(1002), LorrovexCellValue.NullOf(LorrovexWireType.Utf8String), LorrovexCellValue.UInt32(7)])
]);

foreach (var wireBatch in WireSpecCodec.EncodeBatches([batch]))
{
    var received = WireRowBatch.Parser.ParseFrom(wireBatch.ToByteArray());
    foreach (var wireRow in received.Rows)
    {
        // A row that fails to decode is skipped with no output, because only the success branch
        // prints.
        if (WireCellCodec.DecodeRow(wireRow).IsSuccess(out var row, out _))
        {
            Console.WriteLine($"row {row!.LogicalTypeName}: {string.Join(", ", row.Cells)}");
        }
    }
}

var countSpec = new WireRowCountSpec
{
    IndexSeek = new WireIndexSeekSpec { EqualityPrefix = { new WireIndexEqualityBinding { FieldOrdinal = 0, Value = WireCellCodec.Encode(LorrovexCellValue.Int64(1001)) } } },
    Filter = new WireRowFilterSpec { FieldOrdinal = 2, Value = WireCellCodec.Encode(LorrovexCellValue.Boolean(true)) },
    Options = new WireRowCountOptions { AllowFullTableScan = false, MaxCostRows = 500 }
};
if (WireSpecCodec.DecodeRowCountSpec(countSpec).IsSuccess(out var spec, out _))
{
    Console.WriteLine($"count: seek {string.Join(", ", spec!.IndexSeek!.EqualityPrefix)}; filter {spec.Filter}; {spec.Options}");
}

// Only MaxBufferedBatches is set; the tests show that the zero row and byte limits take defaults,
// while a zero MaxBufferedBatches fails.
if (WireSpecCodec.DecodeStreamOptions(new WireRowStreamOptions { MaxBufferedBatches = 2 }).IsSuccess(out var options, out _))
{
    Console.WriteLine($"stream: {options}");
}

// The cell carries an I64 payload but no WireType, so this decode is expected to fail and print
// its error code and message.
if (!WireCellCodec.Decode(new WireCell { I64 = 5 }).IsSuccess(out _, out var error))
{
    Console.WriteLine($"failure: {error!.Code} {error.Message}");
}
